/*
 * Stores a Flip flag and an axis for transposing the table; its description and instructions are
 * passed through unchanged from the base Rule.
 */
using System;
using System.Xml.Serialization;

namespace CsvClassLibrary
{
	[Serializable]
	[XmlRoot(ElementName = "TransposeRule")]
	public class TransposeRule : Rule
	{
		[XmlAttribute] public bool Flip { get; set; } = false;

		public TransposeRule() : base()
		{
			Type = "TransposeRule";
			Name = Type;
		}

		public TransposeRule(bool flip, Axis axis) : this()
		{
			Flip = flip;
			// Set after this() runs, so the given axis replaces whatever the base constructor
			// assigned.
			base.Axis = axis;
		}

		public override string Description() { return base.Description(); }
		public override string Instructions() { return base.Instructions(); }
	}
}
