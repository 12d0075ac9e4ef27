/*
 * Defines typed settings objects for a program's configuration file, built on System.Configuration
 * so the framework reads and writes them as XML. Three sections hold flat values: service startup,
 * a large set of program options, and mail settings. Each property reads and writes the base
 * class's named property store. Two collections hold the repeated entries: text replacement pairs,
 * and file or server records with lookup helpers. The options section can also be built from an
 * XML string and turned back into XML text, so its whole state can travel as one string.
 */
using System;
using System.Linq;
using System.Configuration;
using System.Xml;

namespace ConfigurationClasses
{
    /// <summary>
    /// Section for service startup settings. Each property is declared by its attribute, and the
    /// framework checks IsRequired and fills DefaultValue when it loads the section.
    /// </summary>
    public class ServiceConfiguration : ConfigurationSection
    {
        /// <summary>
        /// Required with no default, so the section must supply this attribute when it is read from
        /// configuration.
        /// </summary>
        [ConfigurationProperty("ExpertPath",IsRequired=true)]
        public string ExpertPath
        {
            // The base indexer returns the stored value as object, and the cast gives it the
            // property's declared type; every property in this document follows this pattern.
            get { return (string)this["ExpertPath"]; }
            set { this["ExpertPath"] = value; }
        }

        /// <summary>
        /// Optional and with no DefaultValue, unlike the two properties after it.
        /// </summary>
        [ConfigurationProperty("SaveFile", IsRequired = false )]
        public string SaveFile
        {
            get { return (string)this["SaveFile"]; }
            set { this["SaveFile"] = value; }
        }
        /// <summary>
        /// Marked required but given a default of true; the framework uses that default when it
        /// fills in the value.
        /// </summary>
        [ConfigurationProperty("RestartExpert", IsRequired = true,DefaultValue=true)]
        public bool RestartExpert
        {
            get { return (bool)this["RestartExpert"]; }
            set { this["RestartExpert"] = value; }
        }
        /// <summary>
        /// Defaults to 10. Its unit is not set here; it depends on whoever reads the value.
        /// </summary>
        [ConfigurationProperty("RestartTime", IsRequired = true, DefaultValue = 10)]
        public int RestartTime
        {
            get { return (int)this["RestartTime"]; }
            set { this["RestartTime"] = value; }
        }
    }
    /// <summary>
    /// One replacement pair. Both attributes are optional, so an entry may carry only one side or
    /// neither side.
    /// </summary>
    public class ReplaceText : ConfigurationElement
    {
        [ConfigurationProperty("Replace", IsRequired = false)]
        public string Replace
        {
            get { return (string)this["Replace"]; }
            set { this["Replace"] = value; }
        }

        [ConfigurationProperty("With", IsRequired = false)]
        public string With
        {
            get { return (string)this["With"]; }
            set { this["With"] = value; }
        }
        /// <summary>
        /// Joins the two strings with no separator, so different pairs can give the same result:
        /// Replace "ab" with With "c" and Replace "a" with With "bc" both give "abc". C# string
        /// concatenation treats a null side as empty.
        /// </summary>
        public string UniqueID
        {
            get
            {
                return Replace + With;
            }
        }
        /// <summary>
        /// True only when both Replace and With are null or empty. A pair with just one side set is
        /// not Empty.
        /// </summary>
        public bool Empty
        {
            get
            {
                return string.IsNullOrEmpty(Replace) && string.IsNullOrEmpty(With);
            }
        }
    }

    /// <summary>
    /// Collection of ReplaceText entries, stored under the framework's element collection. When the
    /// collection is read from XML, each child entry is created through CreateNewElement, and each
    /// key comes from GetElementKey.
    /// </summary>
    public class TextReplacement : ConfigurationElementCollection
    {
        public TextReplacement()
        { }
        /// <summary>
        /// Replaces the entry at a position in place. Any existing element there is removed first,
        /// and the new value is then added at the same index, so the count stays the same.
        /// </summary>
        [ConfigurationProperty("ReplaceText", IsRequired = false)]
        public new ReplaceText this[int index]
        {
            get { return (ReplaceText)BaseGet(index); }
            set
            {
                // Without this removal, BaseAdd at the index would insert beside the old entry
                // instead of replacing it.
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }

        }

