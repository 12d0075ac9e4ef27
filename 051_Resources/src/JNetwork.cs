/*
 * Serializable snapshot of a network resource. It holds the base JResource fields plus one
 * JWorkgroup for each workgroup and one JComputer for each computer, each built by that type's own
 * constructor.
 */
using System.Collections.Generic;
using Resources;
using System.Xml.Serialization;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using Resources.Extensions;
using System.Windows.Forms;

namespace Resources
{
    public class JNetwork : JResource
    {
        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public List<JWorkgroup> Workgroups { get; private set; } = new List<JWorkgroup>();

        [Optional]
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public List<JComputer> Computers { get; private set; } = new List<JComputer>();

        public JNetwork() : base() { }

        public JNetwork(ENetwork network) : base(network)
        {
            // Source order is kept. Both lists start empty rather than null, so a network with no
            // members still writes empty arrays to JSON.
            foreach (var workgroup in network.Workgroups)
            {
                Workgroups.Add(new JWorkgroup(workgroup));
            }

            foreach (var computer in network.Computers)
            {
                Computers.Add(new JComputer(computer));
            }
        }
    }
}
