/*
 * Models one server entry as a string dictionary of parameters, together with lists of child
 * branches, subscriptions and items. GetIdentifier derives a single identifier from that
 * dictionary by comparing the Type parameter with the simple names of known server classes. The
 * nested ParameterConstants hold the keys the dictionary is read with. xmlRedundantServer adds a
 * list of member servers and its own key set.
 */
using System;
using System.Collections.Generic;


namespace Resources.InterProcess
{
	public class xmlServer
	{
		/// <summary>
		/// True only while Parameters is empty, whatever the child lists hold; ToString indexes
		/// keys directly and throws on an empty dictionary.
		/// </summary>
		public bool IsNull
		{
			get
			{
				return Parameters.Count == 0 ? true : false;
			}
			private set { }
		}
		public string GetIdentifier
		{
			// Chooses the identifying key by Type, using case-sensitive comparison with simple
			// class names: URL for most network and archive types, Name for redundant, virtual and
			// transfer-engine types, GUID for OPCServer, and ProgID for ArduinoServer or any
			// unmatched type. It returns null only when Parameters is empty; a missing Type or
			// chosen key throws KeyNotFoundException.
			get
			{
				if (Parameters.Count == 0)
					return null;
				else if (Parameters[ParameterConstants.Type] == typeof(XiServer).Name ||
					Parameters[ParameterConstants.Type] == typeof(UAServer).Name)
					return Parameters[ParameterConstants.URL];
				else if (Parameters[ParameterConstants.Type] == typeof(ArduinoServer).Name)
					return Parameters[ParameterConstants.ProgID];
				else if (Parameters[ParameterConstants.Type] == typeof(SQLArchiveServer).Name)
					return Parameters[ParameterConstants.URL];
				else if (Parameters[ParameterConstants.Type] == typeof(RedundantServer).Name)
					return Parameters[ParameterConstants.Name];
				else if (Parameters[ParameterConstants.Type] == typeof(EVirtualServer).Name)
					return Parameters[ParameterConstants.Name];
				else if (Parameters[ParameterConstants.Type] == typeof(DataTransferEngine).Name)
					return Parameters[ParameterConstants.Name];
				else if (Parameters[ParameterConstants.Type] == typeof(CSVBundleServer).Name)
				{
					// Contains finds ".oea" anywhere in the URL, so "plant.oea" is returned
					// unchanged and "plant" becomes "plant.oea".
					if (Parameters[ParameterConstants.URL].Contains(".oea"))
					{
						return Parameters[ParameterConstants.URL];
					}
					else
					{
						return Parameters[ParameterConstants.URL] + ".oea";
					}
				}
				else if (Parameters[ParameterConstants.Type] == typeof(CSVReadServer).Name)
				{
					// Same suffix rule as the CSVBundleServer case above.
					if (Parameters[ParameterConstants.URL].Contains(".oea"))
					{
						return Parameters[ParameterConstants.URL];
					}
					else
					{
						return Parameters[ParameterConstants.URL] + ".oea";
					}
				}
				else if (Parameters[ParameterConstants.Type] == typeof(CSVSArchiveServer).Name)
				{
					return Parameters[ParameterConstants.URL];
				}
				else if (Parameters[ParameterConstants.Type] == typeof(MqttServerPublisher).Name)
				{
					return Parameters[ParameterConstants.URL];
				}
				else if (Parameters[ParameterConstants.Type] == typeof(MqttServerSubscriber).Name)
				{
					return Parameters[ParameterConstants.URL];
				}
				else if (Parameters[ParameterConstants.Type] == typeof(RestApiServer).Name)
                {
					return Parameters[ParameterConstants.URL];
                } 
				else if (Parameters[ParameterConstants.Type] == typeof(CSVBundleServer).Name)
				{
					return Parameters[ParameterConstants.URL];
				}
				else if (Parameters[ParameterConstants.Type] == typeof(OPCServer).Name)
					return Parameters[ParameterConstants.GUID];
				else
					return Parameters[ParameterConstants.ProgID];
			}
		}

		/// <summary>
		/// Joins Name and Type with two spaces, e.g. "S1  UAServer"; throws if either key is
		/// absent.
		/// </summary>
		public override string ToString()
		{
			return Parameters[ParameterConstants.Name] + "  " + Parameters[ParameterConstants.Type];
		}
		/// <summary>
		/// The default comparer is case-sensitive, so keys must match the ParameterConstants
		/// strings exactly.
		/// </summary>
		public Dictionary<string, string> Parameters = new Dictionary<string, string>();
		public List<xmlBranch> Branches = new List<xmlBranch>();
		public List<xmlSubscription> Subscriptions = new List<xmlSubscription>();
		public List<xmlItem> Items = new List<xmlItem>();


		/// <summary>
		/// Lookups use the string values, not the field names; for example, ConnectionWait is
		/// stored under "WaitAfterConnection".
		/// </summary>
		public struct ParameterConstants
		{
			public static string Server = "Server";
			public static string Type = "Type";
			public static string Name = "Name";
			public static string Location = "Location";
			public static string ProgID = "ProgID";
			public static string GUID = "GUID";
			public static string URL = "URL";
			public static string ConnectionWait = "WaitAfterConnection";
			public static string MaxItemsSub = "MaxItemsSubcription";
			public static string ReconnectFailtoAdd = "ReconnectFailtoAdd";
			public static string RawXml = "RawXml";
			public static string Alias = "Alias";
			public static string Options = "Options";
		}
	}

	public class xmlRedundantServer : xmlServer
	{
		public List<xmlServer> Servers = new List<xmlServer>();

		/// <summary>
		/// Inside this subclass it hides the base key set. Inherited GetIdentifier and ToString
		/// still read the base Type and Name keys, which have the same spellings.
		/// </summary>
		public struct ParameterConstants
		{
			public static string Server = "Server";
			public static string Type = "Type";
			public static string Name = "Name";
			public static string FailOverMode = "FailOverMode";
			public static string PromoteToPrimary = "PromoteToPrimary";
		}
	}
}
