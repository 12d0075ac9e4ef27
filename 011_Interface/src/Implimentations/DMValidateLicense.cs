/*
 * Exposes a callable method node through which a client computer checks in against this machine's
 * site license. The constructor builds one writable input for the client identifier and three
 * read-only outputs (success flag, active license count and message). Call walks a chain of checks
 * on the DataPool's SiteLicenseManager and on the arguments. The first check that fails writes a
 * message and a false success flag, and returns the outputs at once. Only when every check passes
 * is the client passed to CheckIfLicensed and the active count reported.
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
    public class DMValidateLicense : IDeviceItem, IDeviceMethod
    {
        /// <summary>
        /// Shared pool whose SiteLicenseManager is read on every call; a null manager is reported
        /// as not licensed.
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

        public DMValidateLicense(string name, string methodID, DataPool thepool, ItemProperties initialproperties)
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
            //-My Computer          string

            //MyComputer
            ItemProperties pro = new ItemProperties();
            pro.DataType = typeof(string);
            pro.Value = "";
            pro.StatusCode = (uint)OpcStatusCode.Good;
            pro.Writeable = true;
            pro.Description = "The computer to check";
            // The input ID is the method ID plus the enum name, e.g. "Val.InputArgument".
            DataAttribute childItem = new DataAttribute("computer", ItemID + "." + DataAttribute.AttributeItems.InputArgument.ToString(), DataAttribute.AttributeItems.InputArgument, pro);
            Children.Add(childItem.ItemID, childItem);
        }

        private void CreateOutputArguments()
        {
            //-Success

            //Success
            ItemProperties pro2 = new ItemProperties();
            pro2.DataType = typeof(bool);
            pro2.Value = false;
            pro2.StatusCode = (uint)OpcStatusCode.Good;
            pro2.Writeable = false;
            pro2.Description = "True if the we checked in and still have a valid license.";
            // Output IDs append the name to the method ID, e.g. "Val.Success"; the names differ,
            // so the keys stay unique.
            DataAttribute childItem2 = new DataAttribute("Success", ItemID + ".Success", DataAttribute.AttributeItems.OutputArgument, pro2);
            Children.Add(childItem2.ItemID, childItem2);

            //Active Licenses
            ItemProperties pro3 = new ItemProperties();
            pro3.DataType = typeof(int);
            pro3.Value = 0;
            pro3.StatusCode = (uint)OpcStatusCode.Good;
            pro3.Writeable = false;
            pro3.Description = "Active Licenses";
            DataAttribute childItem3 = new DataAttribute("Active Licenses", ItemID + ".Active Licenses", DataAttribute.AttributeItems.OutputArgument, pro3);
            Children.Add(childItem3.ItemID, childItem3);

            //License Message
            ItemProperties pro5 = new ItemProperties();
            pro5.DataType = typeof(string);
            pro5.Value = "";
            pro5.StatusCode = (uint)OpcStatusCode.Good;
            pro5.Writeable = false;
            pro5.Description = "License Message";
            DataAttribute childItem5 = new DataAttribute("License Message", ItemID + ".License Message", DataAttribute.AttributeItems.OutputArgument, pro5);
            Children.Add(childItem5.ItemID, childItem5);
        }

        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }

        public List<object> Call(List<object> inputarguments)
        {
            // The three outputs are looked up by name up front, because every branch below writes
            // at least the message and success children.
            var inputs = GetOutputArguments();
            var message_item = inputs.FirstOrDefault(a => ((IDeviceChild)a).Name == "License Message");
            var success_item = inputs.FirstOrDefault(a => ((IDeviceChild)a).Name == "Success");
            var license_item = inputs.FirstOrDefault(a => ((IDeviceChild)a).Name == "Active Licenses");

            // Each branch fills this list from the output children just before it returns, so the
            // order follows Children's enumeration.
            List<object> outputargs = new List<object>();

            // The checks run in a fixed order: missing manager, unlicensed host, non-site-server
            // license, wrong argument count, empty computer. A bad argument list on an unlicensed
            // host therefore still gets the licensing message.
            if (m_datapool.SiteLicenseManager == null)
            {
                // The message names this host through Environment.MachineName, not the computer
                // passed in.
                string message = string.Format("The computer {0} is not licensed.", Environment.MachineName);
                message_item.SetValue(message);
                // Active Licenses is not written on this or the other early exits, so the reply
                // carries whatever that child already holds.
                success_item.SetValue(false);
                foreach (var item in inputs)
                {
                    outputargs.Add(item.Properties.Value);
                }
                return outputargs;
            }
            else if (!m_datapool.SiteLicenseManager.Information.Licensed)
            {
                string message = string.Format("The computer {0} is not licensed.", Environment.MachineName);
                message_item.SetValue(message);
                success_item.SetValue(false);
                foreach (var item in inputs)
                {
                    outputargs.Add(item.Properties.Value);
                }
                return outputargs;
            }
            else if (m_datapool.SiteLicenseManager.Information.LicenseType != LicenseManager.eLicenseType.SiteServer)
            {
                string message = string.Format("The computer {0} is not licensed for a site license.  Please contact LORSATO to purchase a Site License.", Environment.MachineName);
                message_item.SetValue(message);
                success_item.SetValue(false);
                foreach (var item in inputs)
                {
                    outputargs.Add(item.Properties.Value);
                }
                return outputargs;
            }
            else if (inputarguments.Count != 1)
            {
                string message = string.Format("Invalid number of arguments specified.");
                message_item.SetValue(message);
                success_item.SetValue(false);
                foreach (var item in inputs)
                {
                    outputargs.Add(item.Properties.Value);
                }
                return outputargs;
            }
            else
            {
                // A null entry and an empty string both lead to the "No computer specified"
                // branch.
                var computer = inputarguments[0]?.ToString();
                if (string.IsNullOrEmpty(computer))
                {
                    string message = string.Format("No computer specified.");
                    message_item.SetValue(message);
                    success_item.SetValue(false);
                    foreach (var item in inputs)
                    {
                        outputargs.Add(item.Properties.Value);
                    }
                    return outputargs;
                }
                else
                {
                    // The input string is stored as the client's MAC address and stamped with the
                    // current UTC time as its last contact.
                    SiteLicenseManager.LicensedComputer comp = new SiteLicenseManager.LicensedComputer();
                    comp.MacAddress = computer;
                    comp.LastContact = DateTime.UtcNow;

                    // The result decides the success flag; the active count is read after this
                    // call, so any change the call makes to it is included.
                    bool check = m_datapool.SiteLicenseManager.CheckIfLicensed(comp);

                    license_item.SetValue(m_datapool.SiteLicenseManager.ActiveLicenses);
                    if (check)
                    {
                        // Both outcome messages report the active count and the license limit,
                        // e.g. "Active Licenses: 3, License Limit: 5".
                        string message = string.Format("Successfully validated the site license. Active Licenses: {0}, License Limit: {1}", m_datapool.SiteLicenseManager.ActiveLicenses, m_datapool.SiteLicenseManager.Information.LicenseLimit);
                        message_item.SetValue(message);
                        success_item.SetValue(true);
                    }
                    else
                    {
                        success_item.SetValue(false);
                        string message = string.Format("Failed to validate the site license. Active Licenses: {0}, License Limit: {1}", m_datapool.SiteLicenseManager.ActiveLicenses, m_datapool.SiteLicenseManager.Information.LicenseLimit);
                        message_item.SetValue(message);
                    }
                    foreach (var item in inputs)
                    {
                        outputargs.Add(item.Properties.Value);
                    }
                    return outputargs;
                }
            }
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
            // Floored at zero, so a release at 0 returns 0.
            if (Refs > 0) Refs--;
            return Refs;
        }
        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        /// <summary>
        /// Writes to the method node itself are ignored.
        /// </summary>
        public void SetValue(object value) { }
        public void AddValueToQueue(object value) { }

    }
}
