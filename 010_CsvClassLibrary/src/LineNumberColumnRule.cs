using System;
using System.Xml.Serialization;

namespace CsvClassLibrary
{
	/// <summary>
	/// Numbers the data: a number column in front of every row (Axis Column), or a first row
	/// that numbers the columns (Axis Row).
	/// </summary>
	[Serializable]
	[XmlRoot(ElementName = "LineNumberColumnRule")]
	public class LineNumberColumnRule : Rule
	{
		public LineNumberColumnRule()
		{
			Axis = Axis.Column;
			Type = "LineNumberColumnRule";
			Name = Type;
		}

		public LineNumberColumnRule(Axis axis) : this()
		{
			Axis = axis;
		}

		public override string Description()
		{
			return Axis == Axis.Row ? "Add a row that numbers the columns." : "Add a column that numbers the rows.";
		}

		public override string Instructions()
		{
			return "Add line numbers to the data.";
		}
	}
}
