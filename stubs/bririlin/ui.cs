// Replacement for the company framework's bririlin.unity.ui. Graphics is the renderer stand-in:
// it draws nothing and records each text and sprite frame with its position. Canvas keeps the
// key state and the soft labels; its browser stand-in records the address. Dialog stands in for
// the native dialog.
using System.Collections.Generic;
using bririlin.unity.util;

namespace bririlin.unity.ui
{
	public class Font
	{
		private int size_;

		public Font(int size)
		{
			size_ = size;
		}

		public int GetSize()
		{
			return size_;
		}

		public void SetSize(int size, bool b)
		{
			size_ = size;
		}
	}

	public class Graphics
	{
		public const int LEFT = 1;
		public const int CENTER = 2;
		public const int RIGHT = 4;
		public const int TOP = 8;
		public const int BOTTOM = 16;
		public const int VCENTER = 32;

		/// <summary>Texts drawn this frame: x, y and the text.</summary>
		public List<(int x, int y, string text)> texts_ = new List<(int, int, string)>();
		/// <summary>Sprites drawn this frame: x, y and the frame (the art itself is blank).</summary>
		public List<(int x, int y, int frame)> sprites_ = new List<(int, int, int)>();
		private int originX_;
		private int originY_;
		private float scaleX_ = 1;
		private float scaleY_ = 1;
		private int color_;
		private Font font_ = new Font(12);

		public static int GetColorOfRGB(int r, int g, int b)
		{
			return (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
		}

		public void SetColor(int color)
		{
			color_ = color;
		}

		public void SetColor(int r, int g, int b)
		{
			color_ = GetColorOfRGB(r, g, b);
		}

		public void SetOrigin(int x, int y)
		{
			originX_ = x;
			originY_ = y;
		}

		/// <summary>Scales what is drawn after it; the origin is added after scaling.</summary>
		public void SetScale(float x, float y)
		{
			scaleX_ = x;
			scaleY_ = y;
		}

		public void DrawSprite(float x, float y, int frame)
		{
			sprites_.Add(((int)(x * scaleX_) + originX_, (int)(y * scaleY_) + originY_, frame));
		}

		public int GetTranslateX()
		{
			return originX_;
		}

		public int GetTranslateY()
		{
			return originY_;
		}

		public Font GetFont(object arg)
		{
			return font_;
		}

		public void SetFont(Font font)
		{
			font_ = font;
		}

		public void DrawString(string s, float x, float y)
		{
			DrawString(s, x, y, LEFT);
		}

		public void DrawString(string s, float x, float y, int anchor)
		{
			texts_.Add(((int)(x * scaleX_) + originX_, (int)(y * scaleY_) + originY_, s));
		}

		public void DrawString(Font f, string s, float x, float y)
		{
			DrawString(s, x, y, LEFT);
		}

		public void DrawString(Font f, string s, float x, float y, int anchor)
		{
			DrawString(s, x, y, anchor);
		}

		public void DrawStringBold(string s, float x, float y, int edgeColor, int anchor)
		{
			DrawString(s, x, y, anchor);
		}

		/// <summary>Text that may run over several lines.</summary>
		public void DrawString2(Font f, string s, int x, int y, int anchor)
		{
			DrawString(s, x, y, anchor);
		}

		public void DrawLine(int x1, int y1, int x2, int y2, int width)
		{
		}

		public void FillRect(float x, float y, float w, float h)
		{
		}

		/// <summary>Draws what an off-screen Graphics recorded.</summary>
		public void DrawImage(Graphics image, int x, int y)
		{
			foreach (var t in image.texts_)
			{
				texts_.Add((t.x + x + originX_, t.y + y + originY_, t.text));
			}
		}

		public void SetRenderMode()
		{
		}

		public void SetRenderMode(int mode, int alpha)
		{
		}

		public void SetRenderMode(int mode, int a, int b)
		{
		}

		public void SetSharpnessEnable(bool on)
		{
		}

		public void SetSharpnessEnable(bool on, int a, int b, int c)
		{
		}
	}

	public static class TextLayout
	{
		public static void Draw(Graphics g, string s, float x, float y, float w, float h, int color, int a, int anchor)
		{
			g.SetColor(color);
			g.DrawString(s, x, y, anchor);
		}
	}

	/// <summary>The application the engine runs (screen size, orientation, package).</summary>
	public abstract class IApplication
	{
		private static IApplication current_;

		protected IApplication()
		{
			current_ = this;
		}

		public static IApplication GetCurrentApp()
		{
			return current_;
		}

		public abstract int GetWidth();
		public abstract int GetHeight();
		public abstract int GetOrientation();
		/// <summary>0 portrait; 1 turns the screen to landscape.</summary>
		public abstract void SetOrientation(int orientation);
		public abstract void ResetOrientation();
		public abstract string GetPackageName();
	}

