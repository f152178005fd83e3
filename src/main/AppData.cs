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
using game;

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
		// Game save: ints and strs
		public const int SAVEI_SLOT = 0;
		public const int SAVEI_TAKE = 1;
		public const int SAVEI_YEAR = 3;
		public const int SAVEI_MONTH = 4;
		public const int SAVEI_WEEK = 5;
		public const int SAVEI_FRAME = 6;
		public const int SAVEI_MONEY = 7;
		public const int SAVE_INTS = 64;
		public const int SAVES_PLACE = 0;
		public const int SAVES_FAMILY = 1;
		public const int SAVES_LEADER = 2;
		public const int EVENT_NUM = 256;
		public const int START_MONEY = 5000;
		public const int SMOKE_FRAMES = 20;
		// Z-sort object fields
		public const int ZOBJ_KIND = 0;
		public const int ZOBJ_DEPTH = 2;

		/// <summary>Soft-key label texts.</summary>
		public static string[] softLabels_ = { string.Empty, "終了", "戻る", "メニュー", "撤退", "サイト", "部隊" };
		public static bool b_isClickToPurchase;
		public static string BuyGameorderID;
		public static XInt m_IsPaySuccess_removeAD;
		private static AppData instance_;
		private static readonly System.Random random_ = new System.Random();

		public int COLOR_SELECT_TEXT = Graphics.GetColorOfRGB(255, 255, 255);
		public int COLOR_SELECT_BG = Graphics.GetColorOfRGB(255, 220, 120);
		public int COLOR_COMMAND_BG = Graphics.GetColorOfRGB(60, 100, 200);
		public int COLOR_COMMAND_TEXT = Graphics.GetColorOfRGB(255, 255, 255);
		public int COLOR_RULED_LINE = Graphics.GetColorOfRGB(160, 160, 160);

		public Character[] characters_;
		public JsonObject[] characterSource_;
		public bool[] takeCharas_;
		public MotionSetData[] motionSetData_;
		public ChipModel[] chipModels_;
		public ItemData[] itemData_;
		public TerritoryData[] territoryData_;
		public SkillData[] skillData_;
		public MotionData[] motionData_;
		public FlightData[] flightData_;
		public StageObjectData[] stageObjectData_;
		public StageData stageData_;
		private JsonObject mapData_;
		private JsonArray startBuildings_;
		public GameMap map_;
		/// <summary>Villagers by kind (1: those who visit buildings), and all of them.</summary>
		public ArrayList2[] humans_;
		public ArrayList2 allHumans_;
		public FastVector delayEvents_;
		/// <summary>Firework shells, int[10] each (see GameForm.MoveFireworks).</summary>
		public FastVector fireworks_;
		/// <summary>Construction smoke puffs {x, y, h, frame}.</summary>
		public FastVector effects_ = new FastVector();
		public ResourceManager[] resChip_ = { new ResourceManager(null, null, null, null, null, null, null) };
		public ResourceManager resBattle_ = new ResourceManager(null, null, null, null, null, null, null);
		public ResourceManager resFlight_ = new ResourceManager(null, null, null, null, null, null, null);
		public SaveData sysSave_;
		public SaveData save_;
		public FormBase frmBoot_;
		public GameForm frmGame_;
		public FastVector viewFighters2_;
		public ResourceManager resTitle_;
		public ResourceManager resCom_ = new ResourceManager(null, null, null, null, null, null, null);
		public ResourceManager resStgObj_ = new ResourceManager(null, null, null, null, null, null, null);
		public ResourceManager resBody_ = new ResourceManager(null, null, null, null, null, null, null);
		public readonly System.Collections.Generic.List<int[]>[] zsortObjects_ = new System.Collections.Generic.List<int[]>[ZSORT_LIST_NUM];

		private AppData()
		{
			for (int i = 0; i < ZSORT_LIST_NUM; i++)
			{
				zsortObjects_[i] = new System.Collections.Generic.List<int[]>();
			}
		}

		/// <summary>The one AppData of the process (Building keeps it in a static).</summary>
		public static AppData GetInstance()
		{
			if (instance_ == null)
			{
				instance_ = new AppData();
			}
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
			return GetInts((JsonArray)o[key]);
		}

		public static int[] GetInts(JsonArray a)
		{
			int[] result = new int[a == null ? 0 : a.Count];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = (int)a[i];
			}
			return result;
		}

		private static T[] Table<T>(JsonObject root, string key, System.Func<JsonObject, int, T> make)
		{
			JsonArray rows = (JsonArray)root[key];
			T[] table = new T[rows.Count];
			for (int i = 0; i < table.Length; i++)
			{
				table[i] = make((JsonObject)rows[i], i);
			}
			return table;
		}

		/// <summary>Loads the tables of data/game.json. Chip models are indexed by their id.</summary>
		public void LoadData()
		{
			JsonObject root = (JsonObject)JsonNode.Parse(System.IO.File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "data", "game.json")));
			characterSource_ = Table(root, "characters", (o, i) => o);
			characters_ = Table(root, "characters", (o, i) => new Character(i));
			takeCharas_ = Table(root, "characters", (o, i) => GetInt(o, "take") == 1);
			ChipModel[] models = Table(root, "chipModels", (o, i) => new ChipModel(o));
			chipModels_ = new ChipModel[models[models.Length - 1].id_ + 1];
			foreach (ChipModel model in models)
			{
				chipModels_[model.id_] = model;
			}
			itemData_ = Table(root, "items", (o, i) => new ItemData(o));
			territoryData_ = Table(root, "territories", (o, i) => new TerritoryData(o));
			skillData_ = Table(root, "skills", (o, i) => new SkillData(i, o));
			motionData_ = Table(root, "motions", (o, i) => new MotionData(o));
			flightData_ = Table(root, "flights", (o, i) => new FlightData(o));
			stageObjectData_ = Table(root, "stageObjects", (o, i) => new StageObjectData(o));
			motionSetData_ = Table(root, "motionSets", (o, i) => new MotionSetData(o));
			stageData_ = new StageData((JsonObject)root["stage"]);
			mapData_ = (JsonObject)root["map"];
			startBuildings_ = (JsonArray)mapData_["buildings"];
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
				GameDefines.ADMOB_ENABLE = sysSave_.ints[SYSSAVEI_CLOSEAD] == 0;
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
		/// marks a default text) and the take character (-1 none): the map with its starting
		/// buildings, the leader living in the first of them and the take character.</summary>
		public void NewGame(int slot, string place, string family, int takeCharaId, string leader)
		{
			save_ = new SaveData(SAVE_INTS, 8, new int[] { EVENT_NUM });
			save_.strs[SAVES_PLACE] = place.TrimEnd('\b');
			save_.strs[SAVES_FAMILY] = family.TrimEnd('\b');
			save_.strs[SAVES_LEADER] = leader.TrimEnd('\b');
			save_.ints[SAVEI_SLOT] = slot;
			save_.ints[SAVEI_TAKE] = takeCharaId;
			save_.ints[SAVEI_MONEY] = START_MONEY;
			StartMap();
			foreach (JsonNode b in startBuildings_)
			{
				map_.Build(GetInt((JsonObject)b, "model"), GetInt((JsonObject)b, "x"), GetInt((JsonObject)b, "y"), true);
			}
			// The leader lives in the first building; the take character works in the second.
			int leaderId = System.Array.FindIndex(characters_, c => c.Check(64));
			Building house = (Building)map_.buildings_.ElementAt(0);
			house.human_ = AddHuman(0, leaderId);
			house.human_.house_ = house;
			house.human_.ChangeState(5);
			if (takeCharaId != -1 && takeCharaId != leaderId)
			{
				Building shop = (Building)map_.buildings_.ElementAt(1);
				shop.human_ = AddHuman(0, takeCharaId);
				shop.human_.workshop_ = shop;
				shop.human_.ChangeState(2);
			}
		}

		/// <summary>A fresh map; the models count their buildings anew.</summary>
		private void StartMap()
		{
			foreach (ChipModel model in chipModels_)
			{
				if (model != null)
				{
					model.buildCount_ = 0;
				}
			}
			map_ = new GameMap(mapData_);
			humans_ = new ArrayList2[] { new ArrayList2(), new ArrayList2() };
			allHumans_ = new ArrayList2();
			delayEvents_ = new FastVector();
			fireworks_ = new FastVector();
			effects_.RemoveAllElements();
		}

		private Human AddHuman(int kind, int charaIndex)
		{
			Human human = new Human(kind, charaIndex);
			allHumans_.AddElement(human);
			humans_[1].AddElement(human);
			return human;
		}

		private static int GetRecord(int slot, bool suspend)
		{
			return (suspend ? 3 : 1) + slot;
		}

		/// <summary>Writes the game (save, buildings, villagers, delayed events) to its slot, as
		/// suspend data or as a save, and its date, name and money to the system save.</summary>
		public void SaveGame(bool suspend)
		{
			ByteArrayOutputStream os = new ByteArrayOutputStream();
			save_.Serialize(os);
			StreamUtil.WriteInt(os, map_.buildings_.Size());
			for (int i = 0; i < map_.buildings_.Size(); i++)
			{
				((Building)map_.buildings_.ElementAt(i)).Serialize(os);
			}
			StreamUtil.WriteInt(os, allHumans_.elementCount);
			for (int i = 0; i < allHumans_.elementCount; i++)
			{
				Human human = (Human)allHumans_.elementData[i];
				StreamUtil.WriteInt(os, human.characterIndex_);
				StreamUtil.WriteInt(os, human.state_);
				StreamUtil.WriteInt(os, map_.buildings_.IndexOf(human.house_));
				StreamUtil.WriteInt(os, map_.buildings_.IndexOf(human.workshop_));
			}
			StreamUtil.WriteInt(os, delayEvents_.elementCount);
			for (int i = 0; i < delayEvents_.elementCount; i++)
			{
				((DelayEvent)delayEvents_.elementData[i]).Serialize(os);
			}
			int slot = save_.ints[SAVEI_SLOT];
			RecordStore.WriteRecord(0, GetRecord(slot, suspend), os.ToByteArray());
			sysSave_.ints[(suspend ? 8 : 6) + slot] = save_.ints[SAVEI_YEAR] * 1000000 + save_.ints[SAVEI_MONTH] * 10000 + save_.ints[SAVEI_WEEK];
			sysSave_.strs[(suspend ? 7 : 3) + slot] = save_.strs[SAVES_PLACE];
			sysSave_.strs[(suspend ? 9 : 5) + slot] = save_.ints[SAVEI_MONEY].ToString();
			sysSave_.ints[10] = slot;
			SaveSystem();
		}

		/// <summary>Reads a slot back: buildings first, then villagers, then the buildings'
		/// workers (DeserializeFinal), their update list and influence, and the delayed events.
		/// Throws when there is no game.</summary>
		public void LoadGame(int slot, bool suspend)
		{
			ByteArrayInputStream input = new ByteArrayInputStream(RecordStore.ReadRecord(0, GetRecord(slot, suspend)));
			save_ = new SaveData(SAVE_INTS, 8, new int[] { EVENT_NUM });
			save_.Deserialize(input);
			save_.ints[SAVEI_SLOT] = slot;
			StartMap();
			map_.loading_ = true;
			Vector workers = new Vector();
			int n = StreamUtil.ReadInt(input);
			for (int i = 0; i < n; i++)
			{
				Building building = new Building();
				building.Deserialize(input, workers);
				map_.AddBuilding(building);
			}
			n = StreamUtil.ReadInt(input);
			for (int i = 0; i < n; i++)
			{
				Human human = AddHuman(0, StreamUtil.ReadInt(input));
				human.state_ = StreamUtil.ReadInt(input);
				int house = StreamUtil.ReadInt(input);
				int workshop = StreamUtil.ReadInt(input);
				human.house_ = house == -1 ? null : (Building)map_.buildings_.ElementAt(house);
				human.workshop_ = workshop == -1 ? null : (Building)map_.buildings_.ElementAt(workshop);
			}
			for (int i = 0; i < map_.buildings_.Size(); i++)
			{
				((Building)map_.buildings_.ElementAt(i)).DeserializeFinal(workers);
			}
			// Buildings under construction tick again; influence bonuses are not saved.
			for (int i = 0; i < map_.buildings_.Size(); i++)
			{
				Building building = (Building)map_.buildings_.ElementAt(i);
				map_.UpdateBuildingList(building);
				building.UpdateAroundInfluence(false);
			}
			n = StreamUtil.ReadInt(input);
			for (int i = 0; i < n; i++)
			{
				DelayEvent e = new DelayEvent();
				e.Deserialize(input);
				delayEvents_.AddElement(e);
			}
			map_.loading_ = false;
		}

		/// <summary>Runs a story event. The event scripts are not part of this build, so an event
		/// only records that it has run.</summary>
		public void ExecEvent(int id, string s, object arg)
		{
			save_.bins[0][id] = 1;
		}

		/// <summary>The motion a character's motion set uses for a motion number; with fallback, a
		/// number the set lacks takes the set's first motion.</summary>
		public MotionData GetMotion(Character chara, int motion, bool fallback)
		{
			int[] motions = motionSetData_[chara.motionSet_].motions_;
			for (int i = 0; i < motions.Length; i += 2)
			{
				if (motions[i] == motion)
				{
					return motionData_[motions[i + 1]];
				}
			}
			return fallback ? motionData_[motions[1]] : null;
		}

		/// <summary>Sheet of a character's equipment part; every part is drawn on the body sheet.</summary>
		public int GetEquipSeb(Character chara, int part)
		{
			return chara.body_;
		}

		/// <summary>Body frame of a motion's frame; the sheets keep one frame a motion.</summary>
		public int GetBodyFrame(Character chara, int motion, int frame, bool b, int dir)
		{
			return frame;
		}

		public bool CheckAlreadyEvent(int id)
		{
			return save_.bins[0][id] == 1;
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

		public void AddEffectConstructSmoke(int x, int y, int h)
		{
			effects_.AddElement(new int[] { x, y, h, 0 });
		}

		/// <summary>A lower bubble id is more important; -1 is no bubble.</summary>
		public bool CheckFukidashiPriority(int id, int current)
		{
			return current == -1 || id <= current;
		}

		public ChipModel ConvertRotateModel(ChipModel model)
		{
			return chipModels_[model.rotate_];
		}

		/// <summary>Of the footprint of the building at (x, y), the chip with the cheapest route
		/// node beside it, or null when none is reached.</summary>
		public MapChip GetLowestMapChip(RouteNode[][] map, int x, int y)
		{
			MapChip[][] chips = map_.mapchips_[y][x].building_.mapchips_;
			MapChip best = null;
			int bestCost = int.MaxValue;
			foreach (MapChip[] row in chips)
			{
				foreach (MapChip chip in row)
				{
					RouteNode node = GetNearNeighborNode(map, chip.xi_, chip.yi_, 0);
					if (node != null && node.cost_ < bestCost)
					{
						best = chip;
						bestCost = node.cost_;
					}
				}
			}
			return best;
		}

		/// <summary>The cheapest route node at (x, y) or beside it (n further rings), or null.</summary>
		public RouteNode GetNearNeighborNode(RouteNode[][] map, int x, int y, int n)
		{
			RouteNode best = null;
			for (int dy = -1 - n; dy <= 1 + n; dy++)
			{
				for (int dx = -1 - n; dx <= 1 + n; dx++)
				{
					int px = x + dx;
					int py = y + dy;
					if ((dx == 0 || dy == 0) && map_.CheckLot(px, py) && map[py][px] != null && (best == null || map[py][px].cost_ < best.cost_))
					{
						best = map[py][px];
					}
				}
			}
			return best;
		}

		public void ClearZSortObjects(int list)
		{
			zsortObjects_[list].Clear();
		}

		/// <summary>Queues a draw object: kind, owner, depth, sheet/colour, frame/image, x, y,
		/// flag, image and alpha (0-255, 1000+a a second blend with alpha a).</summary>
		public void InsertGameObject(int list, int kind, int owner, int depth, int seb, int frame, int x, int y, int flag = 0, int image = -1, int alpha = 255)
		{
			zsortObjects_[list].Add(new int[] { kind, owner, depth, seb, frame, x, y, flag, image, alpha });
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
				// Kind 14 draws a number; the others draw a sprite of a resource (18 and 19 are a
				// rectangle and a light).
				int kind = o[ZOBJ_KIND];
				ResourceManager res = kind == 4 || kind == 0 ? resCom_ : kind == 12 || kind == Fighter.PAINT_BODY ? resBody_
					: kind == 13 ? resBattle_ : kind == 15 ? resFlight_ : kind == 17 ? resStgObj_ : null;
				if (kind == 14)
				{
					g.DrawString(o[4].ToString(), o[5], o[6], Graphics.CENTER);
				}
				else if (res != null)
				{
					res.DrawSeb(g, o[5], o[6], o[3], o[4]);
				}
			}
		}
	}
}
