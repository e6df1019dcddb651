// The start: one builder per scene, making the objects each scene's scripts reach, with every public field filled.
using System.Collections.Generic;
using NorriLix;
using UnityEngine;

public static partial class GameHost
{
	/// <summary>
	/// Set only by the first BuildInit. Once it is non-null, later Init builds add just the
	/// InitController and skip the Cloud and Managers objects, so those are made once per run.
	/// </summary>
	private static GameObject managers;

	// The buttons or panels in the scenes that make a tap, as their onClick would: "Script.Method" -> that
	// script's fields, or "Other.field" of another script's Instance. Taps not named here need no button
	// but the tapped row or the argument itself where that is a button.
	private static readonly Dictionary<string, string[]> TapButtons = new Dictionary<string, string[]>
	{
		{ "TitleController.StartGame", new[] { "playBT", "logInFacebookBT" } },
		{ "TitleController.StartGameFromGuest", new[] { "guestBT" } },
		{ "LobbyController.OpenMailbox", new[] { "mailBT" } },
		{ "LobbyController.InviteFriend", new[] { "inviteBT" } },
		{ "LobbyController.BackToTitle", new[] { "privateBaceToTitleBT" } },
		{ "OfferwallUIManager.Open", new[] { "LobbyController.freecoinBT" } },
		{ "VIPUIController.ShowVIPPanel", new[] { "vipBT" } },
		{ "VIPUIController.ShowVIPStore", new[] { "vipPanel" } },
		{ "TutorialController.NextTutorial", new[] { "nextBT" } },
		{ "TutorialController.PrevTutorial", new[] { "prevBT" } },
		{ "SpecialController.ActiveSkill", new[] { "GamePlayController.powerBT" } },
		{ "SpecialController.HintItem", new[] { "hintBT" } },
		{ "ResultController.RestartGame", new[] { "resultPanel" } },
		{ "ResultController.GoToMainMenu", new[] { "resultPanel" } },
		{ "ResultController.CloseLevelupPanel", new[] { "levelupPanel" } },
		{ "ResultController.ShareLevelup", new[] { "levelupPanel" } },
		{ "ResultController.CloseOvertake", new[] { "overtakePanel" } },
		{ "ResultController.ShareOvertake", new[] { "overtakePanel" } },
		{ "MailControl.GetItem", new[] { "getButton" } },
		{ "LostConnectPanelControl.ClosePopup", new[] { "popupGObj" } },
		{ "LobbyController.CloseTopOfTheWeek", new[] { "topOfTheWeekPanel" } },
		{ "LobbyController.CloseBoosterPanel", new[] { "boostItemPanel" } },
		{ "LobbyController.ClosePetPanel", new[] { "petPanel" } },
		{ "LobbyController.CloseMailbox", new[] { "mailboxPanel" } },
		{ "LobbyController.ClosePopupAndSelectItem", new[] { "notEnoughHeartPopupPanel" } },
		{ "LobbyController.ClosePopupAndShowBuyHeart", new[] { "notEnoughHeartPopupPanel" } },
		{ "LobbyController.CloseBalloonTutorial", new[] { "balloonTutorPanel" } },
		{ "LobbyController.CloseWelcomeGift", new[] { "welcomeGiftPanel" } },
		{ "GotCreditPopupManager.Close", new[] { "panel" } },
		{ "OfferwallUIManager.Close", new[] { "panel" } },
		{ "HeartController.ClosePurchaseHeart", new[] { "purchaseHeartPanel" } },
		{ "IAPController.CloseIAPByRuby", new[] { "buyByRubyPanel" } },
		{ "IAPController.CloseBBRSuccess", new[] { "bbrSuccessPanel" } },
		{ "NewsController.CloseNews", new[] { "newsPanel" } },
		{ "SettingController.CloseSetting", new[] { "settingPanel" } },
		{ "SettingController.CloseTerm", new[] { "termPanel" } },
		{ "TitleController.CloseRootPanel", new[] { "rootPanel" } },
		{ "TopController.CloseDiamondShop", new[] { "diamondShopPanel" } },
		{ "TopController.CloseMoneyShop", new[] { "moneyShopPanel" } },
		{ "TopController.ClosePopup", new[] { "popupPanel" } },
		{ "TutorialController.CloseTutorial", new[] { "tutorialPanel" } },
		{ "VIPUIController.HideVIPPanel", new[] { "vipPanel" } },
		{ "VIPUIController.HideVIPStore", new[] { "buyByCreditPanel" } },
		{ "VIPUIController.CloseTopupPopup", new[] { "topupPanel" } },
		{ "VIPUIController.CloseTopupSMS", new[] { "addTelPanel" } },
		{ "VIPUIController.CloseTelSuccessPanel", new[] { "telSuccessPanel" } },
	};

