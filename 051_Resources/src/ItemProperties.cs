/*
 * Holds the mutable state of one item (its value with an update counter, status code, timestamps,
 * data type, description and flags) and turns values of many OPC kinds into display strings. The
 * UseStatusCode flag decides how SetQuality and GetQuality read a number: either as a full OPC UA
 * status code, or as a classic quality byte mapped to a UA code with the byte kept in the flag
 * bits. State is copied in three ways: the copy constructor, Set and ShallowCopy. The first two go
 * through the property setters, which bump the update count and may raise the pending-property
 * flag, so their order of assignment matters. Serialization hooks clear Validated while the object
 * is being written.
 */
using System;

using System.Collections.Generic;
using Resources.Extensions;
using System.Runtime.Serialization;



namespace Resources
{
    [Serializable]
    public class ItemProperties
    {

        /// <summary>
        /// Incremented by every Value assignment and by InternalSetValue when it is asked to count;
        /// the copy constructor and Set overwrite it with the source's count.
        /// </summary>
        public ulong UpdateCount { get; set; } = 0;

        public int NaturalOrder { get; set; } = -1; //Specifies the natural orderng from the PLC/Data component

        /// <summary>
        /// The status code is left out of binary serialization and comes back as the struct's
        /// default after deserialization, not as the initializer's value.
        /// </summary>
        [field: NonSerialized]
        public Opc.Ua.StatusCode StatusCode { get; set; } = new Opc.Ua.StatusCode(1u);

        public bool UseStatusCode { get; set; } = false;

        /// <summary>
        /// Value and ResultID are not serialized either; after deserialization they are null and 0.
        /// </summary>
        [NonSerialized]
        private object _Value = null;

        [NonSerialized]
        private int _resultID = 0;

        /// <summary>
        /// Raised by the DataType setter and cleared by the first read of PendingPropertyUpdate.
        /// </summary>
        private bool m_pendingpropertyupdate = false;

        private int m_buffersize = 10000;

        /// <summary>
        /// Defaults are applied through the setters, with side effects. With UseStatusCode false,
        /// SetQuality(8u) goes to GetStatusCodeFromOPCQuality, and since 8 is below 0x40 it yields
        /// a Bad code with flag bits 8. Value = "" raises UpdateCount from 0 to 1. DataType changes
        /// from null, so PendingPropertyUpdate reads true once.
        /// </summary>
        public ItemProperties()
        {

            UpdateRate=-1;
            Writeable=true;
            SetQuality(8u);
            ResultID = 0;
            Value = "";
            SourceTimestamp=DateTime.Now;
            DataType = typeof(EItem.UnknownType);
            Description="";
            Validated = false;
        }

        /// <summary>
        /// Copies the status code directly instead of going through SetQuality. UpdateCount is
        /// assigned after Value, so the increment made by the Value setter is replaced by the
        /// source's count. ServerTimestamp, BufferSize, ItemLocation and DDEAccessName are not
        /// copied and keep their defaults. SourceSystemTimestamp is set to the current time by the
        /// SourceTimestamp setter, and Validated becomes true whatever the source held.
        /// </summary>
        public ItemProperties(ItemProperties properties)
        {          
            UpdateRate = properties.UpdateRate;
            Writeable = properties.Writeable;
            ResultID = properties.ResultID;
            // A null source value becomes an empty string.
            Value = (properties.Value == null) ? "" : properties.Value;
            SourceTimestamp = properties.SourceTimestamp;
            UseStatusCode = properties.UseStatusCode;
            // The status code is copied in both modes, so classic quality in the flag bits is kept.
            StatusCode = properties.StatusCode;
            DataType = (properties.DataType == null) ? null : properties.DataType;
            Description = (properties.Description == null) ? "" : properties.Description;
            Validated = true;
            // The dictionary is shared with the source, not duplicated.
            OriginalItemProperties = properties.OriginalItemProperties;
            UpdateCount = properties.UpdateCount;
            NaturalOrder = properties.NaturalOrder;
        }

        public Dictionary<string, string> OriginalItemProperties { set; get; }

        public int UpdateRate { set; get; }

        public bool Writeable { set; get; }

        public int ResultID
        {
            set { _resultID = value; }
            get { return _resultID; }
        }

