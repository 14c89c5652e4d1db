/*
 * Describes one event a workflow instance can accept. GetAvailableEvents returns it and RaiseEvent
 * takes it back. MethodName, Value, InstanceID and Type are only stored here, with no logic of
 * their own.
 */
using System.Runtime.Serialization;
using System;

namespace Tallatra.SAOT.Object
{
    [DataContract()]
    public class WorkflowEventInformation
    {
        private string _Title;
        [DataMember()]
        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }
        private string _MethodName;
        [DataMember()]
        public string MethodName
        {
            get { return _MethodName; }
            set { _MethodName = value; }
        }
        private string _Description;
        [DataMember()]
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        /// <summary>
        /// Declared as object, so the serializer must know the runtime type assigned here or
        /// serialization fails.
        /// </summary>
        private object _Value;
        [DataMember()]
        public object Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
        private Guid _InstanceID;
        [DataMember()]
        public Guid InstanceID
        {
            get { return _InstanceID; }
            set { _InstanceID = value; }
        }
        private bool _Visibility;
        [DataMember()]
        public bool Visibility
        {
            get { return _Visibility; }
            set { _Visibility = value; }
        }

        /// <summary>
        /// Visibility defaults to true only for objects built here. DataContractSerializer does not
        /// run constructors, so a deserialized payload that lacks Visibility yields false.
        /// </summary>
        public WorkflowEventInformation()
        {
            Visibility = true;
        }

        private string _Type;

        [DataMember()]
        public string Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

    }
}
