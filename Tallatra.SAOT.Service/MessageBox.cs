/*
 * Registry of MessageBox entries, each keyed by a function code and carrying switches for the
 * channels a message goes to. A static list holds the registered boxes. AddMessageBox requires a
 * non-empty code and name and a code not already registered. Loading and saving the list is left
 * to subscribers of LoadingEvent and SavingEvent. An instance's SendMessage stamps the message and
 * lets BeforeMessage handlers cancel it. It then routes the message through EventEngine to the
 * database, email and message channels and reports the outcome through AfterMessage or
 * AfterMessageError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Tallatra.SAOT.Object;
using System.ServiceModel;

namespace Tallatra.SAOT.Service
{
	[Serializable]
	[DataContract]
	public class MessageBox
	{
		#region 事件委托

		public delegate void MesageBoxPersistence(List<MessageBox> messageboxes);

		public delegate void MessageHandle(MessageArg e);

		public delegate void MessageErrHandle(MessageArg e, Exception exception);

		[field: NonSerialized]
		public static event MessageHandle BeforeMessage;

		[field: NonSerialized]
		public static event MessageHandle AfterMessage;

		[field: NonSerialized]
		public static event MessageErrHandle AfterMessageError;

		[field: NonSerialized]
		public static event MesageBoxPersistence LoadingEvent;

		[field: NonSerialized]
		public static event MesageBoxPersistence SavingEvent;

		#endregion

		#region 属性字段

		private string _FunctionCode;
		[DataMember]
		public string FunctionCode
		{
			get { return _FunctionCode; }
			set { _FunctionCode = value; }
		}

		private string _Name;
		[DataMember]
		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}

		/// <summary>
		/// Description has no DataMember attribute, so data contract serialization leaves it out
		/// while the other instance properties are included.
		/// </summary>
		private string _Description;
		public string Description
		{
			get { return _Description; }
			set { _Description = value; }
		}

		private bool _MessageEnable;
		[DataMember]
		public bool MessageEnable
		{
			get { return _MessageEnable; }
			set { _MessageEnable = value; }
		}

		private bool _EmailEnable;
		[DataMember]
		public bool EmailEnable
		{
			get { return _EmailEnable; }
			set { _EmailEnable = value; }
		}

		private bool _DatabaseEnable;
		[DataMember]
		public bool DatabaseEnable
		{
			get { return _DatabaseEnable; }
			set { _DatabaseEnable = value; }
		}

		private string _DefaultEmailAddress;
		[DataMember]
		public string DefaultEmailAddress
		{
			get { return _DefaultEmailAddress; }
			set { _DefaultEmailAddress = value; }
		}

		private static List<MessageBox> _MessageBoxes;

		public static List<MessageBox> MessageBoxes
		{
			get { return _MessageBoxes; }
			private set { _MessageBoxes = value; }
		}

		#endregion

		static MessageBox()
		{
			MessageBoxes = new List<MessageBox>();
		}

		public static MessageBox GetMessageBoxByFunctionCode(string functionCode)
		{
			try
			{
				// SingleOrDefault throws when two boxes share the code; the catch turns that, and
				// any other failure, into null, the same result as no match.
				return MessageBoxes.SingleOrDefault(item => item.FunctionCode == functionCode);
			}
			catch
			{
				return null;
			}
		}

		public static void AddMessageBox(MessageBox messageBox)
		{
			if (MessageBoxes == null) { MessageBoxes = new List<MessageBox>(); }
			// Each failed check is reported as ArgumentNullException, including a code that is
			// already registered; the message text tells the cases apart.
			if (string.IsNullOrEmpty(messageBox.FunctionCode)) { throw new ArgumentNullException("messageBox.FunctionCode is null"); }
			if (string.IsNullOrEmpty(messageBox.Name)) { throw new ArgumentNullException("messageBox.Name is null"); }
			if (GetMessageBoxByFunctionCode(messageBox.FunctionCode) != null) { throw new ArgumentNullException("FunctionCode is not unique"); }
			lock (MessageBoxes)
			{
				MessageBoxes.Add(messageBox);
			}
		}

		public static void RemoveMessageBoxByFunction(string functionCode)
		{
			if (MessageBoxes == null) { return; }
			lock (MessageBoxes)
			{
				MessageBoxes.RemoveAll(item => item.FunctionCode == functionCode);
			}
		}

		public static void LoadingMessageBoxes()
		{
			if (MessageBoxes == null) { MessageBoxes = new List<MessageBox>(); }
			// Subscribers receive the live static list, so entries they add to it become the
			// registered boxes; with no subscriber nothing changes.
			if (LoadingEvent != null)
				LoadingEvent(MessageBoxes);
		}

		public static void SavingMessageBoxes()
		{
			if (SavingEvent != null)
				SavingEvent(MessageBoxes);
		}

		public MessageBox(string functioncode)
		{
			FunctionCode = functioncode;
		}

		public void SendMessage(Message message)
		{
			// The message gets this box's code and the current local time before any handler sees
			// it.
			message.FunctionCode = FunctionCode;
			message.Createtime = DateTime.Now;
			MessageArg Arg = new MessageArg { MyMessage = message, IsCanceled = false };
			// Exceptions from BeforeMessage handlers are swallowed, so a failing handler neither
			// blocks nor cancels sending; only setting IsCanceled on the argument stops it.
			try
			{
				if (BeforeMessage != null)
					BeforeMessage(Arg);
			}
			catch
			{
			}
			if (Arg.IsCanceled)
			{
			}
			else
			{
				try
				{
					// Channels run in the order database, email, message. The first one that
					// throws skips the rest, raises AfterMessageError with the exception and
					// returns without raising AfterMessage.
					if (DatabaseEnable)
					{
						EventEngine.SaveMessage(message);
					}
					if (EmailEnable)
					{
						EventEngine.SendMail(message);
					}
					if (MessageEnable)
					{
						EventEngine.SendMessage(message);
					}
				}
				catch (Exception ex)
				{
					if (AfterMessageError != null)
						AfterMessageError(Arg, ex);
					return;
				}
				try
				{
					if (AfterMessage != null)
						AfterMessage(Arg);
				}
				catch
				{
				}
			}
		}
	}
}
