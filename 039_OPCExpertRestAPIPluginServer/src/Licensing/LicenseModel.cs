/*
 * Runs the licence-sharing side of the REST plug-in server as static state. It keeps a file-backed
 * cache of licence containers keyed by EAF, a file-backed list of forwarding clients, and a timer
 * that polls those clients. Initialize must run first: it opens the log, sets Directory (from
 * which both file paths are derived), loads or creates the two XML files, and starts the timer.
 * REST handlers pass in their request context; each handler logs the request, then reads or writes
 * the cache. A newly stored container gets this machine's name appended to its ServerList and is
 * offered to the clients on a background task. Poll results are stored in RecentChanges and
 * LastUpdateTime, which peers read back through ReadLastUpdateTime and
 * GetUpdatedLicenseContainers.
 */
using Licensing;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using System.Xml;
using System.Xml.Serialization;

namespace OPC_Expert_Rest_API_Plugin_Server.Licensing
{
    public static class LicenseModel
    {
        /// <summary>
        /// Taken by LoadLicenseCacheManager while it replaces m_license_cache_manager.
        /// </summary>
        [NonSerialized]
        private static readonly object m_cache_lock = new object();

        /// <summary>
        /// Held while pushing to clients and while the timer polls them, so those two loops over
        /// Clients never overlap.
        /// </summary>
        [NonSerialized]
        private static readonly object m_client_lock = new object();

        [NonSerialized]
        private static readonly object m_timer_lock = new object();

        /// <summary>
        /// Poll interval in milliseconds; the default of 30000 is 30 seconds. It is read only when
        /// InitializeTimer creates the timer, so later changes do not affect a running timer.
        /// </summary>
        [XmlAttribute]
        public static int UpdateRate { get; set; } = 30000;

        [NonSerialized]
        private static System.Timers.Timer m_synctimer;

        [NonSerialized]
        private static Debugging.LogTracker m_logger;


        /// <summary>
        /// Must be assigned before the Clients or LastUpdateTime setters run, because both setters
        /// dereference it.
        /// </summary>
        [XmlIgnore]
        public static RestDevice RestDevice;

        [XmlIgnore]
        public static string ComputerName { get; set; } = Environment.MachineName;

        /// <summary>
        /// With Directory set to D, this is D/LicenseContainerManager.xml.
        /// </summary>
        [XmlIgnore]
        public static string CacheFilePath { get { return Path.Combine(Directory, typeof(LicenseContainerManager).Name + ".xml"); } }

        /// <summary>
        /// Named after LicenseModel, but the file holds the serialized
        /// LicenseModelClientCollection, as SerializeToXml shows.
        /// </summary>
        [XmlIgnore]
        public static string ModelFilePath { get { return Path.Combine(Directory, typeof(LicenseModel).Name + ".xml"); } }

        /// <summary>
        /// Null until Initialize assigns it, and Path.Combine throws on a null argument.
        /// </summary>
        [XmlIgnore]
        public static string Directory { get; set; }

        /// <summary>
        /// Only assigning a whole collection refreshes the branch and the client-count item.
        /// AddTargetClient adds through the getter, which refreshes neither.
        /// </summary>
        public static LicenseModelClientCollection Clients
        {
            get { return m_collection; }
            set
            {
                m_collection = value;
                RestDevice.LicensingBranch?.UpdateClients(m_collection);
                RestDevice.LicensingClientCountItem?.SetValue(value.Count);
            }
        }

        [XmlIgnore]
        public static LicenseContainerManager LicenseCacheManager
        {
            get { return m_license_cache_manager; }
            set
            {
                m_license_cache_manager = value;                
            }
        }

        /// <summary>
        /// Replaced wholesale by each successful poll rather than merged, so peers see only the
        /// latest batch.
        /// </summary>
        [XmlIgnore]
        public static List<LicenseContainer> RecentChanges { get; set; } = new List<LicenseContainer>();

        /// <summary>
        /// The setter pushes every new value to the device tag, and it has no null check on that
        /// item.
        /// </summary>
        [XmlIgnore]
        public static DateTime LastUpdateTime
        {
            get { return m_last_update_time; }
            set
            {
                m_last_update_time = value;
                RestDevice.LicensingLastUpdateTimeItem.SetValue(m_last_update_time);
            }
        }

        [XmlIgnore]
        public static LicenseBranch LicenseBranch
        {
            get { return RestDevice.LicensingModelBranch; }
        }

