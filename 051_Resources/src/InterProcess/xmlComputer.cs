/*
 * Groups server entries under one computer, whose own parameters use the two keys below; IsNull
 * ignores the Servers list.
 */
using System.Collections.Generic;


namespace Resources.InterProcess
{
	public class xmlComputer
	{
		public bool IsNull
		{
			get
			{
				return Parameters.Count == 0 ? true : false;
			}
			private set { }
		}
		public Dictionary<string, string> Parameters = new Dictionary<string, string>();
		public List<xmlServer> Servers = new List<xmlServer>();

		public struct ParameterConstants
		{
			public static string Computer = "Computer";
			public static string Name = "Name";
		}
	}
}
