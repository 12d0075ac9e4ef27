/*
 * Exposes a callable method node that reports this machine's license and network identity. The
 * constructor builds one writable input child and three read-only output children, keyed by IDs
 * derived from the method's ItemID. Call gets the license pack from the shared DataPool and the
 * local IP addresses. It answers with the license serialized to JSON, or, if that fails, writes
 * the three output children and returns their values. Browse and the argument getters only read
 * Children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Resources;
using PlugIn;
using OpcStatusCode = Opc.Ua.StatusCodes;
using Resources.InterProcess;
using ItemProperties = PlugIn.ItemProperties;
using Licensing;
using Debugging;

namespace Interface.Implimentations
{
    public class DMRetrieveLicenseInformation : IDeviceItem, IDeviceMethod
    {
        /// <summary>
        /// Shared pool that Call queries for license information; it is assigned only in the
        /// constructor.
        /// </summary>
        private DataPool m_datapool;
        public bool Enabled { get; set; }
        /// <summary>
        /// The setter discards any assignment, so this node always reports itself as an internal
        /// method.
        /// </summary>
        public ChildType Type { get { return ChildType.InternalMethod; } set { } }
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }
        public ItemProperties Properties { get; set; } = new();
        /// <summary>
        /// Reference count kept by IncreaseRef and DecreaseRef; it starts at 0.
        /// </summary>
        public int Refs { get; set; } = 0;
        public uint TypeDefinition { get; set; } = 0;
        /// <summary>
        /// Argument children keyed by their ItemID; Browse and both argument getters read from
        /// here, and the fallback path of Call writes into the output entries.
        /// </summary>
        public Dictionary<string, IDeviceChild> Children { get; set; } = new();

        public DMRetrieveLicenseInformation(string name, string methodID, DataPool thepool, ItemProperties initialproperties)
        {
            Name = name;
            m_datapool = thepool;
            // ItemID must be assigned before the Create calls below because every child ID is
            // built from it; with ItemID still null, the output IDs would come out as ".License
            // Key" and so on.
            ItemID = methodID;
            Properties = new();
            CreateInputArguments();
            CreateOutputArguments();           
        }

        private void CreateInputArguments()
        {
            //-My Computer MAC Address:

            ItemProperties pro = new ItemProperties();
            pro.DataType = typeof(string);
            pro.Value = "";
            pro.StatusCode = (uint)OpcStatusCode.Good;
            pro.Writeable = true;
            pro.Description = "The computer retrieving information";
            // The child ID is the method ID plus the enum name, e.g. methodID "Lic" gives
            // "Lic.InputArgument".
            DataAttribute childItem = new DataAttribute("computer", ItemID + "." + DataAttribute.AttributeItems.InputArgument.ToString(), DataAttribute.AttributeItems.InputArgument, pro);
            Children.Add(childItem.ItemID, childItem);
        }

        private void CreateOutputArguments()
        {
            //-License
            ItemProperties pro = new ItemProperties();
            pro.DataType = typeof(string);
            pro.Value = false;
            pro.StatusCode = (uint)OpcStatusCode.Good;
            pro.Writeable = false;
            pro.Description = "The license, empty if not licensed";
            // Output IDs append the argument name, e.g. "Lic.License Key"; the three names differ,
            // so Children.Add never meets a duplicate key here.
            DataAttribute childItem = new DataAttribute("License Key", ItemID + ".License Key", DataAttribute.AttributeItems.OutputArgument, pro);
            Children.Add(childItem.ItemID, childItem);

            //-IPAddresses
            ItemProperties pro2 = new ItemProperties();
            pro2.DataType = typeof(List<string>);
            pro2.Value = 0;
            pro2.StatusCode = (uint)OpcStatusCode.Good;
            pro2.Writeable = false;
            pro2.Description = "IP Addresses";
            DataAttribute childItem2 = new DataAttribute("IP Addresses", ItemID + ".IP Addresses", DataAttribute.AttributeItems.OutputArgument, pro2);
            Children.Add(childItem2.ItemID, childItem2);

            ItemProperties pro3 = new ItemProperties();
            pro3.DataType = typeof(string);
            pro3.Value = "";
            pro3.StatusCode = (uint)OpcStatusCode.Good;
            pro3.Writeable = false;
            pro3.Description = "The License Type (individual, site server, site client)";
            DataAttribute childItem3 = new DataAttribute("License Type", ItemID + ".License Type", DataAttribute.AttributeItems.OutputArgument, pro3);
            Children.Add(childItem3.ItemID, childItem3);

        }

        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }

        public List<object> Call(List<object> inputarguments)
        {
            LicenseManager.InformationPack license = m_datapool.LicenseInformation();
            EComputer Computer = new EComputer(null, "localhost");
            List<string> IpAddresses = new();
            foreach (System.Net.IPAddress ip in Computer.IPAddresses) { IpAddresses.Add(ip.ToString()); }

            try
            {
                List<object> resp = new List<object>();
                // On success the reply holds three values in this order: the license as JSON, the
                // IP address list and the license type name; a false result falls through to the
                // fallback below, just as an exception does.
                if (license.TryParseToJson(out string res))
                {
                    resp.Add(res);
                    resp.Add(IpAddresses);
                    resp.Add(license.LicenseType.ToString());

                    return resp;
                }
            }
            catch (Exception ex) 
            {
                LogTrace.WriteError($"An error occurred during {Name} method call. Error: {ex}");
                LogTrace.WriteImportantInfo($"Continue method call, sending license information the old way [LicenseKey, IpAddresses, LicenseType]");
            }

            // Fallback path: the values are written into the output children found by name, and
            // the reply is then built from those children rather than from the locals.
            var inputs = GetOutputArguments();
            var license_item = inputs.FirstOrDefault(a => ((IDeviceChild)a).Name == "License Key");
            var ipaddresses_item = inputs.FirstOrDefault(a => ((IDeviceChild)a).Name == "IP Addresses");
            var type_item = inputs.FirstOrDefault(a => ((IDeviceChild)a).Name == "License Type");

            license_item.SetValue(license.LicenseKey);
            ipaddresses_item.SetValue(IpAddresses);
            type_item.SetValue(license.LicenseType.ToString());

            List<object> outputargs = new List<object>();
            // The reply order follows the order in which GetOutputArguments yields the children
            // from Children's enumeration.
            foreach(var item in inputs)
            {
                outputargs.Add(item.Properties.Value);
            }
            return outputargs;
        }       

        public List<IDeviceItem> GetInputArguments()
        {
            // Keeps only input-argument children; the as-cast relies on every child being a
            // DataAttribute, which holds for the children the constructor adds.
            return Children.Values.Where(c => (c as DataAttribute).AttributeType == DataAttribute.AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }

        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Values.Where(c => (c as DataAttribute).AttributeType == DataAttribute.AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();
        }

        public int DecreaseRef()
        {
            // Refs never drops below zero: a call at 0 returns 0 and leaves the count unchanged.
            if (Refs > 0) Refs--;
            return Refs;
        }
        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        /// <summary>
        /// The method node itself holds no value, so writes to it are ignored.
        /// </summary>
        public void SetValue(object value) { }
        public void AddValueToQueue(object value) { }


    }
}
