using java.lang;
using bririlin.unity.form;
using bririlin.unity.ui;
using main;
using surface;

namespace form
{
	public partial class SubForm : MyFormBase
	{
		//------------------------------------
		public override void Draw(Graphics g)
		{
			// Layout is refreshed on every draw for type 2 and for submenus with a parent, so
			// their position follows the parent menu.
			base.Draw(g);
			if (type_ == 2 || submenuParent_ != null)
			{
				UpdateMenuLayout();
			}
			int num = x_;
			int num2 = y_;
			if (formMan_.GetForm(0) == apdat_.frmGame_)
			{
				num2 += configData_[type_][2];
			}
			int num3 = 0;
			if (type_ == 22 || type_ == TYPE_TAKECHARA || type_ == 31)
			{
				FormBase topForm = formMan_.GetTopForm();
				if (topForm.GetId() == 5 && ((SubForm)topForm).type_ == TYPE_SORT_MENU)
				{
					num3 = 20;
				}
			}
			// Offsets assume a 240x240 base layout; on larger screens the panel is centred, e.g.
			// width 320 adds (320-240)/2 = 40.
			if (view_.GetGameWidth() > 240 || view_.GetGameHeight() > 240)
			{
				FormBase form = formMan_.GetForm(0);
				int id = form.GetId();
				bool keepMenuPosition = (id == 2 || id == 3) && IsMenu() && type_ != TYPE_SORT_MENU;
				if (!keepMenuPosition)
				{
					if (id == 1 && type_ == 16)
					{
						num += (view_.GetGameWidth() - 240) / 2;
						if (view_.GetGameHeight() > 240)
						{
							num2 += TYPE_UPKEEP - AppData.Clamp(310 - view_.GetGameHeight(), 0, TYPE_UPKEEP);
						}
					}
					else if (type_ == 8)
					{
						num += (view_.GetGameWidth() - 240) / 2;
						num2 += (view_.GetGameHeight() - 240) / 2;

						// If the centred panel would reach the bottom edge, the per-menu y offset
						// is dropped and only the centring is kept.
						if (num2 + 237 >= view_.GetGameHeight())
						{
							num2 = (view_.GetGameHeight() - 240) / 2;
						}
					}
					else
					{
						num += (view_.GetGameWidth() - 240) / 2;
						num2 += (view_.GetGameHeight() - 240) / 2;
					}
				}
			}
			FormBase topForm2 = formMan_.GetTopForm();

			if (type_ == TYPE_FACILITY_LIST && topForm2.GetId() == 5 && ((SubForm)topForm2).type_ == TYPE_SORT_MENU)
			{
				num += 25;
			}

			g.SetSharpnessEnable(true, 1, TYPE_TRAVELER, TYPE_TRAVELER);
			g.SetOrigin(num + num3, num2);
			try
			{
				_draw(g);
			}
			finally
			{
				// The origin and sharpness are reset in finally, so a throwing _draw cannot leave
				// later drawing shifted.
				g.SetOrigin(0, 0);
				g.SetSharpnessEnable(false);
				// Touches are cleared only within 500 ms after touchInvalidTime_ was set; zero
				// means no block.
				if (touchInvalidTime_ != 0L && (JSystem.CurrentTimeMillis() - touchInvalidTime_ < 500L))
				{
					GameView.GetInstance().ClearTouchComponent();
				}
			}
		}

		//////////
		public static void PushFontSize(Graphics g, int size, int Lan)
		{
			// Japanese text keeps its font size, so bkSize is not updated and a later BackFontSize
			// restores whatever size was saved before.
			if (Lan == 1 && Jp())
			{
				return;
			}

			Font font = g.GetFont(null);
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
