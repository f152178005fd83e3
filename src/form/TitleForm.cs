/*
 * Runs the title screen: Init loads title resources, applies saved sound levels, resets every
 * character, fills the new-game dialog's defaults and places up to three randomly chosen visible
 * characters as fighters that later run right across a scrolling background. Update runs once per
 * frame: it advances the purchase step machine, starts a game when the new-game dialog reports
 * result 1, moves the fighters and the camera, then handles input for either the menu state or the
 * save-slot state. Draw paints parallax strips offset by camX_, the z-sorted fighters and the
 * widgets of the current state. Touch areas carry a category in the upper 16 bits (131072 for save
 * type, 196608 for menu entry) that GetTouchValue and SetTouchValue map onto fields. Finish
 * disposes the title resources and the fighters that Init created.
 */
namespace form
{
	using Assets.MonkeyScript;
	using battle;
	using data;
	using java.lang;
	using java.util;
	using bririlin.common.cfg;
	using bririlin.unity.form;
	using bririlin.unity.io;
	using bririlin.unity.secure;
	using bririlin.unity.surface;
	using bririlin.unity.ui;
	using bririlin.unity.util;
	using main;
	using surface;
	using system.form;
	using System;
	using System.Threading;
	using UnityEngine;
	using Graphics = bririlin.unity.ui.Graphics;
	using Canvas = bririlin.unity.ui.Canvas;
	
	public class TitleForm : MyFormBase
	{
		/// <summary>
		/// State values also index the rows of softLabels_, so they must stay 0 and 1.
		/// </summary>
		private const int STATE_MENU = 0;
		private const int STATE_SAVESLOT = 1;
		/// <summary>
		/// Menu indices match positions in title and the low bits of the 196608 touch code.
		/// </summary>
		private const int MENU_START = 0;
		private const int MENU_RANKING = 1;
		
		private int state_;
		private int selMenu_;
		/// <summary>
		/// Consecutive frames the # key has been held; reset to 0 on the first frame it is up.
		/// </summary>
		private int POUND_PRESS_CNT;
		private bool STAR;
		/// <summary>
		/// 0 or 1; type 0 reads slot info from sysSave_.ints[8 + slot] and type 1 from ints[6 +
		/// slot]. Init starts it at 1.
		/// </summary>
		private int selectSaveType_;
		/// <summary>
		/// Save slot 0 or 1, stepped with left and right in the save-slot state.
		/// </summary>
		private int selectSave_;
		private int currentSave_;
		/// <summary>
		/// Holds int[] records laid out by the OBJP_ indices; Draw bubble-sorts them ascending by
		/// OBJP_Y.
		/// </summary>
		private Vector objects_;
		private int logoFrame_;
		/// <summary>
		/// Camera x; only ever increased, so the background never scrolls back.
		/// </summary>
		private int camX_;
		private SubForm newGameDialog_;
		private string ver_;
		internal int frame_;
		internal long[] time_;
		/// <summary>
		/// Number of menu entries, used as the modulus when wrapping selMenu_; must equal
		/// title.Length.
		/// </summary>
		private int MENU_END;
		private string[] title;
		internal int x_;
		internal int y_;
		
		/// <summary>
		/// One row per state; each pair indexes AppData.softLabels_ for the two soft labels
		/// ChangeState sets.
		/// </summary>
		private static readonly int[][] softLabels_ = new int[][]
		{
			new int[] { 5, 1 },
			new int[] { 0, 2 }
		};
		
		/// <summary>
		/// Slot indices into a title object record; OBJP_END is the record length, matching the 8
		/// values AddTitleObj returns.
		/// </summary>
		internal static readonly int OBJP_TYPE = 0;
		internal static readonly int OBJP_X = 1;
		internal static readonly int OBJP_Y = 2;
		internal static readonly int OBJP_SEB = 3;
		internal static readonly int OBJP_FRAME = 4;
		internal static readonly int OBJP_INDEX = 5;
		internal static readonly int OBJP_WAIT = 6;
		internal static readonly int OBJP_COUNT = 7;
		internal static readonly int OBJP_END = 8;
		internal static readonly int OBJTYPE_TITLE = 0;
		
		public TitleForm() : 
				base(1)
		{
			this.MENU_END = 2;
			// The second entry depends on Config.TRIAL_VERSION; Draw places entry 0 at x 60 and
			// any other at x 180.
			this.title = new string[]
			{
				"\u30B9\u30BF\u30FC\u30C8",
				!Config.TRIAL_VERSION ? "\u30CF\u30A4\u30B9\u30B3\u30A2" : "\u6B63\u5F0F\u7248\u3078"
			};
			this.x_ = 60;
			this.y_ = 60;
		}
		
		public override string ToString()
		{
			return "TitleForm:" + this.state_;
		}
		
