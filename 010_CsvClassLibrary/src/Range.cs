/*
 * Declares the Axis values and the serializable From/To index pair that rules store to say which
 * rows or columns they address.
 */
using System;
using System.Xml.Serialization;

namespace CsvClassLibrary
{
	[Serializable]
	public enum Axis
	{
		Table,
		Column,
		Row,
	}

	[Serializable]
	[XmlRoot(ElementName = "Range")]
	public struct Range
	{
		[XmlAttribute] public int From;
		[XmlAttribute] public int To;
	}

}
