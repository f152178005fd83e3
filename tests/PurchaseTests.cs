/*
 * Runs the remove-ads purchase and the SDK quit confirmation end to end against a local
 * GameServer. Native dialogs are answered by queuing a button in Dialog. Until runs frames until
 * Dialog.shown_ begins with the given title and a colon. Answer queues a button and runs one frame
 * so the game reads it. The purchase stage lives in ThirdPartyPlatform.iBuyGameNextPlayer, where 0
 * means idle. Dispose drains leftover answers and resets each static the tests change, since
 * statics outlive a test.
 */
using System;
using Assets.MonkeyScript;
using bririlin.unity.form;
using bririlin.unity.secure;
using bririlin.unity.ui;
using form;
using main;
using Xunit;

public class PurchaseTests : IDisposable
{
	GameServer server_;
	Main main_;

	void Start()
	{
		server_ = Host.Server();
		main_ = Host.Start();
	}

	/// <summary>Runs frames until the native dialog titled so asks.</summary>
	void Until(string title)
	{
		// Gives up after 500 frames; the assertion then reports whatever dialog is shown instead.
		Host.Frames(main_, 500, () => Dialog.shown_?.StartsWith(title + ":") == true);
		Assert.StartsWith(title + ":", Dialog.shown_);
	}

	/// <summary>The player picks button n; the next frame takes it.</summary>
	void Answer(int n)
	{
		Dialog.Answer(n);
		main_.Update();
	}

	static int Stage()
	{
		return ThirdPartyPlatform.iBuyGameNextPlayer;
	}

	/// <summary>A cancelled purchase leaves the title as it was.</summary>
	void AssertEnded()
	{
		// An ended purchase means stage 0, no click pending and the price back to "0.00".
		Assert.Equal(0, Stage());
		Assert.False(AppData.b_isClickToPurchase);
		Assert.Equal("0.00", MonkeyGameLog.OfflineGamePrice);
	}

	public void Dispose()
	{
		// Each throwaway dialog uses up one queued answer, so a test that stopped early leaves
		// none for the next test.
		while (Dialog.HasAnswer())
		{
			new Dialog(0, "").Show();
		}
		Dialog.shown_ = null;
		ThirdPartyPlatform.iBuyGameNextPlayer = 0;
		AppData.b_isClickToPurchase = false;
		AppData.m_IsPaySuccess_removeAD = (XInt)0;
		CYReceiver.PayFailed = false;
		MonkeyGameLog.SetofflineDiscountPrice("0.00");
		GameDefines.B_NeedCallSDKQuit = false;
		GameDefines.ADMOB_ENABLE = true;
		GameDefines.loginFinish = false;
		GameServer.paid_ = false;
		// A fresh receiver drops any order or payment state left by this test.
		Globals.Instance.MCYReceiver = new CYReceiver();
		Globals.Instance.MGSNetManager?.Close();
		Globals.Instance.MGSNetManager = null;
		server_?.Stop();
	}

	[Fact]
	public void RemoveAdsSignsInOffersThePriceAndTheRefusedPaymentRetriesOrCancels()
	{
		Start();
		AdBanner.ClickRemoveAds();
		main_.Update();
		// The click alone puts the busy text 通信中... on screen the next frame, before any dialog
		// appears.
		Assert.Contains("通信中...", Host.Text(main_));
		Until("去广告");
		Assert.Equal("去广告: 原价12元 ,现价6.00元 ,去广告与横屏 [购买/取消]", Dialog.shown_);
		// Button 1 buys. GameServer.paid_ is false here, so the payment is refused and a retry
		// dialog follows.
		Answer(1);
		Until("购买失败");
		// Each attempt gets a new order id: order1 first, then order2 after the retry.
		Assert.Equal("order1", AppData.BuyGameorderID);
		Answer(1);
		Until("购买失败");
		Assert.Equal("order2", AppData.BuyGameorderID);
		// Button 2 cancels: the stage returns to 0, the busy text goes and ads stay enabled.
		Answer(2);
		AssertEnded();
		Assert.DoesNotContain("通信中...", Host.Text(main_));
		Assert.True(GameDefines.ADMOB_ENABLE);
	}

	[Fact]
	public void PaidPurchaseRemovesTheAdsForGood()
	{
		// Set before Start, so the server reports this payment as made.
		GameServer.paid_ = true;
		Start();
		AdBanner.ClickRemoveAds();
		Until("去广告");
		Answer(1);
		Until("去广告成功");
		Assert.False(GameDefines.ADMOB_ENABLE);
		Assert.Equal(1, (int)AppData.m_IsPaySuccess_removeAD);
		// Stage 4 asks every frame until answered; an answer that comes after leaves the title idle.
		NetSender.Instance.SendGetPayIsBuy();
		Host.Frames(main_, 30);
		Assert.Equal(0, Stage());
		Assert.DoesNotContain("通信中...", Host.Text(main_));
		GameDefines.ADMOB_ENABLE = true;
		// Host.Start(true) keeps the save directory, so the new Main reads the saved close-ad
		// value and turns ads off again.
		Host.Start(true);
		Assert.Equal(1, AppData.GetInstance().sysSave_.ints[AppData.SYSSAVEI_CLOSEAD]);
		Assert.False(GameDefines.ADMOB_ENABLE);
	}

	[Fact]
	public void SdkQuitAsksAndYesEnds()
	{
		// With this flag set, SOFT2 on the title shows a native confirmation dialog.
		GameDefines.B_NeedCallSDKQuit = true;
		main_ = Host.Start();
		Host.Press(main_, Canvas.KEY_SOFT2);
		Assert.Equal("确认退出: 真的要退出吗 [是/否]", Dialog.shown_);
		// Button 2 (否) closes the dialog; two frames later the title is still on top.
		Answer(2);
		Host.Wait(main_, 2);
		Assert.Null(Dialog.shown_);
		Assert.IsType<TitleForm>(FormManager.GetInstance().GetTopForm());
		Host.Press(main_, Canvas.KEY_SOFT2);
		// Button 1 (是) terminates the game and leaves no forms.
		Answer(1);
		Assert.True(main_.IsTerminated());
		Assert.Equal(0, FormManager.GetInstance().GetFormCount());
	}

	[Fact]
	public void StageBranchesFollowTheAnswers()
	{
		Start();
		TitleForm title = (TitleForm)FormManager.GetInstance().GetTopForm();
		AdBanner.ClickRemoveAds();
		Until("去广告");
		// Purchase reads the queued answer itself. With 2 it returns false and ends the purchase.
		Dialog.Answer(2);
		Assert.False(title.Purchase(GameDefines.GoodsId));
		AssertEnded();
		// A failure before the order id: a retry asks for a new order and waits for it.
		AppData.b_isClickToPurchase = true;
		// Stage 3 with PayFailed set stands for a payment that failed before its order id arrived.
		ThirdPartyPlatform.iBuyGameNextPlayer = 3;
		CYReceiver.PayFailed = true;
		Dialog.Answer(1);
		Assert.True(title.Purchase(GameDefines.GoodsId));
		Assert.Equal(3, Stage());
		// Runs frames until stage 4, which is reached once the new order id has come in.
		Host.Frames(main_, 500, () => Stage() == 4);
		Assert.Equal("order1", AppData.BuyGameorderID);
		ThirdPartyPlatform.iBuyGameNextPlayer = 3;
		CYReceiver.PayFailed = true;
		// The same failure answered with 2 cancels and ends the purchase.
		Dialog.Answer(2);
		Assert.False(title.Purchase(GameDefines.GoodsId));
		AssertEnded();
	}
}
