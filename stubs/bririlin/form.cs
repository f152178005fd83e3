// Replacement for the company framework's bririlin.unity.form: the form base class and the form
// stack. Only the top form gets Update; every form is drawn, bottom first.
using System.Collections.Generic;
using bririlin.unity.surface;
using bririlin.unity.ui;

namespace bririlin.unity.form
{
	public class FormBase
	{
		private readonly int id_;
		protected FormManager formMan_;
		protected Canvas canvas_;
		protected IApplication app_;
		/// <summary>The soft labels this form set, shown again when it resumes.</summary>
		private string[] labels_;

		public FormBase(int id)
		{
			id_ = id;
			formMan_ = FormManager.GetInstance();
			canvas_ = Canvas.GetInstance();
			app_ = IApplication.GetCurrentApp();
		}

		public int GetId()
		{
			return id_;
		}

		public virtual bool Init()
		{
			return true;
		}

		public virtual bool Resume()
		{
			if (labels_ != null)
			{
				canvas_.SetSoftLabel(labels_[0], labels_[1], null, null);
			}
			return true;
		}

		public virtual bool Finish()
		{
			return true;
		}

		public virtual bool Update()
		{
			return true;
		}

		public virtual void Draw(Graphics g)
		{
		}

		/// <summary>Current value of a touch kind (upper 16 bits of type), -1 when none.</summary>
		public virtual int GetTouchValue(int type, int index)
		{
			return -1;
		}

		public virtual void SetTouchValue(int type, int value)
		{
		}

		/// <summary>False when the form has handled the touch itself.</summary>
		public virtual bool OnTouchEvent(TouchEvent e)
		{
			return true;
		}

		public bool Push(FormBase form)
		{
			return formMan_.Push(form);
		}

		public bool Active()
		{
			return formMan_.GetTopForm() == this;
		}

		public void SetSoftLabel(string left, string right, object x, object y)
		{
			labels_ = new string[] { left, right };
			canvas_.SetSoftLabel(left, right, x, y);
		}
	}

	public class FormManager
	{
		private static FormManager instance_;
		private readonly List<FormBase> forms_ = new List<FormBase>();

		public FormManager()
		{
			instance_ = this;
		}

		public static FormManager GetInstance()
		{
			return instance_;
		}

		public bool Push(FormBase form)
		{
			forms_.Add(form);
			return form.Init();
		}

		/// <summary>Removes a form; the form below it resumes when it becomes the top.</summary>
		public bool Remove(FormBase form)
		{
			bool top = GetTopForm() == form;
			form.Finish();
			forms_.Remove(form);
			if (top && forms_.Count > 0)
			{
				GetTopForm().Resume();
			}
			return true;
		}

		/// <summary>Puts the form in place of all forms (the game always passes false).</summary>
		public bool ChangeCurrentForm(FormBase form, bool b)
		{
			RemoveAllForms();
			return Push(form);
		}

		public bool RemoveAllForms()
		{
			while (forms_.Count > 0)
			{
				FormBase top = GetTopForm();
				top.Finish();
				forms_.Remove(top);
			}
			return true;
		}

		public FormBase GetForm(int index)
		{
			return forms_[index];
		}

		public int GetFormIndex(FormBase form)
		{
			return forms_.IndexOf(form);
		}

		public int GetFormCount()
		{
			return forms_.Count;
		}

		public FormBase GetTopForm()
		{
			return forms_.Count > 0 ? forms_[forms_.Count - 1] : null;
		}

		/// <summary>Nothing pauses the forms on this host.</summary>
		public bool IsPause()
		{
			return false;
		}

		public void Update()
		{
			if (forms_.Count > 0)
			{
				GetTopForm().Update();
			}
		}

		public void Draw(Graphics g)
		{
			foreach (FormBase form in forms_.ToArray())
			{
				form.Draw(g);
			}
		}
	}
}
