/*
 * Reads one branch node of the simulation tree from XML, filling Children with nested branches and
 * items keyed by ItemID; Browse returns those children as a list. Nested Branch elements are read
 * by a fresh XmlSerializer, which calls this same ReadXml, so the tree is built recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlugIn;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Simulation_Server
{
    [XmlRoot(ElementName ="Branch")]
    public class SimulationBranch : IDeviceChild, IXmlSerializable
    {
        public ChildType Type { get { return ChildType.Branch; } set { } }
        public string ItemID { get; set; }
        public string Name { get; set; }
        public string ServerID { get; set; }
        public uint TypeDefinition { get; set; }
        public Dictionary<string, IDeviceChild> Children { get; set; } = new Dictionary<string, IDeviceChild>();

        public List<IDeviceChild> Browse()
        {
            return (from c in Children.Values select c).ToList<IDeviceChild>();
        }

        public XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }

        public void ReadXml(XmlReader reader)
        {
            
            Name = reader.GetAttribute("Name");
            ItemID = reader.GetAttribute("ItemID");
            reader.ReadStartElement();

            // After the start tag, anything other than a child element, such as the end tag of an
            // empty branch, means there are no children to read.
            if (!reader.IsStartElement()) 
                return;


            // Element names come from the XmlRoot attributes, here Branch and Item, so renaming
            // those attributes changes which elements are recognised.
            string branchroot = (from o in typeof(SimulationBranch).GetCustomAttributes(typeof(XmlRootAttribute), true) select o as XmlRootAttribute).FirstOrDefault<XmlRootAttribute>().ElementName;
            string itemroot = (from o in typeof(SimulationItem).GetCustomAttributes(typeof(XmlRootAttribute), true) select o as XmlRootAttribute).FirstOrDefault<XmlRootAttribute>().ElementName;

            while (reader.MoveToContent() == XmlNodeType.Element)
            {

                if (reader.LocalName == branchroot)
                {

                    SimulationBranch sim;

                    XmlSerializer serializer = new XmlSerializer(typeof(SimulationBranch));
                    sim = serializer.Deserialize(reader) as SimulationBranch;
                    // A repeated ItemID among siblings makes Dictionary.Add throw and aborts the
                    // whole load.
                    Children.Add(sim.ItemID, sim);

                    // This Read moves the reader on from where the child's ReadXml stopped, before
                    // MoveToContent looks for the next sibling or the closing tag.
                    reader.Read();



                }
                else if (reader.LocalName == itemroot)
                {


                    SimulationItem item;

                    XmlSerializer serializer = new XmlSerializer(typeof(SimulationItem));
                    item = serializer.Deserialize(reader) as SimulationItem;
                    Children.Add(item.ItemID, item);

                    reader.Read();
                }
                else
                {
                    // Unrecognised elements are skipped together with their whole subtree.
                    reader.Skip();
                }

            }

        }

        public void WriteXml(XmlWriter writer)
        {
            throw new NotImplementedException();            
        }

    }
}
