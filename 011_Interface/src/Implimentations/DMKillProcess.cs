/*
 * Exposes a method item that asks the data pool to kill processes and returns what the pool
 * reports. Call converts the first call argument to a string, passes it to KillAllProcesses,
 * stores the returned value in the single output argument created by the constructor, and returns
 * the outputs' values as a list. No input arguments are registered, so Call reads the argument by
 * position only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlugIn;
using static CommonInterfaces.Interfaces;
using static Interface.Implimentations.DataAttribute;
using Debugging;

namespace Interface.Implimentations
{
    public class DMKillProcess : IDeviceItem, IDeviceChild, IDeviceMethod
    {
        /// <summary>
        /// Set by the constructor and used in Call, so a null pool fails only when Call runs.
        /// </summary>
        Resources.InterProcess.DataPool m_datapool;

        #region Public Properties
        public bool Enabled { get; set; }
        public ItemProperties Properties { get; set; } = new ItemProperties();
        /// <summary>
        /// The setter discards its value, so Type always reads ChildType.Method.
        /// </summary>
        public ChildType Type { get => ChildType.Method; set { } }
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        /// <summary>
        /// Maintained by IncreaseRef and DecreaseRef, and DecreaseRef floors it at zero.
        /// </summary>
        public int Refs { get; set; } = 0;
        public string Name { get; set; }
        public uint TypeDefinition { get; set; } = 0;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
        #endregion

        #region Constructors
        public DMKillProcess(string name, string methodID, Resources.InterProcess.DataPool thepool, ItemProperties initialproperties)
        {
            Name = name;
            m_datapool = thepool;
            ItemID = methodID;
            Properties = new ItemProperties();
            CreateInputArguments();
            CreateOutputArguments();
        }
        private void CreateInputArguments()
        {
        }
        private void CreateOutputArguments()
        {
            // The single output is registered under the key ItemID plus ".Servers". Call writes
            // the KillAllProcesses result into it.
            ItemProperties prop = new ItemProperties { DataType = typeof(string), Value = "", StatusCode = 0, Writeable = false, Description = "The server list" };
            var att = new DataAttribute("Servers", ItemID + ".Servers", AttributeItems.OutputArgument, prop);
            Children.Add(att.ItemID, att);
        }
        #endregion

        #region IDeviceMethod Functions
        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }
        public List<object> Call(List<object> inputarguments)
        {
            // An empty list or a null first argument gives null through the ?. operator. Any other
            // value goes through ToString(), so an int 5 becomes "5". A null inputarguments list
            // makes FirstOrDefault throw ArgumentNullException.
            var file = inputarguments.FirstOrDefault()?.ToString();
            // The result is handed to the output without checks, and exceptions from the pool
            // propagate to the caller.
            var value = m_datapool.KillAllProcesses(file);

            List<IDeviceItem> outputs = GetOutputArguments();
            // First() depends on the output created in the constructor, which is the only child,
            // so it receives the value.
            outputs.First().SetValue(value);

            // Turn the output arguments into the call return values.;
            var l1 = new List<object>();
            // Produces a one-element list holding the output's Properties.Value, read after
            // SetValue.
            foreach (var o in outputs) l1.Add(o.Properties.Value);
            return l1;
        }
        /// <summary>
        /// Every child must be a DataAttribute, or the as-cast gives null and reading AttributeType
        /// throws NullReferenceException.
        /// </summary>
        public List<IDeviceItem> GetInputArguments()
        {
            // Return the child items that are specifically marked as input arguments
            return (from c in Children.Values where (c as DataAttribute).AttributeType == AttributeItems.InputArgument select (IDeviceItem)c).ToList();
        }
        public List<IDeviceItem> GetOutputArguments()
        {
            // Return the child items that are specifically marked as output arguments
            return (from c in Children.Values where (c as DataAttribute).AttributeType == AttributeItems.OutputArgument select (IDeviceItem)c).ToList();
        }
        #endregion

        #region IDeviceItem and IDeviceChild Functions
        /// <summary>
        /// Never goes below zero and returns the count after the change.
        /// </summary>
        public int DecreaseRef()
        {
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
        }
        public void AddValueToQueue(object value)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
