// Stand-in for the native ad banner: only its remove-ads button, which starts the purchase.
public static class AdBanner
{
	public static void ClickRemoveAds()
	{
		main.AppData.b_isClickToPurchase = true;
	}
}
