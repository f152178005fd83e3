/*
 * Represents one building on the map: its model and animation frame, construction countdown,
 * stock, sale or product choice, speech-bubble timers and a small per-kind param_ array. Update is
 * ticked while IsUpdatePossible is true; it counts construction down to BuildEnd, expires bubbles
 * and animates models 127 and 128. SetModelId allocates per-kind state and numbers the building,
 * and DestructEnd unlinks it from humans, map chips and map tables before Dispose. Serialize and
 * Deserialize use one shared field order, and DeserializeFinal resolves the worker once all humans
 * exist. The neighbourhood scans (GetAroundRect, GetAroundChips) return shared static arrays that
 * the next call overwrites; UpdateEffectValue and GetEffectValueList build on these scans.
 */
using System;
using java.lang;
using java.io;
using java.util;
using bririlin.unity.ui;
using bririlin.unity.util;
using bririlin.unity.graph;
using data;
using main;

namespace game
{
	public class Building
	{
		//---------------------------------------
		// 定数
		//---------------------------------------
		public const int AROUND_RANGE = 2;
		public const int FUKIDASHI_HEIGHT = 30;
		
		/// <summary>
		/// Indexes into param_ for type 9 models; the END value is the array length that SetModelId
		/// and Deserialize allocate.
		/// </summary>
		public const int WOODPARAM_LOGGING = 0;
		public const int WOODPARAM_STOCK = 1;
		public const int WOODPARAM_FRAME = 2;
		public const int WOODPARAM_END = 3;
		
		public const int MINEPARAM_MINING = 0;
		public const int MINEPARAM_STOCK = 1;
		public const int MINEPARAM_FRAME = 2;
		public const int MINEPARAM_END = 3;
		
		/// <summary>
		/// Indexes into param_ for type 8 models. Those models allocate three slots, and slot 2 is
		/// used by number.
		/// </summary>
		public const int TAIKOPARAM_FRAME = 0;
		public const int TAIKOPARAM_END = 1;
		
		public const int FIREPARAM_FRAME = 0;
		public const int FIREPARAM_TYPE = 1;
		public const int FIREPARAM_MODE = 2;
		public const int FIREPARAM_SHOTFRAME = 3;
		public const int FIREPARAM_END = 4;
		
		public const int SHOPPARAM_EMPTY = 0;
		public const int SHOPPARAM_END = 1;
		
		public const int WORKPARAM_EMPTY = 0;
		public const int WORKPARAM_END = 1;
		
		
		
		//---------------------------------------
		// 変数
		//---------------------------------------
		private static main.AppData apdat_;
		private static ChipModel[] chipModels_;
		
		/// <summary>
		/// Null while the building is empty. Most members dereference it without a check, so they
		/// require a model to be set.
		/// </summary>
		public ChipModel model_;
		public int frame_;
		/// <summary>
		/// Ticks of construction left; any value above 0 makes IsConstructing true. buildMaxWait_
		/// is the starting count and is used only to pace type 8 progress frames.
		/// </summary>
		public int buildWait_;
		public int buildMaxWait_;
		/// <summary>
		/// mapchip_ is the footprint corner with the largest x and y. BuildEnd walks back from it,
		/// and Deserialize sets it to the last row and column of mapchips_, which is indexed
		/// [y][x].
		/// </summary>
		public MapChip mapchip_;
		public MapChip [][] mapchips_;
		/// <summary>
		/// The one assigned human. DestructEnd clears whichever of its house_ or workshop_ links
		/// points here.
		/// </summary>
		public Human human_;
		public int lastFactoryItem_ = -1;
		
		/// <summary>
		/// Item id or -1. Type 5 models ignore it (see GetProductItem), and only type 6 models can
		/// change it through SetProductItem.
		/// </summary>
		private int productItem_;
		public int productTime_;
		/// <summary>
		/// Item id or -1. For a type 3 model, BuildEnd fills it with the highest-priced eligible
		/// item.
		/// </summary>
		public int saleItem_;
		/// <summary>
		/// Amounts indexed by item id, each kept within 0..99 by AddStock. It is null when the
		/// model's capacity is 0.
		/// </summary>
		public int [] stock_;
		/// <summary>
		/// Sum of neighbour effects computed by UpdateEffectValue; GetSpec(1) adds it to the
		/// model's base spec.
		/// </summary>
		public int additinalValue_;
		public int points_;
		/// <summary>
		/// True while this building waits in map invalidBuildings_. It keeps BuildEnd from queuing
		/// the building twice, and UpdateAroundInfluence clears it.
		/// </summary>
		public bool invalidAroundInfluence_;
		public string name_;
		public bool isNameChange_;
		
		/// <summary>
		/// Profit and the twelve visitor counts are only allocated, saved and loaded for models
		/// with flag 1048576.
		/// </summary>
		public int lastMonthProfit_;
		public int thisMonthProfit_;
		public int [] visitors_;
		
		/// <summary>
		/// Logical bubble: id (-1 for none), elapsed ticks and duration. Update advances the
		/// elapsed count.
		/// </summary>
		public int fukidashiTime_;
		public int fukidashiTimeMax_;
		public int fukidashiNo_;
		
		/// <summary>
		/// Drawn bubble slot, filled when SetFukidashi is called with draw set to true.
		/// </summary>
		public int drawFukidashiTime_;
		public int drawFukidashiTimeMax_;
		public int drawFukidashiNo_;
		/// <summary>
		/// Shared across all buildings; Update adds one each time a logical bubble expires.
		/// </summary>
		public static int fukidashiCount_ = 0;
		
		/// <summary>
		/// Per-kind state. Type 8 uses 3 slots, type 9 uses WOODPARAM_END, model 127 uses 1, model
		/// 128 uses 4 (frame, mode, phase, wait), and type 3 and flag 32768 models use 1.
		/// </summary>
		public int [] param_;
		
		/// <summary>
		/// Cached rows of {Building, JInteger distance}. Null until first computed;
		/// ClearAroundBuildingsCache is the only reset.
		/// </summary>
		private object [][] aroundWorkshop_;
		private object [][] aroundBuildings_;
		
		
		
		//---------------------------------------
		// 初期化関係
		//---------------------------------------
		public Building()
		{
			// Binds to map cell (0,0) whenever a map exists.
			Init(0, 0);
		}
		
		public Building(int xi, int yi)
		{
			// Passing -1 for either coordinate makes a detached building with no map chip. In that
			// case Init returns early, so productItem_ and saleItem_ stay 0 instead of -1.
			Init(xi, yi);
		}
		
		private void Init(int xi, int yi)
		{
			// The shared statics are filled once, on first construction.
			if (apdat_ == null) {
				apdat_ = AppData.GetInstance();
				chipModels_ = apdat_.chipModels_;
			}
			
			if (apdat_.map_ == null || xi == -1 || yi == -1) {
				return;
			}
			// mapchips_ starts as a 1x1 array holding just the anchor; Deserialize replaces it
			// with the full footprint.
			mapchip_ = apdat_.map_.mapchips_[yi][xi];
			mapchips_ = new MapChip [][] {
				new MapChip [] { mapchip_ }};//[yi][xi]
			productItem_ = -1;
			saleItem_ = -1;
			name_ = string.Empty;
		}
		
