/*
 * Duplex WCF contract whose initiating Init(address) call opens a required session that receives
 * IMessageSenderCallBack callbacks.
 */
using System;
using System.ServiceModel;

namespace Tallatra.SAOT.Object
{
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IMessageSenderCallBack))]
    public interface IMessageSender
    {
        [OperationContract(IsOneWay = false, IsInitiating = true, IsTerminating = false)]
        void Init(string address);
    }
}
