/*
 * Holds one item ID with an access path, which starts empty, and an optional per-item deadband.
 */
namespace BMConversionTool
{
	public class BMTag
	{
		public string ItemID;

		public string AccessPath;

		public bool UseItemDeadband;

		public float ItemDeadband;

		public BMTag(string ID)
		{
			ItemID = ID;
			AccessPath = "";
			UseItemDeadband = false;
		}
	}
}
