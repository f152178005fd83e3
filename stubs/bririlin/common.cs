// Replacement for the company framework's build flags (bririlin.common.cfg.Config) and its
// tamper-resistant int (bririlin.unity.secure.XInt, kept here as a plain masked value).
namespace bririlin.common.cfg
{
	public static class Config
	{
		public static readonly bool TRIAL_VERSION = true;
		public static readonly bool PTW = false;
#if DEBUG
		public static readonly bool DEBUG = true;
#else
		public static readonly bool DEBUG = false;
#endif
		public static readonly bool SHOW_DEBUG = DEBUG;
		public static readonly bool DEBUG_CMD_DEV = DEBUG;
		public static readonly bool PRINT = DEBUG;
	}
}

namespace bririlin.unity.secure
{
	public struct XInt
	{
		private const int MASK = 0x5a5a5a5a;
		private readonly int masked_;

		private XInt(int v)
		{
			masked_ = v ^ MASK;
		}

		public static explicit operator XInt(int v)
		{
			return new XInt(v);
		}

		public static implicit operator int(XInt x)
		{
			return x.masked_ ^ MASK;
		}
	}
}
