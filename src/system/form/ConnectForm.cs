using bririlin.unity.ui;

namespace system.form
{
	/// <summary>The overlay shown while the game talks to the server.</summary>
	public class ConnectForm
	{
		public static void DrawConnect(Graphics g)
		{
			g.SetColor(Graphics.GetColorOfRGB(255, 255, 255));
			g.DrawString("通信中...", 120, 160, Graphics.CENTER);
		}
	}
}
