// Plain stand-in for the Azure IoT Hub service SDK (Microsoft.Azure.Devices): the registry of a hub, its devices and
// device twins. Azure IoT Hub is a cloud service that cannot be reached here, so every hub operation fails with
// IotHubCommunicationException.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Azure.Devices.Shared;

namespace Microsoft.Azure.Devices
{
    public class RegistryManager : IDisposable
    {
        private readonly string hostName;

        private RegistryManager(string hostName)
        {
            this.hostName = hostName;
        }

        public static RegistryManager CreateFromConnectionString(string connectionString)
        {
            return new RegistryManager(HubConnection.Parse(connectionString)["HostName"]);
        }

        public Task OpenAsync() => Unreachable<bool>();
        public Task CloseAsync() => Task.FromResult(0);
        public Task<IEnumerable<Device>> GetDevicesAsync(int maxCount) => Unreachable<IEnumerable<Device>>();
        public Task<Device> GetDeviceAsync(string deviceId) => Unreachable<Device>();
        public Task<Twin> GetTwinAsync(string deviceId) => Unreachable<Twin>();
        public Task<Twin> UpdateTwinAsync(string deviceId, Twin twinPatch, string etag) => Unreachable<Twin>();

        private Task<T> Unreachable<T>()
        {
            TaskCompletionSource<T> result = new TaskCompletionSource<T>();
            result.SetException(HubConnection.Unreachable(hostName));
            return result.Task;
        }

        public void Dispose()
        {
        }
    }

    public enum DeviceConnectionState
    {
        Disconnected,
        Connected
    }

    public enum DeviceStatus
    {
        Enabled,
        Disabled
    }

    public class SymmetricKey
    {
        public string PrimaryKey { get; set; }
        public string SecondaryKey { get; set; }
    }

    public class AuthenticationMechanism
    {
        public SymmetricKey SymmetricKey { get; set; }
    }

    public class Device
    {
        public Device(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public string ETag { get; set; }
        public AuthenticationMechanism Authentication { get; set; }
        public DeviceConnectionState ConnectionState { get; set; }
        public DeviceStatus Status { get; set; }
        public string StatusReason { get; set; }
        public DateTime StatusUpdatedTime { get; set; }
    }
}

namespace Microsoft.Azure.Devices.Common.Exceptions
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
