/*
 * Declares the WCF duplex contract between the JSON viewer host and its clients. JCommandUpdate
 * carries Send and Receive calls from client to service, and JCommandCallback is the one-way
 * channel back. JClientCommands is the duplex client proxy over that contract, and
 * JClientCommandsCallback is a client-side callback object that holds an Update delegate.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Resources.Modals
{
    /// <summary>
    /// wcf communictions
    /// </summary>
    public class JsonViewerWcfInterface
    {
        #region Client Callback class
        public class JClientCommands : DuplexClientBase<JCommandUpdate>
        {
            public JClientCommands(InstanceContext instance, Binding binding, EndpointAddress address) : base(instance, binding, address)
            {
            }
        }
        public class JClientCommandsCallback : JCommandCallback
        {
            public Update UpdateDelegate { get; set; }
            public JClientCommandsCallback() { }
            public JClientCommandsCallback(Update update) { UpdateDelegate = update; }
            public void Callback(object value)
            {
            }
            public delegate void Update(object value);
        }
        #endregion

        #region proposed wcfInterface
        /// <summary>
        /// Naming JCommandCallback as the callback contract means a client must supply an
        /// InstanceContext wrapping a JCommandCallback, as JsonWcf.CreateClient does.
        /// </summary>
        [ServiceContract(Namespace = "http://OPC.Expert.Sample", CallbackContract = typeof(JCommandCallback))]
        public interface JCommandUpdate
        {
            [OperationContract]
            void Send(string topic, object value);
            [OperationContract]
            void Receive(string topic, object value);
        }
        public interface JCommandCallback
        {
            [OperationContract(IsOneWay = true)]
            void Callback(object value);
        }
        #endregion //proposed wcfInterface
    }
}