	public class Canvas
	{
		public const int KEY_POUND = 1 << 11;
		public const int KEY_LEFT = 1 << 16;
		public const int KEY_UP = 1 << 17;
		public const int KEY_RIGHT = 1 << 18;
		public const int KEY_DOWN = 1 << 19;
		public const int KEY_SELECT = 1 << 20;
		public const int KEY_SOFT1 = 1 << 21;
		public const int KEY_SOFT2 = 1 << 22;
		private const int REPEAT_DELAY = 10;
		private const int REPEAT_INTERVAL = 3;

		private static Canvas instance_;
		/// <summary>Address the browser stand-in was last asked to open.</summary>
		public static string browserUrl_;
		private int keys_;
		private int clicks_;
		private readonly int[] holdFrames_ = new int[32];
		private readonly string[] softLabel_ = { string.Empty, string.Empty };
		private readonly string[] shownSoftLabel_ = { string.Empty, string.Empty };
		private int background_;
		private bool linearFilter_;

		public Canvas()
		{
			instance_ = this;
		}

		public static Canvas GetInstance()
		{
			return instance_;
		}

		/// <summary>Takes the keys the host holds this frame, plus the clicked ones.</summary>
		public void UpdateKey(int keys)
		{
			keys_ = keys | clicks_;
			clicks_ = 0;
			for (int i = 0; i < 32; i++)
			{
				holdFrames_[i] = (keys_ & 1 << i) != 0 ? holdFrames_[i] + 1 : 0;
			}
			UpdateSoftLabel();
		}

		public bool CheckKeyState(int key)
		{
			return (keys_ & key) != 0;
		}

		public bool CheckKeyPulse(int key)
		{
			for (int i = 0; i < 32; i++)
			{
				if ((key & 1 << i) != 0 && holdFrames_[i] == 1)
				{
					return true;
				}
			}
			return false;
		}

		public bool CheckKeyRepeat(int key)
		{
			for (int i = 0; i < 32; i++)
			{
				int n = holdFrames_[i] - REPEAT_DELAY;
				if ((key & 1 << i) != 0 && (holdFrames_[i] == 1 || n > 0 && n % REPEAT_INTERVAL == 0))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>Presses the key for the next frame.</summary>
		public void KeyClick(int key)
		{
			clicks_ |= key;
		}

		public void SetSoftLabel(string left, string right, object x, object y)
		{
			softLabel_[0] = left;
			softLabel_[1] = right;
		}

		public void UpdateSoftLabel()
		{
			shownSoftLabel_[0] = softLabel_[0];
			shownSoftLabel_[1] = softLabel_[1];
		}

		public string GetSoftLabel(int key)
		{
			return shownSoftLabel_[key];
		}

		public void DrawSoftLabel(Graphics g, int width, int height)
		{
			g.DrawString(softLabel_[0], 2, height, Graphics.LEFT);
			g.DrawString(softLabel_[1], width - 2, height, Graphics.RIGHT);
		}

		public void SetBackground(int color)
		{
			background_ = color;
		}

		public void SetLinearFilterEnable(bool on)
		{
			linearFilter_ = on;
		}

		public static void OpenBrowser(string url)
		{
			browserUrl_ = url;
		}
	}

	/// <summary>Stand-in for the native dialog. Show() answers with the button the player picked
	/// beforehand (Answer), as the platform codes OK 1, CANCEL 2, YES 4, NO 8; with no answer
	/// waiting it returns 0 and the caller asks again.</summary>
	public class Dialog
	{
		private static readonly Queue<int> answers_ = new Queue<int>();
		/// <summary>The last dialog shown (title, text and buttons) while it waits; null once answered.</summary>
		public static string shown_;
		private readonly int type_;
		private readonly string title_;
		private string text_ = string.Empty;
		private string[] buttons_ = { "OK" };

		public Dialog(int type, string title)
		{
			type_ = type;
			title_ = title;
		}

		/// <summary>The player picks button n (1 = first) of the next dialog.</summary>
		public static void Answer(int n)
		{
			answers_.Enqueue(n);
		}

		public static bool HasAnswer()
		{
			return answers_.Count > 0;
		}

		public void SetText(string text)
		{
			text_ = text;
		}

		public void SetButtons(string[] buttons)
		{
			buttons_ = buttons;
		}

		public int Show()
		{
			shown_ = title_ + ": " + text_ + " [" + string.Join("/", buttons_) + "]";
			if (answers_.Count == 0)
			{
				return 0;
			}
			shown_ = null;
			int n = answers_.Dequeue();
			// Type 3 asks yes/no; the others have OK and cancel.
			return type_ == 3 ? (n == 1 ? 4 : 8) : (n == 1 ? 1 : 2);
		}
	}
}
