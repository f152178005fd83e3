/*
 * Runs the battle end to end through xunit facts. Each fact starts a new game with Open, which
 * steps through the village menu to the battle form. The fact then either feeds keys, taps and
 * GameView events through the Host helpers or calls the battle form's methods directly. Assertions
 * read the form's public fields (armies, camera, state, tallies), the AppData save and z-sort
 * lists, and the last frame's text and sprites. The form, view and data are shared GetInstance
 * objects, so every fact reads them fresh after Open.
 */
using System.Linq;
using battle;
using bririlin.unity.form;
using bririlin.unity.ui;
using form;
using main;
using surface;
using Xunit;

public class BattleTests
{
	/// <summary>
	/// The select key confirms a menu choice or the battle result.
	/// </summary>
	static readonly int OK = Canvas.KEY_SELECT;
	/// <summary>
	/// An expression-bodied property, so every use fetches AppData.GetInstance() again at the
	/// moment of the assertion.
	/// </summary>
	static AppData Apdat => AppData.GetInstance();

	/// <summary>A new game whose village menu opens the battle.</summary>
	static ActionForm Open(out Main main)
	{
		main = Village.Start();
		// The first soft key opens the village menu, and four steps down then select reach the
		// battle entry.
		Host.Press(main, Canvas.KEY_SOFT1);
		for (int i = 0; i < 4; i++)
		{
			Host.Press(main, Canvas.KEY_DOWN);
		}
		Host.Press(main, OK);
		// The cast fails the fact at once if the menu led anywhere but an ActionForm.
		return (ActionForm)FormManager.GetInstance().GetTopForm();
	}

	[Fact]
	public void StartPutsBothArmiesInFormation()
	{
		ActionForm battle = Open(out Main main);
		// elementCount counts the units, not elementData.Length: a FastVector starts with ten
		// slots and doubles when full.
		Assert.Equal(2, battle.players_.elementCount);
		Assert.Equal(3, battle.enemies_.elementCount);
		Fighter leader = (Fighter)battle.players_.elementData[0];
		Fighter enemy = (Fighter)battle.enemies_.elementData[0];
		// The two sides start on either side of x 500 and face each other, with directions 1 and
		// 3.
		Assert.True(leader.x_ < 500 && enemy.x_ > 500);
		Assert.Equal((1, 3), (leader.dir_, enemy.dir_));
		Assert.Equal(260, battle.camX_);
		// The battle widens the view to 480, twice the 240 that the village has again once the
		// battle ends.
		Assert.Equal(480, GameView.GetInstance().GetGameWidth());
		string text = Host.Text(main);
		// Every listed label must be in the text of the first battle frame.
		foreach (string s in new[] { "服部軍", "敵軍", "足軽40", "弓30", "7:20", "部隊", "撤退" })
		{
			Assert.Contains(s, text);
		}
	}

	[Fact]
	public void TurnsFightUntilAWinnerAndTheVillageResumes()
	{
		ActionForm battle = Open(out Main main);
		// The enemy's power before any fight, summed over soldier types, so the first turn's
		// losses can be seen.
		int enemyPower = battle.soldierPower_[1].Sum();
		Host.Frames(main, 5000, () => battle.warTurn_ == 1);
		Assert.True(battle.soldierPower_[1].Sum() < enemyPower);
		Assert.Equal(930, battle.date_);
		// The sun reaches the clock before the next turn starts.
		Host.Frames(main, 100, () => battle.state_ == 1);
		Assert.Equal(930, battle.showDate_);
		// state_ 3 is the finished battle, as RetireGivesTheEnemyTheWin also shows; by then some
		// fighter is in pop_, where Death puts the fallen.
		Host.Frames(main, 5000, () => battle.state_ == 3);
		Assert.True(battle.pop_.elementCount > 0);
		// warWinner_ 0 is the player's side, so a win shows 勝利 and a loss shows 敗北.
		Assert.Contains(battle.warWinner_ == 0 ? "勝利" : "敗北", Host.Text(main));
		// Confirming the result and 12 frames bring back the village form, the 240-wide view, a
		// null stage_ and no fighters.
		Host.Press(main, OK);
		Host.Wait(main, 12);
		Assert.IsType<GameForm>(FormManager.GetInstance().GetTopForm());
		Assert.Equal(240, GameView.GetInstance().GetGameWidth());
		Assert.Null(battle.stage_);
		Assert.Equal(0, battle.allFighters_.elementCount);
	}

