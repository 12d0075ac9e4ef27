/*
 * Hosts a plug-in device that serves a REST API and web pages over OWIN, and exposes datapool
 * items to the plug-in host. Initialize does the setup in order: logging, licensing,
 * configuration, resource extraction and certificate loading, then it starts the HTTP and optional
 * HTTPS web applications. Connect only reports whether the .NET Framework check in Initialize
 * passed, and Disconnect disposes the web applications that Initialize started. Browse and
 * GetChildByID fill the shared ChildrenHierarchy and Children caches, creating RestItem wrappers
 * the first time an item is asked for. Subscriptions are kept in RestDeviceSubscriptions with one
 * entry per update rate, and WriteItems groups RestItem writes by their owning server and forwards
 * them.
 */
using Microsoft.Owin.Hosting;
using System;
using Resources;
using PlugIn;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Collections.Generic;
using CommonInterfaces;
using OPC_Expert_Rest_API_Plugin_Server.Licensing;
using System.IO;
using System.Linq;
using System.Collections.Specialized;
using System.Security.Cryptography.X509Certificates;
using LiteInterfaces;
using ItemContainer = PlugIn.ItemContainer;

namespace OPC_Expert_Rest_API_Plugin_Server
{
    public partial class RestDevice : IDevice, IXmlSerializable
    {
        #region Constatns
        /// <summary>
        /// ExtracWebResources joins most of these names onto WebPageDirectory, and the hmi folder
        /// is created under it. The files and draft names are joined onto the hmi folder, so those
        /// two caches sit one level below the pages.
        /// </summary>
        public const string TrendPageDirectoryName = "trend";
        public const string StyleDirectoryName = "css";
        public const string JavascriptDirectoryName = "javascript";
        public const string ExpertTrendJSDirectoryName = "expert-trend-js";
        public const string ExpertTrendCSSDirectoryName = "expert-trend-css";
        public const string ChartJSDirectoryName = "chart-js";
        public const string GoogleBlocklyJSDirectoryName = "blockly";
        public const string JsTreeDirectoryName = "jstree";
        public const string HmiDirectoryName = "hmi";
        public const string HmiFilesCacheDirectoryName = "files";
        public const string HmiDraftCacheDirectoryName = "draft";
        #endregion
        #region Identification variables

        //The unique identifier of this server
        public string NodeID { get; set; }
        #endregion
        #region Version and Timestamps
        //Version
        public static string Version
        {
            // Reads Build as a count of days and Revision as a count of two-second steps, both
            // counted from the base date below. For example, with Major 1, Minor 2, Build 31 and
            // Revision 900, the base moves forward 31 days and 1800 seconds, giving
            // 1.2.002.01.00.30. The year offset 0 is not padded, so it runs straight into month
            // 02. Revision can reach 65535, which is 131070 seconds, so the time part can carry
            // over into the next day.
            get
            {
                Version v = RawVersion;
                DateTime ts;
                DateTime StartDate = new DateTime(2000, 1, 1); //My root Date (arbitrary)

                //Add ThisBuild Days to Start of Year (Because Build increments every day)
                StartDate = StartDate.AddDays(v.Build);

                //Add RevisionThisBuild Seconds (Because Revision is incremented every 2 seconds) 
                //in the day (time made to be halved just for visual)
                ts = StartDate.AddSeconds(v.Revision * 2);

                return v.Major + "." + v.Minor + "." + (ts.Year - 2000) + ts.Month.ToString("00") + "." + ts.Day.ToString("00") + "." + ts.Hour.ToString("00") + "." + ts.Minute.ToString("00");
            }
        }

        /// <summary>
        /// Reads the version from the assembly that contains this code on every access. Version
        /// builds its formatted string from this value.
        /// </summary>
        public static Version RawVersion
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        private DateTime StartTime { get; set; }

        #endregion

        #region Local Server Specification
        private EComputer LocalComputer { get; set; }
        private bool NetFrameworkMatch { get; set; }
        private static string LogPath { get; set; }
        private String ServiceDirectory { get; set; }
        private String CertificateDirectory { get; set; }
        private X509Certificate2 PlugInCertificate { get; set; }
        public bool Connected { get; set; }
        //configuration file path 
        private string ConfigurationFile { get { return ConfigurationSettings.ContainsKey("RestApiServerCache") ? ConfigurationSettings["RestApiServerCache"] : ConfigurationFileName; } set { } }
        /// <summary>
        /// These hold the handles returned when the web applications are started in Initialize.
        /// Disposing a handle stops that listener, and Disconnect disposes both handles and sets
        /// them to null.
        /// </summary>
        private IDisposable http_web_app_disposable;
        private IDisposable https_web_app_disposable;
        /// <summary>
        /// InitializeWebApplication receives these by ref, so the options it builds for each
        /// listener are kept on the device after the call.
        /// </summary>
        public StartOptions HttpStartOptions;
        public StartOptions HttpsStartOptions;
        /// <summary>
        /// These directory paths are static, so every RestDevice instance shares them.
        /// ExtracWebResources sets them during Initialize, and they are null until then.
        /// </summary>
        public static string WebPageDirectory { get; private set; }
        public static string TrendPageDirectory { get; private set; }
        public static string CodeSnippetsDirectory { get; private set; }
        public static string HmiPagesDirectory { get; private set; }
        public static string HmiDraftsDirectory { get; private set; }
        public static string HmiFilesDirectory { get; private set; }
        public string WebPageAddress { get; private set; }
        #endregion
        #region Datapool

