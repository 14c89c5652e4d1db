/*
 * Event data for Windows Workflow external events. It carries the target instance Guid through the
 * base class, plus an arbitrary BindObject.
 */
using System;
using System.Workflow.Activities;

namespace Tallatra.SAOT.Object
{
    [Serializable]
    public class WorkflowParameter : ExternalDataEventArgs
    {
        private object _BindObject;

        public WorkflowParameter(Guid instanceId) : base(instanceId)
        {
        }

        public object BindObject
        {
            get { return this._BindObject; }
            set { this._BindObject = value; }
        }
    }
}