		/// <summary>
		/// Returns true only on the tick that construction finishes.
		/// </summary>
		public bool Update()
		{
			bool doBuild = false;
			
			// ビルド中のアップデート
			if (buildWait_ > 0) {
				// Type 8 counts down only while param_[TAIKOPARAM_END] is 0, and spreads progress
				// over sprite frames 1..max-1; frame 0 is left for the finished state that
				// BuildEnd sets. Example: buildMaxWait_ 100, buildWait_ 50 and 5 frames give 1 +
				// 50*4/100 = 3.
				if (model_.type_ == 8) {
					if (param_[TAIKOPARAM_END] == 0) {
						if (--buildWait_ <= 0) {
							BuildEnd();
							doBuild = true;
						} else {
							Seb seb = model_.GetSeb();
							int frame = 1 + ((buildMaxWait_ - buildWait_)
								* (seb.GetMaxFrame()-1) / buildMaxWait_);
							if (frame != frame_) {
								SetFrame(frame);
							}
						}
					}
				} else {
					// Other models puff smoke on every footprint chip and play a sound once, when
					// two ticks remain. At zero they finish and show drawn bubble 0 for 20 ticks.
					buildWait_--;
					if (buildWait_ == 2) {
						for (int yi = 0; yi < mapchips_.Length; yi++) {
							for (int xi = 0; xi < mapchips_[yi].Length; xi++) {
								MapChip mapchip = mapchips_[yi][xi];
								apdat_.AddEffectConstructSmoke(
									mapchip.drawX_+30, mapchip.drawY_+15,
									mapchip.GetAltitudeHeight());
							}
						}
						apdat_.PlaySe(17);
					}
					if (buildWait_ <= 0) {
						BuildEnd();
						doBuild = true;
						SetFukidashi(0, 20, true);
					}
				}
				// The map's building list is refreshed on every construction tick, not just at the
				// end.
				apdat_.map_.UpdateBuildingList(this);
			}
			
			
			// 吹き出しのアップデート
			if (fukidashiNo_ != -1) {
				// The check runs before the increment, so a bubble lasts max+1 ticks. With max 2,
				// time reads 0, 1 and then 2, and it expires on the third tick.
				if (fukidashiTime_++ >= fukidashiTimeMax_) {
					fukidashiNo_ = -1;
					fukidashiCount_++;
					apdat_.map_.UpdateBuildingList(this);
				}
			}
			
			// バーガーショップ回転看板のアップデート
			if (model_.id_ == 127) {
				// The counter wraps before overflow. Dividing by 4 makes the frame alternate every
				// four ticks: 0..3 give frame 0 and 4..7 give frame 1.
				param_[0] = (param_[0] + 1) % int.MaxValue;
				SetFrame((param_[0] / 4) % 2);
			}
			
			// 花火屋台のアップデート
			// パラメータ
			// 0 frame
			// 1 mode kiku-0 peoni-1
			// 2 phase wait-0 shot-1
			// 3 wait
			if (model_.id_ == 128) {
				// A wait of 0 means the cycle is uninitialised. It picks a wait of 100 +
				// AppData.Random(100) and starts in mode 0, switching to mode 1 when Random(8)
				// returns 0 or key state 2 is held.
				if (param_[3] == 0) { // 初期化
					param_[3] = 100 + AppData.Random(100);
					param_[2] = 0;
					param_[0] = 0;
					param_[1] = 0;
					if (AppData.Random(8) == 0) {
						param_[1] = 1;
					}
					if (Canvas.GetInstance().CheckKeyState(2)) {
						param_[1] = 1;
					}
				} else {
					// The wait phase counts up to param_[3]. The shot phase launches at tick 39,
					// and at tick 99 it sets the wait back to 0 so the next tick starts a new
					// cycle.
					param_[0]++;
					if (param_[2] == 0) { // 待機
						if (param_[0] >= param_[3]) {
							param_[2] = 1;
							param_[0] = 0;
						}
					} else if (param_[2] == 1) { // 発射
						if (param_[0] == 39) {
							int height = mapchip_.GetAltitudeHeight();
							// The table can be filled after AddElement because the list holds the
							// same array. Slots 4-6 are the start point, slots 7-9 the target, and
							// slot 0 is the mode. Mode 1 starts lower, at height+10, and uses 36
							// in slot 2 instead of 18.
							int [] table = new int[10];
							apdat_.fireworks_.AddElement(table);
							table[0] = param_[1];
							table[3] = int.MaxValue;
							table[4] = mapchip_.drawX_ + 30+1;
							table[5] = mapchip_.drawY_ + 15;
							table[6] = (height+30);
							
							table[7] = table[4];
							table[8] = table[5];
							table[9] = (height+120);
							table[1] = 0;
							table[2] = 18;
							if (param_[1] == 1) {
								table[6] = height+10;
								table[2] = 36;
							}
						}
						if (param_[0] >= 99) {
							param_[3] = 0;
							param_[2] = 0;
							param_[0] = 0;
						}
					}
				}
			}
			
			return doBuild;
		}
		
		public void SetModelId(int id)
		{
			// Keeps the current frame.
			SetModelId(id, frame_);// フレームを受け継ぐ
		}
		
