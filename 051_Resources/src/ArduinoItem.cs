/*
 * Represents one pin-based item under a parent resource. The constructor builds its name, browse
 * path and directory path from the pin and the parent. SetProperties stamps a new value with Good
 * status and the current local time. Read and Delete throw NotSupportedException.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Resources{
    [Serializable()]
    public class ArduinoItem : EItem{
        public int Pin { get; private set; }
        public ArduinoItem(Resource parent, int pin, ItemProperties properties):base(parent, properties){
            UserFriendlyName = properties.Description;
            Pin = pin;
            // The browse path is just the pin number, so pin 7 gives "7".
            base.BrowsePath = pin.ToString();
            if (parent != null)
                DirectoryPath.AddRange(parent.DirectoryPath);

            DirectoryPath.Add(new BrowseObject(GetType(), UserFriendlyName));
        }

        public override ItemProperties Read()
        {
            throw new NotSupportedException();
        }

        public override void Delete()
        {
            throw new NotSupportedException();
        }

        internal void SetProperties(object value){
            var newProperties = Properties;
            newProperties.Value = value;
            newProperties.StatusCode = Opc.Ua.StatusCodes.Good;
            newProperties.SourceTimestamp = DateTime.Now;

            base.SetProperties(newProperties);
        }
    }
}
