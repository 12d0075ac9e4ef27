/*
 * Writes a fixed string value to one item when a trigger fires with any event other than OnFalse.
 * A DiagnosticItem gets the string through its own Write, and any other item is written through
 * its server as a single ItemContainer. It can also turn itself into XML text through a serializer
 * for the base Action type.
 */
using CommonInterfaces;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace Resources
{
    [Serializable]
    [XmlRoot(ElementName = "Action")]
    public class WriteValueAction : Action
    {
        /// <summary>
        /// Target item, public so XML serialization includes it; when null, Trigger does nothing.
        /// </summary>
        public EItem _Item;
        /// <summary>
        /// The value is kept as text, and nothing here converts it to the item's data type.
        /// </summary>
        public string _Value;
        
        public WriteValueAction() { }
        public WriteValueAction(EItem _OutputItem, string sValue) {
            _Item = _OutputItem;
            _Value = sValue;
        }

        public override string SerializeToXml()
        {
            System.Text.StringBuilder input = new StringBuilder();
            System.Xml.XmlWriter output = System.Xml.XmlWriter.Create(input);
            System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(Action));
            x.Serialize(output, this);
            return input.ToString();
        }


        public override void Trigger(TriggerEvent trig)
        {
        }

        public override void Trigger(TriggerEvent trig, Trigger thetrigger)
        {
            // Only OnFalse returns early; every other event, listed or not, reaches the write.
            switch (trig)
            {
                case TriggerEvent.OnWrite:
                    { break; }
                case TriggerEvent.OnTrue:
                    {
                        break;
                    }
                case TriggerEvent.OnLowToHigh:
                    {
                        break;
                    }
                case TriggerEvent.OnHighToLow:
                    {
                        break;
                    }
                case TriggerEvent.OnChange:
                    {
                        break;
                    }
                case TriggerEvent.OnLC:
                    { break; }
                case TriggerEvent.OnHC:
                    { break; }
                case TriggerEvent.OnFalse:
                    {
                        return;
                    }
                default:
                    break;
            }
            if (_Item != null)
            {
                // Diagnostic items are written directly with the string. Other items go through
                // their server in a one-element list that carries the literal 192 and the current
                // local time.
                if (_Item is DiagnosticItem)
                    (_Item as DiagnosticItem).Write(_Value);
                else
                    _Item.Server.WriteItems(new List<ItemContainer>() { new ItemContainer(_Item, _Value, (uint)192, DateTime.Now) });
            }
        }

        internal override void Create()
        {
        }
    }
}
