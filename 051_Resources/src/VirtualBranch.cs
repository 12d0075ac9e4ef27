/*
 * Defines a branch held locally, named either by one of the StandardBranchTypes or by an arbitrary
 * string, whose contents exist only in memory and in XML. The constructors differ in how they set
 * the browse path and whether the directory path extends the parent's. Browse returns the cached
 * branches and items plus the extra Children list. ReadXml and WriteXml round-trip Name, ID and
 * nested Branch and Item elements, creating VirtualBranch and EVirtualItem children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Resources.Extensions;

namespace Resources {

    #region Definitions

    [XmlRoot("Branch")]
	[Serializable()]
	public class VirtualBranch : EBranch, IXmlSerializable
	{

		/// <summary>
		/// Default Branches for most Server Types
		/// </summary>
		public enum StandardBranchTypes
		{
			_RedundantDiagnostics,
			_ExpertDiagnostics,
			_Calculations,
			_SQL,
			_ExpertSystem,
			Virtual
		}
		#endregion

		#region Constructors
		/// <summary>
		/// This parameterless constructor gives deserialization an empty branch with no parent or
		/// name.
		/// </summary>
		public VirtualBranch()
			: this( null, ( string )null ) {
		}
		
		public VirtualBranch(Resource parent, StandardBranchTypes branchtype)
			: this(parent, branchtype.ToString())
        {
			// The directory path built by the base constructor is discarded and rebuilt as the
			// parent's path plus one entry named after the type. BrowsePath becomes just the type
			// name, for example "_SQL".
			DirectoryPath.Clear();

			if (parent != null)
				DirectoryPath.AddRange(parent.DirectoryPath);
			DirectoryPath.Add(new BrowseObject(GetType(), branchtype.ToString()));
			BrowsePath = branchtype.ToString();
        }

		public VirtualBranch(Resource parent, string name)
			: base(parent, name)
		{
		}
		
		public VirtualBranch(Resource parent, StandardBranchTypes branchtype, string sBrowsePath, bool bUseParentsPath)
            : this(parent, branchtype.ToString())
		{
			BrowsePath = sBrowsePath;
			DirectoryPath.Clear();
			// In both cases the last directory entry is the type name; bUseParentsPath only
			// decides whether the parent's entries come before it.
			if (bUseParentsPath)
			{
				if (parent != null)
					DirectoryPath.AddRange(parent.DirectoryPath);

				DirectoryPath.Add(new BrowseObject(GetType(), branchtype.ToString()));
			}
			else
				DirectoryPath.Add(new BrowseObject(GetType(), branchtype.ToString()));
		}

		public VirtualBranch(Resource parent, string name, string sBrowsePath, bool bUseParentsPath)
			: this(parent, name)
		{
			BrowsePath = sBrowsePath;
			DirectoryPath.Clear();
			// The last directory entry is always the given name; bUseParentsPath only decides
			// whether the parent's entries come before it.
			if (bUseParentsPath)
			{
				if (parent != null)
					DirectoryPath.AddRange(parent.DirectoryPath);

				DirectoryPath.Add(new BrowseObject(GetType(), name));
			}
			else
				DirectoryPath.Add(new BrowseObject(GetType(), name));
		}
		#endregion

		#region Fields
		/// <summary>
		/// Resources kept outside the Branches and Items dictionaries. Browse and GetChildResources
		/// include them, but WriteXml does not save them.
		/// </summary>
		public List<Resource> Children = new List<Resource>();
		#endregion

		#region Methods
		/// <summary>
		/// Returns the cached child branches, items and additional children of this branch.
		/// </summary>
		/// <returns></returns>
		public override List<Resource> Browse()
		{
			List<Resource> resourcelist = new List<Resource>();
            resourcelist.AddRange(Branches.Values.Cast<Resource>());
            resourcelist.AddRange(Items.Values.Cast<Resource>());
            resourcelist.AddRange(Children);

            // HasItems is latched to true once any item exists and is never cleared here.
            if (Items.Count > 0 && HasItems == false)
                HasItems = true;

            return resourcelist;

        }

        public override List<Resource> GetChildResources()
        {
			// Children come first, ahead of whatever the base class returns.
			return Children.Concat(base.GetChildResources()).ToList();
        }
        #endregion

        #region Serialization
        public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			UserFriendlyName = reader.GetAttribute ("Name");
			BrowsePath = reader.GetAttribute ("ID");
			
			var serializer = new XmlSerializer (typeof(CSVBranch));
			if (reader.IsEmptyElement)
				return;
			
			while (reader.Read () && reader.IsStartElement ()) {
				if (reader.Name == "Branch") {
					var subreader = reader.ReadSubtree ();
					subreader.Read ();
					VirtualBranch csvbranch = new VirtualBranch ();
					serializer = new XmlSerializer (typeof(VirtualBranch));
					csvbranch = serializer.Deserialize (subreader) as VirtualBranch;
					csvbranch.Parent = this;
					var res = csvbranch.GetIdentifier();
					// A child whose identifier is already present is skipped, so the first
					// occurrence in the XML wins and a duplicate does not throw.
					if (!Branches.ContainsKey(res))
					    Branches.Add(res, csvbranch);
				}
				
				if (reader.Name == "Item") {
					// Item elements always become EVirtualItem, deserialized directly from the
					// main reader.
					serializer = new XmlSerializer (typeof(EVirtualItem));
					EVirtualItem csvitem = serializer.Deserialize (reader) as EVirtualItem;
					csvitem.Parent = this;
                    var res = csvitem.GetItemIdentifier();
                    if (!Items.ContainsKey(res))
						Items.Add(res, csvitem);
                }
			}
		}

		/// <summary>
		/// Only Name and ID are written as attributes, so Alias is not saved. Each child is
		/// serialized with a serializer for its runtime type.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString ("Name", UserFriendlyName);
			writer.WriteAttributeString ("ID", BrowsePath);
			foreach (var branch in Branches) {
				XmlSerializer s = new XmlSerializer (branch.Value.GetType ());
				s.Serialize (writer, branch.Value);
			}
			
			foreach (var item in Items) {
				XmlSerializer s = new XmlSerializer (item.Value.GetType ());
				s.Serialize (writer, item.Value);
			}
		}
		#endregion
	}
}