        /// <summary>
        /// Every assignment counts as an update, even when the new value equals the old one;
        /// InternalSetValue can store a value without counting.
        /// </summary>
        public object Value
        {
            set 
            { 
                InternalSetValue(value, true); 
            }
            get 
            {
                   return _Value; 
            }
        }

        private DateTime _sourcetimestamp { get; set; }

        public DateTime SourceSystemTimestamp { get; set; }

        /// <summary>
        /// Setting the source timestamp also records, in SourceSystemTimestamp, the local time at
        /// which it was set.
        /// </summary>
        public DateTime SourceTimestamp
        {
            get
            {
                return _sourcetimestamp;
            }
            set
            {
                _sourcetimestamp = value;
                SourceSystemTimestamp= DateTime.Now;
            }
        }

        public DateTime ServerTimestamp { get; set; }

        private Type m_datatype;

        /// <summary>
        /// Only a change of type raises the pending flag; assigning the same Type again leaves the
        /// flag as it is.
        /// </summary>
        public Type DataType
        {
            set 
            {
                if (m_datatype != value)
                    PendingPropertyUpdate = true;

                m_datatype = value; 
            }
            get
            { 
                return m_datatype; 
            }

        }

        public string Description { set; get; }

        public bool Validated {  set; get; }

        /// <summary>
        /// Read-and-clear: the first read after a type change returns true and resets the flag, so
        /// a second read returns false. Any read, including one from logging or a debugger,
        /// consumes the notice. The setter is private, so only this class can raise it.
        /// </summary>
        public bool PendingPropertyUpdate {
            private set
            { 
                m_pendingpropertyupdate  = value;
            }

            get
            {
                if (m_pendingpropertyupdate)
                {
                    m_pendingpropertyupdate = false;
                    return true;
                }
                else
                    return m_pendingpropertyupdate;
            }
        }

        public int BufferSize {

            set
            {
                m_buffersize = value;

            }

            get
            {
                return m_buffersize;
            }

            
        }

        /// <summary>
        /// Timestamps are shown as long time strings without the date, and a null Value prints as
        /// empty. The quality line wraps GetQuality in an Opc.Da.Quality for its text.
        /// </summary>
        public override string ToString()
        {

            string svar = "";


            svar += "DataType: " + DataType.ToString() + Environment.NewLine;
            svar += "Writeable: " + Writeable.ToString() + Environment.NewLine;
            svar += "UpdateRate: " + UpdateRate.ToString() + Environment.NewLine;
            svar += "Quality: " + new Opc.Da.Quality((short)GetQuality()).ToString() + Environment.NewLine;
            svar += "Value: " + Value?.ToString()  + Environment.NewLine; 
            svar += "SourceTimestamp: " + SourceTimestamp.ToLongTimeString() + Environment.NewLine;
            svar += "ServerTimestamp: " + ServerTimestamp.ToLongTimeString() + Environment.NewLine;
            svar += "Description: " + Description + Environment.NewLine;
            svar += "ResultID: " + ResultID.ToString() + Environment.NewLine;

            return svar;
        }

        #region Quality Property

        public enum QualityDescription
        {
            Good =0,
            Bad =1,
            Uncertain =2,
        }

        /// <summary>
        /// Same classification as ItemContainer.GetQualityDescription, but driven by this object's
        /// own UseStatusCode. In classic mode, for example, flag bits 0xC0 give Good, 0x50 give
        /// Uncertain and 0x10 give Bad, while 0xA0 matches none of the tests and ends as Uncertain.
        /// </summary>
        public virtual QualityDescription GetQualityDescription()
        {

            if (UseStatusCode)
            {

                if (Opc.Ua.StatusCode.IsGood(StatusCode))
                {

                    return QualityDescription.Good;

                }

                if (Opc.Ua.StatusCode.IsBad(StatusCode))
                {

                    return QualityDescription.Bad;

                }
            }
            else
            {
                int qualitybits = (int)StatusCode.FlagBits; 

                if ((qualitybits > 0x3f) && (qualitybits < 0x80))
                {

                    return QualityDescription.Uncertain;

                }

                if (qualitybits < 0x40)
                {

                    return QualityDescription.Bad;

                }

                if ((qualitybits !=0) && (qualitybits >= 0xc0 && qualitybits <= 0xff))
                {

                    return QualityDescription.Good;

                }
            }

            return QualityDescription.Uncertain;
        }

