/*
 * Record of one host opened by ServiceController's keyed methods: its port-and-name key, its
 * net.tcp address and the ServiceHost itself, used to find and close it later.
 */
using System.ServiceModel;

namespace Tallatra.SAOT.Service
{
	public class ServiceStruct
	{
		private string _ServiceKey;

		public string ServiceKey
		{
			get { return _ServiceKey; }
			set { _ServiceKey = value; }
		}
		
		private ServiceHost _ServiceHost;

		public ServiceHost ServiceHost
		{
			get { return _ServiceHost; }
			set { _ServiceHost = value; }
		}

		private string _Address;

		public string Address
		{
			get { return _Address; }
			set { _Address = value; }
		}
	}
}
