/*
 * Checks the title screen through Host: its text, sound and walkers, its menu keys and taps, and
 * the save slot window. It also covers the new-game dialog, quitting, the site and language
 * buttons, the # key reset and the SubForm dialogs. Each test builds a fresh Main in a new save
 * directory and presses keys for one frame down and one up. It reads the text drawn in the last
 * frame. The assertions rely on fixed screen coordinates, save indices and Japanese as the
 * language, which LanguageButtonChoosesAgain sets back at its end.
 */
using System.Linq;
using battle;
using bririlin.unity.form;
using bririlin.unity.io;
using bririlin.unity.ui;
using bririlin.unity.util;
using form;
using main;
using Xunit;

public class TitleTests
{
	static readonly int OK = Canvas.KEY_SELECT, UP = Canvas.KEY_UP, DOWN = Canvas.KEY_DOWN, LEFT = Canvas.KEY_LEFT, RIGHT = Canvas.KEY_RIGHT;

	static FormBase Top()
	{
		return FormManager.GetInstance().GetTopForm();
	}

	[Fact]
	public void StartShowsTitleWithSoundAndWalkers()
	{
		Main main = Host.Start();
		string text = Host.Text(main);
		Assert.IsType<TitleForm>(Top());
		foreach (string s in new[] { "スタート", "正式版へ", "Lite版", "ver [1.00]", "DEBUG MODE" })
		{
			Assert.Contains(s, text);
		}
		Assert.Equal(153, SoundPlayer.GetInstance().volume_[0]);
		Assert.Equal(0, SoundPlayer.GetInstance().playing_[0]);
		// Three walkers appear. The first one's paint number goes from 0 to 1 after 12 frames, and
		// it moves more than 20 pixels right over the next 40 frames.
		Fighter walker = (Fighter)AppData.GetInstance().viewFighters2_.elementData[0];
		Assert.Equal(3, AppData.GetInstance().viewFighters2_.elementCount);
		Assert.Equal(0, walker.paintNum_);
		Host.Wait(main, 12);
		Assert.Equal(1, walker.paintNum_);
		float x = walker.x_;
		Host.Wait(main, 40);
		Assert.True(walker.x_ > x + 20);
	}

	[Fact]
	public void MenuKeysAndTapsSelect()
	{
		Main main = Host.Start();
		// The second row of the menu opens the store URL.
		Host.Press(main, DOWN);
		Host.Press(main, OK);
		Assert.Equal("market://details?id=com.example.village", Canvas.browserUrl_);
		Canvas.browserUrl_ = null;
		// The first tap at (60, 308) only selects a row and opens nothing.
		Host.Tap(main, 60, 308);
		Assert.Null(Canvas.browserUrl_);
		// A second tap on the same spot confirms, and a frame later the slot window shows page 1
		// of 2.
		Host.Tap(main, 60, 308);
		main.Update();
		Assert.Contains("セーブスロット 1/2", Host.Text(main));
	}

	[Fact]
	public void SlotWindowShowsSlotsAndReturns()
	{
		Main main = Host.Start();
		SaveData sys = AppData.GetInstance().sysSave_;
		// The slot fields are written straight into the system save; the test expects them on page
		// 2 as the name, the date text and 12,000円.
		sys.ints[7] = 2030005;
		sys.strs[4] = "東の里";
		sys.strs[6] = "12000";
		Host.Press(main, OK);
		Assert.Contains("空きスロット", Host.Text(main));
		Host.Press(main, RIGHT);
		string text = Host.Text(main);
		Assert.Contains("セーブスロット 2/2", text);
		Assert.Contains("東の里", text);
		Assert.Contains(" 3年 4月6週", text);
		Assert.Contains("12,000円", text);
		// SOFT2 closes the slot window and returns to the title menu.
		Host.Press(main, Canvas.KEY_SOFT2);
		Assert.DoesNotContain("セーブスロット", Host.Text(main));
	}

	[Fact]
	public void NewGameDialogStartsTheGame()
	{
		Main main = Host.Start();
		// The first OK opens the slots; the second, on the empty slot, opens the new-game dialog
		// with the leader 太郎.
		Host.Press(main, OK);
		Host.Press(main, OK);
		Assert.Contains("頭領 太郎", Host.Text(main));
		// RIGHT switches the companion to 花子; SAVEI_TAKE then holds 1 for that choice.
		Host.Press(main, RIGHT);
		Assert.Contains("同行 < 花子 >", Host.Text(main));
		Host.Press(main, OK);
		main.Update();
		Assert.IsType<GameForm>(Top());
		SaveData save = AppData.GetInstance().save_;
		Assert.Equal(new[] { "雪隠れの里", "服部", "太郎" }, save.strs.Take(3));
		Assert.Equal(1, save.ints[AppData.SAVEI_TAKE]);
	}

