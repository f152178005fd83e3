// Replacement for the company framework's bririlin.unity.graph: easing, and the blank sprite
// sheet that stands in for missing art (one frame, empty bounding box; a draw only records the
// frame and its position).
namespace bririlin.unity.graph
{
	public static class Graph
	{
		/// <summary>Value from `from` to `to` at step t of `steps` (t is clamped); curve 0 is
		/// linear, 100 a full quadratic ease-out, values between blend the two.</summary>
		public static int Easing(int from, int to, int steps, int t, int curve)
		{
			float r = steps <= 0 ? 1f : System.Math.Clamp((float)t / steps, 0f, 1f);
			float eased = 1f - (1f - r) * (1f - r);
			r += (eased - r) * curve / 100f;
			return from + (int)((to - from) * r);
		}
	}

	public class Seb
	{
		private int frame_;

		public void Frame()
		{
			frame_ = (frame_ + 1) % GetMaxFrame();
		}

		public int GetMaxFrame()
		{
			return 1;
		}

		public short[] GetBoundingRect(int frame)
		{
			return new short[4];
		}

		public int[] GetSprite(int frame, int n)
		{
			return new int[8];
		}

		public void Draw(ui.Graphics g, float x, float y, object img)
		{
			g.DrawSprite(x, y, 0);
		}

		public void Draw(ui.Graphics g, float x, float y, object img, int frame)
		{
			g.DrawSprite(x, y, frame);
		}
	}
}
