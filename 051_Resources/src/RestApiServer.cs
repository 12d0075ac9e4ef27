using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Debugging;

namespace Resources
{
    /// <summary>
    /// Client of a REST API plug-in server: browses its tree (browse?), reads (read?), subscribes
    /// (subscribe?, polled by RestApiSubscription) and writes (write?) items over HTTP. Items are
    /// addressed by their browse path on the server, which is also their key in
    /// ItemPathDictionary.
    /// </summary>
    [Serializable]
    public partial class RestApiServer : EServer
    {
        public enum Type { Subscriber, Publisher, FenvovoPublisher }

        [NonSerialized]
        private RestWebClient m_webclient;
        public RestWebClient RestWebClient => m_webclient ?? (m_webclient = new RestWebClient(Url));

        public int Port { get; private set; }
        public Type ServiceType { get; private set; } = Type.Subscriber;
        public int BrowseTimeout { get; set; } = 30000;
        public bool ReadByException { get; set; } = true;
        public Dictionary<string, RestApiItem> ItemPathDictionary { get; } = new Dictionary<string, RestApiItem>();
        public Dictionary<string, string> OriginalOptionsDictionary { get; private set; } = new Dictionary<string, string>();
        public string OriginalStringOptions { get; private set; } = "";

        public RestApiServer(Resource parent, string url, Dictionary<string, string> options) : base(parent, url)
        {
            Initialize(url);
            UpdateSettings(options ?? GetOriginalOptions(url));
        }

        /// <summary>
        /// Options as saved in the cache: "key:value" lines.
        /// </summary>
        public RestApiServer(Resource parent, string url, string options) : base(parent, url)
        {
            Initialize(url);
            UpdateSettings(string.IsNullOrEmpty(options) ? GetOriginalOptions(url) : ParseStringOptions(options));
        }