	[Fact]
	public void RetireGivesTheEnemyTheWin()
	{
		ActionForm battle = Open(out Main main);
		// No frame runs between the press and the check: the retirement takes effect in the key
		// handler itself.
		Host.Press(main, Canvas.KEY_SOFT2);
		Assert.Equal((3, 1), (battle.state_, battle.warWinner_));
		Assert.Contains("敗北", Host.Text(main));
	}

	[Fact]
	public void DamageHealAndDeathKeepPowerAndTallies()
	{
		ActionForm battle = Open(out Main main);
		// With the script cleared and state_ at 1, Damage, Hit and Death are called directly
		// rather than waiting for the battle to reach them.
		battle.ClearScript();
		battle.state_ = 1;
		Fighter archer = (Fighter)battle.enemies_.elementData[1];
		// 250 hp is power 25: 245 rounds down to 24, 3 left is still power 1.
		battle.Damage(archer, 5);
		Assert.Equal((245, 24, 1), (battle.soldierHp_[1][2], battle.soldierPower_[1][2], battle.soldierDamage_[1][2]));
		// The further 242 leaves 3 hp, so power stays 1, and the side's warDamage_ totals 5 + 242
		// = 247.
		battle.Damage(archer, 242);
		Assert.Equal(1, battle.soldierPower_[1][2]);
		Assert.Equal(247, battle.warDamage_[1]);
		// The healer (strength 20) gives the wounded leader 40 a heal, never more than he lost.
		Fighter leader = (Fighter)battle.players_.elementData[0];
		Fighter healer = (Fighter)battle.players_.elementData[1];
		// Hit for 100 takes the leader below 400; each pass of the loop queues attack command 21
		// and runs the healer's Update until it returns false, for at most 100 passes.
		healer.Hit(leader, 100, false);
		healer.ClearScript();
		for (int i = 0; i < 100 && leader.hp_ < 400; i++)
		{
			healer.AddCommandAttack(21);
			while (healer.Update())
			{
			}
		}
		// The heal stops at exactly 400, and power is hp over ten: 400 gives 40, as 250 gave the
		// archer 25.
		Assert.Equal((400, 400, 40), (leader.hp_, battle.soldierHp_[0][0], battle.soldierPower_[0][0]));
		// An effect is an object[] whose first element is an int[]; the heal expected here has
		// kind 8 and the healer's 20 at index 5.
		Assert.Contains(battle.effects_.elementData, e => e is object[] o && ((int[])o[0])[0] == 8 && ((int[])o[0])[5] == 20);
		battle.Death(archer);
		Assert.Equal(Fighter.STATE_DOWN, archer.state_);
		Assert.Contains(archer, battle.pop_.elementData);
		Assert.DoesNotContain(archer, battle.enemies_.elementData);
		// A side with nobody standing loses.
		archer.Hit(leader, 10000, false);
		archer.Hit(healer, 10000, false);
		// One frame is enough for the battle to see the player side down and end with winner 1.
		main.Update();
		Assert.Equal((3, 1), (battle.state_, battle.warWinner_));
		// The enemy's last power gone shows the damage explanation once (event 184).
		foreach (Fighter f in battle.enemies_.elementData.Take(battle.enemies_.elementCount).Cast<Fighter>().ToArray().Append(archer))
		{
			battle.Damage(f, 10000);
		}
		// damageExplainFrame_ is 15 when the explanation starts, and 16 frames later event 184 is
		// recorded as seen.
		Assert.Equal(15, battle.damageExplainFrame_);
		Host.Wait(main, 16);
		Assert.True(Apdat.CheckAlreadyEvent(184));
	}

	[Fact]
	public void ArchersShootTheBowTargetFromRange()
	{
		ActionForm battle = Open(out Main main);
		// Bow target 2 is the cavalry (soldier type 1).
		Apdat.save_.ints[48] = 2;
		Fighter archer = (Fighter)battle.players_.elementData[1];
		Host.Frames(main, 1000, () => battle.flights_.elementCount > 0);
		Flight arrow = (Flight)battle.flights_.elementData[0];
		// The first arrow must aim at the cavalry, the type chosen in save slot 48.
		Assert.Equal(1, arrow.target_.soldierType_);
		// It stopped half its bow reach short of the nearest enemy instead of walking into melee.
		Assert.All(battle.enemies_.elementData.OfType<Fighter>(), e => Assert.True(e.x_ - archer.x_ >= ActionForm.BOW_REACH / 2));
	}

