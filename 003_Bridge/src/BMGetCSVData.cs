/*
 * Exposes a method node that exports the server's virtual items as one CSV string, optionally
 * starting part way through the list. The constructor copies the initial properties and registers
 * one input and two output arguments as BridgeAttribute children, keyed by their ItemID. Browse
 * and the two argument getters read that Children map back. Call takes the items from the
 * UAServerCreator, trims them by the requested position, and hands them to the CSV exporter. It
 * returns the text together with a count that can be passed back as the next position. SetValue
 * updates the node's own Properties and, for a Resources.ItemProperties value, walks the whole
 * child tree.
 */
using Expert_Server_Configuration;
using PlugIn;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bridge
{
    /// <summary>
    /// Acts both as a browsable device item and as a callable method; Type always reports Method
    /// and ignores assignments.
    /// </summary>
    public class BMGetCSVData : IDeviceItem, IDeviceMethod
    {
        Resources.DataTransferEngine Server;
        private UAServerCreator ServerCreator { get; set; }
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
        /// Builds a fresh ItemProperties from five fields of initialproperties instead of keeping
        /// that instance. ItemID must be set before the argument builders run, because every child
        /// key is prefixed with it.
        /// </summary>
        public BMGetCSVData(string name, string methodID, UAServerCreator servercreator, ItemProperties initialproperties)
        {
            Name = name;
            ServerCreator = servercreator;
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

        void CreateInputArguments()
        {
            ItemProperties iprops = new ItemProperties();
            iprops.DataType = typeof(int);
            iprops.Value = "";
            iprops.StatusCode = 0;
            iprops.Writeable = false;
            iprops.Description = "Returns the comma separated value line that represents the bridge item";
            // The key is ItemID, a dot and the cached InputArgument name, so it is distinct from
            // the output keys; Children.Add throws on a repeated key.
            BridgeAttribute inputArgumentCSVData = new BridgeAttribute("CSVData", ItemID + "." + BridgeAttribute.AttributeItems.InputArgument.ToStringCached(), BridgeAttribute.AttributeItems.InputArgument, iprops, null);
            Children.Add(inputArgumentCSVData.ItemID, inputArgumentCSVData);
        }

        void CreateOutputArguments()
        {
            ItemProperties iprops = new ItemProperties();
            iprops.DataType = typeof(string);
            iprops.Value = "";
            iprops.StatusCode = 0;
            iprops.Writeable = false;
            iprops.Description = "Returns the comma separated value line that represents the bridge item";
            BridgeAttribute outputArgumentCSVData = new BridgeAttribute("CSVData", ItemID + "." + BridgeAttribute.AttributeItems.OutputArgument.ToStringCached(), BridgeAttribute.AttributeItems.OutputArgument, iprops, null);
            Children.Add(outputArgumentCSVData.ItemID, outputArgumentCSVData);
            iprops = new ItemProperties();
            iprops.DataType = typeof(int);
            iprops.Value = "";
            iprops.StatusCode = 0;
            iprops.Writeable = false;
            iprops.Description = "Returns the comma separated value line that represents the bridge item";
            // All three arguments share the Name "CSVData" and are told apart only by their ItemID
            // keys, this one ending in ".Remaining".
            BridgeAttribute outputArgumentCSVDataRemaining = new BridgeAttribute("CSVData", ItemID + ".Remaining", BridgeAttribute.AttributeItems.OutputArgument, iprops, null);
            Children.Add(outputArgumentCSVDataRemaining.ItemID, outputArgumentCSVDataRemaining);
        }


        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }

        public List<IDeviceItem> GetInputArguments()
        {
            // Every child must be a BridgeAttribute: the as-cast yields null for any other type,
            // and reading AttributeType then throws.
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }

        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Values.Where(c => (c as BridgeAttribute).AttributeType == BridgeAttribute.AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();
        }

        public int DecreaseRef()
        {
            // The count never goes below zero, so an extra release returns 0 rather than a
            // negative number.
            if (Refs > 0) Refs--;
            return Refs;
        }

        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        public void SetValue(object value)
        {
            // Resources.ItemProperties wraps its status, so only its Code is stored. Only this
            // branch also descends into the child tree.
            if (value is Resources.ItemProperties)
            {
                //update the attributes of the parent folders
                Resources.ItemProperties props = value as Resources.ItemProperties;
                Properties.Value = props.Value;
                Properties.StatusCode = props.StatusCode.Code;
                Properties.SourceTimestamp = props.SourceTimestamp;
                Properties.ResultID = props.ResultID;
                Properties.PendingPropertyUpdate = true;

                //SetAttributes
                SetAttributeValues(props);
            }
            else if (value is ItemProperties)
            {
                // The plug-in's own ItemProperties is copied field by field and flagged as
                // pending, but the children are not visited.
                ItemProperties props = value as ItemProperties;
                Properties.Value = props.Value;
                Properties.StatusCode = props.StatusCode;
                Properties.SourceTimestamp = props.SourceTimestamp;
                Properties.ResultID = props.ResultID;
                Properties.PendingPropertyUpdate = true;
            }
            else
            {
                // A raw value gets status 0 and the current UTC time, and PendingPropertyUpdate is
                // left as it was.
                Properties.Value = value;
                Properties.StatusCode = 0;
                Properties.SourceTimestamp = DateTime.UtcNow;
            }
        }


        void SetAttributeValues(Resources.ItemProperties props)
        {
            foreach (IDeviceChild attribute in Children.Values)
            {
                CheckForUpdate(attribute, props);
            }
        }
        /// <summary>
        /// Visits depth first: the attribute itself, then each nested child at any depth.
        /// </summary>
        void CheckForUpdate(IDeviceChild attribute, Resources.ItemProperties props)
        {
            SetValue(attribute, props);

            foreach (IDeviceChild child in attribute.Children.Values)
            {
                CheckForUpdate(child, props);
            }
        }
        void SetValue(IDeviceChild attribute, Resources.ItemProperties props)
        {
        }

        public List<object> Call(List<object> inputarguments)
        {
            int position = default;
            // An empty list, or a first argument that is not a boxed int, leaves position at 0.
            if (inputarguments.FirstOrDefault() is int i) position = i;
            else position = 0;
            List<Resources.EVirtualItem> items = ServerCreator.GetVirtualItems();
            IEnumerable<Resources.EItem> eitem = items.Cast<Resources.EItem>();
            // Only positions strictly between 0 and the item count skip items. Zero, a negative
            // number, or a value at or past the count exports the whole list. For example, with
            // 100 items position 30 exports items 30 onward, while position 100 exports all 100.
            if (position > 0 && position < items.Count())
            {
                eitem = eitem.Skip(position);
            }
            int remaining = default;
            // The exporter reports through remaining how many of the given items it did not
            // include.
            string csvdata = Resources.InterProcess.Excelxml.ExportAsCsvBridgeStringCollection(eitem.ToList(), ref remaining);
            var outputargs = GetOutputArguments();
            // The CSV text is also stored on the first output argument, so reading that argument
            // after the call returns the latest export.
            outputargs.FirstOrDefault().Properties.Value = csvdata;
            // The count is taken against the full list, not the trimmed one. With 100 items and
            // remaining 40 it returns 60; passing 60 back as position makes the next call skip the
            // first 60. With position 60 and remaining 10 it returns 90, and with remaining 0 it
            // returns 0.
            int maxcount = remaining > 0 ? items.Count - remaining : 0;
            var returnargs = new List<object>() { outputargs.FirstOrDefault().Properties.Value, maxcount };
            return returnargs;
        }

        public void AddValueToQueue(object value)
        {
        }
    }
}
