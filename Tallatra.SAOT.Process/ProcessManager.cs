/*
 * Hosts Windows Workflow Foundation runtimes, one per workflow assembly, in a static registry
 * keyed by the upper-cased, trimmed assembly name. Register builds and caches a manager whose
 * runtime carries an ExternalDataExchangeService holding the caller's data service, and lookups by
 * name read that registry. A manager starts workflows by type name from its loaded assembly and
 * reads a state machine instance's current state. It also lists the instance's waiting event
 * queues, titled from WFEventAttribute on the data service's members, and hands event raising to
 * the data service. Managers built through the public persistence constructor are not added to the
 * registry.
 */
namespace Tallatra.SAOT.Process
{
    using System;
    using System.Workflow.Runtime;
    using System.Workflow.Activities;
    using System.Workflow.Runtime.Hosting;
    using System.Reflection;
    using System.Collections.Generic;
    using Tallatra.SAOT.Object;
    using System.Threading;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Process Manager
    /// </summary>
    public class ProcessManager
    {
        /// <summary>
        /// Created and started by the constructor; every workflow and state query of this manager
        /// goes through it.
        /// </summary>
        private WorkflowRuntime Runtime;
        /// <summary>
        /// Registered with the runtime's exchange service, searched by reflection for event
        /// attributes, and the target of RaiseEvent.
        /// </summary>
        private ISAOTDataService MyDataService;

        /// <summary>
        /// Read by DefaulProcessManager, so it must be set to a registered name first; a null value
        /// makes that property throw.
        /// </summary>
        private static string defaultAssemblyName;

        /// <summary>
        /// Default Assembly Name
        /// </summary>
        public static string DefaultAssemblyName
        {
            get { return defaultAssemblyName; }
            set { defaultAssemblyName = value; }
        }

        /// <summary>
        /// Names are normalized, so " flows " and "FLOWS" share the key "FLOWS". If a manager
        /// already exists for the key, it is returned and externaldataservice is ignored.
        /// </summary>
        public static ProcessManager Register(ISAOTDataService externaldataservice, string assemblyName)
        {
            ProcessManager manager;
            // TryGetValue leaves manager null when the key is absent, which selects the create
            // branch.
            ProcessManagers.TryGetValue(assemblyName.ToUpper().Trim(), out manager);
            if (manager == null)
            {
                manager = new ProcessManager(externaldataservice, assemblyName);
                ProcessManagers.Add(assemblyName.ToUpper().Trim(), manager);
            }
            return manager;
        }

        /// <summary>
        /// Default Process Manager
        /// </summary>
        public static ProcessManager DefaulProcessManager
        {
            get
            {
                // The dictionary indexer throws KeyNotFoundException when the default name was
                // never registered.
                return ProcessManagers[DefaultAssemblyName.ToUpper().Trim()];
            }
        }

        /// <summary>
        /// Get Process Manager
        /// </summary>
        /// <param name="assesmblyName"></param>
        /// <returns></returns>
        public static ProcessManager GetProcessManager(string assesmblyName)
        {
            // Throws KeyNotFoundException for an unregistered name.
            return ProcessManagers[assesmblyName.ToUpper().Trim()];

        }

        /// <summary>
        /// Loaded once by the constructor from the name as given, not the normalized key;
        /// CreateWorkflow resolves types only from it.
        /// </summary>
        private Assembly WorkflowsAssembly = null;
        private string AssemblyName = string.Empty;
        private ProcessManager(ISAOTDataService externaldataservice, string assemblyName)
        {
            Runtime = new WorkflowRuntime();
            MyDataService = externaldataservice;
            ExternalDataExchangeService exchangeService = new ExternalDataExchangeService();
            this.Runtime.AddService(exchangeService);
            exchangeService.AddService(this.MyDataService);

            AssemblyName = assemblyName;
            // The assembly is loaded before the runtime starts; if loading fails, the constructor
            // throws with no runtime left running.
            WorkflowsAssembly = System.Reflection.Assembly.Load(AssemblyName);

            Runtime.StartRuntime();
        }

        /// <summary>
        /// Process Manager
        /// </summary>
        /// <param name="externaldataservice"></param>
        /// <param name="assemblyName"></param>
        public ProcessManager(ISAOTDataService externaldataservice, string assemblyName, string persistenceconnstring)
            : this(externaldataservice, assemblyName)
        {
            // Arguments: connection string, unload instances when idle, instance ownership
            // duration TimeSpan.MaxValue, and a loading interval of two minutes.
            SqlWorkflowPersistenceService service = new SqlWorkflowPersistenceService(persistenceconnstring, true, TimeSpan.MaxValue, new TimeSpan(0, 2, 0));
            // The base constructor has already started the runtime, and a persistence service can
            // only be added to a stopped one.
            this.Runtime.StopRuntime();
            this.Runtime.AddService(service);
            this.Runtime.StartRuntime();
        }

