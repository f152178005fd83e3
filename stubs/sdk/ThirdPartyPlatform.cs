// Stand-in for the channel SDK bridge (sign-in and payment state); no SDK is reached.
public static class ThirdPartyPlatform
{
	/// <summary>Purchase stage: 0 idle, 1-5 purchase, 900 exiting.</summary>
	public static int iBuyGameNextPlayer = 0;
	public static bool useSDKLogin = false;
	public static string ChannelId = "local";
	public static string PayChannelID = "local";

	public static void AtlanticLogin()
	{
	}
}