        [XmlIgnore]
        private static LicenseContainerManager m_license_cache_manager { get; set; } = new LicenseContainerManager();

        [XmlIgnore]
        private static DateTime m_last_update_time = DateTime.MinValue;

        [XmlIgnore]
        private static LicenseModelClientCollection m_collection = new LicenseModelClientCollection();

        /// <summary>
        /// Skips type-0 clients and any client whose host already appears in the container's
        /// ServerList. It sends the container to each remaining client, and one client's failure
        /// does not stop the others.
        /// </summary>
        private static void InnerUpdateClient(LicenseContainer container)
        {
            lock (m_client_lock)
            {
                if (Clients == null || Clients.Count == 0)
                {
                    return;
                }
                
                foreach (var client in Clients)
                {
                    if (client.Type == LicenseClient.LicenseClientType.TeldeTix)
                    {
                        // OPC Expert clients never connect to OPC Expert REST API
                        continue;
                    }

                    // Licensing has cascaded to a point where circular licensing is occurring
                    var host = CommonInterfaces.NetworkInformation.GetHostNameFromUrl(client.Endpoint);
                    // The substring test covers the exact match too. For example, a host of "hub"
                    // and a ServerList entry of "hub.lan" cause a skip, so a container is not sent
                    // back to a server it has already passed through.
                    if (container.ServerList.Contains(host) || container.ServerList.Any(i => i.Contains(host)))
                    {
                        WriteLog($"Skipping circular licensing...");
                        continue;
                    }

                    try
                    {
                        if (client.Send(container))
                        {
                            WriteLog($"Successfully updated license for client with endpoint \"{client.Endpoint}\"");
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteError($"An error occured when sending update to client with endpoint \"{client.Endpoint}\". Error: {ex}");
                    }
                }
            }
        }

        private static void LoadLicenseModelClients()
        {
            // If parsing fails, the current Clients collection is kept unchanged.
            if (LicenseModelClientCollection.TryParse(ModelFilePath, out LicenseModelClientCollection clients))
            {
                Clients = clients;
            }
        }

        private static void LoadLicenseCacheManager()
        {            
            lock (m_cache_lock)
            {
                // A successful parse replaces the manager, so its EAF lookup starts empty and is
                // rebuilt from the file's contents.
                if (LicenseContainerManager.TryParse(CacheFilePath, out LicenseContainerManager cacheManager))
                {
                    m_license_cache_manager = cacheManager;
                    WriteLog($"Loaded {m_license_cache_manager.LicenseContainers.Count} license container(s).");
                }
                else
                {
                    // A missing or unreadable file replaces the in-memory cache with an empty
                    // manager.
                    m_license_cache_manager = new LicenseContainerManager();
                }
            }
        }

        /// <summary>
        /// With AutoReset the handler repeats every UpdateRate milliseconds. The first tick comes
        /// one interval after start, not immediately.
        /// </summary>
        private static void InitializeTimer()
        {
            m_synctimer = new System.Timers.Timer();
            m_synctimer.Elapsed += new System.Timers.ElapsedEventHandler(m_synctimer_Elapsed);
            m_synctimer.AutoReset = true;
            m_synctimer.Enabled = true;
            m_synctimer.Interval = UpdateRate;
            m_synctimer.Start();
            
        }

        /// <summary>
        /// Runs on a thread-pool thread, and overlapping ticks wait on m_client_lock. An exception
        /// from any client ends the whole loop for this tick; it is caught below and logged through
        /// Utilities, not this model's log.
        /// </summary>
        private static void m_synctimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                lock (m_client_lock)
                {
                    foreach (var client in Clients)
                    {
                        switch (client.Type)
                        {
                            case LicenseClient.LicenseClientType.TeldeTix:
                                // Cannot connect to OPC Expert REST API, OPC Expert does not support a REST API
                                break;
                            case LicenseClient.LicenseClientType.TeldeTixIntermediateLicenseServer:
                                // Recent containers are fetched only when the server's reported
                                // last update time differs from the local LastUpdateTime.
                                if (TeldeTixIntermediateLicenseServer(client))
                                {
                                    var containers = LicensingRestApi.GetRecentLicenseContainers(client.Endpoint);
                                    if (containers.Any())
                                    {
                                        foreach (var container in containers)
                                        {
                                            // Each fetched container is stamped with local time on
                                            // receipt.
                                            container.LastUpdated = DateTime.Now;
                                        }
                                        RecentChanges = containers;
                                        LastUpdateTime = DateTime.Now;
                                    }
                                }
                                break;
                            case LicenseClient.LicenseClientType.TeldeTixWebsite:
                                // Cached containers whose activation code changed on the website
                                // become RecentChanges.
                                if (TeldeTixWebsite(client, out List<LicenseContainer> containers_))
                                {
                                    RecentChanges = containers_;
                                    LastUpdateTime = DateTime.Now;
                                }
                                break;
                        }
                    }
                }                             
            }
            catch (System.Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }

