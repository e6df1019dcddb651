/*
 * Checks the lobby after sign-in: leaderboards, the weekly countdown, hearts, the top bar, VIP
 * controls, the daily reward, page changes and the back key. Each test seeds the server's Parse
 * tables through AddRow and SaveRow before signing in, since the lobby reads them while loading.
 * Board turns a leaderboard grid into lines of rank, name, score and a vip flag, and Shown reads
 * the host's scene dump, so the checks compare text rather than widgets. Tests that fix
 * ParseServer.Now restore the real clock in finally so it cannot reach later tests.
 */
using System;
using System.Linq;
using NorriLix;
using Parse;
using UnityEngine;
using Xunit;

public class LobbyTests : GameTest
{
	private static LobbyController Lobby
	{
		get { return LobbyController.Instance; }
	}

	private static bool Shown(string name)
	{
		// True when the host's scene dump names the object in brackets. A hidden panel drops out
		// of the dump, as the tab test shows with the hidden grid.
		return GameHost.Show().Contains("[" + name + "]");
	}

	private static void AddRow(string table, params object[] cells)
	{
		ParseObject row = new ParseObject(table);
		// Cells come as name, value pairs. An odd count makes cells[i + 1] throw
		// IndexOutOfRangeException, and a name that is not a string throws InvalidCastException.
		for (int i = 0; i < cells.Length; i += 2) row[(string)cells[i]] = cells[i + 1];
		ParseServer.Rows(table).Add(row);
	}

	// The signed-in player's cloud profile: a cat owner with 2000 coins.
	private static void SaveRow(string uid, string network, int exp, int weekShown, int hearts = 5)
	{
		// HeartUpdate is the server clock in Unix seconds, cast to int. weekShown fills
		// IsCheckShowTopRank, and hearts sets the heart count, five unless given.
		AddRow("Save", "uid", uid, "network", network, "HeartUpdate", (int)new DateTimeOffset(ParseServer.Now()).ToUnixTimeSeconds(),
			"PlayerProfile", "<PlayerProfile><Money>2000</Money><Diamond>5</Diamond><Exp>" + exp + "</Exp><Heart>" + hearts + "</Heart>"
			+ "<IsCheckShowTopRank>" + weekShown + "</IsCheckShowTopRank><CurrentCharacter>cat</CurrentCharacter>"
			+ "<MyCharacter><Character>cat</Character></MyCharacter></PlayerProfile>");
	}

	private static int Week(int back)
	{
		// Sessions count back from that of the first Score row, so Week(0) is its session and
		// Week(1) the one before.
		return Convert.ToInt32(ParseServer.Rows("Score")[0]["Session"]) - back;
	}

	private static string[] Board(UIGrid grid)
	{
		// Rows follow child order in the grid. Each joins rank, name and score with spaces and
		// adds " vip" when the mark is active, such as "2 name 8600 vip".
		return grid.transform.Cast<Transform>().Select(t => t.GetComponent<UserSocialControl>())
			.Select(u => u.rankLabel.text + " " + u.nameLabel.text + " " + u.scoreLabel.text + (u.vipMark.activeSelf ? " vip" : "")).ToArray();
	}