        /// <summary>
        /// Calls GetOPCExpertVersion again on each read and keeps no cached value.
        /// </summary>
        public object OPCExpertVersion
        {
            get
            {
                return GetOPCExpertVersion();
            }
        }
        /// <summary>
        /// Browse creates this branch the first time it runs with a null value. It is then reused
        /// for every later browse.
        /// </summary>
        private UAServer LocalDatapoolServer { get; set; }
        private EBranch LocalDatapoolBranch { get; set; }
        #endregion

        #region Archive
        private UAServer LocalArchiveServer { get; set; }
        #endregion

        #region Licensing
        public LicenseBranch LicensingBranch { get; private set; }
        public LicenseBranch LicensingClientsBranch { get; private set; }
        public LicenseBranch LicensingModelBranch { get; private set; }
        public LicenseItem LicensingCacheFilePathItem { get; private set; }
        public LicenseItem LicensingModelFilePathItem { get; private set; }
        public LicenseItem LicensingDirectoryItem { get; private set; }
        public LicenseItem LicensingClientCountItem { get; private set; }
        public LicenseItem LicensingUpdateRateItem { get; private set; }
        public LicenseItem LicensingLastUpdateTimeItem { get; private set; }
        #endregion

        /// <summary>
        /// Any HttpsPort of zero or more turns HTTPS on, so -1 turns it off and 0 turns it on. The
        /// setter throws the assigned value away.
        /// </summary>
        public bool HttpsEnabled { get { return HttpsPort >= 0; } private set { } }

        #region Subscriptions
        public bool ApiRequestLogging { get; set; }

        /// <summary>
        /// Keeps one subscription per update rate. A second call with the same rate returns the
        /// existing subscription and ignores the new name. The rate is cast to uint as the key, so
        /// -1 becomes 4294967295. The ref value is never changed here. Passing active as false does
        /// not disable a subscription that is already enabled.
        /// </summary>
        public DeviceSubscription AddSubscription(string sName, bool active, ref int updateRate)
        {
            DeviceSubscription sub;

            //get the subscription group if this update rate exists in the collection already
            RestDeviceSubscriptions.TryGetValue((uint)updateRate, out sub);

            //if the subscription doesn't exist
            if (sub == null)
            {
                // Only a newly created subscription gets the DataRequested handler. A reused
                // subscription already has it, so the handler is never attached twice.
                sub = new RestDeviceSubscription(sName, updateRate);

                (sub as RestDeviceSubscription).DataRequested += Subscription_DataRequested;

                RestDeviceSubscriptions.Add((uint)updateRate, sub);
            }

            // Enabling happens after the lookup or creation, so asking for an existing rate with
            // active set to true turns that subscription on.
            if (active)
            {
                sub.Enable(true);
            }

            return sub;
        }

        private void Subscription_DataRequested(object sender, List<IDeviceItem> ChangeditemDetails)
        {
        }

        #endregion

        public void AllSessionsClosed()
        {
        }

        /// <summary>
        /// Creates the datapool branch if it is missing, then puts each top-level resource into the
        /// child hierarchy and rebuilds the item path lookup from Children. An exception is logged
        /// and not thrown again. In that case the caller gets whatever Children held at that point,
        /// which may be only part of the tree.
        /// </summary>
        public List<IDeviceChild> Browse()
        {
            try
            {
                if (LocalDatapoolBranch == null)
                {
                    InitializeLocalDatapoolBranch();
                }

                List<Resource> resources = LocalDatapoolBranch.Browse();

                foreach (Resource resource in resources)
                {
                    AddToChildrenHierarychy(resource);
                }

                //Each server plugin is responible for maintaining the lookup up table.
                AddAllChildrenToLookUp(Children.Values.ToList(), new List<IDeviceChild>());
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }

            // Returns a new list on each call, so callers can change it without touching Children.
            return Children.Values.ToList();
        }

        /// <summary>
        /// Browse hierarchy underneath an IDevice Child.  
        /// </summary>
        /// <param name="nodetobrowse">The Device Child to browse </param>
        /// <returns></returns>

