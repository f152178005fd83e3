// Replacement for the company framework's bririlin.unity.math: rectangle hits and float maths in
// degrees.
namespace bririlin.unity.math
{
	public static class BririlinMath
	{
		/// <summary>True when the rectangles (x, y, w, h) overlap.</summary>
		public static bool CheckHitRect(int x1, int y1, int w1, int h1, int x2, int y2, int w2, int h2)
		{
			return x1 < x2 + w2 && x2 < x1 + w1 && y1 < y2 + h2 && y2 < y1 + h1;
		}
	}

	public static class FastMath
	{
		public static float Cos(float degrees)
		{
			return (float)System.Math.Cos(degrees * System.Math.PI / 180);
		}

		public static float Sin(float degrees)
		{
			return (float)System.Math.Sin(degrees * System.Math.PI / 180);
		}

		public static float Sqrt(float v)
		{
			return (float)System.Math.Sqrt(v);
		}
	}
}