        private static bool TeldeTixIntermediateLicenseServer(LicenseClient client)
        {
            try
            {
                // A null time is treated as no change. The exception out value is not used here.
                var updateTime = LicensingRestApi.GetLastUpdateTime(client.Endpoint, out Exception exception);
                if (updateTime == null)
                {
                    return false;
                }

                // Any difference in ticks, earlier or later, counts as a change. LastUpdateTime is
                // set elsewhere from the local clock, not from this returned value.
                if (updateTime.Value.Ticks != LastUpdateTime.Ticks)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                WriteError(ex);
            }

            return false;
        }

        /// <summary>
        /// Cross-checks the local cache against the website. A container whose activation code
        /// differs takes the website's code and is returned in changes. A container absent from the
        /// website is submitted through Send.
        /// </summary>
        private static bool TeldeTixWebsite(LicenseClient client, out List<LicenseContainer> changes)
        {
            changes = new List<LicenseContainer>();
            try
            {
                WriteLog("Retrieving licenses from OPC Expert website...");

                var licenses = LicensingRestApi.GetLicensesFromTeldeTixWebsite();
                WriteLog($"Successfully retrieved {licenses.Count} license(s) from OPC Expert website");

                WriteLog($"Attempting to cross-check {m_license_cache_manager.LicenseContainers.Count} license containers...");
                foreach (var container in m_license_cache_manager.LicenseContainers)
                {
                    // A cached container with a null EAF makes TryGetValue throw. The catch below
                    // then ends the cross-check, keeping only the changes collected so far.
                    if (licenses.TryGetValue(container.EAF, out LicenseContainer storedContainer))
                    {
                        if (container.ActivationCode != storedContainer.ActivationCode)
                        {
                            // Only the in-memory cache container is updated; nothing here saves
                            // the cache file.
                            container.ActivationCode = storedContainer.ActivationCode;
                            container.LastUpdated = DateTime.Now;
                            changes.Add(container);
                        }
                    }
                    else
                    {
                        // EAF wasn't on the OPC Expert website, try and submit
                        if (client.Send(container))
                        {
                            WriteLog($"Successfully updated license for client with endpoint \"{client.Endpoint}\"");
                        }
                    }
                }

                WriteLog("Finished cross-checking license containers");
            }
            catch (System.Exception ex)
            {                
                WriteError(ex);
            }

            // Also runs after an exception, so partial results are still logged and returned.
            WriteLog($"Found {changes.Count} updates");
            return changes.Any();
        }
        
        /// <summary>
        /// The log is opened first so the loads below can write to it. Directory is set before
        /// CacheFilePath and ModelFilePath are read, because both are derived from it.
        /// </summary>
        public static void Initialize(string path, string name, string directory)
        {
            InitializeLogTracker(path, name);

            Directory = directory;
            
            // CreateDirectory does nothing if the directory already exists.
            System.IO.Directory.CreateDirectory(Directory);

            if (File.Exists(CacheFilePath))
            {
                LoadLicenseCacheManager();
            }
            else
            {
                // Writes the empty default manager, so the cache file exists on the next start.
                LicenseCacheManager.SaveXml();
            }

            if (File.Exists(ModelFilePath))
            {
                LoadLicenseModelClients();
            }
            else
            {
                // Writes the current, initially empty, client collection to ModelFilePath.
                SaveXml();
            }

            // The timer starts last, so its first tick sees the clients loaded above.
            InitializeTimer();
        }

        public static LicenseContainer GetLicenseContainerFromCacheManager(string eaf)
        {
            return m_license_cache_manager.GetContainer(eaf);
        }

        public static bool ExpertActivationFileExists(string eaf)
        {
            return GetLicenseContainerFromCacheManager(eaf) != null;
        }

