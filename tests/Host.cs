using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using bririlin.unity.ui;
using main;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the game as play/ does: a Main, keys for one frame, touches, frames.</summary>
static class Host
{
	public static Main Start(bool keepSave = false)
	{
		if (!keepSave)
		{
			string dir = Path.Combine(Path.GetTempPath(), "game-test-" + System.Guid.NewGuid());
			System.Environment.SetEnvironmentVariable("GAME_SAVE_DIR", dir);
		}
		Main main = new Main();
		main.Update();
		if (bririlin.unity.form.FormManager.GetInstance().GetTopForm() is system.form.LanguageForm)
		{
			Press(main, Canvas.KEY_SELECT);
			main.Update();
		}
		return main;
	}

	/// <summary>One frame with the key down, one with it released.</summary>
	public static void Press(Main main, int key)
	{
		main.keys_ = key;
		main.Update();
		main.keys_ = 0;
		main.Update();
	}

	public static void Wait(Main main, int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			main.Update();
		}
	}

	/// <summary>n frames a millisecond apart, so that answers arrive; ends early once done holds.</summary>
	public static void Frames(Main main, int n, Func<bool> done = null)
	{
		for (int i = 0; i < n && (done == null || !done()); i++)
		{
			main.Update();
			Thread.Sleep(1);
		}
	}

	/// <summary>The server stand-in on a free port, the one the game then uses.</summary>
	public static GameServer Server()
	{
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		GameDefines.GAME_SERVER_PORT = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		GameServer server = new GameServer(GameDefines.GAME_SERVER_PORT);
		server.Start();
		return server;
	}

	public static void Tap(Main main, int x, int y)
	{
		surface.GameView.GetInstance().AddEvent(0, x, y, 0, 0, 0);
		surface.GameView.GetInstance().AddEvent(5, x, y, 0, 0, 0);
		main.Update();
	}

	public static string Text(Main main)
	{
		return string.Join("\n", main.lastFrame_.texts_.Select(t => t.text));
	}
}

static class Village
{
	/// <summary>A new game in slot 1 through the title, ending on the village.</summary>
	public static Main Start()
	{
		Main main = Host.Start();
		Host.Press(main, bririlin.unity.ui.Canvas.KEY_SELECT);
		Host.Press(main, bririlin.unity.ui.Canvas.KEY_SELECT);
		// Take 花子 along.
		Host.Press(main, bririlin.unity.ui.Canvas.KEY_RIGHT);
		Host.Press(main, bririlin.unity.ui.Canvas.KEY_SELECT);
		return main;
	}

	public static game.Building At(int x, int y)
	{
		return AppData.GetInstance().map_.mapchips_[y][x].GetBuilding();
	}
}
