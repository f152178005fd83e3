// Replacement for the company framework's bririlin.unity.surface: touch events and touch areas.
namespace bririlin.unity.surface
{
	/// <summary>A touch area registered while drawing; id is the kind, value the tag it sets.</summary>
	public class TouchComponent
	{
		public int id;
		public int value;
		public int x;
		public int y;
		public int w;
		public int h;
		public TouchOption option;
	}

	/// <summary>type: 0 down, 8 move, 5 release, 12 pinch.</summary>
	public class TouchEvent
	{
		public int type;
		public float x;
		public float y;
		public float dx;
		public float dy;
		public int pinch;
		public TouchComponent component;
	}

	public class TouchOption
	{
		public int marginLeft_;
		public int marginRight_;
		public int marginTop_;
		public int marginBottom_;
		public int extendValue_ = -1;

		public static TouchOption Create()
		{
			return new TouchOption();
		}

		public TouchOption Margin(int left, int right, int top, int bottom)
		{
			marginLeft_ = left;
			marginRight_ = right;
			marginTop_ = top;
			marginBottom_ = bottom;
			return this;
		}

		/// <summary>A second tag that a touch also sets.</summary>
		public TouchOption ExtendValues(int value)
		{
			extendValue_ = value;
			return this;
		}
	}
}
