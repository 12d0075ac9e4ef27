/*
 * Keeps connectors in a hashtable and exports each one's block to a single writer, in the table's
 * unordered enumeration order.
 */
using System.Collections;
using System.IO;

namespace BMConversionTool
{
	public class BMConfiguration
	{
		public Hashtable Connectors;

		public BMConfiguration()
		{
			Connectors = new Hashtable(10);
		}

		public void Export(ref StreamWriter writer)
		{
			foreach (BMConnector value in Connectors.Values)
			{
				value.Export(ref writer);
			}
		}
	}
}
