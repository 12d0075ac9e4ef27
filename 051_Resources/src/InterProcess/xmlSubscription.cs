/*
 * Holds a subscription's string parameters and the items it covers; IsNull is true only while
 * Parameters is empty, whatever Items contains.
 */
using System.Collections.Generic;


namespace Resources.InterProcess
{
	public class xmlSubscription
	{
		public bool IsNull
		{
			get
			{
				return Parameters.Count == 0 ? true : false;
			}
			private set { }
		}
		public Dictionary<string, string> Parameters = new Dictionary<string, string>();
		public List<xmlItem> Items = new List<xmlItem>();


		public struct ParameterConstants
		{
			public static string Subscription = "Subscription";
			public static string Type = "Type";
			public static string Name = "Name";
			public static string Alias = "Alias";
			public static string UpdateRate = "UpdateRate";
		}
	}
}
