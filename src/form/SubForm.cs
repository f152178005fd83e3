/*
 * Shows small modal forms: message dialogs with buttons, row menus, a fixed choice list and a
 * new-game dialog where left and right pick a companion. Update reads keys and moves a wrapping
 * cursor. Select closes the form with the cursor index, or 1 for the new-game dialog, and soft
 * label 2 closes it with -1; closing removes the form from formMan_. Draw works out an origin from
 * per-type config, a parent menu, screens larger than 240 and the top form, then calls _draw
 * relative to that origin. Touch tags whose high 16 bits equal TOUCH_CURSOR read and write
 * cursor_.
 */
using java.lang;
using bririlin.unity.form;
using bririlin.unity.ui;
using main;
using surface;

namespace form
{
	public partial class SubForm : MyFormBase
	{
		public const int TYPE_DIALOG = 0;
		public const int TYPE_MENU = 2;
		public const int TYPE_CHOICE = 16;
		public const int TYPE_FACILITY_LIST = 24;
		public const int TYPE_TAKECHARA = 30;
		public const int TYPE_SORT_MENU = 33;
		public const int TYPE_NEWGAME = 35;
		public const int TYPE_NUM = 36;
		/// <summary>Touch tag of a dialog button or a menu row.</summary>
		public const int TOUCH_CURSOR = 5 << 16;
		public static readonly string[] CHOICE_ITEMS = { "続きから", "最初から", "削除する" };

		/// <summary>Per type: x, y, and the y offset over the game form.</summary>
		public static readonly int[][] configData_ = MakeConfigData();
		public static int bkSize = DEFAULT_FONT_SIZE;

		public int type_;
		public int x_;
		public int y_;
		public SubForm submenuParent_;
		/// <summary>-1 none; otherwise the chosen button or row (the new-game dialog sets 1).</summary>
		public int result_ = -1;
		public int value1_;
		public int arg1_;
		public int[] list1_;
		public string[] textAry_;
		public long touchInvalidTime_;
		/// <summary>Buttons of a dialog, rows of a menu.</summary>
		public string[] items_;
		private int cursor_;
		private string message_;

		/// <summary>
		/// type must be 0 to 35, since configData_ has TYPE_NUM rows.
		/// </summary>
		public SubForm(int type) : this(type, configData_[type][0], configData_[type][1])
		{
		}

		public SubForm(int type, int x, int y) : base(5)
		{
			type_ = type;
			x_ = x;
			y_ = y;
			// The choice form uses the shared static array, so every choice form sees the same
			// items.
			if (type == TYPE_CHOICE)
			{
				items_ = CHOICE_ITEMS;
			}
		}

		private static int[][] MakeConfigData()
		{
			// Only the dialog, new-game and facility-list rows are filled here; other types keep
			// the rows MakeArray gives.
			int[][] data = JTool.MakeArray<int[][]>(TYPE_NUM, 3);
			data[TYPE_DIALOG] = new int[] { 20, 100, 0 };
			data[TYPE_NEWGAME] = new int[] { 10, 50, 0 };
			data[TYPE_FACILITY_LIST] = new int[] { 30, 20, 0 };
			return data;
		}

		/// <summary>A message with an OK button.</summary>
		public static SubForm MakeDialog(string message)
		{
			return MakeDialog(message, "OK", 0);
		}

		/// <summary>A message with tab-separated buttons, the button `select` chosen first.</summary>
		public static SubForm MakeDialog(string message, string buttons, int select)
		{
			SubForm form = new SubForm(TYPE_DIALOG);
			form.message_ = message;
			// "Yes\tNo" gives two buttons; a string with no tab gives one. select is not checked
			// against the button count.
			form.items_ = buttons.Split('\t');
			form.cursor_ = select;
			return form;
		}

		public bool IsMenu()
		{
			// Every type except dialog and new-game counts as a menu, TYPE_CHOICE included.
			return type_ != TYPE_DIALOG && type_ != TYPE_NEWGAME;
		}

		/// <summary>Submenus follow their parent menu.</summary>
		private void UpdateMenuLayout()
		{
			if (submenuParent_ != null)
			{
				// Called from Draw, so a submenu moves with its parent on every frame, 20 pixels
				// right and down.
				x_ = submenuParent_.x_ + 20;
				y_ = submenuParent_.y_ + 20;
			}
		}