	/// <summary>
	/// AudioClip.Create takes the length in samples, then channels and frequency, so 44100 samples
	/// of one channel at 44100 Hz last exactly one second; the final false makes it a non-streamed
	/// clip.
	/// </summary>
	private static AudioClip Clip(string name)
	{
		return AudioClip.Create(name, 44100, 1, 44100, false);   // a blank second
	}

	/// <summary>
	/// Casts the config that Local returns with as, so any other type yields null. Local reads each
	/// config type's XML once and keeps it, so the builders can call this repeatedly, as BuildLobby
	/// does for IAPConfig.
	/// </summary>
	private static T Config<T>() where T : class
	{
		return Local.GetConfig(typeof(T)) as T;
	}

	// Init: the router, and once per start the managers that outlive the scenes.
	private static void BuildInit(GameObject root)
	{
		// The InitController is added on every Init build, before the early return, so each visit
		// to Init has its router even when the managers already exist.
		root.AddComponent<InitController>();
		if (managers != null) return;
		Scene("Cloud", go => go.AddComponent<CloudControl>());   // CloudControl keeps its own object
		// The Managers object bundles the components kept across scenes; its sound setup assigns
		// the lists before Fill(sound) and sets the loop flag after it.
		managers = Scene("Managers", go =>
		{
			go.AddComponent<CloudVIPControl>();
			go.AddComponent<MissionController>();
			go.AddComponent<CreditManager>();
			Fill(go.AddComponent<VIPManager>());
			Fill(go.AddComponent<PlayerDataManager>());
			SoundController sound = go.AddComponent<SoundController>();
			// Four AudioSources, each named sfxSound, all on the Managers object; Many's index is
			// unused here.
			sound.sfxSoundList = Many(4, i => Add<AudioSource>(go, "sfxSound"));
			// The order is menu first, gameplay second, and anything indexing bgmList relies on
			// that order.
			sound.bgmList = new List<AudioClip> { Clip("bgmMenu"), Clip("bgmGamePlay") };
			sound.sfxData = Fill(new SfxData(), go);
			// Many passes 0, 1 and 2, so the clips are named rightCard1, rightCard2 and
			// rightCard3; the list is set on sfxData after that object has been filled.
			sound.sfxData.rightCardList = Many(3, i => Clip("rightCard" + (i + 1)));
			Fill(sound);
			// bgmSound is not assigned anywhere in this builder, so it is reached only after
			// Fill(sound), and this line has to stay below that call.
			sound.bgmSound.loop = true;
		});
		// Only the Managers object is passed here; the Cloud object is handled by CloudControl, as
		// its line notes.
		Object.DontDestroyOnLoad(managers);
	}

	private static void BuildTitle(GameObject root)
	{
		TitleController title = root.AddComponent<TitleController>();
		// The panels are named before Fill(title), and the Move calls after it work on fields such
		// as playBT and guestBT that this builder never assigns itself.
		Panels(title, root, false, "rootPanel", "blockPanel");
		Fill(title);
		Move(title.playBTObj, title.playBT);
		Move(title.startConnectGroup, title.logInFacebookBT, title.guestBT);
		Park(title.loadingPanel);
		// Two mirrored cloud strips. For i = 0 the direction is enum value 0 and side is 1, so
		// screen2 and the spawn point sit 768 to the right and the destroy point 768 to the left.
		// For i = 1, side is -1 and all three swap sides.
		for (int i = 0; i < 2; i++)
		{
			TitleCloudMoveController strip = Add<TitleCloudMoveController>(root, "CloudStrip");
			strip.moveDirection = (TitleCloudMoveController.MoveDirection)i;
			float side = i == 0 ? 1 : -1;
			strip.screen1 = Obj(strip.gameObject, "screen1");
			strip.screen2 = Obj(strip.gameObject, "screen2");
			strip.screen2.transform.localPosition = Vector3.right * 768 * side;
			strip.screenDestroyPoint = Obj(strip.gameObject, "screenDestroyPoint").transform;
			strip.screenDestroyPoint.localPosition = Vector3.left * 768 * side;
			strip.screenSpawnPoint = Obj(strip.gameObject, "screenSpawnPoint").transform;
			strip.screenSpawnPoint.localPosition = Vector3.right * 768 * side;
		}
		// Title passes false, so it gets the tween helper and the lost-connection popup but no
		// whale cover.
		Common(root, false);
	}

