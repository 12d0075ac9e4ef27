/*
 * Exposes a parameterless method item that resynchronizes one bound item through the data transfer
 * engine. The constructor stores the item and the engine and builds a single boolean Success
 * output attribute. Call passes the item to Synchronize and records true, or records false if
 * Synchronize throws, so failures are reported through the output instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlugIn;
using Resources;
using Resources.Extensions;
using ItemProperties = PlugIn.ItemProperties;

namespace Bridge
{
    public class BMSynchronize : IDeviceItem, IDeviceChild, IDeviceMethod
    {
        /// <summary>
        /// The item that Call synchronizes; set once in the constructor and read on every Call.
        /// </summary>
        public EItem Item { get; private set; }

        private Resources.DataTransferEngine Server;

        public bool Enabled { get; set; }
        public ChildType Type { get => ChildType.Method; set { } }
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }
        public ItemProperties Properties { get; set; } = new ItemProperties();
        public int Refs { get; set; } = 0;
        public uint TypeDefinition { get; set; } = 0;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        /// <summary>
        /// Copies only DataType, Value, StatusCode, Writeable and Description from
        /// initialproperties; ServerID is left unset.
        /// </summary>
        public BMSynchronize(string name, string methodID, Resources.DataTransferEngine server, EItem item, IDeviceItem deviceitem, ItemProperties initialproperties)
        {
            Name = name;
            Item = item;
            Server = server;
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

        /// <summary>
        /// Adds nothing, so GetInputArguments returns an empty list and Call never reads
        /// inputarguments.
        /// </summary>
        private void CreateInputArguments()
        {
        }

        /// <summary>
        /// Adds the single output, named Success and keyed methodID + "." + the cached
        /// OutputArgument text; Call relies on it being the first output.
        /// </summary>
        private void CreateOutputArguments()
        {
            ItemProperties newproperties = new ItemProperties();
            newproperties.DataType = typeof(bool);
            newproperties.Value = false;
            Properties.StatusCode = 0u;
            newproperties.Writeable = false;
            newproperties.Description = "True if the synchronize succeeded";
            
            BridgeAttribute theattribute = new BridgeAttribute("Success", this.ItemID + "." + BridgeAttribute.AttributeItems.OutputArgument.ToStringCached(), BridgeAttribute.AttributeItems.OutputArgument, newproperties);
            Children.Add(theattribute.ItemID, theattribute);
        }

        public List<IDeviceChild> Browse()
        {
            return new List<IDeviceChild>() ;
        }

        public List<IDeviceItem> GetInputArguments()
        {
            // Every child must be a BridgeAttribute, because the as-cast result is dereferenced
            // directly.
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }

        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();
        }

        /// <summary>
        /// Stops at zero: Refs at 1 returns 0, and a further call still returns 0.
        /// </summary>
        public int DecreaseRef()
        {
            if (Refs > 0)
                Refs--;

            return Refs;
        }

        public int IncreaseRef()
        {
            Refs++;

            return Refs;
        }

        /// <summary>
        /// Only the Resources.ItemProperties form walks the attribute tree; the other forms update
        /// this item alone, and a raw value gets status 0 and the current UTC time.
        /// </summary>
        public void SetValue(object value)
        {
            if (value is Resources.ItemProperties props)
            {
                this.Properties.Value = props.Value;
                this.Properties.StatusCode = props.StatusCode.Code;
                this.Properties.SourceTimestamp = props.SourceTimestamp;
                this.Properties.ResultID = props.ResultID;
                this.Properties.PendingPropertyUpdate = true;

                SetAttributeValues(props);
            }
            else if (value is PlugIn.ItemProperties props2)
            {
                this.Properties.Value = props2.Value;
                this.Properties.StatusCode = props2.StatusCode;
                this.Properties.SourceTimestamp = props2.SourceTimestamp;
                this.Properties.ResultID = props2.ResultID;
                this.Properties.PendingPropertyUpdate = true;
            }
            else
            {
                this.Properties.Value = value;
                this.Properties.StatusCode = 0u;
                this.Properties.SourceTimestamp = DateTime.UtcNow;
            }
        }

        private void SetAttributeValues(Resources.ItemProperties props)
        {
            foreach (IDeviceChild child in Children.Values)
            {
                CheckForUpdate(child, props);
            }
        }

        private void CheckForUpdate(IDeviceChild attribute, Resources.ItemProperties props)
        {
            SetValue(attribute, props);

            foreach (IDeviceChild child in attribute.Children.Values)
            {
                CheckForUpdate(child, props);
            }
        }

        private void SetValue(IDeviceChild attribute, Resources.ItemProperties props)
        {

        }
        /// <summary>
        /// inputarguments is never read, so null or an empty list is accepted.
        /// </summary>
        public List<object> Call(List<object> inputarguments)
        {
            List<IDeviceItem> outputarguments = GetOutputArguments();

            try
            {
                // Synchronize takes a list of virtual items, so the single bound item is wrapped
                // in a one-element list.
                Server.Synchronize(new List<EVirtualItem>() { Item as EVirtualItem }, true);
                outputarguments.First().SetValue(true);
            }
            catch (Exception)
            {
                // Any exception is caught and turned into a false Success, so the caller gets a
                // failed result instead of an error.
                outputarguments.First().SetValue(false);
            }

            List<object> results = new List<object>();

            // Success is the only output, so the returned list holds exactly one value.
            foreach (IDeviceItem arg in outputarguments)
            {
                results.Add(arg.Properties.Value);
            }

            return results;
        }

        /// <summary>
        /// Not supported on this method item; every call throws NotImplementedException.
        /// </summary>
        public void AddValueToQueue(object value)
        {
            throw new NotImplementedException();
        }
    }
}
