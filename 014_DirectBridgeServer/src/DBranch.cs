/*
 * Represents a branch node in a device tree that holds named child nodes keyed by string. Browsing
 * it returns those children and adds any of them not already present to the owning server's
 * _Resources map under the same key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace DirectBridgeServer
{
    public class DBranch : PlugIn.IDeviceChild
    {
		private string _ItemID;
		private string _Name;
		private DServer _Server;
		private string _Seperator;
		public PlugIn.ChildType Type { get; set; } = PlugIn.ChildType.Branch;
		public uint TypeDefinition { get; set; } = 0;
		/// <summary>
		/// The keys here are the same keys Browse uses when copying children into the server's
		/// resource map.
		/// </summary>
		private Dictionary<string, PlugIn.IDeviceChild> m_children = new Dictionary<string, PlugIn.IDeviceChild>();

		public DBranch(DServer serv, string sName, string sItemID, string sSeperator)
		{
			_Server = serv;
			_Name = sName;
			_ItemID = sItemID;
			_Seperator = sSeperator;
		}

		public Dictionary<string, PlugIn.IDeviceChild> Children
		{
			get { return  m_children; }
			// Replacing this dictionary changes which children later Browse calls register and
			// return.
			set { m_children = value; }
		}

		public string ItemID
		{
			get { return _ItemID; }
			set { _ItemID = value; }
		}
		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}
		public string ServerID { get; set; }

		private PlugIn.ItemProperties CreateProperties(Type type, object value, uint StatusCode, bool bWriteable, string sDescription)
		{
			PlugIn.ItemProperties newValue = new PlugIn.ItemProperties();
			newValue.DataType = type;
			newValue.Value = value;
			newValue.StatusCode = StatusCode;
			newValue.Writeable = bWriteable;
			newValue.Description = sDescription;

			return newValue;
		}

		public List<PlugIn.IDeviceChild> Browse()
		{
			foreach (var child in m_children)
            {
				// Keys already in the server map keep their existing entry, so repeated browses
				// neither throw on a duplicate Add nor replace an earlier registration.
				if ( !_Server._Resources.ContainsKey(child.Key) )
					_Server._Resources.Add(child.Key, child.Value);
			}
			// Returns a new list, so callers changing it do not alter m_children.
			return m_children.Values.ToList();
		}
	}
}
