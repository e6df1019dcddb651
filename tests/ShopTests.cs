/*
 * Drives the shop, pet, booster, heart, VIP, mailbox, invite, tutorial, offerwall and news screens
 * through the GameTest harness. Each test sends text commands through Do, then checks the
 * singleton controllers, the Profile values and the rows the fake ParseServer keeps.
 * ToLobbyWithPet starts as a guest or Facebook player and picks the cat. ToLobbyWithHearts seeds a
 * Save row before the guest start, so the heart timestamp is read at sign-in. At replaces the
 * shared static ParseServer.Now and puts the real clock back in a finally block, so a failing test
 * cannot leave later tests on a stopped clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Facebook;
using NorriLix;
using Parse;
using Store;
using UnityEngine;
using VIPService;
using Xunit;

public class ShopTests : GameTest
{
	private static LobbyController Lobby
	{
		get { return LobbyController.Instance; }
	}

	private static TopController Top
	{
		get { return TopController.Instance; }
	}

	private static VIPUIController Vip
	{
		get { return VIPUIController.Instance; }
	}

	private static bool Shown(string name)
	{
		// The dump must contain the name right after a slash and before " [", so a nested path
		// such as "GotCredit/panel" matches by its last segments.
		return GameHost.Show().Contains("/" + name + " [");
	}

	private static int Hearts()
	{
		// Counts the heart icons that are switched on rather than reading Profile.Heart, so tests
		// check what the screen shows.
		return HeartController.Instance.heartList.Count(h => h.gameObject.activeSelf);
	}

	private static ParseObject SaveRow()
	{
		// Single throws when the player has no Save row or more than one, so every caller also
		// proves the save was not duplicated.
		return ParseServer.Rows("Save").Single(r => Equals(r["uid"], Social.UserID));
	}

	private static string[] Mails()
	{
		// Mail rows that were accepted are hidden and drop out of this list, so its length is the
		// number of gifts still waiting.
		return Engine.Objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<MailControl>()).Where(m => m != null)
			.Select(m => m.nameLabel.text).ToArray();
	}

	// A player who has picked the cat, in the Lobby.
	private void ToLobbyWithPet(bool facebook = false)
	{
		if (facebook) ToLobbyAsFacebook();
		else ToLobbyAsGuest();
		// Pet#0 is the cat. The balloon tutorial has to be closed before the welcome gift panel,
		// which opens only after the balloon closes.
		Do("Lobby ChangePet Pet#0", "Lobby CloseBalloonTutorial", "Lobby CloseWelcomeGift", "wait 0.5");
	}

	// A saved guest cat owner whose hearts were last updated on the server that many seconds ago.
	private void ToLobbyWithHearts(int hearts, int secondsAgo)
	{
		ToTitle();
		// The guest ID must match the uid of the seeded row, or sign-in would create a fresh save
		// and ignore the hearts.
		PlayerPrefs.SetString("GuestID", "guest1");
		Profile.Heart = hearts.ToString();
		Profile.currentCharacter = "cat";
		Profile.characterList = new List<string> { "cat" };
		ParseObject row = new ParseObject("Save");
		row["uid"] = "guest1";
		row["network"] = "Private";
		// The timestamp is taken from ParseServer.Now, so it moves with At or GameClock; for
		// example, 600 seconds ago is ten minutes of refill already earned.
		row["HeartUpdate"] = (int)new DateTimeOffset(ParseServer.Now()).ToUnixTimeSeconds() - secondsAgo;
		ParseServer.Rows("Save").Add(row);
		Do("Title StartGameFromGuest", "wait 3");
	}

	// Runs the test with the server clock stopped at that time.
	private static void At(DateTime now, Action test)
	{
		ParseServer.Now = () => now;
		try
		{
			test();
		}
		finally
		{
			ParseServer.Now = () => DateTime.UtcNow;
		}
	}

	[Fact]
	public void NewPlayerPicksOneOfTheFirstFourPetsFree()
	{
		ToLobbyAsGuest();
		// A new player sees only the first four pets, and no close button, so a pet has to be
		// picked.
		Assert.Equal(4, Lobby.characterList.Count(p => p.gameObject.activeInHierarchy));
		Assert.False(Lobby.closePetBT.gameObject.activeSelf);

		Do("Lobby ChangePet Pet#3");
		Assert.Equal("panda", Profile.currentCharacter);
		// Money stays at the starting 1000, which shows the first pick is free.
		Assert.Equal("1000", Profile.Money);
		Assert.True(Lobby.balloonTutorPanel.activeSelf);
		Do("Lobby CloseBalloonTutorial");
		Assert.True(Lobby.welcomeGiftPanel.activeSelf);
		Do("Lobby CloseWelcomeGift");
		Assert.False(Lobby.welcomeGiftPanel.activeSelf);
		Assert.Contains("<CurrentCharacter>panda</CurrentCharacter>", SaveRow().Get<string>("PlayerProfile"));
	}

	[Fact]
	public void LaterPetsCostCoinsOrDiamondsAndShortShowsNotEnoughMoney()
	{
		ToLobbyWithPet();
		Profile.Money = "25000";
		Profile.Diamond = "40";

		// 25000 coins minus the rabbit's 20000 leaves 5000, and diamonds are untouched.
		Do("Lobby OpenPetPanel", "wait 0.3", "Lobby ChangePet Pet#2");   // rabbit: 20000 coins
		Assert.Equal(new[] { "5000", "40", "rabbit" }, new[] { Profile.Money, Profile.Diamond, Profile.currentCharacter });
		// 40 diamonds is under the lion's 50, so nothing is spent and the pet does not change.
		Do("Lobby ChangePet Pet#5");   // lion: 50 diamonds
		Assert.Equal("Not enough money", Top.popupLB.text);
		Assert.Equal(new[] { "5000", "40", "rabbit" }, new[] { Profile.Money, Profile.Diamond, Profile.currentCharacter });
		Do("Top ClosePopup", "Lobby ChangePet Pet#4");   // penguin: 30 diamonds
		// 40 minus the penguin's 30 leaves 10 diamonds.
		Assert.Equal(new[] { "5000", "10", "penguin" }, new[] { Profile.Money, Profile.Diamond, Profile.currentCharacter });
		Do("Lobby ChangePet Pet#3");   // panda: 20000 coins
		Assert.True(Top.popupPanel.activeSelf);
		// Switching back to a pet already owned costs nothing: balances stay at 5000 and 10.
		Do("Top ClosePopup", "Lobby ChangePet Pet#2");   // owned
		Assert.Equal(new[] { "5000", "10", "rabbit" }, new[] { Profile.Money, Profile.Diamond, Profile.currentCharacter });
		Assert.DoesNotContain("lion", Profile.characterList);
		Assert.DoesNotContain("panda", Profile.characterList);
		Assert.Contains("<CurrentCharacter>rabbit</CurrentCharacter>", SaveRow().Get<string>("PlayerProfile"));
	}

	[Fact]
	public void BoosterItemIsPaidAndThePanelCloses()
	{
		ToLobbyWithPet();
		Do("Lobby PlayGame", "wait 0.3", "Lobby SelectUnSelectItem Item#1");
		ItemInfoScript item = Obj("Item#1").GetComponent<ItemInfoScript>();

		// The booster's 500 is taken from the starting 1000 as soon as it is picked.
		Assert.Equal("500", Profile.Money);
		Assert.Equal("20% more coins this game.", Lobby.boostItemDescriptionLB.text);
		Assert.True(SpecialController.HasItem(item.itemData));
		Assert.Equal("ItemSelected", item.GetComponent<UISprite>().spriteName);
		Do("Lobby CloseBoosterPanel", "wait 0.3");
		Assert.False(Lobby.boostItemPanel.activeSelf);
		Assert.Equal(PageType.Main, Lobby.currentPage);
	}

	[Fact]
	public void BoosterRefundsOnUnselectAndShortOpensTheCoinShop()
	{
		ToLobbyWithPet();
		Do("Lobby PlayGame", "wait 0.3", "Lobby SelectUnSelectItem Item#3");   // More Time: 800
		ItemData time = Obj("Item#3").GetComponent<ItemInfoScript>().itemData, hint = Obj("Item#4").GetComponent<ItemInfoScript>().itemData;
		// Picking More Time takes 800 of the 1000 coins, leaving 200.
		Assert.Equal("200", Profile.Money);

		Do("Lobby SelectUnSelectItem Item#4", "wait 0.3");   // Hint: 300
		// Hint costs 300, which is more than 200, so it is not picked and the coin shop opens
		// instead.
		Assert.Equal("200", Profile.Money);
		Assert.False(SpecialController.HasItem(hint));
		Assert.Equal("Not enough coins for this item.", Lobby.boostItemDescriptionLB.text);
		Assert.Equal(PageType.Moneyshop, Lobby.currentPage);
		Assert.True(Shown("moneyShopPanel"));

		Do("Lobby SelectUnSelectItem Item#3");   // a picked item is refunded even when short
		// Unpicking refunds the 800 in full, back to 1000, even while the coin shop is open.
		Assert.Equal("1000", Profile.Money);
		Assert.False(SpecialController.HasItem(time));
		Assert.Equal("Pick items to boost your next game.", Lobby.boostItemDescriptionLB.text);
		Assert.Equal("Item", Obj("Item#3").GetComponent<UISprite>().spriteName);
	}

	[Fact]
	public void PlaySpendsAHeartAndWithoutHeartsOffersTheHeartShop()
	{
		ToLobbyWithPet();
		Profile.Heart = "0";
		Do("Lobby GoToPlayScene", "wait 2");
		// With no hearts the scene does not change and the out-of-hearts popup is shown instead.
		Assert.Equal("Lobby", Scene);
		Assert.True(Lobby.notEnoughHeartPopupPanel.activeSelf);
		Do("Lobby ClosePopupAndShowBuyHeart", "wait 0.3");
		Assert.Equal(PageType.Heartshop, Lobby.currentPage);
		Assert.True(Shown("purchaseHeartPanel"));

		Profile.Heart = "1";
		Do("Lobby GoToPlayScene", "wait 2");
		Assert.Equal("GamePlay", Scene);
		// Starting a game spends exactly one heart: 1 becomes 0.
		Assert.Equal("0", Profile.Heart);
	}

	[Fact]
	public void HeartsCountDownAndBuyHeartTradesDiamonds()
	{
		ToLobbyWithHearts(3, 60);
		HeartController heart = HeartController.Instance;
		Assert.Equal(3, Hearts());
		// Ten minutes per heart minus the 60 seconds already gone gives about 09:00; the pattern
		// allows 08 or 09 so the check does not depend on the seconds.
		Assert.Matches(@"^0[89]:\d\d$", heart.timeLabel.text);
		string shown = heart.timeLabel.text;
		Do("wait 2");
		// The label changes within two seconds, which shows the countdown is running.
		Assert.NotEqual(shown, heart.timeLabel.text);

		Do("Heart ShowPurchaseHeart", "wait 0.3", "Heart BuyHeart HeartPack#1");   // 5 hearts for 4 diamonds
		// 3 plus the pack's 5 gives 8 hearts, and 5 minus 4 diamonds leaves 1, but only five icons
		// can be lit.
		Assert.Equal(new[] { "8", "1" }, new[] { Profile.Heart, Profile.Diamond });
		Assert.Equal("Success", Top.popupLB.text);
		Assert.Equal(5, Hearts());
	}

	[Fact]
	public void ServerClockFollowsWaitAndTheNextStartGoesOnFromIt()
	{
		// GameClock makes server time advance with the harness's waits, in the same way a game
		// start runs it.
		ParseServer.Now = ParseServer.GameClock;   // as the start runs it
		ToLobbyWithHearts(3, 60);
		Do("wait 300");
		Restart();
		Do("Title StartGameFromGuest", "wait 3");
		// 60 plus 300 seconds have passed, so about 240 seconds of the ten minutes remain, shown
		// as 03 or 04 minutes.
		Assert.Matches(@"^0[34]:\d\d$", HeartController.Instance.timeLabel.text);
	}

	[Theory]
	[InlineData(9, 2)]
	[InlineData(25, 4)]
	[InlineData(60, 5)]
	public void HeartsComeBackEveryTenMinutesUpToFive(int minutesAgo, int hearts)
	{
		// Hearts are added per full ten minutes: 9 minutes adds none, 25 adds two (2 to 4), and 60
		// would add six but stops at 5.
		ToLobbyWithHearts(2, minutesAgo * 60);
		Assert.Equal(hearts.ToString(), Profile.Heart);
		Assert.Equal(hearts, Hearts());
		if (hearts > 2)
		{
			// Only when hearts were added is the server timestamp rewritten to the controller's
			// LastHeartUpdated and the new count saved.
			Assert.Equal(CloudControl.Instance.LastHeartUpdated, SaveRow().Get<int>("HeartUpdate"));
			Assert.Contains("<Heart>" + hearts + "</Heart>", SaveRow().Get<string>("PlayerProfile"));
		}
		if (hearts == 5)
		{
			// A full stock shows "0" instead of a countdown.
			Assert.Equal("0", HeartController.Instance.timeLabel.text);
		}
	}

	[Theory]
	[InlineData("Top ShowMoneyShop", "Top BuyMoney CoinPack#0")]
	[InlineData("Heart ShowPurchaseHeart", "Heart BuyHeart HeartPack#0")]
	public void ShortOfDiamondsOpensTheDiamondShop(string open, string buy)
	{
		ToLobbyWithPet();
		Profile.Diamond = "0";
		Do(open, "wait 0.3", buy, "wait 0.3");
		Assert.Equal(PageType.Jewelshop, Lobby.currentPage);
		Assert.True(Shown("diamondShopPanel"));
		// Nothing is spent: coins stay at 1000, hearts at 5 and diamonds at 0.
		Assert.Equal(new[] { "1000", "5", "0" }, new[] { Profile.Money, Profile.Heart, Profile.Diamond });
	}

	[Fact]
	public void CoinShopTradesDiamondsForCoins()
	{
		ToLobbyWithPet();
		Do("Top ShowMoneyShop", "wait 0.3", "Top BuyMoney CoinPack#1", "wait 0.5");   // 5000 coins for 4 diamonds
		// 1000 plus 5000 coins, and 5 minus 4 diamonds; the labels must match Profile.
		Assert.Equal(new[] { "6000", "1" }, new[] { Profile.Money, Profile.Diamond });
		Assert.Equal(new[] { "6000", "1" }, new[] { Top.moneyLB.text, Top.diamondLB.text });
		Assert.Equal("Success", Top.popupLB.text);
		Assert.Contains("<Money>6000</Money>", SaveRow().Get<string>("PlayerProfile"));
	}

	[Fact]
	public void UnpaidDiamondPurchaseShowsCantBuyItem()
	{
		ToLobbyWithPet();
		Do("Top ShowDiamondShop", "wait 0.3", "IAP Purchase DiamondPack#0", "wait 0.3");
		// The store receives the product ID, but an unpaid answer adds no diamonds and writes no
		// purchase history row.
		Assert.Equal(new[] { "diamond_10" }, AppStore.History);
		Assert.Equal("Can't Buy Item", Top.popupLB.text);
		Assert.Equal("5", Profile.Diamond);
		Assert.False(Lobby.loadingPanel.activeSelf);
		Assert.Empty(ParseServer.Rows("PurchasedHistory"));
	}

	[Fact]
	public void PaidDiamondPurchaseAddsDiamondsAndSavesTheHistory()
	{
		ToLobbyWithPet();
		// The fake store answers the next purchase as paid.
		AppStore.AnswerPaid(true);
		Do("Top ShowDiamondShop", "wait 0.3", "IAP Purchase DiamondPack#1", "wait 0.5");
		// The pack's 50 diamonds are added to the starting 5.
		Assert.Equal(new[] { "55", "55" }, new[] { Profile.Diamond, Top.diamondLB.text });
		Assert.Equal("Success", Top.popupLB.text);
		Assert.False(Lobby.loadingPanel.activeSelf);
		ParseObject history = Assert.Single(ParseServer.Rows("PurchasedHistory"));
		// The history row keeps the diamonds held before the purchase (5) and the amount bought
		// (50).
		Assert.Equal(new object[] { Social.UserID, 5, 50 }, new object[] { history["uid"], history.Get<int>("lastRuby"), history.Get<int>("buyRuby") });
		Assert.Contains("<Diamond>55</Diamond>", SaveRow().Get<string>("PlayerProfile"));
	}

	[Fact]
	public void SmsCodeAddsTheChosenRubies()
	{
		ToLobbyWithPet();
		IAPController iap = IAPController.Instance;
		Do("IAP OpenIAPByRuby", "SmsOption#1 Selected", "IAP ShowPassword");
		Assert.Equal("Send SMS R30 to 45452 for 30 rubies, then type the code you get back.", iap.bbrPasswordLB.text);
		// Picking option #1 turns off the other option's toggle.
		Assert.False(Obj("SmsOption#0").GetComponent<UIToggle>().value);

		Do("type bbrPasswordIP 4711", "IAP PurchaseBySMS", "wait 0.5");
		// The code adds the chosen 30 rubies to the starting 5 diamonds.
		Assert.Equal("35", Profile.Diamond);
		Assert.True(iap.bbrSuccessPanel.activeSelf);
		Assert.False(iap.bbrPasswordPanel.activeSelf || iap.buyByRubyPanel.activeSelf);
		Assert.Contains("<Diamond>35</Diamond>", SaveRow().Get<string>("PlayerProfile"));
	}

	[Fact]
	public void EmptySmsCodeOrPhoneNumberDoesNothing()
	{
		ToLobbyWithPet(true);
		IAPController iap = IAPController.Instance;
		// With no code typed, the purchase stays on the password panel and adds nothing.
		Do("IAP OpenIAPByRuby", "IAP ShowPassword", "IAP PurchaseBySMS", "wait 0.5");
		Assert.True(iap.bbrPasswordPanel.activeSelf);
		Assert.False(iap.bbrSuccessPanel.activeSelf);
		Assert.Equal("5", Profile.Diamond);

		// Confirming without a phone number stays on the add-number page and writes no VIP row for
		// this Facebook player.
		Do("VIP ShowVIPPanel", "VIP OpenTopupSMS", "VIP Confirm", "wait 0.5");
		Assert.Equal(PageType.VipAddTel, Lobby.currentPage);
		Assert.False(Lobby.loadingPanel.activeSelf);
		Assert.DoesNotContain(ParseServer.Rows("VIP"), r => Equals(r["uid"], "10001"));
	}

	[Fact]
	public void UnpaidVipAndInactiveNumberLeaveThePlayerNormal()
	{
		ToLobbyWithPet(true);
		Do("VIP ShowVIPPanel", "VIP ShowVIPStore", "VIPPack#0 BuyVIP", "wait 0.3");
		// The VIP product ID reaches the store, but the unpaid answer gives a failure message.
		Assert.Equal(new[] { "vip_7" }, AppStore.History);
		Assert.Equal("Can't Buy VIP", Vip.topupLB.text);
		Assert.False(Lobby.loadingPanel.activeSelf);

		// The number is not registered with VipCheckService, so the check reports it as not a
		// member.
		Do("VIP CloseTopupPopup", "VIP ShowVIPPanel", "VIP OpenTopupSMS", "type telIP 0812345678", "VIP Confirm", "wait 0.5");
		Assert.Equal("This number is not a VIP member.", Vip.telSuccessLB.text);
		Assert.Equal(PageType.VipTelSuccess, Lobby.currentPage);
		Assert.False(Lobby.loadingPanel.activeSelf);
		Assert.False(VIPManager.Instance.IsVIPMode);
		Assert.DoesNotContain(ParseServer.Rows("VIP"), r => Equals(r["uid"], "10001"));
	}

	[Fact]
	public void PaidVipCountsDownPlaysWithoutHeartsAndKeepsItsOwnPet()
	{
		// The server clock stays fixed at one instant for the whole purchase and countdown check.
		At(DateTime.UtcNow, () =>
		{
			ToLobbyWithPet(true);
			AppStore.AnswerPaid(true);
			Do("VIP ShowVIPPanel", "VIP ShowVIPStore", "VIPPack#0 BuyVIP", "wait 0.3");
			Assert.Equal("เป็นสมาชิก VIP \nระยะเวลา 7 วัน", Vip.topupLB.text);
			Do("VIP CloseTopupPopup", "wait 3");   // the Lobby starts again

			Assert.Equal(VIPType.ActiveLimitTime, VIPManager.Instance.vipType);
			Assert.True(Vip.vipTimePanel.activeSelf);
			// Seven days just after purchase reads as 06 days 23:59 and some seconds.
			Assert.StartsWith("06 days 23:59:", Vip.vipTimeLB.text);
			Do("Lobby OpenPetPanel", "wait 0.3", "Lobby ChangePet Pet#5");   // lion: 50 diamonds, free in VIP mode
			// In VIP mode the lion is taken without spending the 5 diamonds and is kept apart from
			// the normal pet, which stays the cat.
			Assert.Equal(new[] { "lion", "cat", "5" }, new[] { Profile.currentVIPCharacter, Profile.currentCharacter, Profile.Diamond });

			Profile.Heart = "0";
			Do("Lobby GoToPlayScene", "wait 2");
			Assert.Equal("GamePlay", Scene);
			// A VIP player can start a game with no hearts, and the count stays at 0.
			Assert.Equal("0", Profile.Heart);
		});
	}

	[Fact]
	public void RegisteredNumberMakesAnUnlimitedVip()
	{
		ToLobbyWithPet(true);
		// Makes the VIP check service report this number as active.
		VipCheckService.RegisterActive("0812345678");
		Do("VIP ShowVIPPanel", "VIP OpenTopupSMS", "type telIP 0812345678", "VIP Confirm", "wait 0.5");
		Assert.Equal("Your number is now a VIP member.", Vip.telSuccessLB.text);
		ParseObject row = ParseServer.Rows("VIP").Single(r => Equals(r["uid"], "10001"));
		// The saved row holds the number and active set to true for the Facebook uid 10001.
		Assert.Equal(new object[] { "0812345678", true }, new[] { row["tel"], row["active"] });

		Do("VIP CloseTelSuccessPanel", "wait 3");
		Assert.Equal(VIPType.ActiveUnLimitTime, VIPManager.Instance.vipType);
		Assert.Equal("Active", Vip.vipTimeLB.text);
		// An unlimited VIP has no end date to show, and the buy button is disabled.
		Assert.False(Vip.vipBT.isEnabled);
	}

	/// <summary>
	/// A true active flag always means VIP. Otherwise, EndDate decides: a future date means VIP and
	/// a past one does not. A row with neither field is not VIP.
	/// </summary>
	[Theory]
	[InlineData(null, null, false)]
	[InlineData(true, null, true)]
	[InlineData(true, -1, true)]
	[InlineData(false, 1, true)]
	[InlineData(false, -1, false)]
	[InlineData(null, 1, true)]
	[InlineData(null, -1, false)]
	public void IsVipWhenActiveOrBeforeTheEndDate(bool? active, int? endInDays, bool vip)
	{
		// Waits a second so MissionController is set up and holds a date to count from.
		Do("wait 1");
		ParseObject row = new ParseObject("VIP");
		if (active.HasValue) row["active"] = active.Value;
		// The end date is counted in days from the game's own date and marked UTC, so it compares
		// on the same clock the check uses.
		if (endInDays.HasValue) row["EndDate"] = DateTime.SpecifyKind(MissionController.Instance.DateTime.AddDays(endInDays.Value), DateTimeKind.Utc);
		Assert.Equal(vip, CloudVIPControl.Instance.IsVip(row));
	}

	[Fact]
	public void MailboxListsGiftsAndAHeartGiftAddsAHeart()
	{
		ToLobbyWithPet(true);
		// The notice shows the two gifts waiting for this Facebook player.
		Assert.Equal("2", Lobby.mailNotiLB.text);
		Do("Lobby OpenMailbox", "wait 0.3");
		Assert.Equal(new[] { "Ann Lee", "Bob Kay" }, Mails());

		Do("Mail#0 GetItem");
		Assert.False(Lobby.loadingPanel.activeSelf);
		// The heart gift raises hearts from 5 to 6 and lowers the notice from 2 to 1.
		Assert.Equal("6", Profile.Heart);
		Assert.Equal("1", Lobby.mailNotiLB.text);
		Assert.Equal(new[] { "Bob Kay" }, Mails());
		// After the accept, one request is still left pending on the service.
		Assert.Equal(new[] { "7002_10001" }, FacebookService.PendingRequests.Select(r => r["id"]));
	}

	[Fact]
	public void OtherGiftAddsNoHeartAndAFailedAcceptKeepsTheGift()
	{
		ToLobbyWithPet(true);
		// Accepting while offline logs the failure, hides the loading panel and leaves both gifts
		// listed.
		Do("Lobby OpenMailbox", "wait 0.3", "net off", "Mail#1 GetItem", "net on");
		Assert.Contains("Can't Accept Gift", log.ToString());
		Assert.False(Lobby.loadingPanel.activeSelf);
		Assert.Equal(2, Mails().Length);

		Do("Mail#1 GetItem", "wait 0.1");
		// Once it is accepted, the non-heart gift leaves hearts at 5.
		Assert.Equal("5", Profile.Heart);
		Assert.Equal(new[] { "Ann Lee" }, Mails());
		Assert.Equal("1", Lobby.mailNotiLB.text);
	}

	[Fact]
	public void InvitePaysCoinsPerFriendAndMovesTheBar()
	{
		ToLobbyWithPet(true);
		FacebookService.CancelDialogs = true;
		Do("Lobby InviteFriend");
		// A cancelled dialog pays nothing: the 1300 is the starting balance after the Facebook
		// start's credit, and the invite count stays 0.
		Assert.Equal("1300", Profile.Money);
		Assert.Equal(0, Profile.inviteCnt);

		FacebookService.CancelDialogs = false;
		Do("Lobby InviteFriend");
		// A Facebook start begins at 1300, and three invited friends at 200 each give 1900.
		Assert.Equal("1900", Profile.Money);   // three friends at 200
		Assert.Equal("5", Profile.Diamond);
		Assert.Equal(3, Profile.inviteCnt);
		Assert.Equal(CloudControl.Instance.TimeStamp, Profile.inviteTime);
		// The bar shows 3 out of the daily 20, which is 0.15.
		Assert.Equal(0.15f, Lobby.inviteProgressBar.value, 3);
		Assert.Equal(PageType.Main, Lobby.currentPage);
		Assert.Equal(new[] { "10002", "10003", "10004" }, (List<string>)FacebookService.AppRequests.Last()["to"]);
		Assert.Contains("<inviteCnt>3</inviteCnt>", SaveRow().Get<string>("PlayerProfile"));
	}

	/// <summary>
	/// From 3 to 6 pays 3 × 200 and passes 5, giving a diamond. From 18, only 2 more count before
	/// the cap of 20 (400 coins), and reaching 20 gives a diamond. At 20, nothing is paid.
	/// </summary>
	[Theory]
	[InlineData(3, 600, 1, 6)]
	[InlineData(18, 400, 1, 20)]
	[InlineData(20, 0, 0, 20)]
	public void InvitePaysUpToTwentyADayAndADiamondPerFive(int before, int coins, int diamonds, int after)
	{
		ToLobbyWithPet(true);
		Profile.inviteCnt = before;
		Do("Lobby InviteFriend", "wait 0.5");
		Assert.Equal(new[] { 1300 + coins, 5 + diamonds, after }, new[] { int.Parse(Profile.Money), int.Parse(Profile.Diamond), Profile.inviteCnt });
	}

	/// <summary>
	/// One second short of a day keeps the count at 20, and exactly 86400 seconds resets it.
	/// </summary>
	[Theory]
	[InlineData(86399, 20)]
	[InlineData(86400, 0)]
	public void InviteCountResetsADayAfterTheFirstInvite(int secondsAgo, int count)
	{
		ToTitle();
		Profile.inviteCnt = 20;
		Profile.inviteTime = CloudControl.Instance.TimeStamp - secondsAgo;
		// Called directly, with no network step, so only the elapsed time decides the reset.
		CloudControl.Instance.CheckInvite();
		Assert.Equal(count, Profile.inviteCnt);
	}

	[Fact]
	public void TutorialPagesThroughTheConfig()
	{
		ToLobbyWithPet();
		TutorialController tutorial = TutorialController.Instance;
		Do("Tutorial OpenTutorial", "wait 0.3");
		Assert.True(Shown("tutorialPanel"));
		Assert.Equal("Tap two cards. A matching pair scores and gives its coins.", tutorial.textLB.text);
		Assert.Equal("Tutor1", tutorial.picSpr.spriteName);
		// On the first page the back button is off, so Do reports it and the page does not change.
		Assert.Equal("prevBT is off", Do("Tutorial PrevTutorial"));
		Assert.Equal("Tutor1", tutorial.picSpr.spriteName);

		// Three steps forward reach the fourth and last page, where next is off.
		Do("Tutorial NextTutorial", "Tutorial NextTutorial", "Tutorial NextTutorial");
		Assert.Equal("Tutor4", tutorial.picSpr.spriteName);
		Assert.Equal("nextBT is off", Do("Tutorial NextTutorial"));
		Assert.True(tutorial.prevBT.gameObject.activeSelf);
		Do("Tutorial PrevTutorial");
		Assert.Equal("A full meter lets your pet use its skill.", tutorial.textLB.text);
		Assert.True(tutorial.nextBT.gameObject.activeSelf);

		Do("Tutorial CloseTutorial", "wait 0.4");
		Assert.False(Shown("tutorialPanel"));
		Assert.Equal(PageType.Main, Lobby.currentPage);
	}

	[Fact]
	public void OfferwallListsActiveOffersAndOpensThemWithANewClickId()
	{
		ToLobbyWithPet(true);
		Do("Offerwall Open", "wait 0.2");
		// Only offers placed in the visible list are read; each must have loaded its picture.
		OfferwallInfoScript[] offers = Engine.Objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<OfferwallInfoScript>()).Where(o => o != null).ToArray();
		Assert.Equal(new[] { "Install Puzzle Quest Get 300 Coins.", "Watch a video Get 50 Coins." }, offers.Select(o => o.nameLB.text + " " + o.creditLB.text));
		Assert.All(offers, o => Assert.NotNull(o.texture.mainTexture));

		// Opening the same offer twice must log two URLs with different click IDs.
		Do("Offer#0 OpenUrl", "Offer#0 OpenUrl");
		string[] urls = Regex.Matches(log.ToString(), @"OpenURL: (\S+)").Select(m => m.Groups[1].Value).ToArray();
		Assert.Equal(2, urls.Length);
		// Each URL carries the offer, a 30-digit hex click ID, the player's uid and the offer's
		// credit.
		Assert.All(urls, u => Assert.Matches(@"^http://offers\.example/install\?offer=1&clickid=[0-9a-f]{30}&uid=" + Social.UserID + "&credit=300$", u));
		Assert.NotEqual(urls[0], urls[1]);
	}

	[Fact]
	public void UnclaimedInviteCreditsBecomeCoinsOnce()
	{
		ToLobbyAsFacebook();
		// Unclaimed invite credits add 300 to the starting 1000 during the Facebook start.
		Assert.Equal("1300", Profile.Money);
		Assert.Equal("You got 300 coin.", Script<GotCreditPopupManager>().detailLB.text);
		Assert.True(Shown("GotCredit/panel"));
		// Every credit row is marked accepted, so the next start will not pay it again.
		Assert.All(ParseServer.Rows("Credit"), r => Assert.Equal("Y", r["acceptStatus"]));
		Assert.Contains("<Money>1300</Money>", SaveRow().Get<string>("PlayerProfile"));

		Restart();
		Do("Title StartGame", "wait 3");
		Assert.Equal("Lobby", Scene);
		// After a restart the balance is still 1300 and no credit popup appears.
		Assert.Equal("1300", Profile.Money);
		Assert.False(Shown("GotCredit/panel"));
	}

	[Theory]
	[InlineData("2026-12-14T12:00:00Z", "Winter festival: double coins all December!")]
	[InlineData("2026-12-31T12:00:00Z", "Winter festival: double coins all December!")]
	[InlineData("2026-11-30T12:00:00Z", "November cup is over.")]
	[InlineData("2027-01-01T12:00:00Z", null)]
	public void NewsPageShowsTheNewsOnAndDatedForToday(string today, string text)
	{
		// Fixes the server clock to the given day: a day inside a news item's dated range shows
		// it, and a day past every range shows none.
		At(DateTime.Parse(today).ToUniversalTime(), () =>
		{
			ToLobbyAsGuest();
			Do("News OpenNews", "wait 0.5");
			Transform rows = Script<NewsController>().newsGrid.transform;
			Assert.Equal(text == null ? new string[0] : new[] { text }, rows.Cast<Transform>().Select(r => r.GetComponentInChildren<UILabel>().text));
			Assert.All(rows.Cast<Transform>(), r => Assert.NotNull(r.GetComponentInChildren<UITexture>().mainTexture));
		});
	}
}
