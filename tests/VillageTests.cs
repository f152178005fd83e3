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
	}

	[Fact]
	public void TimeConstructionSignAndFireworks()
	{
		Main main = Village.Start();
		Host.Wait(main, GameForm.FRAMES_PER_WEEK);
		Assert.Contains("1年1月2週", Host.Text(main));
		Host.Press(main, RIGHT);
		Menu(main, 0, 5);
		Building well = Village.At(7, 6);
		Assert.Contains("(7,6) 井戸 建設中", Host.Text(main));
		Host.Wait(main, well.buildWait_ - 2);
		Assert.Equal(1, Apdat.effects_.elementCount);
		Assert.Equal(17, SoundPlayer.GetInstance().playing_[1]);
		Host.Wait(main, 2);
		Assert.Contains("(7,6) 井戸 吹き出し0", Host.Text(main));
		Building sign = Village.At(6, 6);
		int frame = sign.frame_;
		Host.Wait(main, 4);
		Assert.NotEqual(frame, sign.frame_);
		int shells = 0;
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
		Assert.Null(Village.At(3, 4));
		Assert.Null(Village.At(4, 3));
		Assert.Equal(4, Apdat.map_.buildings_.Size());
		Human leader = (Human)Apdat.allHumans_.elementData[0];
		Assert.Null(leader.house_);
		Assert.Equal(0, leader.state_);
		Assert.Equal(4900, Apdat.save_.ints[AppData.SAVEI_MONEY]);
		Menu(main, 0, 0);
		Assert.True(Village.At(3, 4).IsConstructing());
		Host.Press(main, RIGHT);
		Host.Press(main, RIGHT);
		Menu(main, 1);
		Assert.Contains("壊せる建物がありません", Host.Text(main));
	}
}