		public void SetModelId(int id, int frame)
		{
			ChipModel model;
			if (id == -1) {
				model = null;
			} else {
				model = apdat_.chipModels_[id];
			}
			// An identical model and frame return here, before buildCount_ is incremented and
			// before bubbles are cleared.
			if (model == model_ && frame == frame_) {
				return;
			}
			
			// Changing to another model discards stock, the product choice and progress; clearing
			// it (id -1) keeps them. Types 8 and 9 keep param_ only from a model of their own type
			// at the same frame, and model 128 only one long enough. Other kinds keep an existing
			// param_.
			if (model_ != model && model != null) {// モデルを入れ替えたので最初から
				if (CheckStockEnable(model)) {
					// Stock is always fresh and zeroed, sized to cover every item id.
					stock_ = new int[apdat_.itemData_.Length];
				} else {
					stock_ = null;
				}
				productItem_ = -1;
				productTime_ = 0;
				
				// 神棚
				if (model.type_ == 8) {
					if (param_ == null || model_ == null || model_.type_ != 8 || frame != frame_) {
						param_ = new int [3];
						param_[TAIKOPARAM_FRAME] = 0;
						param_[TAIKOPARAM_END] = 0;
					}
				}
				
				// 木こり小屋
				if (model.type_ == 9) {
					if (param_ == null || model_ == null || model_.type_ != 9 || frame != frame_) {
						param_ = new int [WOODPARAM_END];
						param_[WOODPARAM_LOGGING] = 0;
						param_[WOODPARAM_STOCK] = 0;
					}
				}
				
				// バーガーショップ回転看板
				if (model.id_ == 127 && param_ == null) {
					param_ = new int [1];
				}
				
				// 花火
				if (model.id_ == 128 && (param_ == null || param_.Length < 4)) {
					param_ = new int [4];
				}
				
				// お店
				if (model.type_ == 3 && param_ == null) {
					param_ = new int[1];
				}
				
				// 都市生活
				if (model.Check(32768) && param_ == null) {
					param_ = new int [1];
				}
				
				// お店
				if (model.Check(1048576)) {
					// Visitor counts restart at twelve zeros on each change to a flag 1048576
					// model.
					visitors_ = new int[12];
				}
			}
			
			// 施設の建設開始・置き換え
			model_ = model;
			frame_ = frame;
			// Every model change drops both pending bubbles.
			fukidashiNo_ = -1;
			drawFukidashiNo_ = -1;
			// With no model there is nothing to build, name or tick.
			if (model_ == null) {
				buildWait_ = 0;
				apdat_.map_.UpdateBuildingList(this);
				return;
			}
			// Counts on every call with a model that passes the early return, including loading,
			// so the number in the name depends on call order.
			model_.buildCount_++;
			
			// ネームを与えて番号を振る
			if (Check(1048576)) {
				// The number comes from the model's buildCount_; only the prefix depends on
				// language.
				if (Language.Japanese()) {
					name_ = "その"+model_.buildCount_;
				} else {
					name_ = "#"+model_.buildCount_;
				}
			}
			
			model = apdat_.ConvertRotateModel(model);
			
			apdat_.map_.UpdateBuildingList(this);
			
			// The offscreen image is rebuilt only during live updates, not while the map is
			// loading.
			if (!apdat_.map_.loading_ && (apdat_.map_.update_)) {
				apdat_.frmGame_.ResetOffscreen();
			}
		}
		
		public void SetFrame(int frame)
		{
			// A redraw is requested only when the frame actually changes and the model has flag 2.
			if (frame_ != frame) {
				if (Check(2)) {
					apdat_.frmGame_.ResetOffscreen();
				}
			}
			frame_ = frame;
		}
		
		/**
			建設終了処理
		*/
		public void BuildEnd()
		{
			BuildEnd(false);
		}
		/// <summary>
		/// skip is passed on to each chip's BuildEnd. The loop walks left and up from the anchor.
		/// Example: a 2x2 model at (10,5) visits (10,5), (9,5), (10,4) and (9,4); a null cell is
		/// handed to Map.Build(0, x, y, true).
		/// </summary>
		public void BuildEnd(bool skip)
		{
			MapChip [][] mapchips = apdat_.map_.mapchips_;
			ChipModel model = model_;
			buildWait_ = 0;
			if (model == null) {
				return;
			}
			int w = model.GetWidthNum(frame_);
			int h = model.GetHeightNum(frame_);
			for (int yi = 0; yi < h; yi++) {
				for (int xi = 0; xi < w; xi++) {
					int x = mapchip_.xi_ - xi;
					int y = mapchip_.yi_ - yi;
					
					if (mapchips[y][x] == null) {
						apdat_.map_.Build(0, x, y, true);
					} else {
						mapchips[y][x].BuildEnd(skip);
					}
				}
			}
			
			// 商売施設なら売り物を設定する
			if (model_.type_ == 3 && saleItem_ == -1) {
				int maxSaleItem = model_.saleItems_[0];
				int maxPrice = int.MinValue;
				for (int i = 0; i < model_.saleItems_.Length; i++) {
					ItemData itemData = apdat_.itemData_[model_.saleItems_[i]];
					if (itemData.state_ == 3 && maxPrice < itemData.price_) {
						maxSaleItem = itemData.id_;
						maxPrice = itemData.price_;
					}
				}
				saleItem_ = maxSaleItem;
			}
			
			// 神棚
			if (model.type_ == 8) {
				// Completion resets per-kind state. This relies on SetModelId having already
				// allocated param_ for these kinds.
				SetFrame(0);
				param_[TAIKOPARAM_FRAME] = 0;
				param_[TAIKOPARAM_END] = 0;
				param_[2] = 0;
			}
			
			// 木こり小屋
			if (model.type_ == 9) {
				param_[WOODPARAM_LOGGING] = 0;
				param_[WOODPARAM_STOCK] = 0;
				param_[WOODPARAM_FRAME] = 0;
			}
			// バーガーショップ回転看板
			if (model.id_ == 127) {
				param_[0] = 0;
			}
			// 花火台
			if (model.id_ == 128) {
				param_[1] = 0;
				param_[0] = 0;
				param_[2] = 0;
				param_[3] = 0;
			}
			
			// Outside loading the building is queued once for an influence recalculation; the flag
			// stops repeated BuildEnd calls from adding duplicates.
			if (!apdat_.map_.loading_) {
				if (!invalidAroundInfluence_) {
					apdat_.map_.invalidBuildings_.AddElement(this);
				}
				invalidAroundInfluence_ = true;
			}
		
			if (!apdat_.map_.loading_ && (apdat_.map_.update_)) {
				apdat_.map_.ChangeMapChip();
			}
			apdat_.map_.UpdateBuildingList(this);
		}
		
		/**
			破壊終了処理
		*/
		public void DestructEnd()
		{
			// Both directions of the human link are cleared. A resident in state 5 goes back to
			// state 0, and a worker in state 2 is sent home.
			if (human_ != null) {
				if (human_.house_ == this) {
					human_.house_ = null;
					if (human_.state_ == 5) {
						human_.ChangeState(0);
					}
				} else if (human_.workshop_ == this) {
					human_.workshop_ = null;
					if (human_.state_ == 2) {
						human_.ReturnHome();
					}
				}
				human_ = null;
			}
			
			// 入っていた人を0にする
			ArrayList2 humans = apdat_.humans_[1];
			// Humans in group 1 who are inside this building lose their queue and script and
			// return to state 0.
			for (int i = 0; i < humans.elementCount; i++) {
				Human human = (Human)humans.elementData[i];
				if (human.visit_ == this) {// 入っている人をクリアする
					human.visit_ = null;
					human.ClearQueue();
					human.ClearScript();
					human.ChangeState(0);
				}
			}
			
			// Every chip finishes its own DestructEnd before any footprint reference is cleared.
			for (int yi = 0; yi < mapchips_.Length; yi++) {
				for (int xi = 0; xi < mapchips_[yi].Length; xi++) {
					mapchips_[yi][xi].DestructEnd();
				}
			}
			
			for (int yi = 0; yi < mapchips_.Length; yi++) {
				for (int xi = 0; xi < mapchips_[yi].Length; xi++) {
					mapchips_[yi][xi] = null;
				}
			}
			mapchips_ = null;
			mapchip_ = null;
			
			// マップチップ建物リストから削除
			apdat_.map_.buildings_.RemoveElement(this);
			apdat_.map_.updateBuildings_.RemoveElement(this);
			
			if (!apdat_.map_.loading_) {
				
				// モデルID建物テーブルから削除
				apdat_.map_.modelTable_[model_.id_].RemoveElement(this);
				
				if (model_.type_ != -1) {
					apdat_.map_.modelTypeTable_[model_.type_].RemoveElement(this);
				}
				
				// キャッシュの削除
				apdat_.map_.ClearCache();
			}
			
			if (!apdat_.map_.loading_ && (apdat_.map_.update_)) {
				apdat_.map_.ChangeMapChip();
			}
			
			Dispose();
		}
		
