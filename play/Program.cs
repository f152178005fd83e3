// Does the engine's part: starts the server stand-in on this machine, creates main.Main, feeds
// it typed commands one a line, runs its frames and prints the text each command's last frame
// drew ("x,y text", top to bottom).
using System;
using System.Linq;
using System.Threading;
using bririlin.unity.ui;
using surface;

static class Program
{
	/// <summary>
	/// Parallel to KEY_BITS: Key maps a name to the bit at the same index, so the two arrays must
	/// keep the same order.
	/// </summary>
	static readonly string[] KEYS = { "pound", "left", "up", "right", "down", "ok", "soft1", "soft2" };
	static readonly int[] KEY_BITS = { Canvas.KEY_POUND, Canvas.KEY_LEFT, Canvas.KEY_UP, Canvas.KEY_RIGHT, Canvas.KEY_DOWN, Canvas.KEY_SELECT, Canvas.KEY_SOFT1, Canvas.KEY_SOFT2 };

	static main.Main main_;

	/// <summary>
	/// Stops early once the game terminates, then clears keys_ so a held key does not carry into
	/// the next command.
	/// </summary>
	static void Frames(int keys, int n)
	{
		for (int i = 0; i < n && !main_.IsTerminated(); i++)
		{
			main_.keys_ = keys;
			main_.Update();
			// Frames 5 ms apart, so that the server stand-in's answers arrive in a few.
			Thread.Sleep(5);
		}
		main_.keys_ = 0;
	}

	static int Key(string name)
	{
		int i = Array.IndexOf(KEYS, name);
		if (i < 0)
		{
			throw new ArgumentException("unknown key " + name);
		}
		return KEY_BITS[i];
	}

	/// <summary>
	/// A missing argument, a bad number or an unknown key throws here; Main catches it and prints
	/// "? " with the line.
	/// </summary>
	static void Run(string[] a)
	{
		GameView view = GameView.GetInstance();
		switch (a[0])
		{
		case "hold":
			Frames(Key(a[1]), int.Parse(a[2]));
			break;
		case "wait":
			Frames(0, int.Parse(a[1]));
			break;
		case "tap":
			// Event types as ActionForm.OnTouchCamera reads them: 0 touch-down, 8 drag, 5 release,
			// 12 pinch.
			view.AddEvent(0, float.Parse(a[1]), float.Parse(a[2]), 0, 0, 0);
			view.AddEvent(5, float.Parse(a[1]), float.Parse(a[2]), 0, 0, 0);
			Frames(0, 1);
			break;
		case "drag":
			float x = float.Parse(a[1]), y = float.Parse(a[2]), dx = float.Parse(a[3]), dy = float.Parse(a[4]);
			view.AddEvent(0, x, y, 0, 0, 0);
			// The drag carries the end point and the delta. Example: "drag 10 20 5 0" touches at
			// 10,20, drags to 15,20 with delta 5,0 and releases there. A delta under 4 on both
			// axes stays inside the touch lock, so the release counts as a tap.
			view.AddEvent(8, x + dx, y + dy, dx, dy, 0);
			view.AddEvent(5, x + dx, y + dy, 0, 0, 0);
			Frames(0, 1);
			break;
		case "pinch":
			view.AddEvent(12, view.GetGameWidth() / 2, view.GetGameHeight() / 2, 0, 0, int.Parse(a[1]));
			Frames(0, 1);
			break;
		case "answer":
			// Runs no frame, so the next print still shows the last frame's text.
			Dialog.Answer(int.Parse(a[1]));
			break;
		case "removeads":
			AdBanner.ClickRemoveAds();
			Frames(0, 1);
			break;
		default:
			// Pressed for one frame, then released.
			Frames(Key(a[0]), 1);
			Frames(0, 1);
			break;
		}
	}

	static void Main()
	{
		new GameServer(GameDefines.GAME_SERVER_PORT).Start();
		main_ = new main.Main();
		// One frame first, so lastFrame_ has text before the first print.
		Frames(0, 1);
		Print();
		string line;
		while (!main_.IsTerminated() && (line = Console.ReadLine()) != null)
		{
			string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (a.Length == 0)
			{
				continue;
			}
			if (a[0] == "quit")
			{
				break;
			}
			try
			{
				Run(a);
			}
			catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
			{
				Console.WriteLine("? " + line);
				continue;
			}
			Print();
		}
		if (main_.IsTerminated())
		{
			Console.WriteLine("(ended)");
		}
	}

	static string browser_;

	static void Print()
	{
		Console.WriteLine("--");
		foreach (var t in main_.lastFrame_.texts_.Where(t => t.text.Length > 0).OrderBy(t => t.y).ThenBy(t => t.x))
		{
			Console.WriteLine(t.x + "," + t.y + " " + t.text);
		}
		// browser_ starts null, so a URL is printed only once it differs from the last one
		// printed.
		if (Canvas.browserUrl_ != browser_)
		{
			browser_ = Canvas.browserUrl_;
			Console.WriteLine("browser " + browser_);
		}
		if (Dialog.shown_ != null)
		{
			Console.WriteLine("dialog " + Dialog.shown_);
			Dialog.shown_ = null;
		}
	}
}
