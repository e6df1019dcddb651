/*
 * Drives the lobby screen. Start loads the configs and player profile, then fires asynchronous
 * requests for world rankings, friend rankings and gifts; their callbacks build NGUI rows, and the
 * friend-ranking path (directly, or through the player-of-the-week popup) sets isLoadingFinish.
 * Update waits for that flag plus heart loading to hide the loading panel once and settle the
 * current character, while a 30-second Invoke shows the lost-connection popup if that never
 * happens. currentPage is the shared state Escape dispatches on: open methods set it, and close
 * methods tween a panel out and deactivate it after a delay. MailControl is one gift row that
 * calls back into the lobby singleton.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using NorriLix;
using Social = NorriLix.Social;

using Facebook;
using Facebook.MiniJSON;
using Parse;

public class LobbyController : MonoBehaviour {

	/// <summary>
	/// When set before the lobby starts, Start plays the whale move-out animation once and clears
	/// it.
	/// </summary>
	public static bool isNeedShowWhale;

	public PageType currentPage;
	public GameObject userPF;
	public GameObject mailPF;
	public GameObject blackSpr;
	public GameObject blackToGamePlayPanel;
	public GameObject loadingPanel;

	/// <summary>
	/// Set by the ranking callbacks when loading is done; Update consumes it and resets it so the
	/// post-load setup runs a single time.
	/// </summary>
	private bool isLoadingFinish = false;
	/// <summary>
	/// Set by the 30-second LostConnected timer; once true, Update never hides the loading panel.
	/// </summary>
	private bool isLostConnected = false;
	public GameObject lostConnectPopupPanel;

	public UIButton freecoinBT;
	public UILabel privateTopShowLB;
	public UIButton privateBaceToTitleBT;

	// top friend world. lookup
	public UILabel weeklyRankingLB;
	public UIButton topFriendBT;
	public UIButton topWorldBT;

	public UIButton inviteBT;
	public UIButton mailBT;

	public GameObject mailNotiGroup;
	public UILabel mailNotiLB;

	public GameObject topFriendGroup;
	public UIGrid topFriendGrid;
	public UIScrollView topFriendScrollView;

	public GameObject topWorldGroup;
	public UIGrid topWorldGrid;
	public UIScrollView topWorldScrollView;

	public GameObject topOfTheWeekPanel;
	public UIGrid topOfTheWeekGrid;

	public UISprite petShowBT;

	public GameObject petPanel;
	public UIPanel uiPetPanel;
	public UICenterOnChild petCenterOnChild;

	private CharacterInfoScript currentCharInfo;

	public GameObject boostItemPanel;
	public GameObject notEnoughHeartPopupPanel;
	public UILabel boostItemDescriptionLB;
	public UIButton closePetBT;

	public List<CharacterInfoScript> characterList;

	public GameObject mailboxPanel;
	public UIScrollView mailboxScrollView;
	public UIGrid mailboxGrid;

	private SettingConfig settingConfig;
	private ItemConfig itemConfig;
	private CharacterConfig characterConfig;
	private PlayerProfile playerProfile;

	public GameObject balloonTutorPanel;
	public GameObject welcomeGiftPanel;

	public GameObject missionPanel;
	public UIProgressBar inviteProgressBar;
	public GameObject rubyPosition;
	public List<GameObject> inviteRubyList = new List<GameObject>();
	private bool isMoveRuby = false;
	private float timer;
	private int whichRubyInvite;

	/// <summary>
	/// Guards GoToPlayScene against repeated taps while the scene transition is already scheduled.
	/// </summary>
	private bool isLoadingToPlay;

	List<UserSocialControl> uiTopFriendList = new List<UserSocialControl>();
	List<UserSocialControl> uiTopWorldList = new List<UserSocialControl>();
	List<UserInfo> topOfTheWeekList = new List<UserInfo>();
	List<UserSocialControl> uiTopOfTheWeekList = new List<UserSocialControl>();
	
	List<MailControl> uiMailList = new List<MailControl>();

	/// <summary>
	/// Assigned in Awake, so it is usable by other scripts from their Start onward; MailControl
	/// relies on it.
	/// </summary>
	private static LobbyController instance = null;
	public static LobbyController Instance {
		get {
			return instance;
		}
	}

	void Awake () {
		Debug.Log("Awake Lobbby");
		SoundController.Instance.StopLastTenSec();
		instance = this;
	}

	void Start () {
		Debug.Log("Start Lobbby");

		if (isNeedShowWhale) {
			WhaleBlackAnimationController.Instance.MoveOut();
			isNeedShowWhale = false;
		}

		// Loading has no Escape branch, so the back key does nothing until Update switches the
		// page to Main.
		currentPage = PageType.Loading;
		
		settingConfig = Local.GetConfig(typeof(SettingConfig)) as SettingConfig;
		itemConfig = Local.GetConfig(typeof(ItemConfig)) as ItemConfig;
		characterConfig = Local.GetConfig(typeof(CharacterConfig)) as CharacterConfig;
		playerProfile = Local.GetProfile(typeof(PlayerProfile)) as PlayerProfile;

		// Copies the social identity into the local profile every time the lobby opens.
		playerProfile.Name = Social.FirstName;
		playerProfile.LastName = Social.LastName;
		playerProfile.UserID = Social.UserID;
		petShowBT.spriteName = string.Empty;
		SoundController.Instance.PlayBGM(SoundController.BGMType.NONEGAMEPLAY);

		SpecialController.ResetSelectedItem();

		// The tabs are switched by moving the inactive group 10000 units up rather than
		// deactivating it; the friend tab starts visible and its button disabled.
		topFriendGroup.transform.localPosition = Vector3.zero;
		topWorldGroup.transform.localPosition = Vector3.up * 10000;
		topFriendBT.isEnabled = false;
		topWorldBT.isEnabled = true;
		mailboxPanel.SetActive(false);
		notEnoughHeartPopupPanel.SetActive(false);

		loadingPanel.SetActive(true);

		lostConnectPopupPanel.SetActive(false);

		// On the Private network, the daily reward, invite progress and invite check are skipped,
		// and the coin, mail and invite buttons are disabled.
		if (Social.Network != Social.SocialNetwork.Private)
		{
			GetDailyReward();
			privateTopShowLB.text = string.Empty;
			privateBaceToTitleBT.transform.localPosition = Vector3.up * 1000000;
			CloudControl.Instance.CheckInvite();
			SetupInviteProgressBar();
		}
		else 
		{
			freecoinBT.isEnabled = false;
			mailBT.isEnabled = false;
			inviteBT.isEnabled = false;
			missionPanel.SetActive(false);

		}
		VIPUIController.Instance.CheckOnStart();

		// These three requests complete asynchronously; only the friend-ranking callback advances
		// loading, so the world list and gifts may arrive after the loading panel is gone.
		CloudControl.Instance.GetTopWorld(new Cloud.CloudCallback(GetTopWorldCallback));
		CloudControl.Instance.GetTopFriends(new Cloud.CloudCallback(GetTopFriendCallback));
		Social.GetGift(new Social.SocialCallback(GetGiftCallback));

		boostItemDescriptionLB.text = settingConfig.labelData.BoostItemNormalDescription;

		// Cancelled in Update when loading finishes; if 30 seconds pass first, the lost-connection
		// popup is shown.
		Invoke("LostConnected", 30);
	}

	void Update () {
		// Requires rankings finished, no timeout, and hearts loaded; resetting isLoadingFinish
		// makes this block run once.
		if (isLoadingFinish && !isLostConnected && HeartController.Instance.IsFinishedHeartLoading) {
			loadingPanel.SetActive(false);
			CancelInvoke("LostConnected");
			isLoadingFinish = false;
			// The player-of-the-week popup may already be open; the back key must still close it.
			if (currentPage == PageType.Loading) currentPage = PageType.Main;
			if (!VIPManager.Instance.IsVIPMode) {
				// In normal mode, a profile whose current character is the special value has no
				// pet yet and is sent to the forced pet pick.
				if (playerProfile.currentCharacter != "[string]") {
					ShowCost();
					// If the saved character is not owned, a leading entry equal to the special
					// value is dropped, then the first owned character is used, or the forced pick
					// when none remain.
					if (!playerProfile.characterList.Contains(playerProfile.currentCharacter)) {
						if (playerProfile.characterList[0] == "[string]") {
							playerProfile.characterList.RemoveAt(0);
						}
						
						if (playerProfile.characterList.Count == 0) {
							playerProfile.currentCharacter = "[string]";
							SelectFirstCharacter();
						} else {
							playerProfile.currentCharacter = playerProfile.characterList[0];
						}
					}

					if (playerProfile.characterList.Count > 0) {
						petShowBT.spriteName = characterConfig.GetCharacterDataByID(playerProfile.currentCharacter).cardSpriteName;
						// characterList is indexed by the character's position in
						// characterConfig.characterDataList, so both lists must be in the same
						// order.
						currentCharInfo = characterList[characterConfig.characterDataList.IndexOf(characterConfig.GetCharacterDataByID(playerProfile.currentCharacter))];
						currentCharInfo.Selected();
					}
				} else {
					SelectFirstCharacter();
				}
			} else {
				// In VIP mode, the character comes from PlayerDataManager, not from the profile's
				// owned list.
				ShowCost();
				petShowBT.spriteName = characterConfig.GetCharacterDataByID(PlayerDataManager.Instance.currentCharacter).cardSpriteName;
				currentCharInfo = characterList[characterConfig.characterDataList.IndexOf
				                                (characterConfig.GetCharacterDataByID(PlayerDataManager.Instance.currentCharacter))];
				currentCharInfo.Selected();
			}
		}

		// The A key re-centres the pet carousel on the current character using the same
		// parallel-list index.
		if (Input.GetKeyUp(KeyCode.A)) {
			petCenterOnChild.CenterOn(characterList
			                          [characterConfig.characterDataList.IndexOf
			 (characterConfig.GetCharacterDataByID(PlayerDataManager.Instance.currentCharacter))].transform);
		}

		// Recomputed every frame so the weekly countdown label ticks live.
		SetupNextSessionLB();
		if (isMoveRuby)
		{
			// After SetInviteRuby starts a tween, this enables the Animator of the last tweened
			// ruby once a second has passed, and again every second after that.
			timer += Time.deltaTime;
			if (timer >= 1.0f)
			{
				inviteRubyList[whichRubyInvite].GetComponent<Animator>().enabled
					= true;
				timer = 0;
			}
		}
		// Escape closes whichever panel currentPage names; Main and Loading have no branch and are
		// ignored.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			Debug.Log("Escape: " + currentPage);
			if (currentPage == PageType.Logo)
			{
				Application.LoadLevel("Title");
			}
			else if (currentPage == PageType.Booster)
			{
				CloseBoosterPanel();
			}
			else if (currentPage == PageType.Heartshop)
			{
				HeartController.Instance.ClosePurchaseHeart();
			}
			else if (currentPage == PageType.Inbox)
			{
				CloseMailbox();
			}
			else if (currentPage == PageType.Jewelshop)
			{
				TopController.Instance.CloseDiamondShop();
			}
			else if (currentPage == PageType.Moneyshop)
			{
				TopController.Instance.CloseMoneyShop();
			}
			else if (currentPage == PageType.News)
			{
				NewsController.Instance.CloseNews();
			}
			else if (currentPage == PageType.Pet)
			{
				ClosePetPanel();
			}
			else if (currentPage == PageType.PlayerOfTheWeek)
			{
				CloseTopOfTheWeek();
			}
			else if (currentPage == PageType.PopupNotEnoughHeart)
			{
				ClosePopupAndSelectItem();
			}
			else if (currentPage == PageType.Setting)
			{
				SettingController.Instance.CloseSetting();
			}
			else if (currentPage == PageType.Term)
			{
				SettingController.Instance.CloseTerm();
			}
			else if (currentPage == PageType.TopPopup)
			{
				TopController.Instance.ClosePopup();
			}
			else if (currentPage == PageType.Tutorial)
			{
				TutorialController.Instance.CloseTutorial();
			}
			else if (currentPage == PageType.VipAddTel)
			{
				VIPUIController.Instance.CloseTopupSMS();
			}
			else if (currentPage == PageType.Vipshop1)
			{
				VIPUIController.Instance.HideVIPPanel();
			}
			else if (currentPage == PageType.Vipshop2)
			{
				VIPUIController.Instance.HideVIPStore();
			}
			else if (currentPage == PageType.Vipshop3)
			{
				VIPUIController.Instance.CloseTopupPopup();
			}
			else if (currentPage == PageType.VipTelSuccess)
			{
				VIPUIController.Instance.CloseTelSuccessPanel();
			}
		}
	}

	/// <summary>
	/// Opens the pet panel for the first-time pick. Setting the page back to Loading stops Escape
	/// from closing it, and hiding the close button, the characters from index 4 on and the costs
	/// leaves only the first four as free choices. ChangePet's first-pick branch undoes each of
	/// these steps.
	/// </summary>
	void SelectFirstCharacter()
	{
		OpenPetPanel();
		currentPage = PageType.Loading;
		closePetBT.gameObject.SetActive(false);
		for (int i = 4; i < characterList.Count; i++)
		{
			characterList[i].gameObject.SetActive(false);
		}
		HideCost();
		characterList[0].transform.parent.GetComponent<UIGrid>()
			.repositionNow = true;
	}

	/// <summary>
	/// Fills the bar as the fraction of the daily invite maximum and hides one ruby per 5 invites
	/// already earned; for example, 12 invites gives ruby 2, which hides entries 0 and 1.
	/// </summary>
	void SetupInviteProgressBar()
	{
		inviteProgressBar.value = playerProfile.inviteCnt * 1f/settingConfig.MaxInviteFriendsPerDay;
		int ruby = playerProfile.inviteCnt/5;
		for (int i = 0; i < inviteRubyList.Count; i++)
		{
			if (i < ruby)
			{
				inviteRubyList[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// Runs from the Invoke in Start unless Update cancels it first.
	/// </summary>
	void LostConnected()
	{
		isLostConnected = true;
		lostConnectPopupPanel.SetActive(true);
	}

	/// <summary>
	/// Builds a countdown such as 1 day, 3 h, 5 min, 7 s into "1d 03:05:07 to go."; the day part
	/// appears only when at least one day remains, and the other fields are zero-padded to two
	/// digits.
	/// </summary>
	void SetupNextSessionLB ()
	{

		string day = string.Empty;
		string hour = string.Empty;
		string min = string.Empty;
		string sec = string.Empty;

		if (CloudControl.Instance.NextSessionTimeSpan.Days > 0)
		{
			day = CloudControl.Instance.NextSessionTimeSpan.Days + "d ";
		}

		if (CloudControl.Instance.NextSessionTimeSpan.Hours > 9)
		{
			hour = CloudControl.Instance.NextSessionTimeSpan.Hours + ":";
		}
		else
		{
			hour = "0" + CloudControl.Instance.NextSessionTimeSpan.Hours + ":";
		}
		
		if (CloudControl.Instance.NextSessionTimeSpan.Minutes > 9)
		{
			min = CloudControl.Instance.NextSessionTimeSpan.Minutes + ":";
		}
		else
		{
			min = "0" + CloudControl.Instance.NextSessionTimeSpan.Minutes + ":";
		}
		
		if (CloudControl.Instance.NextSessionTimeSpan.Seconds > 9)
		{
			sec = CloudControl.Instance.NextSessionTimeSpan.Seconds + " to go.";
		}
		else
		{
			sec = "0" + CloudControl.Instance.NextSessionTimeSpan.Seconds + " to go.";
		}

		weeklyRankingLB.text = day + hour + min + sec;
	}

	void GetDailyReward()
	{
			Debug.Log("GetDailyReward");
			// Calls the Parse cloud function with the user id; failures are only logged, and a
			// success passes the returned string to SetDailyReward.
			var parameters = new Dictionary<string, object>() { { "uid", Social.UserID } };
			ParseCloud.CallFunctionAsync<string>("getDailyReward", parameters)
				.ContinueWith(task => {
				if (task.IsFaulted || task.IsCanceled) {
					Debug.Log ("isFaulted: " + task.IsFaulted + " isCanceled: " + task.IsCanceled);

					if (task.Exception != null) {
						foreach (var e in task.Exception.InnerExceptions) {
							ParseException parseException = e as ParseException;
							Debug.Log("Parse CloudCallStr Error:  " + e.Message + (parseException != null ? ",  " + parseException.Code : ""));
						}
					}
				}
				else if (task.IsCompleted)
				{
					SetDailyReward(task.Result);
				}
			});
	}

	void SetDailyReward(string str)
	{
		Debug.Log ("DailyReward: " + str);
	}

	/// <summary>
	/// Builds the friend rows, disables scrolling for three or fewer, then asks CloudControl
	/// whether a player-of-the-week popup is needed. When it is not, loading finishes here;
	/// otherwise GetPlayerOfTheWeekCallback finishes it.
	/// </summary>
	void GetTopFriendCallback()
	{
		Debug.Log("GetTopFriendCallback " + CloudControl.Instance.TopFriend.Count);

		if(CloudControl.Instance.TopFriend.Count > 0)
		{
			SetupUser(CloudControl.Instance.TopFriend, uiTopFriendList, topFriendGrid, topFriendScrollView, false);
		}
		if (CloudControl.Instance.TopFriend.Count <= 3) topFriendScrollView.enabled = false;
		if (CloudControl.Instance.TopFriend.Count > 3) topFriendScrollView.enabled = true;

		if (!CloudControl.Instance.CheckShowTopRank(topOfTheWeekList, new Cloud.CloudCallback(GetPlayerOfTheWeekCallback)))
		{
			isLoadingFinish = true;
		}
	}

	/// <summary>
	/// Fills the world tab; unlike the friend callback, it does not affect loading completion.
	/// </summary>
	void GetTopWorldCallback()
	{
		Debug.Log("GetTopWorldCallback " + CloudControl.Instance.TopWorld.Count);

		if (CloudControl.Instance.TopWorld.Count > 0)
		{
			SetupUser(CloudControl.Instance.TopWorld, uiTopWorldList, topWorldGrid, topWorldScrollView, true);
			if (CloudControl.Instance.TopWorld.Count <= 3) topWorldScrollView.enabled = false;
		}
	}

	/// <summary>
	/// Instantiates one row per entry under the grid, ranked from 1 in list order, records the row
	/// in the given list, and asks the grid to reposition.
	/// </summary>
	void SetupUser(List<UserInfo> dataList, List<UserSocialControl> userControlList, UIGrid grid, UIScrollView scrollview, bool isTopWorld)
	{
		if (grid == null) return;

		int count = 1;
		foreach(UserInfo data in dataList)
		{
			GameObject newGo = NGUITools.AddChild(grid.gameObject, userPF);
			UserSocialControl newScript = newGo.GetComponent<UserSocialControl>();
			newScript.SetupData(count, data, scrollview, isTopWorld);
			userControlList.Add(newScript);
			count ++;
		}
		grid.repositionNow = true;
	}
	
	/// <summary>
	/// Shows the popup only when the list is non-empty, setting currentPage so Escape closes it;
	/// loading is marked done either way.
	/// </summary>
	void GetPlayerOfTheWeekCallback()
	{
		if (topOfTheWeekList.Count > 0)
		{
			SetupUser(topOfTheWeekList, uiTopOfTheWeekList, topOfTheWeekGrid, null, true);
			currentPage = PageType.PlayerOfTheWeek;
			topOfTheWeekPanel.SetActive(true);
		}
		isLoadingFinish = true;
	}

	void GetGiftCallback()
	{
		// Adds one mail row per gift from the social layer, then refreshes the badge count.
		foreach(RequestInfo data in Social.Gifts)
		{
			GameObject newGo = NGUITools.AddChild(mailboxGrid.gameObject, mailPF);
			MailControl newScript = newGo.GetComponent<MailControl>();
			newScript.SetupData(data, mailboxScrollView);
			uiMailList.Add(newScript);
		}
		SetupMailNoti();
	}

	/// <summary>
	/// The badge shows the row count, capped as "99+" above 99, and hides at zero.
	/// </summary>
	void SetupMailNoti()
	{
		if (mailNotiGroup == null) return;
		
		if (uiMailList.Count > 99)
		{
			mailNotiGroup.SetActive(true);
			mailNotiLB.text = "99+";
		}
		else if (uiMailList.Count > 0)
		{
			mailNotiGroup.SetActive(true);
			mailNotiLB.text = string.Empty + uiMailList.Count;
		}
		else
		{
			mailNotiGroup.SetActive(false);
		}
	}

	/// <summary>
	/// Compares the clicked object against the two tab buttons; the shown tab's button is disabled
	/// so it cannot be pressed again.
	/// </summary>
	public void ChangeTab(GameObject btObj)
	{
		if (topFriendBT.gameObject == btObj)
		{
			topFriendGroup.transform.localPosition = Vector3.zero;
			topWorldGroup.transform.localPosition = Vector3.up * 10000f;
			topFriendBT.isEnabled = false;
			topWorldBT.isEnabled = true;
		}
		else if (topWorldBT.gameObject == btObj)
		{
			topWorldGroup.transform.localPosition = Vector3.zero;
			topFriendGroup.transform.localPosition = Vector3.up * 10000f;
			topFriendBT.isEnabled = true;
			topWorldBT.isEnabled = false;
		}
	}

	/// <summary>
	/// The top block sprite covers the top bar while the booster panel is open; HideBoostItemPanel
	/// removes it.
	/// </summary>
	public void PlayGame()
	{
		TopController.Instance.blockTopSpr.SetActive(true);
		boostItemPanel.SetActive(true);
		currentPage = PageType.Booster;
		UIAnimationController.Instance.TweenPositionIn(boostItemPanel);
	}

	/// <summary>
	/// With no connection, only the popup opens. VIP mode skips the heart cost; otherwise one heart
	/// is removed before the whale plays at 1 s and the scene loads at 1.6 s. Without hearts, the
	/// popup opens and Escape routes to ClosePopupAndSelectItem.
	/// </summary>
	public void GoToPlayScene()
	{
		if (!CloudControl.IsConnectingInternet)
		{
			LostConnectPanelControl.Instance.OpenPopup();
			return;
		}

		if (isLoadingToPlay) return;

		if (VIPManager.Instance.IsVIPMode)
		{
			currentPage = PageType.Loading;
			isLoadingToPlay = true;
			Invoke("WhaleBlackMoveIn", 1f);
			Invoke("GoToGamePlayScene", 1.6f);
			
			return;
		}
		if(HeartController.Instance.Canplay)
		{
			currentPage = PageType.Loading;
			isLoadingToPlay = true;

			Debug.Log("PlayGame");

			HeartController.Instance.RemoveHeart();
			Invoke("WhaleBlackMoveIn", 1f);
			Invoke("GoToGamePlayScene", 1.6f);
		} else {
			currentPage = PageType.PopupNotEnoughHeart;
			notEnoughHeartPopupPanel.SetActive(true);
			Debug.Log ("You don't have heart!!");
		}
	}

	void WhaleBlackMoveIn()
	{
		WhaleBlackAnimationController.Instance.MoveIn();
	}

	private void GoToGamePlayScene()
	{
		Application.LoadLevel("GamePlay");
	}

	public void CloseBoosterPanel()
	{
		currentPage = PageType.Main;
		UIAnimationController.Instance.TweenPositionOut(boostItemPanel);
		// Deactivation waits for the tween duration so the slide-out can play.
		Invoke("HideBoostItemPanel", UIAnimationController.Instance.TweenPosDuration);
	}
	
	void HideBoostItemPanel()
	{
		TopController.Instance.blockTopSpr.SetActive(false);
		boostItemPanel.SetActive(false);
	}

	public void InviteFriend()
	{
		currentPage = PageType.Loading;
		Social.Invite(new Social.SocialInviteSuccess(InviteCallback));
	}

	/// <summary>
	/// Credits invites up to the cap in this method: inviteCnt 18 with cnt 5 gives 18 + 5 = 23 &gt;
	/// 20, so inviteAmount = 5 - 3 = 2. That yields 400 money, and the ruby count goes from 18/5 =
	/// 3 to 20/5 = 4, so one diamond is added and SetInviteRuby(4) runs.
	/// </summary>
	void InviteCallback(bool succeeded, int cnt)
	{
		currentPage = PageType.Main;
		// At or above the daily maximum, nothing is credited, even on success.
		if (playerProfile.inviteCnt >= settingConfig.MaxInviteFriendsPerDay)
		{
			return;
		}
		if (succeeded)
		{
			int inviteAmount = 0;
			if (playerProfile.inviteCnt + cnt <= 20)
			{
				inviteAmount = cnt;
			}
			else
			{
				inviteAmount = cnt - (playerProfile.inviteCnt + cnt - 20);
				Debug.Log ("InviteCallback" + inviteAmount);
			}
			if (inviteAmount > 0)
			{
				TopController.Instance.AddMoney(inviteAmount * 200 + string.Empty);
				int currentRuby = playerProfile.inviteCnt/5;
				int afterRuby = (playerProfile.inviteCnt + inviteAmount)/5;
				if (currentRuby < afterRuby)
				{
					TopController.Instance.AddDiamond(afterRuby - currentRuby + string.Empty);
					SetInviteRuby(afterRuby);
				}
				// The invite time is stamped only on the first credited invite.
				if (playerProfile.inviteCnt == 0)
				{
					playerProfile.inviteTime = CloudControl.Instance.TimeStamp;
				}
				playerProfile.inviteCnt += inviteAmount;
				inviteProgressBar.value = 
					playerProfile.inviteCnt * 1f/settingConfig.MaxInviteFriendsPerDay;
				// Saves the profile after counters and currencies change; a null callback means
				// the result is not observed.
				Cloud.SaveProfile(null);
			}
		}
	}

	/// <summary>
	/// Tweens every ruby with an index below _ruby to the same target, offset from rubyPosition,
	/// and raises its panel depth. whichRubyInvite ends on the last index tweened, which Update
	/// then animates.
	/// </summary>
	void SetInviteRuby(int _ruby)
	{
		for (int i = 0; i < inviteRubyList.Count; i++)
		{
			if (i < _ruby)
			{
				Vector3 topos = new Vector3(rubyPosition.transform.localPosition.x - 70, 
				                            rubyPosition.transform.localPosition.y + 53, 0);
				TweenPosition.Begin(inviteRubyList[i], 1f, topos);
				inviteRubyList[i].transform.parent.parent.GetComponent<UIPanel>().depth = 7;
				isMoveRuby = true;
				whichRubyInvite = i;
			}
		}
	}

	/// <summary>
	/// Centering is delayed 0.19 s so the scale-in popup and the panel refresh happen first.
	/// </summary>
	public void OpenPetPanel()
	{
		ShowCost();
		currentPage = PageType.Pet;
		TopController.Instance.blockTopSpr.SetActive(true);
		petPanel.SetActive(true);
		uiPetPanel.Refresh();
		UIAnimationController.Instance.ScaleInPopup(petPanel);
		Invoke("MoveToCenterPet", 0.19f);
	}

	void MoveToCenterPet()
	{
		if (currentCharInfo != null)
			petCenterOnChild.CenterOn(currentCharInfo.transform);
	}

	/// <summary>
	/// Handles a pet button. With no pet yet, the tapped one is taken free, the forced-pick
	/// restrictions are lifted, and the balloon tutorial opens. Otherwise an unowned pet is bought
	/// outside VIP mode, and VIP mode stores the choice in a separate field. The profile is saved
	/// only when online.
	/// </summary>
	public void ChangePet(GameObject btObj)
	{
		CharacterInfoScript btScript = btObj.GetComponent<CharacterInfoScript>();

		if (playerProfile.currentCharacter == "[string]")
		{
			playerProfile.currentCharacter = btScript.CharacterData.id;
			petShowBT.spriteName = btScript.CharacterData.cardSpriteName;
			if (!playerProfile.characterList.Contains(btScript.CharacterData.id))
			{
				playerProfile.characterList.Add(btScript.CharacterData.id);
			}
			closePetBT.gameObject.SetActive(true);
			for (int i = 4; i < characterList.Count; i++)
			{
				characterList[i].gameObject.SetActive(true);
			}
			characterList[0].transform.parent.GetComponent<UIGrid>()
				.repositionNow = true;
			ShowCost();
			ClosePetPanel();
			balloonTutorPanel.SetActive(true);
		}
		else
		{
			if(!VIPManager.Instance.IsVIPMode &&
			   !playerProfile.characterList.Contains(btScript.CharacterData.id))
			{
				// A cost of 10000 or more is paid in money and one below 1000 in diamonds, both
				// parsed from profile strings. For example, cost 15000 with Money "12000" shows
				// the popup. A cost from 1000 to 9999 passes this check and is charged in diamonds
				// below.
				if ((btScript.CharacterData.cost >= 10000 && int.Parse(playerProfile.Money) < btScript.CharacterData.cost)
				    || (btScript.CharacterData.cost < 1000 && int.Parse(playerProfile.Diamond) < btScript.CharacterData.cost))
				{ 
					Debug.Log ("NotEnough Money");
					TopController.Instance.ShowPopup("Not enough money");
					return;
				}
				if (btScript.CharacterData.cost >= 10000)
				{
					TopController.Instance.RemoveMoney(btScript.CharacterData.cost+string.Empty);
				}else
				{
					TopController.Instance.RemoveDiamond(btScript.CharacterData.cost + string.Empty);
				}
				SoundController.Instance.PlaySFX(SoundController.SFXType.BUYITEM);
				if (!playerProfile.characterList.Contains(btScript.CharacterData.id))
				{
					playerProfile.characterList.Add(btScript.CharacterData.id);
				}
			}
			else
			{
				// Already owned, or VIP: only the pet's skill sound plays, with no charge.
				SoundController.Instance.PlayAnimalSFX(btScript.CharacterData.id + "_skill");
			}
			petShowBT.spriteName = btScript.CharacterData.cardSpriteName;
			if (VIPManager.Instance.IsVIPMode)
			{
				playerProfile.currentVIPCharacter = btScript.CharacterData.id;
			}else
			{
				playerProfile.currentCharacter = btScript.CharacterData.id;
			}
		}
		// Selected is called on the new choice without unselecting the previous one here;
		// UnselectedPetBT is the public method that clears all of them.
		currentCharInfo = btScript;
		currentCharInfo.Selected();
		
		if (!CloudControl.IsConnectingInternet)
		{
			LostConnectPanelControl.Instance.OpenPopup();
			return;
		}
		Cloud.SaveProfile(null);
	}

	public void UnselectedPetBT()
	{
		foreach (CharacterInfoScript script in characterList)
		{
			script.UnSelected();
		}
	}

	void HideCost()
	{
		foreach (CharacterInfoScript script in characterList)
		{
			script.HideCost();
		}
	}

	void ShowCost()
	{
		foreach (CharacterInfoScript script in characterList)
		{
			script.ShowCost();
		}
	}

	
 	public void ClosePetPanel()
	{
		currentPage = PageType.Main;
		UIAnimationController.Instance.ScaleOutPopup(petPanel);
		// The extra 0.1 s past ScaleDuration lets the scale-out finish before the panel and top
		// block are hidden.
		Invoke("HidePetPanel", UIAnimationController.Instance.ScaleDuration+0.1f);
	}

	void HidePetPanel()
	{
		TopController.Instance.blockTopSpr.SetActive(false);
		petPanel.SetActive(false);
	}

	public void OpenMailbox()
	{
		currentPage = PageType.Inbox;
		TopController.Instance.blockTopSpr.SetActive(true);
		mailboxPanel.SetActive(true);
		UIAnimationController.Instance.ScaleInPopup(mailboxPanel);
	}

	/// <summary>
	/// Called by a MailControl after a gift is accepted: the row is dropped from the list,
	/// destroyed, the grid is repositioned, and the badge is recounted.
	/// </summary>
	public void RemoveGift(MailControl gift)
	{
		uiMailList.Remove(gift);
		Destroy (gift.gameObject);
		mailboxGrid.repositionNow = true;
		SetupMailNoti();
	}

	public void CloseMailbox()
	{
		currentPage = PageType.Main;
		UIAnimationController.Instance.ScaleOutPopup(mailboxPanel);
		Invoke("HideMailbox", UIAnimationController.Instance.ScaleDuration+0.1f);
	}

	void HideMailbox()
	{
		mailboxPanel.SetActive(false);
		TopController.Instance.blockTopSpr.SetActive(false);
	}

	public void CloseTopOfTheWeek()
	{
		currentPage = PageType.Main;
		UIAnimationController.Instance.ScaleOutPopup(topOfTheWeekPanel);
		Invoke("HideTopOfTheWeek", UIAnimationController.Instance.ScaleDuration+0.1f);
	}

	void HideTopOfTheWeek()
	{
		topOfTheWeekPanel.SetActive(false);
	}

	/// <summary>
	/// Toggles a booster. An unselected item the player cannot afford opens the money shop instead;
	/// a selected one is refunded, and an unselected one is charged and its detail shown. The
	/// button's sprites are then swapped so its normal and disabled looks trade places, and a
	/// second press swaps them back.
	/// </summary>
	public void SelectUnSelectItem(GameObject btObj)
	{
		ItemInfoScript btScript = btObj.GetComponent<ItemInfoScript>();
		if (!SpecialController.HasItem(btScript.itemData) &&
		    int.Parse(playerProfile.Money) < btScript.itemData.cost )
		{
			boostItemDescriptionLB.text = settingConfig.labelData.BoostItemNotEnoughMoneyLabel;
			TopController.Instance.ShowMoneyShop();
			return;
		}

		if (SpecialController.HasItem(btScript.itemData))
		{
			boostItemDescriptionLB.text = settingConfig.labelData.BoostItemNormalDescription;
			TopController.Instance.AddMoney(btScript.itemData.cost + string.Empty);
		}
		else
		{
			boostItemDescriptionLB.text = btScript.itemData.detail;
			TopController.Instance.RemoveMoney(btScript.itemData.cost + string.Empty);
		}

		UIButton uibt = btObj.GetComponent<UIButton>();
		string tempSpr = uibt.normalSprite;
		uibt.normalSprite = uibt.disabledSprite;
		uibt.hoverSprite = uibt.disabledSprite;
		uibt.pressedSprite = tempSpr;
		uibt.disabledSprite = tempSpr;
		SpecialController.AddRemoveItem(btScript.itemData);
	}

	/// <summary>
	/// Closing the not-enough-heart popup also slides the booster panel out.
	/// </summary>
	public void ClosePopupAndSelectItem()
	{
		currentPage = PageType.Main;
		notEnoughHeartPopupPanel.SetActive(false);
		CloseBoosterPanel();
	}

	public void ClosePopupAndShowBuyHeart()
	{
		notEnoughHeartPopupPanel.SetActive(false);
		HeartController.Instance.ShowPurchaseHeart();
	}

	/// <summary>
	/// The balloon tutorial is shown after the first pet pick and leads straight into the welcome
	/// gift.
	/// </summary>
	public void CloseBalloonTutorial()
	{
		balloonTutorPanel.SetActive(false);
		welcomeGiftPanel.SetActive(true);
	}

	public void CloseWelcomeGift()
	{
		welcomeGiftPanel.SetActive(false);
	}

	/// <summary>
	/// Fades the black sprite in over 1 s, then loads Title at 1.6 s.
	/// </summary>
	public void BackToTitle() {
		TweenAlpha.Begin(blackSpr, 1f, 1f);
		Invoke("GoToTitle", 1.6f);
	}

	void GoToTitle()
	{
		Application.LoadLevel("Title");
	} 
}

/// <summary>
/// One mailbox row for a gift request. SetupData must run before use: it stores the request, links
/// drag-scrolling to the mailbox, and shows the sender's name.
/// </summary>
public class MailControl : MonoBehaviour {

	public UIDragScrollView dragScrollView;
	public UIButton getButton;
	public UILabel nameLabel;
	public UITexture picTexture;

	RequestInfo requestInfo;
	bool hasPicture;

	public void SetupData(RequestInfo _requestInfo, UIScrollView mainScrollView)
	{
		requestInfo = _requestInfo;
		dragScrollView.scrollView = mainScrollView;
		nameLabel.text = requestInfo.firstName + " " + requestInfo.lastName;
	}

	void Start () {
	
	}

	/// <summary>
	/// The sender picture may arrive after the row is built, so this polls until it is non-null and
	/// assigns it once.
	/// </summary>
	void Update () {
		if (!hasPicture && requestInfo != null && requestInfo.picture != null)
		{
			hasPicture = true;
			picTexture.mainTexture = requestInfo.picture;
		}
	}

	/// <summary>
	/// Shows the lobby loading panel until AcceptGiftHandler hides it, whether or not the accept
	/// succeeds.
	/// </summary>
	public void GetItem()
	{
		Social.AcceptGift(requestInfo.requestId.ToString(), new Social.SocialSuccessCallback(AcceptGiftHandler));
		LobbyController.Instance.loadingPanel.SetActive(true);
	}

	void AcceptGiftHandler(bool successed)
	{
		if (successed)
		{
			Debug.Log("Successed Get " + requestInfo.payload);
			// A payload matching "heart" in any letter case grants one heart; other payloads are
			// only removed from the list.
			if (requestInfo.payload.ToLower() == "heart")
			{
				HeartController.Instance.AddHeart(1 + string.Empty);
			}
			LobbyController.Instance.RemoveGift(this);
		}
		else
		{
			Debug.Log("Can't Accept Gift");
		}
		LobbyController.Instance.loadingPanel.SetActive(false);
	}
}
