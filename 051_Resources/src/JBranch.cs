/*
 * Serializable snapshot of a branch that copies the base resource data and stores the branch
 * server's ProgID as Server, while the parameterless constructor leaves Server null for a
 * deserializer to fill.
 */
using System.Xml.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

using CsvHelper.Configuration.Attributes;

namespace Resources
{
	[XmlRoot(ElementName="Branch")]
	public class JBranch : JResource
	{
		[Optional]
		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public string Server { get; set; }

		public JBranch() { }

		public JBranch(EBranch branch) : base(branch)
		{
			Server = branch.Server.ProgID;
		}
	}
}