       /// <summary>
       /// Appends the element. Its key is the element object itself, as GetElementKey returns it.
       /// </summary>
       public void Add(ReplaceText replacetext)
        {
            BaseAdd(replacetext);
        }

        public void Clear()
        {
            BaseClear();
        }


        /// <summary>
        /// The framework calls this for each child it reads, so every entry loaded from XML is a
        /// ReplaceText.
        /// </summary>
        protected override ConfigurationElement CreateNewElement()
        {
            return new ReplaceText();
        }

        /// <summary>
        /// The key is the element itself rather than one of its string properties.
        /// BaseRemove(element) and BaseIndexOf work through this key.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return (ReplaceText)element;
        }

        /// <summary>
        /// Removes by key, which is the element object, because GetElementKey uses the element as
        /// the key.
        /// </summary>
        public void Remove(ReplaceText serviceConfig)
        {
            BaseRemove(serviceConfig);
        }

        /// <summary>
        /// Removes by position. The entries after it move down by one.
        /// </summary>
        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }

        public void Remove(String name)
        {
            BaseRemove(name);
        }

        /// <summary>
        /// Looks for an overlap, not an exact pair. The method returns true if any entry has the
        /// same Replace or the same With. For example, an entry {"a","b"} matches a candidate
        /// {"x","b"} because the With values match. The test is case-sensitive, and two null values
        /// count as equal.
        /// </summary>
        public Boolean Contains(ReplaceText rt)
        {
              foreach (ReplaceText sc in this)
               {
                   if (sc.Replace == rt.Replace || sc.With ==rt.With)
                       return true;
               }
                return false;
        }
        /// <summary>
        /// Inserts a copy rather than the caller's object. Only Replace and With are copied into a
        /// new element, so later changes to rt do not reach the collection. In the shown code it
        /// returns true every time.
        /// </summary>
        public Boolean Insert(int iIndex, ReplaceText rt)
        {
            ReplaceText sc = new ReplaceText();
            sc.Replace = rt.Replace;
            sc.With = rt.With;

            BaseAdd(iIndex, sc);
            return true;
        }
    }

    /// <summary>
    /// One file or server record. All of its attributes are optional, so any of them may be unset
    /// when it is read back.
    /// </summary>
    public class FileName : ConfigurationElement
    {
        [ConfigurationProperty("File", IsRequired = false)]
        public string File
        {
            get { return (string)this["File"]; }
            set { this["File"] = value; }
        }

        [ConfigurationProperty("URL", IsRequired = false)]
        public string URL
        {
            get { return (string)this["URL"]; }
            set { this["URL"] = value; }
        }

        [ConfigurationProperty("ServiceName", IsRequired = false)]
        public string ServiceName
        {
            get { return (string)this["ServiceName"]; }
            set { this["ServiceName"] = value; }
        }
        [ConfigurationProperty("ServiceDirectory", IsRequired = false)]
        public string ServiceDirectory
        {
            get { return (string)this["ServiceDirectory"]; }
            set { this["ServiceDirectory"] = value; }
        }
        /// <summary>
        /// Has no DefaultValue, unlike AutoStart below, which states its default of false.
        /// </summary>
        [ConfigurationProperty("InstalledAsService", IsRequired = false)]
        public bool InstalledAsService
        {
            get { return (bool)this["InstalledAsService"]; }
            set { this["InstalledAsService"] = value; }
        }
        [ConfigurationProperty("AutoStart", IsRequired = false,DefaultValue=false)]
        public bool AutoStart
        {
            get { return (bool)this["AutoStart"]; }
            set { this["AutoStart"] = value; }
        }
        
        [ConfigurationProperty("ServerType", IsRequired = false)]
        public string ServerType
        {
            get { return (string)this["ServerType"]; }
            set { this["ServerType"] = value; }
        }

    }

    /// <summary>
    /// Collection of FileName records. It is keyed the same way as TextReplacement, and it adds
    /// lookups by file path and by URL.
    /// </summary>
    public class SaveFiles : ConfigurationElementCollection
    {
        public SaveFiles()
        { }
        /// <summary>
        /// Replaces in place, as the TextReplacement indexer does. The old element at the index is
        /// removed before the new one is added there.
        /// </summary>
        [ConfigurationProperty("FileName", IsRequired = false)]
        public new FileName this[int index]
        {
            get { return (FileName)BaseGet(index); }
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }

        }

        public void Add(FileName Filename)
        {
            BaseAdd(Filename);
        }
        /// <summary>
        /// Wraps a bare path in a new FileName that has only File set. Its URL and the other
        /// properties are left unset.
        /// </summary>
        public void Add(string Filename)
        {
            FileName fn = new FileName();
            fn.File = Filename;
            BaseAdd(fn);
        }

        /// <summary>
        /// Removes every entry through the base collection.
        /// </summary>
        public void Clear()
        {
            BaseClear();
        }


        /// <summary>
        /// Each child read from XML becomes a FileName.
        /// </summary>
        protected override ConfigurationElement CreateNewElement()
        {
            return new FileName();
        }

        /// <summary>
        /// The key is the record itself, so BaseRemove and BaseIndexOf find entries through the
        /// element object.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return (FileName)element;
        }

        public void Remove(FileName serviceConfig)
        {
            BaseRemove(serviceConfig);
        }

        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }

        public void Remove(String name)
        {
            BaseRemove(name);
        }

        /// <summary>
        /// Returns true as soon as an entry's File equals spath exactly, or its URL equals spath
        /// ignoring case. The URL test lowercases both sides, so it needs both sc.URL and spath to
        /// be non-null for every entry reached where File did not match.
        /// </summary>
        public Boolean Contains(string spath)
        {
              foreach (FileName sc in this)
               {
                   // The File test is checked first, and || short-circuits, so URL is not read for
                   // an entry whose File already matches.
                   if (sc.File == spath || sc.URL.ToLower()==spath.ToLower())
                       return true;
               }
                return false;
        }
        public FileName GetServer(string url)
        {
            foreach (FileName sc in this)
            {
                if (sc.URL.ToLower() == url.ToLower())
                    return sc;
            }
            return null;
        }
        /// <summary>
        /// Matches on File only, exactly and case-sensitively. It takes the first match's position
        /// from BaseIndexOf and returns -1 when no entry has that path.
        /// </summary>
        public int IndexOf(string sName)
        {
            foreach (FileName sc in this)
            {
                if (sc.File  == sName)
                    return BaseIndexOf(sc);
            }
            return -1;            
        }
        /// <summary>
        /// Builds a new record holding only the path and inserts it at iIndex, moving the later
        /// entries down. In the shown code it returns true every time.
        /// </summary>
        public Boolean Insert(int iIndex, string sname)
        {
            FileName sc = new FileName();
            sc.File = sname;

            BaseAdd(iIndex, sc);
            return true;
        }
    }

    /// <summary>
    /// The main options section. Most of its members are flat values with defaults, plus one nested
    /// TextReplacement collection. It can be loaded from the configuration file or from a raw XML
    /// string.
    /// </summary>
    public class OptionsConfiguration : ConfigurationSection
    {
        /// <summary>
        /// The parameterless constructor lets the configuration system create the section when it
        /// loads the file.
        /// </summary>
        public OptionsConfiguration() { }
        /// <summary>
        /// Fills the section from an XML fragment instead of the configuration file. The string is
        /// wrapped in a StringReader and an XmlReader and passed to DeserializeSection, which reads
        /// the attributes and the nested collection.
        /// </summary>
        public OptionsConfiguration(string xmloptions)
        {
            string xml = xmloptions;
            // Both readers are disposed in turn when the using blocks end, after deserialization
            // finishes.
            using (System.IO.StringReader stringReader = new System.IO.StringReader(xml))
            using (XmlReader xmlReader = XmlReader.Create(stringReader))                       
                {
                    this.DeserializeSection(xmlReader);
                }
        }

        /// <summary>
        /// Produces this section as XML text with "OptionsConfiguration" as its element name. The
        /// section is passed as its own parent, and ConfigurationSaveMode.Modified sets which
        /// values are written. The string constructor takes XML text, which lets options be moved
        /// as a string.
        /// </summary>
        public string GetRawXml()
        {
            string result = this.SerializeSection(this, "OptionsConfiguration", ConfigurationSaveMode.Modified);
            return result;
        }
        /// <summary>
        /// The nested replacement list. The ConfigurationCollection attribute tells the framework
        /// which collection type to build for this child element.
        /// </summary>
        [ConfigurationProperty("TextReplacement", IsRequired = false)]
        [ConfigurationCollection(typeof(TextReplacement))]
        public TextReplacement TextReplacement
        {
            get { return (TextReplacement)this["TextReplacement"]; }
            set { this["TextReplacement"] = value; }
        }

        /// <summary>
        /// The default is given as the string "true". The configuration property machinery converts
        /// a string default to the property's type, bool, as it does for the next two flags.
        /// </summary>
        [ConfigurationProperty("SaveToHTML", IsRequired = false, DefaultValue ="true")]
        public bool SaveToHTML
        {
            get { return (bool)this["SaveToHTML"]; }
            set { this["SaveToHTML"] = value; }
        }

        [ConfigurationProperty("CompareXML", IsRequired = false, DefaultValue ="false")]
        public bool CompareXML
        {
            get { return (bool)this["CompareXML"]; }
            set { this["CompareXML"] = value; }
        }

        [ConfigurationProperty("CompareBaseLine", IsRequired = false, DefaultValue="false")]
        public bool CompareBaseLine
        {
            get { return (bool)this["CompareBaseLine"]; }
            set { this["CompareBaseLine"] = value; }
        }

        [ConfigurationProperty("CompareXMLPath", IsRequired = false, DefaultValue = "")]
        public string CompareXMLPath
        {
            get { return (string)this["CompareXMLPath"]; }
            set { this["CompareXMLPath"] = value; }
        }

        /// <summary>
        /// The default is declared as null, unlike the empty-string defaults on the other optional
        /// string options.
        /// </summary>
        [ConfigurationProperty("SnapshotComputers", IsRequired = false, DefaultValue = null)]
        public string SnapshotComputers
        {
            get { return (string)this["SnapshotComputers"]; }
            set { this["SnapshotComputers"] = value; }
        }

        [ConfigurationProperty("LoggingChoice", IsRequired = false, DefaultValue = "Error")]
        public string LoggingChoice
        {
            get { return (string)this["LoggingChoice"]; }
            set { this["LoggingChoice"] = value; }
        }

        /// <summary>
        /// The default is one string of four names separated by commas and spaces. This class
        /// stores it as a single string and does not split it.
        /// </summary>
        [ConfigurationProperty("ServerView", IsRequired = false, DefaultValue = "DA, CSV, UA, MQTT")]
        public string ServerView
        {
            get { return (string)this["ServerView"]; }
            set { this["ServerView"] = value; }
        }

        [ConfigurationProperty("UAServerBrowseType", IsRequired = false, DefaultValue = "Objects")]     
        public string UAServerBrowseType
        {
            get { return (string)this["UAServerBrowseType"]; }
            set { this["UAServerBrowseType"] = value; }
        }

        [ConfigurationProperty("UseNewBridging", IsRequired = false, DefaultValue = true)]     
        public bool UseNewBridging
        {
            get { return (bool)this["UseNewBridging"]; }
            set { this["UseNewBridging"] = value; }
        }
        [ConfigurationProperty("UseNewArchiving", IsRequired = false, DefaultValue = true)]
        public bool UseNewArchiving
        {
            get { return (bool)this["UseNewArchiving"]; }
            set { this["UseNewArchiving"] = value; }
        }
        
        [ConfigurationProperty("RunStartSequence", IsRequired = false, DefaultValue = false)]
        public bool RunStartSequence
        {
            get { return (bool)this["RunStartSequence"]; }
            set { this["RunStartSequence"] = value; }
        }

        [ConfigurationProperty("WriteOnlyToWriteable", IsRequired = false, DefaultValue = true)]
        public bool WriteOnlyToWriteable
        {
            get { return (bool)this["WriteOnlyToWriteable"]; }
            set { this["WriteOnlyToWriteable"] = value; }
        }

        [ConfigurationProperty("InitiateCSVLogging", IsRequired = false, DefaultValue = false)]
        public bool InitiateCSVLogging
        {
            get { return (bool)this["InitiateCSVLogging"]; }
            set { this["InitiateCSVLogging"] = value; }
        }

        [ConfigurationProperty("GetItemPropertiesOnBrowse", IsRequired = false, DefaultValue = false)]
        public bool GetItemPropertiesOnBrowse
        {
            get { return (bool)this["GetItemPropertiesOnBrowse"]; }
            set { this["GetItemPropertiesOnBrowse"] = value; }
        }

        [ConfigurationProperty("OPCBrowse20", IsRequired = false, DefaultValue = false)]
        public bool OPCBrowse20
        {
            get { return (bool)this["OPCBrowse20"]; }
            set { this["OPCBrowse20"] = value; }
        }

        [ConfigurationProperty("UAServerUADA", IsRequired = false, DefaultValue = true)]
        public bool UAServerUADA
        {
            get { return (bool)this["UAServerUADA"]; }
            set { this["UAServerUADA"] = value; }
        }

        [ConfigurationProperty("UAServerUAHA", IsRequired = false, DefaultValue = true)]
        public bool UAServerUAHA
        {
            get { return (bool)this["UAServerUAHA"]; }
            set { this["UAServerUAHA"] = value; }
        }

        [ConfigurationProperty("CheckPublishError", IsRequired = false, DefaultValue = false)]
        public bool CheckPublishError
        {
            get { return (bool)this["CheckPublishError"]; }
            set { this["CheckPublishError"] = value; }
        }

        [ConfigurationProperty("GroupEnable", IsRequired = false, DefaultValue = true)]
        public bool GroupEnable
        {
            get { return (bool)this["GroupEnable"]; }
            set { this["GroupEnable"] = value; }
        }

        [ConfigurationProperty("ACAlarmLocation", IsRequired = false, DefaultValue = "")]
        public string ACAlarmLocation
        {
            get { return (string)this["ACAlarmLocation"]; }
            set { this["ACAlarmLocation"] = value; }
        }

        [ConfigurationProperty("ACAlarm", IsRequired = false, DefaultValue = false)]
        public bool ACAlarm
        {
            get { return (bool)this["ACAlarm"]; }
            set { this["ACAlarm"] = value; }
        }

        /// <summary>
        /// Integer options such as this one take plain int defaults. Their units are not set in
        /// this class; they depend on the code that reads them.
        /// </summary>
        [ConfigurationProperty("SubscriptionRate", IsRequired = false, DefaultValue = 1000)]
        public int SubscriptionRate
        {
            get { return (int)this["SubscriptionRate"]; }
            set { this["SubscriptionRate"] = value; }
        }

        /// <summary>
        /// Defaults to 9. This is a count, where the neighbouring integers hold rates and times.
        /// </summary>
        [ConfigurationProperty("PreviousProjects", IsRequired=false,DefaultValue=9)]
        public int PreviousProjects
        {
            get { return (int)this["PreviousProjects"]; }
            set { this["PreviousProjects"] = value; }
        }
        [ConfigurationProperty("NetworkCheckRate", IsRequired = false, DefaultValue = 1000)]
        public int NetworkCheckRate
        {
            get { return (int)this["NetworkCheckRate"]; }
            set { this["NetworkCheckRate"] = value; }
        }
        [ConfigurationProperty("NetworkTimeout", IsRequired = false, DefaultValue = 1000)]
        public int NetworkTimeout
        {
            get { return (int)this["NetworkTimeout"]; }
            set { this["NetworkTimeout"] = value; }
        }
        /// <summary>
        /// Defaults to 3. It sits with the network check rate and timeout options above it.
        /// </summary>
        [ConfigurationProperty("NetworkFailures", IsRequired = false, DefaultValue=3)]
        public int NetworkFailures
        {
            get { return (int)this["NetworkFailures"]; }
            set { this["NetworkFailures"] = value; }
        }
        [ConfigurationProperty("ServerSleepRate", IsRequired = false, DefaultValue= 5000)]
        public int ServerSleepRate
        {
            get { return (int)this["ServerSleepRate"]; }
            set { this["ServerSleepRate"] = value; }
        }
        [ConfigurationProperty("VerifyOnWrite", IsRequired = false, DefaultValue = false)]
        public bool VerifyOnWrite
        {
            get { return (bool)this["VerifyOnWrite"]; }
            set { this["VerifyOnWrite"] = value; }
        }
        [ConfigurationProperty("VerifyWriteTime", IsRequired = false, DefaultValue = 3)]
        public int VerifyWriteTime
        {
            get { return (int)this["VerifyWriteTime"]; }
            set { this["VerifyWriteTime"] = value; }
        }
        [ConfigurationProperty("ServerRespondRate", IsRequired = false, DefaultValue = 2000)]
        public int ServerRespondRate
        {
            get { return (int)this["ServerRespondRate"]; }
            set { this["ServerRespondRate"] = value; }
        }
        [ConfigurationProperty("ExcelShowDetails", IsRequired = false, DefaultValue = true)]
        public bool ExcelShowDetails
        {
            get { return (bool)this["ExcelShowDetails"]; }
            set { this["ExcelShowDetails"] = value; }
        }
        [ConfigurationProperty("ExcelDismissInterrupt", IsRequired = false, DefaultValue = false)]
        public bool ExcelDismissInterrupt
        {
            get { return (bool)this["ExcelDismissInterrupt"]; }
            set { this["ExcelDismissInterrupt"] = value; }
        }
        [ConfigurationProperty("ExcelDismissInterruptWaitTime", IsRequired = false, DefaultValue = 1)]
        public int ExcelDismissInterruptWaitTime
        {
            get { return (int)this["ExcelDismissInterruptWaitTime"]; }
            set { this["ExcelDismissInterruptWaitTime"] = value; }
        }

        /// <summary>
        /// A flag that sits alongside ExcelCultureChoice, which holds an integer default that this
        /// class does not interpret.
        /// </summary>
        [ConfigurationProperty("ExcelCulture", IsRequired = false, DefaultValue = false)]
        public bool ExcelCulture
        {
            get { return (bool)this["ExcelCulture"]; }
            set { this["ExcelCulture"] = value; }
        }

        [ConfigurationProperty("ExcelCultureChoice", IsRequired = false, DefaultValue = 1033)]
        public int ExcelCultureChoice
        {
            get { return (int)this["ExcelCultureChoice"]; }
            set { this["ExcelCultureChoice"] = value; }
        }

        /// <summary>
        /// The separator and the decimal mark are stored as separate strings, with defaults of ","
        /// and ".".
        /// </summary>
        [ConfigurationProperty("ExcelSeparator", IsRequired = false, DefaultValue = ",")]
        public string ExcelSeparator
        {
            get { return (string)this["ExcelSeparator"]; }
            set { this["ExcelSeparator"] = value; }
        }

        [ConfigurationProperty("ExcelDecimal", IsRequired = false, DefaultValue = ".")]
        public string ExcelDecimal
        {
            get { return (string)this["ExcelDecimal"]; }
            set { this["ExcelDecimal"] = value; }
        }

        [ConfigurationProperty("EnableLogging", IsRequired = false, DefaultValue = true)]
        public bool EnableLogging
        {
            get { return (bool)this["EnableLogging"]; }
            set { this["EnableLogging"] = value; }
        }

        [ConfigurationProperty("CSVLogging", IsRequired = false, DefaultValue = true)]
        public bool CSVLogging
        {
            get { return (bool)this["CSVLogging"]; }
            set { this["CSVLogging"] = value; }
        }
        [ConfigurationProperty("ShowPreviousProjects", IsRequired = false, DefaultValue = true)]
        public bool ShowPreviousProjects
        {
            get { return (bool)this["ShowPreviousProjects"]; }
            set { this["ShowPreviousProjects"] = value; }
        }
        [ConfigurationProperty("AutoOpenProject", IsRequired = false, DefaultValue= true)]
        public bool AutoOpenProject
        {
            get { return (bool)this["AutoOpenProject"]; }
            set { this["AutoOpenProject"] = value; }
        }
        [ConfigurationProperty("WindowRefreshRate", IsRequired =false, DefaultValue = 100)]
        public int WindowRefreshRate
        {
            get { return (int)this["WindowRefreshRate"]; }
            set { this["WindowRefreshRate"] = value; }
        }
        /// <summary>
        /// The property name and the attribute name are spelled the same way. Renaming either one
        /// would break the link to values already saved under "IsToolBarVisable".
        /// </summary>
        [ConfigurationProperty("IsToolBarVisable", IsRequired = false, DefaultValue = true)]
        public bool IsToolBarVisable
        {
            get { return (bool)this["IsToolBarVisable"]; }
            set { this["IsToolBarVisable"] = value; }
        }
        [ConfigurationProperty("AutoReconnectServer", IsRequired = false, DefaultValue = true)]
        public bool AutoReconnectServer
        {
            get { return (bool)this["AutoReconnectServer"]; }
            set { this["AutoReconnectServer"] = value; }
        }
        [ConfigurationProperty("ReconnectTime", IsRequired = false, DefaultValue = 10)]
        public int ReconnectTime
        {
            get { return (int)this["ReconnectTime"]; }
            set { this["ReconnectTime"] = value; }
        }
        [ConfigurationProperty("ServerCallbackReconnect", IsRequired = false, DefaultValue = true)]
        public bool ServerCallbackReconnect
        {
            get { return (bool)this["ServerCallbackReconnect"]; }
            set { this["ServerCallbackReconnect"] = value; }
        }

        /// <summary>
        /// Defaults to 120. It pairs with the ServerCallbackReconnect flag above it, as
        /// ReconnectTime pairs with AutoReconnectServer.
        /// </summary>
        [ConfigurationProperty("ServerCallbackReconnectTime", IsRequired = false, DefaultValue = 120)]
        public int ServerCallbackReconnectTime
        {
            get { return (int)this["ServerCallbackReconnectTime"]; }
            set { this["ServerCallbackReconnectTime"] = value; }
        }
        [ConfigurationProperty("ServerMonitor", IsRequired = false, DefaultValue = true)]
        public bool ServerMonitor
        {
            get { return (bool)this["ServerMonitor"]; }
            set { this["ServerMonitor"] = value; }
        }
        [ConfigurationProperty("PollServer", IsRequired = false, DefaultValue = false)]
        public bool PollServer
        {
            get { return (bool)this["PollServer"]; }
            set { this["PollServer"] = value; }
        }
        [ConfigurationProperty("InitialSyncRead", IsRequired = false, DefaultValue = false)]
        public bool InitialSyncRead
        {
            get { return (bool)this["InitialSyncRead"]; }
            set { this["InitialSyncRead"] = value; }
        }
        [ConfigurationProperty("NetworkMonitor", IsRequired = false, DefaultValue = false)]
        public bool NetworkMonitor
        {
            get { return (bool)this["NetworkMonitor"]; }
            set { this["NetworkMonitor"] = value; }
        }
        [ConfigurationProperty("WarnDataTypes", IsRequired = false, DefaultValue = false)]
        public bool WarnDataTypes
        {
            get { return (bool)this["WarnDataTypes"]; }
            set { this["WarnDataTypes"] = value; }
        }
        [ConfigurationProperty("ServiceChecked", IsRequired = false, DefaultValue = false)]
        public bool ServiceChecked
        {
            get { return (bool)this["ServiceChecked"]; }
            set { this["ServiceChecked"] = value; }
        }

        [ConfigurationProperty("DontCheckServiceErrors", IsRequired = false, DefaultValue = false)]
        public bool DontCheckServiceErrors
        {
            get { return (bool)this["DontCheckServiceErrors"]; }
            set { this["DontCheckServiceErrors"] = value; }
        }
        
        /// <summary>
        /// A string option with the default "Auto". This class does not limit which strings are
        /// accepted.
        /// </summary>
        [ConfigurationProperty("NetServerConnectionType", IsRequired = false, DefaultValue="Auto")]
        public string NetServerConnectionType
        {
            get { return (string)this["NetServerConnectionType"]; }
            set { this["NetServerConnectionType"] = value; }
        }
    }

    /// <summary>
    /// Section for outgoing mail settings. Every property is optional and has a default, so a
    /// missing section or missing attribute still yields values.
    /// </summary>
    public class EmailSettingsConfiguration : ConfigurationSection
    {
        public EmailSettingsConfiguration() { }

        [ConfigurationProperty("ServerHost", IsRequired = false, DefaultValue = "smtp.gmail.com")]
        public string ServerHost
        {
            get { return (string)this["ServerHost"]; }
            set { this["ServerHost"] = value; }
        }

        /// <summary>
        /// An int with the default 587. No range check is applied here.
        /// </summary>
        [ConfigurationProperty("EmailPort", IsRequired = false, DefaultValue = 587)]
        public int EmailPort
        {
            get { return (int)this["EmailPort"]; }
            set { this["EmailPort"] = value; }
        }

        [ConfigurationProperty("SendTo", IsRequired = false, DefaultValue = "")]
        public string SendTo
        {
            get { return (string)this["SendTo"]; }
            set { this["SendTo"] = value; }
        }

        [ConfigurationProperty("CC", IsRequired = false, DefaultValue = "")]
        public string CC
        {
            get { return (string)this["CC"]; }
            set { this["CC"] = value; }
        }

        /// <summary>
        /// The default subject contains an angle-bracket token. This class stores it as it is and
        /// replaces nothing.
        /// </summary>
        [ConfigurationProperty("Subject", IsRequired = false, DefaultValue = "<Alias.Name> notification from OPC Expert")]
        public string Subject
        {
            get { return (string)this["Subject"]; }
            set { this["Subject"] = value; }
        }

        [ConfigurationProperty("MessageBody", IsRequired = false, DefaultValue = "")]
        public string MessageBody
        {
            get { return (string)this["MessageBody"]; }
            set { this["MessageBody"] = value; }
        }

        [ConfigurationProperty("SendFrom", IsRequired = false, DefaultValue = "notifier@mail.example")]
        public string SendFrom
        {
            get { return (string)this["SendFrom"]; }
            set { this["SendFrom"] = value; }
        }

        /// <summary>
        /// Credentials, SSL and Authentication are separate flags, and each defaults to true.
        /// </summary>
        [ConfigurationProperty("Credentials", IsRequired = false, DefaultValue = true)]
        public bool Credentials
        {
            get { return (bool)this["Credentials"]; }
            set { this["Credentials"] = value; }
        }

        [ConfigurationProperty("SSL", IsRequired = false, DefaultValue = true)]
        public bool SSL
        {
            get { return (bool)this["SSL"]; }
            set { this["SSL"] = value; }
        }

        [ConfigurationProperty("Authentication", IsRequired = false, DefaultValue = true)]
        public bool Authentication
        {
            get { return (bool)this["Authentication"]; }
            set { this["Authentication"] = value; }
        }

        /// <summary>
        /// Stored and returned through the same property indexer as every other value in this
        /// section, with no transformation in this class.
        /// </summary>
        [ConfigurationProperty("SendFromPass", IsRequired = false, DefaultValue = "<password>")]
        public string SendFromPass
        {
            get { return (string)this["SendFromPass"]; }
            set { this["SendFromPass"] = value; }
        }

    } 
}
