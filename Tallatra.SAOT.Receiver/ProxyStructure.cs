/*
 * Record of one named function-service proxy, reused for two minutes unless faulted, then
 * reopened.
 */
using System;
using System.ServiceModel;

namespace Tallatra.SAOT.Receiver
{
    public class ProxyStructure
    {
        public DateTime RegisterTime { get; set; }

        public ServiceProxy RegisterProxy { get; set; }

        /// <summary>
        /// Service address with "Function" appended, used as the endpoint when reopening.
        /// </summary>
        public string RegisterPath { get; set; }

        public string Name { get; set; }

    }
}
