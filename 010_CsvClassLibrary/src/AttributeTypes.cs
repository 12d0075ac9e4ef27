namespace CsvClassLibrary
{
	/// <summary>Names of the columns and item attributes the rules and servers use.</summary>
	public struct AttributeTypes
	{
		public const string ID = "ID";
		public const string ItemID = "ItemID";
		public const string SourceID = "SourceID";
		public const string Name = "Name";
		public const string Value = "Value";
		public const string DataType = "DataType";
		public const string Timestamp = "Timestamp";
		public const string Writeable = "Writeable";
		public const string Description = "Description";
	}

	/// <summary>Element names of the item XML that the servers write.</summary>
	public class ElementTypes
	{
		public static string Item { get { return "Item"; } }
		public static string Branch { get { return "Branch"; } }
		public static string Server { get { return "Server"; } }
		public static string Computer { get { return "Computer"; } }
		public static string SimulationDevice { get { return "SimulationDevice"; } }
	}

	public class ItemXML
	{
		/// <summary>Column headers of an item row.</summary>
		public struct Headers
		{
			public const string Timestamp = "Timestamp";
			public const string Value = "Value";
			public const string Name = "Name";
			public const string ItemID = "ItemID";
			public const string DataType = "DataType";
			public const string Quality = "Quality";
			public const string Server = "Server";
			public const string Computer = "Computer";
			public const string Path = "Path";
			public const string Writeable = "Writeable";
			public const string Description = "Description";
		}
	}
}
