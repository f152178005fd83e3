using System;
using System.IO;

/// <summary>Game settings and flags shared by the forms, the SDK bridges and the login client.</summary>
public static class GameDefines
{
	public static bool ADMOB_ENABLE = true;
	public static string GoodsId = "remove_ads";
	public static string URL_SITE = "https://www.example.com/";
	/// <summary>Quit through the SDK: GAME_SDK_QUIT=1.</summary>
	public static bool B_NeedCallSDKQuit = Environment.GetEnvironmentVariable("GAME_SDK_QUIT") == "1";
	public static bool NoLanguageFrom = false;
	public static bool loginFinish = false;
	public static bool sdkHasTellUseMScript = false;

	/// <summary>The login and game server: this machine, the port from GAME_SERVER_PORT.</summary>
	public const string SERVER_ADDRESS = "127.0.0.1";
	public static int GAME_SERVER_PORT = int.Parse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT") ?? "17710");
	public const string PlatBririlin = "bririlin";
	public const int GAME_ID = 1;
	public static bool UpgradCanBeUse = true;
	/// <summary>Where an enforced upgrade is downloaded.</summary>
	public static string DownloadSkipToUrl;
	public static string Setting_LoginName = "";
	public static string Setting_LoginPass = "";
	public static string Setting_GameServerID;
	public static int Setting_ScreenQuality;

	/// <summary>Keeps the login settings in config.txt in the save folder.</summary>
	public static void WriteConfigFile()
	{
		string dir = bririlin.unity.io.RecordStore.GetFolder();
		Directory.CreateDirectory(dir);
		File.WriteAllLines(Path.Combine(dir, "config.txt"), new[] { Setting_LoginName, Setting_GameServerID, Setting_ScreenQuality + "" });
	}
}
