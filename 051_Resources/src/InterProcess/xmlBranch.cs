/*
 * Represents a tree node that holds string parameters, nested child branches and items. IsNull
 * checks only Parameters.
 */
using System.Collections.Generic;


namespace Resources.InterProcess
{
	public class xmlBranch
	{
		public bool IsNull
		{
			get
			{
				return Parameters.Count == 0 ? true : false;
			}
			private set { }
		}
		/// <summary>
		/// Labels the node with its Branch and ID values, e.g. "Type= Folder - ID= 7"; throws
		/// KeyNotFoundException if either key is missing.
		/// </summary>
		public override string ToString()
		{
			string result = null;

			string id = Parameters[ParameterConstants.ID];
			string branch = Parameters[ParameterConstants.Branch];

			result = "Type= " + branch + " - ID= " + id;

			return result;
		}
		public Dictionary<string, string> Parameters = new Dictionary<string, string>();
		public List<xmlBranch> Branches = new List<xmlBranch>();
		public List<xmlItem> Items = new List<xmlItem>();


		public struct ParameterConstants
		{
			public static string Branch = "Branch";
			public static string Type = "Type";
			public static string Name = "Name";
			public static string ID = "ID";
			public static string BranchID = "BranchID";
		}
	}
}
