/*
 * Holds the simulation server's name, "FileServer" unless one is given, and describes it; Axis is
 * left as the base Rule sets it.
 */
using System;
using System.Xml.Serialization;

namespace CsvClassLibrary
{
	[Serializable]
	[XmlRoot(ElementName = "SetServerNameRule")]
	public class SetServerNameRule : Rule
	{
		[XmlAttribute] public string ServerName { get; set; } = "FileServer";

		public SetServerNameRule()
		{
			Type = "SetServerNameRule";
			Name = Type;
		}

		/// <summary>
		/// Chaining to this() sets Type and Name before the default name is replaced.
		/// </summary>
		public SetServerNameRule(string name) : this()
		{
			this.ServerName = name;
		}

		public override string Description()
		{
			return string.Format("Server name is \"{0}\"", ServerName);
		}

		public override string Instructions()
		{
			return "Specify the simulation server's name.";
		}
	}
}
