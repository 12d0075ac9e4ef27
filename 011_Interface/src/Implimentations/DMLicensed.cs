/*
 * Exposes a callable method that grants a site license to a named computer. The constructor builds
 * one writable string input argument and three read-only output arguments (Success, Active
 * Licenses, License Message) as DataAttribute children keyed by their ItemIDs. Call hands the
 * arguments to CallItems, which checks the data pool's site license manager, validates the input,
 * tries to register the computer and writes every result into the output children. Call then
 * returns those children's values, following GetOutputArguments order. Results stay in the
 * children between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resources.InterProcess;
using PlugIn;
using Opc.Ua;
using System.Security.Principal;
using System.Net.NetworkInformation;
using System.Collections.Concurrent;

namespace Interface.Implimentations
{
    public class DMLicensed : IDeviceItem, IDeviceChild, IDeviceMethod
    {
        public bool Enabled { get; set; }
        /// <summary>
        /// Always reports Method; assignments are ignored.
        /// </summary>
        public ChildType Type
        {
            get { return ChildType.Method; }
            set { }
        }
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public uint TypeDefinition { get; set; } = 0;
        public string Name { get; set; }
        public ItemProperties Properties { get; set; } = new ItemProperties();
        public int Refs { get; set; } = 0;
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();


        /// <summary>
        /// Supplies the SiteLicenseManager that every Call consults, so it must be set before Call
        /// runs.
        /// </summary>
        Resources.InterProcess.DataPool m_datapool;
        public DMLicensed(string name, string methodID, Resources.InterProcess.DataPool thepool, ItemProperties initialproperties)
        {
            this.Name = name;
            this.m_datapool = thepool;
            this.ItemID = methodID;
            this.Properties = new ItemProperties();
            // Input children are added before output children. Dictionary.Add throws on a
            // duplicate key, so each child's ItemID must be unique.
            this.CreateInputArguments();
            this.CreateOutputArguments();
        }
        private void CreateInputArguments()
        {
            ItemProperties properties;
            properties = new ItemProperties();
            properties.DataType = typeof(string);
            properties.Value = "";
            properties.StatusCode = 192u;
            properties.Writeable = true;
            properties.Description = "The computer to license";
            DataAttribute attribute;
            // The key is the method ID plus the enum name, so a methodID of "M1" gives
            // "M1.InputArgument".
            attribute = new DataAttribute("computer", this.ItemID + "." + DataAttribute.AttributeItems.InputArgument.ToString(), DataAttribute.AttributeItems.InputArgument, properties);
            this.Children.Add(attribute.ItemID, attribute);

        }

        private void CreateOutputArguments()
        {
            ItemProperties properties;
            properties = new ItemProperties();
            properties.DataType = typeof(bool);
            properties.Value = false;
            properties.StatusCode = 192u;
            properties.Writeable = false;
            properties.Description = "True if the we acquired a license.";
            DataAttribute attribute;
            // Output keys append the argument name to the method ID, for example "M1.Success" or
            // "M1.Active Licenses".
            attribute = new DataAttribute("Success", this.ItemID + ".Success", DataAttribute.AttributeItems.OutputArgument,properties);
            this.Children.Add(attribute.ItemID, attribute);
            properties = new ItemProperties();
            properties.DataType = typeof(int);
            properties.Value = 0;
            properties.StatusCode = 192u;
            properties.Writeable = false;
            properties.Description = "Active Licenses";
            attribute = new DataAttribute("Active Licenses", this.ItemID + ".Active Licenses", DataAttribute.AttributeItems.OutputArgument, properties);
            this.Children.Add(attribute.ItemID, attribute);
            properties = new ItemProperties();
            properties.DataType = typeof(string);
            properties.Value = "";
            properties.StatusCode = 192u;
            properties.Writeable = false;
            properties.Description = "License Message";
            attribute = new DataAttribute("License Message", this.ItemID + ".License Message", DataAttribute.AttributeItems.OutputArgument,properties);
            this.Children.Add(attribute.ItemID, attribute);
        }
    
        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }
        /// <summary>
        /// Callers get plain values rather than nodes, taken from the same output children that
        /// CallItems has just written.
        /// </summary>
        public List<object> Call(List<object> inputarguments) => CallItems(inputarguments).Select(a => a.Properties.Value).ToList();
        private List<IDeviceItem> CallItems(List<object> inputarguments)
        {
            List<IDeviceItem> o = this.GetOutputArguments();
            // Outputs are found by Name, so these strings must match the names given in
            // CreateOutputArguments.
            IDeviceItem message = o.FirstOrDefault(a => ((IDeviceChild)a).Name == "License Message");
            IDeviceItem success = o.FirstOrDefault(a => ((IDeviceChild)a).Name == "Success");
            IDeviceItem licenses = o.FirstOrDefault(a => ((IDeviceChild)a).Name == "Active Licenses");
            // The checks run in order: licensed at all, then site-server type, then argument
            // count, then a non-empty computer. Each failure sets only the message and Success and
            // returns early, so Active Licenses keeps its value from an earlier call.
            if (!this.m_datapool.SiteLicenseManager.Information.Licensed)
            {
                string msg = string.Format("The computer {0} is not licensed.", Environment.MachineName);
                message.SetValue(msg);
                success.SetValue(false);
                return o;
            }
            if (this.m_datapool.SiteLicenseManager.Information.LicenseType != Licensing.LicenseManager.eLicenseType.SiteServer)
            {
                string msg = string.Format("The computer {0} is not licensed for a site license.  Please contact LORSATO to purchase a Site License.", Environment.MachineName);
                message.SetValue(msg);
                success.SetValue(false);
                return o;
            }
            // Exactly one argument is accepted; an empty list or two arguments both fail here.
            if (inputarguments.Count != 1)
            {
                string msg = string.Format("Invalid number of arguments specified.");
                message.SetValue(msg);
                success.SetValue(false);
                return o;
            }
            // A null first argument becomes a null string and is rejected by the next check, just
            // like an empty string.
            string computer = inputarguments[0]?.ToString();
            if (string.IsNullOrEmpty(computer))
            {
                string msg = string.Format("No computer specified.");
                message.SetValue(msg);
                success.SetValue(false);
                return o;
            }

            Licensing.SiteLicenseManager.LicensedComputer l = new Licensing.SiteLicenseManager.LicensedComputer();
            // The caller's string is stored as the MAC address, and the last contact is stamped in
            // UTC.
            l.MacAddress = computer;
            l.LastContact = DateTime.UtcNow;
            bool value = this.m_datapool.SiteLicenseManager.AddToLicensedComputers(l);
            // The count is read after the add attempt, so it includes a computer that has just
            // been added.
            licenses.SetValue(this.m_datapool.SiteLicenseManager.ActiveLicenses);
            if (value)
            {
                // On success the message reports both the current count and the limit, for example
                // "Active Licenses: 3, License Limit: 10".
                string msg = string.Format("Successfully retrieved a site license. Active Licenses: {0}, License Limit: {1}",
                    this.m_datapool.SiteLicenseManager.ActiveLicenses, this.m_datapool.SiteLicenseManager.Information.LicenseLimit);
                message.SetValue(msg);

                success.SetValue(true);
            }
            else
            {
                success.SetValue(false);
                string msg = string.Format("Failed to retrieve a site license. Active Licenses: {0}, License Limit: {1}",
                    this.m_datapool.SiteLicenseManager.ActiveLicenses, this.m_datapool.SiteLicenseManager.Information.LicenseLimit);
                message.SetValue(msg);
            }
            return o;
        }
        public List<IDeviceItem> GetInputArguments()
        {
            // Every child must be a DataAttribute. The "as" cast gives null for any other child
            // type, and reading AttributeType on null would throw.
            return Children.Values.Where(c => (c as DataAttribute).AttributeType == DataAttribute.AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }
        public List<IDeviceItem> GetOutputArguments()
        {
            return Children.Values.Where(c => (c as DataAttribute).AttributeType == DataAttribute.AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();
        }

        /// <summary>
        /// The count never drops below zero; extra releases leave it at 0.
        /// </summary>
        public int DecreaseRef()
        {
            if (Refs >0)
                Refs--;
            return Refs;
        }

        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        /// <summary>
        /// Has no effect on the method node; values are written through the argument children
        /// instead.
        /// </summary>
        public void SetValue(object value)
        {
            
        }
    }
}
