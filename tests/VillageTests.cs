/*
 * Plays a new village started through Village.Start and checks buildings, time, construction,
 * tear-down, neighbour effects, shop and field numbers, model changes, and saving and loading.
 * VillageTests drives the game through the village menu with key presses. VillageRuleTests calls
 * GameMap and Building directly on the same starting village. SaveTests saves, starts a new Main
 * over the same save directory with Host.Start(true) and compares a text description of every
 * building and save value. Every test reads the shared AppData instance.
 */
using System.Linq;
using bririlin.unity.form;
using bririlin.unity.io;
using bririlin.unity.ui;
using bririlin.unity.util;
using form;
using game;
using main;
using Xunit;

public class VillageTests
{
	static readonly int OK = Canvas.KEY_SELECT, DOWN = Canvas.KEY_DOWN, RIGHT = Canvas.KEY_RIGHT, MENU = Canvas.KEY_SOFT1;
	static AppData Apdat => AppData.GetInstance();

	/// <summary>Opens the village menu, picks a row, and for the build list a model.</summary>
	static void Menu(Main main, int row, int model = -1)
	{
		Host.Press(main, MENU);
		for (int i = 0; i < row; i++)
		{
			Host.Press(main, DOWN);
		}
		Host.Press(main, OK);
		for (int i = 0; i < model; i++)
		{
			Host.Press(main, DOWN);
		}
		if (model >= 0)
		{
			Host.Press(main, OK);
		}
	}

	[Fact]
	public void NewGameBuildsTheVillage()
	{
		Main main = Village.Start();
		Assert.IsType<GameForm>(FormManager.GetInstance().GetTopForm());
		// A new game has five buildings. The house spans (3,3) to (4,4) as a single object, and
		// the second human is character 1, working at the shop at (8,4).
		Assert.Equal(5, Apdat.map_.buildings_.Size());
		Building house = Village.At(4, 4);
		Assert.Same(house, Village.At(3, 3));
		Assert.Equal(2, Apdat.allHumans_.elementCount);
		Assert.Equal(1, ((Human)Apdat.allHumans_.elementData[1]).characterIndex_);
		Assert.Same(Village.At(8, 4), ((Human)Apdat.allHumans_.elementData[1]).workshop_);
		string text = Host.Text(main);
		Assert.Contains("雪隠れの里 服部家", text);
		Assert.Contains("1年1月1週", text);
		Assert.Contains("5,000円", text);
		// 戻る must be absent, so no slot window is left open.
		Assert.DoesNotContain("戻る", text);
	}

	[Fact]
	public void TimeConstructionSignAndFireworks()
	{
		Main main = Village.Start();
		// FRAMES_PER_WEEK frames move the calendar on by one week.
		Host.Wait(main, GameForm.FRAMES_PER_WEEK);
		Assert.Contains("1年1月2週", Host.Text(main));
		// RIGHT moves the cursor one chip; model 5 of the build list then puts a well at (7,6).
		Host.Press(main, RIGHT);
		Menu(main, 0, 5);
		Building well = Village.At(7, 6);
		Assert.Contains("(7,6) 井戸 建設中", Host.Text(main));
		// Two frames before buildWait_ runs out, one effect is running and sound 17 plays on
		// channel 1.
		Host.Wait(main, well.buildWait_ - 2);
		Assert.Equal(1, Apdat.effects_.elementCount);
		Assert.Equal(17, SoundPlayer.GetInstance().playing_[1]);
		// Two more frames end construction, and the well shows speech bubble 0.
		Host.Wait(main, 2);
		Assert.Contains("(7,6) 井戸 吹き出し0", Host.Text(main));
		// 20 frames later the bubble is gone (-1) and the well has left the list of buildings
		// updated each frame.
		Host.Wait(main, 20);
		Assert.Equal(-1, well.drawFukidashiNo_);
		Assert.DoesNotContain(well, Apdat.map_.updateBuildings_.elementData);
		// The sign at (6,6) animates: its frame_ changes within 4 frames.
		Building sign = Village.At(6, 6);
		int frame = sign.frame_;
		Host.Wait(main, 4);
		Assert.NotEqual(frame, sign.frame_);
		int shells = 0;
		// Waits up to 300 frames for exactly one shell; 70 frames later no fireworks remain.
		for (int i = 0; i < 300 && shells == 0; i++)
		{
			main.Update();
			shells = Apdat.fireworks_.elementCount;
		}
		Assert.Equal(1, shells);
		Host.Wait(main, 70);
		Assert.Equal(0, Apdat.fireworks_.elementCount);
	}