        /// <summary>
        /// Returns the number in the form SetQuality(uint) accepts, so the two round-trip. In
        /// classic mode, SetQuality(0xC0) stores a Good code with flag bits 0xC0, and this method
        /// returns 0xC0 again. In UA mode it returns the whole code.
        /// </summary>
        public virtual uint GetQuality()
        {

            if (UseStatusCode)
            {

                return StatusCode.Code;

            }
            else
            {
                return StatusCode.FlagBits;
            }

        }

        /// <summary>
        /// The quality as a number: set and read through SetQuality/GetQuality.
        /// </summary>
        public uint Quality
        {
            get { return GetQuality(); }
            // The meaning of the number depends on UseStatusCode at the moment of the call, so
            // that flag must be set before the quality.
            set { SetQuality(value); }
        }

        /// <summary>
        /// Where the item lives in its source (e.g. the location of an Xi value), used to name
        /// exported ranges and bindings.
        /// </summary>
        public string ItemLocation { get; set; }

        /// <summary>
        /// The DDE access name of the item, where its source gives one.
        /// </summary>
        public string DDEAccessName { get; set; }

        /// <summary>
        /// The source timestamp under the name the archive writers use.
        /// </summary>
        public DateTime Timestamp
        {
            get { return SourceTimestamp; }
            set { SourceTimestamp = value; }
        }

        // This sets a new overall quality code. Used when validating a new value
        public virtual void SetQuality(Opc.Ua.StatusCode quality)
        {
            // Stored as given in either mode; in classic mode GetQuality then reports only its
            // flag bits.
            StatusCode = quality;

        }

        // This sets either an OPC DA style qquality status or an OPC UA quality coad status depending upon configuration
        public virtual void SetQuality(uint quality)
        {
            // In UA mode the number is taken as a full status code; otherwise it is treated as a
            // classic quality and mapped by range.
            if (UseStatusCode)
            {
                SetQuality(new Opc.Ua.StatusCode(quality));
            }
            else
                StatusCode = GetStatusCodeFromOPCQuality(quality);
        }

        #endregion

        /// <summary>
        /// Returns a new item containing shallow copies of the data
        /// </summary>
        /// <returns></returns>
        public object ShallowCopy()
        {
            // MemberwiseClone copies fields without running setters. UpdateCount and the pending
            // flag are therefore copied unchanged, and reference members such as Value, DataType
            // and OriginalItemProperties are shared with the original.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Runs just before serialization. It saves Validated in a field and clears it, so the
        /// written object carries Validated false; RestoreObject puts the saved value back
        /// afterwards.
        /// </summary>
        [OnSerializing()]
        void CleanObject(StreamingContext context)
        {

            validated = Validated;
            Validated = false;
        }

        [OnSerialized()]
        void RestoreObject(StreamingContext context)
        {

            Validated = validated;
        }


        bool validated;

        /// <summary>
        /// A null value gives "null" here.
        /// </summary>
        public string GetValueAsString()
        {

            return ConvertValueToString(Value);

        }


        /// <summary>
        /// Produces text only for the EncodeableObject encoding; any other encoding yields an empty
        /// string. The result is the body's type name and " {", followed by " ( Name = value )" for
        /// each property that Opc.Ua.Utils.GetDataMemberName returns a name for.
        /// </summary>
        private static string FormatExtentionObject(Opc.Ua.ExtensionObject extensionObject)
        {
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();

            if (extensionObject.Encoding == Opc.Ua.ExtensionObjectEncoding.EncodeableObject)
            {
                Opc.Ua.IEncodeable encodeable = extensionObject.Body as Opc.Ua.IEncodeable;

                buffer.Append(encodeable.GetType().Name);
                buffer.Append(" {");
                if (encodeable != null)
                {
                    System.Reflection.PropertyInfo[] properties = encodeable.GetType().GetProperties();

                    for (int ii = 0; ii < properties.Length; ii++)
                    {
                        string name = properties[ii].Name;

                        object value = null;

                        // The getter is found as the first accessor whose return type matches the
                        // property type; a setter returns void and never matches. If invoking it
                        // throws, the error is logged and the value stays null.
                        System.Reflection.MethodInfo[] accessors = properties[ii].GetAccessors();

                        for (int jj = 0; jj < accessors.Length; jj++)
                        {

                            if (accessors[jj].ReturnType == properties[ii].PropertyType)
                            {
                                try
                                {
                                    value = accessors[jj].Invoke(extensionObject.Body as Opc.Ua.IEncodeable, null);
                                }
                                catch (Exception ex)
                                {
                                    Debugging.LogTrace.WriteError("Error in formatting the extension object: " + ex.ToString());

                                }
                                break;
                            }
                        }

                        // A Variant is unwrapped so that its inner value is printed.
                        if (value is Opc.Ua.Variant)
                        {
                            value = ((Opc.Ua.Variant)value).Value;
                        }

                        var datamembername = Opc.Ua.Utils.GetDataMemberName(properties[ii]);

                        if (datamembername != null)
                            buffer.Append(string.Format(" ( {0} = {1} )", name, (value != null) ? value.ToString() : null));
                    }
                }
            }

            return buffer.ToString();
        }

