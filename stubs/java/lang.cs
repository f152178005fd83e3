// Replacement for the Java shim java.lang of the company framework: the members the game calls.
namespace java.lang
{
	public static class JSystem
	{
		public static void Arraycopy(object src, int srcPos, object dst, int dstPos, int length)
		{
			System.Array.Copy((System.Array)src, srcPos, (System.Array)dst, dstPos, length);
		}

		public static long CurrentTimeMillis()
		{
			return System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}
	}

	public static class JMath
	{
		public static int Abs(int v)
		{
			return v < 0 ? -v : v;
		}

		public static float Abs(float v)
		{
			// Negative zero comes back unchanged here, unlike Java's Math.abs, which gives
			// positive zero.
			return v < 0 ? -v : v;
		}
	}

	public class JInteger
	{
		private readonly int value_;

		public JInteger(int value)
		{
			value_ = value;
		}

		public int IntValue()
		{
			return value_;
		}
	}

	public static class JString
	{
		public static string ValueOf(int v)
		{
			return v.ToString();
		}
	}

	public static class JLong
	{
		public static long ParseLong(string s)
		{
			// long.Parse accepts surrounding whitespace, which Java's Long.parseLong rejects.
			return long.Parse(s);
		}
	}

	public static class StringEx
	{
		public static int Length(string s)
		{
			return s.Length;
		}

		public static string SubstringJ(string s, int begin, int end)
		{
			return s.Substring(begin, end - begin);
		}
	}

	public static class JTool
	{
		/// <summary>A jagged array T (such as int[][]) of d0 rows of d1 elements.</summary>
		public static T MakeArray<T>(int d0, int d1)
		{
			System.Type row = typeof(T).GetElementType();
			System.Array a = System.Array.CreateInstance(row, d0);
			for (int i = 0; i < d0; i++)
			{
				a.SetValue(System.Array.CreateInstance(row.GetElementType(), d1), i);
			}
			return (T)(object)a;
		}
	}
}
