using System.IO;
using System.Text.Json.Nodes;
using java.io;
using java.lang;
using java.util;
using bririlin.unity.form;
using bririlin.unity.io;
using bririlin.unity.secure;
using bririlin.unity.ui;
using bririlin.unity.util;
using battle;
using data;
using form;

namespace main
{
	/// <summary>The game's shared data: tables, saves, resources, forms and drawing helpers.</summary>
	public class AppData
	{
		public const int APPLI_VERSION = 100;
		// System save: ints
		public const int SYSSAVEI_LANGUAGE = 11;
		public const int SYSSAVEI_CLOSEAD = 13;
		public const int SYSSAVE_INTS = 16;
		public const int SYSSAVE_STRS = 11;
		public const int RECORD_SYSTEM = 0;
		public const int ZSORT_LIST_NUM = 1;
		// Z-sort object fields
		public const int ZOBJ_KIND = 0;
		public const int ZOBJ_DEPTH = 2;

		/// <summary>Soft-key label texts.</summary>
		public static string[] softLabels_ = { string.Empty, "終了", "戻る", string.Empty, string.Empty, "サイト" };
		public static bool b_isClickToPurchase;
		public static string BuyGameorderID;
		public static XInt m_IsPaySuccess_removeAD;
		private static AppData instance_;
		private static readonly System.Random random_ = new System.Random();

		public int COLOR_SELECT_TEXT = Graphics.GetColorOfRGB(255, 255, 255);

		public Character[] characters_;
		public JsonObject[] characterSource_;
		public bool[] takeCharas_;
		public MotionSetData[] motionSetData_;
		public SaveData sysSave_;
		public SaveData save_;
		public FormBase frmBoot_;
		public GameForm frmGame_;
		public FastVector viewFighters2_;
		public ResourceManager resTitle_;
		public ResourceManager resCom_ = new ResourceManager(null, null, null, null, null, null, null);
		public ResourceManager resStgObj_ = new ResourceManager(null, null, null, null, null, null, null);
		public ResourceManager resBody_ = new ResourceManager(null, null, null, null, null, null, null);
		private readonly System.Collections.Generic.List<int[]>[] zsortObjects_ = new System.Collections.Generic.List<int[]>[ZSORT_LIST_NUM];

		public AppData()
		{
			instance_ = this;
			for (int i = 0; i < ZSORT_LIST_NUM; i++)
			{
				zsortObjects_[i] = new System.Collections.Generic.List<int[]>();
			}
		}

		public static AppData GetInstance()
		{
			return instance_;
		}

		//------------------------------------
		// Data and saves
		//------------------------------------
		public static int GetInt(JsonObject o, string key)
		{
			JsonNode node = o[key];
			return node == null ? 0 : (int)node;
		}

		public static int[] GetInts(JsonObject o, string key)
		{
			JsonArray a = (JsonArray)o[key];
			int[] result = new int[a == null ? 0 : a.Count];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = (int)a[i];
			}
			return result;
		}

