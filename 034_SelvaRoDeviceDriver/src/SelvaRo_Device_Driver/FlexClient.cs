/*
 * Connects a plugin host to an automation service through an AutomationAPI client, turning the
 * service's two XML trees, commands and objects, into browsable folders and items. LoadArguments
 * reads configuration and creates the client. Initialize then sets up logging, starts the
 * connection, browses both trees and subscribes to their items. Each branch read sends a request,
 * waits in GetEvent for a reply with the matching context, and builds the tree with ParseItems,
 * ParseSection and CreateItemFromElement before SaveCommands registers the items in the shared
 * dictionaries. Writes to command items are assembled into an XML command string and executed, and
 * a one-shot timer watches two changing items and stops the connection when they stall.
 */
using Debugging;
using FlexIIAutomation;
using Logging;
using Parse;
using PlugIn;
using PlugIn.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace SelvaRo_Device_Driver
{
	/// <summary>
	/// One instance owns one AutomationAPI client, at most one subscription and one heartbeat
	/// timer. The public dictionaries below are filled by browsing and read by the lookup, read and
	/// subscribe methods, so a browse must have succeeded before those methods can find anything.
	/// </summary>
	public class FlexClient : IDevice, IMethods
    {
        //Automation API object and parameters
		private AutomationAPI m_flex;
        /// <summary>
        /// Parsed into the Guid exposed as UniqueID, so every instance of this class reports the
        /// same identifier.
        /// </summary>
        private const string m_uniqueid = "4CFC70E9-9E82-4E1E-AA2F-87EBCC199415";
        /// <summary>
        /// Set from the AllowWrites setting in LoadArguments. It blocks WriteItems entirely when
        /// false, and CreateItemFromElement copies it into the Writeable flag of each command item
        /// when that item is created.
        /// </summary>
        private bool m_allowwrites;
        /// <summary>
        /// Chosen in SubscribeToAllItems as the object item named UpTime. CoreHeartBeatCheck
        /// compares its value on each pass, and if it is null the heartbeat check ends without
        /// re-arming.
        /// </summary>
        private FlexItem m_uptime;
        /// <summary>
        /// Chosen in SubscribeToAllItems by a fixed ItemID fragment. CoreHeartBeatCheck casts its
        /// value to DateTime on every pass.
        /// </summary>
        private FlexItem m_datetime;
        /// <summary>
        /// Ticks of the DateTime value seen on the previous heartbeat pass. Zero means no baseline
        /// has been stored yet.
        /// </summary>
        private long m_previous_datetime;
        /// <summary>
        /// Set once by InitializeSubscription. While it exists and is enabled, GetEvent waits on
        /// the event queue instead of polling the client directly.
        /// </summary>
        private FlexSubcription m_flexsubscription;

        /// <summary>
        /// ConfigurationSettings starts empty, so the host must fill it before LoadArguments or
        /// Initialize run, because both index it directly.
        /// </summary>
        public FlexClient()
        {
            UniqueID = new Guid(m_uniqueid);
            Subscriptions = new List<DeviceSubscription>();
            ConfigurationSettings = new Dictionary<string, string>();
        }

        #region Properties

        /// <summary>
        /// The enum names are used through ToString as the XML root element names, as the read
        /// context strings in Browse and as the ItemID prefixes that GetChildByID uses to choose a
        /// branch, so renaming a member breaks all three.
        /// </summary>
        public enum FlexChildType : int { OPCSystemCommands, OPCSystemObjects }

        /// <summary>
        /// Each name, through ToString, is the configuration key that LoadArguments reads from
        /// ConfigurationSettings.
        /// </summary>
        private enum Settings : int
        {
            HostName,
            DisplayName,
            ArrayAsString,
            Delimiter,
            AllowWrites,
            CoreHeartBeatTimeOut
        }

        /// <summary>
        /// Turns the assembly CodeBase URI into a local path, unescaping sequences such as %20 into
        /// spaces, removes a "/Expert Resources" segment and returns the containing directory.
        /// </summary>
        private string ExeDirectory
        {
            get
            {
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                // Remove extra directory info in Expert development environment.
                path = path.Replace("/Expert Resources", "");
                return Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// Created lazily by AutomationServiceRunning for the service on m_hostname and then
        /// reused. AutomationServiceRestart reads its Status without calling Refresh first.
        /// </summary>
        private ServiceController AutomationService { get; set; }

        /// <summary>
        /// Set in Initialize as the inverse of RunningInsideExpert. Connect and RestartService act
        /// on a failure only when it is true; otherwise they just log.
        /// </summary>
        private bool RunningAsService { get; set; }

        public AutomationAPI Flex
        {
            get { return m_flex; }
        }

        /// <summary>
        /// Guards EventCatcher. AddEvent enqueues and GetEvent dequeues under this same lock, so a
        /// producer on another thread cannot corrupt the queue.
        /// </summary>
        private readonly object _event_lock = new object();
        private Queue<Event> EventCatcher = new Queue<Event>();

        /// <summary>
        /// Root folders, one per branch parsed successfully. GetCommand, TryGetCommand, FindChild
        /// and GetItemBrowsePath search it by FlexType or Name, and they cast every root to
        /// FlexFolder.
        /// </summary>
        private List<IDeviceChild> m_children = new List<IDeviceChild>();

        /// <summary>
        /// Used as is when LoadArguments is not called. AutomationServiceReference also compares it
        /// against local names to decide whether to look at the local service.
        /// </summary>
        private string m_hostname = "localhost";

        /// <summary>
        /// Passed with the delimiter into every FlexItem constructor. Items created before
        /// LoadArguments changes these fields keep the values they had at creation.
        /// </summary>
        private bool m_arrayasstring = false;
        private string m_arraydelimiter = ",";

        /// <summary>
        /// Heartbeat interval in milliseconds, replaced by the CoreHeartBeatTimeOut setting. The
        /// same value is used for the first delay and for every re-arm in CoreHeartBeatCheck.
        /// </summary>
        private int m_coreheartbeattimeout = 5000;
        /// <summary>
        /// Service name used for the ServiceController, for the process lookup in
        /// AutomationServiceRestart and in log text.
        /// </summary>
        static string m_automation = "AutomationService";

        /// <summary>
        /// Static, so every FlexClient in the process shares it. Initialize overwrites it from the
        /// setting of the same name only when that setting parses as a bool.
        /// </summary>
        public static bool UtcDateTimeValues { get; set; } = false;

        //Log tracker
        private System.Threading.Timer m_coreheartbeattimer = null;
        /// <summary>
        /// Sentinel text meaning no UpTime baseline yet. Values are compared as strings, so the
        /// first heartbeat pass only stores the current value.
        /// </summary>
        private string previousuptime = "Not Set";
        /// <summary>
        /// Null until InitializeLogTracker runs, and most methods write to it without a null check,
        /// so InitializeLogTracker must run before them.
        /// </summary>
        private LogTracker m_connectionlogger = null;
        /// <summary>
        /// Matches a single quote, a double quote, &lt;, &gt; or &amp;. AddItemsToCommandString
        /// refuses such values because it writes them into XML attribute text without escaping.
        /// </summary>
        private Regex m_regexItem = new Regex(@"['""<>&]");

        /// <summary>
        /// Number of Browse attempts that InitialBrowse makes before giving up.
        /// </summary>
        private int m_retry_count = 3;
        /// <summary>
        /// Log folder size limit in megabytes, replaced by the FolderSizeLimit setting when that
        /// setting parses as a uint.
        /// </summary>
        private uint m_log_folder_limit_mb = 3000;

        //hold all different kinds of items
        /// <summary>
        /// dictionary key: type, value: list of items for the corresponding types branch 
        /// </summary>
        public Dictionary<FlexChildType, List<FlexItem>> Items = new Dictionary<FlexChildType, List<FlexItem>>();
        /// <summary>
        /// Command items keyed by ItemID, filled alongside the commands list in Items.
        /// GetSystemCommandItem checks it before scanning that list.
        /// </summary>
        public Dictionary<string, FlexItem> SystemCommandItems = new Dictionary<string, FlexItem>();
        /// <summary>
        /// Object items keyed by ItemID, filled alongside the objects list in Items.
        /// GetSystemObjectItem checks it before scanning that list.
        /// </summary>
        public Dictionary<string, FlexItem> SystemObjectItems = new Dictionary<string, FlexItem>();
        /// <summary>
        /// Items of both branches keyed by ItemID. The first item registered for an ID stays; later
        /// ones with the same ID are not stored.
        /// </summary>
        public Dictionary<string, FlexItem> FlexItemLookUp = new Dictionary<string, FlexItem>();

        #endregion
        
        #region Flex Device Specific

        /// <summary>
        /// Iterate through parsed items working on the commands branch
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        private List<IDeviceChild> SaveCommands(IDeviceChild parent)
        {
            // Walks a tree built by ParseSection and registers every leaf in Items and the lookup
            // dictionaries. Folders are only descended. A child whose Type is FOLDER is not passed
            // itself; each of its own children is passed instead. Every non-folder node is
            // returned, including duplicates that were not stored again.
            List<IDeviceChild> returnitems = new List<IDeviceChild>();

            // ParseItems can return an empty list when a branch had no usable elements, and some
            // callers pass a null root, which ends here with nothing registered.
            if (parent == null)
            {
                return returnitems;
            }
            else
            {
                //Item is a FlexFolder, means the parent is not an endpoint, so let's attempt to go as far down the branch as we can
                if (parent is FlexFolder)
                {
                    // from a commands branch, the children with FlexType == commands will return all commands
                    m_connectionlogger.WriteInfo(parent.Name + " is a " + nameof(FlexFolder));
                    foreach (KeyValuePair<string, IDeviceChild> child in parent.Children)
                    {
                        // object branch, we just want to grab the top level one.
                        if (child.Value.Type == ChildType.FOLDER)
                        {
                            foreach (var grandchild in child.Value.Children)
                            {
                                var itemsfromview = SaveCommands(grandchild.Value);
                                returnitems.AddRange(itemsfromview);
                            }
                        }
                        //Folder isn't an object branch, so let's call the function on the lower layer
                        else
                        {
                            var itemsfromview = SaveCommands(child.Value);
                            returnitems.AddRange(itemsfromview);
                        }
                    }
                }
                else
                {
                    // Every node that is not a FlexFolder is treated as a FlexItem. Any other node
                    // type leaves flex_item null, and the next log line throws.
                    FlexItem flex_item = parent as FlexItem;

                    m_connectionlogger.WriteInfo(parent.Name + " is a " + nameof(FlexItem));
                    m_connectionlogger.WriteInfo(parent.Name + " ItemID is " + flex_item.ItemID);

                    // The item's own FlexType picks the branch. Anything that is not a command
                    // item goes to the objects list and dictionary.
                    if (flex_item.FlexObjectType.Type == FlexChildType.OPCSystemCommands)
                    {
                        if (!Items.ContainsKey(FlexChildType.OPCSystemCommands))
                        {
                            Items.Add(FlexChildType.OPCSystemCommands, new List<FlexItem>());
                        }

                        // Deduplicates by ItemID: an item whose ID is already listed is not added
                        // again, but it is still put into the returned list.
                        var found_item = Items[FlexChildType.OPCSystemCommands].FirstOrDefault(c => c.ItemID == flex_item.ItemID);
                        if (found_item == null)
                        {
                            Items[FlexChildType.OPCSystemCommands].Add(flex_item);
                            SystemCommandItems[flex_item.ItemID] = flex_item;
                            found_item = flex_item;
                        }

                        returnitems.Add(parent);
                    }
                    else
                    {
                        if (!Items.ContainsKey(FlexChildType.OPCSystemObjects))
                        {
                            Items.Add(FlexChildType.OPCSystemObjects, new List<FlexItem>());
                        }

                        var found_item = Items[FlexChildType.OPCSystemObjects].FirstOrDefault(c => c.ItemID == flex_item.ItemID);
                        if (found_item == null)
                        {
                            Items[FlexChildType.OPCSystemObjects].Add(flex_item);
                            SystemObjectItems[flex_item.ItemID] = flex_item;
                            found_item = flex_item;
                        }

                        returnitems.Add(parent);
                    }

                    // Keeps the first FlexItem registered for an ID, matching the rule used for
                    // the per-branch lists.
                    if (!FlexItemLookUp.ContainsKey(flex_item.ItemID))
                    {
                        FlexItemLookUp[flex_item.ItemID] = flex_item;
                    }
                }
            }
            return returnitems;
        }

        /// <summary>
        /// Walks the incoming xml structure and creates Flex items and branches
        /// </summary>
        /// <param name="commandtype"></param>
        /// <param name="xml"></param>
        /// <returns></returns>
        private List<IDeviceChild> ParseItems(FlexChildType commandtype, string xml)
        {
            // Parses the reply XML and takes the root element named after commandtype, for example
            // OPCSystemCommands. If the root has another name, Element returns null and
            // ParseSection throws; Browse's catch logs that exception.
            List<IDeviceChild> returnitems = new List<IDeviceChild>();
            //grab the commands section
            var document = XDocument.Parse(xml);
            //select all items under the commands header
            var splititems = document.Element(commandtype.ToString());

            // ParseSection returns the new root folder, or null when the root had no child
            // elements, in which case the returned list stays empty.
            FlexFolder newfolder = ParseSection(null, splititems);
            if (newfolder != null)
            {
                returnitems.Add(newfolder);
            }
            return returnitems;
        }

        /// <summary>
        /// Walks the xml structure and writes things into the folders/items list
        /// </summary>
        /// <param name="parentfolder"></param>
        /// <param name="element"></param>
        /// <returns></returns>
        private FlexFolder ParseSection(FlexFolder parentfolder, XElement element)
        {
            // Elements with child elements become folders and leaves become items. At the top
            // level the new folder becomes parentfolder and is returned. Recursive calls return
            // their parent unchanged, and their results are ignored because the tree is linked
            // through Children.Add.
            if (element.HasElements)
            {
                string name = element.Name.LocalName;

                string itemid;
                FlexItem.FlexType thetype;
                if (parentfolder == null)
                {
                    // A root folder uses its bare element name as ItemID and has no Call value
                    // yet.
                    itemid = name;
                    if (name == FlexChildType.OPCSystemCommands.ToString())
                        thetype = new FlexItem.FlexType(FlexChildType.OPCSystemCommands, null);
                    else
                        thetype = new FlexItem.FlexType(FlexChildType.OPCSystemObjects, null);
                }
                else
                {
                    // With Separator "->", a child Run of root OPCSystemCommands gets the ItemID
                    // "OPCSystemCommands->Run".
                    itemid = parentfolder.ItemID + this.Separator + name;
                    // Only the root has a null Call, so each first-level folder takes its own name
                    // as Call and every deeper folder inherits it. For OPCSystemCommands, Run and
                    // then Settings, both Run and Settings carry Call "Run", which ties a whole
                    // subtree to one command.
                    if (parentfolder.FlexType.Call == null)
                        thetype = new FlexItem.FlexType(parentfolder.FlexType.Type, name);
                    else
                        thetype = new FlexItem.FlexType(parentfolder.FlexType.Type, parentfolder.FlexType.Call);
                }

                FlexFolder newfolder = new FlexFolder(name, itemid, thetype);
                // The root has no parent to attach to, so it becomes the folder that this call
                // returns.
                if (parentfolder != null)
                    parentfolder.Children.Add(newfolder.ItemID, newfolder);
                else
                    parentfolder = newfolder;

                foreach (XElement child in element.Elements())
                {
                    ParseSection(newfolder, child);
                }
            }
            else
            {
                // A root element with no children also reaches this branch with parentfolder null.
                // CreateItemFromElement then logs an error and returns null, and the method
                // returns null.
                FlexItem newitem = this.CreateItemFromElement(parentfolder, element);
                if (newitem != null)
                {
                    // CreateItemFromElement returns the child already stored for a repeated
                    // ItemID, so a repeat ends in the "already contains" log instead of a second
                    // Add.
                    if (!parentfolder.Children.ContainsKey(newitem.ItemID))
                    {
                        parentfolder.Children.Add(newitem.ItemID, newitem);
                        m_connectionlogger.WriteInfo("Branch \"" + parentfolder.ItemID + "\" appended child item \"" + newitem.ItemID + "\"");
                    }
                    else
                    {
                        m_connectionlogger.WriteInfo("Branch \"" + parentfolder.ItemID + "\" already contains item \"" + newitem.ItemID + "\"");
                    }
                }
            }

            return parentfolder;
        }

        /// <summary>
        /// Builds one leaf item under parent. On the commands branch, an element named Command
        /// becomes a Boolean trigger named by its V attribute, and any other element becomes a
        /// parameter typed by its DataType attribute. On the objects branch, the DisplayName and
        /// DisplayValue attributes are required. Returns null on missing data or failure.
        /// </summary>
        private FlexItem CreateItemFromElement(FlexFolder parent, XElement element)
        {
            FlexItem returnitem = null;

            try
            {
                if (parent == null)
                {
                    m_connectionlogger.WriteError($"CreateItemFromElement: Parent {nameof(FlexFolder)} is null");
                    return returnitem;
                }

                m_connectionlogger.WriteInfo($"CreateItemFromElement: Element: {element.ToString()}");

                string name;
                string value;
                FlexItem.FlexType thetype;

                ItemProperties properties = new ItemProperties();
                properties.StatusCode = 0;

                if (parent.FlexType.Type == FlexChildType.OPCSystemCommands)
                {
                    properties.Writeable = m_allowwrites;
                    if (element.Name == "Command")
                    {
                        // A Command element without a V attribute leaves name null, so name.Trim
                        // throws further down and the catch returns null.
                        name = element.Attributes("V").FirstOrDefault()?.Value;
                        properties.DataType = typeof(bool);
                        properties.Value = false;

                        properties.StatusCode = 0;
                        properties.SourceTimestamp = DateTime.Now;
                    }
                    else
                    {
                        name = element.Name.LocalName;

                        string type = element.Attribute("DataType")?.Value;

                        // Maps the service's type names to System type names. Integer becomes
                        // Int32, Bool becomes Boolean and Array becomes String[], so Type.GetType
                        // resolves System.String[]. Other names are used as given, and a name that
                        // does not resolve leaves DataType null.
                        if (type == "Integer")
                            type = "Int32";
                        else if (type == "Bool")
                            type = "Boolean";
                        else if (type == "Array")
                            type = nameof(String) + "[]";


                        properties.DataType = string.IsNullOrEmpty(type) ? typeof(string) : Type.GetType("System." + type);
                        // The V text, or null when the attribute is absent. It stays a string here
                        // whatever DataType says.
                        properties.Value = element.Attributes("V").FirstOrDefault() == null ? null : element.Attributes("V").FirstOrDefault()?.Value;

                        properties.StatusCode = 0;
                        properties.SourceTimestamp = DateTime.Now;
                    }

                    // Command items pass the literal attribute name V as the value argument, while
                    // object items pass their DisplayValue text.
                    value = "V";
                    thetype = new FlexItem.FlexType(FlexChildType.OPCSystemCommands, parent.FlexType.Call);
                }
                else
                {
                    name = element.Attribute("DisplayName")?.Value;
                    value = element.Attribute("DisplayValue")?.Value;

                    // An object element missing either attribute is skipped, so ParseSection adds
                    // nothing for it.
                    if (name == null || value == null)
                    {
                        return null;
                    }

                    thetype = new FlexItem.FlexType(FlexChildType.OPCSystemObjects, parent.FlexType.Call);

                    // Object items are never writeable, whatever AllowWrites says.
                    properties.Writeable = false;

                    string type = element.Attribute("DataType")?.Value;

                    if (type == "Integer")
                        type = "Int32";
                    else if (type == "Bool")
                        type = "Boolean";
                    else if (type == "Array")
                        type = nameof(String) + "[]";

                    properties.DataType = string.IsNullOrEmpty(type) ? typeof(string) : Type.GetType("System." + type);
                }

                // The name is trimmed for the ItemID but passed untrimmed as the item's name.
                string itemid = parent.ItemID + this.Separator + name.Trim();

                // A repeated element returns the item already stored under this ID instead of
                // building a second one.
                if (parent.Children.TryGetValue(itemid, out IDeviceChild child) && (child is FlexItem found_flexitem))
                {
                    return found_flexitem;
                }

                // TimeSpan values are exposed as strings.
                if (properties.DataType == typeof(System.TimeSpan))
                {
                    properties.DataType = typeof(System.String);
                }

                returnitem = new FlexItem(this, name, itemid, element.Name.LocalName, value, properties, thetype, m_arrayasstring, m_arraydelimiter);

                returnitem.m_connectionlogger = m_connectionlogger;

                // Only command items get an initial value through SetValue: false for a trigger,
                // or the V text for a parameter.
                if (thetype.Type == FlexChildType.OPCSystemCommands)
                {
                    returnitem.SetValue(properties.Value);
                }
            }
            catch (Exception e)
            {
                // If SetValue throws, returnitem already holds the constructed item, so that item
                // is still returned after the error is logged.
                m_connectionlogger.WriteError($"An error ocurred when making an item from element: {element.ToString()}. Error: {e}");
            }

            return returnitem;
        }
        #endregion

        #region Command/Items Lookup Methods
        /// <summary>
        /// Gets the command child that is corresponding to the <paramref name="command"/> given
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        internal IDeviceChild GetCommand(string command)
        {
            // Finds the commands root among m_children and returns its first direct child folder
            // whose Call equals command. When nothing matches, FirstOrDefault yields a default
            // pair whose Value is null, so the method returns null.
            List<FlexItem> list = new List<FlexItem>();
            var commandsfolder = this.m_children.FirstOrDefault(b => (b as FlexFolder).FlexType.Type == FlexChildType.OPCSystemCommands) as FlexFolder;
            return commandsfolder?.Children.Where(c => ((c.Value as FlexFolder)?.FlexType.Call == command)).FirstOrDefault().Value;
        }

        internal bool TryGetCommand(string command, out FlexFolder child)
        {
            // Does the same search as GetCommand but reports success through the return value. Any
            // exception during the search is logged and reported as not found.
            child = null;
            try
            {
                var commandsfolder = this.m_children.FirstOrDefault(b => (b as FlexFolder).FlexType.Type == FlexChildType.OPCSystemCommands) as FlexFolder;
                if (commandsfolder != null)
                {
                    foreach (var childitem in commandsfolder.Children)
                    {
                        var folder = childitem.Value as FlexFolder;
                        if (folder != null)
                        {
                            if (folder?.FlexType.Call == command)
                            {
                                child = folder;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_connectionlogger.WriteError($"TryGetCommand: An error occurred: ");
                m_connectionlogger.WriteError(e.ToString());
            }

            return child != null;
        }

        internal IDeviceChild GetSystemCommandItem(string id)
        {
            // Checks the dictionary first and falls back to scanning the list. The list indexer
            // throws KeyNotFoundException if the commands branch has never been loaded.
            if (SystemCommandItems.ContainsKey(id))
            {
                return SystemCommandItems[id];
            }

            return this.Items[FlexChildType.OPCSystemCommands].Where(child => child.ItemID == id).FirstOrDefault();
        }

        internal IDeviceChild GetSystemObjectItem(string id)
        {
            // Checks the dictionary first and falls back to scanning the list. The list indexer
            // throws KeyNotFoundException if the objects branch has never been loaded.
            if (SystemObjectItems.ContainsKey(id))
            {
                return SystemObjectItems[id];
            }

            return this.Items[FlexChildType.OPCSystemObjects].Where(child => child.ItemID == id).FirstOrDefault();
        }
        #endregion
        /// <summary>
        /// Browses entire tree and grabs all items. Will attempt multiple times until both items are found or the retry count is over.
        /// </summary>
        internal void InitialBrowse()
        {
            // Makes up to m_retry_count Browse calls, three by default, and stops once both branch
            // lists have items. Browse skips a branch that is already filled, so later attempts
            // only re-read the missing branch. Called from Initialize before any subscription
            // exists, so these waits poll the client directly.
            for (int i = 0; i < m_retry_count; i++)
            {
                m_connectionlogger.WriteImportantInfo($"Initial browse for all items (#{i + 1})...");

                Browse();

                if (Items.ContainsKey(FlexChildType.OPCSystemCommands) && Items[FlexChildType.OPCSystemCommands].Any()
                    && Items.ContainsKey(FlexChildType.OPCSystemObjects) && Items[FlexChildType.OPCSystemObjects].Any())
                {
                    break;
                }
            }

            m_connectionlogger.WriteImportantInfo("Finished initial browse for all items");
        }

        /// <summary>
        /// Checks for necessary Automation API DLLs and retrieves version info for debugging purposes.
        /// </summary>
        internal void CheckAutomationVersion()
        {
            // Only logs information. It lists versions of the two loaded client assemblies, finds
            // the newest bridge directory, reports its Version.xml and loads the two DLLs from its
            // Tools folder to read their versions. When the base directory or any matching
            // subdirectory is missing, the method only logs.
            try
            {
                foreach (Assembly assembly_instance in AppDomain.CurrentDomain.GetAssemblies())
                {
                    AssemblyName name = assembly_instance.GetName();
                    if (name.Name == "AutomationClientAPI" || name.Name == "AutomationData")
                    {
                        m_connectionlogger.WriteImportantInfo($"Flex Plugin currently has version [{name.Version}] for assembly \"{name.Name}\"");
                    }
                }

                string flex_dir = "C:\\FlexII_Bridge";
                if (!Directory.Exists(flex_dir))
                {
                    m_connectionlogger.WriteError("FlexII Bridge directory does not exist \"" + flex_dir + "\"");
                    return;
                }

                DirectoryInfo latest_dir = null;
                int latest_number = 0;
                DirectoryInfo flex_dir_info = new DirectoryInfo(flex_dir);
                foreach (DirectoryInfo subDir in flex_dir_info.GetDirectories())
                {
                    if (subDir.Name.StartsWith("FlexII_Bridge_"))
                    {
                        // The first matching directory is kept as a fallback. After that, only a
                        // larger numeric suffix replaces it, so FlexII_Bridge_10 beats
                        // FlexII_Bridge_2 while a suffix of 0 or a non-number never wins.
                        latest_dir = latest_dir ?? subDir;
                        string ending_string = subDir.Name.Split(new string[] { "FlexII_Bridge_" }, StringSplitOptions.None).LastOrDefault();
                        int number;
                        if (int.TryParse(ending_string, out number))
                        {
                            if (number > latest_number)
                            {
                                latest_number = number;
                                latest_dir = subDir;
                            }
                        }
                    }
                }

                // When no subdirectory matched, this is null and GetFiles throws; the outer catch
                // logs that.
                flex_dir_info = latest_dir;
                foreach (FileInfo subFile in flex_dir_info.GetFiles())
                {
                    if (subFile.Name != "Version.xml")
                    {
                        continue;
                    }

                    try
                    {
                        FlexIIVersionContainer version_container = FlexIIVersionContainer.GetVersion(subFile.FullName);
                        if (version_container != null)
                        {
                            m_connectionlogger.WriteImportantInfo("FlexII Bridge version details [Time: \"" + version_container.Time + "\", Version: \"" + version_container.Version.VersionString + "\"] from \"" + subFile.FullName + "\"");
                        }
                        else
                        {
                            m_connectionlogger.WriteImportantInfo("Could not parse as Version-type. File: \"" + subFile.FullName + "\"");
                        }
                    }
                    catch (Exception e)
                    {
                        m_connectionlogger.WriteImportantInfo($"Could not parse as Version-type. File: \"{subFile.FullName}\". Error: {e}");
                    }
                }

                foreach (DirectoryInfo subDir in flex_dir_info.GetDirectories())
                {
                    if (subDir.Name != "Tools")
                    {
                        continue;
                    }

                    foreach (var subFile in subDir.GetFiles())
                    {
                        if (subFile.Name == "AutomationClientAPI.dll" || subFile.Name == "AutomationData.dll")
                        {
                            // LoadFrom loads each found DLL into the current AppDomain just to
                            // read its version.
                            Assembly assembly = Assembly.LoadFrom(subFile.FullName);
                            Version version = assembly.GetName().Version;
                            m_connectionlogger.WriteImportantInfo($"Assembly information for \"{subFile.FullName}\". Version: {version}");
                        }
                    }
                }

            }
            catch (Exception e)
            {
                m_connectionlogger.WriteImportantInfo($"An error occured when fetching FlexII_Bridge Assembly information. Error: {e}");
            }
        }

        internal void InitializeLogTracker()
        {
            // Runs its body only once per instance. Later calls keep the existing logger.
            if (m_connectionlogger == null)
            {
                // Eight characters of a new GUID make the logger and log file names differ between
                // instances.
                string log_id = Guid.NewGuid().ToString().Substring(0, 8);
                m_connectionlogger = LogManager.GetLogger("FlexII Plugin" + log_id);

                if (ConfigurationSettings.TryGetValue("FolderSizeLimit", out string v1))
                {
                    if (uint.TryParse(v1, out uint folder_limit))
                    {
                        m_log_folder_limit_mb = folder_limit;
                    }
                }

                m_connectionlogger.FolderSizeLimitMB = m_log_folder_limit_mb;
                m_connectionlogger.FileCountLimitForLive = -1;

                // Indexing requires the LogFilePath and LogLevel keys to exist, or it throws
                // KeyNotFoundException. LogLevel must also be a FilterChoices member name for
                // Enum.Parse to accept it.
                string v2 = ConfigurationSettings[nameof(ConfigurationSetting.LogFilePath)];
                m_connectionlogger.Initialize(v2, "FlexII Plugin Logging." + log_id);
                string v = ConfigurationSettings[nameof(ConfigurationSetting.LogLevel)];
                m_connectionlogger.LoggingLevel = (FilterChoices)Enum.Parse(typeof(FilterChoices), v);
            }
        }

        #region PlugIn Interfaces
        public Guid UniqueID { get; set; }

        public bool Connected { get; set; }

        /// <summary>
        /// Joins ItemID segments in ParseSection and CreateItemFromElement, and it is split on in
        /// GetItemBrowsePath, so it must not change after items are built.
        /// </summary>
        public string Separator { get; private set; }

        public string Name { get; set; }

        /// <summary>
        /// Holds at most one subscription, because AddSubscription creates one only when the list
        /// is empty.
        /// </summary>
        private List<DeviceSubscription> Subscriptions { get; set; }

        public Dictionary<string, string> ConfigurationSettings { get; set; }

        public string NodeID { get; set; }

        public DeviceSubscription AddSubscription(string Name, bool active, ref int updateRate)
        {
            FlexSubcription tempsubscription = null;
            try
            {
                // Only the first call creates a subscription. Later calls return the same one and
                // overwrite the caller's updateRate with its rate, so asking for 250 after a first
                // request of 1000 leaves the caller's rate at 1000. Name is ignored after the
                // first call. An exception is logged and can leave the result null.
                if (Subscriptions.Count == 0)
                {
                    tempsubscription = new FlexSubcription(this, m_connectionlogger, Name, updateRate);
                    Subscriptions.Add(tempsubscription);
                }
                else
                {
                    tempsubscription = (FlexSubcription)Subscriptions.First();
                    updateRate = tempsubscription.UpdateRate;
                }

                if (active)
                    tempsubscription.Enable(active);

            }
            catch (Exception e)
            {
                m_connectionlogger.WriteError(e.ToString());
            }
            return tempsubscription;
        }

        public List<IDeviceChild> LoadItemsFromFile(FlexChildType type, string sobjects)
        {
            // Parses a caller-supplied XML string like a live read reply, registers its items and
            // adds the root to m_children. When parsing yields no root, items[0] throws
            // ArgumentOutOfRangeException. The caller gets the root list, not SaveCommands' leaf
            // list.
            var items = ParseItems(type, sobjects);
            var returnitems = SaveCommands(items[0]);
            m_children.Add(items[0]);
            return items;
        }

        public List<IDeviceChild> Browse()
        {
            // Reads each branch only while its list is empty: it sends Read with the branch name
            // as context, waits for the reply through GetEvent, parses it and registers the items.
            // GetEvent runs even when Read returned false. Only an objects failure leads to the
            // restart logic. All roots in m_children are returned, even after an exception.
            List<IDeviceChild> retval = new List<IDeviceChild>();

            try
            {
                bool commandsTimedOut = false;
                bool objectsTimedOut = false;
                bool successful_commands = false;
                bool successful_objects = false;

                if (!this.Items.ContainsKey(FlexChildType.OPCSystemCommands) || this.Items[FlexChildType.OPCSystemCommands].Count == 0)
                {
                    m_connectionlogger.WriteImportantInfo($"Attempting to read {FlexChildType.OPCSystemCommands}");
                    if (this.m_flex.Read(FlexChildType.OPCSystemCommands.ToString(), FlexChildType.OPCSystemCommands.ToString()))
                    {
                        m_connectionlogger.WriteImportantInfo($"Successfully read {FlexChildType.OPCSystemCommands}");
                        successful_commands = true;
                    }
                    else
                    {
                        m_connectionlogger.WriteError($"Could not successfully read {FlexChildType.OPCSystemCommands}");
                    }

                    //if the read is successful, get the event containing the result of the read and create items corresponding to it
                    var commands_theevent = GetEvent(FlexChildType.OPCSystemCommands.ToString(), out commandsTimedOut);

                    // A reply that parses to no root is only logged, so the branch stays empty and
                    // InitialBrowse can try again.
                    if (commands_theevent != null)
                    {
                        m_connectionlogger.WriteInfo($"Result from {FlexChildType.OPCSystemCommands}: {commands_theevent.InnerXml}");
                        var command_items = ParseItems(FlexChildType.OPCSystemCommands, commands_theevent.InnerXml);
                        if (command_items != null && command_items.Any())
                        {
                            var commanditems = SaveCommands(command_items[0]);
                            m_children.Add(command_items[0]);
                        }
                        else
                        {
                            this.m_connectionlogger.WriteError($"{FlexChildType.OPCSystemCommands} returned empty, ensure that OPC Server is licensed");
                        }
                    }
                    else
                    {
                        this.m_connectionlogger.WriteError($"{FlexChildType.OPCSystemCommands} event call returned NULL");
                        successful_commands = false;
                    }
                }
                else
                {
                    m_connectionlogger.WriteImportantInfo($"{FlexChildType.OPCSystemCommands} already contains items");
                    successful_commands = true;
                }

                if (!this.Items.ContainsKey(FlexChildType.OPCSystemObjects) || this.Items[FlexChildType.OPCSystemObjects].Count == 0)
                {
                    m_connectionlogger.WriteImportantInfo($"Attempting to read {FlexChildType.OPCSystemObjects}");
                    if (this.m_flex.Read(FlexChildType.OPCSystemObjects.ToString(), FlexChildType.OPCSystemObjects.ToString()))
                    {
                        m_connectionlogger.WriteImportantInfo($"Successfully read {FlexChildType.OPCSystemObjects}");
                        successful_objects = true;
                    }
                    else
                    {
                        m_connectionlogger.WriteError($"Could not successfully read {FlexChildType.OPCSystemObjects}");
                    }

                    //if the read is successful, get the event containing the result of the read and create items corresponding to it
                    var objects_theevent = GetEvent(FlexChildType.OPCSystemObjects.ToString(), out objectsTimedOut);

                    if (objects_theevent != null)
                    {
                        m_connectionlogger.WriteInfo($"Result from {FlexChildType.OPCSystemObjects}: {objects_theevent.InnerXml}");
                        var object_items = ParseItems(FlexChildType.OPCSystemObjects, objects_theevent.InnerXml);
                        if (object_items != null && object_items.Any())
                        {
                            var objitems = SaveCommands(object_items[0]);
                            m_children.Add(object_items[0]);
                        }
                        else
                        {
                            this.m_connectionlogger.WriteError($"{FlexChildType.OPCSystemObjects} returned empty, ensure that OPC Server is licensed");
                        }
                    }
                    else
                    {
                        this.m_connectionlogger.WriteError($"{FlexChildType.OPCSystemObjects} event call returned NULL");
                        successful_objects = false;
                    }
                }
                else
                {
                    m_connectionlogger.WriteImportantInfo($"{FlexChildType.OPCSystemObjects} already contains items");
                    successful_objects = true;
                }

                if (!successful_objects)
                {
                    m_connectionlogger.WriteError($"{FlexChildType.OPCSystemObjects} read was NOT successful");
                    // The & evaluates AutomationServiceRunning even when there was no timeout,
                    // which refreshes the cached controller. objectsTimedOut can be true only when
                    // GetEvent took the direct polling path.
                    if (AutomationServiceRunning() & objectsTimedOut)
                    {
                        // Kills the service processes, then calls RestartService only if the
                        // cached controller still reports Running. RestartService ends this
                        // process only when running as a service.
                        if (this.AutomationServiceRestart())
                        {
                            RestartService();
                        }
                    }
                    else
                    {
                        m_connectionlogger.WriteError($"Cannot restart service " + m_automation + ", ensure service is running");
                    }
                }
            }
            catch (Exception e)
            {
                this.m_connectionlogger.WriteError(e.ToString());
            }

            if (m_children != null)
            {
                retval.AddRange(m_children);
            }

            return retval;
        }

        public List<IDeviceChild> Browse(IDeviceChild nodetobrowse)
        {
            // Looks the node up as an item first and then as a folder. A folder ID therefore logs
            // a not-found error from the item lookup before it is found. An unknown ID returns an
            // empty list.
            var theref = GetChildByID(nodetobrowse.ItemID, true);
            if ((theref == null) || (theref.TheChild == null))
            {
                theref = GetChildByID(nodetobrowse.ItemID, false);
            }

            if ((theref == null) || (theref.TheChild == null))
            {
                return new List<IDeviceChild>();
            }

            return (theref.TheChild.Browse());
        }

        internal Event GetEvent(string context, int timeout = 5000)
        {
            // Discards the timeout flag and keeps the same default wait.
            return this.GetEvent(context, out bool timedout, timeout);
        }

        /// <summary>
        /// The yield while waiting for event.
        /// </summary>
        internal Event GetEvent(string context, out bool timed_out, int timeout = 5000)
        {
            // Has two modes. With an enabled subscription it loops on EventCatcher until an event
            // with this context arrives or timeout milliseconds pass, and timed_out stays false.
            // Without one it calls the client's GetEvent with an argument of 60000 in a loop. The
            // elapsed time is checked only after each call returns, so this wait can run past
            // timeout.
            m_connectionlogger.WriteInfo($"GetEvent: {context}, Timeout: {timeout}");

            Event theevent = null;
            DateTime start = DateTime.Now;
            timed_out = false;

            if ((this.m_flexsubscription != null) && (this.m_flexsubscription.Enabled))
            {
                do
                {
                    m_connectionlogger.WriteInfo($"Checking for Event: {context}, Timeout: {timeout}");

                    lock (_event_lock)
                    {
                        //check the event catcher for the items from this
                        if (EventCatcher.Any())
                        {
                            // Dequeuing inside the lock, then checking the context outside it,
                            // means the queue is never held while logging.
                            theevent = EventCatcher.Dequeue();
                            m_connectionlogger.WriteInfo($"Found Event: {theevent?.Context}, InnerXml: {theevent?.InnerXml}");
                        }
                        else
                        {
                            m_connectionlogger?.WriteInfo("Event Catcher does not contain any events");
                        }
                    }

                    if ((theevent != null) && (theevent.Context != context))
                    {
                        //we grabbed someone else's event because it is all in the same queue.  Discard it and try again!
                        theevent = null;
                        m_connectionlogger.WriteInfo($"We grabbed a different Event from the Event catcher: {theevent?.Context}, Timeout: {context}");
                    }
                } while (theevent == null && ((DateTime.Now - start).TotalMilliseconds < timeout));

                if (theevent == null)
                    m_connectionlogger.WriteInfo($"Timeout expired and no event was found for Event: {context} Timeout: {timeout}");
                else
                    m_connectionlogger.WriteInfo($"Found Event: {theevent.Context}, Timeout: {timeout}");
            }
            else
            {
                if (!Subscriptions.Any())
                {
                    m_connectionlogger.WriteInfo($"Subscription collection was empty");
                }
                else
                {
                    m_connectionlogger.WriteInfo($"No subscriptions enabled");
                }

                do
                {
                    m_connectionlogger.WriteInfo($"Checking for Event directly from {m_flex.GetType().Name}: {context}, Timeout: {timeout}");

                    string result = this.m_flex.GetEvent(60000);

                    if (!string.IsNullOrEmpty(result))
                    {
                        m_connectionlogger.WriteInfo($"Retrieved Event: {context}, Timeout: {result}");

                        // The reply text is deserialized into an Event. An event for another
                        // context keeps the loop going until the time runs out.
                        theevent = Parsers.ParseXML<Event>(result);

                        m_connectionlogger.WriteInfo($"Parsed eventdata: {theevent?.Context}, Timeout: {theevent?.InnerXml}");
                    }
                    else
                    {
                        m_connectionlogger.WriteInfo(m_flex.GetType().Name + " GetEvent returned " + ((result == null) ? "NULL" : "EMPTY"));
                        m_connectionlogger.WriteInfo($"{nameof(EventCatcher)} contains {EventCatcher.Count} events");
                    }
                } while (((theevent == null) || (theevent.Context != context)) && ((DateTime.Now - start).TotalMilliseconds < timeout));

                // The loop can end on time with a mismatched event still held, so it is cleared
                // here and the timeout is reported.
                if ((theevent != null) && (theevent.Context != context))
                    theevent = null;

                if (theevent == null)
                {
                    m_connectionlogger.WriteInfo($"Timed out checking for event: {context}, Timeout: {timeout}");
                    timed_out = true;
                }
                else
                {
                    m_connectionlogger.WriteInfo($"Found Event: {theevent.Context}, Timeout: {timeout}");
                }
            }

            return theevent;
        }

        internal void AddEvent(Event sevent)
        {
            // The only place shown that adds events. GetEvent uses them only while the
            // subscription is enabled.
            lock (_event_lock)
            {
                EventCatcher.Enqueue(sevent);
            }

        }

        public bool CheckUpdateRate(ref int rate)
        {
            // Returns true only when the rate was negative, after clamping it to 0. Any rate of 0
            // or more is left as is and returns false. For example, -5 becomes 0 with true, and
            // 1000 stays 1000 with false.
            bool retval = true;
            if (rate < 0)
                rate = 0;
            else
                retval = false;

            return retval;
        }
        #endregion

        /// <summary>
        /// Does its steps in this order: separator, logger, host detection, UTC flag, version
        /// report, client creation, connection, InitialBrowse, SubscribeToAllItems and a fallback
        /// heartbeat. Browsing runs even when Start failed, and the method returns true whatever
        /// happened, with errors only logged.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                string log_file_path;
                // Takes the Separator setting only when LoadArguments has not already set one.
                if (string.IsNullOrEmpty(this.Separator) && ConfigurationSettings.TryGetValue(nameof(ConfigurationSetting.Separator), out log_file_path))
                {
                    this.Separator = log_file_path;
                }

                this.InitializeLogTracker();


                // The result decides whether failures later end the process through
                // RestartService.
                RunningAsService = !this.RunningInsideExpert();
                this.m_connectionlogger.WriteImportantInfo($"FlexII Plugin {(RunningAsService ? "is" : "is NOT")} running as a service");

                if (ConfigurationSettings.TryGetValue(nameof(UtcDateTimeValues), out string utcString))
                {
                    if (bool.TryParse(utcString, out bool result))
                    {
                        UtcDateTimeValues = result;
                    }
                }
                m_connectionlogger.WriteImportantInfo($"{nameof(UtcDateTimeValues)} set to {UtcDateTimeValues}");

                CheckAutomationVersion();

                try
                {
                    if (m_flex == null)
                    {
                        m_connectionlogger.WriteImportantInfo($"Reinitializing: Automation API client was NULL.");
                        // Creates the client only when LoadArguments has not, so Initialize can
                        // run without it.
                        m_flex = new AutomationAPI(@"C:\FlexII_OPC\Logs\");
                    }

                    m_connectionlogger.WriteImportantInfo($"Set trace flags for Automation API");

                    m_flex.SetTraceFlags(true, true, true, true);

                    m_connectionlogger.WriteImportantInfo($"Initial connect to " + m_automation + " on \"" + this.m_hostname + "\"");

                    // Connected reflects Start's result here. Connect later replaces it with the
                    // client's Running state.
                    Connected = m_flex.Start(m_hostname);

                    if (Connected)
                    {
                        m_connectionlogger.WriteImportantInfo($"Initial connection to " + m_automation + " was successful");
                    }
                    else
                    {
                        m_connectionlogger.WriteImportantInfo($"Initial connection to " + m_automation + " was NOT successful");
                    }
                }
                catch (Exception e)
                {
                    m_connectionlogger.WriteError($"An error occured during initial connection to {m_automation}. Error: {e}");
                }

                InitialBrowse();

                SubscribeToAllItems();

                // This fixed 5000 ms tracker starts only when SubscribeToAllItems did not
                // start one.
                if (m_coreheartbeattimer == null)
                    StartCoreHeartBeatTracker(5000);
            }
            catch (Exception e)
            {
                m_connectionlogger.WriteImportantInfo($"An error occured during initialization, Error: {e}");
            }

            return true;
        }

        public bool LoadArguments(NameValueCollection appsettings)
        {
            // Creates the logger early only when both log keys are present. Otherwise the logger
            // is first created in Initialize, and any error logged before that would throw on the
            // null logger.
            if (ConfigurationSettings.ContainsKey(nameof(ConfigurationSetting.LogFilePath)) &&
                ConfigurationSettings.ContainsKey(nameof(ConfigurationSetting.LogLevel)))
            {
                this.InitializeLogTracker();
            }

            // The indexer throws KeyNotFoundException for a missing key. The same applies to
            // DisplayName, ArrayAsString, Delimiter, AllowWrites and CoreHeartBeatTimeOut; only
            // HostName gets its own ConfigurationErrorsException.
            Separator = ConfigurationSettings[nameof(ConfigurationSetting.Separator)];
            if (Separator == null)
                throw new ConfigurationErrorsException("The key: " + Separator.ToString() + " is not present in the app.config file.");

            // Replaces any earlier client on every call, so this method must run before Initialize
            // or Connect use the client.
            m_flex = new AutomationAPI(@"C:\FlexII_OPC\Logs\");

            if (!ConfigurationSettings.ContainsKey(Settings.HostName.ToString()))
                throw new ConfigurationErrorsException("The key: " + Settings.HostName.ToString() + " is not present in the app.config file.");
            m_hostname = ConfigurationSettings[Settings.HostName.ToString()];

            Name = ConfigurationSettings[Settings.DisplayName.ToString()];
            // bool.Parse accepts True or False in any letter case and throws FormatException for
            // anything else. int.Parse throws the same way for a non-numeric timeout.
            m_arrayasstring = bool.Parse(ConfigurationSettings[Settings.ArrayAsString.ToString()]);
            m_arraydelimiter = ConfigurationSettings[Settings.Delimiter.ToString()];

            m_allowwrites = bool.Parse(ConfigurationSettings[Settings.AllowWrites.ToString()]);
            m_coreheartbeattimeout = int.Parse(ConfigurationSettings[Settings.CoreHeartBeatTimeOut.ToString()]);

            if (Name == null)
                throw new ConfigurationErrorsException("The key: " + Settings.HostName.ToString() + " is not present in the app.config file.");

            if (m_hostname == null)
                throw new ConfigurationErrorsException("The key: " + Settings.DisplayName.ToString() + " is not present in the app.config file.");

            return true;
        }

        /// <summary>
        /// Attempts to connect to the AutomationAPI. Restarts the service if the connection fails while running as a service.
        /// </summary>
        /// <returns>Whether connection is successful.</returns>
        public bool Connect()
        {
            // An exception from Start is logged and thrown again to the caller. On success all
            // items are subscribed again, which also starts a new heartbeat timer when UpTime is
            // found. On failure, when running as a service, it waits 5 seconds and ends the
            // process through RestartService.
            try
            {
                m_connectionlogger.WriteImportantInfo($"Attempting to connect to AutomationAPI: Hostname: " + m_hostname);

                AutomationServiceReference();

                Connected = m_flex.Start(m_hostname);
            }
            catch (System.Exception ex)
            {
                Debug.WriteLine("An error occured trying to connect to the flex service");

                m_connectionlogger.WriteImportantInfo($"An error occured trying to connect to the AutomationAPI: " + ex.ToString());
                throw ex;
            }

            int automationSerRestartSleepMs = 5000;
            if (Connected)
            {
                m_connectionlogger.WriteImportantInfo($"Successfully connect to AutomationAPI");

                SubscribeToAllItems();
            }
            else
            {
                m_connectionlogger.WriteImportantInfo($"Could not successfully connect to AutomationAPI");
                m_connectionlogger.WriteImportantInfo($"Attempting to restart service");

                if (RunningAsService)
                {
                    Thread.Sleep(automationSerRestartSleepMs);
                    RestartService();
                }
            }

            // Reports the client's Running state rather than Start's return value.
            Connected = m_flex.Running;
            return Connected;
        }

        /// <summary>
        /// Gets a service reference to AutomationService.
        /// </summary>
        private void AutomationServiceReference()
        {
            if (AutomationService != null)
            {

            }
            else if (m_hostname == "localhost" || m_hostname == "127.0.0.1" || m_hostname == Environment.MachineName)
            {
                if (AutomationServiceRunning())
                {
                    m_connectionlogger.WriteInfo($"AutomationAPI service is running.");
                }
                else
                {
                    m_connectionlogger.WriteError($"AutomationAPI service is not running.");
                }
            }
        }

        /// <summary>
        /// Obtains the AutomationService's service controller and gets the status.
        /// </summary>
        private bool AutomationServiceRunning()
        {
            try
            {
                // Creates the controller once for the named service on m_hostname. Refresh
                // discards the cached status, so Status reflects the service now. Any exception,
                // such as an unknown service or an unreachable host, returns false.
                AutomationService = AutomationService ?? new ServiceController(m_automation, m_hostname);
                AutomationService?.Refresh();

                return AutomationService?.Status == ServiceControllerStatus.Running;
            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Tries to restart AutomationService by looking up the process by name,
        /// then kills it if found. no delay is needed between kill and automatic start.
        /// </summary>
        public bool AutomationServiceRestart()
        {
            try
            {
                m_connectionlogger.WriteImportantInfo("Attempting to restart " + m_automation);
                // Looks up processes with the service name on m_hostname and kills each one in its
                // own try, so one failure does not stop the rest.
                Process[] processes = Process.GetProcessesByName(m_automation, m_hostname);
                if (processes.Any())
                {
                    foreach (Process process in processes)
                    {
                        try
                        {
                            m_connectionlogger.WriteImportantInfo($"Attempting to kill \"{process.ProcessName}\" [Process ID: {process.Id}]");
                            process.Kill();
                            m_connectionlogger.WriteImportantInfo($"Successfully killed \"{process.ProcessName}\" [Process ID: {process.Id}]");
                        }
                        catch (Exception e)
                        {
                            m_connectionlogger.WriteError($"An error occured while killing \"{process.ProcessName}\" [Process ID: {process.Id}");
                            m_connectionlogger.WriteError(e.ToString());
                        }
                        finally
                        {
                            m_connectionlogger.WriteImportantInfo($"Finished killing \"{process.ProcessName}\" [Process ID: {process.Id}]");
                        }
                    }
                }
                else
                {
                    m_connectionlogger.WriteError("No processes under the name \"" + m_automation + ".exe\"");
                }
            }
            catch (Exception e)
            {
                m_connectionlogger.WriteError("An error occured while killing " + m_automation + " processes");
                m_connectionlogger.WriteError(e.ToString());
            }

            // Without a Refresh, this is the status from the last AutomationServiceRunning call.
            // It is false when no controller has been created.
            return AutomationService?.Status == ServiceControllerStatus.Running;
        }

        private void StartCoreHeartBeatTracker(int coreheartbeattimeout)
        {
            // With period Infinite the timer fires once after coreheartbeattimeout milliseconds.
            // Each later pass depends on CoreHeartBeatCheck calling Change.
            m_connectionlogger.WriteImportantInfo($"Initialing CoreHeartBeat tracker with a timeout of {coreheartbeattimeout} milliseconds");
            //initialize a timer for the coreheartbeat
            m_coreheartbeattimer = new Timer(CoreHeartBeatCheck, null, coreheartbeattimeout, Timeout.Infinite);
            m_connectionlogger.WriteImportantInfo($"Finished initializing CoreHeartBeat tracker");
        }

        private bool CheckAutomationServicePort()
        {
            try
            {
                // Scans TCP listeners on this machine only, whatever m_hostname is. The code
                // treats a listener on port 8103 as the AutomationService being up.
                IPEndPoint[] tcpConnInfoArray = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();

                foreach (IPEndPoint endPoint in tcpConnInfoArray)
                {
                    if (endPoint.Port == 8103)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                m_connectionlogger?.WriteError(24111435, e);
            }

            return false;
        }

        /// <summary>
        /// Timer callback for the heartbeat. It runs once per arm, and every completed pass re-arms
        /// it at the end. The catch below logs an exception and re-arms the timer as well. It
        /// checks two values that should keep
        /// moving: the UpTime item and the DateTime item. If either reads the same on two
        /// consecutive passes, the connection is stopped and the host process may exit.
        /// </summary>
        private void CoreHeartBeatCheck(Object state)
        {
            // On a stall it stops the client, kills the service if its port is not listening, and
            // calls RestartService. Outside a service RestartService only logs, so the pass
            // continues to the DateTime check and re-arms the timer.
            try
            {
                m_connectionlogger.WriteInfo($"Checking Coreheartbeat.");

                if (m_uptime == null)
                {
                    m_connectionlogger.WriteError($"Coreheartbeat item is null");
                    return;
                }

                string currentuptime = m_uptime.Properties.Value?.ToString();

                m_connectionlogger.WriteInfo($"Current UpTime value: {currentuptime}");
                m_connectionlogger.WriteInfo($"Previous UpTime value: {previousuptime}");

                // The first pass only stores a baseline. From the second pass on, two equal
                // strings count as a stall.
                if (previousuptime == "Not Set")
                {
                    previousuptime = currentuptime;
                }
                else
                {
                    if (previousuptime == currentuptime)
                    {
                        m_connectionlogger.WriteError($"Uptime Value has not changed in {m_coreheartbeattimeout} milliseconds! Stopping connection.");
                        try
                        {
                            this.Flex.Stop();
                        }
                        catch (Exception e)
                        {
                            m_connectionlogger.WriteError(24111444, e);
                        }
                        finally
                        {
                            if (!this.CheckAutomationServicePort())
                            {
                                m_connectionlogger.WriteError($"AutomationService port [8103] check failed. Will be restarting AutomationService");
                                this.AutomationServiceRestart();
                            }

                            this.RestartService();
                        }
                    }
                    else
                    {
                        m_connectionlogger.WriteInfo($"Uptime Value has changed.");
                        previousuptime = currentuptime;
                    }
                }

                // This cast assumes the DateTime item holds a boxed DateTime. A null item or a
                // different value type throws here and ends the pass; the catch then re-arms the timer.
                long currentdatetimeticks = ((DateTime)m_datetime.Properties.Value).Ticks;

                // Zero is the no-baseline sentinel, so a value whose Ticks are 0 is treated as
                // unset on every pass.
                if (m_previous_datetime == 0)
                {
                    m_previous_datetime = currentdatetimeticks;
                }
                else
                {
                    if (m_previous_datetime == currentdatetimeticks)
                    {
                        m_connectionlogger.WriteError($"DateTime Value has not changed in {m_coreheartbeattimeout} milliseconds! Stopping connection.");
                        try
                        {
                            this.Flex.Stop();
                        }
                        catch (Exception e)
                        {
                            m_connectionlogger.WriteError(24111944, e);
                        }
                        finally
                        {
                            if (!this.CheckAutomationServicePort())
                            {
                                m_connectionlogger.WriteError($"AutomationService port [8103] check failed. Will be restarting AutomationService");
                                this.AutomationServiceRestart();
                            }

                            this.RestartService();
                        }
                    }
                    else
                    {
                        m_connectionlogger.WriteInfo($"DateTime Value has changed.");
                        m_previous_datetime = currentdatetimeticks;
                    }
                }

                // The timer is one-shot (period Infinite), so this Change is what schedules the
                // next check. Any return before this line stops further heartbeat
                // checks.
                m_coreheartbeattimer.Change((int)m_coreheartbeattimeout, Timeout.Infinite);
            }
            catch (Exception e)
            {
                m_connectionlogger?.WriteError(e.ToString());
                m_coreheartbeattimer?.Change((int)m_coreheartbeattimeout, Timeout.Infinite);
            }
        }

        public void RestartService()
        {
            // Exit code 1 ends the whole process only when it runs as a service. Otherwise this
            // method only writes the log entry.
            this.m_connectionlogger.WriteError("Restarting " + Name);
            if (this.RunningAsService)
            {
                Environment.Exit(1);
            }
        }

        private static bool IsLocal(string computer)
        {
            if (string.IsNullOrEmpty(computer))
            {
                return true;
            }
            else
            {
                computer = computer.ToLower();

                return computer == "localhost" || computer == Environment.MachineName.ToLower();
            }
        }

        private bool RunningInsideExpert()
        {
            // Compares the current process name exactly, so any other name, or an exception while
            // reading it, means the code runs as a service.
            try
            {
                Process ownprocess = Process.GetCurrentProcess();
                if (ownprocess.ProcessName == "OPC Expert")
                {
                    return true;
                }
            }
            catch (System.Exception)
            {
            }

            return false;
        }

        private DeviceSubscription InitializeSubscription()
        {
            // Returns the cached subscription after the first call. Otherwise it asks
            // AddSubscription for one at 1000 ms, or gets the existing one with its own rate,
            // enables it and caches it. Caching it switches GetEvent to queue mode.
            if (m_flexsubscription != null)
            {
                return m_flexsubscription;
            }

            int rate = 1000;
            m_connectionlogger.WriteImportantInfo($"Creating subscription with a rate of {rate} milliseconds");
            var sub = AddSubscription("staticsubscription", false, ref rate);
            m_connectionlogger.WriteImportantInfo($"Attempting to enable subscription");
            if (sub.Enable(true))
            {
                m_connectionlogger.WriteImportantInfo($"Successfully enabled subscription");
            }
            else
            {
                m_connectionlogger.WriteImportantInfo($"Could not successfully enable subscription");
            }

            m_flexsubscription = sub as FlexSubcription;
            return m_flexsubscription;
        }

        private void SubscribeToAllItems()
        {
            // Gathers the items of both branches, picks the heartbeat items and starts the
            // heartbeat with the configured timeout, then adds and enables one item per Call on
            // the shared subscription. Each call starts a new timer when UpTime exists.
            m_connectionlogger.WriteImportantInfo($"Subscribing to all items found");

            List<IDeviceItem> itemstosubscribeto = new List<IDeviceItem>();

            //Get items that are commands.
            if (this.Items.TryGetValue(FlexChildType.OPCSystemCommands, out var itemsfromcommands))
            {
                itemstosubscribeto.AddRange(itemsfromcommands.Cast<IDeviceItem>());
            }
            else
            {
                m_connectionlogger.WriteError($"No {FlexChildType.OPCSystemCommands} items found");
            }

            //Get items that are objects.
            if (this.Items.TryGetValue(FlexChildType.OPCSystemObjects, out var itemsfromobjects))
            {
                itemstosubscribeto.AddRange(itemsfromobjects.Cast<IDeviceItem>());
                //FlexItems are self containing Items
                m_uptime = itemsfromobjects.FirstOrDefault(obj => obj.Name == "UpTime");
                // With Separator "->", this matches the DateTime leaf under the DateTime folder.
                // It stays null when no ID contains that text.
                m_datetime = itemsfromobjects.FirstOrDefault(obj => obj.ItemID.Contains("OPCSystemObjects->DateTime->DateTime"));

                if (m_uptime == null)
                {
                    m_connectionlogger.WriteError($"UpTime item cannot be found! No heartbeat tracker can be started.");
                }
                else
                {
                    m_connectionlogger.WriteImportantInfo($"Found UpTime item: {m_uptime.ItemID}");
                    m_connectionlogger.WriteImportantInfo($"Starting heartbeat tracker with a timeout of {m_coreheartbeattimeout} milliseconds");
                    // The heartbeat timer is created here with the configured timeout;
                    // Initialize starts one at a fixed 5000 ms only when this did not.
                    StartCoreHeartBeatTracker(m_coreheartbeattimeout);
                }
            }
            else
            {
                m_connectionlogger.WriteError($"No {FlexChildType.OPCSystemObjects} items found");
            }

            foreach (var childitem in itemstosubscribeto)
            {
                m_connectionlogger.WriteImportantInfo($"Item found: " + childitem.ItemID);
            }

            // Keeps the first item for each Call value. Items with Calls A, A and B leave two
            // items, so the subscription gets one item for each top-level group.
            itemstosubscribeto = itemstosubscribeto.GroupBy(i => (i as FlexItem).FlexObjectType.Call).Select(y => y.First()).ToList();
            var active_sub = InitializeSubscription();

            m_connectionlogger.WriteImportantInfo($"Attempting to add {itemstosubscribeto.Count} item(s)");
            if (active_sub.AddItems(itemstosubscribeto))
            {
                m_connectionlogger.WriteImportantInfo($"Successfully added {itemstosubscribeto.Count} item(s)");
            }
            else
            {
                m_connectionlogger.WriteImportantInfo($"Could not successfully add {itemstosubscribeto.Count} item(s)");
            }

            m_connectionlogger.WriteImportantInfo($"Attempting to enable {itemstosubscribeto.Count} item(s)");
            // itemsenabled selects the items whose Enabled flag is still false. It is a lazy
            // query, so Any and Count read the flags as they are at that moment.
            var itemsnotenabled = active_sub.EnableItems(itemstosubscribeto, true);
            var itemsenabled = itemstosubscribeto.Where(i => !i.Enabled);

            if (itemsenabled.Any())
            {
                m_connectionlogger.WriteImportantInfo($"Could not successfully enable {itemsenabled.Count()} item(s)");
            }

            // Keeps only the items that report Enabled, for the final count.
            itemstosubscribeto = itemstosubscribeto.Where(i => i.Enabled).ToList();
            //if there were items that were successfully initialized, let's see what the enable returns as our enabled items
            //for whatever reason (probably some strange thing with how things are made) the original enabled flag is now
            //sometimes not corresponding to what I find in the sub itself 
            //the PlugIn.DeviceSubscription.Enable() method says that items that do not have an existing enabled flag should be
            //returned as a part of the original sub item list. For the FlexClient, the opposite is happening.
            //this is strange problem since we are seeing AutomationAPI successfully add and enable the items on their end
            if (itemstosubscribeto.Any())
            {
                m_connectionlogger.WriteImportantInfo($"Successfully enabled {itemstosubscribeto.Count()} item(s)");
            }
        }


        public void Disconnect()
        {
            // Stops only the client. The heartbeat timer and subscription are not touched here.
            m_connectionlogger.WriteImportantInfo($"Disconnecting from the Flex AutomationAPI");

            m_flex.Stop();
        }

        #region IDevice Interface
        public List<ChildReference> GetChildrenByID(List<string> Identifiers, bool isitem)
        {
            // Returns one entry per identifier, in order. An ID that is not found yields a
            // ChildReference with no child, so the output count always equals the input count.
            List<ChildReference> returnvalues = new List<ChildReference>();

            foreach (string theid in Identifiers)
            {
                ChildReference ourchildref = GetChildByID(theid, isitem);
                returnvalues.Add(ourchildref);
            }

            return returnvalues;
        }

        /// <summary>
        /// Get child by id of Identifier. If isitem, it will attempt to use the items dictionaries, else it will try searching the tree folders 
        /// </summary>
        /// <param name="Identifier"></param>
        /// <param name="isitem"></param>
        /// <returns></returns>
        public ChildReference GetChildByID(string Identifier, bool isitem)
        {
            // In item mode it uses the branch dictionaries, and in folder mode it walks the tree
            // through FindChild. The branch is chosen by the ID prefix, and an ID starting with
            // neither prefix returns an empty reference.
            m_connectionlogger.WriteInfo($"Getting child by ID: {Identifier}, isItem:{isitem}");
            var returnref = new ChildReference();
            IDeviceChild child = null;

            if (isitem)
            {
                if (Identifier.StartsWith(FlexChildType.OPCSystemCommands.ToString()))
                {
                    child = this.GetSystemCommandItem(Identifier);
                }
                else if (Identifier.StartsWith(FlexChildType.OPCSystemObjects.ToString()))
                {
                    child = this.GetSystemObjectItem(Identifier);
                }

                if (child == null)
                {
                    m_connectionlogger.WriteError($"Unable to find child in items list: \"{Identifier}\", isItem:{isitem}");
                    return returnref;
                }

                returnref.TheChild = child;
                returnref.BrowsePath = this.GetItemBrowsePath(child);
            }
            else
            {
                if (Identifier.StartsWith(FlexChildType.OPCSystemCommands.ToString()))
                {
                    child = this.FindChild(FlexChildType.OPCSystemCommands, Identifier);
                }
                else if (Identifier.StartsWith(FlexChildType.OPCSystemObjects.ToString()))
                {
                    child = this.FindChild(FlexChildType.OPCSystemObjects, Identifier);
                }

                if (child == null)
                {
                    return returnref;
                }

                returnref.TheChild = child;
                returnref.BrowsePath = this.GetItemBrowsePath(child);
            }

            return returnref;
        }

        public ChildReference GetChildByID(string Identifier, ChildType nodetype)
        {
            // ITEM and METHOD use the item dictionaries. Every other node type walks the folder
            // tree.
            m_connectionlogger.WriteInfo($"Getting child by ID: {Identifier}, Type: {nodetype}");
            var returnref = new ChildReference();
            IDeviceChild child = null;
            switch (nodetype)
            {
                case ChildType.ITEM:
                case ChildType.METHOD:
                    if (Identifier.StartsWith(FlexChildType.OPCSystemCommands.ToString()))
                    {
                        child = this.GetSystemCommandItem(Identifier);
                    }
                    else if (Identifier.StartsWith(FlexChildType.OPCSystemObjects.ToString()))
                    {
                        child = this.GetSystemObjectItem(Identifier);
                    }

                    if (child == null)
                    {
                        m_connectionlogger.WriteError($"Unable to find child in items list: \"{Identifier}\", Type: {nodetype}");
                        return returnref;
                    }

                    returnref.TheChild = child;
                    returnref.BrowsePath = this.GetItemBrowsePath(child);
                    break;
                default:
                    if (Identifier.StartsWith(FlexChildType.OPCSystemCommands.ToString()))
                    {
                        child = this.FindChild(FlexChildType.OPCSystemCommands, Identifier);
                    }
                    else if (Identifier.StartsWith(FlexChildType.OPCSystemObjects.ToString()))
                    {
                        child = this.FindChild(FlexChildType.OPCSystemObjects, Identifier);
                    }

                    if (child == null)
                    {
                        return returnref;
                    }

                    returnref.TheChild = child;
                    returnref.BrowsePath = this.GetItemBrowsePath(child);
                    break;
            }

            return returnref;
        }

        public List<ChildReference> GetChildrenByID(List<string> identifiers, ChildType nodetype)
        {
            List<ChildReference> returnvalues = new List<ChildReference>();

            foreach (string theid in identifiers)
            {
                ChildReference ourchildref = this.GetChildByID(theid, nodetype);
                returnvalues.Add(ourchildref);
            }

            return returnvalues;
        }

        /// <summary>
        /// Returns the branch root itself when the ID matches it, and otherwise leaves the search
        /// to the root's FindChild. If that branch was never loaded, folder is null and this
        /// throws.
        /// </summary>
        private IDeviceChild FindChild(FlexChildType Sectiontype, string childID)
        {
            //find a child that begins with the name and corresponds to what section we want
            var folder = this.m_children.FirstOrDefault(b => (b as FlexFolder).FlexType.Type == Sectiontype) as FlexFolder;

            if (folder.ItemID == childID)
                return folder;
            else
                return folder.FindChild(childID);
        }

        /// <summary>
        /// Returns the chain of folders from the root down to the node's parent, matching by Name.
        /// For "OPCSystemObjects-&gt;DateTime-&gt;DateTime" with "-&gt;", the first and last
        /// segments are dropped and the result is the root plus its DateTime folder. An ID with one
        /// segment returns an empty list.
        /// </summary>
        private List<IDeviceChild> GetItemBrowsePath(IDeviceChild thechild)
        {
            //compute the path and get it
            var returnpath = new List<IDeviceChild>();
            var thepath = thechild.ItemID.Split(new string[] { this.Separator }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var actualchild = this.m_children.FirstOrDefault((child) => { return child.Name == thepath[0]; });
            if (thepath.Count == 1)
            {
                return returnpath;
            }

            returnpath.Add(actualchild);
            thepath.RemoveAt(0);
            thepath.RemoveAt(thepath.Count - 1);
            foreach (string folder in thepath)
            {
                // A folder name not found under the current node adds null, and the next iteration
                // then throws.
                actualchild = actualchild.Children.Values.FirstOrDefault((child) => { return child.Name == folder; });
                returnpath.Add(actualchild);
            }

            return returnpath;
        }

        public bool RemoveSubscription(DeviceSubscription Subscription)
        {
            // will not remove at this time, just clear out the items
            if (!Subscriptions.Contains(Subscription))
                return false;

            return true;
        }

        public bool RemoveSubscriptions()
        {
            // Iterates over a copy so the list could change during the loop. The method returns
            // true whatever happens.
            foreach (var sub in Subscriptions.ToList())
            {
                RemoveSubscription(sub);
            }

            return true;
        }

        public void RemoveChildByID(string itemid)
        {
        }

        public List<ItemContainer> ReadItems(List<IDeviceItem> items)
        {
            // Adds one container with status 0 per item before reading, so result order matches
            // input. Only object items are read: a SyncRead request for the item's Call, a wait
            // for that reply, then UpdateItems writes values into the matching FlexItems. Items
            // sharing a Call are read once each. A null list ends in the catch with an empty
            // result.
            m_connectionlogger?.WriteInfo($"Reading {items?.Count} Items.");

            List<ItemContainer> returnitems = new List<ItemContainer>();
            FlexItem.FlexType objectType;

            try
            {
                foreach (var item in items)
                {
                    returnitems.Add(new ItemContainer(item, 0));

                    var flexInterface = item as FlexItem;
                    
                    objectType = flexInterface.FlexObjectType;
                    if (objectType.Type == FlexChildType.OPCSystemObjects)
                    {
                        //now it is safe to perform the read because we know we are setup with a proper data change event
                        this.m_flex.Read("SyncRead", objectType.Call);
                        //now we need to await the event that has been triggered by this read
                        Event theevent = this.GetEvent("SyncRead");
                        //if the read is successful, upon the end of this method, an event should be popped into the event
                        //queue list. Use a while cycle to await the popping of this event to know when we know the result
                        //of the read and our items have been properly read
                        var itemsupdated = UpdateItems(theevent);
                    }
                    else
                    {
                        //Commands do not read, an issue for later maybe
                    }
                }
            }
            catch (Exception e)
            {
                this.m_connectionlogger?.WriteError($"Read Failed to Flex Device: " + e.ToString());
                // A failure marks every container built so far, including items already read, with
                // status 1.
                returnitems.ForEach(r => r.StatusCode = 1);
            }

            return returnitems;
        }

        /// <summary>
        /// Walks the event's innerxml to update the datachange items
        /// </summary>
        /// <param name="args"></param>
        private List<IDeviceItem> UpdateItems(Event callbackdata)
        {
            // Returns an empty list for a null event or a reply whose first node is not an
            // element. Otherwise it matches the reply against object items starting from the
            // OPCSystemObjects path prefix.
            List<FlexItem> itemsupdated = new List<FlexItem>();

            if (callbackdata == null)
                return itemsupdated.Cast<IDeviceItem>().ToList();

            //grab the updated values
            var document = XDocument.Parse(callbackdata.InnerXml, LoadOptions.None);
            XElement firstnod = document.FirstNode as XElement;
            if (firstnod == null)
                return itemsupdated.Cast<IDeviceItem>().ToList();

            //for now we are assuming the read that returns from flex will be of the objects branch only, so just update
            //items from it
            var items = this.UpdateItem(FlexChildType.OPCSystemObjects.ToString(), firstnod);
            itemsupdated.AddRange(items);

            return itemsupdated.Cast<IDeviceItem>().ToList();
        }

        private List<FlexItem> UpdateItem(string compiledpath, XElement xmlsection)
        {
            // Builds the element's path from the parent path; with "->", a first node Lamp gives
            // "OPCSystemObjects->Lamp". Non-array items match when their ElementPath ends with
            // that path, and array items when it starts with it and their Element equals this
            // name. A matching section with children updates those items from the whole subtree
            // and does not descend further.
            List<FlexItem> returnitems = new List<FlexItem>();

            var separator = Separator;
            string newpath;
            if (string.IsNullOrEmpty(compiledpath))
            {
                newpath = xmlsection.Name.LocalName;
            }
            else
            {
                newpath = compiledpath + separator + xmlsection.Name.LocalName;
            }

            try
            {
                if (xmlsection.HasElements)
                {
                    var updateditems = Items[FlexChildType.OPCSystemObjects].Where(i => ((i as FlexItem).IsArray) ? (i as FlexItem).ElementPath.StartsWith(newpath) && (i as FlexItem).Element == xmlsection.Name.LocalName : (i as FlexItem).ElementPath.EndsWith(newpath));
                    foreach (FlexItem item in updateditems)
                    {
                        item.SetValue(xmlsection);
                        returnitems.Add(item);
                    }

                    //if nothing got updated, proceed forward to elements deeper within the element
                    if (updateditems.Count() == 0)
                    {
                        foreach (XElement child in xmlsection.Elements())
                        {
                            var items = UpdateItem(newpath, child);
                            returnitems.AddRange(items);
                        }
                    }
                }
                else
                {
                    // A leaf updates every item whose ElementPath ends with its path. Only when
                    // none matches does it try the array rule.
                    var updateditems = Items[FlexChildType.OPCSystemObjects].Where(i => (i as FlexItem).ElementPath.EndsWith(newpath));

                    foreach (FlexItem item in updateditems)
                    {
                        item.SetValue(xmlsection);
                        returnitems.Add(item);
                    }

                    if (updateditems.Count() == 0)
                    {
                        //if the child did not have sub elements, check if it is an array, and update it if it is
                        var updateditemsarray = Items[FlexChildType.OPCSystemObjects].Where(i => ((i as FlexItem).IsArray) ? (i as FlexItem).ElementPath.StartsWith(newpath) && (i as FlexItem).Element == xmlsection.Name.LocalName : (i as FlexItem).ElementPath.EndsWith(newpath));
                        foreach (FlexItem item in updateditemsarray)
                        {
                            item.SetValue(xmlsection);
                            returnitems.Add(item);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return returnitems;
        }

        public List<ItemContainer> WriteItems(List<ItemContainer> itemcontainers)
        {
            // When writes are off, it returns an empty list rather than the input. A command
            // trigger builds the XML command string from its folder, executes it under the item's
            // name, then after 1 second a background thread sets the trigger back to false and
            // reports the change. Other items only store their value locally.
            try
            {
                if (!m_allowwrites)
                {
                    return new List<ItemContainer>();
                }

                foreach (var item in itemcontainers)
                {
                    var flexInterface = item.Item as FlexItem;
                    // Only the trigger item calls the service. Parameter items get their values
                    // sent when a trigger for the same Call is written, because
                    // CreateExecuteString reads the current values of its siblings.
                    if (flexInterface.IsTheCommand)
                    {

                        FlexItem.FlexType objecttype = flexInterface.FlexObjectType;
                        if (objecttype.Type == FlexChildType.OPCSystemCommands)
                        {
                            try
                            {
                                string executestring = "Command not valid";
                                executestring = CreateExecuteString(objecttype.Call);

                                m_connectionlogger.WriteImportantInfo($"WriteItems: Command execution string is  \"{executestring}\"");
                                m_connectionlogger.WriteImportantInfo($"WriteItems: Sending execution string to AutomationAPI");

                                // The result is only logged. A false result leaves the container's
                                // status unchanged.
                                var result = m_flex.Execute(item.Item.Name, executestring);

                                m_connectionlogger.WriteImportantInfo($"WriteItems: AutomationAPI execution was {(result ? "successful" : "not successful")}");

                                m_connectionlogger.WriteImportantInfo($"WriteItems: Starting ForceDataChanged/SetValue thread for item {item.Item.Name}");

                                Thread forceitemchanged = new Thread(() =>
                                {
                                    try
                                    {
                                        // The delay keeps the trigger true for about a second
                                        // before it resets. The first subscription's
                                        // ForceDataChanged then pushes the false value. If that
                                        // fails, the status is set to 1 after WriteItems has
                                        // already returned.
                                        Thread.Sleep(1000);
                                        item.Item.SetValue(false);
                                        List<IDeviceItem> datareportvalues = new List<IDeviceItem> { item.Item };
                                        (this.Subscriptions.First() as FlexSubcription)?.ForceDataChanged(datareportvalues);
                                    }
                                    catch (Exception e)
                                    {
                                        m_connectionlogger.WriteError($"ForceDataChanged: An error occurred: ");
                                        m_connectionlogger.WriteError(e.ToString());
                                        item.StatusCode = 1;
                                    }
                                });
                                forceitemchanged.Start();
                            }
                            catch (Exception e)
                            {
                                m_connectionlogger.WriteError($"WriteItems: An error occurred: ");
                                m_connectionlogger.WriteError(e.ToString());
                                item.StatusCode = 1;
                            }
                        }
                        else
                        {
                            m_connectionlogger.WriteImportantInfo($"WriteItems: Trying to execute command {item.Item.Name} but it is of type {objecttype.Type}");
                        }
                    }
                    else
                    {
                        item.Item.SetValue(item.Value);
                        item.StatusCode = 0; //0 is substituted as good

                        // For the ID CallbackTest, a value naming an existing file has that file's
                        // text passed to TestCallback, which only logs it.
                        if (item.Item.ItemID == "CallbackTest")
                        {
                            var value = item.Value?.ToString();
                            if (File.Exists(value))
                            {
                                var xmlstring = File.ReadAllText(value);
                                TestCallback("", xmlstring);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_connectionlogger.WriteError($"WriteItems: An error occurred: ");
                m_connectionlogger.WriteError(e.ToString());
            }

            return itemcontainers;
        }

        public string CreateExecuteString(string systemCommand)
        {
            // Returns an empty string for an unknown command. Otherwise each child of the command
            // folder contributes one fragment followed by a newline; a Run folder with its trigger
            // and a parameter Speed set to 5 gives <Command V="Run"/> and <Speed V="5"/> on
            // separate lines. An exception from a special character reaches WriteItems' catch, so
            // nothing is executed.
            m_connectionlogger.WriteInfo($"CreateExecuteString: Creating execution string for command \"{systemCommand}\"");

            StringBuilder sb = new StringBuilder("");
            if (TryGetCommand(systemCommand, out var commandfolder))
            {
                //we want this command item to be sent only once, the other sibling command items should have their
                //current values used within that one command.
                foreach (KeyValuePair<string, IDeviceChild> innercommands in commandfolder.Children)
                {
                    string newcommand = AddItemsToCommandString(innercommands.Value);
                    if (!string.IsNullOrEmpty(newcommand))
                        sb.AppendLine(newcommand);
                }
            }
            else
            {
                m_connectionlogger.WriteInfo($"CreateExecuteString: TryGetCommand returned null");
            }

            return sb.ToString();
        }
        #endregion

        // Only for testing background callbacks from AutomationAPI
        public void TestCallback(string context, string flexIIEvent)
        {
            m_connectionlogger.WriteInfo($"Subscription callback: context: {context}, flexeventdata: {flexIIEvent}");
        }

        /// <summary>
        /// Returns string that contains all the children of the commands, formatted as so: <item V="5" />
        /// idea: this would be called as soon as a system command is called.
        /// this allows us to read the items already in the commands branch, save their values for later,
        /// by the time we need to write, we can just set the command items, compile this string, send in the command.
        /// Any information that matches the command written will take on that value, which makes it very fast to write these commands
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public string AddItemsToCommandString(IDeviceChild parent)
        {
            // Folders become an element named after the folder that wraps their children's
            // fragments. The first child follows the opening tag on the same line. Parameters with
            // an empty value are left out, but the trigger never is.
            StringBuilder sb;

            if (parent is FlexFolder)
            {
                sb = new StringBuilder($"<{parent.Name}>");
                foreach (KeyValuePair<string, IDeviceChild> child in parent.Children)
                {
                    string newcommand = AddItemsToCommandString(child.Value);
                    if (!string.IsNullOrEmpty(newcommand))
                        sb.AppendLine(newcommand);
                }
                sb.AppendLine($"</{parent.Name}>");
            }
            else
            {
                FlexItem parentItem = parent as FlexItem;
                if (string.IsNullOrEmpty(parentItem.Properties.GetValueAsString()) && !parentItem.IsTheCommand)
                {
                    return string.Empty;
                }

                if (parentItem.IsTheCommand)
                {
                    string command = parentItem.FlexObjectType.Call;

                    // The Call name CDVAdjustIntensity is sent as AdjustIntensity.
                    if (command == "CDVAdjustIntensity")
                    {
                        command = "AdjustIntensity";
                    }

                    sb = new StringBuilder($"<Command V=\"{command}\"/>");
                }
                else
                {
                    string convert = GetConvertedValue(parentItem.Properties.Value);
                    // Throws instead of escaping, which aborts the whole command string for this
                    // Call.
                    if (m_regexItem.IsMatch(convert))
                    {
                        throw new Exception($"The item \"{parentItem.Name}\" contains a special character in the value \"{convert}\". Xml illegal characters are  & , < and > (as well as \" or ' in attributes).");
                    }
                    sb = new StringBuilder($"<{ parentItem.Element } V=\"{convert}\"/>");
                }
            }

            return sb.ToString();
        }

        private string GetConvertedValue(object value)
        {
            // DateTime values are moved to local time and written in the round-trip "o" format. A
            // DateTime of Unspecified kind is treated as UTC by ToLocalTime. Other values use
            // ToString, which formats numbers with the current culture.
            string valueAsString = null;
            if ((value is DateTime time))
            {
                time = time.ToLocalTime();
                valueAsString = time.ToString("o");
            }
            else
            {
                valueAsString = value.ToString();
            }
            return valueAsString;
        }

        public void AllSessionsClosed() { }

        public List<IDeviceItem> GetItemProperties(List<IDeviceItem> items)
        {
            // Returns the list it was given without querying the service.
            return items;
        }

        public List<object> CallMethod(IDeviceMethod themethod, List<object> inputarguments)
        {
            // Rejects a null method, then delegates to the method's own Call and returns its
            // outputs unchanged.
            if (themethod == null)
                throw new ArgumentNullException("Method is null");

            List<IDeviceItem> properties = new List<IDeviceItem>();
            var returnobjects = themethod.Call(inputarguments);

            return returnobjects;
        }
    }
}
