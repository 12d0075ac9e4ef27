/*
 * Keeps device item values up to date from XML events. FlexItem turns an incoming XML element into
 * a typed value, and FlexSubcription routes the client's event text to those items. The
 * subscription gathers candidate FlexItems from the client when it is built and registers Callback
 * when it is enabled. Each parsed event is either queued back on the client (the command, object
 * and SyncRead contexts) or handled here: the items under the event's root element are reset, then
 * the XML tree is walked and element paths are matched against each item's ElementPath. A matched
 * item's SetValue runs ParseXmlValue, ParseValueToType and SpecialCases in that order, then stamps
 * status, time and the pending-update flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using Debugging;
using PlugIn;
using PlugIn.Helpers;
using Parse;

namespace SelvaRo_Device_Driver
{
    [DebuggerDisplay("Type={GetType().Name} - {Name} ({ItemID})")]

    public class FlexItem : IDeviceItem
	{
		/// <summary>
		/// Pairs the item's child type (command or system object) with the Call string that
		/// Subscribe and Read use to name it on the Flex interface.
		/// </summary>
		public class FlexType
		{
			public FlexClient.FlexChildType Type;
			public string Call;
			/// <summary>
			/// Copy constructor: it takes both fields from an existing FlexType.
			/// </summary>
			public FlexType(FlexType type)
			{
Type = type.Type;
				Call = type.Call;	
			}
			public FlexType(FlexClient.FlexChildType type, string call)
			{
				Type = type;
				Call = call;
			}
		}
        /// <summary>
        /// The type of item.  
        /// </summary>
        private FlexType m_type;
        /// <summary>
        /// Local name of the XML element this item reads. It is compared with incoming element
        /// names and appended to form ElementPath.
        /// </summary>
        private string m_element;
        /// <summary>
        /// Name of the attribute holding the value. In ParseArray it can also be "*" or a child
        /// element name.
        /// </summary>
        private string m_attribute;
        private bool m_isarray;
        private bool m_arrayasstring;
        /// <summary>
        /// Separator placed between joined array entries when m_arrayasstring is set. It is used
        /// only in that case.
        /// </summary>
        private string m_array_delimiter;
        private bool m_elementvalue { get { return (m_element == m_attribute); } }

        private FlexClient m_client;

        /// <summary>
        /// Two-minute limit for the gap between the device's DateTime object and the local UTC
        /// clock. A gap that reaches it may restart the service.
        /// </summary>
        private static TimeSpan m_datetime_threashold = new TimeSpan(0,2,0);

        public bool IsArray { get { return m_isarray; } }
        public FlexType FlexObjectType { get { return m_type; } set { m_type = value; } }
        /// <summary>
        /// True when this item's name equals the Call it was created for.
        /// </summary>
        public bool IsTheCommand { get { return m_type.Call == Name; } }
        public string Element { get { return m_element; } }
        public string Attribute { get { return m_attribute; } }
        /// <summary>
        /// Simple ref counter to keep track of item usage
        /// </summary>
        private int m_refs = 0;
        /// <summary>
        /// Fallback attribute read when m_attribute is missing from the element.
        /// </summary>
        private string m_default_attribute = "V";

		/// <summary>
		/// Optional logger. Every use inside FlexItem goes through ?., so leaving it null only
		/// turns logging off.
		/// </summary>
		public LogTracker m_connectionlogger = null;
        /// <summary>
        /// Creates a new System item
        /// </summary>
        /// <param name="client">Device client that was used to create this item</param>
        /// <param name="name">Name for the item</param>
        /// <param name="itemid">Full path of the item with respect to the tree</param>
        /// <param name="properties">ItemProperties object containing this items properties</param>
        public FlexItem(FlexClient client, string name, string itemid, string element, string attribute, ItemProperties properties, FlexType itemtype, bool arrayasstring, string arraydelimiter)
        {
            // The item keeps a new ItemProperties built from the one passed in, or a blank one
            // when null is passed. m_isarray below still reads the caller's DataType before it is
            // changed.
            ItemID = itemid;
            Name = name;
            m_client = client;
            if (properties != null)
                Properties = new ItemProperties(properties);
            else
                Properties = new ItemProperties();
            m_attribute = attribute;
            m_element = element;
            m_arrayasstring = arrayasstring;
            m_array_delimiter = arraydelimiter;

            // A null properties argument makes the item a scalar. Only a declared array DataType
            // turns on the array path in ParseXmlValue.
            m_isarray = properties?.DataType.IsArray == true;
            // Arrays reported as strings change DataType to string. The joined text from
            // ParseXmlValue then matches DataType and passes through ParseValueToType unchanged.
            if(m_arrayasstring == true && m_isarray == true)
            {
                Properties.DataType = typeof(string);
            }
            
            m_type = itemtype;
            // The item starts with no value and status 0 until its first event or read.
            Properties.Value = null;
            Properties.StatusCode = 0;
            Children = new Dictionary<string, IDeviceChild>();
        }
   
        #region Interface IDeviceItem implementation

        /// <summary>
        /// Determines if the timer is enabled on this item
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// String literal describing the full path(context) to this item
        /// </summary>
        public string ItemID { get; set; }
        /// <summary>
        /// String literal giving the formal name of this item
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Properties contained in this item.  Specific properties are defined in Status and Parameters.
        /// Other properties can be added by the end user.
        /// </summary>
        public ItemProperties Properties { get; set; }
        /// <summary>
        /// The number of external references using this item.  Used to aide in determining what items can be purged
        /// from memorey.
        /// </summary>
        public int Refs { get { return m_refs; } 

            // Unlike DecreaseRef, the setter takes any value, including negatives.
            set { m_refs = value; } 

        }
        /// <summary>
        /// Reduces this items reference count
        /// </summary>
        /// <returns>count</returns>
        public int DecreaseRef()
        {
		    // The count never drops below zero through this method. Extra releases leave it at 0.
		    if (m_refs > 0)
			    m_refs--;
            return m_refs;
        }
        /// <summary>
        /// Increases this items reference count
        /// </summary>
        /// <returns>count</returns>
        public int IncreaseRef()
        {
            m_refs ++ ;
            return m_refs;
        }

        /// <summary>
        /// Builds the item's path to its XML element by swapping the name at the end of ItemID for
        /// m_element. TrimEnd takes a set of characters, so it drops every trailing character found
        /// anywhere in Name and stops at the first one that is not. For example, ItemID
        /// "OPCSystemObjects-&gt;Pack-&gt;Temp" with Name "Temp" trims to
        /// "OPCSystemObjects-&gt;Pack-&gt;", and element "T1" then gives
        /// "OPCSystemObjects-&gt;Pack-&gt;T1".
        /// </summary>
        public string ElementPath
        {
            get
            {
                return ItemID.TrimEnd(Name.ToCharArray()) + m_element;
            }

            private set { }
        }
        
        
        
        #endregion
        #region Interface IDeviceChild implementation
        /// <summary>
        /// Implemented explicitly: it always reports ChildType.Item, and the setter ignores the
        /// value.
        /// </summary>
        ChildType IDeviceChild.Type { get { return ChildType.Item; } set { } }
        public Dictionary<string, IDeviceChild> Children { get; set; }
        public string ServerID { get; set; }
        public uint TypeDefinition { get; set; }
        /// <summary>
        /// Resets the item back to initial state with an artificial timestamp, used for polling
        /// </summary>
        public void ResetValue()
        {
			m_connectionlogger?.WriteInfo(String.Format("ResetValue: Item: {0}", ItemID));
            Properties.Value = null;
            Properties.StatusCode = 0;
            Properties.SourceTimestamp = DateTime.Now;
            Properties.ResultID = 0;
            Properties.PendingPropertyUpdate = true;
           
        }

        /// <summary>
        /// Applies per-item clean-up after type conversion. It relies on the converted type, for
        /// example checking for double before rounding. The item is chosen by lowercased Name, but
        /// any item whose ElementPath ends in "errorstatus" is handled as errorstatus whatever its
        /// name.
        /// </summary>
        private object SpecialCases(object value)
        {
			string eventname = Name.ToLower();
            if(ElementPath.ToLower().EndsWith("errorstatus"))
            {
                eventname = "errorstatus";
            }
            switch (eventname)
            {
                case "flowtime":
                case "viability":
                    // Rounds to two decimals, so 12.3456 becomes 12.35. Non-double values,
                    // including null, pass untouched.
                    if(value is double)
                    {
                        double v = (double)value;
                        value = Math.Round(v, 2);
                    }
                    break;
                case "samplelinestatus":
                case "packstatus":
                case "analyzerid":
				case "location":
					if (Properties.DataType == typeof(string))
					{
						string svalue = value as string;
						// svalue is non-null here, so this only tests for "". An empty string
						// becomes null while any other text is kept.
						if (svalue != null && string.IsNullOrEmpty(svalue))
							value = null;
					}
					break;
				
				case "errors":
				case "errorstatus":
					if (Properties.DataType == typeof(string))
					{
						string svalue = value as string;
						// An empty string, or "noerror" in any letter case, is stored as null so
						// no error text shows when there is none.
						if (svalue != null && (string.IsNullOrEmpty(svalue) || svalue.ToLower() == "noerror"))
							value = null;
					}
					break;
			}


			// Any value whose text is "nan" in any case becomes null. This covers a NaN double and
			// a literal "NaN" string for every item, not just the named cases.
			if (value != null && value.ToString().ToLower().Equals("nan"))
				value = null;

            return value;
        }
     /// <summary>
     /// Sets the value of this item, parses the object to the type defined in Properties and sets the timestamp and 
     /// status code
     /// </summary>
     /// <param name="value">value to set</param>
        public void SetValue(object value)
        {
            // The order matters: XML is reduced to raw text or an array, that is converted to
            // DataType, then SpecialCases works on the typed value. The timestamp is the local
            // receive time, not a time taken from the event.
            var new_val = ParseXmlValue(value);
            new_val = ParseValueToType(new_val);
            Properties.Value = SpecialCases(new_val);
            Properties.StatusCode = 0;
            Properties.SourceTimestamp = DateTime.Now;
            Properties.ResultID = 0;
            Properties.PendingPropertyUpdate = true;
			m_connectionlogger?.WriteInfo(String.Format("SetValue: Item: {0} , Value: {1}, Timestamp: {2}", Name, Properties.GetValueAsString(), Properties.SourceTimestamp));
		}
    /// <summary>
    /// Parses the value to the object type given in Properties.
    /// </summary>
    /// <param name="value">Object containing the value</param>
    /// <returns>Returns the parsed object</returns>
    private object ParseValueToType(object value)
        {
            // A null from ParseXmlValue (element mismatch, missing attribute, unknown type) stays
            // null, and SetValue stores it as a null value with status 0.
            if (value == null) return null;
            object new_val = null;
            
            if(Properties.DataType == typeof(DateTime))
            {
				DateTime my_datetime;
                // Text that DateTime.TryParse rejects leaves new_val null, so the item's value is
                // cleared.
                if(DateTime.TryParse(value.ToString(), out my_datetime) == true)
                {
					DateTime now_datetime;
					// With UtcDateTimeValues set, the parsed ticks are only relabelled as UTC and
					// not shifted. Otherwise the parsed Kind is kept, and ToUniversalTime below
					// treats a Local or Unspecified value as local time.
					if (FlexClient.UtcDateTimeValues == true)
					{
						now_datetime = new DateTime(my_datetime.Ticks, DateTimeKind.Utc);
						new_val = now_datetime;
					}
					else
						new_val = now_datetime = my_datetime;

					// Only the system DateTime object is checked against the local clock. Every
					// other DateTime item is just stored.
					if (ItemID.Contains("OPCSystemObjects->DateTime->DateTime") == true)
					{
						// Compares the full clock and value, both in UTC, and takes the whole
						// minutes between them: at 11:00 against 10:58 the result is 2. At 10:05
						// against 10:02 it is 3, which reaches the 2 minute threshold.
						int runtime_minutes = (int)(DateTime.UtcNow - now_datetime.ToUniversalTime()).TotalMinutes;
                        // The threshold's Minutes component is 2 here. A value ahead of the local
                        // clock gives a negative count and never triggers.
                        if(runtime_minutes >= m_datetime_threashold.Minutes)
                        {
							m_connectionlogger?.WriteImportantInfo(String.Format("{0} minute difference was greater than threshold {1} minutes", ItemID, m_datetime_threashold.Minutes));

							// RestartService is called only when AutomationServiceRestart on the
							// client returns true. In either case the parsed value is still
							// returned and stored.
							if (m_client.AutomationServiceRestart())
							{
								m_client.RestartService();
							}
						}

							
					}
				}
		   }
		   else
			{
				try
				{
					// A value already of DataType is returned as is. Otherwise Convert.ChangeType
					// is used, so "3.5" becomes 3.5 for a double item. A string[] from ParseArray
					// does not implement IConvertible, so converting it to another array type
					// fails and becomes null.
					if (value.GetType() != Properties.DataType)
					{
						new_val = Convert.ChangeType(value, Properties.DataType);
					}
					else
					{
						new_val = value;
					}
				}
				catch (Exception fex) when (fex is FormatException || fex is OverflowException || fex is InvalidCastException)
				{
					m_connectionlogger?.WriteInfo(string.Format("ParseValueToType: ParsedValue: {0}, ParseType: {1}, FormatException - {2}", value, Properties.DataType, fex.Message));
					new_val = null;
				}
				
			}
			



			return new_val;
        }
        /// <summary>
    /// Parses the XML object to return a string (based on the type and element used to create this item) 
    /// </summary>
    /// <param name="value">value used to store the string</param>
    /// <returns></returns>
    private object ParseXmlValue(object value)
        {
			FlexItem.FlexType itemtype = m_type;
			object returnval = null;
            switch (itemtype.Type)
            {
                case FlexClient.FlexChildType.OPCSystemCommands:
                    returnval = value;
                    break;
                case FlexClient.FlexChildType.OPCSystemObjects:
                    switch (itemtype.Call)
                    {
                        case "CoreHeartbeat":
                            break;
                        case "DateTime":
                            break;
                       
                    }

                    XElement el = value as XElement; 
                    // The comparison is against a name without a namespace, so an element in a
                    // namespace does not match and the item gets null.
                    if (el != null && el.Name == m_element)// event xml name
                    {
                        if (m_isarray)
                        {
                            returnval = ParseArray(el);
                            if (m_arrayasstring)
                            {
                                System.Array array = returnval as System.Array;
                                if (array != null)
                                {
                                    string newstring = "";
                                    foreach(var item in array)
                                    {
										// Each entry is followed by the delimiter and the last one
										// is cut off below. For example, entries "1","2","3" with
										// "," become "1,2,3," and then "1,2,3". The delimiter must
										// not be null here, since EndsWith(null) throws.
										newstring += String.Format("{0}{1}", item, m_array_delimiter);
                                    }
                                    if (newstring.EndsWith(m_array_delimiter))
                                    {
                                        newstring = newstring.Substring(0, newstring.LastIndexOf(m_array_delimiter));
                                    }
                                    returnval = newstring;
                                }
                                else
                                {
                                    m_connectionlogger?.WriteError(String.Format("ParseXmlValue: Element did not contain a valid array"));
                                
                                }
                                
                            }
                        }
                        else
                        {
                            // Scalar case: the named attribute, then "V", then null if the element
                            // has neither.
                            XAttribute attrib_val = el.Attribute(m_attribute);
                            if (attrib_val == null)
                            {
                                this.m_connectionlogger?.WriteWarning(String.Format("WARNING: DisplayResult attribute \"{0}\" returned null. Using attribute \"{1}\" for fallback value", m_attribute, m_default_attribute));
                                attrib_val = el.Attribute(m_default_attribute);
                            }
                            returnval = attrib_val?.Value as object;
                            
                        }
                    }
                    break;
            }
			m_connectionlogger?.WriteInfo(String.Format("ParseXmlValue: Item: {0}, Attribute: {1}, XmlValue: {2}", Name , m_attribute, returnval ));
			return returnval;
        }

        /// <summary>
        /// Collects one string per direct child of element and returns them as a string[]. With
        /// m_attribute "*", or a child whose local name equals m_attribute, the child's full XML
        /// markup is taken rather than its text. Otherwise the child's attribute named m_attribute
        /// is taken, and children without it are skipped, so the array can be shorter than the
        /// child count.
        /// </summary>
        private Array ParseArray(XElement element)
        {
            var retvals = new List<string>(); 
            var v = element.Elements();
            foreach(XElement ele in v)
            {
                if (m_attribute == "*")
                {
                    retvals.Add(ele.ToString());
                }
               else if (ele.Name.LocalName == m_attribute)
                {
                    retvals.Add(ele.ToString());
                }
                else
                {
                    if (ele.Attribute(m_attribute) != null)
                    {
                        retvals.Add(ele.Attribute(m_attribute)?.Value);
                    }

                }
               
            }
            return retvals.ToArray();
        }


        /// <summary>
        /// Parses value as a CoreHeartbeat and throws the result away. It always returns "" and
        /// never reads eventname, so only parser exceptions reach the caller.
        /// </summary>
        public static object TestParseXml(string eventname, object value)
        {
            Parsers.ParseXML<CoreHeartbeat>(value as string);

           return "";
        }
        #endregion
        #region Interface IDevice Implementation

        /// <summary>
        /// Method used to browse item for children.  Children objects should be returned
        /// according to the DeviceItem class descriptions.  Only IDevice devices have this method set it
        /// </summary>
        /// <returns>List of accessible device items under this branch of tree</returns>
        public List<IDeviceChild> Browse()
        {
            // Returns a new list of the current children, so callers can change it without
            // touching Children.
            return Children.Values.ToList();
        }

        public void AddValueToQueue(object value)
        {
        }

        #endregion


    }

    /// <summary>
    /// Holds two item sets: m_allitems is every FlexItem that incoming XML may update, and Items is
    /// what the caller subscribed to. Items in m_allitems but not in Items still get values, yet
    /// they are left out of the lists returned from UpdateItem.
    /// </summary>
    public class FlexSubcription : DeviceSubscription
    {

        private SafeList<FlexItem> m_allitems = new SafeList<FlexItem>();
        IDevice m_server;
        string m_server_separator;
        /// <summary>
        /// Serializes Callback, so events are applied one at a time, including the DataChanged
        /// handlers run inside it.
        /// </summary>
        private object m_callbacklock = new object();

        private LogTracker m_connectionlogger = null;
        #region Interface IDeviceSubscription
        public bool Enabled { get; set; }
        public SafeDictionary<string, IDeviceItem> Items { get; set; }
        public string Name { get; set; }
        public int UpdateRate { get; set; }

        public event DataChange DataChanged;
        #endregion
        public FlexSubcription(IDevice device,LogTracker logger, string name, int rate)
        {
            m_server = device;
			m_connectionlogger = logger;
			// Separator used by UpdateItem to build paths that are compared with ElementPath.
			m_server_separator = m_server.ConfigurationSettings[ConfigurationSetting.Separator.ToString()];
            Name = name;
            UpdateRate = rate;
            Items = new SafeDictionary<string, IDeviceItem>();

			// Only a FlexClient supplies items. Any other device leaves m_allitems empty until
			// AddNewItem is called.
			FlexClient c = m_server as FlexClient;
            
            List<FlexItem> xymlist;
            if(c != null)
			{
				if(c.Items.TryGetValue(FlexClient.FlexChildType.OPCSystemCommands, out xymlist) == true)
				{
					m_allitems.AddRange(xymlist);
					m_connectionlogger?.WriteInfo(String.Format("Added {0} item(s) to subscription item collection", xymlist));
				}
                if (c.Items.TryGetValue(FlexClient.FlexChildType.OPCSystemObjects, out xymlist) == true)
                {
                    m_allitems.AddRange(xymlist);
                    m_connectionlogger?.WriteInfo(String.Format("Added {0} item(s) to subscription item collection", xymlist));
                }

            }
			
        }
      

        public void OnDataChanged(object sender, List<IDeviceItem> items)
        {
            if (DataChanged != null)
                DataChanged(this, items);
        }

        /// <summary>
        /// Adds each item under its ItemID and skips IDs already present. It returns true whatever
        /// was added.
        /// </summary>
        public bool AddItems(List<IDeviceItem> items)
        {
            foreach (var item in items)
            {
                if (Items.ContainsKey(item.ItemID) == false)
                {
                    Items.Add(item.ItemID, item);
                    if (Items.ContainsKey(item.ItemID) == true)
                    {
						m_connectionlogger.WriteInfo(string.Format("AddItems: Successfully subscribe to item: {0}, value: {1}, timestamp: {2}", item.ItemID,item.Properties.Value, item.Properties.SourceTimestamp));
					}
					else
					{
						m_connectionlogger.WriteInfo(string.Format("AddItems: Could not successfully add item to subscription: {0}", item.ItemID));

                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Enabling hooks Callback into the client's Flex interface. A failure there is logged and
        /// not rethrown, and Enabled is set either way. Passing false only clears Enabled.
        /// </summary>
        public bool Enable(bool enable)
        {
            FlexClient d = m_server as FlexClient;

            if(d != null)
            {
                if(enable == true)
                {
					m_connectionlogger?.WriteImportantInfo("Attempting to set EventCallback for AutomationAPI");
					try
					{
						d.Flex.SetEventCallback(Callback);
						m_connectionlogger?.WriteImportantInfo("Successfully set EventCallback for AutomationAPI");
					}
					catch(Exception ex)
					{
						m_connectionlogger?.WriteImportantInfo(String.Format("An error occured while setting EventCallback for AutomationAPI. Error: {0}" , ex));
					}



					m_connectionlogger?.WriteImportantInfo("Finished setting EventCallback for AutomationAPI");
                }

                    
            }

            Enabled = enable;
            return true;
        }

        public void Refresh()
        {
           
        }

        public bool RemoveItems(List<IDeviceItem> items)
        {
            return true;
        }

        /// <summary>
        /// Resets every subscribed item whose key starts with "OPCSystemObjects" + separator +
        /// "HistoricalSampleResults" and returns those items.
        /// </summary>
        private List<FlexItem> ResetHistoricalSampleResults()
        {
            
            var resetitems = new List<FlexItem>();
            string basekey = (FlexClient.FlexChildType.OPCSystemObjects).ToString() + (m_server as FlexClient).Separator + "HistoricalSampleResults";
            foreach(var xy in Items)
            {
                if(xy.Key.StartsWith(basekey))
                {
                    (xy.Value as FlexItem).ResetValue();
                    resetitems.Add(xy.Value as FlexItem);
                }
            }
            return resetitems;

        }

        /// <summary>
        /// Same as ResetHistoricalSampleResults for the "SampleResults" prefix. Keys under
        /// "HistoricalSampleResults" do not match, because the prefix begins right after the
        /// separator.
        /// </summary>
        private List<FlexItem> ResetSampleResults()
        {

            var resetitems = new List<FlexItem>();
            string basekey = (FlexClient.FlexChildType.OPCSystemObjects).ToString() + (m_server as FlexClient).Separator + "SampleResults";
            foreach (var xy in Items)
            {
                if (xy.Key.StartsWith(basekey))
                {
                    (xy.Value as FlexItem).ResetValue();
                    resetitems.Add(xy.Value as FlexItem);
                }
            }
            return resetitems;

        }
        private List<FlexItem> ResetSystemObjectItems(XName name)
        {
            var resetitems = new List<FlexItem>();
                // The trailing separator keeps sibling names apart. With separator "->" and name
                // "Pack" the key is "OPCSystemObjects->Pack->", which does not match
                // "OPCSystemObjects->PackStatus->...".
                string basekey = String.Format("{0}{1}{2}{1}",FlexClient.FlexChildType.OPCSystemObjects, (m_server as FlexClient).Separator, name);
                
                foreach (var xy in Items)
                {
                    if (xy.Key.StartsWith(basekey) && xy.Value is FlexItem)
                    {
                         (xy.Value as FlexItem).ResetValue();
                         resetitems.Add(xy.Value as FlexItem);
                    }
                }
            return resetitems;
        }

        /// <summary>
        /// Performs a synchronous read for each system-object item; command items are skipped.
        /// Callback queues events with context "SyncRead" on the client through AddEvent, which is
        /// the context GetEvent is asked for here with 5000 as its wait argument. The given list is
        /// returned, and values are updated on the items themselves.
        /// </summary>
        public List<IDeviceItem> ReadItems(List<IDeviceItem> items)
        {

            foreach(var item in items)
            {
                var flexitem = (item as FlexItem).FlexObjectType;
                if(flexitem.Type == FlexClient.FlexChildType.OPCSystemObjects)
                {
					(m_server as FlexClient).Flex.Read("SyncRead", flexitem.Call);
					Event evt = (m_server as FlexClient).GetEvent("SyncRead",5000);
					var readitems = UpdateItems(evt);
				}
            }
          
           
            return items;
        }

        /// <summary>
        /// When enabling, each item is subscribed on the Flex interface with its Call as both
        /// arguments. Enabled is set on each item in both directions, and disabling sends nothing
        /// to the device.
        /// </summary>
        public List<IDeviceItem> EnableItems(List<IDeviceItem> items, bool enable)
        {

            foreach(var item in items)
            {
                var flexitem = (item as FlexItem).FlexObjectType;
                bool val = false;
                if (enable == true)
                    val = (m_server as FlexClient).Flex.Subscribe(flexitem.Call, flexitem.Call);
                    

                item.Enabled = enable;
            }
            return items;
        }

        /// <summary>
        /// Handles one event: it parses the event's inner XML, resets the items under the root
        /// element, then has UpdateItem write the new values starting from the path
        /// "OPCSystemObjects". The returned list is the items reset under the root's key prefix.
        /// </summary>
        private List<IDeviceItem> UpdateItems(Event data)
        {
               var returnitems = new List<FlexItem>();


            XDocument xdoc = XDocument.Parse(data.InnerXml);
            XElement root = (XElement)xdoc.FirstNode;
			if (root == null)
				return returnitems.Cast<IDeviceItem>().ToList();

			returnitems = ResetSystemObjectItems(root.Name);

            UpdateItem(FlexClient.FlexChildType.OPCSystemObjects.ToString(), root);

			return returnitems.Cast<IDeviceItem>().ToList();
        }

        //returns a list of items that have been updated
        private List<FlexItem> UpdateItem(string path, XElement xml)
        {
			m_connectionlogger.WriteInfo(string.Format("UpdateItem: compiledpath: {0}, xmlsection: {1}", path, xml?.ToString()));
            var returnitems = new List<FlexItem>();
            string new_path;
			if (String.IsNullOrEmpty(path))
			{
				new_path = xml.Name.LocalName;
			}
			else
			{
				new_path = path + m_server_separator + xml.Name.LocalName;
			}
            
			var matchingitems = m_allitems
                .Where(i => i.ElementPath.EndsWith(new_path));
			
            // For an element with children, array items match when their path starts with new_path
            // and their Element is this element. Other items match when their path ends with
            // new_path. Matched items receive the whole subtree, and the children are only visited
            // when nothing matched at this level.
            if(xml.HasElements)// need to find items defined with matching path AND EXIST in ServerItems collection, return back all items updated
            {
                // return all matching items LIKE OLD DRIVER
                IEnumerable<FlexItem> fullmatch = m_allitems.Where((FlexItem i) => i.IsArray ? (i.ElementPath.StartsWith(new_path) && i.Element == xml.Name.LocalName) : i.ElementPath.EndsWith(new_path));
                foreach (FlexItem newitem in fullmatch)
                {
                    newitem.SetValue(xml);
                    if (Items.ContainsKey(newitem.ItemID))
                    {
                        returnitems.Add(newitem);
                    }
                    else
                    {
                        m_connectionlogger.WriteInfo("Items does not contain key \"" + newitem.ItemID + "\"");
                    }
                }


				if (fullmatch.Count() == 0)
				{
					foreach (var childel in xml.Elements())
					{
						var childreturns = UpdateItem(new_path, childel);
						returnitems.AddRange(childreturns);
					}
				}



			}
			else// this is an item to end
			{
				IEnumerable<FlexItem> endmatchingitems = matchingitems;

				// Falls back to the client's FlexItemLookUp for leaves that no item in m_allitems
				// covers. Items found there get values but are returned only if they are also in
				// Items.
				if (endmatchingitems.Count() == 0 && (m_server as FlexClient) != null)
				{
					m_connectionlogger.WriteInfo("Subscription item collection did not contain key \"" + new_path + "\"");
					m_connectionlogger.WriteInfo("Attempting to check FlexItemLookUp collection " );
					endmatchingitems = (m_server as FlexClient).FlexItemLookUp.Values.Where(i => i.ElementPath.EndsWith(new_path));
				}
				if (endmatchingitems.Any())
				{
					m_connectionlogger.WriteInfo(string.Format("Found {0} item(s) with path that ends with \"{1}\"", endmatchingitems.Count(), new_path));
				}
				else
				{
					m_connectionlogger.WriteInfo("Did not contain any items with path that ends with \"" + new_path + "\"");
				}
				foreach (FlexItem newitem in endmatchingitems)
                {
                    newitem.SetValue(xml);
                    if (Items.ContainsKey(newitem.ItemID))
                    {
                        returnitems.Add(newitem);
                    }
                    else
                    {
                        m_connectionlogger.WriteInfo("Items does not contain key \"" + newitem.ItemID + "\"");
                    }
                }

				//if item is Array and did not end with match , check for arrays
				if (endmatchingitems.Count() == 0)
				{
					IEnumerable<FlexItem> arraymatchingitems = m_allitems
					   .Where(i => i.IsArray ? (i.ElementPath.StartsWith(new_path) && i.Element == xml.Name.LocalName) : i.ElementPath.EndsWith(new_path));

					foreach (FlexItem newitem in arraymatchingitems)
					{
						newitem.SetValue(xml);
						if (Items.ContainsKey(newitem.ItemID))
						{
							returnitems.Add(newitem);
						}
						else
						{
							m_connectionlogger.WriteInfo("Items does not contain array key \"" + newitem.ItemID + "\"");
						}
					}
				}
			}
           

            return returnitems;
        }

		/// <summary>
		/// Raises DataChanged with the given items, for callers that need listeners to see values
		/// without a new event.
		/// </summary>
		public void ForceDataChanged(List<IDeviceItem> items)
		{
			if (DataChanged != null)
				DataChanged(this, items);
		}

        private void Callback(string context, string content)
        {
            lock(m_callbacklock)
            {
                m_connectionlogger.WriteInfo("Subscription Callback: Context: " + context + ", Event: " + content);
                // Drops any text before the first '<', so "abc<Event/>" becomes "<Event/>".
                // Content without a '<' makes Remove throw.
                if(content[0] != '<')
                {
                    content = content.Remove(0,content.IndexOf('<'));
                }
                Event ret;
                Exception ex;
                bool parseret = Parsers.TryParseXML<Event>(content, out ret, out ex);
                if(parseret)
				{
					// Events with these contexts are handed to the client's queue and not applied
					// here. All other parsed events update items and raise DataChanged under the
					// lock.
					if (ret.Context == FlexClient.FlexChildType.OPCSystemCommands.ToString()
					  || ret.Context == FlexClient.FlexChildType.OPCSystemObjects.ToString()
					  || ret.Context == "SyncRead")
					{
						m_connectionlogger.WriteInfo("Adding Event to Event Queue: Context: " + ret.Context);

                        (m_server as FlexClient).AddEvent(ret);
                        return;
                    }
                    
                {
                    var changeditems = UpdateItems(ret);
                    OnDataChanged(this, changeditems);
                }
                }

                else
                {
                    m_connectionlogger.WriteError(String.Format("Unable to Deserialize FlexEvent string: {0}", ex));
                    m_connectionlogger.WriteError(content);
				}

                
            }
                

           
        }

        /// <summary>
        /// A null list is ignored, and each item goes through AddNewItem.
        /// </summary>
        public void AddNewItems(List<FlexItem> items)
        {
            if (items == null)
                return;

            foreach (var item in items)
            {
                AddNewItem(item);
            }
        }

        /// <summary>
        /// Adds the item to the set UpdateItem matches against, skipping null and items already
        /// present. It does not add the item to Items, so the item's values update without it
        /// appearing in returned lists.
        /// </summary>
        public void AddNewItem(FlexItem item)
        {
            if (item == null)
                return;
            // need to also check for expected number of items 

            if(!m_allitems.Contains(item))
            {
                m_allitems.Add(item);
            }
        }
    }
}
