// Stand-in for the Xi SDK client base (Xi.Client.Base): the client's context on an Xi server, its endpoints,
// the delivery of data changes (callback or polling) and the notifications it raises.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using Xi.Client.Base.API;
using Xi.Client.Credentials;
using Xi.Contracts;
using Xi.Contracts.Data;

namespace Xi.Client.Base
{
    public enum XiContextNotificationType
    {
        ConnectionException,
        ExitEvent,
        InternalClientException,
        InternalClientWarning,
        PollingException,
        SubscriptionQueueWarning,
        WriteException,
        Shutdown,
    }

    public class XiContextNotificationData : EventArgs
    {
        public XiContextNotificationData(XiContextNotificationType reason, Exception exception)
        {
            ReasonForNotification = reason; NotificationException = exception;
        }
        public XiContextNotificationType ReasonForNotification { get; private set; }
        public Exception NotificationException { get; private set; }
    }

    public delegate void XiContextNotification(object sender, XiContextNotificationData notificationData);

    /// <summary>Thrown when the user cancels a connection (e.g. a credentials prompt).</summary>
    public class XiClientBaseCancelException : Exception
    {
        public XiClientBaseCancelException() : base("The connection was canceled") { }
        public XiClientBaseCancelException(string message) : base(message) { }
    }

    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class XiCallbackReceiver : ICallback
    {
        private readonly XiContext _context;
        public XiCallbackReceiver(XiContext context) { _context = context; }
        public void InformationReport(string contextId, uint listId, DataValueArraysWithAlias updatedValues)
        {
            _context.Deliver(listId, updatedValues);
        }
    }

    /// <summary>An open context on an Xi server.</summary>
    public class XiContext : IXiContext
    {
        private readonly XiChannel<IResourceManagement> _rm;
        private readonly Dictionary<uint, XiDataList> _lists = new Dictionary<uint, XiDataList>();
        private XiChannel<IRead> _read;
        private XiChannel<IWrite> _write;
        private XiChannel<IPoll> _poll;
        private DuplexChannelFactory<IRegisterForCallback> _callbackFactory;
        private IRegisterForCallback _callbackChannel;
        private Timer _pollTimer;
        private uint _lastClientListId;

        private XiContext(ServiceEndpoint rmEndpoint, ServerEntry serverEntry)
        {
            ResourceManagementEndpoint = rmEndpoint;
            ServerEntry = serverEntry;
            _rm = new XiChannel<IResourceManagement>(rmEndpoint);
        }

        public string ContextId { get; private set; }
        public string ReInitiateKey { get; private set; }
        public ServerEntry ServerEntry { get; private set; }
        public ServiceEndpoint ResourceManagementEndpoint { get; private set; }
        public uint LocaleId { get; private set; }
        public uint ContextTimeout { get; private set; }
        public XiUserInfo UserInfo { get; private set; }
        /// <summary>The key that decodes UserInfo.</summary>
        public object UserData { get; private set; }

        public IXiEndpointBase ReadEndpoint { get; private set; }
        public IXiEndpointBase WriteEndpoint { get; private set; }
        public IXiEndpointBase CallbackEndpoint { get; private set; }
        public IXiEndpointBase PollEndpoint { get; private set; }

        public event XiContextNotification ContextNotify;

        internal IResourceManagement RM { get { return _rm.Channel; } }
        internal IRead Read { get { return _read?.Channel ?? throw new InvalidOperationException("The Read endpoint is not open"); } }
        internal IWrite Write { get { return _write?.Channel ?? throw new InvalidOperationException("The Write endpoint is not open"); } }

        public static XiEncode GetXiEncode() { var encode = new XiEncode(); Remember(encode); return encode; }

        public static IXiContext Initiate(ServiceEndpoint resourceManagementEndpoint, ServerEntry serverEntry, uint contextTimeout, uint contextOptions,
            uint localeId, string applicationId)
        {
            var encode = GetXiEncode();
            var user = new XiUserInfo(encode.Encode, Environment.UserName, "") { Id = encode.Id };
            return Initiate(resourceManagementEndpoint, serverEntry, contextTimeout, contextOptions, localeId, applicationId, user, encode);
        }

        public static IXiContext Initiate(ServiceEndpoint resourceManagementEndpoint, ServerEntry serverEntry, uint contextTimeout, uint contextOptions,
            uint localeId, string applicationId, XiUserInfo userInfo)
        {
            return Initiate(resourceManagementEndpoint, serverEntry, contextTimeout, contextOptions, localeId, applicationId, userInfo, null);
        }

        private static IXiContext Initiate(ServiceEndpoint rmEndpoint, ServerEntry serverEntry, uint contextTimeout, uint contextOptions,
            uint localeId, string applicationId, XiUserInfo userInfo, XiEncode encode)
        {
            var context = new XiContext(rmEndpoint, serverEntry);
            string reInitiateKey;
            context.ContextId = context.RM.Initiate(applicationId, Environment.MachineName, ref localeId, ref contextTimeout, contextOptions, out reInitiateKey);
            context.ReInitiateKey = reInitiateKey;
            context.LocaleId = localeId;
            context.ContextTimeout = contextTimeout;
            context.UserInfo = userInfo;
            context.UserData = encode ?? KeyOf(userInfo);
            return context;
        }

