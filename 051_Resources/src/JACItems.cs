/*
 * Defines alarm items (JACItem), each with an optional list of conditions (JConditions), shaped
 * for JSON through Newtonsoft and for CSV through CsvHelper. Every property is marked Optional, so
 * a CSV read accepts a missing column and leaves that property at its default.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

using CsvHelper.Configuration.Attributes;

namespace Resources
{
	/// <summary>
	/// A value type, so copying a JACItem copies its fields, but Conditions still refers to the
	/// same list in both copies.
	/// </summary>
	public struct JACItem
	{
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Name { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string AlarmID { get; set; }
		/// <summary>
		/// Enabled, UpdateRate and Priority are non-nullable, so the null-ignore setting never
		/// drops them and they are written even as false or 0.
		/// </summary>
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool Enabled { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Timestamp { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Message { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Notes { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ItemID { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Acknowledgeable { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Severity { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string AlarmType { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Threshold { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Mode { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int UpdateRate { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string DataType { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public int Priority { get; set; }
		/// <summary>
		/// Conditions is null until it is assigned, and while it is null it is left out of JSON
		/// output.
		/// </summary>
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public List<JConditions> Conditions { get; set; }
	}
	/// <summary>
	/// One condition of the owning JACItem, with its name, severity, mode and threshold all held as
	/// text.
	/// </summary>
	public struct JConditions
	{
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ConditionName { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ConditionSeverity { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ConditionMode { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string ConditionThreshold { get; set; }
	}
}
