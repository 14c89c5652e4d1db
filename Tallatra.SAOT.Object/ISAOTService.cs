using System;
using System.ServiceModel;

namespace Tallatra.SAOT.Object
{
    /// <summary>
    /// The function service's contract: IWorkflow's operations and Inovke, hosted by
    /// ServiceController and called through ServiceProxy.
    /// </summary>
    [ServiceContract]
    public interface ISAOTService : IWorkflow
    {
    }
}