        public void InternalSetValue(object value, bool increment_count)
        {
            _Value = value;

            if (increment_count)
            {
                UpdateCount++;
            }
        }
        /// <summary>
        /// Equal timestamps mean the stored value is replaced without counting an update; any
        /// difference counts one.
        /// </summary>
        public void InternalSetValue(object value, System.DateTime current, System.DateTime update)
        {

                if (DateTime.Compare(current, update) == 0)
                {
                    InternalSetValue(value, false);

                }
                else
                {

                    InternalSetValue(value, true);
                }
            
        }

        /// <summary>
        /// Copies another instance through the setters. UseStatusCode is set before SetQuality, so
        /// the number GetQuality reads from the source is taken back in the same mode. In classic
        /// mode this rebuilds the code from the flag bits alone: flag bits 0xC0, for example,
        /// become a Good code with flag bits 0xC0, whatever the upper bits were. UpdateCount
        /// follows Value and replaces the setter's increment, and DataType raises the pending flag
        /// only if the type differs.
        /// </summary>
        public void Set(ItemProperties properties)
        {

            UpdateRate = properties.UpdateRate;
            Writeable = properties.Writeable;
            ResultID = properties.ResultID;
            Value = (properties.Value == null) ? "" : properties.Value;
            SourceTimestamp = properties.SourceTimestamp;
            ServerTimestamp = properties.ServerTimestamp;
            Description = (properties.Description == null) ? "" : properties.Description;
            Validated = true;
            OriginalItemProperties = properties.OriginalItemProperties;
            UpdateCount = properties.UpdateCount;
            NaturalOrder = properties.NaturalOrder;
            DataType = (properties.DataType == null) ? null : properties.DataType;
            UseStatusCode = properties.UseStatusCode;
            SetQuality(properties.GetQuality());

        }

        /// <summary>
        /// Maps a classic quality to a UA code by range: above 0xFF is Bad, 0xC0 to 0xFF is Good,
        /// 0x40 to 0xBF is Uncertain, and 0 to 0x3F is Bad. For example, 0xD8 gives Good, 0x80
        /// gives Uncertain and 0x100 gives Bad.
        /// </summary>
        public static Opc.Ua.StatusCode GetStatusCodeFromOPCQuality(uint quality)
        {
            Opc.Ua.StatusCode statusCode = Opc.Ua.StatusCodes.Good;

            if (quality > 0xFF)
                statusCode = Opc.Ua.StatusCodes.Bad;
            else if (quality >= 0xC0)
                statusCode = Opc.Ua.StatusCodes.Good;
            else if (quality >= 0x40)
                statusCode = Opc.Ua.StatusCodes.Uncertain;
            else if (quality >= 0)
                statusCode = Opc.Ua.StatusCodes.Bad;
            else
                statusCode = Opc.Ua.StatusCodes.Good;


            // The original quality is written into the code's flag bits, which is where GetQuality
            // and the classic-mode quality checks read it back.
            statusCode.SetFlagBits((uint)quality);


            return statusCode;
        }