        public List<IDeviceChild> Browse(IDeviceChild nodetobrowse)
        {
            // Cached children are browsed directly. Otherwise the identifier is resolved first as
            // an Item and then as a Group. If neither resolves, an empty list is returned rather
            // than null.
            IDeviceChild itemToBrowse;

            if (ChildrenHierarchy.TryGetValue(nodetobrowse.ItemID, out itemToBrowse))
            {
                return itemToBrowse.Browse();
            }
            else
            {
                // Even when the type does not match, this lookup can add a RestItem to the caches
                // as a side effect. That is why a second lookup as Group is still needed.
                ChildReference cr = GetChildByID(nodetobrowse.ItemID, ChildType.Item);

                if (cr == null || cr.TheChild == null)
                {
                    cr = GetChildByID(nodetobrowse.ItemID, ChildType.Group);
                }

                if (cr == null || cr.TheChild == null)
                {
                    return new List<IDeviceChild>();
                }
                else
                    return cr.TheChild.Browse();
            }
        }

        
        /// <summary>
        /// Check if the updaterate is valid or what is the nearest valid updaterate
        /// </summary>
        /// <param name="rate"></param>
        /// <returns></returns>
        public bool CheckUpdateRate(ref int rate)
        {
            return true;
        }

        /// <summary>
        /// Connect Server
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            // NetFrameworkMatch is set only by Initialize, so Connect fails until Initialize has
            // run. Connect does not start any listener, because the web applications are already
            // started by Initialize.
            Connected = NetFrameworkMatch;
            if (Connected)
                Utilities.WriteLog("\"{0}\" connected", Name);
            else
                Utilities.WriteLog("\"{0}\" connection unsuccessful", Name);
            return Connected;
        }
        /// <summary>
        /// Disconnect Server
        /// </summary>
        /// <returns></returns>
        public void Disconnect()
        {
            // Writes the full caller stack to the log, so that it shows which path asked for the
            // disconnect.
            var sStack = Environment.StackTrace;
            Utilities.WriteImportantInfo("Disconnect request was called from: " + sStack);

            // The demo-expired message is logged only when both licensing frames appear in the
            // stack. That means expiry triggered this call through the license check.
            if (sStack.Contains("Device.DeviceWrapper.DemoExpired(Object sender, EventArgs e)") && sStack.Contains("Licensing.LicenseManager.CheckStatus(String info)"))
            {
                Utilities.WriteImportantInfo(Name + " demo expired.");
            }

            try
            {
                Connected = false;

                //Dispose of the webapp https and w/o https servers
                if (Connected == false)
                {
                    // Each handle is set to null right after it is disposed. A second Disconnect
                    // therefore skips it and does not dispose the same web application twice.
                    if (https_web_app_disposable != null)
                    {
                        https_web_app_disposable.Dispose();
                        https_web_app_disposable = null;
                    }

                    if (http_web_app_disposable != null)
                    {
                        http_web_app_disposable.Dispose();
                        http_web_app_disposable = null;
                    }
                }
            }
            catch(Exception ex)
            {
                Utilities.WriteLog(ex);
            }

            // This line also runs after an exception has been caught and logged, so the log
            // reports success either way.
            Utilities.WriteLog("Server disconnect successful");
        }

        /// <summary>
        /// function to retrieve item tags using ID
        /// </summary>
        /// <param name="Identifiers"></param>
        /// <param name="type"></param>
        /// <returns></returns>

        public List<ChildReference> GetChildrenByID(List<string> Identifiers, ChildType type)
        {
            // GetChildByID returns a ChildReference in every branch. The list therefore gets one
            // entry per identifier, and callers must check TheChild, which is null for unknown or
            // wrong-type identifiers.
            List<ChildReference> referenceList = new List<ChildReference>();

            foreach (string identifier in Identifiers)
            {
                ChildReference r = GetChildByID(identifier, type);

                if (r == null)
                {
                    continue;
                }

                referenceList.Add(r);
            }

            return referenceList;
        }

        /// <summary>
        /// Looks in the cached hierarchy first, then in AllExpertServerItems. A match whose type
        /// differs from the requested type still comes back, but with TheChild left null.
        /// </summary>
        public ChildReference GetChildByID(string identifier, ChildType type)
        {
            ChildReference cr = new ChildReference();

            IDeviceChild child;

            if (ChildrenHierarchy.TryGetValue(identifier, out child))
            {
                if (type == child.Type)
                {
                    cr.TheChild = child;
                }
            }
            else
            {
                // An item that is not cached yet is wrapped in a RestItem and stored in both
                // ChildrenHierarchy and Children, so later lookups hit the cache. Its type is
                // compared as for a cached child, and TheChild is set when the type matches.
                if (AllExpertServerItems.TryGetValue(identifier, out EItem item))
                {
                    ChildrenHierarchy[identifier] = new RestItem(this, item, item.BrowsePath , item.UserFriendlyName);

                    Children[identifier] = ChildrenHierarchy[identifier];

                    child = Children[identifier];

                    if (type == child.Type)
                    {
                        cr.TheChild = child;
                    }
                }
            }

            // The child is non-null whenever the identifier was found, even when its type
            // differed. In that case BrowsePath is left unset and only the empty reference is
            // returned.
            if (child != null)
            {
                return cr;
            }
            else
            {
                List<IDeviceChild> itempath;

                // For an identifier found in neither collection, the stored browse path is
                // attached when ItemPathLookUp has one. Otherwise the reference comes back with
                // both fields empty.
                if (ItemPathLookUp.TryGetValue(identifier, out itempath))
                {
                    cr.BrowsePath = itempath;
                }

                return cr;
            }
        }

