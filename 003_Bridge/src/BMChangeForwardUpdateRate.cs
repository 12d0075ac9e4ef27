/*
 * Exposes a callable method that resubscribes a set of items in the transfer engine at a requested
 * update rate. The constructor copies the initial properties and registers two inputs, an
 * XML-serialized ID list and a rate in milliseconds, plus one integer output. Call strips a
 * "Forward item." prefix from each ID, looks it up in the engine's flat item table, unsubscribes
 * the matches, enables them and subscribes them again, then reports the rate the engine handed
 * back. CsvItems is cleared at each call and afterwards holds that call's matched items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resources;
using PlugIn;
using Expert_Server_Configuration;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Xml;
using ItemProperties = PlugIn.ItemProperties;


namespace Bridge
{
    public class BMChangeForwardUpdateRate : IDeviceItem,IDeviceMethod
    {
        DataTransferEngine VirtualServer;
        UAServerCreator serverCreator;
        private readonly IDevice device;
        public bool Enabled { get; set; }
        /// <summary>
        /// Items matched in the latest Call.
        /// </summary>
        public List<EVirtualItem> CsvItems { get; private set; } = new List<EVirtualItem>();
        public List<EVirtualItem> ForwardItems { get; private set; } = new List<EVirtualItem>();
        public ChildType Type { get { return ChildType.Method; } set { } }
        public ItemProperties Properties { get; set; } = new ItemProperties();
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }
        public int Refs { get; set; } = 0;
        public uint TypeDefinition { get; set; } = 0;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        /// <summary>
        /// Same argument layout as the direction method: children are added with Dictionary.Add, so
        /// argument IDs must be unique.
        /// </summary>
        public BMChangeForwardUpdateRate(string name,string methodID,DataTransferEngine theserver, UAServerCreator servercreator,IDevice device,ItemProperties initialproperties)
        {
            Name = name;
            VirtualServer = theserver;
            serverCreator = servercreator;
            this.device = device;
            ItemID = methodID;
            Properties = new ItemProperties();
            Properties.DataType = initialproperties.DataType;
            Properties.Value = initialproperties.Value;
            Properties.StatusCode = initialproperties.StatusCode;
            Properties.Writeable = initialproperties.Writeable;
            Properties.Description = initialproperties.Description;
            CreateInputArguments();
            CreateOutputArguments();
        }
        private void CreateInputArguments()
        {
            ItemProperties newproperties = new ItemProperties();
            newproperties.DataType = typeof(System.String);
            newproperties.Value = "";
            Properties.StatusCode = 0;
            newproperties.Writeable = true;
            newproperties.Description = "The ItemID's to update the rate on";
            BridgeAttribute attribute = new BridgeAttribute("Item IDs", this.ItemID + ".Item IDs", BridgeAttribute.AttributeItems.InputArgument, newproperties, null);
            Children.Add(attribute.ItemID, attribute);
            newproperties = new ItemProperties();
            newproperties.DataType = typeof(System.Int32);
            newproperties.Value = 0;
            Properties.StatusCode = 0;
            newproperties.Writeable = true;
            newproperties.Description = "The update rate to use in milliseconds";
            // Call reads this rate from index 1 of its input list, after the ID list at index 0.
            attribute = new BridgeAttribute("Update rate", this.ItemID + ".Update rate", BridgeAttribute.AttributeItems.InputArgument, newproperties, null);
            Children.Add(attribute.ItemID, attribute);
        }

        private void CreateOutputArguments()
        {
            ItemProperties newproperties = new ItemProperties();
            newproperties.DataType = typeof(System.Int32);
            newproperties.Value = 0;
            Properties.StatusCode = 0;
            newproperties.Writeable = false;
            newproperties.Description = "The update rate that was successfully used (could be different depending on the server accepted rates)";
            // Stays 0 until a call with a numeric rate writes the engine's result here.
            BridgeAttribute attribute = new BridgeAttribute("Update rate used", this.ItemID + "." + BridgeAttribute.AttributeItems.OutputArgument.ToStringCached(), BridgeAttribute.AttributeItems.OutputArgument, newproperties, null);
            Children.Add(attribute.ItemID, attribute);
        }

        public List<IDeviceChild> Browse()
        {
            return new List<IDeviceChild>();
        }

        public List<IDeviceItem> GetInputArguments()
        {
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }

        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();
            
        }

        public int DecreaseRef()
        {
            // Floors at zero so the count never goes negative.
            if (Refs > 0)
                Refs--;
            return Refs;
        }

        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        public void SetValue(object value)
        {
            // The Resources variant copies the status Code and also walks the attribute tree.
            if (value is Resources.ItemProperties newvalue)
            {
                Properties.Value = newvalue.Value;
                Properties.StatusCode = newvalue.StatusCode.Code;
                Properties.SourceTimestamp = newvalue.SourceTimestamp;
                Properties.ResultID = newvalue.ResultID;
                Properties.PendingPropertyUpdate = true;
                SetAttributeValues(newvalue);
            }
            else if (value is ItemProperties newvalue2)
            {
                Properties.Value = newvalue2.Value;
                Properties.StatusCode = newvalue2.StatusCode;
                Properties.SourceTimestamp = newvalue2.SourceTimestamp;
                Properties.ResultID = newvalue2.ResultID;
                Properties.PendingPropertyUpdate = true;
            }
            else
            {
                // Any other value is stored as is, with status 0 and the current UTC time.
                Properties.Value = value;
                Properties.StatusCode = 0;
                Properties.SourceTimestamp = DateTime.UtcNow;
            }
        }

        private void SetAttributeValues(Resources.ItemProperties props)
        {
            foreach (var child in Children.Values)
            {
                CheckForUpdate(child, props);
            }
        }
        private void CheckForUpdate(IDeviceChild attribute, Resources.ItemProperties props)
        {
            SetValue(attribute, props);
            foreach (var child in attribute.Children.Values)
            {
                CheckForUpdate(child, props);
            }
        }

        private void SetValue(IDeviceChild attribute, Resources.ItemProperties props)
        {
        }
        public List<object> Call(List<object> inputarguments)
        {
            var outputarguments = GetOutputArguments();
            CsvItems.Clear();
            var itemids = inputarguments[0];
            var updaterate = inputarguments[1];
            var items = DeSerializeFromXml(itemids as string);
            foreach (string item in items)
            {
                // Replace removes every occurrence, not just a leading one, e.g. "Forward
                // item.Tank1.Level" becomes "Tank1.Level".
                string realitem = item.Replace("Forward item.", "");
                EVirtualItem vi;
                // Unmatched IDs are skipped; matched items get EnableOnAdd set even if the rate
                // later fails to parse.
                if (VirtualServer.FlatItems.TryGetValue(realitem, out vi)){
                    vi.EnableOnAdd = true;
                    CsvItems.Add(vi);
                }
            }
            int converteddata;
            // A null or non-numeric rate skips resubscription, and the output keeps its earlier
            // value: 0, or the rate from the last successful call.
            if (int.TryParse(updaterate?.ToString(), out converteddata))
            {
                // Items are unsubscribed, enabled and subscribed again; the rate goes by ref, so
                // the engine can change it, and the reported value is the one it returns, e.g. a
                // request of 250 that the engine adjusts is reported as the adjusted figure.
                VirtualServer.UnSubscribeToItems(CsvItems.Cast<EItem>().ToList(),true);
                CsvItems.ForEach(i => i.SetEnabled(true));
                VirtualServer.SubscribeToItems(CsvItems.Cast<EItem>().ToList(), ref converteddata);
                // FirstOrDefault with the null check skips the write if no output argument exists.
                outputarguments.FirstOrDefault()?.SetValue(converteddata);
            }
            List<object> returnvalues = new List<object>();
            foreach (var item in outputarguments)
            {
                returnvalues.Add(item.Properties.Value);
            }
            return returnvalues;
        }

        /// <summary>
        /// Parses the XmlSerializer List&lt;string&gt; format; malformed XML throws before any item
        /// is changed.
        /// </summary>
        private List<String> DeSerializeFromXml(string xmllistofitems)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<string>));
            XDocument doc = XDocument.Parse(xmllistofitems);

            List<String> itemids = null;

            using (XmlReader reader = doc.CreateReader())
            {
                object test = serializer.Deserialize(reader);
                itemids = test as List<String>;
            }
            return itemids;
        }

        /// <summary>
        /// Has no effect; values are only stored through SetValue.
        /// </summary>
        public void AddValueToQueue(object value)
        {
        }
    }

}
