/*
 * Hosts the duplex contract over net.tcp inside this process and builds clients for it. The
 * constructor opens a ServiceHost around this one object, so Send and Command from every client
 * reach the same UpdateReceived and CommandReceived delegates. Each call returns whatever the
 * delegate returns, or null if the delegate is unset. The static CreateClient methods return an
 * AssistantWcfClient that is already wired to a new channel, and Close stops the host without
 * waiting.
 */
using System;
using System.Threading.Tasks;
using System.ServiceModel;
using System.Xml;

namespace LiteInterfaces.WCF
{
    public class AssistantWcfServer : AssistantWcfInterface.IAssistantCommandUpdate
    {
        public string EndPoint { get; private set; }
        private ServiceHost ServiceHost { get; set; }

        public UpdateDelegate UpdateReceived { get; set; }
        public CommandDelegate CommandReceived { get; set; }
        public Uri Uri { get; private set; } = new Uri("net.tcp://localhost");
        public AssistantWcfServer(string computer = "localhost", int port = 49810)
        {
            Uri = new Uri($"net.tcp://{computer.ToString()}");
            EndPoint = $"net.tcp://{computer.ToString()}:{port}";
            Initialize();
        }

        public static AssistantWcfClient CreateClient(string computer = "localhost", int port = 49810, int send_timeout = 5000)
        {
            return CreateClient(new Uri($"net.tcp://{computer.ToString()}:{port}"), send_timeout);
        }
        public static AssistantWcfClient CreateClient(Uri uri, int send_timeout)
        {

            // send_timeout is in milliseconds. The message, buffer and reader quotas are raised to
            // their maxima so that large JSON strings and argument arrays are not rejected on this
            // channel.
            NetTcpBinding binding = new NetTcpBinding()
            {
                MaxBufferPoolSize = long.MaxValue,
                MaxBufferSize = int.MaxValue,
                MaxReceivedMessageSize = 2147483647,
                SendTimeout = TimeSpan.FromMilliseconds(send_timeout),
            };
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;

            var endpoint = new EndpointAddress(uri);
            var assistantWcfClient = new AssistantWcfClient();
            // The InstanceContext wraps the client that is returned, so callbacks on this channel
            // reach its UpdateCallback and CommandCallback.
            AssistantWcfInterface.AssistantClientCommands assistant = new AssistantWcfInterface.AssistantClientCommands(new InstanceContext(assistantWcfClient), binding, endpoint);
            assistantWcfClient.SetChannel(assistant.ChannelFactory.CreateChannel());
            return assistantWcfClient;
        }
        private void Initialize()
        {
            // Passing this makes the host run a singleton, which needs InstanceContextMode.Single
            // to be set, as it is next, before Open.
            var host = new ServiceHost(this, Uri);
            var address = EndPoint;
            var binding = new NetTcpBinding();

            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
            var serviceDebug = host.Description.Behaviors.Find<System.ServiceModel.Description.ServiceDebugBehavior>();
            // Exception details are kept out of faults whether or not a debug behavior is already
            // present.
            if (serviceDebug == null)
            {
                host.Description.Behaviors.Add(new System.ServiceModel.Description.ServiceDebugBehavior() { IncludeExceptionDetailInFaults = false });
            }
            else
            {
                if (serviceDebug.IncludeExceptionDetailInFaults)
                {
                    serviceDebug.IncludeExceptionDetailInFaults = false;
                }
            }

            host.AddServiceEndpoint(typeof(AssistantWcfInterface.IAssistantCommandUpdate), binding, address);
            host.Open();
            ServiceHost = host;
        }

        public void Close()
        {
            // Returns at once; the close runs on a pool thread, and any exception it throws is
            // discarded.
            var _ = System.Threading.Tasks.Task.Run(() =>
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
        public object Send(string json)
        {
            return UpdateReceived?.Invoke(json);
        }

        public object Command(string command, params object[] args)
        {
            return CommandReceived?.Invoke(command, args);
        }
    }



}