	// What every menu and game scene has: the tween helper, the lost-connection popup and (but Title) the whale cover.
	private static void Common(GameObject root, bool whale)
	{
		Add<UIAnimationController>(root, "UIAnimation");
		LostConnectPanelControl lost = Add<LostConnectPanelControl>(root, "LostConnect");
		lost.popupGObj = Panel(lost.gameObject, "lostConnectPopup", false);
		if (!whale) return;
		GameObject cover = Obj(root, "Whale");
		// The cover is scaled a hundredfold. Its tween starts disabled and is handed to
		// WhaleBlackAnimationController as tweenScale, the only reference to it kept here.
		cover.transform.localScale = Vector3.one * 100;
		cover.AddComponent<Collider>().enabled = false;
		TweenScale tween = cover.AddComponent<TweenScale>();
		tween.enabled = false;
		cover.AddComponent<WhaleBlackAnimationController>().tweenScale = tween;
	}

	// The top bar: level, exp, coins, diamonds and the two shops (also in GamePlay, where the result updates it).
	private static TopController Top(GameObject root)
	{
		TopController top = Add<TopController>(root, "Top");
		// blockTopSpr and popupPanel are named before Fill(top), so the Move after it can put
		// popupLB and topicLB into popupPanel.
		Panels(top, top.gameObject, false, "blockTopSpr", "popupPanel");
		Holders(top, top.gameObject, "tweenMoneyObj", "tweenDiamondObj");
		Fill(top);
		Move(top.popupPanel, top.popupLB, top.topicLB);
		// BuildLobby uses the returned bar to place shop packs into diamondShopPanel and
		// moneyShopPanel; BuildGamePlay ignores it.
		return top;
	}

	// A shop button showing one config item: IAP (diamonds) and VIP from IAPConfig, MONEY, HEART.
	private static void Packs(GameObject parent, string name, IAPInfoScript.InfoType type, int count, System.Func<int, bool> which = null)
	{
		for (int i = 0; i < count; i++)
		{
			// A skipped index leaves no button and does not renumber the rest. If only items 0 and
			// 2 pass, the two buttons carry index 0 and 2, their positions in the config list.
			if (which != null && !which(i)) continue;
			IAPInfoScript info = Panel(parent, name).AddComponent<IAPInfoScript>();
			info.type = type;
			info.index = i;
			info.buyBT = Button(info.gameObject);
			Fill(info);
		}
	}

	// An effect object, hidden until shown and then hidden again after that many seconds (0: stays).
	private static GameObject Effect(GameObject parent, string name, float seconds)
	{
		GameObject go = Panel(parent, name, false);
		// The seconds go straight into DisableOnTimeScript.waitingTime. The particles pass 0 for
		// BONUSTIME, 1 for the others, and 1.5 for addTimeNumber.
		go.AddComponent<DisableOnTimeScript>().waitingTime = seconds;
		return go;
	}

	// A leaderboard row: the lobby's prefab (userPF) and the result's overtake rows.
	private static UserSocialControl User(GameObject parent, string name)
	{
		// The lobby's row prefab and the result's upUser and downUser all come from here, so they
		// share one setup.
		return Fill(Add<UserSocialControl>(parent, name));
	}

