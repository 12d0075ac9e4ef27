/*
 * Assigns an attribute name, by default AttributeTypes.DataType, to the columns in Range. The axis
 * is Column whichever constructor runs.
 */
using System;
using System.Xml.Serialization;

namespace CsvClassLibrary
{
	[Serializable]
	[XmlRoot(ElementName = "SetColumnRule")]
	public class SetColumnRule : Rule
	{
		[XmlAttribute] public string Attribute { get; set; }

		public SetColumnRule()
		{
			Attribute = AttributeTypes.DataType;
			Range = new Range() { From = 0, To = 0 };
			Axis = Axis.Column;
			Type = "SetColumnRule";
			Name = Type;
		}

		/// <summary>
		/// The attribute string is stored as given and is not checked against AttributeTypes.
		/// </summary>
		public SetColumnRule(Range range, string attribute)
		{
			this.Attribute = attribute;
			Range = range;
			Axis = Axis.Column;
			Type = "SetColumnRule";
			Name = Type;
		}

		public override string Description()
		{
			return string.Format("Set column{0} as {1}", GetRangeString(Range), Attribute);
		}

		public override string Instructions()
		{
			return "Designate an attribute to a column.";
		}
	}
}
