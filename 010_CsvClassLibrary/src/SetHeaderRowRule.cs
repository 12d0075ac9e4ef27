/*
 * Marks one row as the header holding column names, storing its index as both From and To of
 * Range.
 */
using System;
using System.Xml.Serialization;

namespace CsvClassLibrary
{
	[Serializable]
	[XmlRoot(ElementName = "SetHeaderRowRule")]
	public class SetHeaderRowRule : Rule
	{
		public SetHeaderRowRule()
		{
			// Default row index is 1; because Description adds one, it reads "Row 2".
			Range = new Range() { To = 1, From = 1 };
			Type = "SetHeaderRowRule";
			Name = Type;
		}

		/// <summary>
		/// Neither constructor sets Axis, so it keeps the value the base Rule gives it.
		/// </summary>
		public SetHeaderRowRule(int row)
		{
			Range = new Range() { To = row, From = row };
			Type = "SetHeaderRowRule";
			Name = Type;
		}

		public override string Description()
		{
			return string.Format($"Row {(Range.From + 1).ToString()} contains column names.");
		}

		public override string Instructions()
		{
			return "Designate a row (header) that contains the names of columns.";
		}
	}
}