        /// <summary>
        /// With overwrite set, any cached container with the same EAF is removed and the new one is
        /// appended. Without it, the container is appended even if it is a duplicate, and the
        /// lookup then resolves duplicates to the later entry. Saving and reloading rebuilds the
        /// lookup, which would otherwise miss the appended container. The method returns whether
        /// the reloaded cache holds the EAF.
        /// </summary>
        public static bool WriteExpertActivationFile(LicenseContainer container, bool overwrite = false)
        {
            if (overwrite)
            {
                var _container = m_license_cache_manager.GetContainer(container.EAF);
                if (_container != null)
                {
                    m_license_cache_manager.LicenseContainers.Remove(_container);
                }
                m_license_cache_manager.LicenseContainers.Add(container);
            }
            else
            {
                m_license_cache_manager.LicenseContainers.Add(container);
            }

            m_license_cache_manager.SaveXml();
            // If SaveXml failed, this reload reads the old file, so the check below returns false.
            LoadLicenseCacheManager();

            return ExpertActivationFileExists(container.EAF);
        }

        public static void UpdateClients(LicenseContainer container)
        {
            // Returns at once. The push runs on a background task, and failures for individual
            // clients are logged inside InnerUpdateClient.
            Task.Run(() =>
            {
                InnerUpdateClient(container);
            });            
        }

        public static bool AddTargetClient(HttpRequestContext context, string endpoint)
        {
            try
            {
                // The request is logged only when it carries an OWIN context. The other handlers
                // follow the same pattern.
                if (context.Url.Request.Properties.TryGetValue(RestApiController.MS_OwinContext, out object owinContextObj) && owinContextObj is Microsoft.Owin.OwinContext owin)
                {
                    Utilities.LogHttpRequest(context.Url.Request, owin);
                }

                // Compares the endpoint string exactly, before any normalisation. A duplicate
                // still returns true.
                if (Clients.Any(i => i.Endpoint == endpoint))
                {
                    WriteLog($"Already contains license client (forward) with endpoint \"{endpoint}\"");
                    return true;
                }

                var type = LicenseClient.LicenseClientType.TeldeTixIntermediateLicenseServer;

                // Any endpoint naming the website's domain is replaced by the bare website host
                // and given the website type.
                if (endpoint.Contains("teldetix.com"))
                {
                    endpoint = "www.teldetix.com";
                    type = LicenseClient.LicenseClientType.TeldeTixWebsite;
                }

                Clients.Add(new LicenseClient(endpoint, type));
                WriteLog($"Added license client (forward) with endpoint \"{endpoint}\"");

                // SaveXml swallows errors, so true here does not guarantee the file was written.
                SaveXml();

            }
            catch (System.Exception ex)
            {
                WriteError(ex);
                return false;
            }
            return true;
        }

        public static DateTime ReadLastUpdateTime(HttpRequestContext context)
        {
            if (context.Url.Request.Properties.TryGetValue(RestApiController.MS_OwinContext, out object owinContextObj) && owinContextObj is Microsoft.Owin.OwinContext owin)
            {
                Utilities.LogHttpRequest(context.Url.Request, owin);
                WriteLog($"LastUpdateTime request from \"{context.Url.Request.RequestUri}\", sent value \"{LastUpdateTime}\"");
            }
            return LastUpdateTime;
        }

        public static List<LicenseContainer> GetUpdatedLicenseContainers(HttpRequestContext context)
        {
            if (context.Url.Request.Properties.TryGetValue(RestApiController.MS_OwinContext, out object owinContextObj) && owinContextObj is Microsoft.Owin.OwinContext owin)
            {
                Utilities.LogHttpRequest(context.Url.Request, owin);
            }
            // Returns the live list, which the next successful poll replaces.
            return RecentChanges;
        }

        public static LicenseContainer ReadExpertActivationFile(HttpRequestContext context, string eaf)
        {
            if (context.Url.Request.Properties.TryGetValue(RestApiController.MS_OwinContext, out object owinContextObj) && owinContextObj is Microsoft.Owin.OwinContext owin)
            {
                Utilities.LogHttpRequest(context.Url.Request, owin);
            }

            Utilities.WriteLog($"Received EAF \"{eaf}\"");
            var container = GetLicenseContainerFromCacheManager(eaf);

            // Null when the EAF is not in the cache.
            return container;
        }

        public static object AddExpertActivationFile(HttpRequestContext context, LicenseContainer container)
        {
            // Rejects a container whose EAF is null or empty before anything is logged or stored.
            if (string.IsNullOrEmpty(container.EAF))
            {
                throw new ArgumentException($"{typeof(LicenseContainer).Name} was either empty or the EAF property was empty/NULL");
            }

