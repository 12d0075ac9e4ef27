/*
 * Holds one item's string parameters, keyed by the constants below, and a Watchdog property kept
 * outside the dictionary.
 */
using System;
using System.Collections.Generic;

namespace Resources.InterProcess
{
	public class xmlItem
	{
		public bool IsNull
		{
			get
			{
				return Parameters.Count == 0 ? true : false;
			}
			private set { }
		}
		/// <summary>
		/// Stored apart from Parameters, so setting it adds no WatchDog key and leaves IsNull
		/// unchanged.
		/// </summary>
		public string Watchdog
		{
			get;
			set;
		}
		public Dictionary<string, string> Parameters = new Dictionary<string, string>();


		public struct ParameterConstants
		{
			public static string Type = "Type";
			public static string DestinationItem = "DestinationItem";
			public static string Expression = "Expression";
			public static string InputItems = "InputItems";
			public static string UpdateRate = "UpdateRate";
			/// <summary>
			/// The key string is "SystemItem", so entries must be stored under that spelling rather
			/// than the field name.
			/// </summary>
			public static string VirtualItem = "SystemItem";
			public static string Item = "Item";
			public static string ID = "ID";
			public static string Name = "Name";
			public static string Alias = "Alias";
			public static string BrowsePathAlias = "BrowsePathAlias";
			public static string DataType = "DataType";
			public static string Writeable = "Writeable";
			public static string UseStatusCode = "UseStatusCode";
			public static string WatchDog = "WatchDog";
			public static string Trigger = "Trigger";
			public static string Action = "Action";
		}
	}
}