        /// <summary>
        /// Create New WorkFlow
        /// </summary>
        /// <param name="workflow"></param>
        /// <param name="paramters"></param>
        public Guid CreateWorkflow(string workflow, Dictionary<string, object> paramters)
        {
            // workflow must be a namespace-qualified type name in WorkflowsAssembly; an unknown
            // name yields Guid.Empty instead of an exception.
            Type type = WorkflowsAssembly.GetType(workflow);
            if (type == null) return Guid.Empty;

            // Dictionary keys are matched to the workflow type's public properties. Start only
            // schedules the instance, so the id is returned before it reaches any state.
            WorkflowInstance instance = this.Runtime.CreateWorkflow(type, paramters);
            instance.Start();
            return instance.InstanceId;

        }

        /// <summary>
        /// Get State
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public StateMachineWorkflowInstance GetState(Guid guid)
        {
            StateMachineWorkflowInstance stateMachineWorkflowInstance = new StateMachineWorkflowInstance(Runtime, guid);


            // Polls every 200 ms until the instance has entered a state. There is no timeout, so
            // the call blocks for as long as no state is set.
            while (stateMachineWorkflowInstance.CurrentState == null)
            {
                Thread.Sleep(200);
            }

            return stateMachineWorkflowInstance;

        }

        /// <summary>
        /// Get State Name
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public string GetStateName(Guid guid)
        {
            // Unlike GetState, this does not wait, so right after CreateWorkflow the name may not
            // be set yet.
            StateMachineWorkflowInstance stateMachineWorkflowInstance = new StateMachineWorkflowInstance(Runtime, guid);
            return stateMachineWorkflowInstance.CurrentStateName;
        }

        /// <summary>
        /// Get Available Events
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public WorkflowEventInformation[] GetAvailableEvents(Guid guid)
        {
            List<WorkflowEventInformation> events = new List<WorkflowEventInformation>();

            // Goes through GetState so that queues are read only after the instance has reached a
            // state.
            StateMachineWorkflowInstance stateMachineWorkflowInstance = GetState(guid);
            WorkflowInstance workflowInstance = stateMachineWorkflowInstance.WorkflowInstance;

            ReadOnlyCollection<WorkflowQueueInfo> queueInfos = workflowInstance.GetWorkflowQueueData();

            foreach (WorkflowQueueInfo workflowQueueInfo in queueInfos)
            {
                // Only queues named by EventQueueName are kept; any other queue the instance holds
                // is skipped.
                EventQueueName eventQueueName = workflowQueueInfo.QueueName as EventQueueName;
                if (eventQueueName != null)
                {
                    // its an event queue
                    // access our data service's methods and check for the name of our quueue
                    Type type = MyDataService.GetType();
                    // The queue's MethodName is looked up on the concrete data service type; if no
                    // member has that name, indexing [0] throws.
                    MemberInfo connectMethodInfo = type.GetMember(eventQueueName.MethodName)[0];
                    object[] attrs = connectMethodInfo.GetCustomAttributes(typeof(WFEventAttribute), false);
                    // Only the first WFEventAttribute is used. For example, a queue for "Approve"
                    // with no attribute gives Title "Approve" and Description "".
                    WFEventAttribute custAttr = attrs.Length > 0 ? attrs[0] as WFEventAttribute : null;

                    WorkflowEventInformation information = new WorkflowEventInformation();
                    information.MethodName = eventQueueName.MethodName;
                    information.Title = custAttr == null ? eventQueueName.MethodName : custAttr.Title;
                    information.Description = custAttr == null ? "" : custAttr.Description;
                    information.InstanceID = guid;
                    information.Type = "Event";
                    events.Add(information);

                }
            }
            return events.ToArray();
        }

        /// <summary>
        /// Raise Event
        /// </summary>
        /// <param name="wfevent"></param>
        /// <param name="parameter"></param>
        public void RaiseEvent(WorkflowEventInformation wfevent, WorkflowParameter parameter)
        {
            // The data service raises the event to the workflow; the runtime is not touched here.
            this.MyDataService.RaiseEvent(wfevent, parameter);

        }

        /// <summary>
        /// Shared by all managers in the process; keys are upper-cased and trimmed assembly names.
        /// </summary>
        private static Dictionary<string, ProcessManager> ProcessManagers = new Dictionary<string, ProcessManager>();

    }


    /// <summary>
    /// Event Attribute
    /// </summary>
    public class WFEventAttribute : System.Attribute
    {
        /// <summary>
        /// Event Title
        /// </summary>
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        /// <summary>
        /// GetAvailableEvents uses Title as the event's display title in place of the member name.
        /// </summary>
        private string title;

        /// <summary>
        /// Event Description
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        /// <summary>
        /// GetAvailableEvents copies Description; when the attribute is absent it uses an empty
        /// string instead.
        /// </summary>
        private string description;

        /// <summary>
        /// Object for binding UI
        /// </summary>
        public object BindObject
        {
            get { return bindObject; }
            set { bindObject = value; }
        }
        private object bindObject;
    }

    /// <summary>
    /// Interface for Data Services
    /// </summary> 
    [ExternalDataExchange]
    public interface ISAOTDataService
    {
        /// <summary>
        /// ProcessManager.RaiseEvent passes its arguments here unchanged; the ExternalDataExchange
        /// mark on the interface lets the exchange service carry its events to workflows.
        /// </summary>
        void RaiseEvent(WorkflowEventInformation wfevent,WorkflowParameter parameter);
    }
}