		public override bool Init()
		{
			base.Init();
			this.canvas_.SetBackground(Graphics.GetColorOfRGB(255, 255, 255));
			// The title resource is stored on apdat_ so Draw can use it and Finish can dispose it.
			this.apdat_.resTitle_ = new ResourceManager(null, null, null, null, null, null, null).SetRecordNameBits(0);
			this.apdat_.resTitle_.Load(RecordStore.ReadRecord(1, 2), 3);
			this.ChangeState(STATE_MENU);
			this.selMenu_ = 0;
			// Both the selected and the current slot start from the slot number stored in
			// sysSave_.ints[10].
			this.selectSave_ = this.apdat_.sysSave_.ints[10];
			this.logoFrame_ = 0;
			this.currentSave_ = this.apdat_.sysSave_.ints[10];
			this.selectSaveType_ = 1;
			this.camX_ = 0;
			this.frame_ = 0;
			SoundPlayer soundPlayer = SoundPlayer.GetInstance();
			// Each saved level is scaled by 51, so setting 3 gives 153; a setting of 0 also mutes
			// that channel.
			soundPlayer.SetVolume(0, this.apdat_.sysSave_.ints[3] * 51);
			soundPlayer.SetMute(0, this.apdat_.sysSave_.ints[3] == 0);
			soundPlayer.SetVolume(1, this.apdat_.sysSave_.ints[4] * 51);
			soundPlayer.SetMute(1, this.apdat_.sysSave_.ints[4] == 0);
			this.apdat_.PlayBgm(0);
			this.POUND_PRESS_CNT = 0;
			this.STAR = false;
			// Characters are reloaded from their sources and then reset with NewGame, so the title
			// scene and the dialog defaults read fresh data.
			for (int i = 0; i < this.apdat_.characterSource_.Length; i++)
			{
				if (this.apdat_.characterSource_[i] != null)
				{
					this.apdat_.characters_[i].Load(this.apdat_.characterSource_[i]);
				}
			}
			for (int j = 0; j < this.apdat_.characters_.Length; j++)
			{
				this.apdat_.characters_[j].NewGame();
			}
			for (int k = 0; k < this.apdat_.motionSetData_.Length; k++)
			{
				if (this.apdat_.motionSetData_[k] != null)
				{
					this.apdat_.motionSetData_[k].NewGame();
				}
			}
			// The first character passing Check(64) becomes the leader; the dialog below reads
			// leader.name_ and leader.id_, so at least one character must pass.
			Character leader = null;
			for (int l = 0; l < this.apdat_.characters_.Length; l++)
			{
				if (!this.apdat_.characters_[l].Check(64))
				{
					continue;
				}
				leader = this.apdat_.characters_[l];
				break;
			}
			this.newGameDialog_ = new SubForm(SubForm.TYPE_NEWGAME);
			// Default dialog text: two localized strings with a trailing "\b" and the leader's
			// name. Update passes entries 0 to 2 to AppData.NewGame in that order.
			this.newGameDialog_.textAry_ = new string[]
			{
				MyFormBase.LT("\u96EA\u96A0\u308C\u306E\u91CC") + "\b",
				MyFormBase.LT("\u670D\u90E8") + "\b",
				leader.name_
			};
			// Candidates for the taken character: indices whose takeCharas_ flag is set and whose
			// type_ is not 3.
			Vector takeList = new Vector();
			for (int m = 0; m < this.apdat_.takeCharas_.Length; m++)
			{
				if (this.apdat_.takeCharas_[m] && this.apdat_.characters_[m].type_ != 3)
				{
					takeList.AddElement(new JInteger(m));
				}
			}
			this.newGameDialog_.list1_ = this.apdat_.IntegerVectorToIntAry(takeList);
			// value1_ is only set when the list is not empty; it becomes the leader's position in
			// list1_.
			if (takeList.Size() > 0)
			{
				this.newGameDialog_.value1_ = AppData.Search(this.newGameDialog_.list1_, leader.id_);
			}
			this.objects_ = new Vector();
			Vector candidates = new Vector();
			// A character is shown if it is type 0 and passes Check(2) or has its bins[0] flag at
			// 1, or if it is type 3 with ratioValue_ at or below 0 and the flag at 1.
			for (int n = 0; n < this.apdat_.characters_.Length; n++)
			{
				Character character = this.apdat_.characters_[n];
				bool visible = false;
				if (character.type_ == 0)
				{
					if (character.Check(2) || this.apdat_.sysSave_.bins[0][n] == 1)
					{
						visible = true;
					}
				}
				else if (character.type_ == 3 && character.ratioValue_ <= 0 && this.apdat_.sysSave_.bins[0][n] == 1)
				{
					visible = true;
				}
				if (visible)
				{
					candidates.AddElement(new JInteger(n));
				}
			}
			int[] candidateIds = this.apdat_.IntegerVectorToIntAry(candidates);
			// Shuffles by swapping each position with a randomly chosen one.
			for (int index = 0; index < candidateIds.Length; index++)
			{
				int swapIndex = AppData.Random(candidateIds.Length);
				AppData.ArrayChange(candidateIds, index, swapIndex);
			}
			// Keeps at most three: five candidates give three, two give two, none gives an empty
			// scene.
			int[] shownIds = new int[AppData.ClampMax(3, candidateIds.Length)];
			JSystem.Arraycopy(candidateIds, 0, shownIds, 0, shownIds.Length);
			// Bubble sort so fighters with a lower type_ come first.
			for (int outer = 0; outer < shownIds.Length - 1; outer++)
			{
				for (int inner = shownIds.Length - 1; inner > outer; inner--)
				{
					if (this.apdat_.characters_[shownIds[inner - 1]].type_ > this.apdat_.characters_[shownIds[inner]].type_)
					{
						AppData.ArrayChange(shownIds, inner - 1, inner);
					}
				}
			}
			this.apdat_.viewFighters2_ = new bririlin.unity.util.FastVector();
			// Index 0 sits at x 60, z -8; index 1 at x 80, z -4; index 2 at x 30, z 0. Each waits
			// 10, 13 or 16 frames before switching from state 2 to state 0 and appearing, so they
			// show up one after another.
			for (int fighterIndex = 0; fighterIndex < shownIds.Length; fighterIndex++)
			{
				Fighter fighter = new Fighter(0, shownIds[fighterIndex]);
				this.apdat_.viewFighters2_.AddElement(fighter);
				fighter.x_ = 80f;
				fighter.z_ = -4f;
				if (fighterIndex == 0)
				{
					fighter.z_ -= 4f;
					fighter.x_ -= 20f;
				}
				else if (fighterIndex == 2)
				{
					fighter.z_ += 4f;
					fighter.x_ -= 50f;
				}
				fighter.ChangeState(2);
				fighter.AddCommandWait(10 + fighterIndex * 3);
				fighter.AddCommandState(0);
				fighter.AddCommandAppear();
			}
			IApplication currentApp = IApplication.GetCurrentApp();
			// Linear filtering is switched on when either screen side is 480 pixels or less.
			this.canvas_.SetLinearFilterEnable(currentApp.GetWidth() <= 480 || currentApp.GetHeight() <= 480);
			if (Config.TRIAL_VERSION && GameDefines.ADMOB_ENABLE)
			{
				int orientation = this.app_.GetOrientation();
				if (this.app_.GetWidth() > this.app_.GetHeight())
				{
					// In landscape the orientation moves one quarter turn, wrapping: 3 becomes 0.
					orientation = (orientation + 1) % 4;
				}
				this.apdat_.sysSave_.ints[12] = orientation;
			}
			return true;
		}
		