		public override bool Init()
		{
			// A reused form starts again with no result.
			result_ = -1;
			return true;
		}

		private bool Close(int result)
		{
			result_ = result;
			// result_ is set before removal so code reading it after the form leaves sees the
			// choice.
			return formMan_.Remove(this);
		}

		public override bool Update()
		{
			// Soft label 2 cancels every form type with -1.
			if (apdat_.IsPushSoftLabel(2))
			{
				return Close(-1);
			}
			if (type_ == TYPE_NEWGAME)
			{
				// Left and right pick the character taken along.
				int n = list1_.Length;
				if (n > 0 && canvas_.CheckKeyRepeat(Canvas.KEY_LEFT))
				{
					// Wraps around: with n = 3 and value1_ = 0, left gives (0 - 1 + 3) % 3 = 2.
					value1_ = (value1_ - 1 + n) % n;
				}
				if (n > 0 && canvas_.CheckKeyRepeat(Canvas.KEY_RIGHT))
				{
					value1_ = (value1_ + 1) % n;
				}
				// Keeps the form open while select is not pressed; on select the short circuit
				// runs Close(1).
				return !canvas_.CheckKeyPulse(Canvas.KEY_SELECT) || Close(1);
			}
			// Needs at least one item, because count is the modulo divisor.
			int count = items_.Length;
			if (canvas_.CheckKeyRepeat(Canvas.KEY_UP | Canvas.KEY_LEFT))
			{
				cursor_ = (cursor_ - 1 + count) % count;
			}
			if (canvas_.CheckKeyRepeat(Canvas.KEY_DOWN | Canvas.KEY_RIGHT))
			{
				cursor_ = (cursor_ + 1) % count;
			}
			return !canvas_.CheckKeyPulse(Canvas.KEY_SELECT) || Close(cursor_);
		}

		private void _draw(Graphics g)
		{
			g.SetColor(30, 30, 30);
			if (type_ == TYPE_NEWGAME)
			{
				apdat_.DrawBox(g, 0, 0, 220, 150);
				// Trailing '\b' characters are stripped from the first two text entries before
				// drawing.
				g.DrawString("里の名前 " + textAry_[0].TrimEnd('\b'), 10, 10);
				g.DrawString("家名 " + textAry_[1].TrimEnd('\b'), 10, 30);
				g.DrawString("頭領 " + textAry_[2], 10, 50);
				if (list1_.Length > 0)
				{
					g.DrawString("同行 < " + apdat_.characters_[list1_[value1_]].name_ + " >", 10, 70);
					GameView.AddTouch(g, GameView.TOUCH_KEY, 0, 64, 60, 20, 16);
					GameView.AddTouch(g, GameView.TOUCH_KEY, 160, 64, 60, 20, 18);
				}
				g.DrawString("決定", 110, 110, Graphics.CENTER);
				GameView.AddTouch(g, GameView.TOUCH_KEY, 70, 104, 80, 24, 20);
				return;
			}
			int y = 10;
			if (type_ == TYPE_DIALOG)
			{
				apdat_.DrawBox(g, 0, 0, 200, 70);
				g.DrawString(message_, 100, y, Graphics.CENTER);
				y += 30;
			}
			for (int i = 0; i < items_.Length; i++)
			{
				// Dialog buttons are spread evenly over 200 pixels: with two buttons, x is 66 and
				// 133. Menu rows sit at x 40.
				int x = type_ == TYPE_DIALOG ? (i + 1) * 200 / (items_.Length + 1) : 40;
				g.DrawString((i == cursor_ ? "> " : string.Empty) + items_[i], x, y, Graphics.CENTER);
				// The low 16 bits of the tag carry the row index. The hit area is 80 by 20,
				// centred on the text.
				GameView.AddTouch(g, 0, x - 40, y - 6, 80, 20, TOUCH_CURSOR | i);
				if (type_ != TYPE_DIALOG)
				{
					y += 20;
				}
			}
		}

		public override int GetTouchValue(int type, int index)
		{
			// 5 << 16 is 0x50000, so any tag with that high half reports the cursor.
			return (type & unchecked((int)0xffff0000)) == TOUCH_CURSOR ? cursor_ : base.GetTouchValue(type, index);
		}

