// Stand-in for the channel SDK bridge (sign-in and payment state); no SDK is reached.
public static class ThirdPartyPlatform
{
	/// <summary>Purchase stage: 0 idle, 1-5 purchase, 900 exiting.</summary>
	public static int iBuyGameNextPlayer = 0;
	public static bool useSDKLogin = false;
	public static string ChannelId = "local";
	public static string PayChannelID = "local";
	public static string SessionId = "";
	public static string SDKVersion = "1.0";
	public static string PlatformName = "local";
	public static long UserUniqId;
	public static bool needActivtionCode;
	public static bool IsInputActivtionCode;
	public static string LoginAdress = GameDefines.SERVER_ADDRESS;

	/// <summary>The sign-in: a new login client connects and checks channel and version.</summary>
	public static void AtlanticLogin()
	{
		Globals.Instance.MGSNetManager?.Close();
		GSNetManager net = Globals.Instance.MGSNetManager = new GSNetManager();
		net.Connect(GameDefines.SERVER_ADDRESS, GameDefines.GAME_SERVER_PORT);
		net.RequestCheckChannelAndVersion(ChannelId, main.AppData.APPLI_VERSION + "", SDKVersion);
	}
}