		/// <summary>
		/// Runs one step per call, keyed on ThirdPartyPlatform.iBuyGameNextPlayer: 0 starts a
		/// login, 1 waits for login and a price and asks to confirm, 2 requests an order, 3 polls
		/// for the order ID, 4 polls for payment and then asks whether the purchase is recorded, 5
		/// applies the result. Update calls it every frame while the click flag is set and the ad
		/// flag is 0. It returns false only when the user cancels; in that case the step, the click
		/// flag and the discount price are all reset.
		/// </summary>
		public bool Purchase(string productID)
		{
			if (AppData.b_isClickToPurchase && ThirdPartyPlatform.iBuyGameNextPlayer == 0)
			{
				Debug.LogWarning("iBuyGameNextPlayer  : 0");
				ThirdPartyPlatform.iBuyGameNextPlayer = 1;
				GameDefines.loginFinish = false;
				CYReceiver.PayFailed = false;
				if (GameDefines.sdkHasTellUseMScript)
				{
					Debug.LogWarning("TalkingDataGA.Login");
					TalkingDataGA.Login();
					Debug.LogWarning("hasAsksdkLoginfinshed ");
				}
				else if (!ThirdPartyPlatform.useSDKLogin)
				{
					Debug.LogWarning("ThirdPartyPlatform.AtlanticLogin");
					ThirdPartyPlatform.AtlanticLogin();
				}
				return true;
			}
			if (ThirdPartyPlatform.iBuyGameNextPlayer == 1)
			{
				Debug.LogWarning("=================> : GameDefines.loginFinish" + GameDefines.loginFinish);
				// While login is not finished, or the price is still "0.00", the step stays at 1
				// and the next frame tries again.
				if (GameDefines.loginFinish)
				{
					Debug.LogWarning("**********************\u767B\u5F55\u5B8C\u6210************");
					Debug.LogWarning("\u5546\u54C1\u4EF7\u683C\u662F\uFF1A" + MonkeyGameLog.OfflineGamePrice);
					if (!"0.00".Equals(MonkeyGameLog.OfflineGamePrice))
					{
						Debug.LogWarning("\u670D\u52A1\u5668\u8FD4\u56DE\u4EF7\u683C\u4E86\u662F" + MonkeyGameLog.OfflineGamePrice);
						Dialog dialog = new Dialog(3, "\u53BB\u5E7F\u544A");
						dialog.SetText("\u539F\u4EF712\u5143 ,\u73B0\u4EF7" + MonkeyGameLog.OfflineGamePrice + "\u5143 ,\u53BB\u5E7F\u544A\u4E0E\u6A2A\u5C4F");
						dialog.SetButtons(new System.String[]
						{
							"\u8D2D\u4E70",
							"\u53D6\u6D88"
						});
						int result = dialog.Show();
						// Results 1 and 4 count as confirm and 2 and 8 as cancel; any other result
						// leaves the step unchanged.
						if (result == 4 || result == 1)
						{
							Debug.LogWarning("**********************Dialog.BUTTON_YES isOK************");
							ThirdPartyPlatform.iBuyGameNextPlayer = 2;
							return true;
						}
						if (result == 8 || result == 2)
						{
							ThirdPartyPlatform.iBuyGameNextPlayer = 0;
							AppData.b_isClickToPurchase = false;
							MonkeyGameLog.SetofflineDiscountPrice("0.00");
							return false;
						}
					}
				}
				return true;
			}
			if (ThirdPartyPlatform.iBuyGameNextPlayer == 2)
			{
				Debug.LogWarning("=======2============>" + productID);
				Debug.LogWarning("NetSender.Instance.RequestPayAddOrder");
				NetSender.Instance.RequestPayAddOrder(productID, ThirdPartyPlatform.PayChannelID, ThirdPartyPlatform.ChannelId);
				ThirdPartyPlatform.iBuyGameNextPlayer = 3;
				return true;
			}
			if (ThirdPartyPlatform.iBuyGameNextPlayer == 3)
			{
				Debug.LogWarning("=======3============>" + productID);
				// On success the order ID is written into AppData.BuyGameorderID, which step 4
				// polls.
				if (Singleton<Globals>.Instance.MCYReceiver.IfGetOrderFinish(productID, out AppData.BuyGameorderID))
				{
					Debug.LogWarning("iBuyGameNextPlayer 3= 4");
					ThirdPartyPlatform.iBuyGameNextPlayer = 4;
				}
				else if (CYReceiver.PayFailed)
				{
					Debug.LogWarning("\u8D2D\u4E70\u5931\u8D25!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!3");
					CYReceiver.PayFailed = false;
					Dialog dialog2 = new Dialog(3, "\u8D2D\u4E70\u5931\u8D25");
					dialog2.SetText("\u8D2D\u4E70\u5931\u8D25,\u8BF7\u91CD\u65B0\u8D2D\u4E70");
					dialog2.SetButtons(new System.String[]
					{
						"\u8D2D\u4E70",
						"\u53D6\u6D88"
					});
					int result = dialog2.Show();
					// Confirming a retry sends a new order request and stays in step 3 to poll for
					// it.
					if (result == 1 || result == 4)
					{
						Debug.LogWarning("RequestPayAddOrder = 3");
						NetSender.Instance.RequestPayAddOrder(productID, ThirdPartyPlatform.PayChannelID, ThirdPartyPlatform.ChannelId);
						return true;
					}
					if (result == 8 || result == 2)
					{
						ThirdPartyPlatform.iBuyGameNextPlayer = 0;
						AppData.b_isClickToPurchase = false;
						MonkeyGameLog.SetofflineDiscountPrice("0.00");
						return false;
					}
				}
				return true;
			}
			if (ThirdPartyPlatform.iBuyGameNextPlayer == 4)
			{
				Debug.LogWarning("=======4============>" + AppData.BuyGameorderID);
				if (Singleton<Globals>.Instance.MCYReceiver.IfPayOrderFinish(AppData.BuyGameorderID))
				{
					Debug.LogWarning("iBuyGameNextPlayer 4 => 5");
					// This step does not change the step value; it only sends the query once
					// payment is reported finished.
					NetSender.Instance.SendGetPayIsBuy();
				}
				else if (CYReceiver.PayFailed)
				{
					CYReceiver.PayFailed = false;
					Dialog dialog3 = new Dialog(3, "\u8D2D\u4E70\u5931\u8D25");
					Debug.LogWarning("\u8D2D\u4E70\u5931\u8D25!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!4");
					dialog3.SetText("\u8D2D\u4E70\u5931\u8D25,\u8BF7\u91CD\u65B0\u8D2D\u4E70");
					dialog3.SetButtons(new System.String[]
					{
						"\u8D2D\u4E70",
						"\u53D6\u6D88"
					});
					int result = dialog3.Show();
					if (result == 1 || result == 4)
					{
						Debug.LogWarning("RequestPayAddOrder 4 => 3");
						NetSender.Instance.RequestPayAddOrder(productID, ThirdPartyPlatform.PayChannelID, ThirdPartyPlatform.ChannelId);
						ThirdPartyPlatform.iBuyGameNextPlayer = 3;
						return true;
					}
					if (result == 8 || result == 2)
					{
						ThirdPartyPlatform.iBuyGameNextPlayer = 0;
						AppData.b_isClickToPurchase = false;
						MonkeyGameLog.SetofflineDiscountPrice("0.00");
						return false;
					}
				}
				return true;
			}
			if (ThirdPartyPlatform.iBuyGameNextPlayer == 5)
			{
				Debug.LogWarning("=================> :iBuyGameNextPlayer 5");
				Debug.LogWarning("=================> :startclosead");
				// The ad-removal flag is saved before the step is reset, so Update stops calling
				// Purchase from the next frame.
				this.CloseAD_Success();
				Debug.LogWarning("=================> :endclosead");
				ThirdPartyPlatform.iBuyGameNextPlayer = 0;
				AppData.b_isClickToPurchase = false;
				Debug.LogWarning("=================> :RequestPayAddOrder 5= 0");
				Dialog dialog4 = new Dialog(0, "\u53BB\u5E7F\u544A\u6210\u529F");
				dialog4.SetText("\u606D\u559C\u5E7F\u544A\u53BB\u9664\u6210\u529F!");
				dialog4.Show();
				return true;
			}
			return true;
		}
		
