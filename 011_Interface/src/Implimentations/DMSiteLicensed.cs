/*
 * Grants a site license to a named computer through the DataPool's SiteLicenseManager, exposed as
 * a method item that takes one string and returns three values. Construction adds the input and
 * output DataAttribute children. Call first confirms that this machine holds a site server license
 * and that a single non-empty computer was given, then asks the manager to add an entry for it.
 * Success, Active Licenses and License Message are set on the output children on every path, and
 * Call returns their values rather than throwing on a rejected request.
 */
using PlugIn;
using Resources.InterProcess;
using Licensing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Interface.Implimentations
{
    public class DMSiteLicensed : IDeviceItem, IDeviceMethod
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

        public DMSiteLicensed(string name, string methodID, Resources.InterProcess.DataPool thepool, ItemProperties initialproperties)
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
            ItemProperties ip = new ItemProperties();
            ip.DataType = typeof(string);
            ip.Value = "";
            ip.StatusCode = 0;
            ip.Writeable = true;
            ip.Description = "The computer to license";

            // Its key is built from the enum name, so methodID "Lic.Add" yields
            // "Lic.Add.InputArgument" while the argument's Name stays "computer".
            var da = new DataAttribute("computer", ItemID + "." + DataAttribute.AttributeItems.InputArgument.ToString(), DataAttribute.AttributeItems.InputArgument, ip);
            Children.Add(da.ItemID, da);
        }

        void CreateOutputArguments()
        {
            ItemProperties ip = new ItemProperties();
            ip.DataType = typeof(bool);
            ip.Value = false;
            ip.StatusCode = 0;
            ip.Writeable = false;
            ip.Description = "True if the we acquired a license.";

            // Outputs are keyed by method ID plus output name, e.g. "Lic.Add.Active Licenses"; a
            // repeated key would make Children.Add throw.
            var da = new DataAttribute("Success", ItemID + ".Success", DataAttribute.AttributeItems.OutputArgument, ip);
            Children.Add(da.ItemID, da);

            ip = new ItemProperties();
            ip.DataType = typeof(int);
            ip.Value = 0;
            ip.StatusCode = 0;
            ip.Writeable = false;
            ip.Description = "Active Licenses";

            da = new DataAttribute("Active Licenses", ItemID + ".Active Licenses", DataAttribute.AttributeItems.OutputArgument, ip);
            Children.Add(da.ItemID, da);

            ip = new ItemProperties();
            ip.DataType = typeof(string);
            ip.Value = "";
            ip.StatusCode = 0;
            ip.Writeable = false;
            ip.Description = "License Message";

            da = new DataAttribute("License Message", ItemID + ".License Message", DataAttribute.AttributeItems.OutputArgument, ip);
            Children.Add(da.ItemID, da);
        }

        public List<IDeviceChild> Browse()
        {
            var res = new List<IDeviceChild>(Children.Values);
            return res;
        }

        public List<object> Call(List<object> inputarguments)
        {
            // Outputs are found by Name among the constructor's children; since those objects live
            // on, their values remain readable after Call returns.
            var outargs = GetOutputArguments();
            IDeviceItem licensemessage = outargs.FirstOrDefault(a => a.Name == "License Message");
            IDeviceItem successful = outargs.FirstOrDefault(a => a.Name == "Success");
            IDeviceItem activelicenses = outargs.FirstOrDefault(a => a.Name == "Active Licenses");

            var callresults = new List<object>();
            // Guards are checked in order and the first failure returns: no license on this
            // machine, a license type other than SiteServer, not exactly one argument, or a null
            // or empty computer. None of these touch Active Licenses, which keeps its last value.
            if (!m_datapool.SiteLicenseManager.Information.Licensed)
            {
                var message = string.Format("The computer {0} is not licensed.", Environment.MachineName);
                licensemessage.SetValue((object)message);
                successful.SetValue(false);

                foreach (var arg in outargs)
                {
                    callresults.Add(arg.Properties.Value);
                }
                return callresults;
            }
            else
            {
                if (m_datapool.SiteLicenseManager.Information.LicenseType != LicenseManager.eLicenseType.SiteServer)
                {
                    var message = string.Format("The computer {0} is not licensed for a site license.  Please contact LORSATO to purchase a Site License.", Environment.MachineName);
                    licensemessage.SetValue((object)message);
                    successful.SetValue(false);

                    foreach (var arg in outargs)
                    {
                        callresults.Add(arg.Properties.Value);
                    }
                    return callresults;
                }

                // A count of zero, or of two or more, is rejected; the argument list itself must
                // not be null, since Count is read on it.
                if (inputarguments.Count != 1)
                {
                    var message = string.Format("Invalid number of arguments specified.");
                    licensemessage.SetValue((object)message);
                    successful.SetValue(false);

                    foreach (var arg in outargs)
                    {
                        callresults.Add(arg.Properties.Value);
                    }
                    return callresults;
                }

                // The null-conditional turns a null argument into a null string, which
                // IsNullOrEmpty rejects along with ""; a non-string argument is accepted through
                // its ToString text.
                var computer = inputarguments[0]?.ToString();
                if (string.IsNullOrEmpty(computer))
                {
                    var message = string.Format("No computer specified.");
                    licensemessage.SetValue((object)message);
                    successful.SetValue(false);

                    foreach (var arg in outargs)
                    {
                        callresults.Add(arg.Properties.Value);
                    }
                    return callresults;
                }
                // The computer string goes into MacAddress, and LastContact is stamped with the
                // current UTC time before the entry is handed to the manager.
                SiteLicenseManager.LicensedComputer licensedcomputer = new SiteLicenseManager.LicensedComputer();
                licensedcomputer.MacAddress = computer;
                licensedcomputer.LastContact = DateTime.UtcNow;
                // The manager's bool result alone decides Success, and Active Licenses is read
                // right after the attempt, so it is refreshed on both outcomes. For example, a
                // false result gives Success false and a message with the current count and the
                // license limit.
                var loadedsuccessfully = m_datapool.SiteLicenseManager.AddToLicensedComputers(licensedcomputer);
                activelicenses.SetValue(m_datapool.SiteLicenseManager.ActiveLicenses);

                if (loadedsuccessfully)
                {
                    var message = string.Format("Successfully retrieved a site license. Active Licenses: {0}, License Limit: {1}",
                                                m_datapool.SiteLicenseManager.ActiveLicenses,
                                                m_datapool.SiteLicenseManager.Information.LicenseLimit);
                    licensemessage.SetValue((object)message);
                    successful.SetValue(true);
                }
                else
                {
                    successful.SetValue(false);
                    var message = string.Format("Failed to retrieve a site license. Active Licenses: {0}, License Limit: {1}",
                                                m_datapool.SiteLicenseManager.ActiveLicenses,
                                                m_datapool.SiteLicenseManager.Information.LicenseLimit);
                    licensemessage.SetValue((object)message);
                }

                // The return order matches the order in which Children enumerates the output
                // items.
                foreach (var arg in outargs)
                {
                    callresults.Add(arg.Properties.Value);
                }
                return callresults;
            }
        }

        public List<IDeviceItem> GetInputArguments()
        {
            return Children.Values.Where(c => (c as DataAttribute).AttributeType == DataAttribute.AttributeItems.InputArgument).Cast<IDeviceItem>().ToList();
        }

        public List<IDeviceItem> GetOutputArguments()
        {
            // Each child is cast to DataAttribute to test its AttributeType, so every child is
            // expected to be one.
            return Children.Values.Where(c => (c as DataAttribute).AttributeType == DataAttribute.AttributeItems.OutputArgument).Cast<IDeviceItem>().ToList();
        }

        public int DecreaseRef()
        {
            // Refs is floored at zero; decreasing from 0 returns 0.
            if (Refs > 0) { Refs--; }
            return Refs;
        }

        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        /// <summary>
        /// Writing to the method item has no effect; its results live on the output children.
        /// </summary>
        public void SetValue(object value)
        {
        }

        /// <summary>
        /// Always throws NotImplementedException; queuing values on this item is unsupported.
        /// </summary>
        public void AddValueToQueue(object value)
        {
            throw new NotImplementedException();
        }
    }
}
