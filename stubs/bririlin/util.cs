// Replacement for the company framework's bririlin.unity.util: lists, bit and stream helpers,
// text helpers, the log, sound (a stand-in that keeps volumes and what plays), blank resources.
using java.io;
using bririlin.unity.graph;

namespace bririlin.unity.util
{
	/// <summary>Java-Vector-like list with public fields.</summary>
	public class FastVector
	{
		public int elementCount;
		public object[] elementData = new object[10];

		public void AddElement(object o)
		{
			InsertElementAt(o, elementCount);
		}

		public void InsertElementAt(object o, int index)
		{
			if (elementCount == elementData.Length)
			{
				System.Array.Resize(ref elementData, elementData.Length * 2);
			}
			System.Array.Copy(elementData, index, elementData, index + 1, elementCount - index);
			elementData[index] = o;
			elementCount++;
		}

		public void RemoveElementAt(int index)
		{
			elementCount--;
			System.Array.Copy(elementData, index + 1, elementData, index, elementCount - index);
			elementData[elementCount] = null;
		}

		public int IndexOf(object o)
		{
			return System.Array.IndexOf(elementData, o, 0, elementCount);
		}

		public bool RemoveElement(object o)
		{
			int index = IndexOf(o);
			if (index < 0)
			{
				return false;
			}
			RemoveElementAt(index);
			return true;
		}

		public void RemoveAllElements()
		{
			System.Array.Clear(elementData, 0, elementCount);
			elementCount = 0;
		}
	}

	public class ArrayList2 : FastVector
	{
	}

	public static class BitUtil
	{
		public static int Join(sbyte a, sbyte b)
		{
			return (a & 0xff) << 8 | (b & 0xff);
		}

		public static int Join(short a, short b)
		{
			return a << 16 | (b & 0xffff);
		}

		public static sbyte[] Split(short v)
		{
			return new sbyte[] { (sbyte)(v >> 8), (sbyte)v };
		}

		public static int Off(int v, int bits)
		{
			return v & ~bits;
		}
	}

	/// <summary>Big-endian fields; a string is its UTF-8 length as a short, then the bytes.</summary>
	public static class StreamUtil
	{
		public static void WriteByte(OutputStream os, sbyte v)
		{
			os.Write(v);
		}

		public static void WriteShort(OutputStream os, short v)
		{
			os.Write(v >> 8);
			os.Write(v);
		}

		public static void WriteInt(OutputStream os, int v)
		{
			WriteShort(os, (short)(v >> 16));
			WriteShort(os, (short)v);
		}

		public static void WriteString(OutputStream os, string s)
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
			WriteShort(os, (short)bytes.Length);
			foreach (byte b in bytes)
			{
				os.Write(b);
			}
		}

		private static int Next(InputStream input)
		{
			int b = input.Read();
			if (b < 0)
			{
				throw new System.IO.EndOfStreamException();
			}
			return b;
		}

		public static sbyte ReadByte(InputStream input)
		{
			return (sbyte)Next(input);
		}

		public static short ReadShort(InputStream input)
		{
			return (short)(Next(input) << 8 | Next(input));
		}

		public static int ReadInt(InputStream input)
		{
			return ReadShort(input) << 16 | (ReadShort(input) & 0xffff);
		}

		public static string ReadString(InputStream input)
		{
			byte[] bytes = new byte[ReadShort(input) & 0xffff];
			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] = (byte)Next(input);
			}
			return System.Text.Encoding.UTF8.GetString(bytes);
		}
	}

	public static class StringUtil
	{
		public static string FormatString(string s, int width, char pad)
		{
			return FormatString(s, width, pad, true);
		}

		/// <summary>Pads on the left to width; with cut, a longer text keeps its last width
		/// characters.</summary>
		public static string FormatString(string s, int width, char pad, bool cut)
		{
			return cut && s.Length > width ? s.Substring(s.Length - width) : s.PadLeft(width, pad);
		}
	}

	public static class Log
	{
		public static void Info(object o)
		{
			UnityEngine.Debug.Log(o);
		}
	}

	/// <summary>The UI language: 0 Japanese, 1 English.</summary>
	public static class Language
	{
		public static int language_;

		public static bool Japanese()
		{
			return language_ == 0;
		}
	}

	/// <summary>Sound stand-in: keeps channel volumes, mutes and the sound last started on each
	/// channel (0 music, 1 effects); nothing is heard.</summary>
	public class SoundPlayer
	{
		private static SoundPlayer instance_ = new SoundPlayer();
		public int[] volume_ = new int[2];
		public bool[] mute_ = new bool[2];
		public int[] playing_ = { -1, -1 };

		public static SoundPlayer GetInstance()
		{
			return instance_;
		}

		public void SetVolume(int channel, int volume)
		{
			volume_[channel] = volume;
		}

		public void SetMute(int channel, bool mute)
		{
			mute_[channel] = mute;
		}

		public void Play(int channel, int id)
		{
			playing_[channel] = id;
		}
	}

	/// <summary>A resource of sprite sheets. The art is not shipped: every sheet is blank.</summary>
	public class ResourceManager
	{
		public const int SEB_COUNT = 128;
		public Seb[] seb = new Seb[SEB_COUNT];
		public object img;
		private int recordNameBits_;

		public ResourceManager(object a, object b, object c, object d, object e, object f, object g)
		{
			for (int i = 0; i < SEB_COUNT; i++)
			{
				seb[i] = new Seb();
			}
		}

		public ResourceManager SetRecordNameBits(int bits)
		{
			recordNameBits_ = bits;
			return this;
		}

		/// <summary>Record data would hold the sheets; with no art records the sheets stay blank.</summary>
		public void Load(byte[] data, int n)
		{
		}

		public void DrawSeb(ui.Graphics g, float x, float y, int index)
		{
			seb[index].Draw(g, x, y, img);
		}

		public void DrawSeb(ui.Graphics g, float x, float y, int index, int frame)
		{
			seb[index].Draw(g, x, y, img, frame);
		}

		public void DrawSebAnchor(ui.Graphics g, int x, int y, int index, int frame, int anchor)
		{
			seb[index].Draw(g, x, y, img, frame);
		}

		public void Dispose()
		{
			seb = null;
		}
	}
}
