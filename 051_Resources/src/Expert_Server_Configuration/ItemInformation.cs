/*
 * Holds one item's source, destination and calculation details and converts them between a 37-line
 * text block, base64 protocol buffer text, CSV, XML and spreadsheet export rows. Instances are
 * filled from a virtual item through the constructor, or overwritten in place from protobuf text
 * through UpdateItemInformation, while the static readers build new instances from CSV or XML
 * text. The text writer and text reader depend on one fixed field order, so SerializeToString and
 * Populate(string) must change together. Protobuf member numbers must stay stable so that stored
 * data stays readable. SerializeToString reuses the instance's m_builder under a lock.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Debugging;
using ProtoBuf;
using System.ComponentModel;
using System.Collections.Generic;
using CsvHelper;
using CsvHelper.Configuration;
using System.IO;
using System.Globalization;
using System.Linq;
using Resources;
using Resources.Extensions;
using static Resources.InterProcess.Excelxml;
using static Resources.InterProcess.Excelxml.ExcelColumns;

namespace Expert_Server_Configuration
{
    /// <summary>
    /// Protobuf-net matches each member by its number, not by its name or position, so changing a
    /// number stops earlier data from reading back into that member. Numbers 1 to 37 also follow
    /// the order of the newline text form.
    /// </summary>
    [ProtoContract]
    public class ItemInformation
    {
        #region EnabledMembers
        /// <summary>
        /// This is being left EXACTLY the same as what was done before so we can't break backwards compatibility
        /// </summary>
        [ProtoMember(39)]
        public ItemInformationStatus EnabledMembers = new ItemInformationStatus();
        #endregion EnabledMembers

        #region Updates
        /// <summary>
        /// Field 38 sits outside the 1–37 run used by the text and CSV routines, so only the
        /// binary and XML forms and the copy carry it.
        /// </summary>
        [ProtoMember(38)]
        [DefaultValue(false)]
        [System.Xml.Serialization.XmlAttribute]
        public Boolean UpdatesEnabled { get; set; } = false;
        #endregion Updates

        #region Source
        /// <summary>
        /// Each string member starts as empty and carries DefaultValue(""), so XmlSerializer and
        /// protobuf-net both leave an empty value out and reading it back yields string.Empty from
        /// the initializer. A null value is also not written, so it returns as string.Empty after a
        /// round trip.
        /// </summary>
        [ProtoMember(1)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string SourceValue { get; set; } = string.Empty;
        [ProtoMember(2)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string DestinationValue { get; set; } = string.Empty;
        [ProtoMember(3)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string BridgeState { get; set; } = string.Empty;
        [ProtoMember(4)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string BridgeStatus { get; set; } = string.Empty;
        [ProtoMember(5)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string CalculationValue { get; set; } = string.Empty;
        [ProtoMember(6)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string CalculationDataType { get; set; } = string.Empty;
        [ProtoMember(7)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string CalculationTimeStamp { get; set; } = string.Empty;
        [ProtoMember(8)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string CalculationQuality { get; set; } = string.Empty;
        [ProtoMember(9)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string SourceName { get; set; } = string.Empty;
        [ProtoMember(10)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string SourceItemID { get; set; } = string.Empty;
        [ProtoMember(11)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string SourceAlias { get; set; } = string.Empty;
        [ProtoMember(12)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string SourceComputer { get; set; } = string.Empty;
        [ProtoMember(13)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string SourceServer { get; set; } = string.Empty;
        [ProtoMember(14)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string SourceServerProgID { get; set; } = string.Empty;
        [ProtoMember(15)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string SourceServerAlias { get; set; } = string.Empty;
        [ProtoMember(16)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string SourceQuality { get; set; } = string.Empty;
        [ProtoMember(17)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string SourceTimeStamp { get; set; } = string.Empty;
        [ProtoMember(18)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string SourceDatatype { get; set; } = string.Empty;
        #endregion Source
        #region Destination
        [ProtoMember(19)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string DestinationName { get; set; } = string.Empty;
        [ProtoMember(20)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string DestinationItemID { get; set; } = string.Empty;
        [ProtoMember(21)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string DestinationAlias { get; set; } = string.Empty;
        [ProtoMember(22)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string DestinationComputer { get; set; } = string.Empty;
        [ProtoMember(23)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string DestinationServer { get; set; } = string.Empty;
        [ProtoMember(24)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string DestinationServerAlias { get; set; } = string.Empty;
        [ProtoMember(25)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string DestinationServerProgID { get; set; } = string.Empty;
        [ProtoMember(26)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string DestinationQuality { get; set; } = string.Empty;
        [ProtoMember(27)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string DestinationTimeStamp { get; set; } = string.Empty;
        [ProtoMember(28)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string DestinationDatatype { get; set; } = string.Empty;
        #endregion Destination
        #region Configuration
        /// <summary>
        /// The text readers assign UpdateRate only when their field parses as an int, so a field
        /// such as "abc" keeps the current value, which is -1 on a fresh instance.
        /// </summary>
        [ProtoMember(29)]
        [DefaultValue(-1)]
        [System.Xml.Serialization.XmlAttribute]
        public int UpdateRate { get; set; } = -1;
        /// <summary>
        /// The text readers use bool.TryParse, which accepts "True" or "false" in any letter case,
        /// and any other text leaves Enabled at its current value, true on a fresh instance.
        /// </summary>
        [ProtoMember(30)]
        [DefaultValue(true)]
        [System.Xml.Serialization.XmlAttribute]
        public bool Enabled { get; set; } = true;
        [ProtoMember(31)] 
        [DefaultValue(false)]
        [System.Xml.Serialization.XmlAttribute]
        public bool Paused { get; set; } = false;
        [ProtoMember(32)]
        [DefaultValue(false)]
        [System.Xml.Serialization.XmlAttribute]
        public bool MarkForDeletion { get; set; } = false;
        /// <summary>
        /// Trigger has no XmlAttribute, so XmlSerializer writes it as a child element instead of an
        /// attribute, and still leaves it out when it is empty.
        /// </summary>
        [ProtoMember(33)]
        [DefaultValue("")]
        public string Trigger { get; set; } = string.Empty;
        #endregion Configuration
        #region Expression
        [ProtoMember(34)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string Expression { get; set; } = string.Empty;
        [ProtoMember(35)]
        [DefaultValue("")]
        [System.Xml.Serialization.XmlAttribute]
        public string ItemType { get; set; } = string.Empty;
        /// <summary>
        /// BufferQueueSize is set from text only when its field parses as an int, and otherwise
        /// stays at 0 on a fresh instance.
        /// </summary>
        [ProtoMember(36)]
        [DefaultValue(0)]
        [System.Xml.Serialization.XmlAttribute]
        public int BufferQueueSize { get; set; } = 0;
        /// <summary>
        /// XmlSerializer omits an attribute whose value equals its DefaultValue, and protobuf-net
        /// also skips writing values equal to DefaultValue. A Direction of "NA" is therefore not
        /// written, and reading it back keeps the initializer value, which is the same "NA".
        /// </summary>
        [ProtoMember(37)]
        [DefaultValue("NA")]
        [System.Xml.Serialization.XmlAttribute]
        public string Direction { get; set; } = "NA";
        #endregion Expression

        /// <summary>
        /// This buffer is shared by the instance's text writers. SerializeToString clears it and
        /// fills it while holding a lock on it, so concurrent calls on the same instance cannot
        /// interleave their lines.
        /// </summary>
        private StringBuilder m_builder = new StringBuilder();

        #region Constructors
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor, and the protobuf and CSV readers
        /// also create instances before filling them. The property initializers therefore supply
        /// the defaults for any member that the incoming data leaves out.
        /// </summary>
        public ItemInformation()
        {

        }

        public ItemInformation(EVirtualItem virtualitem)
        {
            // Copies the virtual item's configuration into the new instance. Members that Populate
            // does not assign keep their initializer values.
            Populate(virtualitem);
        }

        #endregion Constructors

        #region PopulatingInformation

        /// <summary>
        /// Takes the source side from the first input item and the destination side from
        /// DestinationItem. It blanks the live calculation fields and resets the flags to enabled,
        /// not paused and not marked. SourceValue, DestinationValue, BridgeState, both quality and
        /// timestamp pairs, ItemType, BufferQueueSize and Direction are not touched.
        /// </summary>
        private void Populate(EVirtualItem virtualitem)
        {
            // The code that follows dereferences srcItem directly, so the virtual item must have
            // at least one input, and that first input must be an EItem.
            var srcItem = virtualitem.InputItems.FirstOrDefault() as EItem;

            BridgeStatus = "";
            CalculationValue = "";
            // The calculation's data type comes from the virtual item's own properties, while
            // SourceDatatype comes from the input item, so the two can differ.
            CalculationDataType = virtualitem.Properties.DataType.ToString();
            CalculationTimeStamp = "";
            CalculationQuality = "";
            SourceName = srcItem.GetOriginalName;
            SourceItemID = srcItem.BrowsePath;
            SourceAlias = srcItem.Alias;
            SourceComputer = srcItem.Server.Computer.BrowsePath;
            SourceServer = srcItem.Server.UserFriendlyName;
            SourceServerProgID = srcItem.Server.GetProgIDIdentifier();
            SourceServerAlias = srcItem.Server.Alias;
            SourceDatatype = srcItem.Properties.DataType.ToString();
            DestinationName = virtualitem.DestinationItem.GetOriginalName;
            DestinationItemID = virtualitem.DestinationItem.BrowsePath;
            DestinationAlias = virtualitem.DestinationItem.Alias;
            DestinationComputer = virtualitem.DestinationItem.Server.Computer.BrowsePath;
            DestinationServer = virtualitem.DestinationItem.Server.UserFriendlyName;
            DestinationServerAlias = virtualitem.DestinationItem.Server.Alias;
            DestinationServerProgID = virtualitem.DestinationItem.Server.GetProgIDIdentifier();
            DestinationDatatype = virtualitem.DestinationItem.Properties.DataType.ToString();
            UpdateRate = virtualitem.Properties.UpdateRate;
            // These flags are reset on every call, whatever state the virtual item holds.
            Enabled = true;
            Paused = false;
            MarkForDeletion = false;
            Trigger = "";
            Expression = virtualitem.OriginalExpression;
        }
        /// <summary>
        /// Parses one CSV line in the same field order as the newline text form: SourceValue first
        /// and Direction last, 37 fields in all. Numeric and boolean fields that fail to parse keep
        /// their current values.
        /// </summary>
        private void PopulateFromCSV(string csvline)
        {
            using (var sRead = new StringReader(csvline))
            {
                CsvConfiguration csvconfiguration = new CsvConfiguration(CultureInfo.CurrentCulture);
                // With no header record, the first line is read as data and not as column names.
                csvconfiguration.HasHeaderRecord = false;
                using (var csv = new CsvReader(sRead, csvconfiguration))
                {

                    // Each Read advances one record. If the text holds several records, every
                    // record overwrites the members, so the last one wins.
                    while (csv.Read())
                    {
                        // CurrentIndex is the index of the field most recently read, so
                        // CurrentIndex + 1 reads the next column each time. The first GetField
                        // after Read gets column 0, the next gets column 1, and so on.
                        SourceValue = csv.GetField(csv.CurrentIndex + 1);
                        DestinationValue = csv.GetField(csv.CurrentIndex + 1);
                        BridgeState = csv.GetField(csv.CurrentIndex + 1);
                        BridgeStatus = csv.GetField(csv.CurrentIndex + 1);
                        CalculationValue = csv.GetField(csv.CurrentIndex + 1);
                        CalculationDataType = csv.GetField(csv.CurrentIndex + 1);
                        CalculationTimeStamp = csv.GetField(csv.CurrentIndex + 1);
                        CalculationQuality = csv.GetField(csv.CurrentIndex + 1);
                        SourceName = csv.GetField(csv.CurrentIndex + 1);
                        SourceItemID = csv.GetField(csv.CurrentIndex + 1);
                        SourceAlias = csv.GetField(csv.CurrentIndex + 1);
                        SourceComputer = csv.GetField(csv.CurrentIndex + 1);
                        SourceServer = csv.GetField(csv.CurrentIndex + 1);
                        SourceServerProgID = csv.GetField(csv.CurrentIndex + 1);
                        SourceServerAlias = csv.GetField(csv.CurrentIndex + 1);
                        SourceQuality = csv.GetField(csv.CurrentIndex + 1);
                        SourceTimeStamp = csv.GetField(csv.CurrentIndex + 1);
                        SourceDatatype = csv.GetField(csv.CurrentIndex + 1);
                        DestinationName = csv.GetField(csv.CurrentIndex + 1);
                        DestinationItemID = csv.GetField(csv.CurrentIndex + 1);
                        DestinationAlias = csv.GetField(csv.CurrentIndex + 1);
                        DestinationComputer = csv.GetField(csv.CurrentIndex + 1);
                        DestinationServer = csv.GetField(csv.CurrentIndex + 1);
                        DestinationServerAlias = csv.GetField(csv.CurrentIndex + 1);
                        DestinationServerProgID = csv.GetField(csv.CurrentIndex + 1);
                        DestinationQuality = csv.GetField(csv.CurrentIndex + 1);
                        DestinationTimeStamp = csv.GetField(csv.CurrentIndex + 1);
                        DestinationDatatype = csv.GetField(csv.CurrentIndex + 1);
                        // The 29th field, at index 28, is the update rate. For example "250" sets
                        // UpdateRate to 250, while an empty field leaves it unchanged.
                        string updaterateval = csv.GetField(csv.CurrentIndex + 1);
                        int urval = -1;
                        if (int.TryParse(updaterateval, out urval))
                            UpdateRate = urval;
                        string enabled = csv.GetField(csv.CurrentIndex + 1);
                        bool val = false;
                        // The variable val is reused for all three booleans, but each assignment
                        // happens only when its own TryParse succeeds.
                        if (bool.TryParse(enabled, out val))
                            Enabled = val;
                        if (bool.TryParse(csv.GetField(csv.CurrentIndex + 1), out val))
                            Paused = val;
                        if (bool.TryParse(csv.GetField(csv.CurrentIndex + 1), out val))
                            MarkForDeletion = val;
                        Trigger = csv.GetField(csv.CurrentIndex + 1);
                        Expression = csv.GetField(csv.CurrentIndex + 1);
                        ItemType = csv.GetField(csv.CurrentIndex + 1);
                        int i;
                        if (int.TryParse(csv.GetField(csv.CurrentIndex + 1), out i))
                            BufferQueueSize = i;
                        Direction = csv.GetField(csv.CurrentIndex + 1);
                    }
                }
            }
        }
        /// <summary>
        /// Reads the format that SerializeToString writes: one value per line, in a fixed order.
        /// Index 0 is SourceValue, 27 is DestinationDatatype, 28 is UpdateRate, 29 to 31 are
        /// Enabled, Paused and MarkForDeletion, 32 is Trigger, 33 is Expression, 34 is ItemType, 35
        /// is BufferQueueSize and 36 is Direction. Text with fewer than 37 lines throws
        /// IndexOutOfRangeException partway through, after the earlier members have already been
        /// overwritten.
        /// </summary>
        private void Populate(string newlineseparated)
        {
            // The text is split only on this machine's Environment.NewLine. Text written with a
            // different line ending, such as a bare "\n" where the newline is "\r\n", produces too
            // few elements. A value that itself contains a newline shifts every later field down
            // by one.
            var arr = newlineseparated.Split(new String[] { Environment.NewLine }, StringSplitOptions.None);
            var counter = 0;
            // The counter advances once per member, so the order of these assignments is the wire
            // format. Inserting a member anywhere other than at the end moves every later index.
            SourceValue = arr[counter++]; 
            DestinationValue = arr[counter++];
            BridgeState = arr[counter++];
            BridgeStatus = arr[counter++];
            CalculationValue = arr[counter++];
            CalculationDataType = arr[counter++];
            CalculationTimeStamp = arr[counter++];
            CalculationQuality = arr[counter++];
            SourceName = arr[counter++];
            SourceItemID = arr[counter++];
            SourceAlias = arr[counter++];
            SourceComputer = arr[counter++];
            SourceServer = arr[counter++];
            SourceServerProgID = arr[counter++];
            SourceServerAlias = arr[counter++];
            SourceQuality = arr[counter++];
            SourceTimeStamp = arr[counter++];
            SourceDatatype = arr[counter++];
            DestinationName = arr[counter++];
            DestinationItemID = arr[counter++];
            DestinationAlias = arr[counter++];
            DestinationComputer = arr[counter++];
            DestinationServer = arr[counter++];
            DestinationServerAlias = arr[counter++];
            DestinationServerProgID = arr[counter++];
            DestinationQuality = arr[counter++];
            DestinationTimeStamp = arr[counter++];
            DestinationDatatype = arr[counter++];
            // An UpdateRate line that is not an int, such as an empty line, leaves the current
            // UpdateRate in place.
            string updaterateval = arr[counter++];
            int urval = -1;
            if (int.TryParse(updaterateval, out urval))
                UpdateRate = urval;
            string enabled = arr[counter++];
            bool val = false;
            if (bool.TryParse(enabled, out val))
                Enabled = val;
            if (bool.TryParse(arr[counter++], out val))
                Paused = val;
            if (bool.TryParse(arr[counter++], out val))
                MarkForDeletion = val;
            Trigger = arr[counter++];
            Expression = arr[counter++];
            ItemType = arr[counter++];
            int i;
            if (int.TryParse(arr[counter++], out i))
                BufferQueueSize = i;
            // Direction is the 37th line. The empty element after the final newline, and any extra
            // lines, are ignored.
            Direction = arr[counter++];
        }
        
        /// <summary>
        /// Decodes base64 text into protobuf bytes, deserializes them into a temporary instance and
        /// copies its members onto this one. Invalid base64 makes Convert.FromBase64String throw a
        /// FormatException to the caller before any member changes.
        /// </summary>
        private void PopulateFromProtobuf(string protobufstring)
        {
            {
                var bytes = Convert.FromBase64String(protobufstring);
                using (var ms = new MemoryStream(bytes))
                {
                    // The data is deserialized into a separate object and then copied, so this
                    // instance keeps its identity and its m_builder, and anything already holding
                    // a reference to it sees the new values.
                    var iteminfo = Serializer.Deserialize(typeof(ItemInformation), ms) as ItemInformation;
                    Populate(iteminfo);
                }
            }

        }

        /// <summary>
        /// Copies all 39 serialized members: EnabledMembers, UpdatesEnabled and members 1 to 37. A
        /// new serialized member must be added here, or UpdateItemInformation will silently drop
        /// it.
        /// </summary>
        private void Populate(ItemInformation iteminfo)
        {
            EnabledMembers = iteminfo.EnabledMembers;
            UpdatesEnabled = iteminfo.UpdatesEnabled;
            SourceValue = iteminfo.SourceValue;
            DestinationValue = iteminfo.DestinationValue;
            BridgeState = iteminfo.BridgeState;
            BridgeStatus = iteminfo.BridgeStatus;
            CalculationValue = iteminfo.CalculationValue;
            CalculationDataType = iteminfo.CalculationDataType;
            CalculationTimeStamp = iteminfo.CalculationTimeStamp;
            CalculationQuality = iteminfo.CalculationQuality;
            SourceName = iteminfo.SourceName;
            SourceItemID = iteminfo.SourceItemID;
            SourceAlias = iteminfo.SourceAlias;
            SourceComputer = iteminfo.SourceComputer;
            SourceServer = iteminfo.SourceServer;
            SourceServerProgID = iteminfo.SourceServerProgID;
            SourceServerAlias = iteminfo.SourceServerAlias;
            SourceQuality = iteminfo.SourceQuality;
            SourceTimeStamp = iteminfo.SourceTimeStamp;
            SourceDatatype = iteminfo.SourceDatatype;
            DestinationName = iteminfo.DestinationName;
            DestinationItemID = iteminfo.DestinationItemID;
            DestinationAlias = iteminfo.DestinationAlias;
            DestinationComputer = iteminfo.DestinationComputer;
            DestinationServer = iteminfo.DestinationServer;
            DestinationServerAlias = iteminfo.DestinationServerAlias;
            DestinationServerProgID = iteminfo.DestinationServerProgID;
            DestinationQuality = iteminfo.DestinationQuality;
            DestinationTimeStamp = iteminfo.DestinationTimeStamp;
            DestinationDatatype = iteminfo.DestinationDatatype;
            UpdateRate = iteminfo.UpdateRate;
            Enabled = iteminfo.Enabled;
            Paused = iteminfo.Paused;
            MarkForDeletion = iteminfo.MarkForDeletion;
            Trigger = iteminfo.Trigger;
            Expression = iteminfo.Expression;
            ItemType = iteminfo.ItemType;
            BufferQueueSize = iteminfo.BufferQueueSize;
            Direction = iteminfo.Direction;
        }
        #endregion


        /// <summary>
        /// Writes the 37 members one per line in the order that Populate(string) reads them, so the
        /// two methods must change together.
        /// </summary>
        public string SerializeToString()
        {
            // The shared builder is cleared and refilled here, so the lock keeps two threads from
            // mixing their lines in one result.
            lock (m_builder)
            {
                m_builder.Clear();
                // AppendLine(null) writes only the newline, so a null string reads back as an
                // empty string.
                m_builder.AppendLine(this.SourceValue);
                m_builder.AppendLine(this.DestinationValue);
                m_builder.AppendLine(this.BridgeState);
                m_builder.AppendLine(this.BridgeStatus);
                m_builder.AppendLine(this.CalculationValue);
                m_builder.AppendLine(this.CalculationDataType);
                m_builder.AppendLine(this.CalculationTimeStamp);
                m_builder.AppendLine(this.CalculationQuality);
                m_builder.AppendLine(this.SourceName);
                m_builder.AppendLine(this.SourceItemID);
                m_builder.AppendLine(this.SourceAlias);
                m_builder.AppendLine(this.SourceComputer);
                m_builder.AppendLine(this.SourceServer);
                m_builder.AppendLine(this.SourceServerProgID);
                m_builder.AppendLine(this.SourceServerAlias);
                m_builder.AppendLine(this.SourceQuality);
                m_builder.AppendLine(this.SourceTimeStamp);
                m_builder.AppendLine(this.SourceDatatype);
                m_builder.AppendLine(this.DestinationName);
                m_builder.AppendLine(this.DestinationItemID);
                m_builder.AppendLine(this.DestinationAlias);
                m_builder.AppendLine(this.DestinationComputer);
                m_builder.AppendLine(this.DestinationServer);
                m_builder.AppendLine(this.DestinationServerAlias);
                m_builder.AppendLine(this.DestinationServerProgID);
                m_builder.AppendLine(this.DestinationQuality);
                m_builder.AppendLine(this.DestinationTimeStamp);
                m_builder.AppendLine(this.DestinationDatatype);
                // The int and bool values are written with ToString, giving "-1", "True" and
                // "False", which the reader's TryParse calls accept.
                m_builder.AppendLine(this.UpdateRate.ToString());
                m_builder.AppendLine(this.Enabled.ToString());
                m_builder.AppendLine(this.Paused.ToString());
                m_builder.AppendLine(this.MarkForDeletion.ToString());
                m_builder.AppendLine(this.Trigger);
                m_builder.AppendLine(this.Expression);
                m_builder.AppendLine(this.ItemType);
                m_builder.AppendLine(this.BufferQueueSize.ToString());
                m_builder.AppendLine(this.Direction);
                // Each line, including the last, ends with Environment.NewLine, so splitting the
                // result yields 38 elements with an empty final one.
                return m_builder.ToString();
            }
        }
        /// <summary>
        /// Produces base64 protocol buffer text that PopulateFromProtobuf, reached through
        /// UpdateItemInformation, turns back into member values.
        /// </summary>
        public string SerializeToProtobuf()
        {
            using (var ms = new MemoryStream())
            {
                Serializer.Serialize(ms, this);
                // GetBuffer returns the stream's internal array, which can be longer than the data
                // written, so only the first Length bytes are encoded. For example, 37 bytes
                // written into a 256-byte buffer encode just those 37.
                return Convert.ToBase64String(ms.GetBuffer(),0,(int)ms.Length);
            }
        }

        /// <summary>
        /// Writes this instance as a single CSV record with no header, using the invariant culture,
        /// so the output does not depend on the machine's number or list settings.
        /// </summary>
        public string SerializeToCsv()
        {
            this.m_builder.Clear();
            using (var textWriter = new StringWriter())
            using (var csv = new CsvWriter(textWriter, CultureInfo.InvariantCulture, true))
            {

                csv.WriteRecord(this);
                // The writer buffers its output, so Flush must run before textWriter.ToString;
                // without it the returned string could be empty or cut short.
                csv.Flush();
                var val = textWriter.ToString();
                return (val);
            }
        }

        /// <summary>
        /// Returns the same base64 protobuf text as SerializeToProtobuf, which
        /// UpdateItemInformation reads back. If serialization throws, the error is logged and an
        /// empty string is returned instead.
        /// </summary>
        public string SerializeToXml()
        {
            var sb = new StringBuilder();
            string str;
            try
            {
                str = SerializeToProtobuf();
            }
            catch (Exception e)
            {
                LogTrace.WriteError(
                    $"An error occurred during Xml Serialization. Error: {e}");
                str = sb.ToString();
            }
            return str;
        }
        /// <summary>
        /// Produces XmlSerializer output in the form that GetItemInformation parses. Members equal
        /// to their DefaultValue are omitted from that output.
        /// </summary>
        public string SerializeToXmlOLD()
        {
            var sb = new StringBuilder();
            try
            {
                // XmlWriter rejects NUL as an invalid XML character, so NUL is removed from the
                // three value fields before writing. The removal changes this instance's values as
                // well as the output.
                SourceValue = SourceValue?.Replace("\0", ""); // strip nulls if there are any
                DestinationValue = DestinationValue?.Replace("\0", "");
                CalculationValue = CalculationValue?.Replace("\0", "");
                m_builder.Clear();
                // The XmlWriter is disposed before sb is read, which flushes everything it has
                // written into the builder.
                using (var writer = XmlWriter.Create(sb))
                {
                    var serializer = new XmlSerializer(typeof(ItemInformation));
                    serializer.Serialize(writer, this);
                }
            }
            catch (System.Xml.XmlException ex)
            {
                LogTrace.WriteError("XML Error occurred: " + ex.ToString());
            }
            catch (Exception ex)
            {
                LogTrace.WriteError("General Exception occurred: " + ex.ToString());
            }
            // After a logged failure, this returns whatever text reached the builder before the
            // exception, which may be empty.
            return sb.ToString();

        }

        /// <summary>
        /// Builds one quoted, comma-terminated row, and for export types other than both and bridge
        /// a second row. Each value is followed by a comma, including the last, so a row of three
        /// values ends with a trailing comma.
        /// </summary>
        public string GetCSV(List<ExcelColumns.Column> columnstouse, ExportType exporttype)
        {
            // Builds a row for each selected column, keyed by column, then writes the values as
            // quoted CSV. A column listed twice in columnstouse makes Dictionary.Add throw an
            // ArgumentException.
            var columns = columnstouse;
            var output = new Dictionary<ExcelColumns.Column, string>();
            StringBuilder sb = new StringBuilder();
            string columnseparator = ",";
            // The first row describes the item from its source side. Columns with no case here,
            // including InputAliases, add no entry, so they produce no cell at all rather than an
            // empty cell.
            foreach (var col in columns)
            {
                switch (col)
                {
                    case ExcelColumns.Column.SourceComputer:
                        output.Add(col, this.SourceComputer);
                        break;
                    case ExcelColumns.Column.SourceServerAlias:
                        // The SourceServerAlias column is filled from SourceServer, not from
                        // SourceServerAlias.
                        output.Add(col, this.SourceServer);
                        break; ;
                    case ExcelColumns.Column.SourceProgID:
                        output.Add(col, this.SourceServerProgID);
                        break; ;
                    case ExcelColumns.Column.SourceAppID:
                        // Columns with no matching member are written as empty quoted cells, so
                        // they still take up their place in the row.
                        output.Add(col, "");
                        break; ;
                    case ExcelColumns.Column.SourceItemName:
                        output.Add(col, this.SourceName);
                        break; ;
                    case ExcelColumns.Column.SourceItemAlias:
                        output.Add(col, this.SourceAlias);
                        break;
                    case ExcelColumns.Column.SourceItemID:
                        output.Add(col, this.SourceItemID);
                        break;
                    case ExcelColumns.Column.SourceItemLocation:
                        output.Add(col, "");
                        break;
                    case ExcelColumns.Column.SourceServerType:
                        output.Add(col, "");
                        break;
                    case ExcelColumns.Column.SourceDataType:
                        output.Add(col, this.SourceDatatype);
                        break;
                    case ExcelColumns.Column.Expression:
                        output.Add(col, this.Expression);
                        break;
                    case ExcelColumns.Column.UpdateRate:
                        output.Add(col, this.UpdateRate.ToString());
                        break;
                    case ExcelColumns.Column.DestinationComputer:
                        output.Add(col, DestinationComputer);
                        break;
                    case ExcelColumns.Column.DestinationServerAlias:
                        output.Add(col, "");
                        break;
                    case ExcelColumns.Column.DestinationProgID:
                        output.Add(col, this.DestinationServerProgID);
                        break;
                    case ExcelColumns.Column.DestinationAppID:
                        output.Add(col, "");
                        break;
                    case ExcelColumns.Column.DestinationItemName:
                        output.Add(col, this.DestinationName);
                        break;
                    case ExcelColumns.Column.DestinationItemAlias:
                        output.Add(col, this.DestinationAlias);
                        break;
                    case ExcelColumns.Column.DestinationItemID:
                        output.Add(col, this.DestinationItemID);
                        break;
                    case ExcelColumns.Column.DestinationItemLocation:
                        output.Add(col, "");
                        break;
                    case ExcelColumns.Column.DestinationServerType:
                        output.Add(col, "");
                        break;
                    case ExcelColumns.Column.DestinationDataType:
                        output.Add(col, this.DestinationDatatype);
                        break;
                    case ExcelColumns.Column.CalculationName:
                        // The CalculationName column takes its value from SourceName.
                        output.Add(col, this.SourceName);
                        break;
                        case ExcelColumns.Column.InputAliases:
                        break;
                    case ExcelColumns.Column.Value:
                        output.Add(col, this.CalculationValue);
                        break;
                    case ExcelColumns.Column.Quality:
                        output.Add(col, this.CalculationQuality);
                        break;
                    case ExcelColumns.Column.Timestamp:
                        output.Add(col, this.CalculationTimeStamp);
                        break;
                    case ExcelColumns.Column.InputItem:
                        output.Add(col, "");
                        break;
                    case ExcelColumns.Column.EnableOnAdd:
                        output.Add(col, "");
                        break;
                    case ExcelColumns.Column.SubscriptionState:
                        // SubscriptionState and ServerState are always exported as "1", and only
                        // in this first row.
                        output.Add(col, "1");
                        break;
                    case ExcelColumns.Column.ServerState:
                        output.Add(col, "1");
                        break;
                    default:
                        break;
                }
            }
            foreach (var keypair in output)
            {
                // Each value is wrapped in quotes with inner quotes doubled, so a"b becomes "a""b"
                // followed by a comma. Commas and quotes inside a value then cannot split the
                // cell.
                var val = keypair.Value;
                // we want to handle anything that has a comma in it so EXCEL has no issues opening the exported file.
                val = "\"" + val.Replace("\"", "\"\"") + "\"";
                sb.Append(val + columnseparator);

            }

            // A new dictionary is started so the second row does not reuse the first row's
            // entries.
            output = new Dictionary<ExcelColumns.Column, string>();
            // For export types other than both and bridge, a second row follows. It places the
            // destination's computer, server, ProgID, name, alias, item ID and data type in the
            // source columns, while the destination columns keep their usual values.
            if (exporttype != ExportType.both && exporttype != ExportType.bridge)
            {
                // This switch has no cases for SubscriptionState or ServerState, so when those
                // columns are selected the second row has fewer cells than the first.
                foreach (var col in columns) // some getters return empty if they are not the correct item.
                {
                    switch (col)
                    {
                        case ExcelColumns.Column.SourceComputer:
                            output.Add(col, this.DestinationComputer);
                            break;
                        case ExcelColumns.Column.SourceServerAlias:
                            output.Add(col, this.DestinationServer);
                            break; ;
                        case ExcelColumns.Column.SourceProgID:
                            output.Add(col, this.DestinationServerProgID);
                            break; ;
                        case ExcelColumns.Column.SourceAppID:
                            output.Add(col, "");
                            break; ;
                        case ExcelColumns.Column.SourceItemName:
                            output.Add(col, this.DestinationName);
                            break; ;
                        case ExcelColumns.Column.SourceItemAlias:
                            output.Add(col, this.DestinationAlias);
                            break;
                        case ExcelColumns.Column.SourceItemID:
                            output.Add(col, this.DestinationItemID);
                            break;
                        case ExcelColumns.Column.SourceItemLocation:
                            output.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceServerType:
                            output.Add(col, "");
                            break;
                        case ExcelColumns.Column.SourceDataType:
                            output.Add(col, this.DestinationDatatype);
                            break;
                        case ExcelColumns.Column.Expression:
                            output.Add(col, this.Expression);
                            break;
                        case ExcelColumns.Column.UpdateRate:
                            output.Add(col, this.UpdateRate.ToString());
                            break;
                        case ExcelColumns.Column.DestinationComputer:
                            output.Add(col, DestinationComputer);
                            break;
                        case ExcelColumns.Column.DestinationServerAlias:
                            output.Add(col, "");
                            break;
                        case ExcelColumns.Column.DestinationProgID:
                            output.Add(col, this.DestinationServerProgID);
                            break;
                        case ExcelColumns.Column.DestinationAppID:
                            output.Add(col, "");
                            break;
                        case ExcelColumns.Column.DestinationItemName:
                            output.Add(col, this.DestinationName);
                            break;
                        case ExcelColumns.Column.DestinationItemAlias:
                            output.Add(col, this.DestinationAlias);
                            break;
                        case ExcelColumns.Column.DestinationItemID:
                            output.Add(col, this.DestinationItemID);
                            break;
                        case ExcelColumns.Column.DestinationItemLocation:
                            output.Add(col, "");
                            break;
                        case ExcelColumns.Column.DestinationServerType:
                            output.Add(col, "");
                            break;
                        case ExcelColumns.Column.DestinationDataType:
                            output.Add(col, this.DestinationDatatype);
                            break;
                        case ExcelColumns.Column.CalculationName:
                            output.Add(col, this.SourceName);
                            break;
                        case ExcelColumns.Column.InputAliases:
                            break;
                        case ExcelColumns.Column.Value:
                            output.Add(col, this.CalculationValue);
                            break;
                        case ExcelColumns.Column.Quality:
                            output.Add(col, this.CalculationQuality);
                            break;
                        case ExcelColumns.Column.Timestamp:
                            output.Add(col, this.CalculationTimeStamp);
                            break;
                        case ExcelColumns.Column.InputItem:
                            output.Add(col, "");
                            break;
                        case ExcelColumns.Column.EnableOnAdd:
                            output.Add(col, "");
                            break;
                        default:
                            break;
                    }
                }
                // Only one line break is written, between the two rows, so neither row ends with a
                // newline.
                sb.AppendLine();
                foreach (var keypair in output)
                {
                    var val = keypair.Value;
                    // we want to handle anything that has a comma in it so EXCEL has no issues opening the exported file.
                    val = "\"" + val.Replace("\"", "\"\"") + "\"";
                    sb.Append(val + columnseparator);

                }
            }
            
            return sb.ToString();
        }

        /// <summary>
        /// Overwrites this instance in place from base64 protobuf text, such as the output of
        /// SerializeToProtobuf or SerializeToXml. Invalid text throws before any member changes.
        /// </summary>
        public void UpdateItemInformation(string text)
        {
            PopulateFromProtobuf(text);
        }
        /// <summary>
        /// Reads the first CSV record in the text into a new instance, or returns null when the
        /// text holds no records.
        /// </summary>
        public static ItemInformation GetItemInformationCsv(string text)
        {
            using (var sRead = new StringReader(text))
            { 
            // Read with the invariant culture SerializeToCsv writes with.
            CsvConfiguration csvconfiguration = new CsvConfiguration(CultureInfo.InvariantCulture);
            // Without a header, CsvHelper matches members to columns by position, so the column
            // order of the text must match the order that SerializeToCsv writes.
            csvconfiguration.HasHeaderRecord = false;
            using (var csv = new CsvReader(sRead, csvconfiguration))
            {

                // GetRecords is lazy: nothing is parsed until FirstOrDefault enumerates it. The
                // result is therefore taken before the readers are disposed at the end of the
                // using blocks.
                var records = csv.GetRecords<ItemInformation>();
                return records?.FirstOrDefault();
            }
            }
        }
            
        /// <summary>
        /// Parses XmlSerializer text, such as the output of SerializeToXmlOLD, into a new instance.
        /// Null, empty or unparseable text all return a default instance, so a caller cannot tell
        /// bad input from an empty item.
        /// </summary>
        public static ItemInformation GetItemInformation(string text)
        {
            if(string.IsNullOrEmpty(text))
                return new ItemInformation();

            var serializer = new XmlSerializer(typeof(ItemInformation));
           
            try
            {
                using (TextReader reader = new StringReader(text))
                {
                    using (XmlReader xmlReader = System.Xml.XmlReader.Create(reader))
                    {
                        // Attributes that are missing from the XML keep the initializer values of
                        // the instance that the serializer creates, for example Direction "NA" and
                        // UpdateRate -1.
                        var returner = (serializer.Deserialize(xmlReader) as ItemInformation);

                        return returner;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, whether from malformed XML or an unexpected root element, is
                // swallowed here and a fresh default instance is returned.
                return new ItemInformation();
            }

        }
        /// <summary>
        /// One XmlSerializer for this type, created once by the static initializer and shared by
        /// all instances.
        /// </summary>
        private static XmlSerializer m_serializer = new XmlSerializer(typeof(ItemInformation));
    }

    
}
