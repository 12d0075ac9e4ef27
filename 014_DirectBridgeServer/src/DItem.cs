using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Windows.Forms;
using PlugIn;
using Opc.Ua;

namespace DirectBridgeServer
{
    //-----------------------------------------------------------Server-----------------------------------------------------------
    #region Item

    public class DItem : IDeviceItem
    {
        private bool _Enabled;
        private string _ItemID;
        private string _Name;
        private ItemProperties _Properties;
        public Dictionary<string, IDeviceChild> Children { get; set; }
        public ChildType Type { get; set; } = ChildType.Item;
        public object Parent = new object();
        private int _Refs = 0;
        public uint TypeDefinition { get; set; } = 0;
        public object _RawValuesLock = new object();
        public Queue<float> _RawValues = new Queue<float>();
        public float _RawValue = 0;
        public DItem(object _Parent, string sName, string sItemID, Type _datetype)
        {
            Parent = _Parent;
            Children = new Dictionary<string, IDeviceChild>();
            _Name = sName;
            _ItemID = sItemID;
            _Properties = new ItemProperties();
            _Properties.DataType = _datetype;
            _Properties.Value = "";
            _Properties.Writeable = false;
            if (_ItemID != "Performance Monitor.Sample Rate" && _ItemID != "Performance Monitor.Duration Period")
            {
                _Properties.Writeable = true;
            }
            Type = ChildType.Item;
        }

        public bool Enabled { get => _Enabled; set => _Enabled = value; }
        public string ItemID { get => _ItemID; set => _ItemID = value; }
        public string Name { get => _Name; set => _Name = value; }
        public ItemProperties Properties { get => _Properties; set => _Properties = value; }
        public int Refs { get => _Refs; set => _Refs = value; }
        public string ServerID { get; set; }

        public int DecreaseRef()
        {
            _Refs -= 1;
            return _Refs;
        }

        public int IncreaseRef()
        {
            _Refs += 1;
            return _Refs;
        }

        public void SetValue(object value)
        {
            if (value is ItemProperties)
            {
                ItemProperties t = value as ItemProperties;
                this.Properties.Value = t.Value;
                this.Properties.StatusCode = t.StatusCode;
                this.Properties.SourceTimestamp = t.SourceTimestamp;
                this.Properties.ResultID = 0;
            }
            this.Properties.PendingPropertyUpdate = true;
        }

        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }

        public void AddValueToQueue(object value)
        {

        }
    #endregion
    }
}
