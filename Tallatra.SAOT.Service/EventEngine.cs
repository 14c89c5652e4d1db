/*
 * Static event hub: a timer raises HeartBeatEvent every two seconds, and SendMail, SendMessage and
 * SaveMessage pass a Message to the handlers subscribed to the matching event. Handlers are raised
 * with a null sender. An exception from any handler is written to the console and rethrown to the
 * caller, so handlers later in that invocation list do not run.
 */
using System;
using Tallatra.SAOT.Object;

namespace Tallatra.SAOT.Service
{
	public class EventEngine
	{

		public static event EventHandler HeartBeatEvent;

		public static event EventHandler<Message> MessageSending;

		public static event EventHandler<Message> EmailSending;

		public static event EventHandler<Message> DataSaving;

		static System.Timers.Timer HeartBeatTrigger = null;

		static EventEngine()
		{
			// The timer starts the first time the class is used and fires on thread-pool threads,
			// so heartbeat handlers can run at the same time as any other code.
			HeartBeatTrigger = new System.Timers.Timer(2000);
			HeartBeatTrigger.Elapsed += new System.Timers.ElapsedEventHandler(HeartBeatTrigger_Elapsed);
			HeartBeatTrigger.Start();
		}


		private static void HeartBeatTrigger_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (HeartBeatEvent != null)
				HeartBeatEvent(null, null);
		}

		public static void SendMail(Message message)
		{
			if (EmailSending != null)
			{
				try
				{
					EmailSending(null, message);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
					throw;
				}
			}
		}

		public static void SendMessage(Message message)
		{
			if (MessageSending != null)
			{
				try
				{
					MessageSending(null, message);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
					throw;
				}
			}
		}

		public static void SaveMessage(Message message)
		{
			if (DataSaving != null)
			{
				try
				{
					DataSaving(null, message);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
					throw;
				}
			}
		}



	}
}