        /// <summary>
        /// Function to Get All Item Properties, needs to be called once all Item Properties are ready on the front end
        /// </summary>
        /// <param name="items"></param>
        public List<IDeviceItem> GetItemProperties(List<IDeviceItem> items)
        {
            return items;
        }
 
        /// <summary>
        /// This function gets called for each instance of the module class after the collection of devices has been loaded. 
        /// This gives the modules a chance to interact with environment information which may not have been available at construction time.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                // The service directory is used both for the log tracker and as the root of the
                // licensing folders set up below.
                string dir = ConfigurationSettings[ConfigurationSetting.ServiceDirectory.ToString()];

                Utilities.InitializeLogTracker(dir, Name);
                Utilities.InitializeArchiveLog(GetArchiveLoggerPath());

                LicenseClient.Initialize();

                // The model is given this device before it is initialized, so its Initialize
                // already has the device available.
                LicenseModel.RestDevice = this;

                LicenseModel.Initialize(Path.Combine(dir, "Licensing"), Name, Path.Combine(ConfigurationSettings["ServiceDirectory"], nameof(LicenseModel)));
                // Builds the licensing branches and items from the model, so it has to run after
                // LicenseModel.Initialize.
                InitializeLicensingChildren();

                Utilities.WriteLog(string.Format("Loaded {0} licensing (target) clients", LicenseModel.Clients.Count));

                foreach (LicenseClient c in LicenseModel.Clients)
                {
                    Utilities.WriteLog(string.Format("{0}: {1}:{2} {3}:{4} {5}:{6}", nameof(LicenseClient), nameof(LicenseClient.Type), c.Type, nameof(LicenseClient.Endpoint), c.Endpoint, nameof(LicenseClient.LastUpdateTime), c.LastUpdateTime));
                }

                //set protocol
                InitializeSslProtocol();

                // Start time of the Rest API Plugin
                StartTime = DateTime.Now;

                CheckBuildDate();

                string errormessage = "";
                // A failed framework check is only logged and does not stop start-up. Instead it
                // makes every later Connect return false.
                NetFrameworkMatch = Interfaces.CheckNetFrameworkVersion(ref errormessage);
                if (NetFrameworkMatch == false)
                {
                    Utilities.WriteError(errormessage);
                }

                LoadConfigurationFile();

                // A missing UA server is only logged, and the web applications are still started.
                if (CheckOPCExpertUAServer() == false) // check datapools
                {
                    Utilities.WriteError("OPC Expert UA Server is not running, the {0} Plugin will not work properly", Name);
                }

                //intialize the subscriptions
                InitializeSubscriptionTracker();

                // The static controller reference is assigned before any web application starts
                // below.
                RestApiController.RestDevice = this;

                ExtracWebResources();

                // The certificate is loaded only when HTTPS is on and none is loaded yet. A
                // repeated Initialize reuses the certificate it already has.
                if(HttpsEnabled && PlugInCertificate == null)
                {
                    LoadCertificateStore();
                    LoadPluginCertificate();
                }         

                // Only the fixed-endpoint branch writes the chosen ports back to HttpPort and
                // HttpsPort. With dynamic endpoints the configured values stay as they are.
                if(DynamicEndpoint)
                {
                    http_web_app_disposable = InitializeWebApplicationWithDynamicEndpoints(HttpPort, false);

                    if(HttpsEnabled)
                    {
                        https_web_app_disposable = InitializeWebApplicationWithDynamicEndpoints(HttpsPort, true, this.PlugInCertificate);
                    }
                }
                else
                {
                    // The out parameter carries the port actually used, which becomes the new
                    // HttpPort. The same variable is reused for the HTTPS call.
                    http_web_app_disposable = InitializeWebApplication(HttpPort, false, ref HttpStartOptions, out int port);
                    HttpPort = port;

                    if(HttpsEnabled)
                    {
                        https_web_app_disposable = InitializeWebApplication(HttpsPort, true, ref HttpsStartOptions, out port, this.PlugInCertificate);
                        HttpsPort = port;
                    }
                }