        private void Initialize(string url)
        {
            ProgID = url;
            Url = url;
            AppID = Guid.Empty;
            Description = "REST API";
            Port = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri.Port : 0;
            UserFriendlyName = "REST API Server (" + Port.ToString() + ")";
            GuiFriendlyName = Port.ToString() + " (REST API Server)";
            BrowsePath = (Parent == null ? "" : Parent.BrowsePath + DirectoryPathSeparator) + url;
            if (Parent != null) DirectoryPath.AddRange(Parent.DirectoryPath);
            DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));
        }

        public void UpdateSettings(Dictionary<string, string> options)
        {
            OriginalOptionsDictionary = options;
            OriginalStringOptions = string.Concat(options.Select(kvp => kvp.Key + ":" + kvp.Value + Environment.NewLine));
            if (options.TryGetValue("ServiceType", out string type) && Enum.TryParse(type, out Type servicetype)) ServiceType = servicetype;
            if (options.TryGetValue("BrowseTimeout", out string timeout) && int.TryParse(timeout, out int browsetimeout)) BrowseTimeout = browsetimeout;
            if (options.TryGetValue("ReadByException", out string exception) && bool.TryParse(exception, out bool byexception)) ReadByException = byexception;
        }

        private static Dictionary<string, string> ParseStringOptions(string options)
        {
            var dictionary = new Dictionary<string, string>();
            foreach (string line in options.Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kvp = line.Split(new[] { ':' }, 2);
                if (kvp.Length == 2) dictionary[kvp[0]] = kvp[1].TrimEnd('\r');
            }
            return dictionary;
        }

        #region Static helpers
        public static bool IsRestApiUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// True when the URL answers the API's ping with its JSON envelope.
        /// </summary>
        public static bool Compatible(string url, object computer)
        {
            if (!IsRestApiUrl(url)) return false;
            try
            {
                return new RestWebClient(url).GetRequest("ping?", 5000).Data != null;
            }
            catch (Exception e)
            {
                LogTrace.WriteInfo("No REST API server answered at " + url + " on " + ((computer as EComputer)?.BrowsePath ?? computer) + ": " + e.Message);
                return false;
            }
        }

        public static Dictionary<string, string> GetOriginalOptions(string url)
        {
            return new Dictionary<string, string>() { { "URL", url }, { "ServiceType", Type.Subscriber.ToString() } };
        }

        public static string GetReadApiString(List<EItem> items)
        {
            string query = "read?";
            foreach (RestApiItem item in items.OfType<RestApiItem>())
                query = query.AddApiParameter("item", item.ApiBrowsePath);
            return query.AddApiParameter("vqt", true);
        }

        public static string GetSubscriptionApiString(List<EItem> items, int rate)
        {
            string query = "subscribe?";
            foreach (RestApiItem item in items.OfType<RestApiItem>())
                query = query.AddApiParameter("item", item.ApiBrowsePath);
            return query.AddApiParameter("rate", rate);
        }

        /// <summary>
        /// Adds a browsed item under its parent (the server or a branch), once per id.
        /// </summary>
        public static void CreateAndAppendChildItem(RestApiServer server, Resource parent, JItem jitem)
        {
            string id = jitem.ID ?? jitem.BrowsePath;
            Dictionary<string, EItem> items = parent is EBranch branch ? branch.Items : (parent as EServer).Items;
            if (id == null || items.ContainsKey(id)) return;
            ItemProperties properties;
            try
            {
                properties = jitem.GetItemProperties();
            }
            catch (Exception)
            {
                properties = new ItemProperties();
            }
            properties.Description = jitem.UserFriendlyName ?? id;
            items.Add(id, new RestApiItem(parent, id, properties) { JResource = jitem });
            parent.HasItems = true;
        }

        /// <summary>
        /// Adds a browsed branch under its parent, once per browse path.
        /// </summary>
        public static void CreateAndAppendChildBranch(Resource parent, JResource resource)
        {
            Dictionary<string, EBranch> branches = parent is EBranch branch ? branch.Branches : (parent as EServer).Branches;
            if (resource.BrowsePath == null || branches.ContainsKey(resource.BrowsePath)) return;
            string name = resource.UserFriendlyName ?? resource.BrowsePath.Split(new[] { "->" }, StringSplitOptions.None).Last();
            branches.Add(resource.BrowsePath, new RestApiBranch(parent, name, resource.BrowsePath) { JResource = resource });
        }
        #endregion

        #region EServer
        public override void Connect()
        {
            try
            {
                RestWebClient.GetRequest("ping?", 10000);
                Connected = true;
                State = ServerState.Asynchronous;
            }
            catch (Exception e)
            {
                WriteLog(e);
                Connected = false;
                State = ServerState.Disconnected;
            }
        }

        public override void Disconnect()
        {
            foreach (ISubscription subscription in Subscriptions.Values)
                subscription.Enable(false);
            Connected = false;
            State = ServerState.Disconnected;
        }

        public override bool CheckUpdateRate(ref int rate)
        {
            return rate > 0;
        }

        public override ISubscription AddSubscription(string sName, bool active, ref int iUpdateRate, ref bool bExists)
        {
            if (Subscriptions.TryGetValue(sName, out ISubscription existing) && existing.UpdateRate == iUpdateRate)
            {
                bExists = true;
                return existing;
            }
            var subscription = new RestApiSubscription(this, sName, iUpdateRate) { Enabled = active };
            Subscriptions[sName] = subscription;
            AddDataChangedEvent(subscription);
            return subscription;
        }

        /// <summary>
        /// The server level asks the API for its root; branches browse themselves.
        /// </summary>
        public override List<Resource> Browse(Resource rLevel)
        {
            if (!ReferenceEquals(rLevel, this)) return rLevel.Browse();
            if (!Connected) Connect();
            try
            {
                JsonWrapper json = RestWebClient.GetRequest("browse?", BrowseTimeout);
                string domain = Url.ToLower();
                foreach (JResource resource in json.ParseResources())
                {
                    if (resource is JItem jitem)
                        CreateAndAppendChildItem(this, this, jitem);
                    else if (resource.BrowsePath != null && !resource.BrowsePath.ToLower().StartsWith("http") && !resource.BrowsePath.ToLower().Contains(domain))
                        CreateAndAppendChildBranch(this, resource);
                }
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return Branches.Values.Cast<Resource>().Concat(Items.Values).ToList();
        }

        public override List<ItemContainer> ReadItems(List<EItem> lItems)
        {
            List<EItem> read = new List<EItem>();
            try
            {
                read = ApplyValues(RestWebClient.GetRequest(GetReadApiString(lItems), 30000));
            }
            catch (Exception e)
            {
                WriteLog(e);
            }
            return lItems.Select(i => new ItemContainer(i, read.Contains(i) ? Opc.Ua.StatusCodes.Good : Opc.Ua.StatusCodes.Bad)).ToList();
        }

        /// <summary>
        /// Writes all values in one request; returns the containers, those that failed marked Bad.
        /// </summary>
        public override List<ItemContainer> WriteItems(List<ItemContainer> itemstowrite)
        {
            string query = "write?";
            foreach (ItemContainer container in itemstowrite.Where(c => c.Item is RestApiItem))
                query = query.AddApiParameter("item", (container.Item as RestApiItem).ApiBrowsePath).AddApiParameter("value", container.Value);
            bool sent = true;
            try
            {
                RestWebClient.GetRequest(query, 30000);
            }
            catch (Exception e)
            {
                WriteLog(e);
                sent = false;
            }
            foreach (ItemContainer container in itemstowrite.Where(c => !sent || !(c.Item is RestApiItem)))
                container.StatusCode = Opc.Ua.StatusCodes.Bad;
            return itemstowrite;
        }

        /// <summary>
        /// Sends a read or subscription query and returns the items whose values came back.
        /// </summary>
        public async Task<List<EItem>> SendSubscriptionQueryJson(string request)
        {
            JsonWrapper json = await Task.Run(() => RestWebClient.GetRequest(request, 30000));
            return ApplyValues(json);
        }

        /// <summary>
        /// Puts each returned value, status and time on the item with that id.
        /// </summary>
        private List<EItem> ApplyValues(JsonWrapper json)
        {
            var changed = new List<EItem>();
            if (!json.JData.TryCastTo(out List<JItemVQT> values)) return changed;
            foreach (JItemVQT vqt in values)
            {
                if (vqt.ID == null || !ItemPathDictionary.TryGetValue(vqt.ID, out RestApiItem item)) continue;
                ItemProperties props = item.Properties;
                props.Value = vqt.Value;
                if (vqt.UseStatusCode == true) props.SetQuality(new Opc.Ua.StatusCode(vqt.StatusCode ?? 0));
                else props.SetQuality(vqt.StatusCode ?? 0);
                props.SourceTimestamp = vqt.SourceTimestamp ?? DateTime.Now;
                props.ServerTimestamp = vqt.ServerTimestamp ?? DateTime.Now;
                item.SetProperties(props);
                changed.Add(item);
            }
            return changed;
        }
        #endregion

        #region Logging
        public void WriteLog(Exception e)
        {
            LogTrace.WriteError(UserFriendlyName + ": " + e.Message);
        }

        public void WriteLog(string format, params object[] args)
        {
            LogTrace.WriteInfo(UserFriendlyName + ": " + (args.Length == 0 ? format : string.Format(format, args)));
        }

        public void WriteError(string message)
        {
            LogTrace.WriteError(UserFriendlyName + ": " + message);
        }
        #endregion
    }
}
