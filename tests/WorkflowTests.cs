/*
 * Tests ProcessManager hosting a one-event state-machine workflow, both called directly and
 * through a function service reached over net.tcp. ApprovalFlow waits in Waiting until the
 * Approved event from IApprovalService arrives, then moves to Approved. The static constructor
 * registers one shared ApprovalService and manager under the test assembly name, and every test
 * relies on that registration.
 */
using System;
using System.Collections.Generic;
using System.Workflow.Activities;
using Tallatra.SAOT.Object;
using Tallatra.SAOT.Process;
using Tallatra.SAOT.Receiver;
using Tallatra.SAOT.Service;
using Xunit;

namespace Tallatra.SAOT.Tests
{
    /// <summary>
    /// HandleExternalEventActivity in ApprovalFlow names this interface as InterfaceType, so it
    /// subscribes to Approved through it.
    /// </summary>
    [ExternalDataExchange]
    public interface IApprovalService : ISAOTDataService
    {
        event EventHandler<WorkflowParameter> Approved;
    }

    /// <summary>
    /// The data service that a library caller writes: it raises the event that RaiseEvent names.
    /// </summary>
    public class ApprovalService : IApprovalService
    {
        /// <summary>
        /// The first test expects this Title back from GetAvailableEvents.
        /// </summary>
        [WFEvent(Title = "Approve the request")]
        public event EventHandler<WorkflowParameter> Approved;

        /// <summary>
        /// Holds the BindObject of the latest RaiseEvent call, so a test can check that a value
        /// sent through the function service proxy reached this shared instance.
        /// </summary>
        private object _LastBindObject;

        public object LastBindObject
        {
            get { return _LastBindObject; }
        }

        public void RaiseEvent(WorkflowEventInformation wfevent, WorkflowParameter parameter)
        {
            // Stored before the name check, so calls with any event name are recorded.
            _LastBindObject = parameter.BindObject;
            // The null check covers the case where no workflow has subscribed, and other event
            // names are ignored.
            if (wfevent.MethodName == "Approved" && Approved != null)
            {
                Approved(this, parameter);
            }
        }
    }

    /// <summary>
    /// Waiting --Approved--> Approved.
    /// </summary>
    public class ApprovalFlow : StateMachineWorkflowActivity
    {
        private string _Requester;

        public ApprovalFlow()
        {
            InitialStateName = "Waiting";
            StateActivity waiting = new StateActivity("Waiting");
            EventDrivenActivity onApproved = new EventDrivenActivity("OnApproved");
            onApproved.Activities.Add(new HandleExternalEventActivity { InterfaceType = typeof(IApprovalService), EventName = "Approved" });
            // Approved has no event-driven children, so once this runs GetAvailableEvents returns
            // nothing for the instance.
            onApproved.Activities.Add(new SetStateActivity { TargetStateName = "Approved" });
            waiting.Activities.Add(onApproved);
            Activities.Add(waiting);
            Activities.Add(new StateActivity("Approved"));
        }

        public string Requester
        {
            get { return _Requester; }
            set { _Requester = value; }
        }
    }

    public class WorkflowTests
    {
        private const string FlowAssembly = "Tallatra.SAOT.Tests";
        private static readonly ApprovalService DataService = new ApprovalService();
        private static readonly ProcessManager Manager;

        /// <summary>
        /// DefaultAssemblyName is set before Register, and the first test checks that the
        /// registered manager is DefaulProcessManager.
        /// </summary>
        static WorkflowTests()
        {
            ProcessManager.DefaultAssemblyName = FlowAssembly;
            Manager = ProcessManager.Register(DataService, FlowAssembly);
        }

        [Fact]
        public void RaisedEventMovesTheWorkflowOn()
        {
            Assert.Same(Manager, ProcessManager.DefaulProcessManager);
            Guid id = Manager.CreateWorkflow(typeof(ApprovalFlow).FullName, new Dictionary<string, object> { { "Requester", "ann" } });
            Assert.Equal("Waiting", Manager.GetStateName(id));

            WorkflowEventInformation approve = Assert.Single(Manager.GetAvailableEvents(id));
            Assert.Equal("Approve the request", approve.Title);
            Assert.Equal("Approved", approve.MethodName);
            Assert.Equal(id, approve.InstanceID);

            // The state is read straight after this call, with no message pumping in between.
            Manager.RaiseEvent(approve, new WorkflowParameter(id));
            Assert.Equal("Approved", Manager.GetStateName(id));
            Assert.Empty(Manager.GetAvailableEvents(id));

            // A second manager with its own service and connection string still starts new
            // instances in Waiting.
            ProcessManager persisted = new ProcessManager(new ApprovalService(), FlowAssembly, "Initial Catalog=WorkflowStore;Integrated Security=True");
            Assert.Equal("Waiting", persisted.GetStateName(persisted.CreateWorkflow(typeof(ApprovalFlow).FullName, null)));
        }

        [Fact]
        public void UnknownWorkflowTypeOrManagerIsRefused()
        {
            // An unknown workflow type yields Guid.Empty rather than an exception.
            Assert.Equal(Guid.Empty, Manager.CreateWorkflow("Tallatra.SAOT.Tests.NoSuchFlow", null));
            // The leading space and lower case still find the registered manager.
            Assert.Same(Manager, ProcessManager.GetProcessManager(" tallatra.saot.tests"));
            Assert.Throws<KeyNotFoundException>(() => ProcessManager.GetProcessManager("Unregistered.Flows"));
        }

        [Fact]
        public void WorkflowRunsThroughTheFunctionService()
        {
            ServiceController.OpenFunctionService<Calculator>(18731, "flows");
            ISAOTService proxy = FunctionServiceConnector.CreateFunctionService<ISAOTService>("flows", "net.tcp://localhost:18731/flows");
            try
            {
                Guid id = proxy.CreateWorkflow(typeof(ApprovalFlow).FullName, new Dictionary<string, object> { { "Requester", "bob" } });
                Assert.Equal("Waiting", proxy.GetStateName(id));
                WorkflowEventInformation approve = Assert.Single(proxy.GetAvailableEvents(id));
                // Over the proxy, the instance id and bind object are passed separately, and the
                // bind object must arrive at DataService.
                proxy.RaiseEvent(approve, id, "signed");
                Assert.Equal("signed", DataService.LastBindObject);
                Assert.Equal("Approved", proxy.GetStateName(id));

                // The ByAssembly variants pick the manager by assembly name and accept null
                // parameters.
                Guid other = proxy.CreateWorkflowByAssembly(FlowAssembly, typeof(ApprovalFlow).FullName, null);
                proxy.RaiseEventByAssembly(FlowAssembly, Assert.Single(proxy.GetAvailableEventsByAssembly(FlowAssembly, other)), other, null);
                Assert.Equal("Approved", proxy.GetStateNameByAssembly(FlowAssembly, other));
            }
            finally
            {
                // The client side is closed before the host, inside finally, so port 18731 is
                // released even when an assertion fails.
                FunctionServiceConnector.CloseFunctionService("flows");
                ServiceController.CloseFunctionService(18731, "flows");
            }
        }
    }
}