	[Fact]
	public void BuildAndTearDown()
	{
		Main main = Village.Start();
		// The cursor starts on an occupied chip, so building there is refused with a message.
		Menu(main, 0, 0);
		Assert.Contains("ここには建てられません", Host.Text(main));
		Host.Press(main, OK);
		for (int i = 0; i < 3; i++)
		{
			Host.Press(main, Canvas.KEY_LEFT);
		}
		Host.Press(main, Canvas.KEY_UP);
		Host.Press(main, Canvas.KEY_UP);
		// The cursor is on the house at (3, 4): tear it down.
		Menu(main, 1);
		// Both chips of the house are cleared and one building is gone, 5 → 4.
		Assert.Null(Village.At(3, 4));
		Assert.Null(Village.At(4, 3));
		Assert.Equal(4, Apdat.map_.buildings_.Size());
		Human leader = (Human)Apdat.allHumans_.elementData[0];
		// The leader loses his house and goes back to state 0, and tearing down costs 100: 5000 →
		// 4900.
		Assert.Null(leader.house_);
		Assert.Equal(0, leader.state_);
		Assert.Equal(4900, Apdat.save_.ints[AppData.SAVEI_MONEY]);
		// Building on the freed spot starts construction there.
		Menu(main, 0, 0);
		Assert.True(Village.At(3, 4).IsConstructing());
		// Two chips further right there is nothing to tear down.
		Host.Press(main, RIGHT);
		Host.Press(main, RIGHT);
		Menu(main, 1);
		Assert.Contains("壊せる建物がありません", Host.Text(main));
	}
}

public class VillageRuleTests
{
	static AppData Apdat => AppData.GetInstance();

	[Fact]
	public void NeighboursInfluenceAndRoutes()
	{
		Main main = Village.Start();
		GameMap map = Apdat.map_;
		// Build takes the model id, then x and y. With true the building stands complete at once;
		// with false it stays under construction, as later tests show.
		map.Build(10, 3, 9, true);
		main.Update();
		// The well is built after the house, which gains its bonus.
		map.Build(15, 4, 9, true);
		map.Build(12, 9, 10, true);
		main.Update();
		Building house = Village.At(3, 9);
		// The well raises the house's additinalValue_ by 40 and sets bubble 9; the effect entry is
		// {4, 9, 40}.
		Assert.Equal(40, house.additinalValue_);
		Assert.Equal(9, house.drawFukidashiNo_);
		int[] effect = (int[])house.GetEffectValueList().ElementAt(0);
		Assert.Equal(new[] { 4, 9, 40 }, effect);
		// The ring of 12 chips: the well, 3 road and 8 grass, each counted once.
		int[] chips = house.GetAroundChips();
		// chips[i] counts the ring's chips of type i; 0 + 8 + 3 + 1 = 12, the whole ring.
		Assert.Equal(new[] { 0, 8, 3, 1 }, new[] { chips[0], chips[1], chips[2], chips[15] });
		// Only the starting buildings stand on the village's own land (territory state 2).
		object[][] around = house.GetAroundBuildings();
		Assert.Equal(5, around.Length);
		Assert.All(around, a => Assert.Equal(2, ((Building)a[0]).GetTerritoryData().state_));
		object[][] workshops = house.GetAroundWorkshop();
		Assert.Single(workshops);
		Assert.Equal(5, ((java.lang.JInteger)workshops[0][1]).IntValue());
		// GetAroundWorkshop returns the same array until a new building goes up, after which it
		// builds another.
		Assert.Same(workshops, house.GetAroundWorkshop());
		map.Build(10, 10, 11, true);
		Assert.NotSame(workshops, house.GetAroundWorkshop());
	}

	[Fact]
	public void InfluenceWeightsByRing()
	{
		// Expected power on a 6 by 6 area, top three rows. It is 4 at a corner and falls to 0
		// inside, for example (1,1) gives 1 and (2,2) gives 0; each row reads the same from both
		// ends.
		int[][] expected =
		{
			new[] { 4, 3, 2, 2, 3, 4 },
			new[] { 3, 1, 0, 0, 1, 3 },
			new[] { 2, 0, 0, 0, 0, 2 },
		};
		for (int y = 0; y < 3; y++)
		{
			for (int x = 0; x < 6; x++)
			{
				Assert.Equal(expected[y][x], Building.GetAttractionEffectPower(x, y, 6, 6));
			}
		}
	}

