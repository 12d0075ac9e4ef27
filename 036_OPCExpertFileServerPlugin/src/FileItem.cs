using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CsvClassLibrary;
using PlugIn;

namespace OPC_Expert_File_Server_Plugin
{
    /// <summary>A branch of the File Server: a segment of the items' paths.</summary>
    public class FileBranch : IDeviceChild
    {
        public FileBranch(string itemid, string name)
        {
            ItemID = itemid;
            Name = name;
        }

        public string ItemID { get; set; }
        public string Name { get; set; }
        public string ServerID { get; set; }
        public ChildType Type { get { return ChildType.Branch; } set { } }
        public uint TypeDefinition { get; set; }
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }
    }

    /// <summary>An item of the File Server, made from an Item element of the item XML.</summary>
    public class FileItem : IDeviceItem
    {
        private const uint BadTypeMismatch = 0x80740000;

        public FileItem(XElement element)
        {
            ItemID = (string)element.Attribute(AttributeTypes.ItemID);
            Name = (string)element.Attribute(AttributeTypes.Name);
            Properties.DataType = System.Type.GetType((string)element.Attribute(AttributeTypes.DataType) ?? "") ?? typeof(string);
            Properties.Writeable = !string.Equals((string)element.Attribute(AttributeTypes.Writeable), "False", StringComparison.OrdinalIgnoreCase);
            Properties.Description = (string)element.Attribute(AttributeTypes.Description) ?? "";
            SetText((string)element.Attribute(AttributeTypes.Value));
        }

        public string ItemID { get; set; }
        public string Name { get; set; }
        public string ServerID { get; set; }
        public ChildType Type { get { return ChildType.Item; } set { } }
        public uint TypeDefinition { get; set; }
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();
        public ItemProperties Properties { get; set; } = new ItemProperties();
        public int Refs { get; set; }
        public bool Enabled { get; set; }
        /// <summary>The value as the data file last gave it.</summary>
        public string Text { get; private set; }

        public List<IDeviceChild> Browse()
        {
            return Children.Values.ToList();
        }

        public int IncreaseRef()
        {
            return ++Refs;
        }

        public int DecreaseRef()
        {
            if (Refs > 0) Refs--;
            return Refs;
        }

        /// <summary>The value the data file gives, read as the item's data type; a changed one is reported.</summary>
        public void SetText(string text)
        {
            Text = text;
            object value;
            uint status = 0;
            try
            {
                value = Convert.ChangeType(text ?? "", Properties.DataType, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                value = null;
                status = BadTypeMismatch;
            }
            if (Equals(value, Properties.Value) && status == Properties.StatusCode && Properties.SourceTimestamp != default(DateTime)) return;
            SetValue(new ItemProperties { Value = value, StatusCode = status, SourceTimestamp = DateTime.UtcNow });
        }

        public void SetValue(object value)
        {
            if (value is ItemProperties values)
            {
                Properties.Value = values.Value;
                Properties.StatusCode = values.StatusCode;
                Properties.SourceTimestamp = values.SourceTimestamp;
                Properties.ServerTimestamp = DateTime.UtcNow;
                Properties.ResultID = 0;
            }
            Properties.PendingPropertyUpdate = true;
        }
    }
}
