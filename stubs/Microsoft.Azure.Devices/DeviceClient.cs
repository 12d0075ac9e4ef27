// Plain stand-in for the Azure IoT Hub device SDK (Microsoft.Azure.Devices.Client): a device's connection to its hub.
// Azure IoT Hub is a cloud service that cannot be reached here: OpenAsync reports Disconnected to the status handler
// and fails with IotHubCommunicationException, and sending or receiving on an unopened client fails the same way.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Azure.Devices.Client.Exceptions;
using Microsoft.Azure.Devices.Shared;

namespace Microsoft.Azure.Devices.Client
{
    public enum ConnectionStatus
    {
        Disconnected,
        Connected,
        Disconnected_Retrying,
        Disabled
    }

    public enum ConnectionStatusChangeReason
    {
        Connection_Ok,
        Expired_SAS_Token,
        Device_Disabled,
        Bad_Credential,
        Retry_Expired,
        No_Network,
        Communication_Error,
        Client_Close
    }

    public delegate void ConnectionStatusChangesHandler(ConnectionStatus status, ConnectionStatusChangeReason reason);

    public delegate Task ReceiveMessageCallback(Message message, object userContext);

    public class Message : IDisposable
    {
        private readonly byte[] bytes;

        public Message(byte[] byteArray)
        {
            bytes = byteArray ?? new byte[0];
        }

        public string ContentType { get; set; }
        public string ContentEncoding { get; set; }

        public byte[] GetBytes() => (byte[])bytes.Clone();
        public Stream GetBodyStream() => new MemoryStream(bytes, false);

        public void Dispose()
        {
        }
    }

    public class DeviceClient : IDisposable
    {
        private readonly string hostName;
        private ConnectionStatusChangesHandler statusHandler;

        private DeviceClient(string hostName, string deviceId)
        {
            this.hostName = hostName;
            DeviceId = deviceId;
        }

        public static DeviceClient CreateFromConnectionString(string connectionString)
        {
            var values = HubConnection.Parse(connectionString);
            if (!values.TryGetValue("DeviceId", out string deviceId))
                throw new ArgumentException("The connection string has no DeviceId");
            return new DeviceClient(values["HostName"], deviceId);
        }

        public static DeviceClient CreateFromConnectionString(string connectionString, string deviceId)
        {
            var values = HubConnection.Parse(connectionString);
            if (string.IsNullOrEmpty(deviceId) && !values.TryGetValue("DeviceId", out deviceId))
                throw new ArgumentException("The connection string has no DeviceId");
            return new DeviceClient(values["HostName"], deviceId);
        }

        internal string DeviceId { get; }

        public uint OperationTimeoutInMilliseconds { get; set; } = 4 * 60 * 1000;

        public void SetConnectionStatusChangesHandler(ConnectionStatusChangesHandler statusChangesHandler)
        {
            statusHandler = statusChangesHandler;
        }

        public Task OpenAsync()
        {
            statusHandler?.Invoke(ConnectionStatus.Disconnected, ConnectionStatusChangeReason.Retry_Expired);
            return Unreachable<bool>();
        }

        public Task CloseAsync()
        {
            statusHandler?.Invoke(ConnectionStatus.Disabled, ConnectionStatusChangeReason.Client_Close);
            return Task.FromResult(0);
        }

        public Task SendEventAsync(Message message) => Unreachable<bool>();
        public Task<Twin> GetTwinAsync() => Unreachable<Twin>();
        public Task SetReceiveMessageHandlerAsync(ReceiveMessageCallback messageHandler, object userContext) => Unreachable<bool>();

        private Task<T> Unreachable<T>()
        {
            TaskCompletionSource<T> result = new TaskCompletionSource<T>();
            result.SetException(new IotHubCommunicationException("Azure IoT Hub \"" + hostName + "\" cannot be reached: this build uses a stand-in for the Azure IoT SDK"));
            return result.Task;
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.Azure.Devices.Client.Exceptions
{
    public class IotHubException : Exception
    {
        public IotHubException(string message) : base(message)
        {
        }
    }

    public class IotHubCommunicationException : IotHubException
    {
        public IotHubCommunicationException(string message) : base(message)
        {
        }
    }

    public class UnauthorizedException : IotHubException
    {
        public UnauthorizedException(string message) : base(message)
        {
        }
    }

    public class DeviceNotFoundException : IotHubException
    {
        public DeviceNotFoundException(string message) : base(message)
        {
        }
    }
}
