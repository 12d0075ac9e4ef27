/*
 * Represents one REST-exposed item that mirrors an EItem from a RestDevice and keeps its value,
 * timestamps and status in Properties. Each SetValue or SetProperties call sets
 * PendingPropertyUpdate. It also marks the item pending again for every client tracked in
 * PendingPropertyUpdateCollection. CheckPendingUpdateByClient reads and clears the flag for one
 * client, so that client sees each change once. Refs counts users and does not drop below zero,
 * and the XML methods load and save the item's attributes.
 */
using PlugIn;
using Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ItemProperties = PlugIn.ItemProperties;

namespace OPC_Expert_Rest_API_Plugin_Server
{
	[XmlRoot("Item")]
	public class RestItem : IDeviceItem, IXmlSerializable
	{
		//Used For the Application to write to the plugin indicating that the primary user is subscribed
		public bool Enabled { get; set; }
		/// <summary>
		/// Always reports Item; assignments are ignored.
		/// </summary>
		public ChildType Type { get => ChildType.Item; set { } }
		public string ItemID { get; set; }
		public string Name { get; set; }
		public ItemProperties Properties { get; set; } = new ItemProperties();
		public string ServerID { get; set; }
		public RestDevice Server { get; set; }
		public int Refs { get; set; } = 0;
		public Dictionary<string, IDeviceChild> Children { get; set ; } = new Dictionary<string, IDeviceChild>();
		public uint TypeDefinition { get; set; } = 0;
		public Resources.EItem EItem { get; set; }
		/// <summary>
		/// Per-client pending flags keyed by client name. A client gets an entry on its first
		/// CheckPendingUpdateByClient call.
		/// </summary>
		public Dictionary<string, bool> PendingPropertyUpdateCollection { get; set; } = new Dictionary<string, bool>();

		public RestItem(RestDevice server, Resources.EItem item, string id, string name)
		{
			Server = server;
			EItem = item;
			ItemID = id;
			Name = name;
		}

		public RestItem(RestDevice server, Resources.EItem item, string id, string name, ItemProperties properties) : this(server, item, id, name)
		{
			SetProperties(properties);
		}

		public void AddValueToQueue(object value)
		{
		}

		public List<IDeviceChild> Browse()
		{
			return Children.Values.ToList();
		}

		/// <summary>
		/// Clamped at zero, so an extra release leaves Refs at 0 rather than -1.
		/// </summary>
		public int DecreaseRef()
		{
			if (Refs > 0)
				Refs--;
			return Refs;
		}

		public int IncreaseRef()
		{
			Refs++;
			return Refs;
		}

		public void SetValue(object value)
		{
			// An ItemProperties argument supplies value, timestamp and status together. Any other
			// object is treated as a raw value, stamped with local time and status 0. Both paths
			// reset ResultID to 0.
			if (value is ItemProperties newProperties)
			{
				Properties.Value = newProperties.Value;
				Properties.SourceTimestamp = newProperties.SourceTimestamp;
				Properties.StatusCode = newProperties.StatusCode;
				Properties.ResultID = 0;
			}
			else
			{
				Properties.SourceTimestamp = DateTime.Now;
				Properties.StatusCode = 0;
				Properties.Value = value;
				Properties.ResultID = 0;
			}
			Properties.PendingPropertyUpdate = true;
            // The keys are copied first, so the loop does not run over the live key collection
            // while the indexer writes to it.
            foreach (var keyVal in PendingPropertyUpdateCollection.Keys.ToList())
            {
				PendingPropertyUpdateCollection[keyVal] = true;
            }
		}

		public void SetProperties(ItemProperties properties)
		{
			Properties.Value = properties.Value;
			Properties.ServerTimestamp = properties.ServerTimestamp;
			Properties.SourceTimestamp = properties.SourceTimestamp;
			Properties.ResultID = properties.ResultID;
			Properties.StatusCode = properties.StatusCode;
			Properties.DataType = properties.DataType;
			Properties.PendingPropertyUpdate = true;
			foreach (var keyVal in PendingPropertyUpdateCollection.Keys.ToList())
			{
				PendingPropertyUpdateCollection[keyVal] = true;
			}
		}

