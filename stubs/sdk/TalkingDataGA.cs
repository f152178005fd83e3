using bririlin.unity.form;
using bririlin.unity.ui;
using form;

// Stand-in for the native SDK bridge named after an analytics SDK; nothing leaves the machine.
public static class TalkingDataGA
{
	private static bool quit_;

	/// <summary>The SDK's sign-in.</summary>
	public static void Login()
	{
		ThirdPartyPlatform.AtlanticLogin();
	}

	public static void AndroidADClose()
	{
	}

	/// <summary>The SDK's quit, which the title's native question confirms.</summary>
	public static void DoSDKCallQuit()
	{
		quit_ = true;
	}

	/// <summary>Once a frame: the native dialog does not wait, so the question is asked again each
	/// frame until the player has answered it.</summary>
	public static void Update()
	{
		if (quit_ && FormManager.GetInstance().GetTopForm() is TitleForm title)
		{
			quit_ = !Dialog.HasAnswer();
			title.ConfirmExitgame_androidUI();
		}
	}
}
