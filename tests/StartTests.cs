/*
 * Covers the launch path from the Init scene through Term and Title into the Lobby, and what
 * happens when the connection drops along the way. Tests set up the fake server, device or store
 * first, then drive the scenes with Do commands and check scenes, panels, Profile values and
 * PlayerPrefs. AddRow seeds ParseServer tables from alternating column names and values, and
 * ProfileXml builds the saved profile text that sign-in loads. Shown checks the GameHost dump for
 * a bracketed object name, and PopupOpen reads the shared lost-connection popup.
 */
using System.Linq;
using NorriLix;
using Parse;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	private static bool Shown(string name)
	{
		return GameHost.Show().Contains("[" + name + "]");
	}

	private static bool PopupOpen
	{
		get { return Script<LostConnectPanelControl>().popupGObj.activeSelf; }
	}

	private static void AddRow(string table, params object[] cells)
	{
		ParseObject row = new ParseObject(table);
		// Cells come in name, value pairs; an odd count throws an index error on the last name.
		for (int i = 0; i < cells.Length; i += 2) row[(string)cells[i]] = cells[i + 1];
		ParseServer.Rows(table).Add(row);
	}

	private static string ProfileXml(string money, string diamond)
	{
		// A minimal profile with 5 hearts and the dog as the only pet, so only the coin and
		// diamond values change between tests.
		return "<PlayerProfile><Money>" + money + "</Money><Diamond>" + diamond + "</Diamond><Heart>5</Heart>"
			+ "<CurrentCharacter>dog</CurrentCharacter><MyCharacter><Character>dog</Character></MyCharacter></PlayerProfile>";
	}

	[Fact]
	public void FirstLaunchGoesToTermAndLaterOnesToTitle()
	{
		// Init lasts about four seconds: still Init at 3.9 and Term by 4.1.
		Do("wait 3.9");
		Assert.Equal("Init", Scene);
		Do("wait 0.2");
		Assert.Equal("Term", Scene);
		Assert.True(PlayerPrefs.HasKey("Term"));

		// The Term key saved on the first launch sends every later start straight to Title.
		Restart();
		Assert.Equal("Title", Scene);
	}

	[Fact]
	public void TermsGoToTitle()
	{
		Do("wait 4.1", "Term GoToTitle");
		Assert.Equal("Title", Scene);
		Assert.True(Shown("guestBT"));
		Do("wait 20");   // each cloud strip has wrapped once and still joins its other strip
		foreach (TitleCloudMoveController strip in Obj("Title").GetComponentsInChildren<TitleCloudMoveController>())
		{
			// Each pair of cloud strips is kept 768 units apart, even after wrapping.
			Assert.Equal(768f, Mathf.Abs(strip.screen1.transform.localPosition.x - strip.screen2.transform.localPosition.x));
		}
	}

	[Fact]
	public void RootedDeviceDisablesEntryButtons()
	{
		// Must be set before the Title loads, because the title checks the device when it starts.
		Device.Rooted = true;
		ToTitle();
		TitleController title = Script<TitleController>();
		Assert.True(Shown("rootPanel"));
		Assert.False(title.playBT.isEnabled || title.logInFacebookBT.isEnabled || title.guestBT.isEnabled);
		// Both start commands hit disabled buttons, so Do reports them and the scene stays on
		// Title.
		Assert.Equal("guestBT is off\nplayBT or logInFacebookBT is off", Do("Title StartGameFromGuest", "Title StartGame", "wait 3"));
		Assert.Equal("Title", Scene);

		Do("Title CloseRootPanel");
		Assert.False(Shown("rootPanel"));
		// Closing the warning does not turn the buttons back on.
		Assert.False(title.guestBT.isEnabled);
	}

	[Fact]
	public void GuestSignInReadsWeeklyScoreAndCloudProfile()
	{
		PlayerPrefs.SetString("GuestID", "guest42");
		// Reuses the current week's Session from the first Score row, so the seeded 777 counts as
		// this week's score.
		object week = ParseServer.Rows("Score")[0]["Session"];
		AddRow("Score", "uid", "guest42", "network", "Private", "score", 777, "Session", week);
		AddRow("Save", "uid", "guest42", "network", "Private", "PlayerProfile", ProfileXml("4321", "7"));
		ToLobbyAsGuest();

		Assert.Equal("Lobby", Scene);
		Assert.Equal(Social.SocialNetwork.Private, Social.Network);
		Assert.Equal(777, CloudControl.Instance.WeeklyHighScore);
		Assert.Equal("4321", Script<TopController>().moneyLB.text);
		Assert.Equal("777", Obj("User").GetComponent<UserSocialControl>().scoreLabel.text);
		// A guest sign-in never stores the Connected key.
		Assert.False(PlayerPrefs.HasKey("Connected"));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void FacebookSignInLoadsProfileChecksVipAndKeepsConnected(bool vipNumber)
	{
		AddRow("Save", "uid", "10001", "network", "Facebook", "PlayerProfile", ProfileXml("900", "9"));
		AddRow("VIP", "uid", "10001", "tel", "0812345678");
		// Without this registration the saved number is not active, so the player stays non-VIP.
		if (vipNumber) VIPService.VipCheckService.RegisterActive("0812345678");
		ToLobbyAsFacebook();

		Assert.Equal("Lobby", Scene);
		Assert.Equal("10001", Social.UserID);
		Assert.Equal("9", Script<TopController>().diamondLB.text);
		Assert.Equal(vipNumber ? VIPType.ActiveUnLimitTime : VIPType.Nothing, VIPManager.Instance.vipType);
		Assert.Equal(1, PlayerPrefs.GetInt("Connected"));

		// A Facebook player has no back-to-title button, and after a restart only the play button
		// is offered.
		Assert.Equal("privateBaceToTitleBT is off", Do("Lobby BackToTitle"));
		Restart();
		Assert.True(Shown("playBT"));
		Assert.False(Shown("guestBT") || Shown("logInFacebookBT"));
	}

	[Theory]
	[InlineData("StartGame")]
	[InlineData("StartGameFromGuest")]
	public void OfflineSignInOpensPopupThatReturnsToTitle(string action)
	{
		ToTitle();
		Do("net off", "Title " + action, "wait 1");
		Assert.True(PopupOpen);
		// A failed sign-in leaves no user ID and stays on Title.
		Assert.Equal("", Social.UserID);
		Assert.Equal("Title", Scene);

		GameObject title = Obj("Title");
		Do("net on", "LostConnect ClosePopup");
		// Closing the popup loads a new Title object instead of reusing the old one.
		Assert.NotSame(title, Obj("Title"));
		Assert.False(PopupOpen);
		Do("Title " + action, "wait 3");
		Assert.Equal("Lobby", Scene);
	}

	[Theory]
	[InlineData("Title StartGame")]
	[InlineData("resume")]
	public void ConnectionBackReloadsSettingsAndMissions(string line)
	{
		// The network is cut before Title loads, so no server time or mission date arrives, but
		// the next session time still has a positive value.
		Do("net off");
		ToTitle();
		Do(line);
		Assert.Equal(0, CloudControl.Instance.TimeStamp);
		Assert.Equal(default(System.DateTime), MissionController.Instance.DateTime);
		Assert.True(CloudControl.Instance.NextSessionTimeSpan > System.TimeSpan.Zero);

		// With the network back, the same command loads the server timestamp and today's mission
		// date.
		Do("net on", line);
		Assert.True(CloudControl.Instance.TimeStamp > 0);
		Assert.Equal(ParseServer.Now().Date, MissionController.Instance.DateTime.ToUniversalTime().Date);
	}

	[Theory]
	[InlineData("wait 0", "Lobby GoToPlayScene")]
	[InlineData("Top ShowMoneyShop", "Top BuyMoney CoinPack#0")]
	[InlineData("Top ShowDiamondShop", "IAP Purchase DiamondPack#0")]
	[InlineData("VIP ShowVIPPanel;VIP ShowVIPStore", "VIP TopupVIP VIPPack#0")]
	public void OfflineLobbyActionOpensPopupAndChangesNothing(string open, string line)
	{
		ToLobbyAsFacebook();
		// The store would answer paid, so an empty history proves it was never called.
		Store.AppStore.AnswerPaid(true);
		string[] before = { Profile.Heart, Profile.Money, Profile.Diamond };
		// Some cases need two commands to open the page; they are separated by semicolons.
		Do(open.Split(';'));
		Do("net off", line, "wait 2");

		Assert.True(PopupOpen);
		Assert.Equal("Lobby", Scene);
		// Hearts, coins and diamonds are compared as one array, so any change fails the test.
		Assert.Equal(before, new[] { Profile.Heart, Profile.Money, Profile.Diamond });
		Assert.Empty(Store.AppStore.History);

		Do("LostConnect ClosePopup");
		// Closing the popup from the Lobby goes back to Title.
		Assert.Equal("Title", Scene);
	}

	[Fact]
	public void LobbyLoadingOverThirtySecondsShowsPopup()
	{
		ToTitle();
		Do("Title StartGameFromGuest", "net off", "wait 29");
		LobbyController lobby = LobbyController.Instance;
		Assert.Equal("Lobby", Scene);
		// The popup is not shown at 29 seconds of loading but is shown by 31, so the limit falls
		// between them.
		Assert.False(lobby.lostConnectPopupPanel.activeSelf);

		Do("wait 2");
		Assert.True(lobby.lostConnectPopupPanel.activeSelf);
		Assert.True(lobby.loadingPanel.activeSelf);
		Assert.Equal(PageType.Loading, lobby.currentPage);
	}

	[Fact]
	public void LoadedLobbyShowsNoTimeoutPopup()
	{
		ToLobbyAsGuest();
		Do("wait 30");
		Assert.False(LobbyController.Instance.loadingPanel.activeSelf);
		Assert.False(LobbyController.Instance.lostConnectPopupPanel.activeSelf);
	}

	[Fact]
	public void EscapeQuitsOnTitleAndClosesLobbyPage()
	{
		ToLobbyAsGuest();
		// The pet page is opened only after the welcome flow is closed, so Escape has a single
		// page to close.
		Do("Lobby ChangePet Pet#0", "Lobby CloseBalloonTutorial", "Lobby CloseWelcomeGift", "wait 1", "Lobby OpenPetPanel");
		Assert.Equal(PageType.Pet, LobbyController.Instance.currentPage);
		Do("key Escape", "wait 1");
		Assert.Equal(PageType.Main, LobbyController.Instance.currentPage);
		Assert.False(LobbyController.Instance.petPanel.activeSelf);

		Do("Lobby BackToTitle", "wait 2");
		// Escape on the Lobby has not quit; only Escape on Title sets Engine.Quit.
		Assert.False(Engine.Quit);
		Do("key Escape");
		Assert.True(Engine.Quit);
	}
}
