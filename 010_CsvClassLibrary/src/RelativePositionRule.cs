using System;
using System.Xml.Serialization;

namespace CsvClassLibrary
{
	/// <summary>
	/// A rule type that rule files may name (RuleTypes.RelativePosition); the rule manager
	/// leaves the data unchanged for it.
	/// </summary>
	[Serializable]
	[XmlRoot(ElementName = "RelativePositionRule")]
	public class RelativePositionRule : Rule
	{
		public RelativePositionRule()
		{
			Type = "RelativePositionRule";
			Name = Type;
		}
	}
}