		public int GetUpkeep()
		{
			return model_.upkeep_;
		}
		
		public int GetDestructCost()
		{
			return model_.removal_;
		}
		
		public bool Check(int flag)
		{
			return ((model_.flag_ & flag) != 0);
		}
		
		public bool IsConstructing()
		{
			return (buildWait_ > 0);
		}
		
		/// <summary>
		/// Field order must match Deserialize exactly. Frame is one byte, the waits are shorts, and
		/// product and sale items are stored as positions in the model's own lists, not as item
		/// ids.
		/// </summary>
		public void Serialize(OutputStream os)
		{
			short id = -1;
			if (model_ != null) {
				id = (short)model_.id_;
			}
			StreamUtil.WriteShort(os, id);
			StreamUtil.WriteByte(os, (sbyte)frame_);
			StreamUtil.WriteShort(os, (short)buildWait_);
			StreamUtil.WriteShort(os, (short)buildMaxWait_);
			if ((model_ != null) && (model_.productItems_.Length > 0)) {
				StreamUtil.WriteByte(os, (sbyte)AppData.Search(model_.productItems_, productItem_));
				StreamUtil.WriteShort(os, (short)productTime_);
			}
			if ((model_ != null) && (model_.saleItems_.Length > 0)) {
				StreamUtil.WriteByte(os, (sbyte)AppData.Search(model_.saleItems_, saleItem_));
			}
			StreamUtil.WriteString(os, (name_ != null) ? name_ : string.Empty);
			if ((model_ != null) && (model_.Check(1048576))) {
				StreamUtil.WriteInt(os, lastMonthProfit_);
				StreamUtil.WriteInt(os, thisMonthProfit_);
				for (int i = 0; i < visitors_.Length; i++) {
					StreamUtil.WriteShort(os, (short)visitors_[i]);
				}
			}
			// Writes the smallest-corner cell, which Deserialize uses as the start of the
			// footprint.
			StreamUtil.WriteShort(os, (short)mapchips_[0][0].xi_);
			StreamUtil.WriteShort(os, (short)mapchips_[0][0].yi_);
			// The worker is written as an index into allHumans_ (-1 for none), or as -2 followed
			// by characterIndex_ for a human missing from that list whose character state is 3.
			if ((human_ != null) && (apdat_.allHumans_.IndexOf(human_) == -1) && (human_.GetCharacter().state_ == 3)) {
				StreamUtil.WriteShort(os, (short)(-2));
				StreamUtil.WriteShort(os, (short)human_.characterIndex_);
			} else {
				StreamUtil.WriteShort(os, (short)apdat_.allHumans_.IndexOf(human_));
			}
			// The per-kind param_ tails follow in the same order Deserialize reads them.
			if (model_.type_ == 8) {
				StreamUtil.WriteInt(os, param_[TAIKOPARAM_FRAME]);
				StreamUtil.WriteByte(os, (sbyte)param_[TAIKOPARAM_END]);
				StreamUtil.WriteByte(os, (sbyte)param_[2]);
			}
			if (model_.type_ == 9) {
				StreamUtil.WriteInt(os, param_[WOODPARAM_LOGGING]);
				StreamUtil.WriteByte(os, (sbyte)param_[WOODPARAM_STOCK]);
				StreamUtil.WriteByte(os, (sbyte)param_[WOODPARAM_FRAME]);
			}
			if (model_.id_ == 127) {
				StreamUtil.WriteInt(os, param_[0]);
			}
			if (model_.id_ == 128) {
				StreamUtil.WriteInt(os, param_[0]);
				StreamUtil.WriteByte(os, (sbyte)param_[1]);
				StreamUtil.WriteByte(os, (sbyte)param_[2]);
				StreamUtil.WriteInt(os, param_[3]);
			}
			if (model_.type_ == 3) {
				StreamUtil.WriteInt(os, param_[0]);
			}
			if (model_.Check(32768)) {
				StreamUtil.WriteInt(os, param_[0]);
			}
			// Stock is written sparsely: a count byte, then an item short and an amount byte for
			// each nonzero slot. The 0..99 clamp keeps amounts within a signed byte. Example:
			// stock {3:5, 7:12} writes 2, 3, 5, 7, 12.
			if (CheckStockEnable()) {
				Vector v = new Vector();
				for (int i = 0; i < stock_.Length; i++) {
					if (stock_[i] > 0) {
						v.AddElement(new int[] {
							i, stock_[i]
						});
					}
				}
				StreamUtil.WriteByte(os, (sbyte)v.Size());
				for (int i = 0; i < v.Size(); i++) {
					int[] table = (int[])v.ElementAt(i);
					StreamUtil.WriteShort(os, (short)table[0]);
					StreamUtil.WriteByte(os, (sbyte)table[1]);
				}
			}
		}
		