		/// <summary>
		/// Confirming sets the step value to 900 before tearing down all forms and ending the app;
		/// cancelling sets it back to 0. Any other result changes nothing.
		/// </summary>
		public void ConfirmExitgame_androidUI()
		{
			Dialog dialog = new Dialog(3, "\u786E\u8BA4\u9000\u51FA");
			dialog.SetText("\u771F\u7684\u8981\u9000\u51FA\u5417");
			dialog.SetButtons(new string[]
			{
				"\u662F",
				"\u5426"
			});
			int result = dialog.Show();
			if (result == 1 || result == 4)
			{
				ThirdPartyPlatform.iBuyGameNextPlayer = 900;
				FormManager.GetInstance().RemoveAllForms();
				Main.GetInstance().Terminate();
				return;
			}
			if (result == 2 || result == 8)
			{
				ThirdPartyPlatform.iBuyGameNextPlayer = 0;
				return;
			}
		}
		
		/// <summary>
		/// Marks ads as removed in three places: the pay-success flag, ADMOB_ENABLE, and
		/// sysSave_.ints[SYSSAVEI_CLOSEAD], which SaveSystem then persists.
		/// </summary>
		public void CloseAD_Success()
		{
			Debug.LogWarning("=================> :start TalkingDataGA.AndroidADClose()");
			TalkingDataGA.AndroidADClose();
			Debug.LogWarning("=================> :end TalkingDataGA.AndroidADClose()");
			AppData.m_IsPaySuccess_removeAD = (XInt)1;
			GameDefines.ADMOB_ENABLE = false;
			Debug.LogWarning("\u5E7F\u544A\u6807\u8BB0\u6570\uFF1A" + this.apdat_.sysSave_.ints[AppData.SYSSAVEI_CLOSEAD]);
			this.apdat_.sysSave_.ints[AppData.SYSSAVEI_CLOSEAD] = 1;
			Debug.LogWarning("\u5E7F\u544A\u6807\u8BB0\u6570\uFF1A" + this.apdat_.sysSave_.ints[AppData.SYSSAVEI_CLOSEAD]);
			this.apdat_.SaveSystem();
		}
		
		public bool PayFailed_UI(string processID)
		{
			return false;
		}
		
