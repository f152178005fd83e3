/*
 * Runs the village screen: each Update either handles the dialog that just closed, opens the menu
 * on soft label 3, or moves the cursor and calls Tick. Tick advances the save's frame counter;
 * every 150 frames NextWeek runs delayed events, and every fourth week charges each building's
 * upkeep and turns the month and year. Command acts on the closed menu or build list through the
 * shared AppData map and save. Draw paints the cached ground image, which stays until
 * ResetOffscreen clears it, then buildings, bubbles, smoke, shells and the status text.
 */
using bririlin.unity.graph;
using bririlin.unity.ui;
using bririlin.unity.util;
using game;
using main;

namespace form
{
	/// <summary>The village: time passes, buildings tick, the player builds, tears down and
	/// saves from the menu. The map is drawn to an off-screen image that ResetOffscreen renews.</summary>
	public class GameForm : MyFormBase
	{
		public const int MAP_Y = 40;
		/// <summary>
		/// With four weeks a month, one month is 600 frames and one year 7200.
		/// </summary>
		public const int FRAMES_PER_WEEK = 150;
		public const int FIREWORK_BURST = 30;
		public static readonly string[] MENU_ITEMS = { "建てる", "壊す", "セーブ", "中断", "合戦" };

		private int cursorX_;
		private int cursorY_;
		private Graphics offscreen_;
		private int[] buildList_;

		public GameForm() : base(2)
		{
		}

		public override bool Init()
		{
			apdat_.map_.update_ = true;
			// The cursor starts at the map's centre, with the width taken from row 0; a 20-column
			// map starts at x 10.
			cursorX_ = apdat_.map_.mapchips_[0].Length / 2;
			cursorY_ = apdat_.map_.mapchips_.Length / 2;
			SetSoftLabel(3, 0);
			return true;
		}

		public override bool Resume()
		{
			app_.ResetOrientation();
			SetSoftLabel(3, 0);
			return true;
		}

		public override bool Finish()
		{
			apdat_.map_.update_ = false;
			return true;
		}

		public void ResetOffscreen()
		{
			offscreen_ = null;
		}

		public override bool Update()
		{
			if (dialog_ != null)
			{
				SubForm dialog = dialog_;
				// dialog_ is cleared before Command runs, so a result is handled once and Command
				// can set a new dialog_ for the build list.
				dialog_ = null;
				return dialog.result_ == -1 || Command(dialog);
			}
			if (apdat_.IsPushSoftLabel(3))
			{
				dialog_ = new SubForm(SubForm.TYPE_MENU, 10, 40);
				dialog_.items_ = MENU_ITEMS;
				return Push(dialog_);
			}
			MapChip[][] chips = apdat_.map_.mapchips_;
			if (canvas_.CheckKeyRepeat(Canvas.KEY_LEFT))
			{
				cursorX_ = AppData.ClampMin(cursorX_ - 1, 0);
			}
			if (canvas_.CheckKeyRepeat(Canvas.KEY_RIGHT))
			{
				// Every row is taken to be as wide as row 0.
				cursorX_ = AppData.ClampMax(cursorX_ + 1, chips[0].Length - 1);
			}
			if (canvas_.CheckKeyRepeat(Canvas.KEY_UP))
			{
				cursorY_ = AppData.ClampMin(cursorY_ - 1, 0);
			}
			if (canvas_.CheckKeyRepeat(Canvas.KEY_DOWN))
			{
				cursorY_ = AppData.ClampMax(cursorY_ + 1, chips.Length - 1);
			}
			// In a frame that handles or opens a dialog, Update returns before this, so time does
			// not advance in that frame.
			Tick();
			return true;
		}

		/// <summary>Acts on the menu or build list the player closed.</summary>
		private bool Command(SubForm dialog)
		{
			GameMap map = apdat_.map_;
			// Read before the switch; only the tear-down case uses it.
			Building building = map.mapchips_[cursorY_][cursorX_].GetBuilding();
			if (dialog.type_ == SubForm.TYPE_FACILITY_LIST)
			{
				// The result indexes buildList_, which GetBuildList filled in the same order as
				// the names shown.
				int model = buildList_[dialog.result_];
				if (!map.CheckBuildSpace(apdat_.chipModels_[model], cursorX_, cursorY_))
				{
					return Push(SubForm.MakeDialog("ここには建てられません"));
				}
				// The cursor chip becomes the bottom-right chip; finish is false, so construction
				// starts with its full wait.
				map.Build(model, cursorX_, cursorY_, false);
				return true;
			}
			switch (dialog.result_)
			{
			case 0:
				dialog_ = new SubForm(SubForm.TYPE_FACILITY_LIST);
				dialog_.items_ = GetBuildList();
				return Push(dialog_);
			case 1:
				if (building == null || !building.CheckDestruction())
				{
					return Push(SubForm.MakeDialog("壊せる建物がありません"));
				}
				apdat_.save_.ints[AppData.SAVEI_MONEY] -= building.GetDestructCost();
				building.DestructEnd();
				return true;
			case 2:
				apdat_.SaveGame(false);
				return Push(SubForm.MakeDialog("セーブしました"));
			case 3:
				// Unlike case 2, this passes true to SaveGame and then goes back to the title.
				apdat_.SaveGame(true);
				return formMan_.ChangeCurrentForm(new TitleForm(), false);
			// Result 4 and any other value open the battle.
			default:
				return Push(new ActionForm());
			}
		}