	private static void BuildLobby(GameObject root)
	{
		LobbyController lobby = root.AddComponent<LobbyController>();
		// Prefabs holds the templates the scene copies: the user, mail, offer and news rows.
		GameObject prefabs = Obj(root, "Prefabs", false);
		lobby.userPF = User(prefabs, "User").gameObject;
		lobby.mailPF = Fill(Add<MailControl>(prefabs, "Mail")).gameObject;

		Panels(lobby, root, false, "petPanel", "boostItemPanel", "mailboxPanel", "notEnoughHeartPopupPanel", "lostConnectPopupPanel",
			"mailNotiGroup", "topOfTheWeekPanel", "balloonTutorPanel", "welcomeGiftPanel");
		lobby.uiPetPanel = lobby.petPanel.AddComponent<UIPanel>();
		UIGrid petGrid = Add<UIGrid>(Obj(lobby.petPanel, "petScrollView"), "petGrid");
		lobby.petCenterOnChild = petGrid.gameObject.AddComponent<UICenterOnChild>();
		// One pet button per CharacterConfig entry, in config order, with index equal to its
		// position, so characterList lines up with the config.
		lobby.characterList = Many(Config<CharacterConfig>().characterDataList.Count, i =>
		{
			CharacterInfoScript pet = Panel(petGrid.gameObject, "Pet").AddComponent<CharacterInfoScript>();
			pet.index = i;
			pet.petBT = Button(pet.gameObject);
			return Fill(pet);
		});
		// One boost item per ItemConfig entry with itemIndex as its position; its button shows
		// sprite Item normally and ItemSelected when disabled.
		for (int i = 0; i < Config<ItemConfig>().itemDataList.Count; i++)
		{
			ItemInfoScript item = Panel(lobby.boostItemPanel, "Item").AddComponent<ItemInfoScript>();
			item.itemIndex = i;
			item.bt = Button(item.gameObject);
			item.bt.normalSprite = "Item";
			item.bt.disabledSprite = "ItemSelected";
			Fill(item);
		}
		lobby.missionPanel = Panel(root, "missionPanel");
		GameObject rubies = Obj(Add<UIPanel>(lobby.missionPanel, "invitePanel").gameObject, "rubies");
		// Four invite rubies, each with an Animator added but disabled.
		lobby.inviteRubyList = Many(4, i =>
		{
			GameObject ruby = Panel(rubies, "inviteRuby");
			ruby.AddComponent<Animator>().enabled = false;
			return ruby;
		});
		lobby.rubyPosition = Obj(rubies, "rubyPosition");
		Holders(lobby, root, "topFriendGroup", "topWorldGroup", "blackToGamePlayPanel");
		// The Holders and Panels calls come before this call and the Move calls after it. blackSpr
		// and the grids, labels and scroll views moved below are not assigned in this builder, so
		// they are only reached after Fill(lobby).
		Fill(lobby);
		// The black cover sprite begins fully transparent.
		lobby.blackSpr.GetComponent<UISprite>().alpha = 0;
		Move(lobby.topFriendGroup, lobby.topFriendGrid, lobby.topFriendScrollView);
		Move(lobby.topWorldGroup, lobby.topWorldGrid, lobby.topWorldScrollView);
		Move(lobby.topOfTheWeekPanel, lobby.topOfTheWeekGrid);
		Move(lobby.mailboxPanel, lobby.mailboxGrid, lobby.mailboxScrollView);
		Move(lobby.mailNotiGroup, lobby.mailNotiLB);
		Move(lobby.petPanel, lobby.closePetBT);
		Move(lobby.boostItemPanel, lobby.boostItemDescriptionLB);
		Move(lobby.missionPanel, lobby.inviteProgressBar, lobby.inviteBT);

		TopController top = Top(root);
		List<IAPItem> iapItems = Config<IAPConfig>().Items;
		// The two IAPConfig filters are complements. A title starting with a lowercase x becomes a
		// DiamondPack in the top bar's diamond shop, and any other title becomes a VIPPack in the
		// VIP store, so each IAP item appears in exactly one panel.
		Packs(top.diamondShopPanel, "DiamondPack", IAPInfoScript.InfoType.IAP, iapItems.Count, i => iapItems[i].Title.StartsWith("x"));
		Packs(top.moneyShopPanel, "CoinPack", IAPInfoScript.InfoType.MONEY, Config<MoneyConfig>().Items.Count);

		HeartController heart = Add<HeartController>(root, "Heart");
		heart.heartAllGroupObj = Obj(heart.gameObject, "heartAllGroupObj");
		// Five heart icons under heartAllGroupObj, each with sprite Heart and its own Animation.
		heart.heartList = Many(5, i =>
		{
			UISprite icon = Add<UISprite>(heart.heartAllGroupObj, "HeartIcon");
			icon.spriteName = "Heart";
			icon.gameObject.AddComponent<Animation>();
			return icon;
		});
		Fill(heart);
		Packs(heart.purchaseHeartPanel, "HeartPack", IAPInfoScript.InfoType.HEART, Config<HeartConfig>().Items.Count);

		VIPUIController vip = Add<VIPUIController>(root, "VIP");
		Panels(vip, vip.gameObject, false, "vipTimePanel", "blackBlockUISpr", "noSmsBGGroup");
		// Texts for the two outcomes of a phone-number VIP check.
		vip.telSuccessStr = "Your number is now a VIP member.";
		vip.telUnSuccessStr = "This number is not a VIP member.";
		Fill(vip);
		Move(vip.vipTimePanel, vip.vipTimeLB);
		Move(vip.vipPanel, vip.vipBuyBySmsBT, vip.addTelBT);
		Move(vip.topupPanel, vip.topupLB);
		Move(vip.addTelPanel, vip.registerTopicTelLB, vip.registerTelLB, vip.telIP);
		Move(vip.telSuccessPanel, vip.telSuccessLB);
		Shrink(vip.vipPanel, vip.buyByCreditPanel, vip.topupPanel, vip.addTelPanel, vip.telSuccessPanel);
		Packs(vip.buyByCreditPanel, "VIPPack", IAPInfoScript.InfoType.VIP, iapItems.Count, i => !iapItems[i].Title.StartsWith("x"));

		IAPController iap = Add<IAPController>(root, "IAP");
		Panels(iap, iap.gameObject, false, "buyByRubyPanel", "bbrPasswordPanel", "bbrSuccessPanel");
		// The bracketed markers [sms], [tel] and [ruby] match the three fields each SMS option
		// below carries.
		iap.bbrPasswordStr = "Send SMS [sms] to [tel] for [ruby] rubies, then type the code you get back.";
		iap.bbrSuccessStr = "You got your rubies.";
		// Option i gets ruby rubyOptions[i], tel "4545" followed by i + 1, and sms "R" followed by
		// its ruby count. Option 1 therefore has ruby 30, tel 45452 and sms R30. Only option 0
		// starts with its toggle on.
		int[] rubyOptions = { 10, 30, 50 };
		iap.toggleInfoList = Many(rubyOptions.Length, i =>
		{
			BuyBySmsToggleInfoScript option = Panel(iap.buyByRubyPanel, "SmsOption").AddComponent<BuyBySmsToggleInfoScript>();
			option.gameObject.AddComponent<UIToggle>().value = i == 0;
			option.gameObject.AddComponent<Collider>();
			option.ruby = rubyOptions[i];
			option.tel = "4545" + (i + 1);
			option.sms = "R" + rubyOptions[i];
			return option;
		});
		Fill(iap);
		Move(iap.bbrPasswordPanel, iap.bbrPasswordLB, iap.bbrPasswordIP);
		Move(iap.bbrSuccessPanel, iap.bbrSuccessLB);

		TutorialController tutorial = Fill(Add<TutorialController>(root, "Tutorial"));
		Move(tutorial.tutorialPanel, tutorial.textLB, tutorial.picSpr, tutorial.nextBT, tutorial.prevBT);
		OfferwallUIManager offers = Add<OfferwallUIManager>(root, "Offerwall");
		offers.offerwallPF = Fill(Add<OfferwallInfoScript>(prefabs, "Offer")).gameObject;
		// The offer prefab gets its button after Fill, on the prefab object itself.
		Button(offers.offerwallPF);
		Fill(offers);
		Move(offers.panel, offers.grid, offers.scrollView);
		GotCreditPopupManager credit = Fill(Add<GotCreditPopupManager>(root, "GotCredit"));
		Move(credit.panel, credit.detailLB);
		Park(offers.panel, credit.panel);
		NewsController news = Add<NewsController>(root, "News");
		Panels(news, news.gameObject, false, "newsPanel");
		// The news row template has exactly one UILabel and one UITexture. NewsController finds
		// them with GetComponentInChildren in each copied row.
		news.newsPF = Obj(prefabs, "NewsRow");
		Add<UILabel>(news.newsPF, "text");
		Add<UITexture>(news.newsPF, "picture");
		news.newsGrid = Add<UIGrid>(news.newsPanel, "newsGrid");
		SettingController setting = Add<SettingController>(root, "Setting");
		Panels(setting, setting.gameObject, false, "settingPanel", "termPanel");
		// Lobby passes true, so it also gets the whale cover.
		Common(root, true);
	}

