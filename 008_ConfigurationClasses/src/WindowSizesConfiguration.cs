/*
 * Declares a configuration section of window and layout settings: one flag plus integer widths,
 * heights, splitter positions and form coordinates. Each value is read from and written to an
 * attribute of the section's element in a .NET configuration file. Every property is a thin
 * wrapper over the ConfigurationSection indexer, keyed by the same string given in its
 * ConfigurationProperty attribute. The runtime parses the values, applies the defaults and reports
 * bad input, while this class only casts. Callers obtain the section from the configuration system
 * and, to persist changes, set properties and then save the owning Configuration object.
 */
#pragma warning disable CS1591   // disable the warning "Missing XML comment for publicly visible type or member"


using System.Configuration;


namespace ConfigurationClasses
{
    /// <summary>
    /// The section must be declared in the configSections part of the configuration file with a
    /// type name that resolves to this class before the configuration system can build it.
    /// </summary>
    public class WindowSizesConfiguration: ConfigurationSection
    {
        /// <summary>
        /// Because IsRequired is false, a missing attribute is not an error and the getter returns
        /// the DefaultValue. The property type, bool here, decides how the attribute text is
        /// parsed, so text that is not a boolean fails when the section loads, not at the cast
        /// below.
        /// </summary>
        [ConfigurationProperty("ShowAnimatedWindow", IsRequired = false, DefaultValue = false)]
        public bool ShowAnimatedWindow
        {
            // The cast unboxes a value the configuration system already stored with the declared
            // property type. Changing a property's type therefore means changing its attribute
            // default and this cast together.
            get { return (bool)this["ShowAnimatedWindow"]; }
            // Assigning through the indexer throws when the section is read-only, as it is when
            // fetched through ConfigurationManager.GetSection, and the new value reaches the file
            // only after Configuration.Save.
            set { this["ShowAnimatedWindow"] = value; }
        } // ShowAnimatedWindow

    
        /// <summary>
        /// No validator attribute is attached to any property here, so any text that parses as an
        /// int, zero or negative included, is returned exactly as stored.
        /// </summary>
        [ConfigurationProperty("FormState", IsRequired = false, DefaultValue = 0)]
        public int FormState
        {
            get { return (int)this["FormState"]; }
            set { this["FormState"] = value; }
        } // FormState

    
        /// <summary>
        /// With neither attribute present, FormWidth and FormHeight read as 1052 and 564.
        /// </summary>
        [ConfigurationProperty("FormWidth", IsRequired = false, DefaultValue = 1052)]
        public int FormWidth
        {
            get { return (int)this["FormWidth"]; }
            set { this["FormWidth"] = value; }
        } // FormWidth
    

        [ConfigurationProperty("FormHeight", IsRequired = false, DefaultValue = 564)]
        public int FormHeight
        {
            get { return (int)this["FormHeight"]; }
            set { this["FormHeight"] = value; }
        } // FormHeight
    
    
        [ConfigurationProperty("MessagesWidth", IsRequired = false, DefaultValue = 1024)]
        public int MessagesWidth
        {
            get { return (int)this["MessagesWidth"]; }
            set { this["MessagesWidth"] = value; }
        } // MessagesWidth
    
    
        [ConfigurationProperty("MessagesHeight", IsRequired = false, DefaultValue = 107)]
        public int MessagesHeight
        {
            get { return (int)this["MessagesHeight"]; }
            set { this["MessagesHeight"] = value; }
        } // MessagesHeight
    
    
        //  Machine Name & Item ID width

        [ConfigurationProperty("Computer", IsRequired = false, DefaultValue = 65)]
        public int Computer
        {
            get { return (int)this["Computer"]; }
            set { this["Computer"] = value; }
        } // Computer

        /// <summary>
        /// The string Server appears three times, in the attribute and in both accessors, and all
        /// three must match; renaming it also leaves values already saved under the old name
        /// unread.
        /// </summary>
        [ConfigurationProperty("Server", IsRequired = false, DefaultValue = 75)]
        public int Server
        {
            get { return (int)this["Server"]; }
            set { this["Server"] = value; }
        } // Server

        [ConfigurationProperty("ItemID", IsRequired = false, DefaultValue = 80)]
        public int ItemID
        {
            get { return (int)this["ItemID"]; }
            set { this["ItemID"] = value; }
        } // ItemID


        //  Value/Timestamp/DataType/Quality/UpdateRate width
    
        [ConfigurationProperty("Value", IsRequired = false, DefaultValue = 120)]
        public int Value
        {
            get { return (int)this["Value"]; }
            set { this["Value"] = value; }
        } // Value
    

        [ConfigurationProperty("DataType", IsRequired = false, DefaultValue = 86)]
        public int DataType
        {
            get { return (int)this["DataType"]; }
            set { this["DataType"] = value; }
        } // DataType
    
    
        [ConfigurationProperty("TimeStamp", IsRequired = false, DefaultValue = 81)]
        public int TimeStamp
        {
            get { return (int)this["TimeStamp"]; }
            set { this["TimeStamp"] = value; }
        } // TimeStamp
    
    
        [ConfigurationProperty("Quality", IsRequired = false, DefaultValue = 54)]
        public int Quality
        {
            get { return (int)this["Quality"]; }
            set { this["Quality"] = value; }
        } // Quality
    
    
        [ConfigurationProperty("UpdateRate", IsRequired = false, DefaultValue = 84)]
        public int UpdateRate
        {
            get { return (int)this["UpdateRate"]; }
            set { this["UpdateRate"] = value; }
        } // UpdateRate
    
    
    
