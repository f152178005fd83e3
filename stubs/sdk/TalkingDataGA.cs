// Stand-in for the native SDK bridge named after an analytics SDK; nothing leaves the machine.
public static class TalkingDataGA
{
	public static void Login()
	{
	}

	public static void AndroidADClose()
	{
	}

	public static void DoSDKCallQuit()
	{
	}
}