	private static void BuildGamePlay(GameObject root)
	{
		GamePlayController game = root.AddComponent<GamePlayController>();
		List<CharacterData> characters = Config<CharacterConfig>().characterDataList;
		Panels(game, root, false, "tutorPanelObj", "skillTutorPanel");
		game.powerBT = Button(Obj(root, "powerBT"));
		game.powerBT.gameObject.AddComponent<UIButtonScale>();
		Holders(game, root, "selectedPanel", "miniCardPanel");
		game.grid = Add<UIGrid>(root, "Cards");
		// The grid wraps after maxY cards and holds maxX times maxY of them; with maxX 4 and maxY
		// 5 that would be 20 cards in lines of 5.
		game.grid.maxPerLine = game.maxY;
		for (int i = 0; i < game.maxX * game.maxY; i++)
		{
			CardControl card = Add<CardControl>(game.grid.gameObject, "Card");
			card.cardGroup = Obj(card.gameObject, "cardGroup");
			// Every card carries one AnimationCardControl per character, named by its
			// cardSpriteName, filled with the prefix id_ and with idle set to the sprite named by
			// the id, so any card can show any character.
			foreach (CharacterData c in characters)
			{
				Fill(Add<AnimationCardControl>(card.cardGroup, c.cardSpriteName), null, c.id + "_").idle.spriteName = c.id;
			}
			// mainCard is set before the mini card is filled, and the mini card is filled before
			// its card.
			card.miniCardAnimation = Add<MiniCardAnimationControl>(card.gameObject, "miniCard");
			card.miniCardAnimation.mainCard = card;
			Fill(card.miniCardAnimation);
			Fill(card);
		}
		Fill(game);
		Park(game.startBlackPanel, game.startSpr.gameObject);

		SpecialController special = Add<SpecialController>(root, "Special");
		special.comboLabel = Add<UILabel>(special.gameObject, "comboLabel");
		special.comboLabel.gameObject.SetActive(false);
		special.hintBT = Button(Obj(special.gameObject, "hintBT"));
		Fill(special);

		ResultController result = Add<ResultController>(root, "Result");
		// resultPanel, levelupPanel and overtakePanel pass true and blockObj passes false. The
		// particles and icons are named inside resultPanel, while the labels and user rows go into
		// the other two panels.
		Panels(result, result.gameObject, true, "resultPanel", "levelupPanel", "overtakePanel");
		Panels(result, result.gameObject, false, "blockObj");
		Panels(result, result.resultPanel, false, "winkParticle", "resultWinkParticle", "starIcon", "coinIcon");
		result.levelupLevelLB = Add<UILabel>(result.levelupPanel, "levelupLevelLB");
		result.bonusScoreLB = Add<UILabel>(result.levelupPanel, "bonusScoreLB");
		result.upUser = User(result.overtakePanel, "upUser");
		result.downUser = User(result.overtakePanel, "downUser");
		// Unlike the other Fill calls here, this one is given resultPanel as a second argument.
		Fill(result, result.resultPanel);
		Park(result.levelupPanel, result.overtakePanel);

		AnimationCharacterControl pets = Add<AnimationCharacterControl>(root, "Character");
		// One AnimationCharacterScript per character, named and prefixed the same way as the card
		// animations.
		foreach (CharacterData c in characters)
		{
			Fill(Add<AnimationCharacterScript>(pets.gameObject, c.cardSpriteName), null, c.id + "_");
		}
		FlashAnimation flash = Add<FlashAnimation>(root, "Flash");
		flash.flashPanelObj = Panel(flash.gameObject, "flashPanelObj", false);
		flash.flashPanel = flash.flashPanelObj.AddComponent<UIPanel>();
		ParticleController particles = Add<ParticleController>(root, "Particle");
		// Many(11) walks ParticleType values 0 to 10 and names each effect after its enum name.
		// BONUSTIME gets 0 seconds and stays shown; the others hide after 1 second.
		particles.particleList = Many(11, i => Effect(particles.gameObject, ((ParticleController.ParticleType)i).ToString(),
			i == (int)ParticleController.ParticleType.BONUSTIME ? 0 : 1));
		particles.rightCardParticle = Effect(particles.gameObject, "rightCardParticle", 1);
		particles.addTimeNumber = Fill(Effect(particles.gameObject, "addTimeNumber", 1.5f).AddComponent<NumberSpriteManager>());
		// GamePlay builds its own top bar, and passes true to Common to get the whale cover.
		Top(root);
		Common(root, true);
	}
}
