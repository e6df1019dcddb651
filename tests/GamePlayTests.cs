/*
 * Drives whole rounds of play through the shared GameTest host and checks the round, its special
 * cards, pet skills, items and clock, then the result screen, missions, the saved cloud profile,
 * sound and Facebook posts. Play signs in and starts a round. Match, Tap and the special-card keys
 * then steer it, and Until advances game time until a condition holds. Commands go through Do,
 * which answers with a message such as "powerBT is off" when a control refuses them. ServerTime
 * replaces the server clock and resets the server, so the explicit Dispose puts the real clock
 * back before the shared teardown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Facebook;
using NorriLix;
using Parse;
using UnityEngine;
using Xunit;
using Type = GamePlayController.CardType;
using Status = CardControl.Status;

// Jobs 28-38: the round, its specials, skills, items and clock, the result, missions, the cloud profile, sound and sharing.
public class GamePlayTests : GameTest, IDisposable
{
	/// <summary>
	/// xUnit disposes each test class instance, so this runs after every test. Restoring
	/// ParseServer.Now first keeps a clock fixed by ServerTime from reaching the next test, and
	/// then the inherited Dispose runs.
	/// </summary>
	void IDisposable.Dispose()
	{
		ParseServer.Now = () => DateTime.UtcNow;
		Dispose();
	}

	private static GamePlayController Game { get { return GamePlayController.Instance; } }
	private static SpecialController Special { get { return SpecialController.Instance; } }
	private static ResultController Result { get { return ResultController.Instance; } }
	private static SoundController Sound { get { return SoundController.Instance; } }
	private static List<CardControl> Cards { get { return Game.CardsList; } }
	/// <summary>
	/// Reads the live mission profile from Local, so tests that assign DailyMission or its progress
	/// change the state the game itself checks.
	/// </summary>
	private static MissionProfile Missions { get { return (MissionProfile)Local.GetProfile(typeof(MissionProfile)); } }

	private static int Score
	{
		// Reads the score from the label the player sees. Empty or non-numeric text counts as 0,
		// so a label not yet drawn compares as a zero score.
		get { int score; return int.TryParse(Game.scoreLabel.text, out score) ? score : 0; }
	}

	/// <summary>
	/// Signs in, takes the free first pet (then plays the given one as owned) and the items, and starts a round:
	/// a played player's once the clock runs, a first-time player's at the tutorial.
	/// </summary>
	private void Play(string pet = "cat", bool firstTime = false, bool facebook = false, int[] items = null)
	{
		if (facebook) ToLobbyAsFacebook(); else ToLobbyAsGuest();
		// Pet#0 is the free first pet. The balloon tutorial and welcome gift are closed so that
		// PlayGame can open the item page.
		Do("Lobby ChangePet Pet#0", "Lobby CloseBalloonTutorial", "Lobby CloseWelcomeGift", "Lobby PlayGame");
		// Set after the pick so the round uses the requested pet as owned. The 5000 coins pay for
		// any items chosen below.
		Profile.currentCharacter = pet;
		Profile.characterList.Add(pet);
		Profile.Money = "5000";
		// A high score above zero marks a player who has played before, so the tutorial is
		// skipped.
		if (!firstTime) Profile.HighScore = 1;
		foreach (int item in items ?? new int[0]) Do("Lobby SelectUnSelectItem Item#" + item);
		// A first-time round stops at the tutorial, so 2 s is enough. A played round needs 8 s for
		// Ready and Go to pass and its clock to start.
		Do("Lobby GoToPlayScene", firstTime ? "wait 2" : "wait 8");
	}

	private static bool Free(CardControl card)
	{
		// A card that Match may redeal is a normal card that is not being cleared and is not
		// blank. Special cards and cards mid-deletion are left alone.
		return card.Type == Type.Normal && card.status != Status.DELETING && !card.BlankCard;
	}

	private void Tap(params CardControl[] cards)
	{
		// Cards are addressed by grid position, the same "[x,y]" that names each card object. Taps
		// go in the given order, so two cards form one pick.
		foreach (CardControl card in cards) Do("[" + card.X + "," + card.Y + "] ClickCard");
	}

	// Deals that pet to two cards and taps them.
	private void Match(string pet)
	{
		// Only the first two free cards in list order are redealt. With fewer than two free cards,
		// the taps make no pair.
		CardControl[] two = Cards.Where(Free).Take(2).ToArray();
		foreach (CardControl card in two) card.SetupNormalCard(Game.CharConfig.GetCharacterDataByID(pet));
		Tap(two);
		// The second lets the pair resolve before the caller reads the score or the specials.
		Do("wait 1");
	}

	private static CardControl One(Type type)
	{
		// Single throws on none or on several, so this also asserts that exactly one card of that
		// type is on the board.
		return Cards.Single(c => c.Type == type);
	}

	private static HashSet<(int, int)> Cells(Func<CardControl, bool> which)
	{
		// Positions are kept as a set, so comparisons ignore board order.
		return Cards.Where(which).Select(c => (c.X, c.Y)).ToHashSet();
	}

	private static HashSet<(int, int)> Deleting()
	{
		return Cells(c => c.status == Status.DELETING);
	}

	// The pet in play and the four others the cards are dealt from.
	private static List<CharacterData> Deck()
	{
		// The deck lives in a private field read by reflection. If the field is renamed, GetField
		// returns null and the call throws a NullReferenceException.
		return (List<CharacterData>)typeof(GamePlayController).GetField("starterCharacterList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
	}

	private static bool Shown(GameObject panel)
	{
		// Panels are shown by moving them to the local origin, so any other position counts as
		// hidden.
		return panel.transform.localPosition == Vector3.zero;
	}

	private bool Until(Func<bool> done, float seconds = 90)
	{
		// The condition is checked before each wait, so a condition that is already true costs no
		// time. Each poll advances the game 0.05 s while waited grows by GameHost.Step. Past the
		// limit it returns false, which callers assert, instead of looping forever.
		for (float waited = 0; !done(); waited += GameHost.Step)
		{
			if (waited > seconds) return false;
			Do("wait 0.05");
		}
		return true;
	}

	// Puts the server clock (and the seed's weeks) at that UTC time; returns its Unix time.
	private static long ServerTime(string utc)
	{
		// AdjustToUniversal turns the trailing Z time into a UTC DateTime, so the Unix time
		// returned below matches the clock the server sees.
		DateTime now = DateTime.Parse(utc, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
		// now is captured once, so the server clock stands still until Dispose restores it.
		ParseServer.Now = () => now;
		ParseServer.Reset();
		return new DateTimeOffset(now).ToUnixTimeSeconds();
	}

	[Fact]
	public void RoundDealsTheDeckFaceUpAndRunsTheTutorials()
	{
		// With items 3 and 5 chosen, the first-time round deals 20 cards face up from the deck and
		// sets chanceMycard to 0.4 and the limit to 70 s. It then waits at the tutorial with the
		// hint button off.
		Play(firstTime: true, items: new[] { 3, 5 });
		Assert.Equal(0.4f, Game.chanceMycard);
		Assert.Equal(20, Cards.Count);
		Assert.All(Cards, c => Assert.Equal(("[" + c.X + "," + c.Y + "]", Status.OPEN, true), (c.name, c.status, Deck().Contains(c.cardData))));
		Assert.Equal(70, Game.TimeLimit);
		Assert.False(Special.hintBT.isEnabled);
		Assert.True(Game.tutorPanelObj.activeSelf);
		// After the tutorial is hidden, Ready shows at 3.5 s, Go at 5 s, and by 6.5 s every card
		// is closed. The later tests use the same 6.5 s wait after HideTutor.
		Do("GamePlay HideTutor", "wait 3.5");
		Assert.Equal("Ready", Game.startSpr.spriteName);
		Do("wait 1.5");
		Assert.Equal("Go", Game.startSpr.spriteName);
		Do("wait 1.5");
		Assert.All(Cards, c => Assert.Equal(Status.CLOSE, c.status));
		Assert.True(Game.skillTutorPanel.activeSelf);
		// The clock still reads 70 a second into the skill tutorial. Two seconds after the skill
		// is used, it reads between 66 and 68.
		Do("wait 1");
		Assert.Equal("70", Game.timeLB.text);
		Do("Special ActiveSkill", "wait 2");
		Assert.False(Game.skillTutorPanel.activeSelf);
		Assert.InRange(int.Parse(Game.timeLB.text), 66, 68);
	}

	// A deal has the pet once and four others (the pet repeats in 2 of 3 deals when it is not left out of the picks).
	[Fact]
	public void DeckHoldsThePetOnceAndFourOthers()
	{
		Play("rabbit");
		for (int deal = 0; deal < 8; deal++)
		{
			// Deck()[0] must be the played pet, and five distinct ids across the deal mean that no
			// pet repeats within it.
			Assert.Equal(("rabbit", 5), (Deck()[0].id, Deck().Select(d => d.id).Distinct().Count()));
			Do("Result RestartGame", "wait 1");
		}
	}

	[Fact]
	public void PairScoresAndCollectsCoinsAndAMissClosesBoth()
	{
		Play();
		// The first pet with two cards on the board gives a real pair. Whether it is the cat
		// played here decides the score: another pet scores 200 plus the cat's 5% passive, 210,
		// and the cat scores 300 plus 15, 315.
		CardControl[] pair = Cards.GroupBy(c => c.cardData.id).First(g => g.Count() > 1).Take(2).ToArray();
		int coins = pair.Sum(c => c.Coin);
		bool own = pair[0].cardData.id == "cat";
		Tap(pair);
		Do("wait 2");
		Assert.Equal(own ? 315 : 210, Score);
		// Game.Coin is text. The pair's two Coin values must add up to it exactly, so a round
		// starts from zero coins.
		Assert.Equal(coins + "", Game.Coin);
		Assert.Equal(1, Special.Combo);
		// One card from each of the first two pet groups gives two different pets, a sure miss,
		// which ends the combo and turns both cards back.
		CardControl[] miss = Cards.GroupBy(c => c.cardData.id).Take(2).Select(g => g.First()).ToArray();
		Tap(miss);
		Do("wait 1");
		Assert.Equal(0, Special.Combo);
		Assert.All(miss, c => Assert.Equal(Status.CLOSE, c.status));
	}

	// Panda: passive 3%, skill +50% for 10 s. Dog 200+6+100, panda 300+9+combo 30+150; after the bonus and a miss, dog 200+6.
	[Fact]
	public void ScoreAddsOwnPetPassiveComboAndBonusTimePercentages()
	{
		Play("panda", firstTime: true);
		// The skill is used 6.5 s after the tutorial closes, when the cards have just turned, so
		// its bonus time covers the two matches that follow.
		Do("GamePlay HideTutor", "wait 6.5", "Special ActiveSkill");
		Match("dog");
		Match("panda");
		Do("wait 1.5");
		Assert.Equal(306 + 489, Score);
		// The 8 s wait outlasts the 10 s bonus time that started before the two matches.
		Do("wait 8");
		// Only free cards are picked, so the miss cannot trigger a special card.
		Tap(Cards.Where(Free).GroupBy(c => c.cardData.id).Take(2).Select(g => g.First()).ToArray());
		Do("wait 1");
		Match("dog");
		Do("wait 1.5");
		Assert.Equal(795 + 206, Score);
	}

	[Fact]
	public void FreeCardMatchesAnyCard()
	{
		Play();
		// Key F spawns a free card. The short wait lets it appear before One looks it up.
		Do("key F", "wait 0.1");
		// A non-cat partner keeps the expected score at the other-pet 210. The free card then
		// leaves the board, so no special remains.
		Tap(One(Type.FreeCard), Cards.First(c => Free(c) && c.cardData.id != "cat"));
		Do("wait 2");
		Assert.Equal(210, Score);
		Assert.Equal(1, Special.Combo);
		Assert.DoesNotContain(Cards, c => c.Type != Type.Normal);
	}

	[Fact]
	public void KeysSpawnSpecialsShowAllCardsAndFireTheSkill()
	{
		Play();
		Do("key L", "key B", "key F", "wait 0.1");
		// Ordering by the enum gives its declared order, whatever order the keys came in.
		Assert.Equal(new[] { Type.Bomb, Type.Lightning, Type.FreeCard }, Cards.Select(c => c.Type).Where(t => t != Type.Normal).OrderBy(t => t));
		// H shows every card: they are open at 0.5 s and closed again by 3.7 s.
		Do("key H", "wait 0.5");
		Assert.True(Game.IsShowAllCard);
		Assert.All(Cards.Where(Free), c => Assert.Equal(Status.OPEN, c.status));
		Do("wait 3.2");
		Assert.False(Game.IsShowAllCard);
		Assert.All(Cards.Where(Free), c => Assert.Equal(Status.CLOSE, c.status));
		// Key A fires the cat's skill. It clears the free cards in the plus shape centred on cell
		// (2,2): the centre and its four direct neighbours.
		HashSet<(int, int)> cross = Cells(c => Free(c) && Math.Abs(c.X - 2) + Math.Abs(c.Y - 2) <= 1 && (c.X == 2 || c.Y == 2));
		Do("key A", "wait 0.5");
		Assert.Equal(cross, Deleting());
	}

	[Fact]
	public void BombClearsItsBlockLightningItsRowAndColumnTwoBombsAll()
	{
		Play();
		Do("key B", "wait 0.1");
		CardControl bomb = One(Type.Bomb);
		Tap(bomb);
		Do("wait 0.5");
		// The block is the 3 by 3 square around the bomb, the bomb included. At an edge it holds
		// fewer cells, since only cells on the board exist.
		Assert.Equal(Cells(c => Math.Abs(c.X - bomb.X) <= 1 && Math.Abs(c.Y - bomb.Y) <= 1), Deleting());
		Do("wait 1", "key L", "wait 0.1");
		CardControl bolt = One(Type.Lightning);
		Tap(bolt);
		Do("wait 0.5");
		// The lightning clears its whole row and column, itself included.
		Assert.Equal(Cells(c => c.X == bolt.X || c.Y == bolt.Y), Deleting());
		// A second bomb spawned while one is on the board ends with all 20 cards being deleted,
		// with no tap.
		Do("wait 1", "key B", "wait 0.1", "key B", "wait 0.5");
		Assert.Equal(20, Deleting().Count);
	}

	[Fact]
	public void CombosPairsAndScoreSpawnBombFreeCardAndLightning()
	{
		Play("dog");
		// Nine dog pairs in a row as the played dog. A bomb is on the board from the fifth pair
		// and a free card from the eighth, and a lightning appears only after the seventh.
		for (int pair = 1; pair <= 9; pair++)
		{
			Match("dog");
			Assert.Equal((pair >= 5 ? 1 : 0, pair >= 8 ? 1 : 0), (Cards.Count(c => c.Type == Type.Bomb), Cards.Count(c => c.Type == Type.FreeCard)));
			if (pair == 7) Assert.DoesNotContain(Cards, c => c.Type == Type.Lightning);
		}
		Assert.Single(Cards, c => c.Type == Type.Lightning);
	}

	[Fact]
	public void OwnPairsFillThePowerMeterForTheActiveSkill()
	{
		Play("dog");
		// The dog's round runs 63 s.
		Assert.Equal(63, Game.TimeLimit);
		Match("dog");
		Match("dog");
		// Two own pairs do not fill the meter, so the skill is refused. The third pair enables the
		// power button.
		Assert.Equal("powerBT is off", Do("Special ActiveSkill"));
		Match("dog");
		Assert.True(Game.powerBT.isEnabled);
		// Waiting for 7 s left puts the round in its last ten seconds, when the warning sound
		// plays. The skill then raises the limit by 5, from 63 to 68, and stops that sound.
		Assert.True(Until(() => Game.timeLB.text == "7"));
		Assert.True(Sound.foregroundSoud.isPlaying);
		Do("Special ActiveSkill");
		Assert.Equal(68, Game.TimeLimit);
		Assert.False(Sound.foregroundSoud.isPlaying);
		Assert.False(Game.powerBT.isEnabled);
	}

	[Theory]
	[InlineData("cat", 5, 60, 5, false, false, 0)]
	[InlineData("rabbit", 5, 60, 0, true, false, 0)]
	[InlineData("panda", 3, 62, 0, false, true, 0)]
	[InlineData("penguin", 0, 63, 0, false, false, 1)]
	[InlineData("lion", 3, 62, 20, false, false, 0)]
	public void PetSkillsApply(string pet, int passiveScore, int timeLimit, int cleared, bool showsAll, bool bonusTime, int bombs)
	{
		Play(pet, firstTime: true);
		Do("GamePlay HideTutor", "wait 6.5");
		// Columns, in order: pet, passive score percent, time limit, cards being cleared half a
		// second after the skill, whether all cards show, whether bonus time starts, and bombs on
		// the board. The cat clears a plus of five cards, the lion all 20, and the penguin adds
		// one bomb.
		Assert.Equal((passiveScore, timeLimit), (Special.PassiveBonusScore, Game.TimeLimit));
		Do("Special ActiveSkill", "wait 0.5");
		Assert.Equal(cleared, Deleting().Count);
		Assert.Equal(showsAll, Game.IsShowAllCard);
		Assert.Equal(bonusTime, Game.blackBonusTimePanel.activeSelf);
		Assert.Equal(bombs, Cards.Count(c => c.Type == Type.Bomb));
	}

	[Fact]
	public void HintItemShowsEveryCardForItsTimeOnce()
	{
		// Item 4 gives the hint button. One use shows every card for about 3 s and switches the
		// button off, so a second tap is refused.
		Play(items: new[] { 4 });
		Assert.True(Special.hintBT.isEnabled);
		Do("Special HintItem", "wait 0.5");
		Assert.True(Game.IsShowAllCard);
		Assert.All(Cards, c => Assert.Equal(Status.OPEN, c.status));
		Assert.False(Special.hintBT.isEnabled);
		Do("wait 3");
		Assert.False(Game.IsShowAllCard);
		Assert.All(Cards, c => Assert.Equal(Status.CLOSE, c.status));
		Assert.Equal("hintBT is off", Do("Special HintItem"));
	}

	[Fact]
	public void LastTenSecondsWarnThenTimeUpOpensTheResult()
	{
		Play();
		// At 11 s left the warning sound is still silent. By 9 s it plays, along with the pet's
		// worry voice, the worry animation and the flash panel.
		Assert.True(Until(() => Game.timeLB.text == "11"));
		Assert.False(Sound.foregroundSoud.isPlaying);
		Assert.True(Until(() => Game.timeLB.text == "9"));
		Assert.True(Sound.foregroundSoud.isPlaying);
		Assert.Equal("cat_worry", Sound.lastTenSecAnimalSound.clip.name);
		Assert.True(Obj("Character").GetComponentInChildren<AnimationCharacterScript>().worry.gameObject.activeSelf);
		Assert.True(FlashAnimation.Instance.flashPanelObj.activeSelf);
		// A tapped first card is lifted into selectedPanel. Time-up must return it to the grid
		// closed, which is checked once the result shows.
		CardControl held = Cards[0];
		Tap(held);
		Assert.Equal(Game.selectedPanel.transform, held.transform.parent);
		Assert.True(Until(() => Game.startSpr.spriteName == "TimeUP"));
		// At TimeUP both sounds and the flash stop.
		Assert.False(Sound.foregroundSoud.isPlaying || Sound.lastTenSecAnimalSound.isPlaying);
		Assert.False(FlashAnimation.Instance.flashPanelObj.activeSelf);
		Assert.True(Until(() => Shown(Result.resultPanel)));
		Assert.Equal((Game.grid.transform, Status.CLOSE), (held.transform.parent, held.status));
	}

	[Fact]
	public void TimeUpFiresTheSpecialCardsThenTheFullMeter()
	{
		Play();
		// Three cat pairs fill the meter, and the keys add a bomb and a lightning for time-up to
		// fire.
		Match("cat");
		Match("cat");
		Match("cat");
		Do("key B", "key L", "wait 0.1");
		CardControl bomb = One(Type.Bomb), bolt = One(Type.Lightning);
		// This free card lies outside the bomb's block and the lightning's row and column. Made a
		// cat, it can only be cleared by the full meter, which must clear every cat card after the
		// specials have gone.
		CardControl mine = Cards.First(c => Free(c) && (Math.Abs(c.X - bomb.X) > 1 || Math.Abs(c.Y - bomb.Y) > 1) && c.X != bolt.X && c.Y != bolt.Y);
		mine.SetupNormalCard(Game.CharConfig.GetCharacterDataByID("cat"));
		Assert.True(Until(() => Game.startSpr.spriteName == "LastBonus"));
		Assert.True(Until(() => Shown(Result.resultPanel)));
		Assert.DoesNotContain(Cards, c => c.Type != Type.Normal);
		Assert.Equal(Status.DELETING, mine.status);
		Assert.All(Cards.Where(c => c.cardData.id == "cat"), c => Assert.Equal(Status.DELETING, c.status));
		Assert.False(Game.powerBT.isEnabled);
	}

	// Own cards left at time-up score 150 each, plus passive 5% and combo 3 x 10% of that, added at the end.
	[Fact]
	public void FullMeterAtTimeUpScoresEveryOwnCard()
	{
		Play();
		Match("cat");
		Match("cat");
		Match("cat");
		Assert.True(Until(() => Game.IsGameOver));
		// With 3 cat cards left, the round adds 450 + 45 / 2 = 22 + 135 = 607. The integer
		// division floors the passive on the whole sum, not per card.
		int own = Cards.Count(c => c.cardData.id == "cat"), score = Score + own * 150 + own * 15 / 2 + own * 45;
		Assert.True(Until(() => Shown(Result.resultPanel)));
		Assert.Equal(score + "", Result.thisTimeScoreLabel.text);
	}

	[Fact]
	public void ResultSavesTheRoundAndOffersRestartAndMenu()
	{
		Play();
		Match("dog");
		Assert.True(Until(() => Shown(Result.resultPanel)));
		// One dog pair scores 210 and earns 3 exp. The result adds the round's coins to the 5000
		// from Play and makes 210 the high score.
		Assert.Equal(("210", "3"), (Result.thisTimeScoreLabel.text, Result.expLabel.text));
		Assert.Equal((3, 210, 5000 + int.Parse(Game.Coin) + ""), (Profile.Exp, Profile.HighScore, Profile.Money));
		// The score goes to the Score table under the player's id, and the profile XML in the Save
		// table carries the new exp.
		Assert.Contains(ParseServer.Rows("Score"), r => (string)r["uid"] == NorriLix.Social.UserID && Convert.ToInt32(r["score"]) == 210);
		Assert.Contains("<Exp>3</Exp>", (string)ParseServer.Rows("Save").Single(r => (string)r["uid"] == NorriLix.Social.UserID)["PlayerProfile"]);
		// No friend was passed, so the overtake share is refused.
		Assert.Equal("overtakePanel is off", Do("Result ShareOvertake"));
		// Restart begins a new round in the same scene with the result hidden. The menu button is
		// therefore refused until that round also ends.
		Do("Result RestartGame", "wait 1");
		Assert.Equal("GamePlay", Scene);
		Assert.False(Game.IsGameOver);
		Assert.Equal("resultPanel is off", Do("Result GoToMainMenu"));
		Assert.True(Until(() => Shown(Result.resultPanel)));
		Do("Result GoToMainMenu", "wait 1");
		Assert.Equal("Lobby", Scene);
	}

	[Fact]
	public void ResultAddsLevelAndItemBonusesAndBoostsExpAndCoins()
	{
		Play(items: new[] { 0, 1, 2 });
		// Dog pairs are matched until the round holds at least 6 coins, with at most 20 tries.
		for (int i = 0; i < 20 && int.Parse(Game.Coin) < 6; i++) Match("dog");
		Profile.Exp = 800;
		// Coins grow by a fifth, rounded up. For example, 7 coins give 7 + 11 / 5 = 9.
		int coins = int.Parse(Game.Coin), money = int.Parse(Profile.Money), boosted = coins + (coins + 4) / 5;
		Do("Result ShowResult 1234");
		// Exp 800 gives a 5% level bonus, and the items give 10%. On 1234 these show as 62 and 124
		// (61.7 and 123.4 rounded up), so 1234 + 62 + 124 = 1420. Exp grows from 800 to 820.
		Assert.Equal(("(5%)", "62", "(10%)", "124"), (Result.levelBonusPercentLabel.text, Result.levelBonusScoreLabel.text,
			Result.itemBonusPercentLabel.text, Result.itemBonusScoreLabel.text));
		Assert.Equal(("1420", "20", boosted + ""), (Result.thisTimeScoreLabel.text, Result.expLabel.text, Result.coinLabel.text));
		Assert.Equal((820, money + boosted + "", 1420), (Profile.Exp, Profile.Money, Profile.HighScore));
		Assert.Equal(("1420", "1420"), (Result.weeklyHighScoreLabel.text, Result.allTimeHighScoreLabel.text));
	}

	[Fact]
	public void ResultWithoutConnectionOpensThePopupAndGrantsNothing()
	{
		Play();
		// With the network off, ShowResult opens the lost-connection popup instead of the result.
		// The profile keeps the values Play set: no exp, high score 1 and 5000 coins.
		Do("net off", "Result ShowResult 1234");
		Assert.NotNull(Obj("lostConnectPopup"));
		Assert.False(Shown(Result.resultPanel));
		Assert.Equal((0, 1, "5000"), (Profile.Exp, Profile.HighScore, Profile.Money));
	}

	[Theory]
	[InlineData(369, "4", true, "5")]
	[InlineData(369, "7", true, "7")]
	[InlineData(368, "4", false, "4")]
	public void LevelUpGivesADiamondAndFillsHeartsToFive(int exp, string hearts, bool levelUp, string heartsAfter)
	{
		Play();
		// A score of 100 earns 1 exp, so 369 reaches level 5 and 368 stays below it. A level-up
		// gives one diamond, from 5 to 6. It raises hearts below five to five and keeps more than
		// five as they are.
		Profile.Exp = exp;
		Profile.Heart = hearts;
		Do("Result ShowResult 100");
		Assert.Equal(levelUp, Shown(Result.levelupPanel));
		Assert.Equal((levelUp ? "6" : "5", heartsAfter), (Profile.Diamond, Profile.Heart));
		if (levelUp) Assert.Equal("5", Result.levelupLevelLB.text);
	}

	[Theory]
	[InlineData(0, 8600, null)]
	[InlineData(0, 8601, "Bob Kay")]
	[InlineData(9000, 10000, null)]
	[InlineData(9000, 5000, null)]
	public void OvertakingAFriendAndTheHighScores(int weekly, int score, string overtaken)
	{
		// Adds a weekly score row for the signed-in player (uid 10001) in the session of the first
		// seeded row. With 0, no row is added.
		if (weekly > 0)
		{
			ParseObject row = new ParseObject("Score");
			row["uid"] = "10001";
			row["network"] = "Facebook";
			row["first_name"] = "Sam";
			row["last_name"] = "Stand";
			row["score"] = weekly;
			row["Session"] = ParseServer.Rows("Score")[0]["Session"];
			ParseServer.Rows("Score").Add(row);
		}
		Play(facebook: true);
		// A high score of 9500 lies between the tested scores, so the all-time label keeps it for
		// 8601 and 5000 and takes 10000.
		Profile.HighScore = 9500;
		Do("Result ShowResult " + score, "Result CloseLevelupPanel");
		// 8601 beats a friend's 8600 and opens the overtake panel, while 8600 only ties. A weekly
		// best of 9000 already stood above that friend, so no score in those rows overtakes
		// anyone.
		Assert.Equal(overtaken != null, Shown(Result.overtakePanel));
		if (overtaken != null) Assert.Equal(overtaken, Result.downUser.nameLabel.text);
		Assert.Equal(Math.Max(weekly, score) + "", Result.weeklyHighScoreLabel.text);
		Assert.Equal(Math.Max(9500, score) + "", Result.allTimeHighScoreLabel.text);
		// Single also checks that the submit updates the player's one row, which keeps the larger
		// of the old weekly score and the new one.
		Assert.Equal(Math.Max(weekly, score), ParseServer.Rows("Score").Single(r => (string)r["uid"] == "10001").Get<int>("score"));
	}

	// A player cut off a full friend board overtakes no one, and the round is still saved and submitted.
	[Fact]
	public void ResultForAPlayerOffTheFriendBoard()
	{
		// The short wait lets CloudControl exist before its friend limit is lowered to 3.
		Do("wait 0.1");
		CloudControl.Instance.limitTopFriend = 3;
		Play(facebook: true);
		Do("Result ShowResult 100");
		Assert.True(Shown(Result.resultPanel));
		Assert.Equal((1, 100), (Profile.Exp, ParseServer.Rows("Score").Single(r => (string)r["uid"] == "10001").Get<int>("score")));
	}

	[Theory]
	[InlineData(0, 1, 0, 20)]
	[InlineData(19, 1, 19, 20)]
	[InlineData(20, 2, 0, 50)]
	[InlineData(11069, 9, 4999, 5000)]
	[InlineData(11070, 10, 11070, 11070)]
	[InlineData(20000, 10, 20000, 11070)]
	public void LevelAndExpAtTheBounds(int exp, int level, int current, int next)
	{
		LevelConfig config = (LevelConfig)Local.GetConfig(typeof(LevelConfig));
		// Level 2 starts at 20 exp with 50 to go, and level 9 starts at 11069 - 4999 = 6070. From
		// 11070, at level 10, current is the whole exp and next stays 11070.
		Assert.Equal((level, current, next), (config.GetDataByExp(exp).level, config.GetCurrentExp(exp), config.GetNextExp(exp)));
	}

	[Fact]
	public void MissionsComeFromTheBackendAndCountSkillUse()
	{
		ServerTime("2026-11-15T12:00:00Z");
		// Only useskill rows remain, so the daily mission can only be a use-skill one. The period
		// mission comes from the fixed server time.
		ParseServer.Rows("DailyMission").RemoveAll(r => (string)r["Condition"] != "useskill");
		Play(firstTime: true, facebook: true);
		Assert.Equal(("useskill", 3, "useskill", 20), (Missions.DailyMission.Condition, Missions.DailyMission.Target,
			Missions.PeriodMission.Condition, Missions.PeriodMission.Target));
		// One skill use counts once toward both missions.
		Do("GamePlay HideTutor", "wait 6.5", "Special ActiveSkill");
		Assert.Equal((1, 1), (Missions.DailyProcessTarget, Missions.PeriodProcessTarget));
	}

	[Theory]
	[InlineData("2026-11-30T23:59:59Z", 86399, "useskill", 20)]
	[InlineData("2026-12-01T00:00:00Z", 86400, "scoretarget", 500000)]
	[InlineData("2027-01-01T00:00:00Z", 90000, null, 0)]
	public void DailyMissionLastsADayAndThePeriodOneFollowsServerTime(string now, int age, string period, int target)
	{
		long stamp = ServerTime(now);
		// Every backend row gets target 7, so a newly drawn daily mission shows 7. Level-up and
		// overtake missions are the exception and take 1.
		foreach (ParseObject row in ParseServer.Rows("DailyMission")) row["Target"] = 7;
		// A daily mission created age seconds before now, with progress 2. Under one day (86399 s)
		// it is kept with its time and progress. At 86400 s or more it is replaced, stamped now
		// and reset to 0.
		Missions.DailyMission = new MissionData { Condition = "useskill", Target = 3, MissionTime = stamp - age };
		Missions.DailyProcessTarget = 2;
		// The second lets the game check missions against the fixed clock.
		Do("wait 1");
		bool kept = age < CloudControl.oneDayToSeconds;
		string daily = Missions.DailyMission.Condition;
		Assert.Equal((kept ? 2 : 0, kept ? stamp - age : stamp), (Missions.DailyProcessTarget, Missions.DailyMission.MissionTime));
		Assert.Equal(kept ? 3 : daily == "levelup" || daily == "overtake" ? 1 : 7, Missions.DailyMission.Target);
		// The period mission follows the server date alone. The last date has none, so its
		// condition is null and its target 0.
		Assert.Equal((period, target), (Missions.PeriodMission.Condition, Missions.PeriodMission.Target));
	}

	// With no daily missions on the backend the expired one stays, and the period one is still set.
	[Fact]
	public void NoDailyMissionRowsKeepTheOldOneAndSetThePeriodOne()
	{
		long stamp = ServerTime("2026-12-01T00:00:00Z");
		ParseServer.Rows("DailyMission").Clear();
		// The mission is 90000 s old, older than a day, so it would be replaced if any daily row
		// existed.
		Missions.DailyMission = new MissionData { Condition = "useskill", Target = 3, MissionTime = stamp - 90000 };
		Do("wait 1");
		Assert.Equal(("useskill", "scoretarget"), (Missions.DailyMission.Condition, Missions.PeriodMission.Condition));
	}

	[Theory]
	[InlineData("scoretarget", 10005)]
	[InlineData("levelup", 1)]
	[InlineData("overtake", 6)]
	public void MissionProgressCountsScoreLevelUpAndOvertake(string condition, int daily)
	{
		long stamp = ServerTime("2026-12-14T12:00:00Z");
		// The mission is stamped now, so it is kept, and its progress is 5 before the round.
		Missions.DailyMission = new MissionData { Condition = condition, Target = 1, MissionTime = stamp };
		Missions.DailyProcessTarget = 5;
		Play(facebook: true);
		Do("Result ShowResult 10000", "Result CloseLevelupPanel");
		// Starting from 5, a score target adds the 10000 score (10005), an overtake adds one (6),
		// and a level-up mission reads 1. The period mission counts the 10000 score.
		Assert.Equal((daily, 10000), (Missions.DailyProcessTarget, Missions.PeriodProcessTarget));
	}

	[Fact]
	public void CloudProfileIsSavedAndLoadedOnTheNextSignIn()
	{
		ToLobbyAsFacebook();
		// Pet#1 picks the dog. The round and its 100 score leave the dog, 4 hearts and 1 exp,
		// which must all come back from the cloud.
		Do("Lobby ChangePet Pet#1", "Lobby CloseBalloonTutorial", "Lobby CloseWelcomeGift", "Lobby GoToPlayScene", "wait 2");
		// The heart time read here must be set and must equal the HeartUpdate later found in the
		// Save row.
		int heartTime = CloudControl.Instance.LastHeartUpdated;
		Do("Result ShowResult 100", "Result GoToMainMenu", "wait 3");
		string[] money = { Profile.Money, Profile.Diamond };
		Directory.Delete(folder, true);   // a new phone, and the server started again from its file
		Restart();
		// With the local folder gone, the second sign-in can only load the profile from the Save
		// row.
		Do("Term GoToTitle", "wait 1", "Title StartGame", "wait 3");
		Assert.Equal("Lobby", Scene);
		Assert.Equal(("dog", "4", 1), (Profile.currentCharacter, Profile.Heart, Profile.Exp));
		Assert.Equal(money, new[] { Profile.Money, Profile.Diamond });
		Assert.True(heartTime > 0);
		Assert.Equal(heartTime, ParseServer.Rows("Save").Single(r => (string)r["uid"] == "10001").Get<int>("HeartUpdate"));
	}

	[Fact]
	public void MusicEffectsPetVoicesAndTheSavedVolume()
	{
		Play();
		Assert.Equal(("bgmGamePlay", true), (Sound.bgmSound.clip.name, Sound.bgmSound.isPlaying));
		// The first two cards, whatever they are, become dogs. Tapping them plays the match effect
		// and the played cat's voice.
		CardControl[] two = Cards.Take(2).ToArray();
		foreach (CardControl card in two) card.SetupNormalCard(Game.CharConfig.GetCharacterDataByID("dog"));
		Tap(two);
		Assert.Contains(Sound.sfxSoundList, s => s.isPlaying && s.clip.name.StartsWith("rightCard"));
		Assert.Contains(Sound.sfxSoundList, s => s.isPlaying && s.clip.name.StartsWith("cat_right_"));
		Do("Result ShowResult 100", "Result GoToMainMenu", "wait 1");
		Assert.Equal(("bgmMenu", true), (Sound.bgmSound.clip.name, Sound.bgmSound.isPlaying));
		// The volume is saved, so after Restart the menu music starts again at 0.4, as the host's
		// scene dump shows.
		Sound.ChangeBGMVolume(0.4f);
		Restart();
		Assert.Contains("Managers/bgmSound plays bgmMenu volume 0.4 loop", GameHost.Show());
	}

	[Fact]
	public void LevelUpAndOvertakeArePostedToFacebook()
	{
		Play(facebook: true);
		// Exp 369 makes the 10000 result a level-up to level 5.
		Profile.Exp = 369;
		// A share with the network off posts nothing to the log. The same share back online posts
		// the level-up feed.
		Do("Result ShowResult 10000", "net off", "Result ShareLevelup", "net on");
		Assert.DoesNotContain("Facebook feed", log.ToString());
		Do("Result ShareLevelup");
		Assert.Contains("Facebook feed to 10001: \"Level up!\" \"Can you catch up?\" \"Sam has reached level 5 in NorriLix!\"", log.ToString());
		Dictionary<string, object> post = FacebookService.Feeds.Last();
		Assert.Equal(("10001", "Sam has reached level 5 in NorriLix!"), ((string)post["to"], (string)post["description"]));
		// The 10000 score also overtook friend 10003, who receives the overtake post.
		Do("Result CloseLevelupPanel", "Result ShareOvertake");
		post = FacebookService.Feeds.Last();
		Assert.Equal(("10003", "Sam has just beaten your score in NorriLix!", "Overtaken!"), ((string)post["to"], (string)post["description"], (string)post["name"]));
		Assert.Equal(("http://www.norrilix.example/", "http://www.norrilix.example/icon.png"), ((string)post["link"], (string)post["picture"]));
		// Descriptions come from SocialConfig templates, with [NAME] filled by the player's first
		// name and [LEVEL] by the new level.
		Assert.Contains(((SocialConfig)Local.GetConfig(typeof(SocialConfig))).Objects, o => o.Description == "[NAME] has reached level [LEVEL] in NorriLix!");
	}
}
