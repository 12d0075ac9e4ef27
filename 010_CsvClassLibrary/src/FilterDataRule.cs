using System;
using System.Xml.Serialization;

namespace CsvClassLibrary
{
	/// <summary>
	/// Keeps or drops the rows or columns of Range; with BeforeLastLine a row range runs on to the
	/// line before the last one.
	/// </summary>
	[Serializable]
	[XmlRoot(ElementName = "FilterDataRule")]
	public class FilterDataRule : Rule
	{
		[XmlAttribute] public bool Keep { get; set; } = true;
		[XmlAttribute] public bool BeforeLastLine { get; set; } = false;

		public FilterDataRule()
		{
			Axis = Axis.Row;
			Type = "FilterDataRule";
			Name = Type;
		}

		public FilterDataRule(Axis axis, Range range, bool keep, bool beforelastline = false) : this()
		{
			Axis = axis;
			Range = range;
			Keep = keep;
			BeforeLastLine = beforelastline;
		}

		public override string Description()
		{
			return string.Format("{0} {1}{2}{3}.", Keep ? "Keep" : "Remove", Axis, GetRangeString(Range), BeforeLastLine ? " up to the line before the last" : "");
		}

		public override string Instructions()
		{
			return "Select the rows or columns to keep or to remove.";
		}
	}
}
