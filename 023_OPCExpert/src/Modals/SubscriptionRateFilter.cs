using Resources;

namespace OPCExpert
{
	/// <summary>
	/// The rate items were asked to subscribe at, and the test for the items that can't get it:
	/// those whose server's fastest rate (MaxUpdateRate) is slower than the rate asked for.
	/// </summary>
	public class SubscriptionRateFilter
	{
		/// <summary>The requested update rate (ms); a field, as the rate check changes it by ref.</summary>
		public int iRate;

		public bool IsAboveRate(EItem item)
		{
			return item?.Server != null && item.Server.MaxUpdateRate > iRate;
		}
	}
}