		/// <summary>
		/// Converts the Resources form to the PlugIn form, taking the numeric Code from the status.
		/// It passes the original to EItem when one is set, and otherwise only logs. It then
		/// applies the converted copy here.
		/// </summary>
		public void SetProperties(Resources.ItemProperties properties)
		{
			ItemProperties newProperties = new ItemProperties()
			{
				Value = properties.Value,
				ServerTimestamp = properties.ServerTimestamp,
				SourceTimestamp = properties.SourceTimestamp,
				ResultID = properties.ResultID,
				StatusCode = properties.StatusCode.Code,
				DataType = properties.DataType,
			};
			if (EItem == null)
            {
				Utilities.WriteImportantInfo("EItem property is NULL for item \"" + ItemID + "\"");
            }
            else
            {
				EItem.SetProperties(properties);
            }

			SetProperties(newProperties);
		}

		/// <summary>
		/// A client seen for the first time gets true. Every call then clears the flag, so a second
		/// call with no SetValue or SetProperties in between returns false.
		/// </summary>
		public bool CheckPendingUpdateByClient(string client)
		{
			if (!PendingPropertyUpdateCollection.ContainsKey(client))
			{
				PendingPropertyUpdateCollection[client] = true;
			}
			bool result = PendingPropertyUpdateCollection[client];
			PendingPropertyUpdateCollection[client] = false;
			return result;
		}








		#region XML


		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			Name = reader.GetAttribute("Name");
			ItemID = reader.GetAttribute("ItemID");
			Properties = new ItemProperties();
			// DataType is set before Value because the conversion below uses it. An unknown type
			// name yields null. The Writeable attribute is required, since bool.Parse throws if it
			// is missing or not a boolean.
			Properties.DataType = System.Type.GetType(reader.GetAttribute("DataType"));
			Properties.Writeable = bool.Parse(reader.GetAttribute("Writeable"));

			// A failed conversion, e.g. text "abc" with an Int32 DataType, is logged and stored as
			// the error status code instead of ending the read.
			try
			{
				if (!string.IsNullOrEmpty(reader.GetAttribute("Value")))
				{
					Properties.Value = Convert.ChangeType(reader.GetAttribute("Value"), Properties.DataType);
					Properties.StatusCode = Properties.Value == null ? 0x80AD0000u : 0u;
				}
			}
			catch (Exception ex)
			{
				Properties.StatusCode = 0x80AD0000u;
				Utilities.WriteLog(ex);
			}

			Properties.Description = reader.GetAttribute("Description");
			if (!string.IsNullOrEmpty(reader.GetAttribute("UpdateRate")))
				Properties.UpdateRate = Int32.Parse(reader.GetAttribute("UpdateRate"));

			if (!string.IsNullOrEmpty(reader.GetAttribute("Timestamp")))
			{
				if (DateTime.TryParse(reader.GetAttribute("Timestamp"), out DateTime result))
				{
					Properties.SourceTimestamp = result;
				}
			}
			// Skip moves past the whole element, including any child content, which leaves the
			// reader at the next node for the caller.
			reader.Skip();
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("Name", Name);
			writer.WriteAttributeString("ItemID", ItemID);
			// Value, Description and Timestamp are not written, so a round trip keeps only the
			// definition. DataType must be non-null here.
			writer.WriteAttributeString("DataType", Properties.DataType.ToString());
			writer.WriteAttributeString("Writeable", Properties.Writeable.ToString());
			// A rate of -1 means none was set, so the attribute is left out and ReadXml leaves
			// UpdateRate untouched.
			if (Properties.UpdateRate != -1)
				writer.WriteAttributeString("UpdateRate", Properties.UpdateRate.ToString());
		}

		#endregion
	}
}
