/*
 * Exposes a licence-related value as a leaf tag in the plug-in's device tree through IDeviceItem.
 * SetValue writes each new value into Properties with Good status and the current time as both
 * timestamps. When SetValue receives a LicenseClient, it keeps the client and publishes that
 * client's LastUpdateTime instead of the client object. Refs is a reference count that IncreaseRef
 * and DecreaseRef adjust without letting it go below zero.
 */
using System.Collections.Generic;
using System.Linq;
using PlugIn;

namespace OPC_Expert_Rest_API_Plugin_Server.Licensing
{
    public class LicenseItem : IDeviceItem
    {
        public LicenseClient LicenseClient { get; private set; }

        public LicenseItem(string path, string name)
        {
            Name = name;
            ItemID = path;
        }

        public LicenseItem(LicenseClient client, string path, string name)
        {
            Name = name;
            ItemID = path;
            LicenseClient = client;
        }

        #region IDeviceItem
        /// <summary>
        /// Queued values are dropped; only SetValue changes what the item reports.
        /// </summary>
        public void AddValueToQueue(object value)
        {
            // Nothing 
        }

        public List<IDeviceChild> Browse()
        {
            // Returns a new list of the current children. It is empty unless something fills
            // Children.
            return Children.Values.ToList<IDeviceChild>();
        }

        public bool Enabled { get; set; }

        public int DecreaseRef()
        {
            // Decrementing stops at zero, so extra DecreaseRef calls return 0 instead of a
            // negative count.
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
            // In this branch the value becomes a DateTime, and DataType is left as it was.
            if (value is LicenseClient client)
            {
                LicenseClient = client;
                this.Properties.Value = client.LastUpdateTime;
                this.Properties.StatusCode = (uint)Opc.Ua.StatusCodes.Good;
                this.Properties.SourceTimestamp = System.DateTime.Now;
                this.Properties.ServerTimestamp = System.DateTime.Now;
            }            
            else if (value != null)
            {
                this.Properties.Value = value;
                this.Properties.StatusCode = (uint)Opc.Ua.StatusCodes.Good;
                this.Properties.SourceTimestamp = System.DateTime.Now;
                this.Properties.ServerTimestamp = System.DateTime.Now;
                // The first non-null value fixes DataType. For example, an int written first keeps
                // DataType as Int32 even if a string arrives later.
                if (this.Properties.DataType == null)
                {
                    this.Properties.DataType = value.GetType();
                }
            }            
        }

        /// <summary>
        /// Always reports Tag; the setter discards what it is given.
        /// </summary>
        public ChildType Type
        {
            get
            {
                return ChildType.Tag;
            }
            set
            {
            }
        }

        public string ItemID { get; set; }

        public ItemProperties Properties { get; set; } = new ItemProperties();

        public int Refs { get; set; } = 0;

        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        public string Name { get; set; }

        public uint TypeDefinition { get; set; } = 0;

        public string ServerID { get; set; }
        #endregion
    }
}
