/*
 * Holds CSV data as a list of header names plus Contents, a list of inner string lists. Both
 * indexers read and write Contents directly, so an index out of range throws
 * ArgumentOutOfRangeException.
 */
using System.Collections.Generic;

namespace CsvClassLibrary
{
	public class Table
	{
		public List<string> Headers { get; set; } = new List<string>();
		public List<List<string>> Contents { get; set; } = new List<List<string>>();

		public Table() { }

		public List<string> this[int index]
		{
			get => Contents[index];
			set => Contents[index] = value; 
		}

		/// <summary>
		/// x picks the inner list and y the string within it; for example, this[2, 0] is the first
		/// cell of the third inner list.
		/// </summary>
		public string this[int x, int y]
		{
			get => Contents[x][y];
			set => Contents[x][y] = value;
		}
	}
}
