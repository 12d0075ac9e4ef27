/*
 * Pairs a link name with one side-B BMTag, starting with zero links, an empty description and
 * Active set.
 */
namespace BMConversionTool
{
	public class iFIXItem
	{
		public string LinkName;

		public int NumLinks;

		public string Description;

		public BMTag TagB;

		public bool Active;

		public bool DataMaster;

		public iFIXItem(string Name, string ID_B)
		{
			NumLinks = 0;
			LinkName = Name;
			Description = "";
			TagB = new BMTag(ID_B);
			Active = true;
		}
	}
}
