using System;
using System.ServiceModel;

namespace Tallatra.SAOT.Object
{
    [ServiceKnownType("GetKnownTypes", typeof(KnowTypes))]
    [ServiceContract]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public interface IStandardService
    {
        [OperationContract]
        object Inovke(string methodname, params object[] args);
    }
}
