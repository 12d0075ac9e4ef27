/*
 * A table-wide rule whose public field SetDataType, written as an XML attribute and true by
 * default, turns on automatic detection of each value's data type.
 */
using System;
using System.Xml.Serialization;

namespace CsvClassLibrary
{
	[Serializable]
	[XmlRoot(ElementName = "SetDataTypeRule")]
	public class SetDataTypeRule : Rule
	{
		[XmlAttribute] public bool SetDataType = true;

		public SetDataTypeRule()
		{
			Axis = Axis.Table;
			Type = "SetDataTypeRule";
			Name = Type;
		}

		public override string Description()
		{
			return string.Format($"Data type of each value will be automatically determined.");
		}

		public override string Instructions()
		{
			return "Set to automatically check datatypes of \"Value\" column";
		}
	}
}