	[Fact]
	public void ShopAndProductionRules()
	{
		Village.Start();
		Building shop = Village.At(8, 4);
		Assert.Equal(30, shop.GetCharge());
		Assert.Equal("茶屋", shop.GetName());
		Assert.Equal("その1", shop.name_);
		// Adding 150 stops at a total of 99 with no space left; taking 90 then leaves 11 space.
		shop.AddStock(1, 150);
		Assert.Equal(99, shop.GetStockTotal());
		Assert.Equal(0, shop.GetStockSpace());
		shop.SubStock(1, 90);
		Assert.Equal(11, shop.GetStockSpace());
		shop.visitors_[3] = 4;
		Assert.Equal(4, shop.GetVisitorNum());
		Assert.Equal(220, shop.GetPurchaseNum(null));
		Assert.Equal(20, shop.GetUpkeep());
		Assert.Equal(150, shop.GetDestructCost());
		Apdat.map_.Build(12, 9, 10, true);
		Building field = Village.At(9, 10);
		field.SetProductItem(3);
		Assert.Equal(3, field.GetProductItem());
		// The field's speed ratio at 50 is 300, while the shop's is 100.
		Assert.Equal(80, field.GetProductTimeMax());
		Assert.Equal(300, field.GetProductSpeedRatio(50));
		Assert.Equal(100, shop.GetProductSpeedRatio(50));
		Assert.Equal(3000, field.GetPurchaseNum(null));
		Assert.Equal(7, Village.At(4, 4).GetHeal());
		Assert.Equal(5, field.GetHeal());
	}

	[Fact]
	public void ReplacingOrClearingAModel()
	{
		Main main = Village.Start();
		// The shop's one-slot param_ gives way to the shrine's own.
		Building shop = Village.At(8, 4);
		shop.SetModelId(13);
		shop.BuildEnd();
		// After the switch to model 13, BuildEnd leaves three zeroed params.
		Assert.Equal(new[] { 0, 0, 0 }, shop.param_);
		// The fireworks' param_ gives way too, so its mode 1 cannot stall the shrine's construction.
		Building stand = Village.At(9, 6);
		// Mode 1 in param_[1] is cleared by the model change alone, without BuildEnd.
		stand.param_[1] = 1;
		stand.SetModelId(13);
		Assert.Equal(new[] { 0, 0, 0 }, stand.param_);
		// A building under construction loses its model: nothing is left to build or tick.
		Apdat.map_.Build(15, 5, 4, false);
		Building well = Village.At(5, 4);
		well.SetModelId(-1);
		Assert.Null(well.model_);
		Assert.False(well.IsConstructing());
		Assert.DoesNotContain(well, Apdat.map_.updateBuildings_.elementData);
	}
}

public class SaveTests
{
	static readonly int OK = Canvas.KEY_SELECT, UP = Canvas.KEY_UP;
	static AppData Apdat => AppData.GetInstance();

	/// <summary>
	/// Opens the menu and picks a row: 2 saves to the slot, and 3 suspends and returns to the
	/// title.
	/// </summary>
	static void Save(Main main, int row)
	{
		Host.Press(main, Canvas.KEY_SOFT1);
		for (int i = 0; i < row; i++)
		{
			Host.Press(main, Canvas.KEY_DOWN);
		}
		Host.Press(main, OK);
	}