	[Fact]
	public void LobbyLoadsBoardsCountdownHeartsTopBarAndVip()
	{
		ParseServer.Rows("Credit").Clear();
		// A Save row with 100 exp and the week's top already shown lets the lobby open straight on
		// its main page.
		SaveRow("10001", "Facebook", 100, 1);
		ToLobbyAsFacebook();

		Assert.False(Lobby.loadingPanel.activeSelf);
		Assert.Equal(PageType.Main, Lobby.currentPage);
		// Friends are ranked by weekly score, and scoreless friends follow at 0.
		Assert.Equal(new[] { "1 Ann Lee 12400", "2 Bob Kay 8600 vip", "3 Sam Stand 0", "4 Cat Moe 0" }, Board(Lobby.topFriendGrid));
		Assert.Equal(4, Lobby.topWorldGrid.transform.childCount);
		Assert.Matches(@"^(\dd )?\d\d:\d\d:\d\d to go\.$", Lobby.weeklyRankingLB.text);
		Assert.Equal(5, Script<HeartController>().heartList.Count(h => h.gameObject.activeSelf));
		TopController top = Script<TopController>();
		// Exp 100 is 30 past level 3's start at 70 (20 plus level 2's 50), shown as 30%.
		Assert.Equal(new[] { "3", "30%", "2000", "5" }, new[] { top.levelLB.text, top.expPercentLB.text, top.moneyLB.text, top.diamondLB.text });
		VIPUIController vip = Script<VIPUIController>();
		Assert.True(vip.vipBT.isEnabled);
		Assert.False(vip.vipTimePanel.activeSelf);
		Assert.True(Lobby.freecoinBT.isEnabled && Lobby.mailBT.isEnabled && Lobby.inviteBT.isEnabled);
		Assert.Equal("cat", Lobby.petShowBT.spriteName);
	}

	[Fact]
	public void LobbyLoadsWithoutTheAppRowAndWithAFriendsHeartOnlySave()
	{
		ParseServer.Rows("App").Clear();
		// A friend's Save row holding only HeartUpdate, with the App row gone, must still let the
		// lobby finish loading.
		AddRow("Save", "uid", "10004", "network", "Facebook", "HeartUpdate", 0);
		ToLobbyAsFacebook();

		Assert.False(Lobby.loadingPanel.activeSelf);
		Assert.Equal(new[] { "1 Ann Lee 12400", "2 Bob Kay 8600 vip", "3 Sam Stand 0", "4 Cat Moe 0" }, Board(Lobby.topFriendGrid));
		Assert.Contains("CheckShowTelBT: True", log.ToString());
	}

	[Fact]
	public void GuestLobbySwitchesOffFacebookParts()
	{
		ToLobbyAsGuest();

		// Each refused command answers "<name> is off", joined by newlines in command order. All
		// five Facebook-only controls are off for a guest.
		Assert.Equal("freecoinBT is off\nOffer(Clone) is off\nmailBT is off\ninviteBT is off\nvipBT is off",
			Do("Offerwall Open", "Offer#0 OpenUrl", "Lobby OpenMailbox", "Lobby InviteFriend", "VIP ShowVIPPanel"));
		Assert.False(Lobby.missionPanel.activeSelf);
		Assert.True(Shown("privateBaceToTitleBT"));
		// The guest's last name is empty, hence the two spaces before the 0 score.
		Assert.Equal(new[] { "1 Guest  0" }, Board(Lobby.topFriendGrid));
		Assert.Equal(1, Lobby.topWorldGrid.transform.childCount);
		// No daily reward is requested for a guest.
		Assert.DoesNotContain("GetDailyReward", log.ToString());
		Assert.False(Lobby.loadingPanel.activeSelf);
	}

	[Fact]
	public void CloseTapsNeedTheirPanelShowing()
	{
		ToLobbyAsFacebook();
		Do("GotCredit Close", "wait 1");
		// After the credit panel closes, each further close is refused because its panel is no
		// longer up.
		Assert.Equal("topOfTheWeekPanel is off\npanel is off\nlostConnectPopup is off",
			Do("Lobby CloseTopOfTheWeek", "GotCredit Close", "LostConnect ClosePopup"));
		Assert.Equal("Lobby", Scene);

		Do("News OpenNews", "wait 1");
		// An accepted command answers with an empty string, and a second close is refused.
		Assert.Equal("", Do("News CloseNews", "wait 1"));
		Assert.Equal("newsPanel is off", Do("News CloseNews"));
	}

