// Stand-in for the publisher's log and pricing bridge: the login client sets the price from the
// server stand-in's catalog once sign-in finishes.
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
