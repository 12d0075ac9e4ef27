/*
 * Hosts the JCommandUpdate WCF service over net.tcp and builds clients for it. Constructing a
 * JsonWcf opens a ServiceHost at once, using this object as the single service instance. Incoming
 * Send and Receive calls are passed to the JsonSend and JsonReceive delegates when they are set.
 * CreateClient builds a duplex channel to such a host with a matching NetTcpBinding. Close shuts
 * the host down on a background task.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml;

namespace Resources.Modals
{
    /// <summary>
    /// WCF binding which supports bidirectional communication.
    /// </summary>
    public class JsonWcf :JsonViewerWcfInterface.JCommandUpdate, IJsonTreeViewer
    {
        public string EndPoint { get; private set; } 
        public System.Uri Uri { get; private set; } = new System.Uri("net.tcp://localhost");
        private ServiceHost ServiceHost { get; set; }
        public SendJsonAsync JsonSend { get; set; }
        public SendJsonAsync JsonReceive { get; set; }
        public JsonWcf(string computer = "localhost", int port = 49808)        
        {
            Uri = new System.Uri($"net.tcp://{computer.ToString()}");
            EndPoint = $"net.tcp://{computer.ToString()}:{port}";
            Initialize();
        }
        public static JsonViewerWcfInterface.JCommandUpdate CreateClient(string computer = "localhost", int port = 49808)
        {
            return CreateClient(new Uri($"net.tcp://{computer.ToString()}:{port}"));
        }
        public static JsonViewerWcfInterface.JCommandUpdate CreateClient(Uri uri)
        {
            // SecurityMode.None and the maximal sizes and quotas match the service binding set up
            // in Initialize, so client and host can exchange messages of any size.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None)
            {
                MaxBufferPoolSize = long.MaxValue,
                MaxBufferSize = int.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
            };
            // A call to an unreachable or busy host fails after 3 seconds instead of the binding's
            // default timeout.
            binding.SendTimeout = TimeSpan.FromMilliseconds(3000);
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;

            EndpointAddress endpoint = new EndpointAddress(uri);

            JsonViewerWcfInterface.JClientCommandsCallback callback = new JsonViewerWcfInterface.JClientCommandsCallback();
            InstanceContext context = new InstanceContext(callback);
            JsonViewerWcfInterface.JClientCommands commands = new JsonViewerWcfInterface.JClientCommands(context, binding, endpoint);
            // The channel comes from the duplex proxy's ChannelFactory, which carries the callback
            // InstanceContext. The JClientCommands object itself is not kept.
            return commands.ChannelFactory.CreateChannel();
        }
        private void Initialize()
        {
            // Passing this object as the service instance requires InstanceContextMode.Single,
            // which is set below before Open.
            ServiceHost serviceHost = new ServiceHost(this, new Uri[] { Uri });
            string endpoint = EndPoint;

            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None)
            {
                MaxBufferSize = int.MaxValue,
                MaxBufferPoolSize = long.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
            };

            XmlDictionaryReaderQuotas readerQuotas = new XmlDictionaryReaderQuotas()
            {
                MaxStringContentLength = int.MaxValue,
                MaxDepth = int.MaxValue,
                MaxArrayLength = int.MaxValue,
                MaxBytesPerRead = int.MaxValue,
                MaxNameTableCharCount = int.MaxValue
            };
            // The quotas are set through reflection, which has the same effect as assigning the
            // ReaderQuotas property.
            binding.GetType().GetProperty("ReaderQuotas").SetValue(binding, readerQuotas);
            var behavior = serviceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>();
            behavior.InstanceContextMode = InstanceContextMode.Single;


            // Makes sure faults never carry exception details, whether or not a debug behavior is
            // already present.
            var debugBehavior = serviceHost.Description.Behaviors.Find<System.ServiceModel.Description.ServiceDebugBehavior>();
            if (debugBehavior == null)
            {
                serviceHost.Description.Behaviors.Add(new System.ServiceModel.Description.ServiceDebugBehavior() { IncludeExceptionDetailInFaults = false });
            }
            else
            {
                if (debugBehavior.IncludeExceptionDetailInFaults)
                {
                    debugBehavior.IncludeExceptionDetailInFaults = false;
                }
            }

            serviceHost.AddServiceEndpoint(typeof(JsonViewerWcfInterface.JCommandUpdate), binding, endpoint);

            serviceHost.Open();

            ServiceHost = serviceHost;
        }
        public void Close()
        {
            // Close returns at once, and any error while closing the host is ignored.
            Task.Run(() =>
            {
                try
                {
                    ServiceHost.Close();
                }
                catch (Exception)
                {
                }
            });
        }

        public void Receive(string topic, object value)
        {
            // WCF calls this when a client calls Receive. With no delegate set, the call does
            // nothing.
            JsonReceive?.Invoke(topic,value);
        }

        public void Send(string topic, object value)
        {
            JsonSend?.Invoke(topic, value);
        }
    }
}