	[Fact]
	public void ChangeTabSwitchesFriendsAndWorld()
	{
		ToLobbyAsGuest();
		Do("Lobby ChangeTab topWorldBT");
		// The tab's group moves to the origin and its button is disabled, so the same tab is
		// refused. The other grid leaves the scene dump.
		Assert.Equal(Vector3.zero, Lobby.topWorldGroup.transform.localPosition);
		Assert.Equal("topWorldBT is off", Do("Lobby ChangeTab topWorldBT"));
		Assert.True(Lobby.topFriendBT.isEnabled);
		Assert.DoesNotContain("topFriendGrid", GameHost.Show());

		Do("Lobby ChangeTab topFriendBT");
		Assert.Equal(Vector3.zero, Lobby.topFriendGroup.transform.localPosition);
		Assert.False(Lobby.topFriendBT.isEnabled);
		Assert.True(Lobby.topWorldBT.isEnabled);
		Assert.DoesNotContain("topWorldGrid", GameHost.Show());
	}

	[Fact]
	public void PlayerOfTheWeekShowsLastWeeksTopFive()
	{
		// 1500 exp and a top-of-week flag of 0 make the lobby open on last week's top five.
		SaveRow("10001", "Facebook", 1500, 0);
		string[] names = { "Eve Top", "Max Mid", "Lou Low", "Ned Last" };
		int[] scores = { 20000, 11000, 5000, 3000 };
		// These four last-week scores merge with the two friends' last-week scores already on the
		// server. Sorted down, the fourth added row, at 3000, falls out as sixth.
		for (int i = 0; i < 4; i++)
		{
			AddRow("Score", "uid", "2000" + i, "network", "Facebook", "first_name", names[i].Split()[0], "last_name", names[i].Split()[1],
				"score", scores[i], "Session", Week(1));
		}
		// The top scorer's Save row holds only HeartUpdate, and the board must still load.
		AddRow("Save", "uid", "20000", "network", "Facebook", "HeartUpdate", 0);
		ToLobbyAsFacebook();

		Assert.True(Lobby.topOfTheWeekPanel.activeSelf);
		Assert.Equal(PageType.PlayerOfTheWeek, Lobby.currentPage);
		Assert.Equal(new[] { "1 Eve Top 20000", "2 Ann Lee 15200", "3 Max Mid 11000", "4 Bob Kay 9100", "5 Lou Low 5000" },
			Board(Lobby.topOfTheWeekGrid));
		// Showing the panel sets IsCheckShowTopRank to 1.
		Assert.Equal(1, Profile.IsCheckShowTopRank);
		Assert.False(Lobby.loadingPanel.activeSelf);

		Do("Lobby CloseTopOfTheWeek", "wait 0.5");
		Assert.False(Lobby.topOfTheWeekPanel.activeSelf);
		Assert.Equal(PageType.Main, Lobby.currentPage);
	}

	[Fact]
	public void BackKeyClosesPlayerOfTheWeek()
	{
		SaveRow("10001", "Facebook", 1500, 0);
		ToLobbyAsFacebook();
		Do("key Escape", "wait 0.5");
		Assert.False(Lobby.topOfTheWeekPanel.activeSelf);
		Assert.Equal(PageType.Main, Lobby.currentPage);
	}

	[Theory]
	[InlineData("Facebook", 0, false, 0, 1)]
	[InlineData("Facebook", 1500, true, 0, 0)]
	[InlineData("Facebook", 1500, false, 1, 1)]
	[InlineData("Private", 1500, false, 0, 0)]
	public void PlayerOfTheWeekNeedsExpAndNoScoreThisWeek(string network, int exp, bool scored, int shownBefore, int shownAfter)
	{
		// Rows, in order: exp 0 never shows the panel yet sets the flag; a score this week keeps
		// it hidden and the flag at 0; a flag already at 1 stays; a guest on the Private network
		// never sees it and keeps 0.
		string uid = network == "Private" ? "guest42" : "10001";
		// The guest id in PlayerPrefs makes the guest sign-in use uid guest42, which matches the
		// Save row.
		PlayerPrefs.SetString("GuestID", "guest42");
		SaveRow(uid, network, exp, shownBefore);
		if (scored) AddRow("Score", "uid", uid, "network", network, "first_name", "Sam", "last_name", "Stand", "score", 500, "Session", Week(0));
		ToTitle();
		Do(network == "Private" ? "Title StartGameFromGuest" : "Title StartGame", "wait 3");

		// Exp matching the Save row proves the cloud profile was loaded before the checks.
		Assert.Equal(exp, Profile.Exp);
		Assert.False(Lobby.topOfTheWeekPanel.activeSelf);
		Assert.Equal(PageType.Main, Lobby.currentPage);
		Assert.Equal(shownAfter, Profile.IsCheckShowTopRank);
	}