	[Fact]
	public void FormationRanksPositionsAndRoads()
	{
		ActionForm battle = Open(out Main main);
		Fighter leader = (Fighter)battle.players_.elementData[0];
		Fighter archer = (Fighter)battle.players_.elementData[1];
		// Foot (type 0) ranks come before archers (type 2): the archer stands one rank back.
		Assert.Equal((0, 2), (leader.xi_, leader.yi_));
		Assert.Equal((1, 2), (archer.xi_, archer.yi_));
		Assert.Equal(250f, leader.x_);
		// One rank back is 40 to the left: the leader stands at x 250 and the archer at 210.
		Assert.Equal(210f, archer.x_);
		// x −5 gives road 0, and both 700 and 5000 give road 1.
		Assert.Equal(0, battle.GetRoadIndex(-5));
		Assert.Equal(1, battle.GetRoadIndex(700));
		Assert.Equal(1, battle.GetRoadIndex(5000));
		// Moved onto road 1 at x 700, the leader stands at height 10.
		leader.x_ = 700;
		Assert.Equal(10, leader.GetAltitudeHeight());
	}

	[Fact]
	public void TacticsReturnDroppedOnes()
	{
		ActionForm battle = Open(out Main main);
		// While the first enemy stands, UpdateTactics(1, 0) gives null and tacticsList_[1][0]
		// holds tactic 2.
		Assert.Null(battle.UpdateTactics(1, 0));
		Assert.Equal(new[] { 2 }, battle.tacticsList_[1][0]);
		// Once that enemy is removed, the UpdateTactics overload with no arguments empties the
		// list.
		battle.RemoveFighter((Fighter)battle.enemies_.elementData[0]);
		battle.UpdateTactics();
		Assert.Empty(battle.tacticsList_[1][0]);
		// The dropped tactic's icon (skill 2, icon 3) leaves the enemy's foot power at (80, 20)
		// by (-3, -12) a frame.
		main.Update();
		// One frame from (80, 20) at (−3, −12) a frame puts icon 3 at (77, 8).
		Assert.Contains((77, 8, 3), main.lastFrame_.sprites_);
	}

	[Fact]
	public void DrawingQueuesEverythingThroughTheZSortList()
	{
		ActionForm battle = Open(out Main main);
		// One arrow from the player archer and one effect of each kind 0 to 10, all near x 300,
		// give the next frame flights and effects to queue.
		battle.ShotFlight((Fighter)battle.players_.elementData[1], 0, 300, 0, 20, 1, null, 10, false);
		for (int kind = 0; kind < 11; kind++)
		{
			battle.effects_.AddElement(new object[] { new[] { kind, 300, -20, 0, 0, 1, 1, 0 }, new[] { 0 } });
		}
		main.Update();
		// A z-sort entry is an int[]: [0] its paint kind, [2] its depth, and for scenery (kind 17)
		// [4] the image and [5], [6] the position.
		int[] kinds = Apdat.zsortObjects_[0].Select(o => o[0]).Distinct().ToArray();
		foreach (int kind in new[] { Fighter.PAINT_BODY, 13, 14, 15, 17, 18, 19 })
		{
			Assert.Contains(kind, kinds);
		}
		int[] depths = Apdat.zsortObjects_[0].Select(o => o[2]).ToArray();
		// The queue must hold its entries in ascending order of depth.
		Assert.Equal(depths.OrderBy(d => d), depths);
		// Scenery of type 1 shows its day image by day and its night image at night.
		Assert.Contains(Apdat.zsortObjects_[0], o => o[0] == 17 && o[4] == 1);
		// War time 3 and a day-time update bring night, and drawing again refills the queue
		// without the day image of type-1 scenery.
		battle.SetWarTime(3);
		battle.UpdateDayTime();
		battle.Draw(new Graphics());
		Assert.DoesNotContain(Apdat.zsortObjects_[0], o => o[0] == 17 && o[4] == 1);
	}

