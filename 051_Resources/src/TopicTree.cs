using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Resources
{
    /// <summary>
    /// The branches of an MQTT browse document (Root/Branch Name=".."/.../Item, as
    /// Functions.LoadFromItemXML builds it), which a broker sends in answer to a browse request.
    /// </summary>
    public class TopicTree
    {
        public List<TopicBranch> Branches { get; } = new List<TopicBranch>();

        public static TopicTree Parse(string xml)
        {
            var tree = new TopicTree();
            tree.Branches.AddRange(TopicBranch.Parse(XDocument.Parse(xml).Root));
            return tree;
        }
    }

    public class TopicBranch
    {
        public string Name { get; set; }
        public List<TopicBranch> Branches { get; } = new List<TopicBranch>();

        /// <summary>
        /// The Branch elements directly under parent, each with its own sub-branches.
        /// </summary>
        internal static List<TopicBranch> Parse(XElement parent)
        {
            return parent.Elements("Branch").Select(element =>
            {
                var branch = new TopicBranch { Name = (string)element.Attribute("Name") };
                branch.Branches.AddRange(Parse(element));
                return branch;
            }).ToList();
        }
    }
}
