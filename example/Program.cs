/*
 * Runs a server and its client in one process. It registers the order data service, hosts the
 * function service on port 8801 and the message service on 8802, and adds a message box with
 * function code ORDERS. Through a function proxy it calls Functions.Add by name, creates an
 * OrderFlow with Customer set, prints its state and available events, and raises the first event.
 * A message client then waits while a message is sent through the box. Clients close before hosts,
 * and the exit code is 0 only when the message arrived.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Workflow.Activities;
using Tallatra.SAOT.Object;
using Tallatra.SAOT.Process;
using Tallatra.SAOT.Receiver;
using Tallatra.SAOT.Service;

namespace Tallatra.SAOT.Example
{
    /// <summary>
    /// The function class whose public static methods the function service runs.
    /// </summary>
    public class Functions
    {
        public static int Add(int a, int b)
        {
            return a + b;
        }
    }

    /// <summary>
    /// ExternalDataExchangeService hooks events only on interfaces that carry this attribute;
    /// without it, OrderFlow's Shipped branch would never receive the event.
    /// </summary>
    [ExternalDataExchange]
    public interface IOrderService : ISAOTDataService
    {
        event EventHandler<WorkflowParameter> Shipped;
    }

    public class OrderService : IOrderService
    {
        [WFEvent(Title = "Ship the order")]
        public event EventHandler<WorkflowParameter> Shipped;

        /// <summary>
        /// Only a MethodName of Shipped raises the event; any other name, or no subscriber, makes
        /// this call do nothing and raise no error.
        /// </summary>
        public void RaiseEvent(WorkflowEventInformation wfevent, WorkflowParameter parameter)
        {
            if (wfevent.MethodName == "Shipped" && Shipped != null)
            {
                Shipped(this, parameter);
            }
        }
    }

    /// <summary>
    /// Open --Shipped--> Shipped.
    /// </summary>
    public class OrderFlow : StateMachineWorkflowActivity
    {
        private string _Customer;

        public OrderFlow()
        {
            // WorkflowInstance.Start looks this name up among the StateActivity children added
            // below and throws if none matches.
            InitialStateName = "Open";
            StateActivity open = new StateActivity("Open");
            EventDrivenActivity onShipped = new EventDrivenActivity("OnShipped");
            // The handler must be the branch's first activity, because the workflow instance reads
            // Activities[0] as the event the branch waits for.
            onShipped.Activities.Add(new HandleExternalEventActivity { InterfaceType = typeof(IOrderService), EventName = "Shipped" });
            onShipped.Activities.Add(new SetStateActivity { TargetStateName = "Shipped" });
            open.Activities.Add(onShipped);
            Activities.Add(open);
            Activities.Add(new StateActivity("Shipped"));
        }

        public string Customer
        {
            get { return _Customer; }
            set { _Customer = value; }
        }
    }

    public static class Program
    {
        public static int Main()
        {
            // The server's part: workflows, the two hosts (Mono cannot share one port) and a message box.
            ProcessManager.DefaultAssemblyName = "Tallatra.SAOT.Example";
            ProcessManager.Register(new OrderService(), ProcessManager.DefaultAssemblyName);
            ServiceController.OpenFunctionService<Functions>(8801, "Example");
            ServiceController.OpenMessageService(8802, "Example");
            MessageBox.AddMessageBox(new MessageBox("ORDERS") { Name = "Orders", MessageEnable = true });

            // The client's part.
            ISAOTService proxy = FunctionServiceConnector.CreateFunctionService<ISAOTService>("Example", "net.tcp://localhost:8801/Example");
            Console.WriteLine("Inovke(\"add\", 2, 3) = " + proxy.Inovke("add", 2, 3));
            // The Customer key sets OrderFlow's public Customer property; a key with no matching
            // public property makes CreateWorkflow throw ArgumentException.
            Guid id = proxy.CreateWorkflow(typeof(OrderFlow).FullName, new Dictionary<string, object> { { "Customer", "Ann" } });
            Console.WriteLine("Workflow state: " + proxy.GetStateName(id));
            WorkflowEventInformation[] events = proxy.GetAvailableEvents(id);
            foreach (WorkflowEventInformation wfevent in events)
            {
                Console.WriteLine("Available event: " + wfevent.Title + " (" + wfevent.MethodName + ")");
            }
            proxy.RaiseEvent(events[0], id, "parcel 1");
            Console.WriteLine("Workflow state after " + events[0].MethodName + ": " + proxy.GetStateName(id));

            MessageDistributor distributor = MessageDistributor.CreateMessageService("Desk", "net.tcp://localhost:8802/Example");
            Message received = null;
            distributor.MessageDelivered += (sender, message) => received = message;
            MessageBox.GetMessageBoxByFunctionCode("ORDERS").SendMessage(new Message { Title = "Order shipped", Content = "parcel 1" });
            // Delivery is asynchronous, so the loop checks every 50 ms, calling DoEvents between
            // checks, and gives up after 10 seconds with received still null.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (received == null && DateTime.Now < end)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(50);
            }
            Console.WriteLine(received == null ? "No message arrived" : "Message for " + received.ServiceName + ": " + received.Title + " [" + received.FunctionCode + "]");

            MessageDistributor.CloseMessageService("Desk");
            FunctionServiceConnector.CloseFunctionService("Example");
            ServiceController.CloseMessageService(8802, "Example");
            ServiceController.CloseFunctionService(8801, "Example");
            return received == null ? 1 : 0;
        }
    }
}