		/// <summary>Names of the models the player may build; buildList_ keeps their ids.</summary>
		private string[] GetBuildList()
		{
			FastVector ids = new FastVector();
			foreach (data.ChipModel model in apdat_.chipModels_)
			{
				// Null slots and plain ground models (type -1) are skipped, so only building
				// models are listed.
				if (model != null && model.type_ != -1)
				{
					ids.AddElement(model);
				}
			}
			buildList_ = new int[ids.elementCount];
			string[] names = new string[ids.elementCount];
			for (int i = 0; i < names.Length; i++)
			{
				buildList_[i] = ((data.ChipModel)ids.elementData[i]).id_;
				names[i] = ((data.ChipModel)ids.elementData[i]).name_;
			}
			return names;
		}

		/// <summary>One tick: the date, the buildings that need Update, the influence of the
		/// buildings queued for it, smoke, shells and delayed events.</summary>
		public void Tick()
		{
			int[] ints = apdat_.save_.ints;
			// The frame counter lives in the save and runs 0 to 149.
			if (++ints[AppData.SAVEI_FRAME] >= FRAMES_PER_WEEK)
			{
				ints[AppData.SAVEI_FRAME] = 0;
				NextWeek(ints);
			}
			GameMap map = apdat_.map_;
			// A copy is walked because Update and UpdateBuildingList can change the list; the walk
			// stops at the first empty slot.
			object[] buildings = (object[])map.updateBuildings_.elementData.Clone();
			for (int i = 0; i < buildings.Length && buildings[i] != null; i++)
			{
				Building building = (Building)buildings[i];
				if (building.IsUpdatePossible())
				{
					building.Update();
				}
				// The drawn bubble lasts its time.
				if (building.drawFukidashiNo_ != -1 && ++building.drawFukidashiTime_ >= building.drawFukidashiTimeMax_)
				{
					building.drawFukidashiNo_ = -1;
					// When the bubble ends, the building may leave the update list if nothing else
					// needs Update.
					map.UpdateBuildingList(building);
				}
			}
			// The loop ends only if each UpdateAroundInfluence call takes its building off the
			// queue.
			while (map.invalidBuildings_.elementCount > 0)
			{
				((Building)map.invalidBuildings_.elementData[0]).UpdateAroundInfluence(true);
			}
			FastVector effects = apdat_.effects_;
			// Walked backwards so removing an entry does not skip the next; index 3 is the
			// effect's frame, also its drawn image.
			for (int i = effects.elementCount - 1; i >= 0; i--)
			{
				if (++((int[])effects.elementData[i])[3] >= AppData.SMOKE_FRAMES)
				{
					effects.RemoveElementAt(i);
				}
			}
			MoveFireworks();
		}

		/// <summary>A week passes: delayed events count down and run; a new month pays the upkeep.</summary>
		private void NextWeek(int[] ints)
		{
			FastVector events = apdat_.delayEvents_;
			for (int i = events.elementCount - 1; i >= 0; i--)
			{
				DelayEvent e = (DelayEvent)events.elementData[i];
				// Events an ExecEvent call appends sit beyond i and are not counted down until the
				// next week.
				if (--e.wait_ <= 0)
				{
					events.RemoveElementAt(i);
					apdat_.ExecEvent(e.delayId_, e.args_, null);
				}
			}
			// The week runs 0 to 3; the fourth increment wraps it and starts a month.
			if (++ints[AppData.SAVEI_WEEK] < 4)
			{
				return;
			}
			ints[AppData.SAVEI_WEEK] = 0;
			for (int i = 0; i < apdat_.map_.buildings_.Size(); i++)
			{
				// Upkeep is charged once a month for each building in buildings_.
				ints[AppData.SAVEI_MONEY] -= ((Building)apdat_.map_.buildings_.ElementAt(i)).GetUpkeep();
			}
			// Months are stored 0 to 11 and shown one higher.
			if (++ints[AppData.SAVEI_MONTH] >= 12)
			{
				ints[AppData.SAVEI_MONTH] = 0;
				ints[AppData.SAVEI_YEAR]++;
			}
		}

