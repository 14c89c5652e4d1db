/*
 * Tests the message host and its clients over TCP. A client hears heartbeats that carry the
 * service name, is looked up by name without regard to case or spaces, and takes no more messages
 * once closed. A box with every step enabled stamps the message with its code and a time, then
 * saves and mails that same message. It also pushes a copy to each connected client, named after
 * that client. A client started before its host reports the missing server, reconnects when the
 * host opens and notices when it closes again. The service structure joins a message client and a
 * function client under one name. Heartbeats and deliveries arrive asynchronously, so each test
 * waits for them with a bound.
 */
using System;
using Tallatra.SAOT.Object;
using Tallatra.SAOT.Receiver;
using Tallatra.SAOT.Service;
using Xunit;

namespace Tallatra.SAOT.Tests
{
    public class MessageServiceTests
    {
        [Fact]
        public void ClientConnectsAndHearsTheHeartBeat()
        {
            ServiceController.OpenMessageService(18721, "watch");
            // The registered message address carries a Message suffix after the name; the client
            // connects to the address without it.
            Assert.Contains(ServiceController.GetAvaliableMessage(), s => s.Address == "net.tcp://localhost:18721/watchMessage");
            MessageDistributor client = MessageDistributor.CreateMessageService("watch", "net.tcp://localhost:18721/watch");
            try
            {
                string heard = null;
                client.HeartBeatFromServer += (sender, e) => heard = (string)sender;
                Assert.True(Pump.Until(() => heard != null, 5));
                // The heartbeat's sender is the service name that the host was opened with.
                Assert.Equal("watch", heard);
                Assert.True(client.ServerConnected);
                Assert.Same(client, MessageDistributor.GetMessageService(" WATCH"));
                Assert.Contains(client, MessageDistributor.MessageServiceList);
            }
            finally
            {
                MessageDistributor.CloseMessageService("watch");
                ServiceController.CloseMessageService(18721, "watch");
            }
            Assert.Null(MessageDistributor.GetMessageService("watch"));

            // The closed client's session stops taking messages: none is stamped with its name.
            MessageBox box = new MessageBox("GONE") { Name = "gone", MessageEnable = true };
            // Sending is repeated inside the wait, since the host may take a moment to drop the
            // closed session; the first send that leaves ServiceName null ends the wait.
            Assert.True(Pump.Until(() => { Message message = new Message(); box.SendMessage(message); return message.ServiceName == null; }, 5));
        }

        [Fact]
        public void SentMessageIsSavedMailedAndPushedToEachClient()
        {
            ServiceController.OpenMessageService(18722, "push");
            MessageDistributor first = MessageDistributor.CreateMessageService("first", "net.tcp://localhost:18722/push");
            MessageDistributor second = MessageDistributor.CreateMessageService("second", "net.tcp://localhost:18722/push");
            Message saved = null, mailed = null, toFirst = null, toSecond = null;
            MessageArg after = null;
            EventHandler<Message> onSaving = (sender, e) => saved = e;
            EventHandler<Message> onMailing = (sender, e) => mailed = e;
            MessageBox.MessageHandle onAfter = e => after = e;
            EventEngine.DataSaving += onSaving;
            EventEngine.EmailSending += onMailing;
            MessageBox.AfterMessage += onAfter;
            first.MessageDelivered += (sender, e) => toFirst = e;
            second.MessageDelivered += (sender, e) => toSecond = e;
            try
            {
                MessageBox box = new MessageBox("PUSH") { Name = "push", DatabaseEnable = true, EmailEnable = true, MessageEnable = true };
                box.SendMessage(new Message { Title = "hello" });

                // SendMessage stamps the box's function code and a creation time on the message
                // before the steps see it.
                Assert.Equal("PUSH", saved.FunctionCode);
                Assert.NotEqual(DateTime.MinValue, saved.Createtime);
                // Saving, mailing and AfterMessage all get the same Message instance.
                Assert.Same(saved, mailed);
                Assert.Same(saved, after.MyMessage);
                // The clients receive their copies asynchronously, so the test waits for both.
                Assert.True(Pump.Until(() => toFirst != null && toSecond != null, 5));
                Assert.Equal("hello", toFirst.Title);
                Assert.Equal("PUSH", toFirst.FunctionCode);
                // Each delivered copy carries the name of the client that received it.
                Assert.Equal("first", toFirst.ServiceName);
                Assert.Equal("second", toSecond.ServiceName);
            }
            finally
            {
                EventEngine.DataSaving -= onSaving;
                EventEngine.EmailSending -= onMailing;
                MessageBox.AfterMessage -= onAfter;
                MessageDistributor.CloseMessageService("first");
                MessageDistributor.CloseMessageService("second");
                ServiceController.CloseMessageService(18722, "push");
            }
        }

        [Fact]
        public void LostServerIsNoticedAndReconnected()
        {
            MessageDistributor client = MessageDistributor.CreateMessageService("lost", "net.tcp://localhost:18723/lost");
            try
            {
                // No host listens on 18723 yet, so the client starts unconnected.
                Assert.False(client.ServerConnected);
                bool disconnected = false, connected = false;
                client.ServerDisconnectedEvent += (sender, e) => disconnected = true;
                client.ServerConnectedEvent += (sender, e) => connected = true;
                // The client reports the failed connection by itself, without any call from the
                // test.
                Assert.True(Pump.Until(() => disconnected, 12));

                // Opening the host later lets the waiting client reconnect, which raises
                // ServerConnectedEvent.
                ServiceController.OpenMessageService(18723, "lost");
                Assert.True(Pump.Until(() => connected, 15));
                Assert.True(client.ServerConnected);

                ServiceController.CloseMessageService(18723, "lost");
                Assert.True(Pump.Until(() => !client.ServerConnected, 25));
            }
            finally
            {
                MessageDistributor.CloseMessageService("lost");
            }
        }

        [Fact]
        public void ServiceStructureJoinsTheMessageAndFunctionClients()
        {
            // Mono cannot host both services on one port: only the message half listens here.
            ServiceController.OpenMessageService(18724, "pair");
            SAOTServiceStructre<ISAOTService> structure = new SAOTServiceStructre<ISAOTService>("pair", "net.tcp://localhost:18724/pair");
            try
            {
                bool heard = false;
                structure.MessageService.HeartBeatFromServer += (sender, e) => heard = true;
                Assert.True(Pump.Until(() => heard, 5));
                // The structure registers its function client with the connector under its own
                // name, so both lookups give the same proxy, though no function host listens here.
                Assert.Same(FunctionServiceConnector.GetFunctionService<ISAOTService>("pair"), structure.GetFunctionService<ISAOTService>());
                Assert.NotNull(structure.GetFunctionService<ISAOTService>());
            }
            finally
            {
                structure.CloseService();
                ServiceController.CloseMessageService(18724, "pair");
            }
            // CloseService closed both halves, so neither registry still has a client named pair.
            Assert.Null(MessageDistributor.GetMessageService("pair"));
            Assert.Null(FunctionServiceConnector.GetFunctionService<ISAOTService>("pair"));
        }
    }
}
