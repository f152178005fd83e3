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

		public void SetSoftLabel(int menu, int back)
		{
			SetSoftLabel(AppData.softLabels_[menu], AppData.softLabels_[back], null, null);
		}
	}
}
