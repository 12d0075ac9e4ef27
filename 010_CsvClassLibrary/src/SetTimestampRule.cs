/*
 * Configures how timestamps are produced: whether they update on data change or on every file
 * read, whether they use UTC or local time, and whether they come from the clock or the file
 * timestamp. The helpers turn raw values into DateTime by parsing text or by adding ticks or
 * milliseconds to EpochTime. Because EpochTime defaults to DateTime.MinValue, numeric values count
 * from year 1 until EpochTime is set.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace CsvClassLibrary
{
	[Serializable]
	[XmlRoot(ElementName = "SetTimestampRule")]
	public class SetTimestampRule : Rule
	{
		[Serializable]
		public enum TimeConvertionType
		{
			UnixEpoch,
			Ticks,
			Datetime,
		}

		[XmlAttribute] public string FilePath { get; set; }
		[XmlAttribute] public bool Update { get; set; } = true;
		[XmlAttribute] public bool UTC { get; set; } = true;									//To use local time or UTC
		[XmlAttribute] public bool Source { get; set; } = true;									//To use simsystem clock or the file timestamp

		//Time conversion
		[XmlAttribute] public TimeConvertionType ConvertionType { get; set; } = TimeConvertionType.Datetime;
		[XmlAttribute] public DateTime EpochTime { get; set; } = DateTime.MinValue;

		/// <summary>
		/// Leaves Type, Name and Axis unset, unlike the file-path constructors.
		/// </summary>
		public SetTimestampRule()
		{

		}

		public SetTimestampRule(string filepath)
		{
			FilePath = filepath;
			Axis = Axis.Table;
			Name = "SetTimestampRule";
			Type = "SetTimestampRule";
		}

		/// <summary>
		/// Chains to the file-path constructor so Type, Name and Axis are set first.
		/// </summary>
		public SetTimestampRule(string filepath, bool update, bool utc, bool source) : this(filepath)
		{
			Update = update;
			UTC = utc;
			Source = source;
		}

		/// <summary>
		/// Sets only ConvertionType; Type, Name, Axis and FilePath stay unset.
		/// </summary>
		public SetTimestampRule(TimeConvertionType type)
		{
			ConvertionType = type;
		}

		public override string Description()
		{
			// Each flag picks one of two phrases; for example, Source false gives
			// "File-Timestamp".
			string if_update = Update ? "on data change" : "with every file read";
			string zone = UTC ? "UTC" : "Local Time";
			string clock = Source ? "Clock" : "File-Timestamp";

			return string.Format($"Timestamp is in {if_update}(24:00) format and is set from the {zone} {clock}");
		}

		public override string Instructions()
		{
			return "Specify the source, format and update rate of Timestamp attribute.";
		}

		public DateTime Convert(string date)
		{
			// DateTime.Parse reads the text using the current culture and throws FormatException
			// on text it cannot read.
			return DateTime.Parse(date);
		}

		/// <summary>
		/// A tick is 100 nanoseconds, so ConvertEpoch(10000000) returns EpochTime plus one second.
		/// </summary>
		public DateTime ConvertEpoch(long ticks)
		{
			return EpochTime.AddTicks(ticks);
		}

		/// <summary>
		/// Example: ConvertMilliseconds(1500) returns EpochTime plus 1.5 seconds.
		/// </summary>
		public DateTime ConvertMilliseconds(long milliseconds)
		{
			return EpochTime.AddMilliseconds(milliseconds);
		}
	}
}
