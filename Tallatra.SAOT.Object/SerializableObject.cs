/*
 * Base class for data contracts that round-trips unknown serialized members and offers change
 * notification. ExtensionData holds members the DataContractSerializer could not map, so a newer
 * payload survives a read-and-write cycle. The field is NonSerialized, so binary serialization
 * skips it. Subclasses call RaisePropertyChanged from their setters to notify subscribers.
 */
namespace Tallatra.SAOT.Object
{
    /// <summary>
    /// 可序列化对象
    /// </summary>
    [global::System.Serializable()]
    [global::System.Runtime.Serialization.DataContractAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    public class SerializableObject : object, global::System.Runtime.Serialization.IExtensibleDataObject, global::System.ComponentModel.INotifyPropertyChanged {
        
        [global::System.NonSerializedAttribute()]
        private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        /// <summary>
        /// Private backing delegate. The public PropertyChanged accessors are Synchronized, which
        /// locks on the instance, so concurrent subscribe and unsubscribe calls cannot lose
        /// handlers.
        /// </summary>
        private event global::System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent;
        
        /// <summary>
        ///属性修改时引发此事件。
        /// </summary>
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.PropertyChangedEvent += value;
            }
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.PropertyChangedEvent -= value;
            }
        }

        /// <summary>
        ///引发 SerializableObject 属性修改的事件。
        /// </summary>
        /// <param name="propertyName">已修改属性的名称</param>
        protected void RaisePropertyChanged(string propertyName) {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChangedEvent;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
