/// <summary>Game settings and flags shared by the forms, the SDK bridges and the login client.</summary>
public static class GameDefines
{
	public static bool ADMOB_ENABLE = true;
	public static string GoodsId = "remove_ads";
	public static string URL_SITE = "https://www.example.com/";
	public static bool B_NeedCallSDKQuit = false;
	public static bool NoLanguageFrom = false;
	public static bool loginFinish = false;
	public static bool sdkHasTellUseMScript = false;
}