		/// <summary>
		/// Order per frame: purchase step, new-game result, counters and # key, fighter movement
		/// and camera, then state input. Any return before the state block skips the rest of the
		/// frame.
		/// </summary>
		public override bool Update()
		{
			base.Update();
			if (AppData.b_isClickToPurchase && this.apdat_.sysSave_.ints[AppData.SYSSAVEI_CLOSEAD] == 0)
			{
				this.Purchase(GameDefines.GoodsId);
			}
			if (this.newGameDialog_.result_ == 1)
			{
				// The result is set to -1 before it is used so the game start runs only once even
				// if the following code throws.
				this.newGameDialog_.result_ = -1;
				try
				{
					for (int i = 0; i < this.apdat_.characterSource_.Length; i++)
					{
						if (this.apdat_.characterSource_[i] != null)
						{
							this.apdat_.characters_[i].Load(this.apdat_.characterSource_[i]);
						}
					}
					// With no takeable characters, -1 is passed as the chosen character.
					int takeId = -1;
					if (this.newGameDialog_.list1_.Length > 0)
					{
						takeId = this.newGameDialog_.list1_[this.newGameDialog_.value1_];
					}
					this.apdat_.NewGame(this.selectSave_, this.newGameDialog_.textAry_[0], this.newGameDialog_.textAry_[1], takeId, this.newGameDialog_.textAry_[2]);
				}
				catch (System.Exception ex)
				{
					// On failure the partial save is dropped and an error dialog is pushed; the
					// title form stays current.
					this.apdat_.save_ = null;
					if (Config.PRINT)
					{
						Log.Info(ex);
					}
					return this.Push(SubForm.MakeDialog("\u30B2\u30FC\u30E0\u958B\u59CB\u306B\u5931\u6557\u3057\u307E\u3057\u305F"));
				}
				this.apdat_.frmGame_ = new GameForm();
				return this.formMan_.ChangeCurrentForm(this.apdat_.frmGame_, false);
			}
			// frame_ wraps before int.MaxValue, so the frame_ == 40 trigger fires again after each
			// wrap. logoFrame_ stops at 2147483646 instead.
			this.frame_ = (this.frame_ + 1) % 2147483647;
			this.logoFrame_ = AppData.ClampMax(this.logoFrame_ + 1, 2147483646);
			// The count from before this frame is kept so a release can be told apart from a hold.
			// Holding the # key for more than 40 frames turns STAR on, and nothing here turns it
			// off.
			int prevPoundPressCount = this.POUND_PRESS_CNT;
			if (this.canvas_.CheckKeyState(Canvas.KEY_POUND))
			{
				this.POUND_PRESS_CNT++;
				if (this.POUND_PRESS_CNT > 40)
				{
					this.STAR = true;
				}
			}
			else
			{
				this.POUND_PRESS_CNT = 0;
			}
			if (this.frame_ == 40)
			{
				// At frame 40 every fighter gets a move order toward x 1073741823 on its own z, so
				// they run off to the right.
				for (int j = 0; j < this.apdat_.viewFighters2_.elementCount; j++)
				{
					Fighter fighter = (Fighter)this.apdat_.viewFighters2_.elementData[j];
					fighter.maxSpeed_ = 12f;
					fighter.speed_ = 2f;
					fighter.flag_ |= 8;
					fighter.AddCommandMove(1073741823, (int)fighter.z_);
				}
			}
			// If there are no fighters, maxX stays at int.MinValue and the camera does not move.
			int maxX = -2147483648;
			for (int k = 0; k < this.apdat_.viewFighters2_.elementCount; k++)
			{
				Fighter fighter2 = (Fighter)this.apdat_.viewFighters2_.elementData[k];
				fighter2.Update();
				fighter2.Move();
				if (maxX < fighter2.x_)
				{
					maxX = (int)fighter2.x_;
				}
			}
			// The camera stays at most 120 units behind the leading fighter: camX_ 0 with maxX 150
			// becomes 30.
			if (this.camX_ + 120 < maxX)
			{
				this.camX_ = maxX - 120;
			}
			if (this.state_ == STATE_MENU)
			{
				// Debug builds only. A tap on the # key lasting 1 to 19 frames, released this
				// frame, clears a bit in ints[1] and zeroes ints[2]. It then empties record store
				// 1, saves the system data and returns to the boot form. Errors while closing the
				// store are ignored.
				if (Config.DEBUG_CMD_DEV && this.POUND_PRESS_CNT == 0 && 0 < prevPoundPressCount && prevPoundPressCount < 20 && !Config.PTW)
				{
					this.apdat_.sysSave_.ints[1] = BitUtil.Off(this.apdat_.sysSave_.ints[1], 1);
					this.apdat_.sysSave_.ints[2] = 0;
					RecordStore recordStore = null;
					try
					{
						recordStore = RecordStore.OpenRecordStore(1);
						recordStore.RemoveAllRecord();
						this.apdat_.SaveSystem();
					}
					catch (System.Exception ex2)
					{
						if (Config.PRINT)
						{
							Log.Info(ex2);
						}
					}
					finally
					{
						if (recordStore != null)
						{
							try
							{
								recordStore.CloseRecordStore();
							}
							catch (System.Exception)
							{
							}
						}
						recordStore = null;
					}
					return this.formMan_.ChangeCurrentForm(this.apdat_.frmBoot_, false);
				}
				// Steps the cursor animation that Draw shows with seb[10].
				this.apdat_.resCom_.seb[10].Frame();
				if (this.canvas_.CheckKeyRepeat(Canvas.KEY_UP))
				{
					// Wraps around: with two entries, up from 0 gives (0 - 1 + 2) % 2 = 1.
					this.selMenu_ = (this.selMenu_ - 1 + this.MENU_END) % this.MENU_END;
				}
				if (this.canvas_.CheckKeyRepeat(Canvas.KEY_DOWN))
				{
					this.selMenu_ = (this.selMenu_ + 1 + this.MENU_END) % this.MENU_END;
				}
				// value1_ tells which dialog was pushed: 0 is the quit dialog, whose result 0
				// closes all forms, and 1 opens the site. dialog_ is read once and then always
				// cleared.
				if (this.dialog_ != null)
				{
					if (this.dialog_.value1_ == 0 && this.dialog_.result_ == 0)
					{
						this.dialog_ = null;
						return this.formMan_.RemoveAllForms();
					}
					if (this.dialog_.value1_ == 1 && this.dialog_.result_ == 0)
					{
						this.dialog_ = null;
						Canvas.OpenBrowser(GameDefines.URL_SITE);
					}
					this.dialog_ = null;
				}
				if (this.apdat_.IsPushSoftLabel(1))
				{
					// With B_NeedCallSDKQuit set, the platform quit call is used instead of the
					// in-game quit dialog.
					if (GameDefines.B_NeedCallSDKQuit)
					{
						TalkingDataGA.DoSDKCallQuit();
						return true;
					}
					this.dialog_ = SubForm.MakeDialog("\u30B2\u30FC\u30E0\u3092\u7D42\u4E86\u3057\u307E\u3059", "\u306F\u3044\t\u3044\u3044\u3048", 1);
					this.dialog_.value1_ = 0;
					return this.formMan_.Push(this.dialog_);
				}
				else
				{
					if (this.apdat_.IsPushSoftLabel(5))
					{
						Canvas.OpenBrowser(GameDefines.URL_SITE);
						return true;
					}
					if (this.canvas_.CheckKeyPulse(Canvas.KEY_SELECT))
					{
						// Pushes logoFrame_ to at least 32 on any selection.
						if (this.logoFrame_ < 32)
						{
							this.logoFrame_ = 32;
						}
						if (this.selMenu_ == MENU_START)
						{
							this.ChangeState(STATE_SAVESLOT);
						}
						else if (this.selMenu_ == MENU_RANKING)
						{
							if (Config.TRIAL_VERSION)
							{
								string packageName = IApplication.GetCurrentApp().GetPackageName();
								// Drops the last character of the package name before building the
								// store link.
								packageName = StringEx.SubstringJ(packageName, 0, StringEx.Length(packageName) - 1);
								Canvas.OpenBrowser("market://details?id=" + packageName);
							}
							else
							{
								return this.Push(new RankForm());
							}
						}
						return true;
					}
					return true;
				}
			}
			else
			{
				if (this.state_ == STATE_SAVESLOT)
				{
					this.apdat_.resCom_.seb[10].Frame();
					// Left and right cycle the slot between 0 and 1. Up and down cycle the save
					// type.
					if (this.canvas_.CheckKeyRepeat(Canvas.KEY_LEFT))
					{
						// Left and right cycle the slot between 0 and 1. Up and down
						// cycle the save type.
						this.selectSave_ = (this.selectSave_ - 1 + 2) % 2;
					}
					if (this.canvas_.CheckKeyRepeat(Canvas.KEY_RIGHT))
					{
						this.selectSave_ = (this.selectSave_ + 1 + 2) % 2;
					}
					if (this.canvas_.CheckKeyRepeat(Canvas.KEY_UP))
					{
						this.selectSaveType_ = (this.selectSaveType_ - 1 + 2) % 2;
					}
					if (this.canvas_.CheckKeyRepeat(Canvas.KEY_DOWN))
					{
						this.selectSaveType_ = (this.selectSaveType_ + 1 + 2) % 2;
					}
					// Handles the choice dialog pushed below: 0 continues, 1 starts a new game, 2
					// deletes. Deleting sets the slot's info to -1 and writes an empty record 1 +
					// slot for type 1 or 3 + slot for type 0, so type 0 slot 1 clears ints[9] and
					// record 4. A failing SaveSystem is ignored and the record is still cleared.
					if (this.dialog_ != null)
					{
						if (this.dialog_.result_ == 0)
						{
							this.ContinueGame();
						}
						else if (this.dialog_.result_ == 1)
						{
							this.NewGame();
						}
						else if (this.dialog_.result_ == 2)
						{
							this.apdat_.sysSave_.ints[((this.selectSaveType_ != 0) ? 6 : 8) + this.selectSave_] = -1;
							try
							{
								this.apdat_.SaveSystem();
							}
							catch (System.Exception)
							{
							}
							RecordStore.WriteRecord(0, ((this.selectSaveType_ != 0) ? 1 : 3) + this.selectSave_, new byte[0]);
						}
						this.dialog_ = null;
						return false;
					}
					if (this.canvas_.CheckKeyPulse(Canvas.KEY_SELECT))
					{
						// For an occupied slot, type 0 continues at once and type 1 pushes a
						// choice dialog placed 47 pixels lower per type, with the slot in value1_.
						// An empty slot opens the new-game dialog.
						if (this.apdat_.sysSave_.ints[(this.selectSaveType_ != 0 ? 6 : 8) + this.selectSave_] != -1)
						{
							if (this.selectSaveType_ == 0)
							{
								this.ContinueGame();
								return true;
							}
							this.dialog_ = new SubForm(SubForm.TYPE_CHOICE, 136, 105 + this.selectSaveType_ * 47);
							this.dialog_.value1_ = this.selectSave_;
							return this.Push(this.dialog_);
						}
						else
						{
							this.NewGame();
						}
						return false;
					}
					else
					{
						if (this.apdat_.IsPushSoftLabel(2))
						{
							this.ChangeState(STATE_MENU);
						}
						return true;
					}
				}
				return true;
			}
		}
		