	[Fact]
	public void BoardsFillScorelessFriendsAndKeepFriendsToFriends()
	{
		// Three scores this week: the player's own, a non-friend's that only the world board
		// shows, and one filed under the Private network for a Facebook friend. Both boards ignore
		// that last row and show that friend at 0.
		AddRow("Score", "uid", "10001", "network", "Facebook", "first_name", "Sam", "last_name", "Stand", "score", 10000, "Session", Week(0));
		AddRow("Score", "uid", "30000", "network", "Facebook", "first_name", "Zed", "last_name", "Quinn", "score", 30000, "Session", Week(0));
		AddRow("Score", "uid", "10004", "network", "Private", "first_name", "Cat", "last_name", "Moe", "score", 50000, "Session", Week(0));
		ToLobbyAsFacebook();

		Assert.Equal(new[] { "1 Ann Lee 12400", "2 Sam Stand 10000", "3 Bob Kay 8600 vip", "4 Cat Moe 0" }, Board(Lobby.topFriendGrid));
		Assert.Equal(new[] { "1 Zed Quinn 30000", "2 Ann Lee 12400", "3 Sam Stand 10000", "4 Bob Kay 8600 vip", "5 Cat Moe 0" },
			Board(Lobby.topWorldGrid));
		// The weekly high score comes from the player's own row this week.
		Assert.Equal(10000, CloudControl.Instance.WeeklyHighScore);
	}

	[Fact]
	public void FullFriendBoardGetsNoFill()
	{
		// The wait lets CloudControl exist. With the limit at 3, the friend board holds the two
		// scored friends and no scoreless fill.
		Do("wait 0.1");
		CloudControl.Instance.limitTopFriend = 3;
		ToLobbyAsFacebook();
		Assert.Equal(new[] { "1 Ann Lee 12400", "2 Bob Kay 8600 vip" }, Board(Lobby.topFriendGrid));
	}

	[Theory]
	[InlineData("2026-12-08T10:12:30Z", "5d 13:47:22 to go.")]
	[InlineData("2026-12-13T20:52:50Z", "03:07:02 to go.")]
	public void WeeklyCountdownLabel(string now, string label)
	{
		// The server clock is fixed for the lobby load and restored in finally, so a failure
		// cannot leave it fixed for later tests.
		ParseServer.Now = () => DateTime.Parse(now).ToUniversalTime();
		try
		{
			ToLobbyAsGuest();
			Assert.Equal(label, Lobby.weeklyRankingLB.text);
		}
		finally
		{
			ParseServer.Now = () => DateTime.UtcNow;
		}
	}

	[Fact]
	public void CountdownStartsNewWeekAtZero()
	{
		// The clock is set 2.5 s before the week ends. The week rolls over while the lobby loads,
		// so the session grows by one and the countdown restarts near seven days.
		ParseServer.Now = () => new DateTime(2026, 12, 13, 23, 59, 57, 500, DateTimeKind.Utc);
		try
		{
			// The second lets CloudControl read the current session before it rolls over.
			Do("wait 1");
			int week = CloudControl.Instance.currentSession;
			ToLobbyAsGuest();
			Assert.Equal("6d 23:59:53 to go.", Lobby.weeklyRankingLB.text);
			Assert.Equal(week + 1, CloudControl.Instance.currentSession);
		}
		finally
		{
			ParseServer.Now = () => DateTime.UtcNow;
		}
	}

	[Fact]
	public void DailyRewardAskedForSignedInPlayer()
	{
		ToLobbyAsFacebook();
		// The reward is granted for the server's date. A second sign-in on the same day after
		// Restart is told it was already given.
		Assert.Contains("DailyReward: Daily reward given for " + ParseServer.Now().ToString("yyyy-MM-dd"), log.ToString());
		Restart();
		Do("Title StartGame", "wait 3");
		Assert.Contains("DailyReward: Daily reward already given today", log.ToString());
	}