		public void Deserialize(InputStream ins, Vector buf)
		{
			int id = StreamUtil.ReadShort(ins);
			frame_ = StreamUtil.ReadByte(ins);
			
			// SetModelId runs before the remaining reads so that param_, stock_ and visitors_ are
			// allocated. It also advances buildCount_, so load order decides the numbers in names.
			SetModelId(id, frame_);
			
			buildWait_ = StreamUtil.ReadShort(ins);
			buildMaxWait_ = StreamUtil.ReadShort(ins);
			if ((model_ != null) && (model_.productItems_.Length > 0)) {
				// A stored position of -1 stays -1; any other value is mapped back to an item id
				// through the model's list.
				productItem_ = StreamUtil.ReadByte(ins);
				productTime_ = StreamUtil.ReadShort(ins);
				if (productItem_ != -1) {
					productItem_ = model_.productItems_[productItem_];
				}
			}
			if ((model_ != null) && (model_.saleItems_.Length > 0)) {
				saleItem_ = StreamUtil.ReadByte(ins);
				if (saleItem_ != -1) {
					saleItem_ = model_.saleItems_[saleItem_];
				}
			}
			name_ = StreamUtil.ReadString(ins);
			if (StringEx.Length(name_) == 0) {
				name_ = string.Empty;
			}
			if ((model_ != null) && (model_.Check(1048576))) {
				lastMonthProfit_ = StreamUtil.ReadInt(ins);
				thisMonthProfit_ = StreamUtil.ReadInt(ins);
				visitors_ = new int[12];
				for (int i = 0; i < visitors_.Length; i++) {
					visitors_[i] = StreamUtil.ReadShort(ins);
				}
			}
			
			int xi = StreamUtil.ReadShort(ins);
			int yi = StreamUtil.ReadShort(ins);
			
			// The model is dereferenced here, so the saved id must not be -1.
			int w = model_.GetWidthNum(frame_);
			int h = model_.GetHeightNum(frame_);
			// The footprint grows from the stored corner toward larger x and y, and each chip is
			// pointed back at this building.
			mapchips_ = JTool.MakeArray<MapChip[][]>(h, w);//[yi][xi]
			for (int i = 0; i < h; i++) {
				for (int j = 0; j < w; j++) {
					mapchips_[i][j] = apdat_.map_.mapchips_[yi+i][xi+j];
					mapchips_[i][j].building_ = this;
				}
			}
			// メインを最後にして左下から
			mapchip_ = mapchips_[mapchips_.Length-1][mapchips_[0].Length-1];
			
			// One entry is appended per building: empty for none, {-2, characterIndex}, or
			// {index}. DeserializeFinal consumes them from the front, so buildings must be
			// finalised in load order.
			int workerIndex = StreamUtil.ReadShort(ins);
			if (workerIndex == -1) {
				buf.AddElement(new int[0]);
			} else if (workerIndex == -2) {
				buf.AddElement(new int[]{-2, StreamUtil.ReadShort(ins)});
			} else {
				buf.AddElement(new int[]{workerIndex});
			}
			
			if (model_.type_ == 8) {
				param_ = new int [3];
				param_[TAIKOPARAM_FRAME] = StreamUtil.ReadInt(ins);
				param_[TAIKOPARAM_END] = StreamUtil.ReadByte(ins);
				param_[2] = StreamUtil.ReadByte(ins);
			}
			
			if (model_.type_ == 9) {
				param_ = new int [WOODPARAM_END];
				param_[WOODPARAM_LOGGING] = StreamUtil.ReadInt(ins);
				param_[WOODPARAM_STOCK] = StreamUtil.ReadByte(ins);
				param_[WOODPARAM_FRAME] = StreamUtil.ReadByte(ins);
			}
			
			// バーガーショップ回転看板
			if (model_.id_ == 127) {
				param_ = new int [1];
				param_[0] = StreamUtil.ReadInt(ins);
			}
			// 祭花火看板
			if (model_.id_ == 128) {
				param_ = new int [4];
				param_[0] = StreamUtil.ReadInt(ins);
				param_[1] = StreamUtil.ReadByte(ins);
				param_[2] = StreamUtil.ReadByte(ins);
				param_[3] = StreamUtil.ReadInt(ins);
			}
			// お店
			if (model_.type_ == 3) {
				param_ = new int [1];
				param_[0] = StreamUtil.ReadInt(ins);
			}
			// 都市観点
			if (model_.Check(32768)) {
				param_ = new int [1];
				param_[0] = StreamUtil.ReadInt(ins);
			}
			// 在庫
			if (CheckStockEnable()) {
				// Amounts land directly in the stock_ array that SetModelId allocated.
				int nz = StreamUtil.ReadByte(ins);
				for (int nt = 0; nt < nz; nt++) {
					int i = StreamUtil.ReadShort(ins);
					stock_[i] = StreamUtil.ReadByte(ins);
				}
			}
			
			// Ground is refreshed only after every field has been restored.
			for (int i = 0; i < mapchips_.Length; i++) {
				for (int j = 0; j < mapchips_[i].Length; j++) {
					mapchips_[i][j].UpdateGround();
				}
			}
		}
		
		public void DeserializeFinal(Vector buf)
		{
			// Consumes the front entry written by Deserialize, then removes it at the end. A -2
			// entry creates a fresh Human from the character index in state 1; any other value
			// indexes allHumans_.
			int[] result = (int[])buf.FirstElement();
			human_ = null;
			if (result.Length > 0 && result[0] != -1) {
				if (result[0] == -2) {
					human_ = new Human(0, result[1]);
					human_.state_ = 1;
				} else {
					human_ = (Human)apdat_.allHumans_.elementData[result[0]];
				}
			}
			buf.RemoveElementAt(0);
		}
		
		public ResourceManager GetResource()
		{
			return apdat_.resChip_[0];
		}
		
		public bool CheckEnable()
		{
			return !IsConstructing();
		}
		
		// rangeは１から始まる
		private static int[] getAroundRect_tmp = new int [4];
		private int[] GetAroundRect(int range)
		{
			return GetAroundRect(model_, mapchip_.xi_, mapchip_.yi_, frame_, range);
		}
		
		/// <summary>
		/// Returns {x, y, w, h} in a shared static array, starting from the anchor, which is the
		/// largest corner. The footprint grows by one cell on each side unless x1 is -1, then by
		/// range-1 more. Example: a 2x2 model at (10,5) gives 8,3,4,4 with range 1 and 7,2,6,6 with
		/// range 2.
		/// </summary>
		public static int[] GetAroundRect(ChipModel model, int x, int y, int frame, int range)
		{
			if (apdat_ == null) {
				apdat_ = AppData.GetInstance();
				chipModels_ = apdat_.chipModels_;
			}
			int w = model.GetWidthNum(frame);
			int h = model.GetHeightNum(frame);
			int x1 = x - (w-1), y1 = y - (h-1);
			if (x1 != -1) {
				x1--;
				y1--;
				w += 2;//0振りだが八方ブロを考慮しているので0番大きくなるのは問題ない（恐らく！）
				h += 2;
			}
			range--;
			getAroundRect_tmp[0] = (x1-range);
			getAroundRect_tmp[1] = (y1-range);
			getAroundRect_tmp[2] = (w + range*2);
			getAroundRect_tmp[3] = (h + range*2);
			return getAroundRect_tmp;
		}
		
		public void SetFukidashi(int id, int time)
		{
			SetFukidashi(id, time, false);
		}
		
		/// <summary>
		/// Expired slots are emptied first, so a new bubble competes against "none". Replacement
		/// happens only when CheckFukidashiPriority allows it.
		/// </summary>
		public void SetFukidashi(int id, int time, bool draw)
		{
			if (drawFukidashiTime_ >= drawFukidashiTimeMax_) {
				drawFukidashiNo_ = -1;
			}
			if (fukidashiTime_ >= fukidashiTimeMax_) {
				fukidashiNo_ = -1;
			}
			
			if (draw) {
				if (apdat_.CheckFukidashiPriority(id, drawFukidashiNo_)) {
					drawFukidashiNo_ = id;
					drawFukidashiTimeMax_ = time;
					drawFukidashiTime_ = 0;
				}
			} else {
				if (apdat_.CheckFukidashiPriority(id, fukidashiNo_)) {
					fukidashiNo_ = id;
					fukidashiTimeMax_ = time;
					fukidashiTime_ = 0;
				}
			}
			
			apdat_.map_.UpdateBuildingList(this);
		}
		
