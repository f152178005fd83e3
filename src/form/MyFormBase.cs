using bririlin.unity.form;
using bririlin.unity.ui;
using bririlin.unity.util;
using main;
using surface;

namespace form
{
	/// <summary>Base of the game's forms: shared data, the view, the pushed dialog and text helpers.</summary>
	public class MyFormBase : FormBase
	{
		public const int DEFAULT_FONT_SIZE = 12;

		public AppData apdat_;
		public GameView view_;
		public SubForm dialog_;

		public MyFormBase(int id) : base(id)
		{
			apdat_ = AppData.GetInstance();
			view_ = GameView.GetInstance();
		}

		public static bool Jp()
		{
			return Language.Japanese();
		}

		/// <summary>A font for a spec "size,..."; an empty size is the default size.</summary>
		public static Font LF(string spec)
		{
			string size = spec.Split(',')[0];
			return new Font(size.Length > 0 ? int.Parse(size) : DEFAULT_FONT_SIZE);
		}

		/// <summary>The spec's font, made smaller until the text fits the width.</summary>
		public static Font LF(string spec, Graphics g, string text, int width)
		{
			Font font = LF(spec);
			while (font.GetSize() > 6 && text.Length * font.GetSize() > width)
			{
				font.SetSize(font.GetSize() - 1, true);
			}
			return font;
		}

		/// <summary>Localized text. Only the Japanese texts exist, so every language shows them.</summary>
		public static string LT(string s)
		{
			return s;
		}

		/// <summary>Fills the template's &lt;0&gt;, &lt;1&gt;... with the tab-separated arguments.</summary>
		public static string LT(string template, string args)
		{
			string[] values = args.Split('\t');
			for (int i = 0; i < values.Length; i++)
			{
				template = template.Replace("<" + i + ">", values[i]);
			}
			return LT(template);
		}

		public static string YEN(long amount)
		{
			return amount.ToString("#,0") + "円";
		}

		/// <summary>Tag 15 is the battle's bow-target setting (save ints[48]).</summary>
		public override int GetTouchValue(int type, int index)
		{
			return (type & unchecked((int)0xffff0000)) == 15 << 16 ? apdat_.save_.ints[48] : base.GetTouchValue(type, index);
		}

		public override void SetTouchValue(int type, int value)
		{
			if ((type & unchecked((int)0xffff0000)) == 15 << 16)
			{
				apdat_.save_.ints[48] = value;
			}
		}

		public void SetSoftLabel(int menu, int back)
		{
			SetSoftLabel(AppData.softLabels_[menu], AppData.softLabels_[back], null, null);
		}
	}
}