	[Fact]
	public void QuitAsksAndEnds()
	{
		Main main = Host.Start();
		Host.Press(main, Canvas.KEY_SOFT2);
		Assert.Contains("ゲームを終了します", Host.Text(main));
		// OK on the answer selected by default keeps the game running.
		Host.Press(main, OK);
		main.Update();
		Assert.False(main.IsTerminated());
		Host.Press(main, Canvas.KEY_SOFT2);
		// LEFT moves to the other answer, and confirming it terminates the game.
		Host.Press(main, LEFT);
		Host.Press(main, OK);
		main.Update();
		Assert.True(main.IsTerminated());
	}

	[Fact]
	public void SiteKeyOpensTheSite()
	{
		Main main = Host.Start();
		Host.Press(main, Canvas.KEY_SOFT1);
		Assert.Equal(GameDefines.URL_SITE, Canvas.browserUrl_);
	}

	[Fact]
	public void LanguageButtonChoosesAgain()
	{
		Main main = Host.Start();
		Assert.True(MyFormBase.Jp());
		Host.Tap(main, 220, 20);
		main.Update();
		Assert.Contains("English", Host.Text(main));
		Host.Press(main, DOWN);
		Host.Press(main, OK);
		main.Update();
		Assert.IsType<TitleForm>(Top());
		Assert.False(MyFormBase.Jp());
		Assert.Equal(1, AppData.GetInstance().sysSave_.ints[AppData.SYSSAVEI_LANGUAGE]);
		// Sets the static language back so later tests start in Japanese.
		Language.language_ = 0;
	}

	[Fact]
	public void PoundTapResetsAndHoldShowsStar()
	{
		Main main = Host.Start();
		RecordStore.WriteRecord(1, 2, new byte[] { 1 });
		AppData.GetInstance().sysSave_.ints[2] = 7;
		// Holding # for 41 frames shows ☆ and stays on the title.
		main.keys_ = Canvas.KEY_POUND;
		Host.Wait(main, 41);
		main.keys_ = 0;
		Assert.Contains("☆", Host.Text(main));
		Assert.IsType<TitleForm>(Top());
		main.Update();
		// A single # press afterwards erases record 2 of store 1 and sysSave_.ints[2], then opens
		// the language choice.
		Host.Press(main, Canvas.KEY_POUND);
		Assert.IsType<system.form.LanguageForm>(Top());
		Assert.Null(RecordStore.ReadRecord(1, 2));
		Assert.Equal(0, AppData.GetInstance().sysSave_.ints[2]);
	}

	[Fact]
	public void DialogAnswersAndTouchTags()
	{
		Main main = Host.Start();
		// Three tab-separated buttons, with button 1 (いいえ) selected at the start.
		SubForm dialog = SubForm.MakeDialog("質問", "はい\tいいえ\tやめる", 1);
		FormManager.GetInstance().Push(dialog);
		main.Update();
		Assert.Contains("> いいえ", Host.Text(main));
		// A tap selects a button, a second tap on it confirms.
		Host.Tap(main, 170, 180);
		Assert.Contains("> やめる", Host.Text(main));
		Host.Tap(main, 170, 180);
		main.Update();
		// result_ is the index of the confirmed button: 2 for やめる.
		Assert.Equal(2, dialog.result_);
		Assert.IsType<TitleForm>(Top());
		Graphics g = new Graphics();
		// PushFontSize sets size 9, and BackFontSize returns to the default size 12.
		SubForm.PushFontSize(g, 9, 0);
		Assert.Equal(9, g.GetFont(null).GetSize());
		SubForm.BackFontSize(g);
		Assert.Equal(12, g.GetFont(null).GetSize());
		// A choice subform pushed on top: UP and then OK leave result_ at 2.
		SubForm choice = new SubForm(SubForm.TYPE_CHOICE, 136, 105);
		FormManager.GetInstance().Push(choice);
		Host.Press(main, UP);
		Host.Press(main, OK);
		Assert.Equal(2, choice.result_);
	}
}
