/*
 * Message carries a notification through the SendMessage callback. Because it is a DataContract,
 * only members marked DataMember cross the wire: here the twelve public properties, while the
 * backing fields stay out of the contract. Deriving from EventArgs also lets the object serve as
 * local event data. Unset string members arrive as null and unset DateTime members as
 * DateTime.MinValue.
 */
using System;
using System.Runtime.Serialization;

namespace Tallatra.SAOT.Object
{
    [DataContract]
    public class Message:EventArgs
    {
        private string _Title;
        [DataMember]
        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }
        private string _Content;
        [DataMember]
        public string Content
        {
            get { return _Content; }
            set { _Content = value; }
        }
        private string _Context;
        [DataMember]
        public string Context
        {
            get { return _Context; }
            set { _Context = value; }
        }
        private DateTime _Createtime;
        /// <summary>
        /// With no Name given on DataMember, the wire name is the property name, so renaming
        /// Createtime changes the serialized contract.
        /// </summary>
        [DataMember]
        public DateTime Createtime
        {
            get { return _Createtime; }
            set { _Createtime = value; }
        }
        private string _PrimaryID;
        [DataMember]
        public string PrimaryID
        {
            get { return _PrimaryID; }
            set { _PrimaryID = value; }
        }
        private string _Sender;
        [DataMember]
        public string Sender
        {
            get { return _Sender; }
            set { _Sender = value; }
        }
        private string _To;
        /// <summary>
        /// To and CC are plain strings, and nothing here enforces a format or splits multiple
        /// recipients.
        /// </summary>
        [DataMember]
        public string To
        {
            get { return _To; }
            set { _To = value; }
        }
        private string _CC;
        [DataMember]
        public string CC
        {
            get { return _CC; }
            set { _CC = value; }
        }
        private DateTime _ExpiredTime;
        /// <summary>
        /// Nothing in this class checks ExpiredTime against Createtime.
        /// </summary>
        [DataMember]
        public DateTime ExpiredTime
        {
            get { return _ExpiredTime; }
            set { _ExpiredTime = value; }
        }
        private string _Attachment;
        [DataMember]
        public string Attachment
        {
            get { return _Attachment; }
            set { _Attachment = value; }
        }
        private string _FunctionCode;
        [DataMember]
        public string FunctionCode
        {
            get { return _FunctionCode; }
            set { _FunctionCode = value; }
        }
        private string _ServiceName;
        [DataMember]
        public string ServiceName
        {
            get { return _ServiceName; }
            set { _ServiceName = value; }
        }
    }
}
