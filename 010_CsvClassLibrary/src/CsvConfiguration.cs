using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CsvClassLibrary
{
	/// <summary>
	/// A rules configuration file (.config, XML): the ordered rules that turn the data file into
	/// items. The active configuration (ActiveRules.xml) also names its reference XML file.
	/// </summary>
	[Serializable]
	[XmlRoot(ElementName = "CsvConfiguration")]
	public class CsvConfiguration
	{
		public List<Rule> Rules { get; set; } = new List<Rule>();

		[XmlAttribute] public string ReferenceFile { get; set; }
	}
}