        /// <summary>
        /// Joins the elements with the current culture's list separator and writes "(null)" for
        /// null elements. Event notifications are written as fields separated by "-&gt;", each
        /// event ended by "--&gt;&gt;". One counter covers both kinds of element: an event ends the
        /// loop once the counter passes 100, and any other element ends it once the counter passes
        /// 10000, with an error logged.
        /// </summary>
        public static string FormatArrayValue(object ovalue)
        {



            string svar = "";
            int i = 0;


            string sep = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;

            bool hasAnyEvents = false;

            foreach (object o in ovalue as System.Array)
            {

                if (o == null)
                    svar += "(null)" + sep;
                else

                if (o.GetType() == typeof(Opc.Ae.EventNotification))

                {
                    hasAnyEvents = true;

                    Opc.Ae.EventNotification oan = (Opc.Ae.EventNotification)o;

                    i++;

                    string changestring = "";

                    // The names of the ENABLED, ACTIVE and ACKED flags that are set in NewState
                    // are joined with " AND ".
                    if ((oan.NewState & Opc.Ae.ConditionState.ENABLED) != 0)
                    {
                        changestring += Opc.Ae.ConditionState.ENABLED.ToString();

                    }

                    if ((oan.NewState & Opc.Ae.ConditionState.ACTIVE) != 0)
                    {

                        if (changestring != "")
                            changestring += " AND ";

                        changestring += Opc.Ae.ConditionState.ACTIVE.ToString();
                    }

                    if ((oan.NewState & Opc.Ae.ConditionState.ACKED) != 0)
                    {
                        if (changestring != "")
                            changestring += " AND ";

                        changestring += Opc.Ae.ConditionState.ACKED.ToString();

                    }

                    string attributes = "";

                    if (oan.Attributes != null)
                    {

                        foreach (object o2 in oan.Attributes)
                        {
                            // Each attribute is followed by " , " and only the last character is
                            // removed afterwards, so attributes A and B give "A , B ,".
                            attributes += o2.ToString() + " , ";
                        }

                        if (attributes != "")
                            attributes = attributes.Remove(attributes.Length - 1, 1);

                    }


                    svar = svar + oan.Time.ToString()
                        + "->" + oan.Severity.ToString()
                        + "->" + oan.SourceID?.ToString()
                        + "->" + oan.ConditionName?.ToString()
                        + "->" + oan.Message?.ToString()
                        + "->" + oan.AckRequired.ToString()
                        + "->" + oan.EventType.ToString()
                        + "->" + oan.EventCategory.ToString()
                        + "->" + oan.SubConditionName?.ToString()
                        + "->" + changestring
                        + "->" + oan.Quality.ToString()
                        + "->" + oan.ActorID?.ToString()
                        + "->" + oan.ActiveTime.ToString()
                        + "->" + oan.ChangeMask.ToString()
                        + "->" + oan.ClientHandle?.ToString()
                        + "->" + oan.Cookie.ToString()
                        + "->" + attributes + "-->>";
                    if (i > 100)
                    {
                        break;
                    }

                }
                else
                {
                    i++;
                    svar += o?.ToString() + sep;

                    if (i > 10000)
                    {
                        Debugging.LogTrace.WriteError("23091801 - Gone over the limit for array size of 10,000.");
                        break;
                    }
                }
            }
            // Without events, trailing commas and spaces are trimmed; with any event, the last
            // four characters are removed, which is the "-->>" after a final event.
            if (hasAnyEvents == false)

                svar = svar.TrimEnd(new char[] { ',', ' ' });
            else
                svar = svar.Remove(svar.Length - 4, 4);

            return svar;
        }

