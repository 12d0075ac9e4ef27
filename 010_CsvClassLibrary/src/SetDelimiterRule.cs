/*
 * Stores the text that splits a line into columns for the whole table, a comma unless another is
 * given; it may be more than one character.
 */
using System;
using System.Xml.Serialization;

namespace CsvClassLibrary
{
	[Serializable]
	[XmlRoot(ElementName = "SetDataTypeRule")]
	public class SetDelimiterRule : Rule
	{
		[XmlAttribute] public string Delimiter { get; set; } = ",";

		public SetDelimiterRule()
		{
			Axis = Axis.Table;
			Type = "SetDelimiterRule";
			Name = Type;

		}

		/// <summary>
		/// Chains to the parameterless constructor so Axis, Type and Name are set before the comma
		/// default is replaced.
		/// </summary>
		public SetDelimiterRule(string delimiter) : this()
		{
			this.Delimiter = delimiter;
		}

		public override string Description()
		{
			return string.Format("Start a new column when finding: \"{0}\"", Delimiter);
		}

		public override string Instructions()
		{
			return "Specify character(s) acting as a delimiter to separate columns.";
		}
	}
}
