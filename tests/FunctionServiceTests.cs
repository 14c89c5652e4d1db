/*
 * Tests the function host and its client connector against a hosted Calculator. They cover
 * endpoint registration and removal, calls by name through the proxy, duplicate and unknown
 * endpoints, the default port 8887, known types added on both sides, and the opened event. Each
 * test opens hosts on its own port, so no two tests share an endpoint, and it closes what it
 * opens. The tests show that endpoint and client names are matched without regard to case or
 * surrounding spaces.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using Tallatra.SAOT.Object;
using Tallatra.SAOT.Receiver;
using Tallatra.SAOT.Service;
using Xunit;

namespace Tallatra.SAOT.Tests
{
    public class FunctionServiceTests
    {
        [Fact]
        public void FunctionServiceInvokesTheHostedClassAndCloses()
        {
            ServiceController.OpenFunctionService<Calculator>(18711, "calc");
            // The registered address carries a Function suffix after the name, while the client
            // below connects to the address without it.
            Assert.Contains(ServiceController.GetAvaliableServices(), s => s.Address == "net.tcp://localhost:18711/calcFunction");

            ISAOTService proxy = FunctionServiceConnector.CreateFunctionService<ISAOTService>("calc", "net.tcp://localhost:18711/calc");
            // The operation name is matched without regard to case, so ADD is accepted.
            Assert.Equal(5, proxy.Inovke("ADD", 2, 3));
            Assert.Contains("Subtract", Assert.IsType<string>(proxy.Inovke("Subtract", 2, 3)));
            // The connector keeps one proxy per name and finds it again for "Calc " with a
            // trailing space and a different case.
            Assert.Same(proxy, FunctionServiceConnector.GetFunctionService<ISAOTService>("Calc "));
            Assert.Contains(proxy, FunctionServiceConnector.FunctionServiceList);

            FunctionServiceConnector.CloseFunctionService("calc");
            ServiceController.CloseFunctionService(18711, "calc");
            // Closing the client removes it from the connector, and closing the host removes every
            // address on its port from the available list.
            Assert.Null(FunctionServiceConnector.GetFunctionService<ISAOTService>("calc"));
            Assert.DoesNotContain(ServiceController.GetAvaliableServices(), s => s.Address.Contains(":18711/"));
        }

        [Fact]
        public void DuplicateOrUnknownEndpointsThrow()
        {
            ServiceController.OpenFunctionService<Calculator>(18713, "dup");
            ServiceController.OpenMessageService(18714, "dup");
            try
            {
                // " DUP" names the endpoint already opened as dup, so the second open collides
                // with it, and so does "Dup" for the message host.
                Assert.Equal("endpoint exists", Assert.Throws<ArgumentException>(() => ServiceController.OpenFunctionService<Calculator>(18713, " DUP")).Message);
                Assert.Equal("endpoint exists", Assert.Throws<ArgumentException>(() => ServiceController.OpenMessageService(18714, "Dup")).Message);
            }
            finally
            {
                ServiceController.CloseFunctionService(18713, "dup");
                ServiceController.CloseMessageService(18714, "dup");
            }
            Assert.Equal("endpoint does not exist", Assert.Throws<ArgumentException>(() => ServiceController.CloseFunctionService(18713, "dup")).Message);
            Assert.Equal("endpoint does not exist", Assert.Throws<ArgumentException>(() => ServiceController.CloseMessageService(18714, "dup")).Message);
        }

        [Fact]
        public void DefaultHostsServeOnPort8887()
        {
            ServiceController.OpenFunctionService<Calculator>();
            ServiceProxy proxy = new ServiceProxy(new NetTcpBinding("TCPBinding"), new EndpointAddress("net.tcp://localhost:8887/SAOTService"));
            Assert.Equal(7, proxy.Inovke("add", 3, 4));
            proxy.Abort();
            ServiceController.CloseFunctionService();

            ServiceController.OpenMessageService();
            // The default message host is reached at MessageSender on the same port; the duplex
            // proxy needs an InstanceContext holding a callback object.
            MessageSenderProxy sender = new MessageSenderProxy(new InstanceContext(new IgnoringCallBack()), new NetTcpBinding("TCPBinding"), new EndpointAddress("net.tcp://localhost:8887/MessageSender"));
            sender.Init("default");
            sender.Abort();
            ServiceController.CloseMessageService();
        }

        [Fact]
        public void AddedKnownTypesReachTheContract()
        {
            ServiceController.AddKnowType(typeof(ServerSideType));
            FunctionServiceConnector.AddKnownType(typeof(ClientSideType));
            // Both calls add to the known types that the contract's Inovke operation reports;
            // neither type is removed afterwards.
            OperationDescription inovke = ContractDescription.GetContract(typeof(ISAOTService)).Operations.Find("Inovke");
            Assert.Contains(typeof(ServerSideType), inovke.KnownTypes);
            Assert.Contains(typeof(ClientSideType), inovke.KnownTypes);
        }

        [Fact]
        public void OpeningAHostRaisesServiceOpenedAndWritesItsLine()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            string opened = string.Empty;
            // Each raise appends its sender as text, so opened records which hosts raised the
            // event and in what order.
            EventHandler onOpened = (sender, e) => opened += sender + ";";
            ServiceController.ServiceOpenedEvent += onOpened;
            Console.SetOut(output);
            try
            {
                ServiceController.OpenFunctionService<Calculator>(18715, "events");
                ServiceController.OpenMessageService(18716, "events");
            }
            finally
            {
                // Console and handler are restored even if an open throws, so later tests write to
                // the real console again.
                Console.SetOut(console);
                ServiceController.ServiceOpenedEvent -= onOpened;
                ServiceController.CloseFunctionService(18715, "events");
                ServiceController.CloseMessageService(18716, "events");
            }
            Assert.Equal("SAOTService Started;MessageSender Started;", opened);
            Assert.Contains("SAOTService Started", output.ToString());
            Assert.Contains("MessageSender Started", output.ToString());
        }

        public class ServerSideType
        {
        }

        public class ClientSideType
        {
        }

        /// <summary>
        /// Ignores both callbacks; it exists only so the duplex proxy has an object to call back
        /// on.
        /// </summary>
        private class IgnoringCallBack : IMessageSenderCallBack
        {
            public void SendMessage(Message message)
            {
            }

            public void SendHeartBeat(string address)
            {
            }
        }
    }
}