        //  Splitter widths go here.
    
        [ConfigurationProperty("MainSplitter", IsRequired = false, DefaultValue = 349)]
        public int MainSplitter
        {
            get { return (int)this["MainSplitter"]; }
            set { this["MainSplitter"] = value; }
        } // MainSplitter

        [ConfigurationProperty("TopSplitter", IsRequired = false, DefaultValue = 300)]
        public int TopSplitter
        {
            get { return (int)this["TopSplitter"]; }
            set { this["TopSplitter"] = value; }
        } // TopSplitter

    
    
        //  Start with messages display
    
        //  Message Source width

        [ConfigurationProperty("Messages_Source", IsRequired = false, DefaultValue = 00)]
        public int Messages_Source
        {
            // The default written as 00 is the integer literal zero, so a missing Messages_Source
            // attribute reads as 0.
            get { return (int)this["Messages_Source"]; }
            set { this["Messages_Source"] = value; }
        } // Messages_Source


        //  Message Level width
        [ConfigurationProperty("Messages_Level", IsRequired = false, DefaultValue = 100)]
        public int Messages_Level
        {
            get { return (int)this["Messages_Level"]; }
            set { this["Messages_Level"] = value; }
        } // Messages_Level


        /// <summary>
        /// The key here is Message_Date, singular, unlike the neighbouring Messages_ keys, and
        /// configuration files must use that exact spelling.
        /// </summary>
        [ConfigurationProperty("Message_Date", IsRequired = false, DefaultValue = 125)]
        public int Message_Date
        {
            get { return (int)this["Message_Date"]; }
            set { this["Message_Date"] = value; }
        } // Message_Date


        //  Message Error width

        [ConfigurationProperty("Messages_Error", IsRequired = false, DefaultValue = 100)]
        public int Messages_Error
        {
            get { return (int)this["Messages_Error"]; }
            set { this["Messages_Error"] = value; }
        } // Messages_Error


        //  Message Name width

        [ConfigurationProperty("Messages_Name", IsRequired = false, DefaultValue = 100)]
        public int Messages_Name
        {
            get { return (int)this["Messages_Name"]; }
            set { this["Messages_Name"] = value; }
        } // Messages_Name


        /// <summary>
        /// At 600, this is the largest default among the message widths; the others here range from
        /// 0 to 125.
        /// </summary>
        [ConfigurationProperty("Messages_Description", IsRequired = false, DefaultValue = 600)]
        public int Messages_Description
        {
            get { return (int)this["Messages_Description"]; }
            set { this["Messages_Description"] = value; }
        } // Messages_Description



        //  Configure the widths of the status and alarm indicators. 

        /// <summary>
        /// Width of the status indicator
        /// </summary>
        [ConfigurationProperty("Status", IsRequired = false, DefaultValue = 42)]
        public int Status
        {
            get { return (int)this["Status"]; }
            set { this["Status"] = value; }
        } // Status

   
        /// <summary>
        /// Width of the alarm/message indicator 
        /// </summary>
        [ConfigurationProperty("Alarm", IsRequired = false, DefaultValue = 40)]
        public int Alarm
        {
            get { return (int)this["Alarm"]; }
            set { this["Alarm"] = value; }
        } // Alarm


        [ConfigurationProperty("Icon", IsRequired = false, DefaultValue = 40)]
        public int Icon
        {
            get { return (int)this["Icon"]; }
            set { this["Icon"] = value; }
        } // Icon
	
	
	        [ConfigurationProperty("BridgeSplitter", IsRequired = false, DefaultValue = 821)]
        public int BridgeSplitter
        {
            get { return (int)this["BridgeSplitter"]; }
            set { this["BridgeSplitter"] = value; }
        } // BridgeSplitter


        /// <summary>
        /// With neither location attribute present, both coordinates read as -1; the section itself
        /// gives that value no further meaning.
        /// </summary>
        [ConfigurationProperty("FormLocationX", IsRequired = false, DefaultValue = -1)]
        public int FormLocationX
        {
            get { return (int)this["FormLocationX"]; }
            set { this["FormLocationX"] = value; }
        } // FormLocationX


        [ConfigurationProperty("FormLocationY", IsRequired = false, DefaultValue = -1)]
        public int FormLocationY
        {
            get { return (int)this["FormLocationY"]; }
            set { this["FormLocationY"] = value; }
        } // FormLocationY


        /// <summary>
        /// Attribute order in the file does not matter, since each value is looked up by its name,
        /// so ItemName can sit apart from the other column widths.
        /// </summary>
        [ConfigurationProperty("ItemName", IsRequired = false, DefaultValue = 98)]
        public int ItemName
        {
            get { return (int)this["ItemName"]; }
            set { this["ItemName"] = value; }
        } // ItemName
    }
}
