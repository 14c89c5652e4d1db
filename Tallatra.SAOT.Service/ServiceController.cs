/*
 * Static controller that opens and closes WCF net.tcp hosts for SAOTService<T> and MessageSender.
 * The parameterised methods host any number of endpoints, keyed by port plus the trimmed,
 * upper-cased endpoint name and tracked in one list per service kind. The parameterless methods
 * manage a single fixed host of each kind on port 8887. Open and fault notifications are written
 * to the console and re-raised through ServiceOpenedEvent and ServiceFaultEvent, with a
 * descriptive string as the sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Tallatra.SAOT.Object;

namespace Tallatra.SAOT.Service
{
	public class ServiceController
	{

		/// <summary>
		/// Single hosts used by the parameterless open and close methods, kept apart from the keyed
		/// lists.
		/// </summary>
		private static ServiceHost ServiceProviderHost = null;
		private static ServiceHost MessageSenderHost = null;
		private static List<ServiceStruct> ServiceHosts = new List<ServiceStruct>();
		private static List<ServiceStruct> MessageHosts = new List<ServiceStruct>();

		public static event EventHandler ServiceOpenedEvent;
		public static event EventHandler ServiceFaultEvent;

		/// <param name="type">Needed To Add KnownType</param>
		public static void AddKnowType(Type type)
		{
			Tallatra.SAOT.Object.KnowTypes.AddKnownType(type);
		}

		public static void OpenFunctionService<T>(int portnumber, string endpointname)
		{
			string key = portnumber.ToString() + endpointname.ToUpper().Trim();

			string address = "net.tcp://localhost:" + portnumber + "/" + endpointname + "Function";
			if (ServiceHosts.FirstOrDefault(s => s.ServiceKey == key) != null) { throw new ArgumentException("endpoint exists"); }
			// The binding reads its settings from the binding configuration named TCPBinding in
			// the application configuration.
			Binding binding = new NetTcpBinding("TCPBinding");
			ServiceHost serviceHost = new ServiceHost(typeof(SAOTService<T>));
			serviceHost.AddServiceEndpoint(typeof(ISAOTService), binding, address);
			// Handlers are attached before Open so the Opened notification is not missed.
			serviceHost.Opened += new EventHandler(ServiceProviderHost_Opened);
			serviceHost.Faulted += new EventHandler(ServiceProviderHost_Faulted);
			try
			{
				serviceHost.Open();
			}
			catch
			{
				// A host that fails to open is aborted and not recorded, and the exception reaches
				// the caller.
				serviceHost.Abort();
				throw;
			}
			ServiceHosts.Add(new ServiceStruct { ServiceKey = key, Address = address, ServiceHost = serviceHost });
		}

		public static void CloseFunctionService(int portnumber, string endpointname)
		{

			string key = portnumber.ToString() + endpointname.ToUpper().Trim();
			var item = ServiceHosts.FirstOrDefault(s => s.ServiceKey == key);
			if (item != null)
			{
				item.ServiceHost.Opened -= new EventHandler(ServiceProviderHost_Opened);
				item.ServiceHost.Faulted -= new EventHandler(ServiceProviderHost_Faulted);
				// A faulted host cannot be closed gracefully, so it is aborted; otherwise Close
				// lets pending work finish.
				if (item.ServiceHost.State == CommunicationState.Faulted)
					item.ServiceHost.Abort();
				else
					item.ServiceHost.Close();
				ServiceHosts.Remove(item);
			}
			else
			{ throw new ArgumentException("endpoint does not exist"); }
		}

		public static void OpenMessageService(int portnumber, string endpointname)
		{
			string key = portnumber.ToString() + endpointname.ToUpper().Trim();
			// Keys are built the same way as for function services but kept in a separate list, so
			// a function endpoint and a message endpoint may share port and name; their addresses
			// still differ by the Message suffix.
			string address = "net.tcp://localhost:" + portnumber + "/" + endpointname + "Message";
			if (MessageHosts.FirstOrDefault(s => s.ServiceKey == key) != null) { throw new ArgumentException("endpoint exists"); }
			Binding binding = new NetTcpBinding("TCPBinding");
			ServiceHost serviceHost = new ServiceHost(typeof(MessageSender));
			serviceHost.AddServiceEndpoint(typeof(IMessageSender), binding, address);
			serviceHost.Opened += new EventHandler(MessageSenderHost_Opened);
			serviceHost.Faulted += new EventHandler(MessageSenderHost_Faulted);
			// Messages that match no endpoint operation go to an empty handler, which discards
			// them.
			serviceHost.UnknownMessageReceived += new EventHandler<UnknownMessageReceivedEventArgs>(MessageSenderHost_UnknownMessageReceived);
			try
			{
				serviceHost.Open();
			}
			catch
			{
				serviceHost.Abort();
				throw;
			}
			MessageHosts.Add(new ServiceStruct { ServiceKey = key, Address = address, ServiceHost = serviceHost });
		}

		public static void CloseMessageService(int portnumber, string endpointname)
		{

			string key = portnumber.ToString() + endpointname.ToUpper().Trim();
			var item = MessageHosts.FirstOrDefault(s => s.ServiceKey == key);
			if (item != null)
			{
				item.ServiceHost.Opened -= new EventHandler(MessageSenderHost_Opened);
				item.ServiceHost.Faulted -= new EventHandler(MessageSenderHost_Faulted);
				item.ServiceHost.UnknownMessageReceived -= new EventHandler<UnknownMessageReceivedEventArgs>(MessageSenderHost_UnknownMessageReceived);
				if (item.ServiceHost.State == CommunicationState.Faulted)
					item.ServiceHost.Abort();
				else
					item.ServiceHost.Close();
				MessageHosts.Remove(item);
			}
			else
			{ throw new ArgumentException("endpoint does not exist"); }

		}


		public static void OpenFunctionService<T>()
		{
			Binding binding = new NetTcpBinding("TCPBinding");
			ServiceProviderHost = new ServiceHost(typeof(SAOTService<T>));
			// Fixed address on port 8887; this host is not added to ServiceHosts, so
			// GetAvaliableServices does not report it.
			ServiceProviderHost.AddServiceEndpoint(typeof(ISAOTService), binding, "net.tcp://localhost:8887/SAOTService");
			ServiceProviderHost.Opened += new EventHandler(ServiceProviderHost_Opened);
			ServiceProviderHost.Faulted += new EventHandler(ServiceProviderHost_Faulted);
			ServiceProviderHost.Open();
		}

		public static void OpenMessageService()
		{
			Binding binding = new NetTcpBinding("TCPBinding");
			MessageSenderHost = new ServiceHost(typeof(MessageSender));
			MessageSenderHost.AddServiceEndpoint(typeof(IMessageSender), binding, "net.tcp://localhost:8887/MessageSender");

			MessageSenderHost.Opened += new EventHandler(MessageSenderHost_Opened);
			MessageSenderHost.Faulted += new EventHandler(MessageSenderHost_Faulted);
			MessageSenderHost.UnknownMessageReceived += new EventHandler<UnknownMessageReceivedEventArgs>(MessageSenderHost_UnknownMessageReceived);
			MessageSenderHost.Open();
		}

		public static void CloseFunctionService()
		{
			// Requires a prior call to the parameterless OpenFunctionService, since the field is
			// null until then.
			if (ServiceProviderHost.State == CommunicationState.Faulted)
				ServiceProviderHost.Abort();
			else
				ServiceProviderHost.Close();
		}

		public static void CloseMessageService()
		{
			if (MessageSenderHost.State == CommunicationState.Faulted)
				MessageSenderHost.Abort();
			else
				MessageSenderHost.Close();
		}

		public static ServiceStruct[] GetAvaliableServices()
		{
			// Returns a copy of the list, so callers cannot change the registry through the array,
			// though the entries themselves are shared.
			return ServiceHosts.ToArray();
		}

		public static ServiceStruct[] GetAvaliableMessage()
		{
			return MessageHosts.ToArray();
		}


		private static void MessageSenderHost_UnknownMessageReceived(object sender, UnknownMessageReceivedEventArgs e)
		{
		}

		private static void MessageSenderHost_Faulted(object sender, EventArgs e)
		{
			Console.WriteLine("MessageSender Failed");
			// The sender passed on is a text label naming the service, not the host.
			if (ServiceFaultEvent != null)
				ServiceFaultEvent("MessageSender Failed", e);
		}

		private static void MessageSenderHost_Opened(object sender, EventArgs e)
		{
			Console.WriteLine("MessageSender Started");
			if (ServiceOpenedEvent != null)
				ServiceOpenedEvent("MessageSender Started", e);
		}

		private static void ServiceProviderHost_Faulted(object sender, EventArgs e)
		{
			Console.WriteLine("SAOTService Failed");
			if (ServiceFaultEvent != null)
				ServiceFaultEvent("SAOTService Failed", e);

		}

		private static void ServiceProviderHost_Opened(object sender, EventArgs e)
		{
			Console.WriteLine("SAOTService Started");
			if (ServiceOpenedEvent != null)
				ServiceOpenedEvent("SAOTService Started", e);
		}
	}
}