		/// <summary>
		/// Checks the slot again, clears the soft labels, then loads and switches to a new
		/// GameForm. A load failure drops the partial save and pushes an error dialog; an empty
		/// slot pushes a different dialog.
		/// </summary>
		private void ContinueGame()
		{
			if (this.apdat_.sysSave_.ints[(this.selectSaveType_ != 0 ? 6 : 8) + this.selectSave_] != -1)
			{
				try
				{
					this.canvas_.SetSoftLabel(string.Empty, string.Empty, null, null);
					this.canvas_.UpdateSoftLabel();
					this.apdat_.LoadGame(this.selectSave_, this.selectSaveType_ == 0);
					this.apdat_.frmGame_ = new GameForm();
					this.formMan_.ChangeCurrentForm(this.apdat_.frmGame_, false);
				}
				catch (System.Exception ex)
				{
					this.apdat_.save_ = null;
					if (Config.PRINT)
					{
						Log.Info(ex);
					}
					this.formMan_.Push(SubForm.MakeDialog("\u30ED\u30FC\u30C9\u306B\u5931\u6557\u3057\u307E\u3057\u305F"));
				}
				return;
			}
			this.formMan_.Push(SubForm.MakeDialog("\u30BB\u30FC\u30D6\u30C7\u30FC\u30BF\u304C\u3042\u308A\u307E\u305B\u3093"));
		}
		
		/// <summary>
		/// The slot goes in arg1_; the game itself starts in Update when the dialog's result_
		/// becomes 1.
		/// </summary>
		private void NewGame()
		{
			this.newGameDialog_.arg1_ = this.selectSave_;
			this.Push(this.newGameDialog_);
		}
		
