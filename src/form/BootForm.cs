using bririlin.unity.util;
using main;
using system.form;

namespace form
{
	/// <summary>The first form: loads the data and the system save, lets the player choose the
	/// language when none is chosen yet or when the title sends the player back here, then shows
	/// the title.</summary>
	public class BootForm : MyFormBase
	{
		private bool started_;

		public BootForm() : base(0)
		{
		}

		public override bool Init()
		{
			base.Init();
			if (apdat_.characters_ == null)
			{
				apdat_.LoadData();
			}
			apdat_.LoadSystem();
			int language = apdat_.sysSave_.ints[AppData.SYSSAVEI_LANGUAGE];
			if (language >= 0)
			{
				Language.language_ = language;
			}
			bool choose = !GameDefines.NoLanguageFrom && (started_ || language < 0);
			started_ = true;
			return !choose || Push(new LanguageForm());
		}

		public override bool Update()
		{
			return formMan_.ChangeCurrentForm(new TitleForm(), false);
		}
	}
}
