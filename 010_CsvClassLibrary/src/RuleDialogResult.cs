namespace CsvClassLibrary
{
	/// <summary>The kind of rule picked in the create-rule dialog.</summary>
	public enum RuleDialogResult
	{
		OpenSourceRule,
		SetDelimiter,
		FilterData,
		SearchAndReplace,
		SetColumn,
		SetHeaderRow,
		SetServerName,
		LineNumberColumn,
		Transpose,
	}
}
