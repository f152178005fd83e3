// Stand-in for the UnityEngine engine: only the members the game calls. Logs go to standard error.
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
}