		public override void SetTouchValue(int type, int value)
		{
			if ((type & unchecked((int)0xffff0000)) == TOUCH_CURSOR)
			{
				cursor_ = value;
			}
		}

		//------------------------------------
		public override void Draw(Graphics g)
		{
			// Layout is refreshed on every draw for menus and for submenus with a parent, so
			// their position follows the parent menu.
			base.Draw(g);
			if (type_ == TYPE_MENU || submenuParent_ != null)
			{
				UpdateMenuLayout();
			}
			int x = x_;
			int y = y_;
			if (formMan_.GetForm(0) == apdat_.frmGame_)
			{
				// The third config value shifts the form down only when the bottom form is the
				// game form.
				y += configData_[type_][2];
			}
			int sortShiftX = 0;
			if (type_ == 22 || type_ == TYPE_TAKECHARA || type_ == 31)
			{
				FormBase topForm = formMan_.GetTopForm();
				// The cast relies on a top form with id 5 being a SubForm.
				if (topForm.GetId() == 5 && ((SubForm)topForm).type_ == TYPE_SORT_MENU)
				{
					sortShiftX = 20;
				}
			}
			// Centres the 240-pixel layout on larger screens: a width of 320 adds 40 to x.
			if (view_.GetGameWidth() > 240 || view_.GetGameHeight() > 240)
			{
				FormBase form = formMan_.GetForm(0);
				int id = form.GetId();
				bool keepMenuPosition = (id == 2 || id == 3) && IsMenu() && type_ != TYPE_SORT_MENU;
				if (!keepMenuPosition)
				{
					if (id == 1 && type_ == TYPE_CHOICE)
					{
						x += (view_.GetGameWidth() - 240) / 2;
						if (view_.GetGameHeight() > 240)
						{
							// At a height of 300, Clamp(10, 0, 70) is 10, so y gains 60; at 400 it
							// gains the full 70.
							y += 70 - AppData.Clamp(310 - view_.GetGameHeight(), 0, 70);
						}
					}
					else if (type_ == 8)
					{
						x += (view_.GetGameWidth() - 240) / 2;
						y += (view_.GetGameHeight() - 240) / 2;

						// If the form would reach the bottom, the configured y is dropped and only
						// the centring offset is kept.
						if (y + 237 >= view_.GetGameHeight())
						{
							y = (view_.GetGameHeight() - 240) / 2;
						}
					}
					else
					{
						x += (view_.GetGameWidth() - 240) / 2;
						y += (view_.GetGameHeight() - 240) / 2;
					}
				}
			}
			FormBase topForm2 = formMan_.GetTopForm();

			if (type_ == TYPE_FACILITY_LIST && topForm2.GetId() == 5 && ((SubForm)topForm2).type_ == TYPE_SORT_MENU)
			{
				x += 25;
			}

			g.SetSharpnessEnable(true, 1, 20, 20);
			g.SetOrigin(x + sortShiftX, y);
			try
			{
				_draw(g);
			}
			finally
			{
				// Origin and sharpness are reset even if _draw throws.
				g.SetOrigin(0, 0);
				g.SetSharpnessEnable(false);
				// For 500 ms after touchInvalidTime_, touches added during drawing are cleared; a
				// value of 0 turns this off.
				if (touchInvalidTime_ != 0L && (JSystem.CurrentTimeMillis() - touchInvalidTime_ < 500L))
				{
					GameView.GetInstance().ClearTouchComponent();
				}
			}
		}

		//////////
		public static void PushFontSize(Graphics g, int size, int Lan)
		{
			// Skipping leaves bkSize unchanged, so a later BackFontSize restores the earlier saved
			// size.
			if (Lan == 1 && Jp())
			{
				return;
			}

			Font font = g.GetFont(null);
			// bkSize is a single static, so a nested push overwrites the outer saved size.
			bkSize = font.GetSize();
			font.SetSize(size, true);
			g.SetFont(font);
		}

		public static void BackFontSize(Graphics g)
		{
			Font font = g.GetFont(null);
			font.SetSize(bkSize, true);
			g.SetFont(font);
		}
		//////////
	}
}
