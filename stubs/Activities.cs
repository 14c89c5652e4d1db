// Stand-in for Windows Workflow Foundation 3 (System.Workflow.Activities), which Mono does not have:
// state machines built from states, event-driven branches, external events and state changes,
// run on the caller's thread. Not the real engine.
using System.Reflection;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;

namespace System.Workflow.Activities
{
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class ExternalDataExchangeAttribute : Attribute
    {
    }

    [Serializable]
    public class ExternalDataEventArgs : EventArgs
    {
        private Guid _InstanceId;

        public ExternalDataEventArgs(Guid instanceId)
        {
            _InstanceId = instanceId;
        }

        public Guid InstanceId
        {
            get { return _InstanceId; }
        }
    }

    /// <summary>
    /// Names the queue of one event of an [ExternalDataExchange] interface.
    /// </summary>
    [Serializable]
    public sealed class EventQueueName : IComparable
    {
        private Type _InterfaceType;
        private string _MethodName;

        public EventQueueName(Type interfaceType, string operation)
        {
            _InterfaceType = interfaceType;
            _MethodName = operation;
        }

        public string MethodName
        {
            get { return _MethodName; }
        }

        public int CompareTo(object toCompare)
        {
            return string.CompareOrdinal(ToString(), toCompare == null ? null : toCompare.ToString());
        }

        public override string ToString()
        {
            return _InterfaceType.AssemblyQualifiedName + "." + _MethodName;
        }
    }

    /// <summary>
    /// Subscribes to the events of each [ExternalDataExchange] interface of a service, and hands
    /// each raised event to the workflow instance that its args name.
    /// </summary>
    public class ExternalDataExchangeService
    {
        private WorkflowRuntime _Runtime;

        internal WorkflowRuntime Runtime
        {
            get { return _Runtime; }
            set { _Runtime = value; }
        }

        public void AddService(object service)
        {
            MethodInfo deliver = typeof(EventSink).GetMethod("Deliver");
            foreach (Type interfaceType in service.GetType().GetInterfaces())
            {
                if (!interfaceType.IsDefined(typeof(ExternalDataExchangeAttribute), false))
                {
                    continue;
                }
                foreach (EventInfo eventInfo in interfaceType.GetEvents())
                {
                    EventSink sink = new EventSink(this, new EventQueueName(interfaceType, eventInfo.Name));
                    eventInfo.AddEventHandler(service, Delegate.CreateDelegate(eventInfo.EventHandlerType, sink, deliver));
                }
            }
        }

        private class EventSink
        {
            private ExternalDataExchangeService _Owner;
            private EventQueueName _QueueName;

            public EventSink(ExternalDataExchangeService owner, EventQueueName queueName)
            {
                _Owner = owner;
                _QueueName = queueName;
            }

            public void Deliver(object sender, ExternalDataEventArgs e)
            {
                _Owner.Runtime.GetWorkflow(e.InstanceId).Deliver(_QueueName);
            }
        }
    }

    public class StateActivity : CompositeActivity
    {
        public StateActivity()
        {
        }

        public StateActivity(string name) : base(name)
        {
        }
    }

    public class StateMachineWorkflowActivity : StateActivity
    {
        private string _InitialStateName;

        public string InitialStateName
        {
            get { return _InitialStateName; }
            set { _InitialStateName = value; }
        }
    }

    /// <summary>
    /// A branch of a state: its first activity is the event it waits for, the rest run when that
    /// event arrives.
    /// </summary>
    public class EventDrivenActivity : CompositeActivity
    {
        public EventDrivenActivity(string name) : base(name)
        {
        }
    }

    public class HandleExternalEventActivity : Activity
    {
        private Type _InterfaceType;
        private string _EventName;

        public Type InterfaceType
        {
            get { return _InterfaceType; }
            set { _InterfaceType = value; }
        }

        public string EventName
        {
            get { return _EventName; }
            set { _EventName = value; }
        }
    }

    public class SetStateActivity : Activity
    {
        private string _TargetStateName;

        public string TargetStateName
        {
            get { return _TargetStateName; }
            set { _TargetStateName = value; }
        }
    }

    /// <summary>
    /// A state-machine view of a running instance; an unknown instance id throws.
    /// </summary>
    public class StateMachineWorkflowInstance
    {
        private WorkflowInstance _WorkflowInstance;

        public StateMachineWorkflowInstance(WorkflowRuntime runtime, Guid instanceId)
        {
            _WorkflowInstance = runtime.GetWorkflow(instanceId);
        }

        public WorkflowInstance WorkflowInstance
        {
            get { return _WorkflowInstance; }
        }

        public StateActivity CurrentState
        {
            get { return _WorkflowInstance.CurrentState; }
        }

        public string CurrentStateName
        {
            get { return CurrentState == null ? null : CurrentState.Name; }
        }
    }
}
