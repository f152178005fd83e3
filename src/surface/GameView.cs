using System.Collections.Generic;
using bririlin.unity.form;
using bririlin.unity.graph;
using bririlin.unity.surface;
using bririlin.unity.ui;

namespace surface
{
	/// <summary>The game screen: its size in game pixels and the touch areas the forms register
	/// while drawing. Touches the host queues are handed to the top form on the next frame.</summary>
	public class GameView
	{
		/// <summary>Portrait 240 x 320; landscape is 480 wide.</summary>
		public const int GAME_WIDTH = 240;
		public const int GAME_HEIGHT = 320;
		/// <summary>Touch kind that presses the key 1 << value.</summary>
		public const int TOUCH_KEY = 1;

		private static GameView instance_;
		private readonly List<TouchComponent> touches_ = new List<TouchComponent>();
		private readonly Queue<TouchEvent> events_ = new Queue<TouchEvent>();
		private TouchComponent current_;

		public GameView()
		{
			instance_ = this;
		}

		public static GameView GetInstance()
		{
			return instance_;
		}

		public int GetGameWidth()
		{
			return IApplication.GetCurrentApp().GetOrientation() % 2 == 0 ? GAME_WIDTH : GAME_WIDTH * 2;
		}

		public int GetGameHeight()
		{
			return GAME_HEIGHT;
		}

		public static void AddTouch(Graphics g, int id, int x, int y, int w, int h, int value)
		{
			AddTouch(g, id, x, y, w, h, value, null);
		}

		/// <summary>A touch area the size of the sheet's frame at (x, y).</summary>
		public static void AddTouch(Graphics g, int id, int x, int y, Seb seb, int frame, int value)
		{
			short[] r = seb.GetBoundingRect(frame);
			AddTouch(g, id, x + r[0], y + r[1], r[2], r[3], value, null);
		}

		public static void AddTouch(Graphics g, int id, int x, int y, Seb seb, int anchor, int value, TouchOption option)
		{
			short[] r = seb.GetBoundingRect(0);
			AddTouch(g, id, x + r[0] - option.marginLeft_, y + r[1] - option.marginTop_, r[2] + option.marginLeft_ + option.marginRight_, r[3] + option.marginTop_ + option.marginBottom_, value, option);
		}

		private static void AddTouch(Graphics g, int id, int x, int y, int w, int h, int value, TouchOption option)
		{
			instance_.touches_.Add(new TouchComponent { id = id, x = x + g.GetTranslateX(), y = y + g.GetTranslateY(), w = w, h = h, value = value, option = option });
		}

		public void ClearTouchComponent()
		{
			touches_.Clear();
		}

		/// <summary>The host queues a touch event at game coordinates.</summary>
		public void AddEvent(int type, float x, float y, float dx, float dy, int pinch)
		{
			events_.Enqueue(new TouchEvent { type = type, x = x, y = y, dx = dx, dy = dy, pinch = pinch });
		}

		private TouchComponent Hit(float x, float y)
		{
			// The area drawn last lies on top.
			for (int i = touches_.Count - 1; i >= 0; i--)
			{
				TouchComponent c = touches_[i];
				if (c.x <= x && x < c.x + c.w && c.y <= y && y < c.y + c.h)
				{
					return c;
				}
			}
			return null;
		}

		/// <summary>Hands the queued events to the form. Down and pinch pick the area under the
		/// finger; unless the form handles the event itself, a release over the same area taps it:
		/// a key area presses its key, another area on the form's current value presses OK, and
		/// one with another value sets it (with its extend value).</summary>
		public void Dispatch(FormBase form)
		{
			while (events_.Count > 0)
			{
				TouchEvent e = events_.Dequeue();
				if (e.type == 0 || e.type == 12)
				{
					current_ = Hit(e.x, e.y);
				}
				if (current_ == null || form == null)
				{
					continue;
				}
				e.component = current_;
				if (!form.OnTouchEvent(e) || e.type != 5 || Hit(e.x, e.y) != current_)
				{
					continue;
				}
				int value = current_.value;
				if (current_.id == TOUCH_KEY)
				{
					Canvas.GetInstance().KeyClick(1 << value);
				}
				else if (form.GetTouchValue(value, current_.id) == (value & 0xffff))
				{
					Canvas.GetInstance().KeyClick(Canvas.KEY_SELECT);
				}
				else
				{
					form.SetTouchValue(value, value & 0xffff);
					if (current_.option != null && current_.option.extendValue_ >= 0)
					{
						form.SetTouchValue(current_.option.extendValue_, current_.option.extendValue_ & 0xffff);
					}
				}
			}
		}
	}
}
