/*
 * Callback contract the service uses to push Message objects and heartbeat addresses one-way,
 * without waiting for a client reply.
 */
using System;
using System.ServiceModel;

namespace Tallatra.SAOT.Object
{
    [ServiceContract()]
    public interface IMessageSenderCallBack
    {
        [OperationContract(IsOneWay = true)]
        void SendMessage(Message message);

        [OperationContract(IsOneWay = true)]
        void SendHeartBeat(string address);
    }
}