		/// <summary>A shell {mode, frame, rise frames, burst frame, x, y, h, top x, top y, top h}
		/// rises over its rise frames, then bursts for FIREWORK_BURST frames.</summary>
		private void MoveFireworks()
		{
			FastVector shells = apdat_.fireworks_;
			for (int i = shells.elementCount - 1; i >= 0; i--)
			{
				int[] shell = (int[])shells.elementData[i];
				// On the frame that reaches the rise frames, that frame is kept as the burst
				// frame; with 40 rise frames the shell bursts at 40 and is removed at 70.
				if (++shell[1] == shell[2])
				{
					shell[3] = shell[1];
				}
				if (shell[1] - shell[3] >= FIREWORK_BURST)
				{
					shells.RemoveElementAt(i);
				}
			}
		}

		public override void Draw(Graphics g)
		{
			// A battle covers the whole screen.
			if (formMan_.GetTopForm() is ActionForm)
			{
				return;
			}
			GameMap map = apdat_.map_;
			// The ground is painted only when the cache is empty, after construction or
			// ResetOffscreen.
			if (offscreen_ == null)
			{
				offscreen_ = new Graphics();
				foreach (MapChip[] row in map.mapchips_)
				{
					foreach (MapChip chip in row)
					{
						if (chip.groundModel_ != -1)
						{
							apdat_.chipModels_[chip.groundModel_].GetSeb().Draw(offscreen_, chip.drawX_, chip.drawY_, null);
						}
					}
				}
			}
			g.DrawImage(offscreen_, 0, MAP_Y);
			for (int i = 0; i < map.buildings_.Size(); i++)
			{
				Building b = (Building)map.buildings_.ElementAt(i);
				b.model_.GetSeb().Draw(g, b.mapchip_.drawX_, MAP_Y + b.mapchip_.drawY_, null, b.frame_);
				if (b.drawFukidashiNo_ != -1)
				{
					apdat_.resCom_.DrawSeb(g, b.mapchip_.drawX_, MAP_Y + b.mapchip_.drawY_ - Building.FUKIDASHI_HEIGHT, 30, b.drawFukidashiNo_);
				}
			}
			for (int i = 0; i < apdat_.effects_.elementCount; i++)
			{
				int[] e = (int[])apdat_.effects_.elementData[i];
				apdat_.resCom_.DrawSeb(g, e[0], MAP_Y + e[1] - e[2], 50, e[3]);
			}
			for (int i = 0; i < apdat_.fireworks_.elementCount; i++)
			{
				int[] s = (int[])apdat_.fireworks_.elementData[i];
				// The height follows the rise from s[6] to s[9] over s[2] frames at the current
				// frame s[1].
				int h = Graph.Easing(s[6], s[9], s[2], s[1], 80);
				// Image 0 while rising, then one more each frame after the burst: burst at 40,
				// frame 45 gives 6.
				apdat_.resCom_.DrawSeb(g, s[7], MAP_Y + s[8] - h, 40 + s[0], s[1] < s[3] ? 0 : 1 + s[1] - s[3]);
			}
			int[] ints = apdat_.save_.ints;
			g.SetColor(0, 0, 0);
			g.DrawString(apdat_.save_.strs[AppData.SAVES_PLACE] + " " + apdat_.save_.strs[AppData.SAVES_FAMILY] + "家", 4, 4);
			// Zero-based counters are shown one higher, so year 0, month 0, week 0 reads 1年1月1週.
			g.DrawString(LT("<0>年<1>月<2>週", (ints[AppData.SAVEI_YEAR] + 1) + "\t" + (ints[AppData.SAVEI_MONTH] + 1) + "\t" + (ints[AppData.SAVEI_WEEK] + 1)), 4, 20);
			g.DrawString(YEN(ints[AppData.SAVEI_MONEY]), 236, 20, Graphics.RIGHT);
			MapChip cursor = map.mapchips_[cursorY_][cursorX_];
			apdat_.resCom_.DrawSeb(g, cursor.drawX_, MAP_Y + cursor.drawY_, 10, 0);
			Building building = cursor.GetBuilding();
			// An empty chip shows its ground model's name; a building adds its construction wait
			// or its bubble number.
			string state = building == null ? apdat_.chipModels_[cursor.groundModel_].name_
				: building.GetName() + (building.IsConstructing() ? " 建設中 " + building.buildWait_
				: building.drawFukidashiNo_ != -1 ? " 吹き出し" + building.drawFukidashiNo_ : string.Empty);
			g.DrawString("(" + cursorX_ + "," + cursorY_ + ") " + state, 4, 300);
		}
	}
}
