/*
 * Workflow service contract that extends IStandardService. A caller creates an instance from a
 * workflow name, or an assembly name plus a workflow name, with named parameters, and keeps the
 * returned Guid. It then uses that Guid to read the current state name, list the available events
 * and raise one with a bound object. The ByAssembly variants pass the assembly name with each
 * call.
 */
using System.ServiceModel;
using System.Collections.Generic;
using System;

namespace Tallatra.SAOT.Object
{
    [ServiceContract]
    public interface IWorkflow: IStandardService
    {
        [OperationContract]
        Guid CreateWorkflow(string workflow,Dictionary<string,object> paramters);

        [OperationContract]
        Guid CreateWorkflowByAssembly(string assemblyname, string workflow, Dictionary<string, object> paramters);

        [OperationContract]
        string GetStateName(Guid guid);

        [OperationContract]
        WorkflowEventInformation[] GetAvailableEvents(Guid guid);

        [OperationContract]
        void RaiseEvent(WorkflowEventInformation wfevent, Guid instanceid, object bindobject);

        [OperationContract]
        string GetStateNameByAssembly(string assemblyname, Guid guid);

        [OperationContract]
        WorkflowEventInformation[] GetAvailableEventsByAssembly(string assemblyname, Guid guid);

        [OperationContract]
        void RaiseEventByAssembly(string assemblyname, WorkflowEventInformation wfevent, Guid instanceid, object bindobject);
    }
}
