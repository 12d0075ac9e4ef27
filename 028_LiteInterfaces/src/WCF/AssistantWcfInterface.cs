/*
 * Defines the duplex WCF contract. IAssistantCommandUpdate carries Send and Command from the
 * client to the service, and IAssistantCommandCallback carries the matching calls from the service
 * back to the client. AssistantClientCommands is the proxy type that binds a callback object to
 * the contract.
 */
using System.ServiceModel;

namespace LiteInterfaces.WCF
{
    public class AssistantWcfInterface
    {
        [ServiceContract(Namespace = "http://assistant.sample.example", CallbackContract = typeof(IAssistantCommandCallback))]
        public interface IAssistantCommandUpdate
        {
            [OperationContract]
            object Send(string json);

            [OperationContract]
            object Command(string command, params object[] args);
        }
        public interface IAssistantCommandCallback
        {
            /// <summary>
            /// The call is not one-way, so the service waits for the reply object that the client
            /// returns.
            /// </summary>
            [OperationContract(IsOneWay = false)]
            object UpdateCallback(string value);
            [OperationContract(IsOneWay = false)]
            object CommandCallback(string command, params object[] args);
        }

        public class AssistantClientCommands : DuplexClientBase<IAssistantCommandUpdate>
        {
            public AssistantClientCommands(InstanceContext instance, System.ServiceModel.Channels.Binding binding, EndpointAddress address) : base(instance, binding, address)
            {

            }
        }
    }
}
