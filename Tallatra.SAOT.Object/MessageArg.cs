/*
 * Event argument that wraps a Message with an IsCanceled flag a handler can set; it is not a
 * DataContract.
 */
using System;

namespace Tallatra.SAOT.Object
{
    public class MessageArg : EventArgs
    {
        private Message _MyMessage;
		
        public Message MyMessage
        {
            get { return _MyMessage; }
            set { _MyMessage = value; }
        }
        private bool _IsCanceled;
		
        public bool IsCanceled
        {
            get { return _IsCanceled; }
            set { _IsCanceled = value; }
        }
    }
}
