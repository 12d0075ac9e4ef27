/*
 * Carries one reading of an item: its value, an OPC UA status code, source and server timestamps,
 * and optionally a message ID and CSV file name, next to a Sparkplug B metric and payload that
 * binary serialization skips. Constructors either take these values directly or copy them from the
 * item's Properties. Quality is read in one of two modes, chosen by the item's UseStatusCode flag:
 * the full UA code, or a classic quality byte kept in the code's flag bits. Formatting of values
 * and arrays as text is handed to the static helpers of ItemProperties.
 */
using System;


using Org.Eclipse.Tahu.Protobuf;

using Newtonsoft.Json;

namespace Resources
{

    //This is a data structure to hold static data of an item from an OPC Server

    [Serializable]
    public class ItemContainer : ISparkplugB
    {

        public EItem Item;
        public object Value;
        public Opc.Ua.StatusCode StatusCode=new Opc.Ua.StatusCode(1u);
        public System.DateTime SourceTimeStamp;
        public System.DateTime ServerTimeStamp;

        public int MessageID;

        public bool QualitySpecified = false;
        public bool SourceTimestampSpecified = false;
        public bool ServerTimestampSpecified = false;
        public string CSVFileName = "";

        /// <summary>
        /// The attribute targets the backing field, so the metric and payload are left out of
        /// binary serialization and come back null after deserialization, since initializers don't
        /// run then.
        /// </summary>
        [field: NonSerialized]
        public Payload.Types.Metric IMetric { set; get; } = new Payload.Types.Metric();

        [field: NonSerialized]
        public Payload IPayload { set; get; } = new Payload();


        /// <summary>
        /// Resolves to the five-argument uint overload and stamps the server timestamp with the
        /// local time at construction.
        /// </summary>
        public ItemContainer(EItem item, object value, uint _statuscode, DateTime _SourceTimeStamp) :
            this(item, value, _statuscode, _SourceTimeStamp, DateTime.Now)
        {


        }



        public ItemContainer(EItem item, object value, Opc.Ua.StatusCode statusCode, System.DateTime sourceTimestamp, System.DateTime servertimestamp)
        {

            Item = item;
            Value = value;
            StatusCode = statusCode;
            SourceTimeStamp = sourceTimestamp;
            ServerTimeStamp = servertimestamp;

        }


        public ItemContainer(EItem item, object value, uint _Statuscode, DateTime _SourceTimeStamp, DateTime _ServerTimeStamp)
        {

            Item = item;
            Value = value;
            StatusCode = new Opc.Ua.StatusCode(_Statuscode);
            SourceTimeStamp = _SourceTimeStamp;
            ServerTimeStamp = _ServerTimeStamp;
        }


        /// <summary>
        /// ServerTimeStamp is not assigned here and keeps DateTime's default value; the uint
        /// becomes a StatusCode through its implicit conversion.
        /// </summary>
        public ItemContainer(EItem _item, object value, uint _Statuscode, DateTime _SourceTimeStamp, int _MessID)
        {

            Item = _item;
            Value = value;
            StatusCode = _Statuscode;
            SourceTimeStamp = _SourceTimeStamp;
            MessageID = _MessID;



        }

        public ItemContainer(EItem _item, object value, uint _Statuscode, DateTime _SourceTimeStamp, int _MessID, string _sCSVFilename)
        {

            Item = _item;
            Value = value;
            StatusCode = _Statuscode;
            SourceTimeStamp = _SourceTimeStamp;
            MessageID = _MessID;
            CSVFileName = _sCSVFilename;
        }


        /// <summary>
        /// Reads the value and both timestamps from item.Properties, so item must not be null.
        /// </summary>
        public ItemContainer(EItem item, Opc.Ua.StatusCode statusCode):
            this(item, item.Properties.Value, statusCode, item.Properties.SourceTimestamp, item.Properties.ServerTimestamp)
        {


        }

        /// <summary>
        /// Takes the value, status code and timestamps from the item's current properties.
        /// </summary>
        public ItemContainer(EItem item) : this(item, item.Properties.StatusCode) { }

        /// <summary>
        /// The status code as a number (the classic quality or the UA code).
        /// </summary>
        public uint Quality => StatusCode.Code;



        /// <summary>
        /// Returns an empty string for a null value, where ItemProperties.ConvertValueToString
        /// would return "null"; other values end up formatted as that method formats them.
        /// </summary>
        public string GetValueAsString()
        {
      
            if (Value == null)
                return "";


            if (Value.GetType().IsArray)
                return FormatArrayValue(Value);


            if (Value.GetType() == typeof(Boolean))
                return ((Boolean)Value) ? "True" : "False";

            return ItemProperties.ConvertValueToString(Value);

        }


        public virtual uint GetQuality()
        {

            // A null Item falls back to classic mode, but a non-null Item must have Properties
            // set. In UA mode the whole 32-bit code is returned; otherwise only the flag bits are
            // returned, which is where the classic quality is stored.
            if(Item?.Properties.UseStatusCode ?? false)
            {
                return StatusCode.Code;
            }
            else
            {
                return StatusCode.FlagBits;
            }

        }

        public ItemProperties.QualityDescription GetQualityDescription()
        {

            if (Item?.Properties.UseStatusCode ?? false)
            {

                if (Opc.Ua.StatusCode.IsGood(StatusCode))
                {

                    return ItemProperties.QualityDescription.Good;

                }

                if (Opc.Ua.StatusCode.IsBad(StatusCode))
                {

                    return ItemProperties.QualityDescription.Bad;

                }
            }
            else
            {
                // Classic quality is bucketed by range: 0x40 to 0x7F is Uncertain, below 0x40 is
                // Bad, and 0xC0 to 0xFF is Good. Anything else, such as 0x9A or a value above
                // 0xFF, falls through to Uncertain, as does a UA code that is neither good nor
                // bad.
                int qualitybits = (int)StatusCode.FlagBits;

                if ((qualitybits > 0x3f) && (qualitybits < 0x80))
                {

                    return ItemProperties.QualityDescription.Uncertain;

                }

                if (qualitybits < 0x40)
                {

                    return ItemProperties.QualityDescription.Bad;

                }

                if ((qualitybits != 0) && (qualitybits >= 0xc0 && qualitybits <= 0xff ))
                {

                    return ItemProperties.QualityDescription.Good;

                }

            }

            return ItemProperties.QualityDescription.Uncertain;
        }


        public static string FormatArrayValue(object ovalue)
        {

            return ItemProperties.FormatArrayValue(ovalue);

        }

    }

}