                // The documentation and controller parameter files are written only after both
                // listeners have started.
                WriteOutRestApiDocumentation();
                WriteOutRestApiControllerParameters();
            }
            catch (Exception ex)
            {
                Utilities.WriteError("An error occured during initilization");
                Utilities.WriteLog(ex);
                // Any exception in the steps above skips the remaining steps and reports failure
                // to the host.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each directory helper joins one folder name onto the given path and creates that folder
        /// if it is missing. It returns the joined path either way.
        /// </summary>
        private string GetWebPageDirectory(string directory)
        { 
            directory = Path.Combine(directory, "Pages");

            if(!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return directory;
        }

        private string GetTrendPageDirectory(string directory)
        {
            directory = Path.Combine(directory, TrendPageDirectoryName);

            if(!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return directory;
        }

        private string GetHmiPageDirectory(string directory)
        {
            directory = Path.Combine(directory, HmiDirectoryName);

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return directory;
        }

        /// <summary>
        /// The four language folders are created only when the Snippets folder itself is new. An
        /// existing Snippets folder is returned unchanged.
        /// </summary>
        private string GetCodeSnippetsDirectory(string directory)
        {
            directory = Path.Combine(directory, "Snippets");

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);

                string csharp_dir = Path.Combine(directory, "CSharp");

                if (!Directory.Exists(csharp_dir))
                    Directory.CreateDirectory(csharp_dir);

                string javascript_dir = Path.Combine(directory, "Javascript");

                if (!Directory.Exists(javascript_dir))
                    Directory.CreateDirectory(javascript_dir);

                string python_dir = Path.Combine(directory, "Python");

                if (!Directory.Exists(python_dir))
                    Directory.CreateDirectory(python_dir);

                string visual_dir = Path.Combine(directory, "Visual Basic");

                if (!Directory.Exists(visual_dir))
                    Directory.CreateDirectory(visual_dir);
            }

            return directory;
        }

        /// <summary>
        /// Writes the embedded pages, styles, scripts and snippets into the service directory, then
        /// sets up the HMI folders. The whole method sits in one try block, so an exception in any
        /// step skips every step after it. ExtractJsTreeFiles is the only step here that catches
        /// its own errors.
        /// </summary>
        private void ExtracWebResources()
        {
            try
            {
                string service_directory = ConfigurationSettings["ServiceDirectory"];

                // WebPageDirectory has to be set first, because every later path in this method is
                // built from it.
                WebPageDirectory = GetWebPageDirectory(service_directory);

                CodeSnippetsDirectory = GetCodeSnippetsDirectory(service_directory);

                ExtractHtmlFiles(WebPageDirectory);

                ExtractCssFiles(Path.Combine(WebPageDirectory, StyleDirectoryName));

                ExtractJavascriptFiles(Path.Combine(WebPageDirectory, JavascriptDirectoryName));

                ExtractExpertTrendJsFiles(Path.Combine(WebPageDirectory, ExpertTrendJSDirectoryName));

                ExtractExpertTrendCss(Path.Combine(WebPageDirectory, ExpertTrendCSSDirectoryName));

                ExtractChartJsFiles(Path.Combine(WebPageDirectory, ChartJSDirectoryName));

                ExtractBlocklyJsFiles(Path.Combine(WebPageDirectory, GoogleBlocklyJSDirectoryName));

                ExtractJsTreeFiles(Path.Combine(WebPageDirectory, JsTreeDirectoryName));

                //Snippets
                string csharp_dir = Path.Combine(CodeSnippetsDirectory, "CSharp");

                // Each snippet is written into its language folder under CodeSnippetsDirectory,
                // using the file name given here.
                ExtractSnippetResource(csharp_dir, "Read API.cs", Properties.Resources.Read_CSharp_API);
                ExtractSnippetResource(csharp_dir, "Write API.cs", Properties.Resources.Write_CSharp_API);

                string javascript_dir = Path.Combine(CodeSnippetsDirectory, "Javascript");

                ExtractSnippetResource(javascript_dir, "Read API.js", Properties.Resources.Read_Javascript_API);
                ExtractSnippetResource(javascript_dir, "Write API.js", Properties.Resources.Write_Javascript_API);

                string python_dir = Path.Combine(CodeSnippetsDirectory, "Python");

                ExtractSnippetResource(python_dir, "Read API.py", Properties.Resources.Read_Python_API);
                ExtractSnippetResource(python_dir, "Write API.py", Properties.Resources.Write_Python_API);

                string visual_dir = Path.Combine(CodeSnippetsDirectory, "Visual Basic");

                ExtractSnippetResource(visual_dir, "Read API.vb", Properties.Resources.Read_Visual_API);
                ExtractSnippetResource(visual_dir, "Write API.vb", Properties.Resources.Write_Visual_API);

                string java_dir = Path.Combine(CodeSnippetsDirectory, "Java");

                ExtractSnippetResource(java_dir, "Read API.java", Properties.Resources.Read_Java_API);
                ExtractSnippetResource(java_dir, "Write API.java", Properties.Resources.Write_Java_API);

                // The HMI folder is created under the web page directory, not under the service
                // directory.
                HmiPagesDirectory = GetHmiPageDirectory(WebPageDirectory);

                // These two paths are only built here and are not created at this point.
                HmiFilesDirectory = Path.Combine(HmiPagesDirectory, HmiFilesCacheDirectoryName);
                HmiDraftsDirectory = Path.Combine(HmiPagesDirectory, HmiDraftCacheDirectoryName);

                //create a copy of the files folder resources in the service directory if the parent directory doesn't exist or is empty
                if (!Directory.Exists(HmiPagesDirectory) || LiteInterfaces.IO.DirectoryHelper.CheckFolderEmpty(HmiPagesDirectory))
                {
                    ExtractHmiResources(HmiPagesDirectory);
                }
            }
            catch(Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }

        /// <summary>
        /// The five page files are written to the root of the given directory, next to the style,
        /// script and library folders.
        /// </summary>
        private void ExtractHtmlFiles(string directory)
        {
            string index_page_filepath = Path.Combine(directory, "index.html");
            string trend_page_filepath = Path.Combine(directory, "trend.html");
            string calulation_page_filepath = Path.Combine(directory, "calculation.html");
            string expert_trend_page_filepath = Path.Combine(directory, "expert-trend.html");
            string plc_page_filepath = Path.Combine(directory, "plc.html");

            ExtractWebResource(index_page_filepath, Properties.Resources.index);

            ExtractWebResource(trend_page_filepath, Properties.Resources.trend);

            ExtractWebResource(calulation_page_filepath, Properties.Resources.calculation);

            ExtractWebResource(expert_trend_page_filepath, Properties.Resources.expert_trend);

            ExtractWebResource(plc_page_filepath, Properties.Resources.plc);
        }

        /// <summary>
        /// Writes the page stylesheets and the icon into the css folder given by
        /// ExtracWebResources.
        /// </summary>
        private void ExtractCssFiles(string directory)
        {
            string index_page_style_filepath = Path.Combine(directory, "index-style.css");
            string tree_view_style_filepath = Path.Combine(directory, "tree-view-style.css");
            string trend_style_filepath = Path.Combine(directory, "trend-style.css");
            string expert_icon_filepath = Path.Combine(directory, "OpcExpert.ico");
            string calculation_style_filepath = Path.Combine(directory, "calculation-style.css");

            ExtractWebResource(index_page_style_filepath, Properties.Resources.index_style);

            ExtractWebResource(tree_view_style_filepath, Properties.Resources.tree_view_style);

            ExtractWebResource(trend_style_filepath, Properties.Resources.trend_style);

            ExtractWebResource(expert_icon_filepath, Properties.Resources.OpcExpert);

            ExtractWebResource(calculation_style_filepath, Properties.Resources.calculation_style);
        }

        /// <summary>
        /// Writes the page scripts and the jQuery library into the javascript folder.
        /// </summary>
        private void ExtractJavascriptFiles(string directory)
        {
            string resources_script_filepath = Path.Combine(directory, "expert-resources.js");
            string index_resources_script_filepath = Path.Combine(directory, "index-resources.js");
            string jquery_script_filepath = Path.Combine(directory, "jquery.min.js");
            string index_master_script_filepath = Path.Combine(directory, "index-master.js");
            string trend_master_script_filepath = Path.Combine(directory, "trend-chart-js-master.js");
            string trend_forms_script_filepath = Path.Combine(directory, "trend-chart-js-forms.js");
            string calc_javascript_filepath = Path.Combine(directory, "calculation-master.js");
            string toolbox_calc_javascript_filepath = Path.Combine(directory, "calculation-toolbox.js");
            string js_treeview_extra_functions = Path.Combine(directory, "expert-resources-trend.js");
            string expert_log_resources = Path.Combine(directory, "expert-logging-resources.js");

            ExtractWebResource(resources_script_filepath, Properties.Resources.expert_resources);
            ExtractWebResource(index_resources_script_filepath, Properties.Resources.index_resources);
            ExtractWebResource(jquery_script_filepath, Properties.Resources.jquery_min);
            ExtractWebResource(index_master_script_filepath, Properties.Resources.index_master);
            ExtractWebResource(trend_master_script_filepath, Properties.Resources.trend_chart_js_master);
            ExtractWebResource(trend_forms_script_filepath, Properties.Resources.trend_chart_js_forms);
            ExtractWebResource(calc_javascript_filepath, Properties.Resources.calculation_master);
            ExtractWebResource(toolbox_calc_javascript_filepath, Properties.Resources.calculation_toolbox);
            ExtractWebResource(js_treeview_extra_functions, Properties.Resources.expert_resources_trend);
            ExtractWebResource(expert_log_resources, Properties.Resources.expert_logging_resources);
        }

        /// <summary>
        /// Writes the stylesheets for each part of the expert trend page into the expert-trend-css
        /// folder.
        /// </summary>
        private void ExtractExpertTrendCss(string directory)
        {
            string expert_trend_style = Path.Combine(directory, "expert-trend-style.css");
            string expert_trend_chart_navigator_style = Path.Combine(directory, "expert-trend-chart-navigator-style.css");
            string expert_trend_chart_style = Path.Combine(directory, "expert-trend-chart-style.css");
            string expert_trend_history_view_style = Path.Combine(directory, "expert-trend-history-view-style.css");
            string expert_trend_list_view_style = Path.Combine(directory, "expert-trend-list-view-style.css");
            string expert_trend_menu_style = Path.Combine(directory, "expert-trend-menu-style.css");
            string expert_trend_request_data_style = Path.Combine(directory, "expert-trend-request-data-style.css");

            ExtractWebResource(expert_trend_style, Properties.Resources.expert_trend_style);

            ExtractWebResource(expert_trend_chart_navigator_style, Properties.Resources.expert_trend_chart_navigator_style);

            ExtractWebResource(expert_trend_chart_style, Properties.Resources.expert_trend_chart_style);

            ExtractWebResource(expert_trend_history_view_style, Properties.Resources.expert_trend_history_view_style);

            ExtractWebResource(expert_trend_list_view_style, Properties.Resources.expert_trend_list_view_style);

            ExtractWebResource(expert_trend_menu_style, Properties.Resources.expert_trend_menu_style);

            ExtractWebResource(expert_trend_request_data_style, Properties.Resources.expert_trend_request_data_style);
        }

        /// <summary>
        /// Writes the expert trend modules and their three chart plug-in scripts into the
        /// expert-trend-js folder.
        /// </summary>
        private void ExtractExpertTrendJsFiles(string directory)
        {
            string expert_trend_js_master = Path.Combine(directory, "expert-trend-master.js");
            string expert_trend_js_chart_navigator = Path.Combine(directory, "expert-trend-chart-navigator.js");
            string expert_trend_js_chart = Path.Combine(directory, "expert-trend-chart.js");
            string expert_trend_js_history_view = Path.Combine(directory, "expert-trend-history-view.js");
            string expert_trend_js_list_view = Path.Combine(directory, "expert-trend-list-view.js");
            string expert_trend_js_menu = Path.Combine(directory, "expert-trend-menu.js");
            string expert_trend_js_request_data = Path.Combine(directory, "expert-trend-request-data.js");

            string expert_trend_js_chart_plugin_custom = Path.Combine(directory, "expert-trend-chart-plugin-custom.js");
            string expert_trend_js_chart_plugin_streaming = Path.Combine(directory, "expert-trend-chart-plugin-streaming.js");
            string expert_trend_js_chart_plugin_zoom = Path.Combine(directory, "expert-trend-chart-plugin-zoom.js");

            ExtractWebResource(expert_trend_js_master, Properties.Resources.expert_trend_master);

            ExtractWebResource(expert_trend_js_chart_navigator, Properties.Resources.expert_trend_chart_navigator);

            ExtractWebResource(expert_trend_js_chart, Properties.Resources.expert_trend_chart);

            ExtractWebResource(expert_trend_js_history_view, Properties.Resources.expert_trend_history_view);

            ExtractWebResource(expert_trend_js_list_view, Properties.Resources.expert_trend_list_view);

            ExtractWebResource(expert_trend_js_menu, Properties.Resources.expert_trend_menu);

            ExtractWebResource(expert_trend_js_request_data, Properties.Resources.expert_trend_request_data);

            ExtractWebResource(expert_trend_js_chart_plugin_custom, Properties.Resources.expert_trend_chart_plugin_custom);

            ExtractWebResource(expert_trend_js_chart_plugin_streaming, Properties.Resources.expert_trend_chart_plugin_streaming);

            ExtractWebResource(expert_trend_js_chart_plugin_zoom, Properties.Resources.expert_trend_chart_plugin_zoom);
        }

        /// <summary>
        /// Catches its own errors, so a failure here is logged and the snippet and HMI steps after
        /// it still run.
        /// </summary>
        private void ExtractJsTreeFiles(string directory)
        {
            try { 
                // The theme images and stylesheets go under themes/default, and the two script
                // files sit at the folder's root.
                string theme_default_dir = Path.Combine(directory, "themes", "default");

                ExtractWebResource(Path.Combine(theme_default_dir, "32px.png"), Properties.Resources._32px);
                ExtractWebResource(Path.Combine(theme_default_dir, "40px.png"), Properties.Resources._40px);
                ExtractWebResource(Path.Combine(theme_default_dir, "jstree-style.css"), Properties.Resources.jstree_style);
                ExtractWebResource(Path.Combine(theme_default_dir, "jstree-style.min.css"), Properties.Resources.jstree_style_min);
                ExtractWebResource(Path.Combine(theme_default_dir, "throbber.gif"), Properties.Resources.throbber);

                ExtractWebResource(Path.Combine(directory, "jstree.js"), Properties.Resources.jstree);
                ExtractWebResource(Path.Combine(directory, "jstree.min.js"), Properties.Resources.jstree_min);
            }
            catch (Exception ex)
            {
                Utilities.WriteLog(ex);
            }
        }

        /// <summary>
        /// This function is called to set licensing information based on the specific values found in the license file.
        /// </summary>
        /// <param name="appsettings"></param>
        /// <returns></returns>

        public bool LoadArguments(NameValueCollection appsettings)
        {
            return true;
        }
        /// <summary>
        /// Read item tags with its values, timestamps, and qualities
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public List<ItemContainer> ReadItems(List<IDeviceItem> items)
        {  
            // Returns one container for each input item in the same order, each built from the
            // item and 0.
            List<ItemContainer> items1 = new List<ItemContainer>();
            
            for (int i = 0; i < items.Count(); i++)
            {
                items1.Add(new ItemContainer(items[i], 0));
            }

            return items1;
        }

        public void RemoveChildByID(string itemid)
        {
        }

        /// <summary>
        /// Remove a subscription from the server
        /// </summary>
        /// <param name="Subscription"></param>
        /// <returns></returns>
        public bool RemoveSubscription(DeviceSubscription Subscription)
        {
            // Returns false when the device is not connected or the object is not a
            // RestDeviceSubscription. Otherwise the subscription is disabled and removed.
            if (!Connected)
                return false;

            RestDeviceSubscription sub = Subscription as RestDeviceSubscription;

            if (sub == null)
                return false;

            // The subscription is disabled before it is dropped from the dictionary, so it is
            // never left running without an entry.
            if (sub.Enabled)
                sub.Enable(false);

            // Removes by the same uint update-rate key that AddSubscription uses.
            RestDeviceSubscriptions.Remove((uint)sub.UpdateRate);

            return true;
        }

        /// <summary>
        /// Remove all subscriptions from the server
        /// </summary>
        /// <returns></returns>
        public bool RemoveSubscriptions()
        {          
            // The values are copied first, because RemoveSubscription removes entries from the
            // dictionary during the loop. The method returns true even when a removal is refused,
            // for example while disconnected.
            List<DeviceSubscription> list = RestDeviceSubscriptions.Values.ToList();

            foreach (DeviceSubscription subscription in list)
            {
                RemoveSubscription(subscription);
            }

            return true;
        }

        /// <summary>
        /// Only containers whose item is a RestItem are handled and returned. The rest are left out
        /// of the result. Items are grouped by the server of their EItem, so each server gets one
        /// batched write.
        /// </summary>
        public List<ItemContainer> WriteItems(List<ItemContainer> itemcontainers)
        {
            List<ItemContainer> itemcontainers1 = new List<ItemContainer>();

            //find all the write items that are of EType RestItem
            var write_items = itemcontainers.Where(i => i.Item is RestItem);

            var grouped_write_items = 
                write_items.GroupBy(i => (i.Item as RestItem).EItem.Server);

            foreach(var grouped_write_item in grouped_write_items)
            {
                List<Resources.ItemContainer> itemContainers = new List<Resources.ItemContainer>();

                foreach(var item in grouped_write_item)
                {
                    // A write needs a writable item and a value whose runtime type exactly equals
                    // the item's DataType. An Int32 value for an Int64 item counts as a mismatch,
                    // and so does a null value.
                    if(item.Item.Properties.Writeable)
                    {
                        //make sure the value is of an appropriate type

                        if(item.Item.Properties.DataType == item.Value?.GetType())
                        {
                            if(item.Item is RestItem restItem)
                            {
                                Resources.ItemContainer itemContainer =
                                    new Resources.ItemContainer(restItem.EItem, item.Value, item.StatusCode, item.SourceTimeStamp);

                                // A passing item gets status 0 before the server write. The
                                // returned list keeps these statuses.
                                item.StatusCode = 0;

                                itemContainers.Add(itemContainer);
                            }
                        }
                        else
                        {
                            // OPC UA bad status codes have the top bit set, so the unchecked cast
                            // stores them in ResultID as negative ints.
                            item.Item.Properties.ResultID = unchecked((int)Opc.Ua.StatusCodes.BadTypeMismatch);

                            item.StatusCode = Opc.Ua.StatusCodes.BadTypeMismatch;
                        }
                    }
                    else
                    {
                        item.Item.Properties.ResultID = unchecked((int)Opc.Ua.StatusCodes.BadWriteNotSupported);

                        item.StatusCode = Opc.Ua.StatusCodes.BadWriteNotSupported;
                    }

                    itemcontainers1.Add(item);
                }

                // A server is contacted only when at least one of its items passed the checks.
                if(itemContainers.Any())
                {
                    //Rest server may not have been connected/browsed prior to a write to it's items.
                    //in which case we need to have it connect immediately prior to writing the items
                    if(!grouped_write_item.Key.Connected)
                    {
                        // Connects the owning server just before the write if it is not connected
                        // yet.
                        grouped_write_item.Key.Connect();
                    }

                    List<Resources.ItemContainer> itemContainers1 = grouped_write_item.Key.WriteItems(itemContainers);
                }
            }

            return itemcontainers1;
        }

        /// <summary>
        /// Returning null from GetSchema is the expected value for IXmlSerializable.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
        }

        public void WriteXml(XmlWriter writer)
        {
        }
    }
}