	[Fact]
	public void SaveQuitAndContinue()
	{
		Main main = Village.Start();
		Host.Wait(main, GameForm.FRAMES_PER_WEEK);
		// A well beside the house gives it a bonus; another is saved under construction.
		Apdat.map_.Build(15, 5, 4, true);
		Apdat.map_.Build(15, 4, 9, false);
		Host.Wait(main, 10);
		Apdat.save_.ints[AppData.SAVEI_MONEY] = 4321;
		// The pending event must come back with 祭, wait 3 and {1, 2}. Once it fires, event 7 must
		// count as done.
		Apdat.delayEvents_.AddElement(new DelayEvent(7, 0, 3, -1, -1, "祭", new[] { 1, 2 }));
		Save(main, 2);
		Assert.Contains("セーブしました", Host.Text(main));
		// A snapshot taken before the restart; Describe leaves out SAVEI_FRAME, the one save value
		// not compared after loading.
		string[] before = Describe();
		// Host.Start(true) keeps the save directory, so this Main finds the saved slot.
		main = Host.Start(true);
		// OK opens the slots showing the saved summary; the next two OKs load it.
		Host.Press(main, OK);
		string text = Host.Text(main);
		Assert.Contains("雪隠れの里", text);
		Assert.Contains(" 1年 1月2週", text);
		Assert.Contains("4,321円", text);
		Host.Press(main, OK);
		Host.Press(main, OK);
		Assert.IsType<GameForm>(FormManager.GetInstance().GetTopForm());
		// Links between humans, houses and shops, and the well's bonus of 40, must all be rebuilt
		// on load.
		Assert.Equal(before, Describe());
		Assert.Same(Village.At(4, 4), ((Human)Apdat.allHumans_.elementData[0]).house_);
		Assert.Same(Apdat.allHumans_.elementData[1], Village.At(8, 4).human_);
		DelayEvent e = (DelayEvent)Apdat.delayEvents_.elementData[0];
		Assert.Equal(("祭", 3), (e.args_, e.wait_));
		Assert.Equal(new[] { 1, 2 }, e.argi_);
		Assert.Equal(40, Village.At(4, 4).additinalValue_);
		// Three weeks let the saved construction at (4,9) finish and the delay event fire and
		// clear.
		Host.Wait(main, 3 * GameForm.FRAMES_PER_WEEK);
		Assert.False(Village.At(4, 9).IsConstructing());
		Assert.Equal(0, Apdat.delayEvents_.elementCount);
		Assert.True(Apdat.CheckAlreadyEvent(7));
	}

	/// <summary>
	/// One string per building, made of model id, chip position, animation frame and remaining
	/// build wait. Then all save ints except SAVEI_FRAME and all save strings, each joined with
	/// commas.
	/// </summary>
	static string[] Describe()
	{
		GameMap map = Apdat.map_;
		return Enumerable.Range(0, map.buildings_.Size()).Select(i => (Building)map.buildings_.ElementAt(i))
			.Select(b => b.model_.id_ + "@" + b.mapchip_.xi_ + "," + b.mapchip_.yi_ + ":" + b.frame_ + "/" + b.buildWait_)
			.Append(string.Join(",", Apdat.save_.ints.Where((v, i) => i != AppData.SAVEI_FRAME))).Append(string.Join(",", Apdat.save_.strs)).ToArray();
	}

	[Fact]
	public void SuspendContinuesAtOnceAndFailuresShowDialogs()
	{
		Main main = Village.Start();
		// Row 3 suspends to the title; OK, UP and OK there continue from the suspend straight into
		// the game.
		Save(main, 3);
		Assert.IsType<TitleForm>(FormManager.GetInstance().GetTopForm());
		Host.Press(main, OK);
		Host.Press(main, UP);
		Host.Press(main, OK);
		Assert.IsType<GameForm>(FormManager.GetInstance().GetTopForm());
		// A damaged suspend record: the failure, then the slot window with its 戻る, then the menu.
		Save(main, 3);
		// Overwrites the suspend record (store 0, record 3) with three bytes that fail to load.
		RecordStore.WriteRecord(0, 3, new byte[] { 7, 1, 9 });
		Host.Press(main, OK);
		Host.Press(main, UP);
		Host.Press(main, OK);
		Assert.Contains("ロードに失敗しました", Host.Text(main));
		// OK on the failure dialog opens the slot window with 戻る; SOFT2 then goes back to the
		// title menu.
		Host.Press(main, OK);
		Assert.Contains("戻る", Host.Text(main));
		Host.Press(main, Canvas.KEY_SOFT2);
		Assert.Contains("スタート", Host.Text(main));
		Assert.DoesNotContain("セーブスロット", Host.Text(main));
	}

	[Fact]
	public void DeleteEmptiesTheSlot()
	{
		Main main = Village.Start();
		// Saves to slot 1 and restarts over the same directory. OK, OK, UP and OK then delete that
		// slot, leaving sysSave_.ints[6] at -1 and record 1 of store 0 empty.
		Save(main, 2);
		main = Host.Start(true);
		Host.Press(main, OK);
		Host.Press(main, OK);
		Host.Press(main, UP);
		Host.Press(main, OK);
		Assert.Equal(-1, Apdat.sysSave_.ints[6]);
		Assert.Empty(RecordStore.ReadRecord(0, 1));
		Assert.Contains("空きスロット", Host.Text(main));
	}
}