		public override void Draw(Graphics g)
		{
			base.Draw(g);
			// Bubble sort of objects_ ascending by OBJP_Y, swapping neighbours in place.
			for (int i = 0; i < this.objects_.Size() - 1; i++)
			{
				for (int j = this.objects_.Size() - 1; j > i; j--)
				{
					int[] upper = (int[])this.objects_.ElementAt(j - 1);
					int[] lower = (int[])this.objects_.ElementAt(j);
					int upperY = upper[TitleForm.OBJP_Y];
					int lowerY = lower[TitleForm.OBJP_Y];
					if (upperY > lowerY)
					{
						this.objects_.SetElementAt(upper, j);
						this.objects_.SetElementAt(lower, j - 1);
					}
				}
			}
			g.SetColor(79, 194, 249);
			g.FillRect(0f, 0f, (float)this.view_.GetGameWidth(), (float)this.view_.GetGameHeight());
			int gameWidth = this.view_.GetGameWidth();
			int gameHeight = this.view_.GetGameHeight();
			// Layers are laid out for a 240-high area and shifted down by the extra height: a
			// height of 320 gives 80.
			int offsetY = gameHeight - 240;
			// Parallax: layers divide camX_ by 20, 12, 8 and 1, so farther layers scroll slower.
			// With camX_ 400 and width 240, the first layer starts at -400 / 20 % 240 = -20 and
			// tiles every 240. C# % keeps the sign, so every start is 0 or less.
			int offset = -this.camX_ / 20 % gameWidth;
			for (int k = offset; k < gameWidth; k += 240)
			{
				this.apdat_.resStgObj_.DrawSeb(g, (float)k, (float)(144 + offsetY), 0, 0);
			}
			offset = -this.camX_ / 12 % gameWidth;
			for (int l = offset; l < gameWidth; l += 240)
			{
				this.apdat_.resStgObj_.DrawSeb(g, (float)l, (float)(140 + offsetY), 0, 4);
			}
			offset = -this.camX_ / 8 % 30;
			for (int m = offset; m < gameWidth; m += 30)
			{
				this.apdat_.resStgObj_.DrawSeb(g, (float)m, (float)(186 + offsetY), 0, 5);
			}
			offset = -this.camX_ / 1 % gameWidth;
			for (int n = offset; n < gameWidth; n += 240)
			{
				this.apdat_.resStgObj_.DrawSeb(g, (float)n, (float)(246 + offsetY), 0, 59);
			}
			// This layer repeats every 100 and wraps over width + 60, so tiles are drawn up to 60
			// past the right edge.
			offset = -this.camX_ / 1 % (gameWidth + 60);
			for (int x = offset; x < gameWidth + 60; x += 100)
			{
				this.apdat_.resStgObj_.DrawSeb(g, (float)x, (float)(185 + offsetY), 0, 105);
			}
			// Fighters go through z-sort list 0: it is cleared, filled from each fighter's paint
			// parts, sorted and drawn. A -1 in paintInfo[1] is replaced by 3000 plus the fighter's
			// index before insertion.
			this.apdat_.ClearZSortObjects(0);
			for (int fighterIndex = 0; fighterIndex < this.apdat_.viewFighters2_.elementCount; fighterIndex++)
			{
				Fighter fighter = (Fighter)this.apdat_.viewFighters2_.elementData[fighterIndex];
				fighter.UpdatePaintInfo(-this.camX_, 200 + offsetY);
				for (int part = 0; part < fighter.paintNum_; part++)
				{
					int[] paintInfo = fighter.paintInfo_[part];
					if (paintInfo[1] == -1)
					{
						paintInfo[1] = 3000 + fighterIndex;
					}
					this.apdat_.InsertGameObject(0, paintInfo[0], paintInfo[1], paintInfo[2], paintInfo[3], paintInfo[4], paintInfo[5], paintInfo[6], 0, paintInfo[8]);
				}
			}
			this.apdat_.Zsort(0);
			this.apdat_.DrawZSortObjects(g, 0);
			// The logo and the two foreground strips are drawn after the fighters, so they cover
			// them.
			this.apdat_.resTitle_.DrawSeb(g, 0f, (float)(5 + offsetY / 2), 1);
			offset = -this.camX_ / 1 % gameWidth;
			for (int x = offset; x < gameWidth; x += 40)
			{
				this.apdat_.resStgObj_.DrawSeb(g, (float)x, (float)(230 + offsetY), 0, 50);
			}
			offset = -this.camX_ / 1 % gameWidth;
			for (int x = offset; x < gameWidth; x += 40)
			{
				this.apdat_.resStgObj_.DrawSeb(g, (float)x, (float)(240 + offsetY), 0, 51);
			}
			if (this.state_ == STATE_MENU)
			{
				int titleCount = this.title.Length;
				for (int index = 0; index < titleCount; index++)
				{
					int menuX = (index != 0) ? 180 : 60;
					int menuY = 227 + offsetY;
					this.apdat_.resTitle_.DrawSeb(g, (float)menuX, (float)menuY, 0, (index != this.selMenu_) ? 0 : 1);
					if (index == this.selMenu_)
					{
						g.SetColor(this.apdat_.COLOR_SELECT_TEXT);
						g.DrawString(MyFormBase.LF(",-1"), this.title[index], (float)menuX, (float)(menuY + 1), Graphics.CENTER | Graphics.VCENTER);
					}
					else
					{
						g.SetColor(0, 0, 0);
						g.DrawString(MyFormBase.LF(",-1"), this.title[index], (float)menuX, (float)(menuY + 1), Graphics.CENTER | Graphics.VCENTER);
					}
					// An 80 by 26 touch rectangle centred on the entry; its code 196608 + index
					// lets SetTouchValue set selMenu_.
					GameView.AddTouch(g, 0, menuX - 40, menuY - 13, 80, 26, 196608 + index);
				}
				if (Config.DEBUG && Config.SHOW_DEBUG && !Config.PTW && !this.formMan_.IsPause())
				{
					if (this.ver_ == null)
					{
						// Built once and cached: APPLI_VERSION 123 gives "ver [1.23]" and 105
						// gives "ver [1.05]".
						this.ver_ = "ver [" + AppData.APPLI_VERSION / 100 + "." + StringUtil.FormatString(JString.ValueOf(AppData.APPLI_VERSION % 100), 2, '0') + "]";
					}
					g.SetColor(Graphics.GetColorOfRGB(255, 0, 0));
					g.DrawString(this.ver_, 2f, 2f);
					g.DrawString("DEBUG MODE", (float)(this.view_.GetGameWidth() - 2), 2f, Graphics.RIGHT);
				}
			}
			if (this.STAR)
			{
				g.SetColor(Graphics.GetColorOfRGB(255, 0, 0));
				g.DrawString("\u2606", 2f, 1f);
			}
			// The slot window is drawn while this form is on top, or while the top form has id 5
			// and is a menu SubForm, as with the choice dialog.
			if (this.state_ == STATE_SAVESLOT && (this.apdat_.IsTopForm(this) || (this.formMan_.GetTopForm().GetId() == 5 && ((SubForm)this.formMan_.GetTopForm()).IsMenu())))
			{
				int windowY = offsetY / 2;
				this.apdat_.DrawWindow(g, 198, 146, windowY, "\u30BB\u30FC\u30D6\u30B9\u30ED\u30C3\u30C8 " + (this.selectSave_ + 1) + "/2");
				if (this.Active())
				{
					// The arrow x offset is frame_ % 20 / 5, so the arrows bob 0 to 3 pixels.
					GameView.AddTouch(g, GameView.TOUCH_KEY, 34 - this.frame_ % 20 / 5, 54 + windowY, this.apdat_.resCom_.seb[1], 3, 16);
					GameView.AddTouch(g, GameView.TOUCH_KEY, 203 + this.frame_ % 20 / 5, 54 + windowY, this.apdat_.resCom_.seb[1], 1, 18);
				}
				int y = windowY + 74 + 6;
				g.SetColor(60, 100, 200);
				this.apdat_.DrawHuman(g, 48, y + 14, 4, 0, 38);
				this.apdat_.DrawResident(g, 192, y + 14, 0, 0, this.apdat_.characters_[0].talk_);
				if (this.selectSaveType_ == 0)
				{
					g.DrawString("\u4E2D\u65AD\u30C7\u30FC\u30BF\u304B\u3089\u518D\u958B", 120f, (float)(y - 11), Graphics.CENTER);
				}
				else
				{
					g.DrawString("\u30BB\u30FC\u30D6\u30C7\u30FC\u30BF\u3092\u8AAD\u8FBC", 120f, (float)(y - 11), Graphics.CENTER);
				}
				int boxX = 29;
				int boxWidth = 181;
				int boxHeight = 41;
				y += 4;
				// Draws two boxes 47 apart: slot type 0 uses ints[8 + slot] and type 1 uses ints[6
				// + slot].
				for (int slotType = 0; slotType < 2; slotType++)
				{
					this.apdat_.DrawBox(g, boxX, y, boxX + boxWidth, y + boxHeight);
					int slotInfo = this.apdat_.sysSave_.ints[((slotType != 0) ? 6 : 8) + this.selectSave_];
					if (slotInfo == -1 && slotType == 0)
					{
						this.apdat_.resCom_.DrawSeb(g, (float)(boxX + 10), (float)(y + 15), 78, 1);
						g.SetColor(Graphics.GetColorOfRGB(30, 30, 30));
						g.DrawString("\u4E2D\u65AD\u30C7\u30FC\u30BF\u306A\u3057", (float)(7 + boxX + boxWidth / 2), (float)(y + 15), Graphics.CENTER);
						// An empty type 0 box is drawn under a black fill in render mode (1, 128)
						// and gets no touch area, so touch cannot select it.
						g.SetRenderMode(1, 128);
						g.SetColor(0, 0, 0);
						g.FillRect(boxX, y, boxWidth, boxHeight);
						g.SetRenderMode();
						if (this.selectSaveType_ == slotType && this.apdat_.IsTopForm(this))
						{
							this.apdat_.resCom_.seb[10].Draw(g, (float)(7 + boxX + boxWidth - 40), (float)(y + 21), this.apdat_.resCom_.img, -1);
						}
					}
					else if (slotInfo == -1 && slotType == 1)
					{
						if (this.selectSaveType_ == slotType)
						{
							g.SetColor(Graphics.GetColorOfRGB(200, 200, 255));
							g.FillRect((float)(7 + boxX + boxWidth / 2 - 36 - 5), (float)(y + 15 - 1), 82f, 14f);
						}
						GameView.AddTouch(g, 3, 0, y - 5, 240, boxHeight + 10, 131072 + slotType);
						this.apdat_.resCom_.DrawSeb(g, (float)(boxX + 10), (float)(y + 15), 78, 0);
						g.SetColor(Graphics.GetColorOfRGB(30, 30, 30));
						g.DrawString("\u7A7A\u304D\u30B9\u30ED\u30C3\u30C8", (float)(7 + boxX + boxWidth / 2), (float)(y + 15), Graphics.CENTER);
						if (this.selectSaveType_ == slotType && this.apdat_.IsTopForm(this))
						{
							this.apdat_.resCom_.seb[10].Draw(g, (float)(7 + boxX + boxWidth - 40), (float)(y + 21), this.apdat_.resCom_.img, -1);
						}
					}
					else
					{
						if (this.selectSaveType_ == slotType)
						{
							g.SetColor(Graphics.GetColorOfRGB(200, 200, 255));
							g.FillRect((float)(7 + boxX + 90 - 42 - 5), (float)(y + 7 - 1), 94f, 14f);
						}
						GameView.AddTouch(g, 3, 0, y - 5, 240, boxHeight + 10, 131072 + slotType);
						this.apdat_.resCom_.DrawSeb(g, boxX + 10, y + 6, 78, (slotType != 0) ? 0 : 1);
						g.SetColor(Graphics.GetColorOfRGB(30, 30, 30));
						TextLayout.Draw(g, this.apdat_.sysSave_.strs[((slotType != 0) ? 3 : 7) + this.selectSave_], (float)(7 + boxX + 90 - 42), (float)(y + 7), 84f, 12f, Graphics.GetColorOfRGB(30, 30, 30), 0, Graphics.CENTER | Graphics.VCENTER);
						// slotInfo packs year * 1000000 + month * 10000 + week: 2030004 gives 2, 3
						// and 4, shown 1-based as 3, 4 and 5.
						int year = slotInfo / 1000000;
						int month = slotInfo % 1000000 / 10000;
						int week = slotInfo % 10000;
						g.SetColor(Graphics.GetColorOfRGB(30, 30, 30));
						g.DrawString(MyFormBase.LF("10,,+2"), MyFormBase.LT("<0>年<1>月<2>週", StringUtil.FormatString(JString.ValueOf(year + 1), 2, ' ') + "\t" + StringUtil.FormatString(JString.ValueOf(month + 1), 2, ' ', false) + "\t" + JString.ValueOf(week + 1)), (float)(7 + boxX + 70 - 72), (float)(y + 24));
						// The money string is parsed with ParseLong, so it must hold a valid
						// integer.
						g.DrawString(MyFormBase.YEN(JLong.ParseLong(this.apdat_.sysSave_.strs[((slotType != 0) ? 5 : 9) + this.selectSave_])), (float)(boxX + 172), (float)(y + 24), Graphics.RIGHT);
						if (this.selectSaveType_ == slotType && this.apdat_.IsTopForm(this))
						{
							this.apdat_.resCom_.seb[10].Draw(g, (float)(7 + boxX + 145), (float)(y + 12), this.apdat_.resCom_.img, -1);
						}
					}
					y += 47;
				}
				y -= 2;
				g.SetColor(Graphics.GetColorOfRGB(125, 158, 116));
				g.DrawString("\u30C7\u30FC\u30BF\u3092\u9078\u629E\u3057\u3066\u304F\u3060\u3055\u3044", 120f, (float)y, Graphics.CENTER);
			}
			if (Config.TRIAL_VERSION)
			{
				g.SetColor(Graphics.GetColorOfRGB(255, 255, 255));
				g.DrawStringBold("Lite\u7248", 235f, 5f, Graphics.GetColorOfRGB(0, 0, 0), Graphics.RIGHT);
			}
			if (!GameDefines.NoLanguageFrom)
			{
				// The language button's action switches back to the boot form.
				LanguageForm.DrawButton(g, new ThreadStart(delegate()
				{
					this.formMan_.ChangeCurrentForm(this.apdat_.frmBoot_, false);
				}), 20);
			}
			// The connect overlay is shown while a purchase step or the exit value 900 is set.
			if (ThirdPartyPlatform.iBuyGameNextPlayer > 0)
			{
				ConnectForm.DrawConnect(g);
			}
		}
		
