/*
 * Carries a value with a numeric status code and source and server timestamps as a plain struct.
 * Shorter constructors fill missing timestamps with the local time, reading the clock once for
 * each, so the two timestamps can differ slightly. Values are formatted by
 * ItemProperties.ConvertValueToString, while FormatArrayValue here is a separate, simpler joiner.
 */
using System;


namespace Resources
{
    //A structure which holds information on a data item's value, quality and timestamp

    public struct ItemVQT
    {
        public object Value;
        public uint StatusCode;
        public DateTime SourceTimeStamp;
        public DateTime ServerTimeStamp;



        public ItemVQT(object value, uint _StatusCode) :
            this(value, _StatusCode, DateTime.Now)
        {
        }

        public ItemVQT(object value, uint _StatusCode, DateTime _SourceTimeStamp) :
            this(value, _StatusCode, _SourceTimeStamp, DateTime.Now)
        {


        }

        public ItemVQT(object value, uint _StatusCode, DateTime _SourceTimeStamp, DateTime _ServerTimeStamp)
        {
            Value = value;
            StatusCode = _StatusCode;
            SourceTimeStamp = _SourceTimeStamp;
            ServerTimeStamp = _ServerTimeStamp;


        }


        /// <summary>
        /// The status code under the name the archive and MQTT writers use.
        /// </summary>
        public uint Quality => StatusCode;

        public string GetValueAsString()
        {

            return ItemProperties.ConvertValueToString(Value);

        }


        /// <summary>
        /// Joins elements with ", " and trims trailing commas and spaces; it has no element limit
        /// and no special handling of events.
        /// </summary>
        public static string FormatArrayValue(object ovalue)
        {

            string svar = "";

            foreach (object o in ovalue as Array)
            {
                svar += o.ToString() + ", ";
            }

            svar = svar.TrimEnd(new char[] { ',', ' ' });

            return svar;
        }
    }
}