		public int GetHeight()
		{
			// A building under construction reports no height.
			if (IsConstructing()) {
				return 0;
			}
			return model_.height_;
		}
		
		public int[] GetAroundChips()
		{
			return GetAroundChips(1);
		}
		
		public int[] GetAroundChips(int range)
		{
			return GetAroundChips(range, false);
		}
		
		private static int[] getAroundChips_tmp;
		private static bool[][] getAroundChips_check;
		/// <summary>
		/// Returns counts indexed by model id in a shared static array that the next call
		/// overwrites. The cell-visited grid is fixed at 100x100 and is cleared over the map's
		/// extent, so the map must fit inside it.
		/// </summary>
		public int[] GetAroundChips(int range, bool excludeDouble)
		{
			MapChip [][] mapchips = apdat_.map_.mapchips_;
			if (getAroundChips_tmp == null) {
				getAroundChips_tmp = new int [apdat_.chipModels_.Length];
			}
			for (int i = 0; i < getAroundChips_tmp.Length; i++) {
				getAroundChips_tmp[i] = 0;
			}
			if (getAroundChips_check == null) {
				getAroundChips_check = JTool.MakeArray<bool[][]>(100, 100);
			}
			for (int i = 0; i < mapchips.Length; i++) {
				for (int j = 0; j < mapchips[i].Length;j++) {
					getAroundChips_check[i][j] = false;
				}
			}
			int [] rect = GetAroundRect(range);
			Vector excludeDoubleBuildings = null;
			if (excludeDouble) {
				excludeDoubleBuildings = new Vector();
			}
			for (int yi = 0; yi < rect[3]; yi++) {
				for (int xi = 0; xi < rect[2]; xi++) {
					// Only a ring of the rectangle is scanned. With range 1, range/2 is 0 and only
					// the outer border is kept; with range 2 the outer two rows and columns are
					// kept.
					if ((range/2 < yi && yi < rect[3]-range)
						&& (range/2 < xi && xi < rect[2]-range)) {
						continue;
					}
					int x = rect[0]+xi;
					int y = rect[1]+yi;
					if (!apdat_.map_.CheckLot(x, y)) {
						continue;
					}
					if (mapchips[y][x] == null || mapchips[y][x].IsConstructing()) {
						continue;
					}
					// Each map cell is counted at most once per call.
					if (getAroundChips_check[y][x]) {
						continue;
					}
					getAroundChips_check[y][x] = true;
					MapChip mapchip = mapchips[y][x];
					ChipModel model = mapchip.GetModel();
					if (model != null) {
						bool doCount = true;
						
						// With excludeDouble, a building spanning several chips adds its chip's
						// model only the first time it is met.
						if (excludeDouble) {
							Building building = mapchip.GetBuilding();
							if (building != null) {
								if (excludeDoubleBuildings.IndexOf(building) != -1) {
									// 二重カウントを防ぐため建物はカウントしない
									doCount = false;
								} else {
									excludeDoubleBuildings.AddElement(building);
								}
							}
						}
						
						if (doCount) {
							getAroundChips_tmp[model.id_]++;
						}
					}
					Building work = mapchip.GetBuilding();
					if (work != null) {
						// A building whose model differs from its chip's model also counts its own
						// model once.
						if (work.model_ != model) {
							bool doCount = true;
							
							if (excludeDouble) {
								if (excludeDoubleBuildings.IndexOf(work) != -1) {
									// 二重カウントを防ぐため建物はカウントしない
									doCount = false;
								} else {
									excludeDoubleBuildings.AddElement(work);
								}
							}
							
							if (doCount) {
								getAroundChips_tmp[work.model_.id_]++;
							}
						}
					}
					// 地面
					if ((mapchip.CheckSpace())
						&& (mapchip.groundModel_ != -1)) {
						getAroundChips_tmp[mapchip.groundModel_]++;
					}
				}
			}
			return getAroundChips_tmp;
		}
		
		/// <summary>
		/// Gives the weight class for a cell in the scanned ring: outer corners 4, cells beside the
		/// outer corners 3, other outer-edge cells 2, inner-ring corners 1, and all else 0. Example
		/// with 6x6: (0,0)=4, (1,0)=3, (2,0)=2, (1,1)=1, (2,1)=0.
		/// </summary>
		public static int GetAttractionEffectPower(int x, int y, int w, int h)
		{
			// 四方の領域
			if (y == 0 || y == h-1) {
				if (x == 0 || x == w-1) {
					return 4;
				}
				if (x == 1 || x == w-2) {
					return 3;
				}
				return 2;
			} else if (x == 0 || x == w-1) {
				if (y == 1 || y == h-2) {
					return 3;
				}
				return 2;
			}
			
			if (y == 1 || y == h-2) {
				if (x == 1 || x == w-2) {
					return 1;
				}
				return 0;
			}
			if (x == 1 || x == w-2) {
				return 0;
			}
			return 0;
		}
		
		public void UpdateAroundInfluence(bool show)
		{
			// Leaves the queue even when no recalculation follows. Only buildings still in
			// buildings_ are recalculated.
			invalidAroundInfluence_ = false;	// 汚れを消去
			if (apdat_.map_ == null) {
				return;
			}
			apdat_.map_.invalidBuildings_.RemoveElement(this);
			if (apdat_.map_.buildings_.IndexOf(this) != -1) {
				UpdateEffectValue(show);		// 検索
			}
		}
		
		/// <summary>
		/// Drops references only; the building must not be used afterwards, because model_ becomes
		/// null.
		/// </summary>
		public void Dispose()
		{
			model_ = null;
			mapchip_ = null;
			stock_ = null;
			
			if (mapchips_ != null) {
				for (int i = 0; i < mapchips_.Length; i++) {
					for (int j = 0; j < mapchips_[i].Length; j++) {
						mapchips_[i][j] = null;
					}
					mapchips_[i] = null;
				}
			}
			mapchips_ = null;
			human_ = null;
		}
		
		public string GetName()
		{
			string name = name_;
			// The numbered name_ is shown only after it has been renamed; otherwise the model's
			// name is used.
			if (!isNameChange_) {
				name = model_.name_;
			}
			return name;
		}
		
		// アップデート関数を呼ぶ必要のあるオブジェクトならtrue
		public bool IsUpdatePossible()
		{
			if (buildWait_ > 0) {
				return true;
			}
			if (fukidashiNo_ != -1 || drawFukidashiNo_ != -1) {
				return true;
			}
			if (mapchip_ == null || model_ == null) {
				return false;
			}
			if (model_.id_ == 127 || model_.id_ == 128) {
				return true;
			}
			return false;
		}
		
		public int GetWidthNum()
		{
			return model_.GetWidthNum(frame_);
		}
		
		public int GetHeightNum()
		{
			return model_.GetHeightNum(frame_);
		}
		
