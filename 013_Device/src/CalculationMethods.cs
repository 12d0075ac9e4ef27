/*
 * Builds the branch nodes of the browse tree. CalculationBranch fills its children with four
 * method objects, which add, remove and edit calculations and edit the server settings. Each
 * method gets the branch's logger and device and is keyed by the branch path plus the method name.
 * DeviceBranch has the same shape, but its setup adds no children. Browse on either returns the
 * current children as a new list.
 */
using System;
using Resources;
using PlugIn;
using System.Collections.Generic;
using System.Linq;
using Debugging;
using Resources.InterProcess;
using static Resources.InterProcess.Excelxml;
using System.Xml.Serialization;

namespace Device
{
    public class CalculationBranch : PlugIn.IDeviceChild
    {
        private LogTracker m_connectionlogger;
        private DeviceWrapper m_device;
        public Dictionary<string, PlugIn.IDeviceChild> Children { get; set; }
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }
        public PlugIn.ChildType Type { get => PlugIn.ChildType.Branch; set { } }
        public uint TypeDefinition { get; set; } = 0;

        /// <summary>
        /// Logger and device must be stored before CreateMethods runs, because each method receives
        /// them at construction; either may be null, and then null is passed on.
        /// </summary>
        public CalculationBranch(string name, string browsepath, LogTracker logger = null, DeviceWrapper device = null)
        {
            this.Name = name;
            this.ItemID = browsepath;
            Children = new Dictionary<string, PlugIn.IDeviceChild>();
            m_connectionlogger = logger;
            m_device = device;
            CreateMethods();
        }

        /// <summary>
        /// IDs are the branch path plus "." plus the method name, so a branch at "Calculations"
        /// yields "Calculations.Add Calculation". Children.Add throws on a duplicate key, so the
        /// four names must stay distinct.
        /// </summary>
        private void CreateMethods()
        {
            // Each method's property is a non-writable string with an empty value, carrying only a
            // description.
            PlugIn.ItemProperties property = new PlugIn.ItemProperties() { DataType = typeof(string), Value = "", StatusCode = 0, Writeable = false, Description = "Adds a new calculation to the server" };
            string id = ItemID + ".Add Calculation";

            PlugIn.IDeviceMethod method = new Device.CalculationAdd("Add Calculation", id, property, m_connectionlogger, m_device);
            Children.Add(method.ItemID, method);

            property = new PlugIn.ItemProperties() { DataType = typeof(string), Value = "", StatusCode = 0, Writeable = false, Description = "Removes an existing calculation from the server" };
            id = ItemID + ".Remove Calculation";

            method = new Device.CalculationRemove("Remove Calculation", id, property, m_connectionlogger, m_device);
            Children.Add(method.ItemID, method);

            property = new PlugIn.ItemProperties() { DataType = typeof(string), Value = "", StatusCode = 0, Writeable = false, Description = "Edits an existing calculation from the server" };
            id = ItemID + ".Edit Calculation";

            method = new Device.CalculationEdit("Edit Calculation", id, property, m_connectionlogger, m_device);
            Children.Add(method.ItemID, method);

            property = new PlugIn.ItemProperties() { DataType = typeof(string), Value = "", StatusCode = 0, Writeable = false, Description = "Edit's the server's application settings in the executable configuration file (exe.config)" };
            // This name has no spaces, so the ID ends in ".ServerSettingsEdit".
            var name = "ServerSettingsEdit";
            id = ItemID + "." + name;

            method = new Device.ServerSettingsEdit(name, id, property, m_connectionlogger, m_device);
            Children.Add(method.ItemID, method);
        }

        /// <summary>
        /// Returns a new list on each call, so callers can change it without altering Children.
        /// </summary>
        public List<PlugIn.IDeviceChild> Browse()
        {
            return this.Children.Values.ToList();
        }
    }

    public class DeviceBranch : PlugIn.IDeviceChild
    {
        private LogTracker m_connectionlogger;
        private DeviceWrapper m_device;
        public Dictionary<string, PlugIn.IDeviceChild> Children { get; set; }
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }
        public PlugIn.ChildType Type { get => PlugIn.ChildType.Branch; set { } }
        public uint TypeDefinition { get; set; } = 0;

        public DeviceBranch(string name, string browsepath, LogTracker logger = null, DeviceWrapper device = null)
        {
            this.Name = name;
            this.ItemID = browsepath;
            Children = new Dictionary<string, PlugIn.IDeviceChild>();
            m_connectionlogger = logger;
            m_device = device;
            CreateMethods();
        }

        /// <summary>
        /// Adds nothing, so a DeviceBranch has no children unless Children is filled elsewhere
        /// through its public setter, and Browse returns an empty list.
        /// </summary>
        private void CreateMethods()
        {
        }

        public List<PlugIn.IDeviceChild> Browse()
        {
            return this.Children.Values.ToList();
        }
    }
}