	[Fact]
	public void BackToTitleFadesThenLoadsTitle()
	{
		ToLobbyAsGuest();
		// At 1.1 s the fade to black is complete but the Title scene has not loaded. By 1.6 s it
		// has.
		Do("Lobby BackToTitle", "wait 1.1");
		Assert.Equal("Lobby", Scene);
		Assert.Equal(1f, Lobby.blackSpr.GetComponent<UISprite>().alpha);
		Do("wait 0.5");
		Assert.Equal("Title", Scene);
	}

	[Fact]
	public void BackKeyClosesSettingTermAndNews()
	{
		// IsCheckShowTopRank 1 keeps the week's top panel from opening over the lobby.
		SaveRow("10001", "Facebook", 0, 1);
		ToLobbyAsFacebook();
		foreach (string[] page in new[] { new[] { "Setting OpenSetting", "settingPanel" }, new[] { "Setting OpenTerm", "termPanel" },
			new[] { "News OpenNews", "newsPanel" } })
		{
			Do(page[0], "wait 0.5");
			Assert.True(Shown(page[1]));
			Do("key Escape", "wait 0.5");
			Assert.False(Shown(page[1]));
			Assert.Equal(PageType.Main, Lobby.currentPage);
		}
		Assert.False(Shown("settingPanel"));
		// A line the host cannot parse comes back as an error message rather than throwing.
		Assert.Equal("can't read the line: Cloud GetNews x", Do("Cloud GetNews x"));
	}

	[Theory]
	[InlineData("Lobby PlayGame", PageType.Booster, "boostItemPanel")]
	[InlineData("Heart ShowPurchaseHeart", PageType.Heartshop, "purchaseHeartPanel")]
	[InlineData("Top ShowDiamondShop", PageType.Jewelshop, "diamondShopPanel")]
	[InlineData("Top ShowMoneyShop", PageType.Moneyshop, "moneyShopPanel")]
	[InlineData("Lobby OpenPetPanel", PageType.Pet, "petPanel")]
	[InlineData("Lobby GoToPlayScene", PageType.PopupNotEnoughHeart, "notEnoughHeartPopupPanel")]
	[InlineData("Top ShowPopup Hi", PageType.TopPopup, "popupPanel")]
	[InlineData("Tutorial OpenTutorial", PageType.Tutorial, "tutorialPanel")]
	[InlineData("VIP ShowVIPPanel", PageType.Vipshop1, "vipPanel")]
	[InlineData("VIP ShowVIPPanel;VIP ShowVIPStore", PageType.Vipshop2, "buyByCreditPanel")]
	[InlineData("VIP OpenTopupSMS", PageType.VipAddTel, "addTelPanel")]
	public void BackKeyClosesTheOpenPage(string open, PageType page, string panel)
	{
		// With no hearts, GoToPlayScene opens the not-enough-heart popup. The flag of 1 keeps the
		// week's top panel closed.
		SaveRow("10001", "Facebook", 0, 1, 0);
		ToLobbyAsFacebook();
		// Semicolons separate steps that open nested pages, such as the VIP store inside the VIP
		// panel.
		Do(open.Split(';'));
		Do("wait 0.5");
		Assert.Equal(page, Lobby.currentPage);
		Assert.True(Shown(panel));

		Do("key Escape", "wait 0.5");
		Assert.Equal(PageType.Main, Lobby.currentPage);
		Assert.False(Shown(panel));
	}

	[Fact]
	public void BackKeyLeavesFirstPetPickOpen()
	{
		ToLobbyAsGuest();
		// A new guest lands on the Loading page with the first pet pick open. Escape leaves it
		// open, so a pet must be chosen.
		Assert.Equal(PageType.Loading, Lobby.currentPage);
		Do("key Escape", "wait 0.5");
		Assert.True(Shown("petPanel"));
	}
}
