/*
 * Turns an Alarm and Event notification into a value built from selected standard attributes.
 * Attributes holds StandardAttributes member names. With one name, GetValue returns that field's
 * raw object; with several, it joins their text using Separator.
 */
namespace Resources
{
    using System;
    /// <summary>
    /// This is used for converting an item's Data Source Value into a more user readable form.  Typically used in OPC-AE is that each Event Notification instance has a different Category ID.  It is not submitted with the Event Notification.
    /// </summary>
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using Opc.Ae;

    [Serializable]
    public struct DAValue
    {
        /// <summary>
        /// Each entry must be the exact name of a StandardAttributes member, because Enum.Parse
        /// below throws on any other string.
        /// </summary>
        public List<string> Attributes;
        public char Separator;

        public DAValue(List<string> atts, char separator)
        {
            Attributes = atts;
            Separator = separator;
        }

        public object GetValue(EventNotification eventnote)
        {
            object ret = null;
            // More than one attribute yields a string, while exactly one yields the field itself,
            // for example the DateTime from Time.
            if (Attributes.Count > 1)
                ret = GetString(eventnote);
            else
            {
                string att = (string)Attributes[0];
                ret = GetValueFromAttribute(att, eventnote);
            }

            return ret;
        }

        private object GetValueFromAttribute(string attribute, EventNotification eventnote)
        {
            object ret = null;
            // Members that parse but are not listed in the switch end in NotImplementedException.
            StandardAttributes parsed = (StandardAttributes)Enum.Parse(typeof(StandardAttributes), attribute);
            switch (parsed)
            {
                case StandardAttributes.Source:
                    ret = eventnote.SourceID;
                    break;
                case StandardAttributes.Time:
                    ret = eventnote.Time;
                    break;
                case StandardAttributes.Type:
                    ret = eventnote.EventType;
                    break;
                case StandardAttributes.EventCategory:
                    ret = eventnote.EventCategory;
                    break;
                case StandardAttributes.Severity:
                    ret = eventnote.Severity;
                    break;
                case StandardAttributes.Message:
                    ret = eventnote.Message;
                    break;
                default:
                    throw new NotImplementedException("Enum StandardAttributes: " + parsed.ToString());
            }

            return ret;
        }

        public string GetString(EventNotification eventnote)
        {
            string ret = "";
            foreach (var att in Attributes)
            {
                ret += GetValueFromAttribute(att, eventnote)?.ToString();
                // A zero Separator appends nothing, so the values run together.
                if(Separator>0)
                    ret += Separator.ToString();
            }

            // This removes the separator left after the last value: with Source and Severity and
            // ',' the text "Tank1,500," becomes "Tank1,500". A last value that itself ends in the
            // separator loses it too.
            ret = ret.TrimEnd(Separator);

            return ret;
        }
    }
}