		public int GetRotateDirect()
		{
			return model_.GetRotateDirect(frame_);
		}
		
		public bool CheckDestruction()
		{
			return model_.CheckDestruction();
		}
		
		public int GetStockTotal()
		{
			// Types 2 and 5 total every item. Type 3 counts only its sale item, and other types
			// only their product item.
			if (!CheckStockEnable()) {
				return 0;
			}
			int total = 0;
			if (model_.type_ == 2) {
				total = AppData.Sum(stock_);
			} else if (model_.type_ == 3) {
				if (saleItem_ != -1) {
					total = stock_[saleItem_];
				}
			} else if (model_.type_ == 5) {
				total = AppData.Sum(stock_);
			} else {
				if (GetProductItem() != -1) {
					total = stock_[GetProductItem()];
				}
			}
			return total;
		}
		
		public int GetStockMax()
		{
			return (model_ == null) ? 0 : model_.capacity_;
		}
		
		public int GetStockSpace()
		{
			return AppData.ClampMin(GetStockMax() - GetStockTotal(), 0);
		}
		
		public int GetProductTimeMax()
		{
			return GetProductTimeMax(GetProductItem());
		}
		public int GetProductTimeMax(int item)
		{
			if (item == -1 || model_ == null) {
				return 0;
			}
			ItemData idat = apdat_.itemData_[item];
			return idat.productTime_;
		}
		
		public void AddStock(int item, int num)
		{
			// Every change is clamped to 0..99. Models 103 and 104 then show how full they are:
			// frame 0 when empty, otherwise Graph.Easing over frames 1..max by total against
			// capacity. The sprite is found with seb_ split by 1000, so 2015 selects
			// resChip_[2].seb[15].
			stock_[item] = AppData.Clamp(stock_[item] + num, 0, 99);
			if (model_.id_ == 103 || model_.id_ == 104) {
				int frame = 0;
				int maxframe = (apdat_.resChip_[model_.seb_/1000].seb[model_.seb_%1000].GetMaxFrame() - 1);
				int total = GetStockTotal();
				if (total > 0) {
					frame = Graph.Easing(1, maxframe, GetStockMax(), total, 0);
				}
				if (frame_ != frame) {
					SetFrame(frame);
				}
			}
		}
		
		public void SubStock(int item, int num)
		{
			AddStock(item, -num);
		}
		
		public bool CheckStockEnable()
		{
			return CheckStockEnable(model_);
		}
		public bool CheckStockEnable(ChipModel model)
		{
			return (model != null && model.capacity_ > 0);
		}
		
		public int GetCharge()
		{
			if (model_ == null || saleItem_ == -1) {
				return 0;
			}
			return apdat_.itemData_[saleItem_].price_;
		}
		
		public object [][] GetAroundWorkshop()
		{
			if (aroundWorkshop_ != null) {
				return aroundWorkshop_;
			}
			
			MapChip mapchip = this.mapchip_;
			// Lists finished flag 32768 buildings reachable on the route map built with limit 10.
			// Distance is the nearest node's cost divided by 10, and the result stays cached until
			// cleared.
			RouteNode [][] routeMap = apdat_.map_.GetRouteMapDFS(mapchip.xi_, mapchip.yi_, 10, null);
			Vector buildings = new Vector();
			for (int i = 0; i < apdat_.map_.buildings_.Size(); i++) {
				Building building = (Building)apdat_.map_.buildings_.ElementAt(i);
				if (building.IsConstructing() || !building.Check(32768)) {
					continue;
				}
				MapChip target = apdat_.GetLowestMapChip(routeMap, building.mapchip_.xi_, building.mapchip_.yi_);
				if (target == null) {
					continue;
				}
				RouteNode node = apdat_.GetNearNeighborNode(routeMap, target.xi_, target.yi_, 0);
				if (node == null) {
					continue;
				}
				int dist = node.cost_ / 10;
				buildings.AddElement(new object [] {building, new java.lang.JInteger(dist)});
			}
			aroundWorkshop_ = new object [buildings.Size()][];
			for (int i = 0; i < aroundWorkshop_.Length; i++) {
				aroundWorkshop_[i] = (object [])buildings.ElementAt(i);
			}
			
			return aroundWorkshop_;
		}
		
		public object [][] GetAroundBuildings()
		{
			if (aroundBuildings_ != null) {
				return aroundBuildings_;
			}
			
			MapChip mapchip = this.mapchip_;
			// Like GetAroundWorkshop but with limit 21. Type 8 buildings count even while under
			// construction, and only buildings on territory whose state_ is 2 are kept.
			RouteNode [][] routeMap = apdat_.map_.GetRouteMapDFS(mapchip.xi_, mapchip.yi_, 21, null);
			Vector buildings = new Vector();
			for (int i = 0; i < apdat_.map_.buildings_.Size(); i++) {
				Building building = (Building)apdat_.map_.buildings_.ElementAt(i);
				if (building.model_.type_ != 8 && building.IsConstructing()) {
					continue;
				}
				if (!(building.mapchip_.territory_ != -1 && (apdat_.territoryData_[building.mapchip_.territory_].state_ == 2))) {
					continue;
				}
				MapChip target = apdat_.GetLowestMapChip(routeMap, building.mapchip_.xi_, building.mapchip_.yi_);
				if (target == null) {
					continue;
				}
				RouteNode node = apdat_.GetNearNeighborNode(routeMap, target.xi_, target.yi_, 0);
				if (node == null) {
					continue;
				}
				int dist = node.cost_ / 10;
				buildings.AddElement(new object [] {building, new java.lang.JInteger(dist)});
			}
			aroundBuildings_ = new object [buildings.Size()][];
			for (int i = 0; i < aroundBuildings_.Length; i++) {
				aroundBuildings_[i] = (object [])buildings.ElementAt(i);
			}
			return aroundBuildings_;
		}
		
		
		public int GetProductItem()
		{
			// Type 5 is fixed to its first product item.
			if (model_.type_ == 5) {
				return model_.productItems_[0];
			}
			return productItem_;
		}
		
		public void SetProductItem(int item)
		{
			// Any type resets progress, but only type 6 stores the new item.
			if (model_.type_ == 6) {
				productItem_ = item;
			}
			productTime_ = 0;
		}
		
		public int GetSpec(int spec)
		{
			// 0=スキル/1=素質による効果率
			if (spec == 0) {
				// Spec 0 selects which effect the model has, and spec 1 is its strength, raised by
				// the neighbour bonus.
				return model_.GetSpec(spec);
			}
			// 1=スペック/0にだけある
			if (spec == 1) {
				return model_.GetSpec(spec) + additinalValue_;
			}
			return 0;
		}
		