        /// <summary>
        /// The checks run in order: null gives "null", any array goes to FormatArrayValue whatever
        /// its element type, and booleans give "True" or "False". ConditionState is matched with
        /// is, so derived condition types take its branch. EventNotification, ItemValueCollection
        /// and ExtensionObject need the exact type, so subclasses of those fall through to
        /// ToString.
        /// </summary>
        public static string ConvertValueToString(object value)
        {

            if (value == null)
            {
                return "null";
            }

            if (value.GetType().IsArray)
            {

                return FormatArrayValue(value);
            }

            // Format booleans to the VB standard
            if (value.GetType() == typeof(bool))
            {

                return ((bool)value) ? "True" : "False";
            }


            // Special formatting for certain object types
            if (value is Opc.Ua.ConditionState)
            {

                Opc.Ua.ConditionState oan = value as Opc.Ua.ConditionState;

                // A UA condition state is dumped as its properties joined with "->". The local
                // time shows the daylight-saving flag and the offset separated by " | ", and null
                // members print as empty.
                return oan.AccessRestrictions.ToString()
                    + "->" + oan.AddComment?.ToString()
                    + "->" + oan.AreEventsMonitored.ToString()
                    + "->" + oan.AutoReportStateChanges.ToString()
                    + "->" + oan.BranchId?.Value.ToString()
                    + "->" + oan.BrowseName?.ToString()
                    + "->" + oan.Categories?.ToString()
                    + "->" + oan.ChangeMasks.ToString()
                    + "->" + oan.ClientUserId?.Value.ToString()
                    + "->" + oan.Comment?.Value.ToString()
                    + "->" + oan.ConditionClassId?.Value.ToString()
                    + "->" + oan.ConditionClassName?.Value.ToString()
                    + "->" + oan.ConditionName?.Value.ToString()
                    + "->" + oan.ConditionSubClassId?.ToString()
                    + "->" + oan.ConditionSubClassName?.Value.ToString()
                    + "->" + oan.Description?.ToString()
                    + "->" + oan.Disable?.ToString()
                    + "->" + oan.DisplayName?.ToString()
                    + "->" + oan.Enable?.ToString()
                    + "->" + oan.EventId?.Value.ToString()
                    + "->" + oan.EventNotifier.ToString()
                    + "->" + oan.EventType?.Value.ToString()
                    + "->" + oan.Extensions?.ToString()
                    + "->" + oan.Handle?.GetPropertiesAsString()
                    + "->" + oan.Initialized.ToString()
                    + "->" + oan.LastSeverity?.Value.ToString()
                    + "->" + oan.LocalTime?.Value.DaylightSavingInOffset.ToString() + " | "
                    + oan.LocalTime?.Value.Offset.ToString()
                    + "->" + oan.Message?.Value.ToString()
                    + "->" + oan.ModellingRuleId?.ToString()
                    + "->" + oan.NodeClass.ToString()
                    + "->" + oan.NodeId?.ToString()
                    + "->" + oan.NodeSetDocumentation?.ToString()
                    + "->" + oan.NumericId.ToString()
                    + "->" + oan.Parent?.ToString()
                    + "->" + oan.Quality?.Value.ToString()
                    + "->" + oan.ReceiveTime?.Value.ToString()
                    + "->" + oan.ReferenceTypeId?.ToString()
                    + "->" + oan.ReleaseStatus.ToString()
                    + "->" + oan.Retain?.Value.ToString()
                    + "->" + oan.RolePermissions?.ToString()
                    + "->" + oan.Severity?.Value.ToString()
                    + "->" + oan.SourceName?.Value.ToString()
                    + "->" + oan.SourceNode?.Value.ToString()
                    + "->" + oan.Specification?.ToString()
                    + "->" + oan.SymbolicName?.ToString()
                    + "->" + oan.Time?.Value.ToString()
                    + "->" + oan.TypeDefinitionId?.ToString()
                    + "->" + oan.UserRolePermissions?.ToString()
                    + "->" + oan.UserWriteMask.ToString()
                    + "->" + oan.ValidationRequired.ToString()
                    + "->" + oan.WriteMask.ToString();



            }
            else
            if (value.GetType() == typeof(Opc.Ae.EventNotification))
            {
                Opc.Ae.EventNotification oan = (Opc.Ae.EventNotification)value;

                // Only the message of an AE event notification is returned.
                return oan.Message.ToString();


            }
            else
            if (value.GetType() == typeof(Opc.Hda.ItemValueCollection))
            {

                // An HDA collection shows just the value of its first entry. An empty collection,
                // or a failure such as a null first value, gives an empty string.
                if ((value as Opc.Hda.ItemValueCollection).Count > 0)
                {
                    try
                    {
                        return ((value as Opc.Hda.ItemValueCollection)[0].Value).ToString();
                    }
                    catch (Exception)
                    {
                        return "";
                    }
                }
                else
                {

                    return "";
                }
            }
            else
            {
                if (value.GetType() == typeof(Opc.Ua.ExtensionObject))
                {

                    return FormatExtentionObject(value as Opc.Ua.ExtensionObject);
                }
                else
                if (value.GetType() == typeof(String))
                {

                    return (value.ToString());

                }
            }

            return value.ToString();
        }



    }
}
