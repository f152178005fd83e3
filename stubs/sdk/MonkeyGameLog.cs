// Stand-in for the publisher's log and pricing bridge.
namespace Assets.MonkeyScript
{
	public static class MonkeyGameLog
	{
		/// <summary>"0.00" until a price is known.</summary>
		public static string OfflineGamePrice = "0.00";

		public static void SetofflineDiscountPrice(string price)
		{
			OfflineGamePrice = price;
		}
	}
}
