/*
 * Represents a calculation as a browsable item, with values derived from its source record held as
 * child attributes. Either constructor copies the identity and properties, then builds attributes
 * from a bridge record or a calculation record, keying each child by the item's ID plus the
 * attribute name. Clients browse the item to get those attributes as a list and track use through
 * a reference count that stops at zero. New results arrive through SetValue, which updates the
 * held properties object in place.
 */
using Resources;
using Resources.InterProcess;
using static Resources.InterProcess.Excelxml;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Device
{
    /// <summary>
    /// A calculation published as a browsable item. Its attributes are built once in the
    /// constructor and are not rebuilt when the record changes; an edit sets their values.
    /// </summary>
    public class CalculationItem : PlugIn.IDeviceItem
    {
        public uint TypeDefinition { get; set; } = 0;

        /// <summary>
        /// ItemID must be assigned before CreateAttributes, since every attribute ID is built from
        /// it; a bridge record gives two children, Formula and Items.
        /// </summary>
        public CalculationItem(string name, string id, CsvBridgeFile record, PlugIn.ItemProperties properties)
        {
            Name = name;
            ItemID = id;
            Enabled = false;
            Properties = properties;
            Children = new Dictionary<string, PlugIn.IDeviceChild>();
            CreateAttributes(record);
        }

        /// <summary>
        /// A calculation record gives three children: Formula, Csv Entry and Items. ExpressionType
        /// is set only here, so items built from a bridge record keep the enum's default value.
        /// </summary>
        public CalculationItem(string name, string id, CsvCalculationFile record, PlugIn.ItemProperties properties, EVirtualItem.ExpressionType expressionType)
        {
            Name = name;
            ItemID = id;
            Enabled = false;
            Properties = properties;
            Children = new Dictionary<string, PlugIn.IDeviceChild>();
            CreateAttributes(record);
            this.ExpressionType = expressionType;
        }

        /// <summary>
        /// Each attribute is keyed as ItemID plus "." plus its name, so an item with ID "Calc.Sum"
        /// gets "Calc.Sum.Formula", "Calc.Sum.Csv Entry" and "Calc.Sum.Items". Dictionary.Add
        /// throws on a repeated key, so running this twice on the same item would fail.
        /// </summary>
        private void CreateAttributes(CsvCalculationFile record)
        {
            string name = "Formula";
            PlugIn.ItemProperties property = new PlugIn.ItemProperties { DataType = typeof(string), SourceTimestamp = DateTime.Now, Value = record.Formula, StatusCode = 0, ResultID = 0 };
            // Create a new attribute for the item
            CalculationAttribute attribute = new CalculationAttribute(name, ItemID + "." + name, property, ItemID);
            // Add the attribute to the item
            this.Children.Add(attribute.ItemID, attribute);

            name = "Csv Entry";
            // The Csv Entry value holds the whole record as produced by SerializeToXml, not just
            // its formula.
            property = new PlugIn.ItemProperties { DataType = typeof(string[]), SourceTimestamp = DateTime.Now, Value = record.SerializeToXml(), StatusCode = 0, ResultID = 0 };
            attribute = new CalculationAttribute(name, ItemID + "." + name, property, ItemID);
            this.Children.Add(attribute.ItemID, attribute);

            name = "Items";
            // Items holds, as a string array, the item IDs that ReturnItemIDsFromExpression finds
            // in the formula.
            property = new PlugIn.ItemProperties { DataType = typeof(string[]), SourceTimestamp = DateTime.Now, Value = EVirtualItem.ReturnItemIDsFromExpression(record.Formula).ToArray(), StatusCode = 0, ResultID = 0 };
            attribute = new CalculationAttribute(name, ItemID + "." + name, property, ItemID);
            // Add the attribute to the item
            this.Children.Add(attribute.ItemID, attribute);
            RPNCalculator.RequiresTimer(record.Formula);
        }

        /// <summary>
        /// Works like the calculation-record overload but reads Expression instead of Formula and
        /// adds no Csv Entry attribute.
        /// </summary>
        private void CreateAttributes(CsvBridgeFile record)
        {
            string name = "Formula";
            PlugIn.ItemProperties property = new PlugIn.ItemProperties { DataType = typeof(string), SourceTimestamp = DateTime.Now, Value = record.Expression, StatusCode = 0, ResultID = 0 };
            // Create a new attribute for the item
            CalculationAttribute attribute = new CalculationAttribute(name, ItemID + "." + name, property, ItemID);
            // Add the attribute to the item
            this.Children.Add(attribute.ItemID, attribute);

            name = "Items";
            property = new PlugIn.ItemProperties { DataType = typeof(string[]), SourceTimestamp = DateTime.Now, Value = EVirtualItem.ReturnItemIDsFromExpression(record.Expression).ToArray(), StatusCode = 0, ResultID = 0 };
            attribute = new CalculationAttribute(name, ItemID + "." + name, property, ItemID);
            // Add the attribute to the item
            this.Children.Add(attribute.ItemID, attribute);
        }

        public bool Enabled { get; set; }
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        public string Name { get; set; }
        public PlugIn.ItemProperties Properties { get; set; }
        public int Refs { get; set; }
        public Dictionary<string, PlugIn.IDeviceChild> Children { get; set; }
        /// <summary>
        /// The setter discards assignments, so Type always reports Item.
        /// </summary>
        public PlugIn.ChildType Type { get => PlugIn.ChildType.Item; set { } }
        public EVirtualItem.ExpressionType ExpressionType { get; private set; }

        public void AddValueToQueue(object value)
        {
        }

        public List<PlugIn.IDeviceChild> Browse()
        {
            return this.Children.Values.ToList();
        }

        /// <summary>
        /// The count never goes below zero: with Refs at 0 a call leaves it at 0 and returns 0, and
        /// with Refs at 2 it returns 1.
        /// </summary>
        public int DecreaseRef()
        {
            if (Refs > 0)
                Refs--;
            return Refs;
        }

        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        /// <summary>
        /// Both timestamps are taken from DateTime.UtcNow at the moment of the write, and
        /// StatusCode is left as it was.
        /// </summary>
        public void SetValue(object value)
        {
            Properties.ServerTimestamp = DateTime.UtcNow;
            Properties.SourceTimestamp = DateTime.UtcNow;
            Properties.Value = value;
        }

        /// <summary>
        /// Copies timestamps, status code and value field by field into the existing Properties
        /// object instead of replacing the reference, so code already holding that object sees the
        /// new values. Other fields such as DataType are kept.
        /// </summary>
        public void SetValue(PlugIn.ItemProperties itemproperties)
        {
            Properties.ServerTimestamp = itemproperties.ServerTimestamp;
            Properties.SourceTimestamp = itemproperties.SourceTimestamp;
            Properties.StatusCode = itemproperties.StatusCode;
            Properties.SourceTimestamp = itemproperties.SourceTimestamp;
            Properties.Value = itemproperties.Value;
        }
    }

    /// <summary>
    /// An attribute of a calculation item. Calculationid holds the owning item's ID, while ItemID
    /// is the attribute's own dotted ID.
    /// </summary>
    public class CalculationAttribute : PlugIn.IDeviceItem
    {
        public uint TypeDefinition { get; set; } = 0;

        public CalculationAttribute(string name, string itemid, PlugIn.ItemProperties properties, string calculationid = null)
        {
            Name = name;
            ItemID = itemid;
            Calculationid = calculationid;
            Enabled = false;
            Properties = properties;
            Children = new Dictionary<string, PlugIn.IDeviceChild>();
        }

        public bool Enabled { get; set; }
        public string ItemID { get; set; }
        public string ServerID { get; set; }
        // The item that the attribute is attached to
        public string Calculationid { get; }
        public string Name { get; set; }
        public PlugIn.ItemProperties Properties { get; set; }
        public int Refs { get; set; }
        public Dictionary<string, PlugIn.IDeviceChild> Children { get; set; }
        public PlugIn.ChildType Type { get => PlugIn.ChildType.ItemAttribute; set { } }

        public void AddValueToQueue(object value)
        {
        }

        public List<PlugIn.IDeviceChild> Browse()
        {
            return this.Children.Values.ToList();
        }

        public int DecreaseRef()
        {
            if (Refs > 0)
                Refs--;
            return Refs;
        }

        public int IncreaseRef()
        {
            Refs++;
            return Refs;
        }

        /// <summary>
        /// Only Value changes; timestamps and status code keep what the creator set.
        /// </summary>
        public void SetValue(object value)
        {
            Properties.Value = value;
        }
    }
}
