/*
 * Holds one side's OPC group settings, defaulting UpdateRate to 4000 and every other value to zero
 * or false; OPCGroupMap writes them out.
 */
namespace BMConversionTool
{
	public class BMGroup
	{
		public float Deadband;

		public int UpdateRate;

		public int TimeBias;

		public int LCID;

		public int KeepAlive;

		public int RequestedInterface;

		public bool DoPolling;

		public bool UseSyncWrites;

		public int RefreshRate;

		public BMGroup()
		{
			Deadband = 0f;
			UpdateRate = 4000;
			TimeBias = 0;
			LCID = 0;
			KeepAlive = 0;
			RequestedInterface = 0;
			DoPolling = false;
			UseSyncWrites = false;
			RefreshRate = 0;
		}
	}
}
