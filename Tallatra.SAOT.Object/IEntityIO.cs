using System;
using System.ServiceModel;

namespace Tallatra.SAOT.Object
{
    /// <summary>
    /// The entity contract that SAOTService implements; it declares no operation yet.
    /// </summary>
    [ServiceContract]
    public interface IEntityIO
    {
    }
}