		public override bool Resume()
		{
			base.Resume();
			return true;
		}
		
		/// <summary>
		/// Disposes the title resource and each fighter Init created, then nulls both on apdat_ so
		/// a later Init builds them again.
		/// </summary>
		public override bool Finish()
		{
			base.Finish();
			if (this.apdat_.resTitle_ != null)
			{
				this.apdat_.resTitle_.Dispose();
			}
			this.apdat_.resTitle_ = null;
			if (this.apdat_.viewFighters2_ != null)
			{
				for (int i = 0; i < this.apdat_.viewFighters2_.elementCount; i++)
				{
					Fighter fighter = (Fighter)this.apdat_.viewFighters2_.elementData[i];
					fighter.Dispose();
				}
				this.apdat_.viewFighters2_.RemoveAllElements();
			}
			this.apdat_.viewFighters2_ = null;
			GamePad.versionVisible_ = false;
			return true;
		}
		
		/// <summary>
		/// The state must index a row of softLabels_; any value other than 0 or 1 throws before
		/// state_ changes.
		/// </summary>
		private void ChangeState(int state)
		{
			int[] labelRow = TitleForm.softLabels_[state];
			if (labelRow != null)
			{
				this.SetSoftLabel(AppData.softLabels_[labelRow[0]], AppData.softLabels_[labelRow[1]], null, null);
			}
			this.state_ = state;
		}
		
		/// <summary>
		/// Builds a record in OBJP_ order, OBJP_END values long.
		/// </summary>
		private int[] AddTitleObj(int type, int x, int y, int seb, int frame, int index, int wait, int count)
		{
			return new int[]
			{
				type,
				x,
				y,
				seb,
				frame,
				index,
				wait,
				count
			};
		}
		
		public override int GetTouchValue(int type, int index)
		{
			// Only the upper 16 bits pick the category: 196609 masks to 196608 and returns
			// selMenu_.
			type &= unchecked((int)0xffff0000);
			switch (type)
			{
			case 131072:
				return this.selectSaveType_;
			case 196608:
				return this.selMenu_;
			}
			return base.GetTouchValue(type, index);
		}
		
		public override void SetTouchValue(int type, int value)
		{
			type &= unchecked((int)0xffff0000);
			switch (type)
			{
			case 131072:
				this.selectSaveType_ = value;
				return;
			case 196608:
				this.selMenu_ = value;
				return;
			// The language button's code is accepted here and ignored, so it never reaches the
			// base.
			case LanguageForm.TOUCH_BUTTON:
				return;
			default:
				base.SetTouchValue(type, value);
				return;
			}
		}
		
		public override bool OnTouchEvent(TouchEvent e)
		{
			// Every touch event goes to the language button handler; the base handler is not
			// called.
			return LanguageForm.OnTouchEvent(e);
		}
	}
}
