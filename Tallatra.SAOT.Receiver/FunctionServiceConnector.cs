using Tallatra.SAOT.Object;
using Tallatra.SAOT.Receiver;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Linq;

namespace Tallatra.SAOT.Receiver
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class ServiceProxy : System.ServiceModel.ClientBase<ISAOTService>, ISAOTService
    {
        public ServiceProxy() {

        }
        public ServiceProxy(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }
        
        public ServiceProxy(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public ServiceProxy(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public ServiceProxy(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public System.Guid CreateWorkflow(string workflow, System.Collections.Generic.Dictionary<string, object> paramters)
        {
            return base.Channel.CreateWorkflow(workflow, paramters);
        }

        public System.Guid CreateWorkflowByAssembly(string assemblyname, string workflow, System.Collections.Generic.Dictionary<string, object> paramters)
        {
            return base.Channel.CreateWorkflowByAssembly(assemblyname, workflow, paramters);
        }

        public string GetStateName(System.Guid guid)
        {
            return base.Channel.GetStateName(guid);
        }

        public WorkflowEventInformation[] GetAvailableEvents(System.Guid guid)
        {
            return base.Channel.GetAvailableEvents(guid);
        }

        public void RaiseEvent(WorkflowEventInformation wfevent, System.Guid instanceid, object bindobject)
        {
            base.Channel.RaiseEvent(wfevent, instanceid, bindobject);
        }

        public string GetStateNameByAssembly(string assemblyname, System.Guid guid)
        {
            return base.Channel.GetStateNameByAssembly(assemblyname,guid);
        }

        public WorkflowEventInformation[] GetAvailableEventsByAssembly(string assemblyname, System.Guid guid)
        {
            return base.Channel.GetAvailableEventsByAssembly(assemblyname,guid);
        }

        public void RaiseEventByAssembly(string assemblyname, WorkflowEventInformation wfevent, System.Guid instanceid, object bindobject)
        {
            base.Channel.RaiseEventByAssembly(assemblyname,wfevent, instanceid, bindobject);
        }

        public object Inovke(string methodname,params object[] args)
        {
            return base.Channel.Inovke(methodname,args);
        }
    }

    public class SAOTServiceStructre<T> where T : IStandardService
    {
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

        public SAOTServiceStructre(string servicename, string address)
        {
            ServiceName = servicename;
            Address = address;
            MessageDistributor.CreateMessageService(servicename, address); //讯息服务
            FunctionServiceConnector.CreateFunctionService<T>(servicename, address); //功能服务
        }

        public MessageDistributor MessageService
        {
            get
            {
                return MessageDistributor.GetMessageService(ServiceName);
            }
        }

        /// <summary>
        /// 功能对象连接器,此处需要指定类型,并在之前创建功能服务,注意T与TMyType类型要求一致
        /// </summary>
        public TMyType GetFunctionService<TMyType>() where TMyType:IStandardService
        {
            return (TMyType)(object)FunctionServiceConnector.GetFunctionService<T>(ServiceName);
        }

        /// <summary>
        /// 关闭一个服务结构
        /// </summary>
        public void CloseService()
        {
            MessageDistributor.CloseMessageService(ServiceName);
            FunctionServiceConnector.CloseFunctionService(ServiceName);
        }
    }

    /// <summary>
    /// 功能服务连接器,其基础是内置类型连接器
    /// </summary>
    public class FunctionServiceConnector
    {
        public static string StandardEndpointPath { get; set; }

        static List<ProxyStructure> FunctionServiceClients = new List<ProxyStructure>(); //透过静态创建实例

        public static ServiceProxy[] FunctionServiceList { get { return FunctionServiceClients.Select(p => p.RegisterProxy).ToArray(); } }

        public static T CreateFunctionService<T>(string name,string path) where T:IStandardService
        {
            var p=FunctionServiceClients.FirstOrDefault(s => s.Name == name.ToUpper().Trim());
            if (p==null)
            {
                p= new ProxyStructure() { RegisterPath = path + "Function", Name = name.ToUpper().Trim() };
                FunctionServiceClients.Add(p);
            }
           return OpenService<T>(p);
        }

        public static T GetFunctionService<T>(string name) where T:IStandardService
        {
            var p=FunctionServiceClients.FirstOrDefault(s => s.Name == name.ToUpper().Trim());
            if (p == null) return default(T);
            return OpenService<T>(p);
        }


        private static T OpenService<T>(ProxyStructure proxy) 
        {
            bool reopen = true;
            try
            {
                if (proxy.RegisterProxy != null && (DateTime.Now - proxy.RegisterTime).TotalMinutes < 2)
                {
                    if (proxy.RegisterProxy.State != CommunicationState.Faulted)
                        reopen = false;
                }

                if (reopen)
                {
                    var binding = new NetTcpBinding("TCPBinding");
                    var address = new EndpointAddress(proxy.RegisterPath);
                    proxy.RegisterTime = DateTime.Now;
                    if (proxy.RegisterProxy != null && proxy.RegisterProxy.State == CommunicationState.Faulted)
                        proxy.RegisterProxy.Abort();
                    proxy.RegisterProxy = new ServiceProxy(binding, address);
                    proxy.RegisterProxy.Open();

                }
                return (T)(object)proxy.RegisterProxy;
            }
            catch
            {
                return default(T);
            }
        }

        public static void AddKnownType(Type type)
        {
            KnowTypes.AddKnownType(type);
        }

        public static void CloseFunctionService(string servicename)
        {
            var p=FunctionServiceClients.FirstOrDefault(s=>s.Name==servicename.ToUpper().Trim());
            if (p == null) return;
            var pp=p.RegisterProxy;
            if (pp != null)
            {
                try
                {
                    pp.Abort();
                }
                catch
                { 
                    
                }
                finally
                {
                    FunctionServiceClients.Remove(p);
                }
            }
            else
            {
                FunctionServiceClients.Remove(p);
            }
        }
    }
}