            if (context.Url.Request.Properties.TryGetValue(RestApiController.MS_OwinContext, out object owinContextObj) && owinContextObj is Microsoft.Owin.OwinContext owin)
            {
                Utilities.LogHttpRequest(context.Url.Request, owin);
            }

            WriteLog($"Received Expert Activation File from \"{context.Url.Request.RequestUri}\"");
            // An existing EAF is overwritten in place; a new one is appended.
            if (ExpertActivationFileExists(container.EAF))
            {
                // update
                if (!WriteExpertActivationFile(container, true))
                {
                    container = null;
                }
            }
            else
            {
                // new
                if (!WriteExpertActivationFile(container))
                {
                    container = null;
                }
            }

            // Null is returned when the reloaded cache does not confirm the write.
            if (container == null)
            {
                return container;
            }
            else
            {
                // This is a case-insensitive substring check. A container that already lists this
                // machine is not forwarded again; otherwise the machine is appended,
                // LastUpdateTime moves, and the container goes to the clients.
                if (!container.ServerList.Any(i => i.ToLower().Contains(ComputerName.ToLower())))
                {
                    container.ServerList.Add(ComputerName);
                    LastUpdateTime = DateTime.Now;
                    UpdateClients(container);
                }

                return container;
            }
        }

        /// <summary>
        /// Overwrites only EAFs already in the cache; unknown EAFs are ignored. The method always
        /// returns true and does not forward the container to further clients.
        /// </summary>
        public static bool UpdateExpertActivationFile(HttpRequestContext context, LicenseContainer container)
        {
            if (context.Url.Request.Properties.TryGetValue(RestApiController.MS_OwinContext, out object owinContextObj) && owinContextObj is Microsoft.Owin.OwinContext owin)
            {
                Utilities.LogHttpRequest(context.Url.Request, owin);
            }

            // ServerList entries are joined to show the route, so ["a", "b"] is logged as "a ->
            // b".
            WriteLog($"Received license container from \"{string.Join(" -> ", container.ServerList.ToArray())}\"");
            if (ExpertActivationFileExists(container.EAF))
            {
                WriteExpertActivationFile(container, true);
            }
            return true;
        }

        public static string SerializeToXml()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                XmlSerializer ser = new XmlSerializer(typeof(LicenseModelClientCollection));
                XmlSerializerNamespaces xsn = new XmlSerializerNamespaces();
                xsn.Add("", "any-non-empty-string");
                // Serialized with LicenseModelClientCollection as the root type, which TryParse in
                // that class expects.
                ser.Serialize(writer, Clients, xsn);
            }
            return sb.ToString();
        }

        public static void SaveXml()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(SerializeToXml());
                doc.Save(ModelFilePath);
            }
            catch (System.Exception ex)
            {
                WriteError(ex);
            }
        }
        
        public static void InitializeLogTracker(string logpath, string name)
        {
            // The logger name carries a timestamp to the second, so each call opens a separately
            // named log.
            var DT = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
            m_logger = Logging.LogManager.GetLogger(name + DT);
            m_logger.Initialize(logpath, name + " Licensing.Logging." + DT);
        }

        public static void WriteError(Exception exception)
        {
            // Frame 0 of the exception's trace is where it was thrown, and file and line appear
            // only when symbols are available. The separate new StackTrace frame 1 names the
            // method that called WriteError. This overload writes only to the log file, not the
            // console.
            StackTrace st = new StackTrace(exception, true);
            StackFrame stframe = st.GetFrame(0);

            if (m_logger != null) m_logger.WriteError($"{stframe.GetFileName()}:{new StackTrace().GetFrame(1).GetMethod().Name}:{stframe.GetFileLineNumber()} - {exception}");            
        }

        public static void WriteError(string format, params object[] obj)
        {
            // With no arguments the text is used as-is. Interpolated messages that contain braces,
            // such as exception text, therefore never go through string.Format.
            if (m_logger != null) m_logger.WriteError(obj == null || obj.Length == 0 ? format : string.Format(format, obj));
            Console.WriteLine(obj == null || obj.Length == 0 ? format : string.Format(format, obj));
        }

        public static void WriteLog(string format, params object[] obj)
        {
            if (m_logger != null) m_logger.WriteInfo(obj == null || obj.Length == 0 ? format : string.Format(format, obj));
            Console.WriteLine(obj == null || obj.Length == 0 ? format : string.Format(format, obj));
        }
    }
}
