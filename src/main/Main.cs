using bririlin.unity.form;
using bririlin.unity.ui;
using form;
using surface;

namespace main
{
	/// <summary>The start: the class the engine creates and calls once a frame.</summary>
	public class Main : IApplication
	{
		private static Main instance_;
		private readonly AppData apdat_;
		private readonly FormManager formMan_;
		private readonly Canvas canvas_;
		private readonly GameView view_;
		private bool terminated_;
		private int orientation_;
		/// <summary>What the last frame drew.</summary>
		public Graphics lastFrame_;
		/// <summary>Keys the host holds during the next frames.</summary>
		public int keys_;

		public Main()
		{
			instance_ = this;
			canvas_ = new Canvas();
			formMan_ = new FormManager();
			view_ = new GameView();
			apdat_ = AppData.GetInstance();
			apdat_.frmBoot_ = new BootForm();
			formMan_.ChangeCurrentForm(apdat_.frmBoot_, false);
		}

		public static Main GetInstance()
		{
			return instance_;
		}

		/// <summary>One frame: touches, the keys held, the top form's Update, then Draw.</summary>
		public void Update()
		{
			UnityEngine.Time.time += UnityEngine.Time.deltaTime;
			Globals.Instance.MGSNetManager?.FixedUpdate();
			view_.Dispatch(formMan_.GetTopForm());
			canvas_.UpdateKey(keys_);
			formMan_.Update();
			TalkingDataGA.Update();
			view_.ClearTouchComponent();
			Graphics g = new Graphics();
			formMan_.Draw(g);
			canvas_.DrawSoftLabel(g, view_.GetGameWidth(), view_.GetGameHeight());
			lastFrame_ = g;
			if (formMan_.GetFormCount() == 0)
			{
				terminated_ = true;
			}
		}

		public void Terminate()
		{
			terminated_ = true;
		}

		public bool IsTerminated()
		{
			return terminated_;
		}

		public override int GetWidth()
		{
			return view_.GetGameWidth();
		}

		public override int GetHeight()
		{
			return view_.GetGameHeight();
		}

		public override int GetOrientation()
		{
			return orientation_;
		}

		public override void SetOrientation(int orientation)
		{
			orientation_ = orientation;
		}

		public override void ResetOrientation()
		{
			orientation_ = 0;
		}

		public override string GetPackageName()
		{
			// The trial build's package carries a trailing "l"; the store link drops it.
			return "com.example.villagel";
		}
	}
}
