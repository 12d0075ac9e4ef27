/*
 * Holds the options of a CSV-writing server and stores them as XML attributes. ItemTimestamp
 * decides which time a reported value carries. CSVSettings owns one of these alongside plain
 * option fields behind properties, a header format object, and its own XML read and write. ReadXml
 * expects the attributes that WriteXml produces; if a required one is missing or cannot be parsed,
 * the read falls back to defaults and logs an error. GetOptions copies a subset of the settings
 * into a dictionary keyed by name.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Resources.Drivers;
using static CommonInterfaces.Interfaces;


namespace Resources.Drivers
{

    /// <summary>
    /// Value type that pairs a timestamp mode with an offset. Because it is a struct, a copy taken
    /// through a property is independent of the original, so in-place changes must go through the
    /// owning field. Its XML form is an element of its own, named after the type, that carries the
    /// mode and the offset in ticks.
    /// </summary>
    [Serializable]
    public struct ItemTimestamp : IXmlSerializable
    {

        /// <summary>
        /// Constructor for Recorded and Current Time stamping
        /// </summary>
        /// <param name="timetype">The timestamping type</param>
        public ItemTimestamp(Timestamp timetype) : this(timetype, TimeSpan.Zero) { }

        /// <summary>
        /// Constructor used for adding in an offset.
        /// </summary>
        /// <param name="timetype">The timestamping type</param>
        /// <param name="offset">The timespan you wish to offset a recorded timestamp</param>
        public ItemTimestamp(Timestamp timetype, TimeSpan offset)
        {
            m_timeType = timetype;
            m_offSet = offset;
        }

        #region ItemTimeStamping

        /// <summary>
        /// The offset to be applied to the recorded timestamp.
        /// </summary>
        public TimeSpan Offset
        {
            get { return m_offSet; }
            private set { m_offSet = value; }
        }
        /// <summary>
        /// Only GetTimeStamp in Offset mode applies it, but WriteXml stores it in every mode.
        /// </summary>
        private TimeSpan m_offSet;

        /// <summary>
        /// The Timestamping type, Recorded or Current.
        /// </summary>
        public Timestamp TimeType
        {
            get { return m_timeType; }
            private set { m_timeType = value; }
        }
        private Timestamp m_timeType;

        /// <summary>
        /// A method for returning the timestamp required for reporting.
        /// </summary>
        /// <param name="recordedtime">The timestamp recorded at ReadGroupValue.</param>
        /// <returns>The timestamp to be used for reporting</returns>
        public DateTime GetTimeStamp(DateTime recordedtime, DateTime subscriptiontimestamp)
        {
            DateTime roottimestamp = recordedtime;

            // Each mode takes its time from a different source. Recorded returns the first
            // argument unchanged and Current ignores both arguments. Offset shifts the recorded
            // time, so 10:00:00 with a 5-minute offset gives 10:05:00. Subscription returns the
            // second argument.
            switch (TimeType)
            {
                case Timestamp.Recorded:
                    return roottimestamp;
                case Timestamp.Current:
                    // Reads the clock in UTC, so the result is UTC whatever kind of time was
                    // recorded.
                    return DateTime.UtcNow;
                case Timestamp.Offset:
                    // A negative offset moves the time back; DateTime.Add throws
                    // ArgumentOutOfRangeException if the result leaves the DateTime range.
                    return roottimestamp.Add(Offset);
                case Timestamp.Subscription:
                    return subscriptiontimestamp;
                default:
                    // Any value without a case, including an integer cast to the enum that names
                    // no member, throws here instead of returning a time.
                    throw new NotSupportedException(TimeType.ToString() + " is not currently supported.");
            }
        }

        /// <summary>
        /// Updates the options for the TimeStamping.
        /// </summary>
        public void UpdateOptions(Timestamp timetype, TimeSpan offset)
        {
            // Replaces both values together; the offset is kept even when the mode is not Offset.
            m_timeType = timetype;
            m_offSet = offset;
        }
        #endregion
        #region IXmlSerializable Members
        public XmlSchema GetSchema()
        {
            // Returns no schema; the XML shape is fixed by ReadXml and WriteXml.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // If no descendant element named after this type exists, both values stay as they were
            // and ReadToDescendant leaves the reader on the current element's end tag.
            if (reader.ReadToDescendant(this.GetType().Name))
            {
                // The attribute name is the enum type's name; a missing attribute (null) or an
                // unknown name makes Enum.Parse throw to the caller.
                TimeType = (Timestamp)Enum.Parse(typeof(Timestamp), reader.GetAttribute(typeof(Timestamp).Name));
                // The offset is read only in Offset mode, as ticks (5 minutes is 3000000000). In
                // the other modes the stored attribute is ignored and the previous Offset remains.
                if (TimeType == Timestamp.Offset)
                    Offset = new TimeSpan(long.Parse(reader.GetAttribute("Offset")));
            }

        }

        public void WriteXml(XmlWriter writer)
        {
            // Opens its own element, unlike CSVSettings.WriteXml, which writes onto the element
            // the caller already has open.
            writer.WriteStartElement(this.GetType().Name);
            writer.WriteAttributeString(typeof(Timestamp).Name, TimeType.ToString());
            // Written in every mode, so a round trip keeps the ticks even though ReadXml applies
            // them only in Offset mode.
            writer.WriteAttributeString("Offset", Offset.Ticks.ToString());
            writer.WriteEndElement();
        }

        #endregion
    }




    /// <summary>
    /// Option set for the CSV server. Each option is a field behind a property that does no
    /// validation, so callers own any range checks. The constructor and the ReadXml fallback set
    /// the same core defaults.
    /// </summary>
    [Serializable]
    public class CSVSettings : ServerOptions, IXmlSerializable
    {

        #region Members

        private bool m_PollValues = false;
        private bool m_DeviceRead = false;

        private ItemNameFormat _NameFormat;
        /// <summary>
        /// When empty, FileNameGenerator builds names itself; any other text goes to its
        /// calculator. ReadXml can leave it null, because WriteXml omits it when empty.
        /// </summary>
        public string FileGeneratorFormula { get; set; } = "";

        private FileChoices m_filechoice;
        /// <summary>
        /// Backs iStartDay.
        /// </summary>
        private int m_DayStartTime ;
        private Mode m_mode = Drivers.Mode.Archive;
        
        

        private string m_LanguageFormat;
        private bool m_bNoValueDisplayOther;
        private bool m_bQualityDisplayOther;
        private bool m_bItemFileParsingThread;
        private string m_NoValueDisplayOther;
        private string m_QualityDisplayOther;
        private string m_sDayoftheWeekChoice;
        private int m_iTimeFrameLength;
        private bool m_bDaySpecificChoice;
        private bool m_bSpecifiedTime;
        private bool m_bDayChoice;
        private bool m_bDayofWeekChoice;
        /// <summary>
        /// Free text that the code does not check against any fixed set.
        /// </summary>
        private string m_HourDayWeekMonth = "minute";
        private int m_Hour ;
        private int m_Minute ;

        private int m_SizeLimit ;
        

        #endregion
        private bool m_OneFileperItem;

        private TimeChoice m_filetime;
        private TimeChoice m_itemtime;
        /// <summary>
        /// Nested into the XML after all attributes; ReadXml replaces it with a new
        /// MultipleItemsPerFile instance before reading it.
        /// </summary>
        private FileManager.HeaderFormats m_headerformat;

        /// <summary>
        /// FileNameGenerator copies this once, at construction, and derives its base file name from
        /// it.
        /// </summary>
        private string m_filepath;

        private bool m_filenametimelocal;
        private bool m_itemtimelocal;
        
        /// <summary>
        /// Struct field; UpdateOptions changes it in place.
        /// </summary>
        private ItemTimestamp m_itemtimestamp;
        /// <summary>
        /// Persisted under the attribute name ItemFileParsing.
        /// </summary>
        public bool bItemFileParsing = false;
        private string m_movepath = null;
        public string CustomTimeStampFormula { get; set; } = "";
        private EServer.ServerState m_startstate;

        private bool m_bMultipleFileNamesCounter;
        private bool m_bSameFileName;
        private bool m_bAESource = false;
        /// <summary>
        /// When the attribute is absent, ReadXml keeps the current value.
        /// </summary>
        bool m_ReadGroupUpdateTime;
        private bool m_bExcelFriendlyOutput = false;
        private string m_movefilepath = null;

        /// <summary>
        /// Constructor - other service types need a default constructor.
        /// </summary>
        public CSVSettings()
        {
            // The ReadXml fallback repeats these defaults, so a new instance and a failed load
            // start alike. The fallback additionally turns the file name counter on, which this
            // constructor leaves off.
            Mode = Drivers.Mode.Archive;

            ItemTimestamp = new ItemTimestamp(Timestamp.Subscription); 

            ItemTime = TimeChoice.Seconds;

            FileTime = TimeChoice.Seconds; 

            m_headerformat = new FileManager.HeaderFormats(FileManager.HeaderFormats.HeaderFormat.MultipleItemsPerFile);

            ItemTimeLocal = true;
            FileNameTimeLocal = true;
            StartState = EServer.ServerState.Asynchronous;
            FileChoice = FileChoices.CreateNewEveryTime;
            bPollValues = false;
            bDeviceRead = false;
            bArchiveTotalLimit = false;
        }


        #region Methods

        #region ItemTimestamping

        /// <summary>
        /// Provides the ability to apply an offset if OffSet is selected.
        /// Also provides the ability to use the current time.
        /// </summary>
        public ItemTimestamp ItemTimestamp { get => m_itemtimestamp; internal set => m_itemtimestamp = value; }
        /// <summary>
        /// The archive limit options are stored in XML without their b or i prefix
        /// (ArchiveTotalLimit, ArchiveTotalLimitValue and so on), while GetOptions keys keep the
        /// property names.
        /// </summary>
        public bool bArchiveTotalLimit { get; set; }
        public int iArchiveTotalLimitValue { get; set; }
        public bool bArchiveTotalLimitLines { get; set; }
        public int iArchiveTotalLimitLinesValue { get; set; }
        public bool bArchiveTotalLimitBuffer { get; set; }
        /// <summary>
        /// May be null; WriteXml uses ?. so a null value does not throw.
        /// </summary>
        public string LanguageFormat
        {
            get { return m_LanguageFormat; }
            set { m_LanguageFormat = value; }
        }
        public bool bNoValueDisplayOther
        {
            get { return m_bNoValueDisplayOther; }
            set { m_bNoValueDisplayOther = value; }
        }
        public bool bQualityDisplayOther
        {
            get { return m_bQualityDisplayOther; }
            set { m_bQualityDisplayOther = value; }
        }
        public bool bItemFileParsingThread
        {
            get { return m_bItemFileParsingThread; }
            set { m_bItemFileParsingThread = value; }
        }
        public string NoValueDisplayOther
        {
            get { return m_NoValueDisplayOther; }
            set { m_NoValueDisplayOther = value; }
        }
        public string QualityDisplayOther
        {
            get { return m_QualityDisplayOther; }
            set { m_QualityDisplayOther = value; }
        }

        #endregion

        /// <summary>
        /// ReadXml accepts Integer, Userfriendly or BrowsePath in any letter case; any other text
        /// leaves this unchanged.
        /// </summary>
        public ItemNameFormat NameFormat
        {
            get { return _NameFormat; }
            set { _NameFormat = value; }
        }
        public Mode Mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }
        public string FilePath
        {
            get { return m_filepath; }
            set { m_filepath = value; }
        }
        public FileChoices FileChoice
        {
            get { return m_filechoice; }
            set { m_filechoice = value; }
        }
        /// <summary>
        /// In FileNameGenerator this adds a five-digit counter to the name; bSameFileName takes
        /// precedence over it.
        /// </summary>
        public bool bMultipleFileNamesCounter
        {
            get { return m_bMultipleFileNamesCounter; }
            set { m_bMultipleFileNamesCounter = value; }
        }
        public bool bSameFileName
        {
            get { return m_bSameFileName; }
            set { m_bSameFileName = value; }
        }
        public bool bReadGroupUpdateTime
        {
            get { return m_ReadGroupUpdateTime; }
            set { m_ReadGroupUpdateTime = value; }
        }
        /// <summary>
        /// Backed by m_DayStartTime but persisted as iStartDay.
        /// </summary>
        public int iStartDay
        {
            get { return m_DayStartTime; }
            set { m_DayStartTime = value; }
        }
        public int iTimeFrameLength
        {
            get { return m_iTimeFrameLength; }
            set { m_iTimeFrameLength = value; }
        }
        public bool bSpecifiedTime
        {
            get { return m_bSpecifiedTime; }
            set { m_bSpecifiedTime = value; }
        }
        public bool bDayChoice
        {
            get { return m_bDayChoice; }
            set { m_bDayChoice = value; }
        }
        public bool bDayofWeekChoice
        {
            get { return m_bDayofWeekChoice; }
            set { m_bDayofWeekChoice = value; }
        }
        /// <summary>
        /// This group, together with iTimeFrameLength and the day and time flags, is persisted
        /// under the backing field names, m_ prefix included.
        /// </summary>
        public string sDayoftheWeekChoice
        {
            get { return m_sDayoftheWeekChoice; }
            set { m_sDayoftheWeekChoice = value; }
        }
        public bool bDaySpecificChoice
        {
            get { return m_bDaySpecificChoice; }
            set { m_bDaySpecificChoice = value; }
        }
        public int iMinute
        {
            get { return m_Minute; }
            set { m_Minute = value; }
        }
        public int iHour
        {
            get { return m_Hour; }
            set { m_Hour = value; }
        }
        /// <summary>
        /// WriteXml calls ToString on this value, so it must not be null when saving.
        /// </summary>
        public string shourdayweekmonth
        {
            get { return m_HourDayWeekMonth; }
            set { m_HourDayWeekMonth = value; }
        }
        public int iSizeLimit
        {
            get { return m_SizeLimit; }
            set { m_SizeLimit = value; }
        }
        public bool bPollValues
        {
            get { return m_PollValues; }
            set { m_PollValues = value; }
        }
        /// <summary>
        /// Neither XML method stores or reads this; only the constructor and the fallback set it,
        /// and GetOptions reports it.
        /// </summary>
        public bool bDeviceRead
        {
            get { return m_DeviceRead; }
            set { m_DeviceRead = value; }
        }
        public TimeChoice FileTime
        {
            get { return m_filetime; }
            set { m_filetime = value; }
        }
        public TimeChoice ItemTime
        {
            get { return m_itemtime; }
            set { m_itemtime = value; }
        }
        public bool FileNameTimeLocal
        {
            get { return m_filenametimelocal; }
            set { m_filenametimelocal = value; }
        }
        public bool ItemTimeLocal
        {
            get { return m_itemtimelocal; }
            set { m_itemtimelocal = value; }
        }
        /// <summary>
        /// Replacing this object changes the content that WriteXml nests after the attributes.
        /// </summary>
        public FileManager.HeaderFormats HeaderFormat
        {
            get { return m_headerformat; }
            set { m_headerformat = value; }
        }
        public bool ExcelFriendlyOutput
        {
            get { return m_bExcelFriendlyOutput; }
            set { m_bExcelFriendlyOutput = value; }
        }
        public EServer.ServerState StartState
        {
            get { return m_startstate; }
            set { m_startstate = value; }
        }


        public void UpdateOptions(Timestamp stamp, TimeSpan offset)
        {
           
            // Calls the mutating method on the field itself. Going through the ItemTimestamp
            // property would change a copy of the struct, and the update would be lost.
            m_itemtimestamp.UpdateOptions(stamp, offset);

          
        }
        #endregion
        #region IXmlSerializable Members
        public XmlSchema GetSchema()
        {
            return null;
        }
        public void ReadXml(XmlReader reader)
        {
            try
            {
                // Every attribute is read from the element the reader is on. GetAttribute returns
                // null for a missing attribute, and Parse throws on null or bad text, which jumps
                // to the catch below. Settings assigned before the failure keep their new values.
                this.Mode = (Mode)Enum.Parse(typeof(Mode), reader.GetAttribute("Mode"));
                FileChoice = (FileChoices)Enum.Parse(typeof(FileChoices), reader.GetAttribute("FileChoice"));
                string nameformat = reader.GetAttribute("NameFormat");
                // ToLower on a missing attribute also throws. These lowercase cases match what
                // WriteXml writes with NameFormat.ToString().
                switch (nameformat.ToLower())
                {
                    case "integer":
                        NameFormat = ItemNameFormat.Integer;
                        break;
                    case "userfriendly":
                        NameFormat = ItemNameFormat.Userfriendly;
                        break;
                    case "browsepath":
                        NameFormat = ItemNameFormat.BrowsePath;
                        break;
                }
               
                this.bNoValueDisplayOther = bool.Parse(reader.GetAttribute("bNoValueDisplayOther"));
                this.bQualityDisplayOther= bool.Parse(reader.GetAttribute("bQualityDisplayOther"));
                // Plain strings: a missing attribute gives null without an error.
                this.QualityDisplayOther= reader.GetAttribute("QualityDisplayOther");
                this.NoValueDisplayOther = reader.GetAttribute("NoValueDisplayOther");
                this.LanguageFormat = reader.GetAttribute("LanguageFormat");
                this.iSizeLimit = int.Parse(reader.GetAttribute("iSizeLimit"));
                iStartDay = int.Parse(reader.GetAttribute("iStartDay"));
                iHour = int.Parse(reader.GetAttribute("iHour"));
                iMinute = int.Parse(reader.GetAttribute("iMinute"));
                shourdayweekmonth = reader.GetAttribute("shourdayweekmonth");
                this.bArchiveTotalLimit = bool.Parse(reader.GetAttribute("ArchiveTotalLimit"));
                this.iArchiveTotalLimitValue = int.Parse(reader.GetAttribute("ArchiveTotalLimitValue"));
                this.bArchiveTotalLimitLines = bool.Parse(reader.GetAttribute("ArchiveTotalLimitLines"));
                this.iArchiveTotalLimitLinesValue = int.Parse(reader.GetAttribute("ArchiveTotalLimitLinesValue"));
                // Assigned to the fields directly, under attribute names that match those fields.
                m_sDayoftheWeekChoice = reader.GetAttribute("m_sDayoftheWeekChoice");
                m_iTimeFrameLength = int.Parse(reader.GetAttribute("m_iTimeFrameLength"));
                m_bDaySpecificChoice = bool.Parse(reader.GetAttribute("m_bDaySpecificChoice"));
                m_bSpecifiedTime = bool.Parse(reader.GetAttribute("m_bSpecifiedTime"));
                m_bDayChoice = bool.Parse(reader.GetAttribute("m_bDayChoice"));
                m_bDayofWeekChoice = bool.Parse(reader.GetAttribute("m_bDayofWeekChoice"));
                this.bItemFileParsing = bool.Parse(reader.GetAttribute("ItemFileParsing"));

                // Has its own try block, so a missing or bad value becomes false without
                // triggering the full reset.
                try
                {
                    ExcelFriendlyOutput = bool.Parse(reader.GetAttribute("ExcelFriendlyOutput"));
                }
                catch (Exception)
                {
                    ExcelFriendlyOutput = false;
                }
                // These can be absent, because WriteXml skips empty formulas; the properties then
                // become null instead of the empty-string default.
                FileGeneratorFormula = reader.GetAttribute("FileGeneratorFormula");
                CustomTimeStampFormula = reader.GetAttribute("CustomTimeStampFormula");

                bArchiveTotalLimitBuffer = bool.Parse(reader.GetAttribute("ArchiveTotalLimitBuffer"));

                FileTime = (TimeChoice)Enum.Parse(typeof(TimeChoice), reader.GetAttribute("FileTime"));

                FilePath = reader.GetAttribute("FilePath");

                ItemTime = (TimeChoice)Enum.Parse(typeof(TimeChoice), reader.GetAttribute("ItemTime"));

                FileNameTimeLocal = bool.Parse(reader.GetAttribute("FileNameTimeLocal"));

                ItemTimeLocal = bool.Parse(reader.GetAttribute("ItemTimeLocal"));

                bPollValues = bool.Parse(reader.GetAttribute("PollValues"));

                StartState = (EServer.ServerState)Enum.Parse(typeof(EServer.ServerState), reader.GetAttribute("StartState"));

                m_bMultipleFileNamesCounter = bool.Parse(reader.GetAttribute("MultipleFileNamesCounter"));



                // A fresh object, so the nested read starts from a known format.
                m_headerformat = new FileManager.HeaderFormats(FileManager.HeaderFormats.HeaderFormat.MultipleItemsPerFile);

                m_bSameFileName = bool.Parse(reader.GetAttribute("SameFileName"));

                // Optional attribute, checked for null so that its absence does not fail the whole
                // read.
                if (reader.GetAttribute("ReadGroupUpdateTime") != null)
                    m_ReadGroupUpdateTime = bool.Parse(reader.GetAttribute("ReadGroupUpdateTime"));

                // Runs last, after every GetAttribute call on this element, because reading nested
                // content can move the reader off the element.
                m_headerformat.ReadXml(reader);

            }
            catch (Exception)
            {
                // Resets only part of the state. Values such as NameFormat, FilePath, iSizeLimit
                // and the formulas keep whatever was assigned before the failure. It also resets
                // ItemTimestamp to Subscription, which a successful read leaves alone.
                Debugging.LogTrace.WriteError("18060601 - There was an error trying to parse the csv server settings. Defaulting all options for the csv server.");
                this.Mode = Mode.Archive;

                this.ItemTimestamp = new ItemTimestamp(Timestamp.Subscription); 
                ItemTime = TimeChoice.Seconds;
                FileTime = TimeChoice.Seconds;
                m_headerformat = new FileManager.HeaderFormats(FileManager.HeaderFormats.HeaderFormat.MultipleItemsPerFile);
                ItemTimeLocal = true;
                FileNameTimeLocal = true;
                StartState = EServer.ServerState.Asynchronous;
                FileChoice = FileChoices.CreateNewEveryTime;
                bPollValues = false;
                bDeviceRead = false;
                bArchiveTotalLimit = false;
                // Turns the counter on, unlike the constructor, which leaves it false.
                m_bMultipleFileNamesCounter = true;
                m_bSameFileName = false;
                m_ReadGroupUpdateTime = false;
            }
        }

        public void WriteXml(XmlWriter writer)
        {

            // Writes attributes onto the element the caller has already opened; no start or end
            // tag is written here.
            writer.WriteAttributeString("Mode", this.Mode.ToString());
            writer.WriteAttributeString("NameFormat", NameFormat.ToString());
            writer.WriteAttributeString("FileChoice", FileChoice.ToString());

            writer.WriteAttributeString("iSizeLimit", iSizeLimit.ToString());
            writer.WriteAttributeString("iStartDay", iStartDay.ToString());
            writer.WriteAttributeString("iHour", iHour.ToString());
            writer.WriteAttributeString("iMinute", iMinute.ToString());
            writer.WriteAttributeString("shourdayweekmonth", shourdayweekmonth.ToString());
            writer.WriteAttributeString("FilePath", FilePath?.ToString());
            writer.WriteAttributeString("FileTime", FileTime.ToString());
            writer.WriteAttributeString("ItemTime", ItemTime.ToString());
            // Empty formulas are skipped entirely, which is why ReadXml may find them missing.
            if (!string.IsNullOrEmpty(FileGeneratorFormula))writer.WriteAttributeString("FileGeneratorFormula", FileGeneratorFormula);
            if (!string.IsNullOrEmpty(CustomTimeStampFormula))writer.WriteAttributeString("CustomTimeStampFormula", CustomTimeStampFormula);
           
            writer.WriteAttributeString("m_sDayoftheWeekChoice", m_sDayoftheWeekChoice?.ToString());
            writer.WriteAttributeString("m_iTimeFrameLength", m_iTimeFrameLength.ToString());
            writer.WriteAttributeString("m_bDaySpecificChoice", m_bDaySpecificChoice.ToString());
            writer.WriteAttributeString("m_bSpecifiedTime", m_bSpecifiedTime.ToString());
            writer.WriteAttributeString("m_bDayChoice", m_bDayChoice.ToString());
            writer.WriteAttributeString("m_bDayofWeekChoice", m_bDayofWeekChoice.ToString());

            writer.WriteAttributeString("PollValues", bPollValues.ToString());

            writer.WriteAttributeString("FileNameTimeLocal", FileNameTimeLocal.ToString());

            writer.WriteAttributeString("ItemTimeLocal", ItemTimeLocal.ToString());

            writer.WriteAttributeString("StartState", StartState.ToString());
            
            writer.WriteAttributeString("MultipleFileNamesCounter", m_bMultipleFileNamesCounter.ToString());
            writer.WriteAttributeString("SameFileName", m_bSameFileName.ToString());
            writer.WriteAttributeString("ArchiveTotalLimitLines", this.bArchiveTotalLimitLines.ToString());
            writer.WriteAttributeString("ArchiveTotalLimitLinesValue", this.iArchiveTotalLimitLinesValue.ToString());

            writer.WriteAttributeString("ArchiveTotalLimit", this.bArchiveTotalLimit.ToString());
            writer.WriteAttributeString("ArchiveTotalLimitValue", this.iArchiveTotalLimitValue.ToString());

            writer.WriteAttributeString("ArchiveTotalLimitBuffer", bArchiveTotalLimitBuffer.ToString());
            writer.WriteAttributeString("bNoValueDisplayOther", this.bNoValueDisplayOther.ToString());
            writer.WriteAttributeString("LanguageFormat", this.LanguageFormat?.ToString());
            writer.WriteAttributeString("NoValueDisplayOther", NoValueDisplayOther?.ToString());
            writer.WriteAttributeString("bQualityDisplayOther", this.bQualityDisplayOther.ToString());
            writer.WriteAttributeString("QualityDisplayOther", this.QualityDisplayOther?.ToString());
            writer.WriteAttributeString("ItemFileParsing", this.bItemFileParsing.ToString());
            writer.WriteAttributeString("ExcelFriendlyOutput", ExcelFriendlyOutput.ToString());
            
            writer.WriteAttributeString("ReadGroupUpdateTime", m_ReadGroupUpdateTime.ToString());
            // Must come last: XmlWriter rejects attributes once child content has started.
            m_headerformat.WriteXml(writer);
        }

        public Dictionary<string, object> GetOptions()
        {
            // Builds a new dictionary on each call, holding boxed copies of the values, so
            // changing an entry does not change these settings. ExcelFriendlyOutput, the formulas,
            // ItemTimestamp and HeaderFormat are not included.
            Dictionary<string, object> optionsList = new Dictionary<string, object>();

            optionsList.Add("bArchiveTotalLimit", bArchiveTotalLimit);
            optionsList.Add("iArchiveTotalLimitValue", iArchiveTotalLimitValue);
            optionsList.Add("bArchiveTotalLimitLines", bArchiveTotalLimitLines);
            optionsList.Add("iArchiveTotalLimitLinesValue", iArchiveTotalLimitLinesValue);
            optionsList.Add("bArchiveTotalLimitBuffer", bArchiveTotalLimitBuffer);
            optionsList.Add("LanguageFormat", LanguageFormat);
            optionsList.Add("bNoValueDisplayOther", bNoValueDisplayOther);
            optionsList.Add("bQualityDisplayOther", bQualityDisplayOther);
            optionsList.Add("NoValueDisplayOther", NoValueDisplayOther);
            optionsList.Add("QualityDisplayOther", QualityDisplayOther);
            optionsList.Add("FilePath", FilePath);
            optionsList.Add("bMultipleFileNamesCounter", bMultipleFileNamesCounter);
            optionsList.Add("bSameFileName", bSameFileName);

            optionsList.Add("iStartDay", iStartDay);
            optionsList.Add("iMinute", iMinute);
            optionsList.Add("iHour", iHour);
            optionsList.Add("shourdayweekmonth", shourdayweekmonth);
            optionsList.Add("iSizeLimit", iSizeLimit);
            optionsList.Add("bPollValues", bPollValues);
            optionsList.Add("bDeviceRead", bDeviceRead);
            optionsList.Add("NameFormat", NameFormat);
            optionsList.Add("Mode", this.Mode);
            optionsList.Add("FileChoice", FileChoice);
           
            optionsList.Add("FileTime", FileTime);
            optionsList.Add("ItemTime", ItemTime);
            optionsList.Add("FileNameTimeLocal", FileNameTimeLocal);
            optionsList.Add("ItemTimeLocal", ItemTimeLocal);
            optionsList.Add("StartState", StartState);
           
            return optionsList;
        }

      

        #endregion
    }


}
