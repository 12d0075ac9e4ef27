/*
 * Exposes a cache reload of the shared DataPool as a callable method item with no inputs and two
 * outputs. The constructor builds the output arguments as DataAttribute children. Call runs
 * DataPool.ReloadCache, writes the outcome into those children and returns their current values as
 * a list. Browse and the Get*Arguments methods read the same Children dictionary, so the results
 * also stay visible on the children after a call.
 */
using PlugIn;
using Resources.InterProcess;
using System;
using System.Collections.Generic;
using System.Linq;
using static Interface.Implimentations.DataAttribute;

namespace Interface.Implimentations
{
    public class DMReloadCacheFile : IDeviceItem, IDeviceMethod
    {
        DataPool m_datapool;
        public bool Enabled { get; set; }

        public ChildType Type { get { return ChildType.Method; } set { } }

        public string ItemID { get; set; }

        public string ServerID { get; set; }

        public string Name { get; set; }

        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        public ItemProperties Properties { get; set; } = new ItemProperties();

        public int Refs { get; set; } = 0;

        public uint TypeDefinition { get; set; } = 0;

        public DMReloadCacheFile(string name, string methodID, DataPool thepool, ItemProperties initialproperties)
        {
            Name = name;
            m_datapool = thepool;
            ItemID = methodID;

            Properties = new ItemProperties();
            CreateInputArguments();
            CreateOutputArguments();
        }

        void CreateInputArguments()
        {
        }

        void CreateOutputArguments()
        {
            ItemProperties ip = new ItemProperties();
            ip.DataType = typeof(bool);
            ip.Value = false;
            ip.StatusCode = 0;
            ip.Writeable = false;
            ip.Description = "True if the reload succeeded";

            // Child keys append the output name to the method ID, so methodID "Cache.Reload" gives
            // "Cache.Reload.Success" and "Cache.Reload.Items found"; Children.Add throws if a key
            // repeats.
            var da = new DataAttribute("Success", ItemID + ".Success", AttributeItems.OutputArgument, ip);
            Children.Add(da.ItemID, da);

            ip = new ItemProperties();
            ip.DataType = typeof(int);
            ip.Value = 0;
            ip.StatusCode = 0;
            ip.Writeable = false;
            ip.Description = "Number of new items found from the reload";

            da = new DataAttribute("Items found", ItemID + ".Items found", AttributeItems.OutputArgument, ip);
            Children.Add(da.ItemID, da);
        }

        public List<IDeviceChild> Browse()
        {
            var res = new List<IDeviceChild>(Children.Values);
            return res;
        }

        public List<object> Call(List<object> inputarguments)
        {
            // The return value of ReloadCache is reported as Items found; if it throws, the
            // exception leaves Call and the outputs keep their previous values.
            int found = m_datapool.ReloadCache();

            var outargs = GetOutputArguments();
            // Success is set true whenever ReloadCache returns, whatever count it gave; a return
            // of 0 still yields Success true and Items found 0.
            outargs.First(a => a.Name == "Success").SetValue(true);
            outargs.First(a => a.Name == "Items found").SetValue(found);
            var callresults = new List<object>();
            // Results follow the order in which the Children dictionary enumerates the outputs,
            // not the argument names.
            foreach (var arg in outargs)
            {
                callresults.Add(arg.Properties.Value);
            }

            return callresults;
        }

        public List<IDeviceItem> GetInputArguments()
        {
            // Each child is cast to DataAttribute to read its kind; since no input arguments are
            // created, this returns an empty list.
            return Children.Values.Where(c => (c as DataAttribute).AttributeType == DataAttribute.AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }

        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Values.Where(c => (c as DataAttribute).AttributeType == AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();
        }

        public int DecreaseRef()
        {
            // The count never drops below zero: at 0 a decrease returns 0.
            if (Refs > 0) { Refs--; }
            return Refs;
        }
        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        public void SetValue(object value)
        {
        }
        public void AddValueToQueue(object value)
        {
            throw new NotImplementedException();
        }
    }
}
