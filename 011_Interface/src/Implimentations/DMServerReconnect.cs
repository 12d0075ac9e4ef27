/*
 * Exposes a callable method node that asks the shared DataPool to reconnect one server after a
 * countdown. The constructor builds two writable inputs (the server ID and the delay) and two
 * read-only outputs (success flag and message). Call reads the inputs by position and passes them
 * to DataPool.ReconnectToServer. It then writes the returned pair into the output children and
 * returns their values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PlugIn;
using OpcStatusCode = Opc.Ua.StatusCodes;
using Resources.InterProcess;
using Licensing;

namespace Interface.Implimentations
{
    public class DMServerReconnect : IDeviceItem, IDeviceMethod
    {
        private DataPool m_datapool;
        public bool Enabled { get; set; }
        public ChildType Type { get { return ChildType.InternalMethod; } set { } }
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }
        public ItemProperties Properties { get; set; } = new();
        public int Refs { get; set; } = 0;
        public uint TypeDefinition { get; set; } = 0;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new();

        public DMServerReconnect(string name, string methodID, DataPool thepool, ItemProperties initialproperties)
        {
            Name = name;
            m_datapool = thepool;
            // ItemID has to be set before the Create calls because the child IDs are derived from
            // it.
            ItemID = methodID;
            Properties = new();
            CreateInputArguments();
            CreateOutputArguments();           
        }

        private void CreateInputArguments()
        {
            //Server ID
            ItemProperties pro = new ItemProperties();
            pro.DataType = typeof(string);
            pro.Value = "";
            pro.StatusCode = (uint)OpcStatusCode.Good;
            pro.Writeable = true;
            pro.Description = "The server ID to perform the reconnect on";
            // Input IDs take the form methodID.Name.InputArgument, e.g.
            // "Rc.ReconnectTime.InputArgument".
            DataAttribute childItem = new DataAttribute("Server ID", $"{ItemID}.Server ID.{DataAttribute.AttributeItems.InputArgument}", DataAttribute.AttributeItems.InputArgument, pro);
            Children.Add(childItem.ItemID, childItem);

            ItemProperties pro2 = new ItemProperties();
            // The delay is declared as int, and Call accepts only a boxed int for it.
            pro2.DataType = typeof(int);
            pro2.Value = 0;
            pro2.StatusCode = (uint)OpcStatusCode.Good;
            pro2.Writeable = true;
            pro2.Description = "The initial countdown delay before a reconnection occurs";
            DataAttribute childItem2 = new DataAttribute("ReconnectTime", $"{ItemID}.ReconnectTime.{DataAttribute.AttributeItems.InputArgument}", DataAttribute.AttributeItems.InputArgument, pro2);
            Children.Add(childItem2.ItemID, childItem2);
        }

        private void CreateOutputArguments()
        {
            //Success
            ItemProperties pro = new ItemProperties();
            pro.DataType = typeof(bool);
            pro.Value = "";
            pro.StatusCode = (uint)OpcStatusCode.Good;
            pro.Writeable = false;
            pro.Description = "The result";
            string name = "Success";
            DataAttribute childItem = new DataAttribute(name, ItemID + "." + name, DataAttribute.AttributeItems.OutputArgument, pro);
            Children.Add(childItem.ItemID, childItem);

            //Result
            pro = new ItemProperties();
            pro.DataType = typeof(string);
            pro.Value = "";
            pro.StatusCode = (uint)OpcStatusCode.Good;
            pro.Writeable = false;
            pro.Description = "The result message";
            name = "Result";
            childItem = new DataAttribute(name, ItemID + "." + name, DataAttribute.AttributeItems.OutputArgument, pro);
            Children.Add(childItem.ItemID, childItem);
        }

        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }

        public List<object> Call(List<object> inputarguments)
        {
            // At least two arguments are required or indexing throws; a null first entry yields a
            // null server ID.
            string serverID = inputarguments[0]?.ToString();
            int reconnectTime = 0;
            // Any value that is not a boxed int, e.g. a long 5L or the string "5", leaves the
            // delay at 0.
            if (inputarguments[1] is int)
            {
                reconnectTime = (int)inputarguments[1];
            }

            Tuple<bool, string> resp = null;

            // The returned pair carries the success flag in Item1 and the message in Item2.
            resp = m_datapool.ReconnectToServer(serverID, reconnectTime);

            var inputs = GetOutputArguments();
            var success_item = inputs.FirstOrDefault(a => ((IDeviceChild)a).Name == "Success");
            var result_item = inputs.FirstOrDefault(a => ((IDeviceChild)a).Name == "Result");

            // Outputs are found by name; if either is missing, the null-conditional call skips it.
            success_item?.SetValue(resp.Item1);
            result_item?.SetValue(resp.Item2);

            List<object> outputargs = new List<object>();
            // The reply order follows the order in which GetOutputArguments yields children from
            // Children.
            foreach (var item in inputs)
            {
                outputargs.Add(item.Properties.Value);
            }
            return outputargs;
        }

        public List<IDeviceItem> GetInputArguments()
        {
            // Assumes every child is a DataAttribute, as the constructor ensures.
            return Children.Values.Where(c => (c as DataAttribute).AttributeType == DataAttribute.AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }

        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Values.Where(c => (c as DataAttribute).AttributeType == DataAttribute.AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();
        }

        public int DecreaseRef()
        {
            // Floored at zero, so repeated releases return 0.
            if (Refs > 0) Refs--;
            return Refs;
        }
        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        /// <summary>
        /// The method node holds no value of its own, so these writes are ignored.
        /// </summary>
        public void SetValue(object value) { }
        public void AddValueToQueue(object value) { }


    }
}
