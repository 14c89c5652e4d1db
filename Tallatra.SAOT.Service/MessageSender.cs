/*
 * Each WCF session is for one client. Init records the client's address and callback channel and
 * subscribes the session to EventEngine's heartbeat and message events, so each timer tick and
 * each EventEngine.SendMessage is forwarded to every client still subscribed. When forwarding
 * fails with a communication, disposal or timeout error, the session unsubscribes from both events
 * and a dropped client stops receiving calls; other exceptions are ignored and the subscription is
 * kept.
 */
using System;
using System.ServiceModel;
using Tallatra.SAOT.Object;

namespace Tallatra.SAOT.Service
{
	/// <summary>
	/// Values are powers of two, so destinations can be combined with bitwise or.
	/// </summary>
	[Flags]
	public enum MessageDestination { Default = 0, WCF = 1, Database = 2, Email = 4 };

	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class MessageSender : IMessageSender
	{

		IMessageSenderCallBack _CallBack;
		string ServiceName = string.Empty;

		public MessageSender()
		{
		}

		public void Init(string address)
		{
			ServiceName = address;
			_CallBack = OperationContext.Current.GetCallbackChannel<IMessageSenderCallBack>();
			EventEngine.MessageSending += new EventHandler<Message>(EventEngine_MessageSending);
			EventEngine.HeartBeatEvent += new EventHandler(EventEngine_HeartBeatEvent);
		}

		void EventEngine_HeartBeatEvent(object sender, EventArgs e)
		{
			try
			{
				_CallBack.SendHeartBeat(ServiceName);
			}
			catch (Exception ex)
			{
				if (ex is CommunicationException || ex is ObjectDisposedException || ex is TimeoutException)
				{
					// Removing a newly built delegate works because delegates compare equal by
					// target and method, so only this instance's handler is detached.
					EventEngine.HeartBeatEvent -= new EventHandler(EventEngine_HeartBeatEvent);
					EventEngine.MessageSending -= new EventHandler<Message>(EventEngine_MessageSending);
				}
			}
		}

		void EventEngine_MessageSending(object sender, Message e)
		{
			try
			{
				e.ServiceName = ServiceName;
				this._CallBack.SendMessage(e);
			}
			catch (Exception ex)
			{
				if (ex is CommunicationException || ex is ObjectDisposedException || ex is TimeoutException)
				{
					EventEngine.HeartBeatEvent -= new EventHandler(EventEngine_HeartBeatEvent);
					EventEngine.MessageSending -= new EventHandler<Message>(EventEngine_MessageSending);
				}
			}



		}
	}
}