	[Fact]
	public void CorpsInfoCursorAndBowTarget()
	{
		ActionForm battle = Open(out Main main);
		// A tap at (100, 10) opens the corps panel, and corpsInfoState_ reaches 3 within four
		// frames.
		Host.Tap(main, 100, 10);
		Host.Wait(main, 4);
		Assert.Equal(3, battle.corpsInfoState_);
		string text = Host.Text(main);
		Assert.Contains("突撃", text);
		Assert.Contains("おまかせ", text);
		// Right moves the cursor to column 1, four downs reach row 4, and left on that row sets
		// the bow target in save slot 48 to 4.
		Host.Press(main, Canvas.KEY_RIGHT);
		Assert.Equal(1, battle.corpsInfoX_);
		for (int i = 0; i < 4; i++)
		{
			Host.Press(main, Canvas.KEY_DOWN);
		}
		Assert.Equal(4, battle.corpsInfoY_);
		Host.Press(main, Canvas.KEY_LEFT);
		Assert.Equal(4, Apdat.save_.ints[48]);
		// Touch tags: a grid cell (14<<16) moves the cursor, an arrow (15<<16) sets the target.
		battle.SetTouchValue(14 << 16, bririlin.unity.util.BitUtil.Join((sbyte)2, (sbyte)1));
		Assert.Equal((2, 1), (battle.corpsInfoX_, battle.corpsInfoY_));
		battle.SetTouchValue(15 << 16 | 3, 3);
		Assert.Equal(3, Apdat.save_.ints[48]);
		Assert.Contains("弓", Host.Text(main));
		// The first soft key closes the panel, and corpsInfoState_ is 0 within three frames.
		Host.Press(main, Canvas.KEY_SOFT1);
		Host.Wait(main, 3);
		Assert.Equal(0, battle.corpsInfoState_);
	}

	[Fact]
	public void CameraDragTapAndPinch()
	{
		ActionForm battle = Open(out Main main);
		GameView view = GameView.GetInstance();
		// The three events, with the x delta −50 in the middle one, move the camera the other way,
		// from 260 to 310.
		view.AddEvent(0, 200, 150, 0, 0, 0);
		view.AddEvent(8, 150, 150, -50, 0, 0);
		view.AddEvent(5, 150, 150, 0, 0, 0);
		main.Update();
		Assert.Equal(310, battle.camX_);
		// A pinch of 140 sets scale_ to 200.
		view.AddEvent(12, 240, 160, 0, 0, 140);
		main.Update();
		Assert.Equal(200, battle.scale_);
		// The world is drawn twice as large from the view's corner (0, 40).
		int[] scenery = Apdat.zsortObjects_[0].First(o => o[0] == 17);
		// A scenery position (x, y) lands on screen at (2x, 40 + 2(y − 40)); for example, y 100
		// draws at 160.
		Assert.Contains((scenery[5] * 2, 40 + (scenery[6] - 40) * 2), main.lastFrame_.sprites_.Select(s => (s.x, s.y)));
		// A pinch of −500 leaves scale_ at 75 instead of taking it to zero or below.
		view.AddEvent(12, 240, 160, 0, 0, -500);
		main.Update();
		Assert.Equal(75, battle.scale_);
		// Retire, tap the result, and 12 frames later the village form is back.
		Host.Press(main, Canvas.KEY_SOFT2);
		Host.Tap(main, 200, 150);
		Host.Wait(main, 12);
		Assert.IsType<GameForm>(FormManager.GetInstance().GetTopForm());
	}

	[Fact]
	public void ScriptRunsInOrder()
	{
		ActionForm battle = Open(out Main main);
		battle.ClearScript();
		battle.AddCommandWait(3);
		battle.AddCommandEvent(77);
		battle.AddCommandSpecial(null);
		battle.AddCommandState(2);
		// The wait of 3 keeps event 77 back through two Script calls; the third call runs it, the
		// null special and the state command, and leaves script_ empty.
		battle.Script();
		battle.Script();
		Assert.False(Apdat.CheckAlreadyEvent(77));
		battle.Script();
		Assert.True(Apdat.CheckAlreadyEvent(77));
		Assert.Equal((2, 0), (battle.state_, battle.script_.elementCount));
		battle.AddCommandFadeOut();
		// A fade-out takes effect in a single Script call and sets fadeType_ to 1.
		battle.Script();
		Assert.Equal(1, battle.fadeType_);
	}
}
