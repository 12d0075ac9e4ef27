/*
 * Exposes a callable method node that connects a server in the shared DataPool or disconnects it.
 * The constructor builds three writable inputs (server ID, connect flag, reconnect-on-fail flag)
 * and two read-only outputs (success flag and message). Call reads the inputs by position and
 * hands them to DataPool.ConnectToServer or DataPool.DisconnectServer. It then writes the returned
 * pair into the output children and returns their values.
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
    public class DMServerConnection : IDeviceItem, IDeviceMethod
    {
        /// <summary>
        /// Pool that performs the connect or disconnect; it is assigned only in the constructor.
        /// </summary>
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

        public DMServerConnection(string name, string methodID, DataPool thepool, ItemProperties initialproperties)
        {
            Name = name;
            m_datapool = thepool;
            // ItemID has to be set before the Create calls because every child ID is built from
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
            pro.Description = "The server ID to perform the connect or disconnect on";
            // Input IDs put the argument name before the kind, e.g. methodID "Conn" gives
            // "Conn.Server ID.InputArgument", so the three inputs stay distinct keys.
            DataAttribute childItem = new DataAttribute("Server ID", $"{ItemID}.Server ID.{DataAttribute.AttributeItems.InputArgument}", DataAttribute.AttributeItems.InputArgument, pro);
            Children.Add(childItem.ItemID, childItem);

            ItemProperties pro2 = new ItemProperties();
            pro2.DataType = typeof(bool);
            pro2.Value = true;
            pro2.StatusCode = (uint)OpcStatusCode.Good;
            pro2.Writeable = true;
            pro2.Description = "True if we want to connect, false to disconnect";
            DataAttribute childItem2 = new DataAttribute("Connect", $"{ItemID}.Connect.{DataAttribute.AttributeItems.InputArgument}", DataAttribute.AttributeItems.InputArgument, pro2);
            Children.Add(childItem2.ItemID, childItem2);

            ItemProperties pro3 = new ItemProperties();
            pro3.DataType = typeof(bool);
            pro3.Value = false;
            pro3.StatusCode = (uint)OpcStatusCode.Good;
            pro3.Writeable = true;
            pro3.Description = "Starts a reconnection on the server if a connection failed";
            DataAttribute childItem3 = new DataAttribute("ReconnectonFail", $"{ItemID}.ReconnectonFail.{DataAttribute.AttributeItems.InputArgument}", DataAttribute.AttributeItems.InputArgument, pro3);
            Children.Add(childItem3.ItemID, childItem3);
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
            // Output IDs are the method ID plus the name, e.g. "Conn.Success".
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
            // Arguments are read by position, so the list must hold at least three entries or
            // indexing throws; a null first entry gives a null server ID.
            string serverID = inputarguments[0]?.ToString();
            bool connect = true;
            bool reconnect = false;
            // Only a boxed bool replaces the defaults: inputs ["PLC1", "false", null] keep connect
            // = true and reconnect = false, because the string "false" is not a bool.
            if (inputarguments[1] is bool)
            {
                connect = (bool)inputarguments[1];
            }
            if (inputarguments[2] is bool)
            {
                reconnect = (bool)inputarguments[2];
            }

            Tuple<bool, string> resp = null;

            // The reconnect flag only reaches ConnectToServer; a disconnect does not use it.
            if(connect)
                resp = m_datapool.ConnectToServer(serverID, reconnect);
            else
                resp = m_datapool.DisconnectServer(serverID);

            var inputs = GetOutputArguments();
            var success_item = inputs.FirstOrDefault(a => ((IDeviceChild)a).Name == "Success");
            var result_item = inputs.FirstOrDefault(a => ((IDeviceChild)a).Name == "Result");

            // Item1 is stored as the success flag and Item2 as the message; the null-conditional
            // calls skip any output that is not found by name.
            success_item?.SetValue(resp.Item1);
            result_item?.SetValue(resp.Item2);

            List<object> outputargs = new List<object>();
            // The reply lists output values in the order in which GetOutputArguments yields them
            // from Children.
            foreach (var item in inputs)
            {
                outputargs.Add(item.Properties.Value);
            }
            return outputargs;
        }

        public List<IDeviceItem> GetInputArguments()
        {
            // The as-cast relies on every child being a DataAttribute, as the constructor ensures.
            return Children.Values.Where(c => (c as DataAttribute).AttributeType == DataAttribute.AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }

        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Values.Where(c => (c as DataAttribute).AttributeType == DataAttribute.AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();
        }

        public int DecreaseRef()
        {
            // The count is floored at zero, so extra releases cannot make it negative.
            if (Refs > 0) Refs--;
            return Refs;
        }
        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        /// <summary>
        /// Writes to the method node itself are ignored; only its argument children carry values.
        /// </summary>
        public void SetValue(object value) { }
        public void AddValueToQueue(object value) { }


    }
}
