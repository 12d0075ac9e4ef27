/*
 * Stands in for another UA item, the expert item, under a different parent. It delegates
 * EnableOnAdd and Properties to the expert item and copies the expert's state, properties and base
 * state when the expert raises PropertyChanged. The expert's Tag points back at its mimic. Browse
 * wraps each child of the expert in a mimic and caches the mimics by identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using Opc.Ua;
using Opc.Ua.Client;

using Resources.Extensions;
using static Resources.InterProcess.Excelxml;
using static Resources.InterProcess.Excelxml.ExcelColumns;

namespace Resources
{
	[Serializable]
	[XmlRoot(ElementName = "Item")]
	public class UAItemMimic : UAItem, IXmlSerializable
	{
		private UAItem expertitem;

		/// <summary>
		/// Setting updates both the mimic's own value and the expert's value, but reading returns
		/// only the expert's value.
		/// </summary>
		public override bool EnableOnAdd 
		{ 
			get => expertitem.EnableOnAdd;
			set
			{
				base.EnableOnAdd = value;
				expertitem.EnableOnAdd = value;
			}
		}
		
		public override MonitoredItem MonitoredItem
		{
			get => base.MonitoredItem;
			internal set => base.MonitoredItem = value;
		}

		public UAItem ExpertItem 
		{ 
			get => expertitem;
			internal set
			{
				expertitem = value;
			}
		}
		
		/// <summary>
		/// The getter returns null while no expert item is set, as after the parameterless
		/// constructor. The setter writes through to the expert item, so it needs one.
		/// </summary>
		public override ItemProperties Properties
		{
			get => expertitem?.Properties ?? null;
			internal set => expertitem.Properties = value;
		}


		private Dictionary<string, EItem> Attributes = new Dictionary<string, EItem>();


		public UAItemMimic(Resource parent, ReferenceDescription item) :
			base(parent, item)
		{
		}
		internal UAItemMimic() : base() { }

		/// <summary>
		/// The base receives no reference description, so the mimic's identity comes from the
		/// wrapped item. The wrapped item's Tag and handler are wired before Initialize runs.
		/// </summary>
		public UAItemMimic(Resource parent, UAItem uaitem) : base(parent, null)
		{
			expertitem = uaitem;
			expertitem.Tag = this;
			expertitem.PropertyChanged += Expertitem_PropertyChanged;
			this.BrowsePathAlias = UAServerMimic.TrimID(uaitem, Server.DirectoryPathSeparator);
			Initialize(uaitem.Item);
		}


		/// <summary>
		/// Creating each child's mimic sets the child's Tag and subscribes a handler. If a mimic
		/// with that identifier is already cached, that wiring is undone, the child is retagged to
		/// the cached mimic, and only the cached mimic's name is refreshed. The method returns the
		/// whole cache, so children seen on earlier calls are returned too.
		/// </summary>
		public override List<Resource> Browse()
		{
			List<Resource> list = expertitem.Browse();
			foreach(Resource uaitem in list)
			{
				UAItemMimic mimic = new UAItemMimic((Resource)this, uaitem as UAItem);					
				if (!Attributes.ContainsKey(mimic.GetItemIdentifier()))
				{
					Attributes.Add(mimic.GetItemIdentifier(), mimic);
				}
				else
				{
					(uaitem as UAItem).PropertyChanged -= mimic.Expertitem_PropertyChanged;
					(uaitem as UAItem).Tag = Attributes[mimic.GetItemIdentifier()];
					(Attributes[mimic.GetItemIdentifier()] as UAItemMimic).UpdateName(uaitem.UserFriendlyName);
				}
			}
			return Attributes.Values.Cast<Resource>().ToList();
		}

		public void UpdateName(string name)
		{
			UserFriendlyName = name;
		}

		/// <summary>
		/// Only the three listed property names are handled, and a Quality change copies the whole
		/// property set.
		/// </summary>
		private void Expertitem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			EItem item = sender as EItem;
			switch (e.PropertyName)
			{
				case "ItemState":
					State = item.State;
					break;
				case "Quality":
					SetProperties(item.Properties);
					break;
				case "BaseState":
					BState = item.BState;
					break;
			}
		}

		public override string GetCSV(List<Column> standardcolumns)
		{
			string csv = base.GetCSV(standardcolumns);
			// Plain text replacement over the whole CSV line: each occurrence of ProgID becomes
			// the expert's server Url, then ->, then ProgID.
			csv = csv.Replace(Server.ProgID, expertitem.Server.Url + "->" + Server.ProgID);
			csv = csv.Replace(this.GetItemIdentifier(), expertitem.GetItemIdentifier());
			return csv;
		}

		public override CsvFile GetRecord(List<Column> standardcolumns = null)
		{
			// Only fields the base record filled are rewritten, and SourceAppID is cleared.
			CsvFile item = base.GetRecord(standardcolumns);
			if (item.SourceProgID != null)
				item.SourceProgID = expertitem.Server.Url + "->" + Server.ProgID;
			if (item.SourceAppID != null) 
				item.SourceAppID = null;
			if (item.SourceItemID != null) 
				item.SourceItemID = expertitem.GetItemIdentifier();
			return item;
		}

		public void ReadXml(XmlReader reader)
		{
			string type = reader.GetAttribute("Type");
			this.UserFriendlyName = reader.GetAttribute("Name"); 				 
			this.Alias = reader.GetAttribute("Alias"); 
			this.BrowsePath = reader.GetAttribute("ID");

			ReferenceDescription reference = new ReferenceDescription();
			reference.NodeId = new ExpandedNodeId(this.BrowsePath);
			reference.BrowseName = new QualifiedName(this.UserFriendlyName);
			reference.DisplayName = new LocalizedText(this.UserFriendlyName);
			UAItem item = new UAItem(null, reference);

			// This must be set before Properties is assigned, because that setter writes into the
			// expert item.
			expertitem = item;

			this.Properties = new ItemProperties();

			// DataType, Writeable and UpdateRate are read from the item element before its WatchDog
			// child element is read.
			this.Properties.DataType = Type.GetType(reader.GetAttribute("DataType"));
			// bool.Parse throws when Writeable is missing or is not a boolean. UpdateRate is
			// parsed only when it is present.
			this.Properties.Writeable = bool.Parse(reader.GetAttribute("Writeable"));

			if (!string.IsNullOrEmpty(reader.GetAttribute("UpdateRate")))
				this.Properties.UpdateRate = int.Parse(reader.GetAttribute("UpdateRate"));

			if (reader.ReadToDescendant(typeof(WatchDog).Name))
			{
				XmlSerializer ws = new XmlSerializer(typeof(WatchDog));
				this.Watchdog = ws.Deserialize(reader) as WatchDog;
				reader.Read();
			}

			expertitem.Tag = this;
			expertitem.PropertyChanged += Expertitem_PropertyChanged;
			Initialize(expertitem.Item);
		}
	}
}
