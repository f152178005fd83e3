using bririlin.unity.ui;

namespace form
{
	/// <summary>The village.</summary>
	public class GameForm : MyFormBase
	{
		public GameForm() : base(2)
		{
		}

		public override void Draw(Graphics g)
		{
			g.SetColor(0, 0, 0);
			g.DrawString(apdat_.save_.strs[0], 4, 4);
			g.DrawString(apdat_.save_.strs[1] + "家 " + apdat_.save_.strs[2], 4, 18);
		}
	}
}
