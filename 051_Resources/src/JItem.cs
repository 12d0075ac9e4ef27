/*
 * Builds a serializable snapshot of an item: its buffer size, active and enabled flags, its
 * properties, and its server's ProgID and computer browse path. Parse chooses the route, sending
 * items on a datapool UA server through ParseAsOriginal and every other item through the
 * constructor.
 */
using System;
using Resources.Extensions;
using System.Xml.Serialization;

using Newtonsoft.Json;

using CsvHelper.Configuration.Attributes;
using Opc.Ua;
using CsvHelper.Configuration;

namespace Resources
{
	[XmlRoot(ElementName = "Item")]
	public class JItem : JResource
	{
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public uint? BufferSize { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? Active { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public bool? Enabled { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public JItemProperties Properties { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Server { get; set; }
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Computer { get; set; }

		public JItem() { }

		public JItem(EItem item) : base(item)
		{
			BufferSize = item.BufferSize;
			Active = item.Active;
			Enabled = item.Enabled;
			Properties = new JItemProperties(item.Properties);
			Server = item.Server.ProgID;
			Computer = item.Server.Computer.BrowsePath;
			
			Server = item.Server.ProgID;
			Computer = item.Server.Computer.BrowsePath;


		}

		public static JItem Parse(EItem item)
		{
			if (item is UAItem uaitem)
			{
				if (uaitem.Server.IsDatapool())
				{
					return ParseAsOriginal(uaitem);
				}
			}
			return new JItem(item);
		}

		/// <summary>
		/// Keeps the full browse path as ID, then splits it on the server's separator into at most
		/// three parts. With separator /, PC/Srv/A/B gives Computer PC, Server Srv and BrowsePath
		/// A/B, because the limit keeps the remainder whole. Srv/A gives Server Srv and BrowsePath
		/// A, and Computer keeps the value set by the constructor. A path without a separator
		/// throws.
		/// </summary>
		public static JItem ParseAsOriginal(UAItem item)
		{
			JItem parsed = new JItem(item);
			parsed.ID = item.BrowsePath;
			var components = item.BrowsePath.Split(new string[] { item.Server.DirectoryPathSeparator }, 3, StringSplitOptions.None);
			if (components.Length == 2)
			{
				parsed.Server = components[0];
				parsed.BrowsePath = components[1];
			}
			else if (components.Length == 3)
			{
				parsed.Computer = components[0];
				parsed.Server = components[1];
				parsed.BrowsePath = components[2];
			}
			else
			{
				throw new ArgumentOutOfRangeException("BrowsePath \"" + item.BrowsePath + "\" is not a valid path for datapool items");
			}
			return parsed;
		}


	}
}