        private static readonly Dictionary<Guid, XiEncode> _keys = new Dictionary<Guid, XiEncode>();
        private static XiEncode KeyOf(XiUserInfo userInfo)
        {
            lock (_keys) { XiEncode k; _keys.TryGetValue(userInfo.Id, out k); return k; }
        }
        /// <summary>Keys handed out by GetXiEncode, so a context can decode the credentials encoded with them.</summary>
        internal static void Remember(XiEncode encode) { lock (_keys) _keys[encode.Id] = encode; }

        public List<ServerStatus> Status() { return RM.Status(ContextId) ?? new List<ServerStatus>(); }

        public IEnumerable<ObjectAttributes> FindObjects(FindCriteria findCriteria, uint numberToReturn)
        {
            return RM.FindObjects(ContextId, findCriteria, numberToReturn) ?? new List<ObjectAttributes>();
        }

        public IXiDataList NewDataList(uint updateRate, uint bufferingRate, FilterSet filterSet)
        {
            uint clientId;
            lock (_lists) clientId = ++_lastClientListId;
            var attributes = RM.DefineList(ContextId, clientId, Xi.Contracts.Constants.StandardListType.DataList, updateRate, bufferingRate, filterSet);
            var list = new XiDataList(this, attributes);
            lock (_lists) _lists[attributes.ServerId] = list;
            return list;
        }

        internal void Forget(XiDataList list) { lock (_lists) _lists.Remove(list.ListAttributes.ServerId); }

        /// <summary>Opens an endpoint of the server for this context; the contract of the endpoint says which one it is.</summary>
        public IXiEndpointBase OpenEndpoint(ServiceEndpoint serviceEndpoint, uint keepAliveSkipCount, TimeSpan callbackRate)
        {
            var definition = RM.OpenEndpoint(ContextId, serviceEndpoint.Contract.Name, serviceEndpoint.Address.Uri.OriginalString);
            var endpoint = new XiEndpointBase(serviceEndpoint, definition);
            switch (serviceEndpoint.Contract.Name)
            {
                case nameof(IRead):
                    _read = new XiChannel<IRead>(serviceEndpoint); endpoint.Channel = _read; ReadEndpoint = endpoint; break;
                case nameof(IWrite):
                    _write = new XiChannel<IWrite>(serviceEndpoint); endpoint.Channel = _write; WriteEndpoint = endpoint; break;
                case nameof(IPoll):
                    _poll = new XiChannel<IPoll>(serviceEndpoint); endpoint.Channel = _poll; PollEndpoint = endpoint; break;
                case nameof(IRegisterForCallback):
                    _callbackFactory = new DuplexChannelFactory<IRegisterForCallback>(new InstanceContext(new XiCallbackReceiver(this)), serviceEndpoint.Binding, serviceEndpoint.Address);
                    _callbackChannel = _callbackFactory.CreateChannel();
                    ((ICommunicationObject)_callbackChannel).Faulted += (s, e) =>
                        Notify(XiContextNotificationType.ConnectionException, new CommunicationException("The callback channel faulted"));
                    _callbackChannel.SetCallback(ContextId, TimeSpan.FromMilliseconds(ContextTimeout / 2), callbackRate);
                    CallbackEndpoint = endpoint; break;
                default:
                    throw new ArgumentException("Not an endpoint a context opens: " + serviceEndpoint.Contract.Name);
            }
            return endpoint;
        }

        /// <summary>Polls the lists attached to the poll endpoint every pollingPeriod milliseconds.</summary>
        public void StartPolling(uint pollingPeriod, bool pollAll)
        {
            if (_pollTimer != null) return;
            int period = (int)Math.Max(50, pollingPeriod);
            _pollTimer = new Timer(_ => PollOnce(), null, period, period);
        }

        private int _polling;
        private void PollOnce()
        {
            if (Interlocked.Exchange(ref _polling, 1) == 1) return;
            try
            {
                List<XiDataList> lists;
                lock (_lists) lists = _lists.Values.Where(l => l.IsOnEndpoint(PollEndpoint)).ToList();
                foreach (var l in lists)
                    Deliver(l.ListAttributes.ServerId, _poll.Channel.PollDataChanges(ContextId, l.ListAttributes.ServerId));
            }
            catch (Exception e) { Notify(XiContextNotificationType.PollingException, e); }
            finally { _polling = 0; }
        }

        internal void Deliver(uint serverListId, DataValueArraysWithAlias values)
        {
            XiDataList list;
            lock (_lists) _lists.TryGetValue(serverListId, out list);
            if (list == null || values == null || values.Count == 0) return;
            try { list.OnValuesUpdate(values); }
            catch (Exception e) { Notify(XiContextNotificationType.InternalClientException, e); }
        }

        internal void Notify(XiContextNotificationType reason, Exception e)
        {
            ContextNotify?.Invoke(this, new XiContextNotificationData(reason, e));
        }

        public void Dispose()
        {
            _pollTimer?.Dispose(); _pollTimer = null;
            try { RM.Conclude(ContextId); } catch (Exception) { }
            (_callbackChannel as ICommunicationObject)?.Abort();
            _callbackFactory?.Abort();
            _read?.Dispose(); _write?.Dispose(); _poll?.Dispose(); _rm.Dispose();
            Notify(XiContextNotificationType.ExitEvent, null);
        }
    }
}
