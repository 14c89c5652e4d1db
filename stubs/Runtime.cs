// Stand-in for Windows Workflow Foundation 3 (System.Workflow.Runtime), which Mono does not have:
// keeps state-machine instances in memory and moves them on the caller's thread, with no scheduler
// threads. Not the real engine.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime.Hosting;

namespace System.Workflow.Runtime
{
    public class WorkflowRuntime
    {
        private Dictionary<Guid, WorkflowInstance> _Instances = new Dictionary<Guid, WorkflowInstance>();
        private bool _IsStarted;

        /// <summary>
        /// Only an ExternalDataExchangeService needs the runtime; other services are accepted as
        /// they are. As in WF3, a persistence service is refused once the runtime has started.
        /// </summary>
        public void AddService(object service)
        {
            if (_IsStarted && service is SqlWorkflowPersistenceService)
            {
                throw new InvalidOperationException("A persistence service cannot be added to a started runtime");
            }
            ExternalDataExchangeService exchangeService = service as ExternalDataExchangeService;
            if (exchangeService != null)
            {
                exchangeService.Runtime = this;
            }
        }

        /// <summary>
        /// Events run on the caller's thread, so there is no scheduler to start.
        /// </summary>
        public void StartRuntime()
        {
            _IsStarted = true;
        }

        public void StopRuntime()
        {
            _IsStarted = false;
        }

        /// <summary>
        /// Each named argument sets the workflow's public property of that name.
        /// </summary>
        public WorkflowInstance CreateWorkflow(Type workflowType, Dictionary<string, object> namedArgumentValues)
        {
            StateMachineWorkflowActivity workflow = (StateMachineWorkflowActivity)Activator.CreateInstance(workflowType);
            if (namedArgumentValues != null)
            {
                foreach (KeyValuePair<string, object> argument in namedArgumentValues)
                {
                    PropertyInfo property = workflowType.GetProperty(argument.Key);
                    if (property == null)
                    {
                        throw new ArgumentException(workflowType.FullName + " has no public property " + argument.Key);
                    }
                    property.SetValue(workflow, argument.Value, null);
                }
            }
            WorkflowInstance instance = new WorkflowInstance(Guid.NewGuid(), workflow);
            lock (_Instances)
            {
                _Instances.Add(instance.InstanceId, instance);
            }
            return instance;
        }

        internal WorkflowInstance GetWorkflow(Guid instanceId)
        {
            lock (_Instances)
            {
                WorkflowInstance instance;
                if (!_Instances.TryGetValue(instanceId, out instance))
                {
                    throw new InvalidOperationException("Workflow instance " + instanceId + " does not exist");
                }
                return instance;
            }
        }
    }

    public class WorkflowInstance
    {
        private Guid _InstanceId;
        private StateMachineWorkflowActivity _Workflow;
        private StateActivity _CurrentState;

        internal WorkflowInstance(Guid instanceId, StateMachineWorkflowActivity workflow)
        {
            _InstanceId = instanceId;
            _Workflow = workflow;
        }

        public Guid InstanceId
        {
            get { return _InstanceId; }
        }

        internal StateActivity CurrentState
        {
            get { return _CurrentState; }
        }

        public void Start()
        {
            EnterState(_Workflow.InitialStateName);
        }

        /// <summary>
        /// One queue for each event that the current state waits for.
        /// </summary>
        public ReadOnlyCollection<WorkflowQueueInfo> GetWorkflowQueueData()
        {
            List<WorkflowQueueInfo> queues = new List<WorkflowQueueInfo>();
            lock (this)
            {
                foreach (EventDrivenActivity branch in WaitingBranches())
                {
                    queues.Add(new WorkflowQueueInfo(QueueNameOf(branch)));
                }
            }
            return queues.AsReadOnly();
        }

        /// <summary>
        /// Runs the branch of the current state that waits for this event; it throws when the
        /// current state waits for no such event.
        /// </summary>
        internal void Deliver(EventQueueName queueName)
        {
            lock (this)
            {
                foreach (EventDrivenActivity branch in WaitingBranches())
                {
                    if (QueueNameOf(branch).CompareTo(queueName) == 0)
                    {
                        foreach (Activity activity in branch.Activities)
                        {
                            SetStateActivity setState = activity as SetStateActivity;
                            if (setState != null)
                            {
                                // The state changes before the raising call returns. Real WF3 only
                                // enqueues the event and runs the branch later on its scheduler,
                                // so there a state read right after raising may still be the old
                                // one.
                                EnterState(setState.TargetStateName);
                            }
                        }
                        return;
                    }
                }
            }
            // Real WF3 reports an event that no waiting activity takes by throwing
            // EventDeliveryFailedException from the raising call; this stub throws
            // InvalidOperationException instead.
            throw new InvalidOperationException("Workflow instance " + _InstanceId + " does not wait for " + queueName.MethodName);
        }

        private List<EventDrivenActivity> WaitingBranches()
        {
            List<EventDrivenActivity> branches = new List<EventDrivenActivity>();
            if (_CurrentState != null)
            {
                foreach (Activity activity in _CurrentState.Activities)
                {
                    if (activity is EventDrivenActivity)
                    {
                        branches.Add((EventDrivenActivity)activity);
                    }
                }
            }
            return branches;
        }

        private static EventQueueName QueueNameOf(EventDrivenActivity branch)
        {
            HandleExternalEventActivity handler = (HandleExternalEventActivity)branch.Activities[0];
            return new EventQueueName(handler.InterfaceType, handler.EventName);
        }

        private void EnterState(string stateName)
        {
            foreach (Activity activity in _Workflow.Activities)
            {
                if (activity is StateActivity && activity.Name == stateName)
                {
                    _CurrentState = (StateActivity)activity;
                    return;
                }
            }
            throw new InvalidOperationException(_Workflow.GetType().FullName + " has no state " + stateName);
        }
    }

    public class WorkflowQueueInfo
    {
        private IComparable _QueueName;

        internal WorkflowQueueInfo(IComparable queueName)
        {
            _QueueName = queueName;
        }

        public IComparable QueueName
        {
            get { return _QueueName; }
        }
    }
}
