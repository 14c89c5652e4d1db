using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;
using Tallatra.SAOT.Object;

namespace Tallatra.SAOT.Receiver
{
    public class MessageDistributor : IMessageSenderCallBack
    {

        private static Dictionary<string, MessageDistributor> _MessageServiceList = new Dictionary<string, MessageDistributor>();

        public static MessageDistributor[] MessageServiceList { get { return _MessageServiceList.Values.ToArray(); } }

        public static MessageDistributor CreateMessageService(string servicename, string address)
        {
            MessageDistributor Mds = null;
            if (_MessageServiceList.Keys.Contains(servicename.ToUpper().Trim()))
            {
                Mds = _MessageServiceList[servicename.ToUpper().Trim()];
            }
            else
            {
                Mds = new MessageDistributor(servicename, address);
                _MessageServiceList.Add(servicename.ToUpper().Trim(), Mds);
            }
            return Mds;
        }

        public static MessageDistributor GetMessageService(string servicename)
        {
            if (_MessageServiceList.Keys.Contains(servicename.ToUpper().Trim()))
            {
                return _MessageServiceList[servicename.ToUpper().Trim()];
            }
            else return null;
        }

        public static void CloseMessageService(string servicename)
        {
            MessageDistributor md=GetMessageService(servicename);
            if (md!=null)
            {
                md.Close();
                _MessageServiceList.Remove(servicename.ToUpper().Trim());
            }
        }


        public event EventHandler<Message> MessageDelivered;

        public event EventHandler ServerConnectedEvent;

        public event EventHandler ServerDisconnectedEvent;

        public event EventHandler HeartBeatFromServer;

        public bool ServerConnected
        {
            get
            {
                if (_ServerConnected < 0) return false;
                else return true;
            }
        }

        private int _ServerConnected = 0;

        private System.Windows.Forms.Timer ServerConnectionChecker = null;

        private MessageSenderProxy MessageSender = null;

        public string ServiceName
        {
            get;
            private set;
        }

        public string Address
        {
            get;
            private set;
        }

        private MessageDistributor(string servicename,string address)
        {
            //創建服務端鏈接檢查器
            ServerConnectionChecker = new System.Windows.Forms.Timer();
            ServerConnectionChecker.Interval = 10000;
            ServerConnectionChecker.Tick += ServerConnectionChecker_Tick;
            ServerConnectionChecker.Start();
            ServiceName = servicename;
            Address = address == string.Empty ? address : address + "Message";
            Refresh();
        }

        private MessageDistributor(string servicename):this(servicename,string.Empty)
        {
        }

        private void ServerConnectionChecker_Tick(object sender, EventArgs e)
        {
            switch (_ServerConnected)
            {
                case 1:
                    _ServerConnected = 0; //當服務端保持鏈接的時候,此時為0,下一個週期的時候就會變成-1.
                    break;
                case 0:
                    _ServerConnected = -1; //當下一個週期來臨時,檢測到心跳包沒有發送過來,說明服務端斷開鏈接
                    break;
                case -1:
                    Refresh();   //保持服務端鏈接
                    break;
            }
        }

        public void SendMessage(Message message)
        {
            try
            {
                if (MessageDelivered != null) MessageDelivered(null, message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public void SendHeartBeat(string address)
        {
            if (_ServerConnected ==-1)
            {
                //設置連線狀態
                if (ServerConnectedEvent != null)
                {
                    try
                    {
                        ServerConnectedEvent(address, null);
                    }
                    catch
                    {

                    }
                   
                }
            }
            _ServerConnected = 1;
            //激活心跳包信號
            if (HeartBeatFromServer != null) HeartBeatFromServer(address, null);
        }

        private void Close()
        {
            try
            {
                try
                {
                    MessageSender.Abort();
                }
                catch
                {
                }
            }
            finally
            {
                ServerConnectionChecker.Stop();
                ServerConnectionChecker.Dispose();
            }
        }

        public void Refresh()
        {
            try
            {
                try
                {
                    if (MessageSender != null)
                    { MessageSender.Abort(); }
                }
                catch
                { }
                InstanceContext callbackInstance = new InstanceContext(this);
                if (this.Address==string.Empty)
                {
                    MessageSender = new MessageSenderProxy(callbackInstance, "MessageSender");
                }
                else
                {
                    NetTcpBinding binding = new NetTcpBinding();
                    EndpointAddress address = new EndpointAddress(this.Address);
                    MessageSender = new MessageSenderProxy(callbackInstance, binding, address);
                }
                MessageSender.Init(ServiceName);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                //設置鏈接狀態
                if (ServerDisconnectedEvent != null)
                {
                    try
                    {
                        ServerDisconnectedEvent(this.Address, null);
                    }
                    catch
                    {
                    }
                    
                }
                _ServerConnected = -1;
            }
        }

    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class MessageSenderProxy : System.ServiceModel.DuplexClientBase<IMessageSender>, IMessageSender
    {
        public MessageSenderProxy(System.ServiceModel.InstanceContext callbackInstance) :
            base(callbackInstance)
        {
        }
        
        public MessageSenderProxy(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) :
            base(callbackInstance, endpointConfigurationName)
        {
        }
        
        public MessageSenderProxy(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) :
            base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }
        
        public MessageSenderProxy(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
            base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }
        
        public MessageSenderProxy(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(callbackInstance, binding, remoteAddress)
        {
        }
    
        public void Init(string address)
        {
            base.Channel.Init(address);
        }
    }
}