		public int GetProductSpeedRatio()
		{
			return GetProductSpeedRatio(0);
		}
		public int GetProductSpeedRatio(int work)
		{
			// 効果率
			int effect = GetSpec(0);
			// スペック
			int spec = GetSpec(1);
			// Speed changes only for effect 1. A work value over 10 adds (work-10)/2, and above 30
			// the excess is halved: work 50 adds 20, work 90 adds 30+5=35. The ratio is spec*10,
			// never below 50, so spec 28 gives 280.
			if (effect != 1) {
				return 100;
			}
			if (work > 0) {
				// 10～14  10分でボーナス無し、30分で５、50分で10、90分で20。
				work = AppData.ClampMin((work - 10) / 2, 0);
				if (work > 30) {
					work = 30 + (work - 30) / 2;
				}
				spec += work;
			}
			
			int ratio = AppData.ClampMin(spec * 100 / 10, 50);
			return ratio;
		}
		
		public int GetHeal()
		{
			// 効果率
			int effect = GetSpec(0);
			// スペック
			int spec = GetSpec(1);
			// Effect 0 heals 5 + spec/2, so spec 10 gives 10; other effects heal a flat 5.
			if (effect != 0) {
				return 5;
			}
			return 5 + spec / 2;			// 5～20
		}
		
		public int GetPurchaseNum(Character chara)
		{
			// 生産施設はbring_*100されているので直す
			if (model_.productItems_.Length > 0) {
				// Producing models return capacity scaled by 100.
				return (model_.capacity_ * 100);
			}
			
			// 取り扱い量
			// 効果率
			int effect = GetSpec(0);
			// スペック
			int spec = GetSpec(1);
			if (effect != 2) {
				return 100;
			}
			// Effect 2 yields 200 + 2*spec, capped at 400 from spec 100; spec 30 gives 260.
			int ratio = AppData.ClampMax(200 + spec*100/50, 200*2);
			return ratio;
		}
		
		public int GetPurchaseRatio()
		{
			return 100;
		}
		
		public int UpdateEffectValue(bool show)
		{
			MapChip [][] mapchips = apdat_.map_.mapchips_;
			ChipModel model = model_;
			int previousValue = additinalValue_;
			additinalValue_ = 0;
			
			// Construction, type 7 and a spec_[0] of -1 all give no bonus. additinalValue_ is
			// still reset to 0 first.
			if (buildWait_ > 0 || model_.type_ == 7 || model.spec_[0] == -1) {
				return additinalValue_;
			}
			
			int [] rect = this.GetAroundRect(AROUND_RANGE);
			for (int yi = 0; yi < rect[3]; yi++) {
				for (int xi = 0; xi < rect[2]; xi++) {
					// The scan covers the two-cell ring, matching AROUND_RANGE.
					if ((1 < yi && yi < rect[3]-2)
						&& (1 < xi && xi < rect[2]-2)) {
						continue;
					}
					int x = rect[0]+xi;
					int y = rect[1]+yi;
					if (!apdat_.map_.CheckLot(x, y)) {
						continue;
					}
					if (mapchips[y][x] == null || mapchips[y][x].IsConstructing()) {
						continue;
					}
					MapChip mapchip = mapchips[y][x];
					ChipModel model2 = mapchip.GetModel();
					int effect = 0;
					
					if (model2 != null) {
						effect = model2.GetAroundEffect(model_.id_);
					}
					if (effect > 0) {
						// Each effect is divided by the cell's weight class, using integer
						// division. Example: an effect of 25 at an outer corner is divided by 10
						// and adds 2.
						int power = GetAttractionEffectPower(xi, yi, rect[2], rect[3]);
						if (power == 0) {
							effect /= 1;
						} else if (power == 1) {
							effect /= 2;
						} else if (power == 2) {
							effect /= 4;
						} else if (power == 3) {
							effect /= 8;
						} else if (power == 4) {
							effect /= 10;
						}
						additinalValue_ += effect;
					}
				}
			}
			
			
			// Old and new totals are compared after clamping at 0, so a change below zero shows no
			// bubble.
			int oldValue = AppData.ClampMin(model.spec_[1] + previousValue, 0);
			int newValue = AppData.ClampMin(model.spec_[1] + additinalValue_, 0);
			// 影響が出たら吹き出しを出す
			if (show && oldValue != newValue) {
				int spec = model.spec_[0];
				int drawFukidashiID = 0;
				// The bubble id is 9, 11 or 13 by effect kind, plus 1 when the value dropped, and
				// is drawn for 25 ticks.
				if (spec == 0) {
					drawFukidashiID = 9;
				}
				if (spec == 1) {
					drawFukidashiID = 11;
				}
				if (spec == 2) {
					drawFukidashiID = 13;
				}
				
				if (oldValue > newValue) {
					drawFukidashiID++;
				}
				SetFukidashi(drawFukidashiID, 25, true);
			}
			return additinalValue_;
		}
		
		/**
			影響のある建物をリスト化して返す。
			@return Vector(int) 3 : xi, yi, additionalValue
		*/
		public java.util.Vector GetEffectValueList()
		{
			MapChip [][] mapchips = apdat_.map_.mapchips_;
			ChipModel model = model_;
			
			if (buildWait_ > 0 || model_.type_ == 7 || model.spec_[0] == -1) {
				return null;
			}
			
			java.util.Vector ret = new java.util.Vector();
			
			int [] rect = this.GetAroundRect(AROUND_RANGE);
			for (int yi = 0; yi < rect[3]; yi++) {
				for (int xi = 0; xi < rect[2]; xi++) {
					if ((1 < yi && yi < rect[3]-2)
						&& (1 < xi && xi < rect[2]-2)) {
						continue;
					}
					int x = rect[0]+xi;
					int y = rect[1]+yi;
					if (!apdat_.map_.CheckLot(x, y)) {
						continue;
					}
					if (mapchips[y][x] == null || mapchips[y][x].IsConstructing()) {
						continue;
					}
					MapChip mapchip = mapchips[y][x];
					ChipModel model2 = mapchip.GetModel();
					int effect = 0;
					
					if (model2 != null) {
						effect = model2.GetAroundEffect(model_.id_);
					}
					if (effect > 0) {
						int power = GetAttractionEffectPower(xi, yi, rect[2], rect[3]);
						if (power == 0) {
							effect /= 1;
						} else if (power == 1) {
							effect /= 2;
						} else if (power == 2) {
							effect /= 4;
						} else if (power == 3) {
							effect /= 8;
						} else if (power == 4) {
							effect /= 10;
						}
						if (effect != 0) {
							ret.AddElement(new int[] {mapchip.xi_, mapchip.yi_, effect});
						}
					}
				}
			}
			return ret;
		}
		
		public TerritoryData GetTerritoryData()
		{
			// Returns null for a detached or disposed building.
			if (mapchip_ == null) {
				return null;
			}
			return mapchip_.GetTerritoryData();
		}
		
		public void ClearAroundBuildingsCache()
		{
			aroundWorkshop_ = null;
			aroundBuildings_ = null;
		}
		
		public int GetVisitorNum()
		{
			// visitors_ exists only for flag 1048576 models.
			return AppData.Sum(visitors_);
		}
	}
}
