/*
 * Holds string constants that name the rule types, one per rule. Each rule class shown here sets
 * its Type to the same string as its constant, so these constants can be compared against a rule's
 * Type.
 */
using System;

namespace CsvClassLibrary
{
	[Serializable]
	public struct RuleTypes
	{
		//Rule Types
		public const string OpenSource				= "OpenSourceRule";
		public const string SetDelimiter			= "SetDelimiterRule";
		public const string SearchAndReplace        = "SearchAndReplaceRule";
		public const string FilterData				= "FilterDataRule";
		public const string SetColumn               = "SetColumnRule";
		public const string SetTimestamp            = "SetTimestampRule";
		public const string SetHeaderRow            = "SetHeaderRowRule";
		public const string SetServerName           = "SetServerNameRule";
		public const string SetDataType             = "SetDataTypeRule";
		public const string LineNumberColumn        = "LineNumberColumnRule";
		public const string Transpose				= "TransposeRule";
		public const string RelativePosition		= "RelativePositionRule";
		/// <summary>
		/// Matches the Type that SetExcelFormatRule sets, "ExcelFormatRule", rather than that
		/// class's name or its XML root "SetExcelFormatRule".
		/// </summary>
		public const string SetExcelColumns			= "ExcelFormatRule";
		public const string OpenSourceFolder		= "OpenSourceFolderRule";
	}
}
