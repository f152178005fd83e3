// Stand-in for the UnityEngine engine: only the members the game calls. Logs go to standard error;
// game time advances a fixed 1/30 s a frame (main.Main.Update).
namespace UnityEngine
{
	public static class Debug
	{
		public static bool enabled_ = System.Environment.GetEnvironmentVariable("GAME_LOG") != null;

		public static void Log(object message)
		{
			if (enabled_)
			{
				System.Console.Error.WriteLine(message);
			}
		}

		public static void LogWarning(object message)
		{
			Log(message);
		}
	}

	public static class Time
	{
		public static float time;
		public static float deltaTime = 1f / 30;
	}

	public static class SystemInfo
	{
		/// <summary>A stable id for this machine.</summary>
		public static readonly string deviceUniqueIdentifier = System.Convert.ToHexStringLower(
			System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(System.Environment.MachineName)));
	}
}