		/// <summary>Loads the tables of data/game.json.</summary>
		public void LoadData()
		{
			JsonObject root = (JsonObject)JsonNode.Parse(System.IO.File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "data", "game.json")));
			JsonArray charas = (JsonArray)root["characters"];
			characters_ = new Character[charas.Count];
			characterSource_ = new JsonObject[charas.Count];
			takeCharas_ = new bool[charas.Count];
			for (int i = 0; i < charas.Count; i++)
			{
				characterSource_[i] = (JsonObject)charas[i];
				characters_[i] = new Character(i);
				takeCharas_[i] = GetInt(characterSource_[i], "take") == 1;
			}
			JsonArray motionSets = (JsonArray)root["motionSets"];
			motionSetData_ = new MotionSetData[motionSets.Count];
			for (int i = 0; i < motionSets.Count; i++)
			{
				motionSetData_[i] = new MotionSetData((JsonObject)motionSets[i]);
			}
		}

		public static byte[] Serialize(SaveData save)
		{
			ByteArrayOutputStream os = new ByteArrayOutputStream();
			save.Serialize(os);
			return os.ToByteArray();
		}

		/// <summary>Reads the system save, or makes a new one: volumes 3, empty slots.</summary>
		public void LoadSystem()
		{
			sysSave_ = new SaveData(SYSSAVE_INTS, SYSSAVE_STRS, new int[] { characters_.Length });
			byte[] data = RecordStore.ReadRecord(0, RECORD_SYSTEM);
			if (data != null)
			{
				sysSave_.Deserialize(new ByteArrayInputStream(data));
				return;
			}
			sysSave_.ints[3] = 3;
			sysSave_.ints[4] = 3;
			for (int i = 6; i < 10; i++)
			{
				sysSave_.ints[i] = -1;
			}
			sysSave_.ints[SYSSAVEI_LANGUAGE] = -1;
		}

		public void SaveSystem()
		{
			RecordStore.WriteRecord(0, RECORD_SYSTEM, Serialize(sysSave_));
		}

		/// <summary>Starts a new game in a slot with the new-game dialog's texts (a trailing \b
		/// marks a default text) and the take character (-1 none).</summary>
		public void NewGame(int slot, string place, string family, int takeCharaId, string leader)
		{
			save_ = new SaveData(64, 8, new int[0]);
			save_.strs[0] = place.TrimEnd('\b');
			save_.strs[1] = family.TrimEnd('\b');
			save_.strs[2] = leader.TrimEnd('\b');
			save_.ints[0] = slot;
			save_.ints[1] = takeCharaId;
		}

		public void LoadGame(int slot, bool suspend)
		{
			byte[] data = RecordStore.ReadRecord(0, (suspend ? 3 : 1) + slot);
			save_ = new SaveData(64, 8, new int[0]);
			save_.Deserialize(new ByteArrayInputStream(data));
		}

		//------------------------------------
		// Helpers
		//------------------------------------
		public static int Clamp(int v, int min, int max)
		{
			return v < min ? min : v > max ? max : v;
		}

		public static int ClampMin(int v, int min)
		{
			return v < min ? min : v;
		}

		public static int ClampMax(int v, int max)
		{
			return v > max ? max : v;
		}

		public static int Sum(int[] a)
		{
			int sum = 0;
			foreach (int v in a)
			{
				sum += v;
			}
			return sum;
		}

		public static int Search(int[] a, int v)
		{
			return System.Array.IndexOf(a, v);
		}

		public static int Random(int n)
		{
			return random_.Next(n);
		}

		/// <summary>An index picked with probability proportional to its entry.</summary>
		public static int RandomChoice(int[] ratio)
		{
			int r = Random(ClampMin(Sum(ratio), 1));
			for (int i = 0; i < ratio.Length; i++)
			{
				r -= ratio[i];
				if (r < 0)
				{
					return i;
				}
			}
			return ratio.Length - 1;
		}

		public static void ArrayInit(int[] a, int v)
		{
			System.Array.Fill(a, v);
		}

		public static void ArrayInit(int[][] a, int v)
		{
			foreach (int[] row in a)
			{
				ArrayInit(row, v);
			}
		}

		public static void ArrayChange(int[] a, int i, int j)
		{
			(a[i], a[j]) = (a[j], a[i]);
		}

		public static void ArrayChange(FastVector v, int i, int j)
		{
			(v.elementData[i], v.elementData[j]) = (v.elementData[j], v.elementData[i]);
		}

		public int[] IntegerVectorToIntAry(Vector v)
		{
			int[] result = new int[v.Size()];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = ((JInteger)v.ElementAt(i)).IntValue();
			}
			return result;
		}

		public int[] IntegerVectorToIntAry(FastVector v)
		{
			int[] result = new int[v.elementCount];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = ((JInteger)v.elementData[i]).IntValue();
			}
			return result;
		}

		//------------------------------------
		// Forms, keys and sound
		//------------------------------------
		public bool IsTopForm(FormBase form)
		{
			return FormManager.GetInstance().GetTopForm() == form;
		}

		/// <summary>True when the soft key showing label softLabels_[label] was pressed.</summary>
		public bool IsPushSoftLabel(int label)
		{
			Canvas canvas = Canvas.GetInstance();
			return canvas.CheckKeyPulse(Canvas.KEY_SOFT1) && softLabels_[label] == canvas.GetSoftLabel(0)
				|| canvas.CheckKeyPulse(Canvas.KEY_SOFT2) && softLabels_[label] == canvas.GetSoftLabel(1);
		}

		public void PlayBgm(int id)
		{
			SoundPlayer.GetInstance().Play(0, id);
		}

		public void PlaySe(int id)
		{
			SoundPlayer.GetInstance().Play(1, id);
		}

		public void PlayJingle(int id)
		{
			SoundPlayer.GetInstance().Play(0, id);
		}

		//------------------------------------
		// Drawing
		//------------------------------------
		public void DrawBox(Graphics g, int x1, int y1, int x2, int y2)
		{
			g.FillRect(x1, y1, x2 - x1, y2 - y1);
		}

		/// <summary>A titled window w x h, centred on the 240-wide layout, at y.</summary>
		public void DrawWindow(Graphics g, int w, int h, int y, string title)
		{
			int x = (240 - w) / 2;
			DrawBox(g, x, y, x + w, y + h);
			g.DrawString(title, 120, y + 4, Graphics.CENTER);
		}

		public void DrawHuman(Graphics g, int x, int y, int seb, int frame, int charaId)
		{
			resBody_.DrawSeb(g, x, y, seb, frame);
		}

		public void DrawResident(Graphics g, int x, int y, int seb, int frame, int talk)
		{
			resBody_.DrawSeb(g, x, y, seb, frame);
		}

		public void ClearZSortObjects(int list)
		{
			zsortObjects_[list].Clear();
		}

		/// <summary>Queues a draw object: kind, owner, depth, sheet/colour, frame/image, x, y,
		/// flag, image and alpha (0-255, 1000+a a second blend with alpha a).</summary>
		public void InsertGameObject(int list, int kind, int owner, int depth, int a, int b, int x, int y, int c = 0, int d = -1, int alpha = 255)
		{
			zsortObjects_[list].Add(new int[] { kind, owner, depth, a, b, x, y, c, d, alpha });
		}

		/// <summary>Orders the list by depth; equal depths keep their order.</summary>
		public void Zsort(int list)
		{
			int[][] sorted = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(zsortObjects_[list], o => o[ZOBJ_DEPTH]));
			zsortObjects_[list].Clear();
			zsortObjects_[list].AddRange(sorted);
		}

		public void DrawZSortObjects(Graphics g, int list)
		{
			foreach (int[] o in zsortObjects_[list])
			{
				switch (o[ZOBJ_KIND])
				{
				case Fighter.PAINT_BODY:
					resBody_.DrawSeb(g, o[5], o[6], o[3], o[4]);
					break;
				}
			}
		}
	}
}
