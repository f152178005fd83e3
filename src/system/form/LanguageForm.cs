using System.Threading;
using bririlin.unity.surface;
using bririlin.unity.ui;
using bririlin.unity.util;
using form;
using main;
using surface;

namespace system.form
{
	/// <summary>The language choice, and the language button other forms draw.</summary>
	public class LanguageForm : MyFormBase
	{
		/// <summary>Tag of the language button; TitleForm swallows it in SetTouchValue.</summary>
		public const int TOUCH_BUTTON = 27 << 16;
		public const int TOUCH_SELECT = 28 << 16;
		public static readonly string[] NAMES = { "日本語", "English" };
		private static ThreadStart buttonAction_;
		private int select_;

		public LanguageForm() : base(6)
		{
		}

		public override bool Init()
		{
			select_ = Language.language_;
			SetSoftLabel(string.Empty, string.Empty, null, null);
			return true;
		}

		public override bool Update()
		{
			if (canvas_.CheckKeyRepeat(Canvas.KEY_UP | Canvas.KEY_DOWN))
			{
				select_ = (select_ + 1) % NAMES.Length;
			}
			if (canvas_.CheckKeyPulse(Canvas.KEY_SELECT))
			{
				Language.language_ = select_;
				apdat_.sysSave_.ints[AppData.SYSSAVEI_LANGUAGE] = select_;
				apdat_.SaveSystem();
				return formMan_.Remove(this);
			}
			return true;
		}

		public override void Draw(Graphics g)
		{
			g.DrawString("Language", 120, 100, Graphics.CENTER);
			for (int i = 0; i < NAMES.Length; i++)
			{
				g.DrawString((i == select_ ? "> " : string.Empty) + NAMES[i], 120, 140 + i * 30, Graphics.CENTER);
				GameView.AddTouch(g, 0, 60, 134 + i * 30, 120, 26, TOUCH_SELECT | i);
			}
		}

		public override int GetTouchValue(int type, int index)
		{
			return (type & unchecked((int)0xffff0000)) == TOUCH_SELECT ? select_ : base.GetTouchValue(type, index);
		}

		public override void SetTouchValue(int type, int value)
		{
			if ((type & unchecked((int)0xffff0000)) == TOUCH_SELECT)
			{
				select_ = value;
			}
		}

		/// <summary>Draws the language button at the top right; a tap runs the action.</summary>
		public static void DrawButton(Graphics g, ThreadStart action, int y)
		{
			buttonAction_ = action;
			g.DrawString("Language", 238, y, Graphics.RIGHT);
			GameView.AddTouch(g, 0, 180, y - 4, 60, 20, TOUCH_BUTTON);
		}

		/// <summary>Runs the button's action on its release; false when the touch was the button.</summary>
		public new static bool OnTouchEvent(TouchEvent e)
		{
			if (e.component.value != TOUCH_BUTTON)
			{
				return true;
			}
			if (e.type == 5)
			{
				buttonAction_();
			}
			return false;
		}
	}
}
