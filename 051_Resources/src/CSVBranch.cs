/*
 * Holds a branch of CSV-sourced resources, with children kept in the Branches and Items
 * dictionaries and saved through custom XML. WriteXml writes the Type, Alias, Name and ID
 * attributes, then serializes each child with a serializer for its runtime type. ReadXml restores
 * those attributes and rebuilds the children: nested Branch elements become CSVBranch and Item
 * elements become CSVItem, each re-parented to this branch. Browse returns only what is already
 * loaded.
 */
using CsvHelper;
using Resources.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml;
using System.Xml.Serialization;

namespace Resources
{
    [XmlRoot("Branch")]
    [Serializable()]
    public class CSVBranch : EBranch, IXmlSerializable
    {
        public CSVBranch(Resource parent, string name) : base(parent, name)
        {
        }

        /// <summary>
        /// This parameterless constructor is used on the deserialization path; ReadXml then fills
        /// in the name, alias and IDs.
        /// </summary>
        internal CSVBranch() : base(null, null)
        {
            
        }

        public override List<Resource> Browse()
        {
            List<Resource> resourcelist = new List<Resource>();
            resourcelist.AddRange(Branches.Values.Cast<Resource>());
            resourcelist.AddRange(Items.Values.Cast<Resource>());

            // HasItems is latched to true once any item exists; Browse never sets it back to
            // false.
            if (Items.Count > 0 && HasItems == false)
                HasItems = true;

            return resourcelist;
        }

        #region serialization
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            var type = reader.GetAttribute("Type");
            Alias = reader.GetAttribute("Alias");
            UserFriendlyName = reader.GetAttribute("Name");
            BrowsePath = reader.GetAttribute("ID");

            XmlSerializer serializer = new XmlSerializer(typeof(CSVBranch));
            // A self-closing element carries only attributes, so there are no children to read.
            if (reader.IsEmptyElement)
                return;

            while (reader.Read() && reader.IsStartElement())
            {
                if (reader.Name == "Branch")
                {
                    // Each nested branch is read through its own subtree reader, and the extra
                    // Read positions that reader on the Branch element before deserializing.
                    var subreader = reader.ReadSubtree();
                    subreader.Read();
                    CSVBranch csvbranch = new CSVBranch();
                    serializer = new XmlSerializer(typeof(CSVBranch));
                    csvbranch = serializer.Deserialize(subreader) as CSVBranch;
                    csvbranch.Parent = this;
                    // Dictionary.Add throws on a duplicate key, so two children with the same
                    // identifier make loading fail.
                    Branches.Add(csvbranch.GetIdentifier(), csvbranch);
                }

                if (reader.Name == "Item")
                {
                    CSVItem csvitem = new CSVItem();
                    serializer = new XmlSerializer(typeof(CSVItem));
                    csvitem = serializer.Deserialize(reader) as CSVItem;
                    csvitem.Parent = this;
                    Items.Add(csvitem.GetItemIdentifier(), csvitem);
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", GetType().Name);
            writer.WriteAttributeString("Alias", Alias);
            writer.WriteAttributeString("Name", UserFriendlyName);
            writer.WriteAttributeString("ID", BrowsePath);
            foreach (var branch in Branches)
            {
                XmlSerializer s = new XmlSerializer(branch.Value.GetType());
                s.Serialize(writer, branch.Value);
            }

            foreach (var item in Items)
            {
                XmlSerializer s = new XmlSerializer(item.Value.GetType());
                s.Serialize(writer, item.Value);
            }
        } 
        #endregion
    }
}
