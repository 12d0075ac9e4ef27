/*
 * Holds the settings for replacing text in the cells chosen by Axis and Range, with a
 * CaseSensitive flag. This class contains no replacement logic; it only stores the values and
 * renders them as a readable description.
 */
using System;
using System.Xml.Serialization;

namespace CsvClassLibrary
{
	[Serializable]
	[XmlRoot(ElementName = "SearchAndReplaceRule")]
	public class SearchAndReplaceRule : Rule
	{
		[XmlAttribute] public string Search { get; set; }
		[XmlAttribute] public string Replace { get; set; }
		[XmlAttribute] public bool CaseSensitive { get; set; }

		public SearchAndReplaceRule()
		{
			Axis = Axis.Column;
			// Default targets the Column axis with From 1 and To 2.
			Range = new Range() { From = 1, To = 2 };
			Type = "SearchAndReplaceRule";
			Name = Type;
		}

		/// <summary>
		/// Every value comes from the arguments, so no defaults apply to Axis or Range here.
		/// </summary>
		public SearchAndReplaceRule(Axis axis, Range range, string search, string replace, bool case_sensitive)
		{
			Axis = axis;
			Range = range;
			Search = search;
			Replace = replace;
			Type = "SearchAndReplaceRule";
			Name = Type;
			CaseSensitive = case_sensitive;
		}

		/// <summary>
		/// Any axis other than Column or Row, which here means Table, reads as "entire table".
		/// </summary>
		private string GetAxisString(Axis axis)
		{
			if (axis == Axis.Column)
				return "column";
			else if (axis == Axis.Row)
				return "row";
			else
				return "entire table";
		}

		public override string Description()
		{
			string axis_string = GetAxisString(Axis);
			string range_string = GetRangeString(Range);

            // The text from the base GetRangeString is appended straight after the axis word, with
            // no separator added here.
            return string.Format("Refer to each cell in {0}{1}. Search for \"{2}\" and replace it with \"{3}\"", axis_string, range_string, Search, Replace);
		}

		public override string Instructions()
		{
			return "Search and replace text in a range of cells.";
		}
	}
}
