/*
 * A table-wide rule that names one column, taken from Range.From, as holding timestamps and treats
 * the other columns as items. It also records where time comes from (TimeType) and which zone
 * applies (Zone).
 */
using System;
using System.Xml.Serialization;

namespace CsvClassLibrary.Rules
{
	[Serializable]
	[XmlRoot(ElementName = "SetExcelFormatRule")]
	public class SetExcelFormatRule : Rule
	{
		[Serializable]
		public enum Timestamp
		{
			Column,
			SystemTime,
			FileTime,
		}

		[Serializable]
		public enum Timezone
		{
			UTC,
			Local,
		}

		/// <summary>
		/// The NonSerialized attribute applies to the backing field, which keeps it out of binary
		/// serialization. There is no XmlIgnore, so XmlSerializer still writes this property.
		/// </summary>
		[field: NonSerialized]
		public OpenSourceRule OpenSourceRule { get; set; }

		[XmlAttribute] public Timestamp TimeType { get; set; } = Timestamp.FileTime;
		[XmlAttribute] public Timezone Zone { get; set; } = Timezone.UTC;

		public SetExcelFormatRule()
		{
			Axis = Axis.Table;
			Type = "ExcelFormatRule";
			Name = Type;
			// -1 means no timestamp column has been chosen yet; Description adds one for display,
			// so it then reports "Column 0".
			Range = new Range() { From = -1, To = -1 };
		}

		/// <summary>
		/// This constructor sets Axis, Type and Range as the default constructor does.
		/// </summary>
		public SetExcelFormatRule(string name, Timestamp timestamp, Timezone zone) : this()
		{
			Name = name;
			TimeType = timestamp;
			Zone = zone;
		}

		public override string Description()
		{
			return string.Format($"Column {(Range.From + 1).ToString()} contains the timestamps.");
		}

		public override string Instructions()
		{
			return "Designate a column that contains the timestamp values. The rest of the columns will be considered as items.";
		}
	}
}
