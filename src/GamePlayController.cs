/*
 * Runs one timed round of a card-matching game on a grid of cards: it deals cards from a small
 * pool of characters, pairs the player's two taps, queues matched or blasted cards for removal,
 * and turns removals into score, coins and skill power. Start loads the configs, builds the pool
 * and the grid, then either plays the Ready/Go intro or waits for the tutorial to be hidden.
 * LateUpdate drives everything time-based: the score count-up, the round clock, the bonus-time
 * window and a step-by-step removal state machine that takes queued batches one at a time. Other
 * scripts reach it through the static Instance to trigger show-all, bonus time, extra time and
 * area removals, which all feed the same queue. When the clock runs out, the GameOver coroutine
 * waits for the queue to drain, runs a last-bonus phase and then shows the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NorriLix;

public class GamePlayController : MonoBehaviour
{

    //singleton
    private static GamePlayController instance;
    /// <summary>
    /// Set in Awake, so other scripts can use it from their own Start methods onward.
    /// </summary>
    public static GamePlayController Instance { get { return instance; } }
    public UISprite startSpr;
    public GameObject startBlackPanel;
    public GameObject lastBonusBlackPanel;
    public GameObject miniCardPanel;
    //set max size for x and y in UI
    public int maxX = 4;
    public int maxY = 5;
    public UIGrid grid;
    public GameObject skillTutorPanel;
    public GameObject blockPanel;
    public GameObject allBlockPanel;
    public UILabel scoreLabel;
    private int addTime;
    /// <summary>
    /// The round length actually used: the configured play time plus any seconds added during play
    /// through AddTime.
    /// </summary>
    public int TimeLimit
    {
        get
        {
            return timeLimit + addTime;
        }
    }
    public UILabel timeLB;
    /// <summary>
    /// Grid indexed [x, y]; it holds the same CardControl objects as cardsList, which keeps the
    /// order of the grid's children.
    /// </summary>
    private CardControl[,] cards;
    private List<CardControl> cardsList;
    public List<CardControl> CardsList { get { return cardsList; } }
    public SettingConfig settingConfig;
    private PlayerProfile playerProfile;
    public PlayerProfile Player { get { return playerProfile; } }
    private CharacterConfig characterConfig;
    public CharacterConfig CharConfig { get { return characterConfig; } }
    /// <summary>
    /// First tapped card; while held it is re-parented under selectedPanel until the pair is
    /// resolved or it is released.
    /// </summary>
    private CardControl selectingCard;
    private CardControl selectingCard2;
    /// <summary>
    /// Seconds into the current score count-up; the displayed score reaches its target when this
    /// hits 1.
    /// </summary>
    private float cntAddScore;
    private bool isAnimatingScore;
    public UILabel coinLB;
    /// <summary>
    /// Seconds of play elapsed; it only advances while isStart is set and stops growing once it
    /// reaches TimeLimit.
    /// </summary>
    private float time;
    private bool isGameOver;
    public bool IsGameOver { get { return isGameOver; } }
    /// <summary>
    /// Dealing pool: entry 0 is the player's current character and the rest are other characters
    /// chosen at random in SetupStarterCard.
    /// </summary>
    private List<CharacterData> starterCharacterList = new List<CharacterData>();
    public float maxWaitTime = 3;
    /// <summary>
    /// Seconds since the last tap; CheckCard sets it back to 0, and every maxWaitTime seconds of
    /// idling plays a waiting sound.
    /// </summary>
    public float waitTime = 0;
    /// <summary>
    /// True during the last-bonus phase after time is up; GameOver waits for it to become false
    /// before it shows the result.
    /// </summary>
    private bool isActiveBeforeResult;
    private bool isStart;
    private bool isShowAllCard;
    public bool IsShowAllCard { get { return isShowAllCard; } }
    /// <summary>
    /// Default only; Start replaces it with settingConfig.GamePlayTime.
    /// </summary>
    private int timeLimit = 60;
    public UIButton powerBT;
    public UIButtonScale powerBTScale;
    public UISprite powerSpr;
    private int maxPower;
    private int power;
    /// <summary>
    /// Score, pending score and coins are kept as decimal strings, so every change parses them with
    /// int.Parse and writes them back as text.
    /// </summary>
    private string score = 0 + string.Empty;
    private string waitAddScore = 0 + string.Empty;
    private string coin = 0 + string.Empty;
    public string Coin { get { return coin; } }
    public GameObject bonusTimePanel;
    public GameObject blackBonusTimePanel;
    private bool isBonusTime;
    private int bonusScore;
    private float bonusTime;
    private int maxBonusTime;
    public GameObject selectedPanel;
    public GameObject tutorPanelObj;
    /// <summary>
    /// Probability from 0 to 1 that a dealt card shows the player's own character; SetChanceCard
    /// sets it from a percentage.
    /// </summary>
    public float chanceMycard = 0.2f;
    //function of norrilix
    void Awake()
    {
        PB.Init();
        instance = this;
    }
    // Use this for initialization
    void Start()
    {
        SoundController.Instance.PlayBGM(SoundController.BGMType.GAMEPLAY);
        // Input stays blocked during setup and the intro; StartAndCloseAllCard releases both block
        // panels.
        allBlockPanel.transform.localPosition = Vector3.zero;
        blockPanel.SetActive(true);
        powerBT.isEnabled = false;
        powerBTScale = powerBT.gameObject.GetComponent<UIButtonScale>();
        powerBTScale.enabled = false;
        bonusTimePanel.SetActive(false);
        blackBonusTimePanel.SetActive(false);

        lastBonusBlackPanel.transform.localPosition = Vector3.up * 10000;

        //get data from norrilix
        settingConfig = Local.GetConfig(typeof(SettingConfig)) as SettingConfig;

        playerProfile = Local.GetProfile(typeof(PlayerProfile)) as PlayerProfile;

        characterConfig = Local.GetConfig(typeof(CharacterConfig)) as CharacterConfig;
        maxPower = settingConfig.MaxPowerMyCharacter;
        timeLimit = settingConfig.GamePlayTime;
        //create game
        SpecialController.Instance.SetupItem();
        // The pool has to be filled before the loop below, because every RandomCard call indexes
        // starterCharacterList.
        SetupStarterCard();
        SpecialController.Instance.SetupSkill(characterConfig.GetCharacterDataByID(PlayerDataManager.Instance.currentCharacter));
        cards = new CardControl[maxX, maxY];
        // The grid needs at least maxX * maxY CardControl children; they are mapped in column
        // order, so child index = x * maxY + y (with maxY 5, cell [1,2] takes child 7).
        CardControl[] childrenCards = grid.GetComponentsInChildren<CardControl>();
        cardsList = new List<CardControl>(childrenCards);
        //setup index for all card
        int index = 0;
        for (int x = 0; x < maxX; x++)
        {
            for (int y = 0; y < maxY; y++)
            {
                childrenCards[index].gameObject.name = "[" + x + "," + y + "]";
                cards[x, y] = childrenCards[index];
                cards[x, y].SetupIndex(x, y);
                cards[x, y].SetupNormalCard(RandomCard());
                index++;
            }
        }

        //show all card and close
        if (Player.HighScore > 0)
        {
            StartCoroutine(StartAndCloseAllCard());
        }
        else
        {
            tutorPanelObj.SetActive(true);
        }

    }

    //for update display
    void LateUpdate()
    {
        // Count-up from the settled score to score + waitAddScore over one second; with score 100
        // and 50 pending, the label shows 125 at cntAddScore 0.5. Points added during the count-up
        // raise the target without restarting it.
        if (isAnimatingScore)
        {
            cntAddScore += Time.deltaTime;
            scoreLabel.text = (int)Mathf.Lerp(int.Parse(score), int.Parse(score) + int.Parse(waitAddScore), cntAddScore) + string.Empty;
            if (cntAddScore >= 1)
            {
                // Settle the pending points into score only once the second has passed, so the
                // label ends exactly on the total.
                score = ((int.Parse(score) + int.Parse(waitAddScore))) + string.Empty;
                scoreLabel.text = score;
                waitAddScore = 0 + string.Empty;
                isAnimatingScore = false;
                cntAddScore = 0;
            }
        }
        if (isStart)
        {
            // The label shows whole seconds left, cut down to an integer: 12.7 seconds left shows
            // 12.
            if (time < TimeLimit)
            {
                time += Time.deltaTime;
                waitTime += Time.deltaTime;
                timeLB.text = ((int)(TimeLimit - time)) + string.Empty;
                // The last-ten-seconds calls run on every frame while 10 seconds or less remain,
                // not only on the first one.
                if (TimeLimit - time <= 10)
                {
                    AnimationCharacterControl.Instance.SetTenSec();
                    SoundController.Instance.PlayLastTenSec();
                    FlashAnimation.Instance.OpenFlash();
                }
                if (waitTime >= maxWaitTime)
                {
                    SoundController.Instance.PlayAnimalSFX(PlayerDataManager.Instance.currentCharacter + "_wait");
                    // Subtracting instead of zeroing keeps any overshoot, so idle sounds stay
                    // maxWaitTime apart.
                    waitTime -= maxWaitTime;
                }
            }
            else if (!isGameOver)
            {
                isGameOver = true;
                StartCoroutine(GameOver());
            }
            // Removal state machine, one queued batch at a time: Starting takes the head of the
            // queue at once, ShowAnim waits WaitingCardDuration, Delete and SetNewCard each wait
            // WaitingNextStep, and CheckLast waits WaitingShowCard. Each step sets the timer back
            // to zero.
            if (isStartDestroy)
            {
                cntDestroyTime += Time.deltaTime;
                if (destroyStep == DestroyStep.Starting)
                {
                    destroyList = qDestroyList[0];
                    qDestroyList.RemoveAt(0);

                    cntDestroyTime = 0;
                    destroyStep = DestroyStep.ShowAnim;
                }
                else if (destroyStep == DestroyStep.ShowAnim && cntDestroyTime >= settingConfig.animationData.WaitingCardDuration)
                {
                    ShowAnimDeleting();
                    cntDestroyTime = 0;
                    destroyStep = DestroyStep.Delete;
                }
                else if (destroyStep == DestroyStep.Delete && cntDestroyTime >= settingConfig.animationData.WaitingNextStep)
                {
                    DeleteCard();
                    cntDestroyTime = 0;
                    destroyStep = DestroyStep.SetNewCard;
                }
                else if (destroyStep == DestroyStep.SetNewCard && cntDestroyTime >= settingConfig.animationData.WaitingNextStep)
                {
                    SetNewCard();
                    cntDestroyTime = 0;
                    // In the last-bonus phase every batch goes through CheckLast, which may start
                    // the next special card or the power clear.
                    if (isActiveBeforeResult)
                    {
                        destroyStep = DestroyStep.CheckLast;
                    }
                    else
                    {
                        destroyStep = DestroyStep.Starting;
                        // The machine stops only when the queue is empty after a batch; batches
                        // added while it runs are taken at the next Starting step.
                        if (qDestroyList.Count == 0)
                        {
                            isStartDestroy = false;
                        }
                    }
                }
                else if (destroyStep == DestroyStep.CheckLast && cntDestroyTime >= settingConfig.animationData.WaitingShowCard)
                {
                    CheckLast();
                    cntDestroyTime = 0;
                    destroyStep = DestroyStep.Starting;
                    if (qDestroyList.Count == 0)
                    {
                        isStartDestroy = false;
                    }
                }
            }
        }
        if (isBonusTime)
        {
            // Bonus time counts up to maxBonusTime seconds, then hides its panels and particles
            // and restores the normal sound pitch.
            if (bonusTime < maxBonusTime)
            {
                bonusTime += Time.deltaTime;
            }
            else
            {
                isBonusTime = false;
                bonusTime = 0;
                bonusTimePanel.SetActive(false);
                blackBonusTimePanel.SetActive(false);
                ParticleController.Instance.HideBonusTimeParticle();
                SoundController.Instance.ResetPitch();
            }
        }
    }
    /// <summary>
    /// End-of-round sequence: block input, show the time-up sprite, return any held card, wait for
    /// queued removals, run the last bonus if there is one, then show the result with the settled
    /// score.
    /// </summary>
    private IEnumerator GameOver()
    {
        allBlockPanel.transform.localPosition = Vector3.zero;
        SoundController.Instance.StopLastTenSec();
        FlashAnimation.Instance.CloseFlash();
        AnimationCharacterControl.Instance.ChangeAnimation(CharacterAnimationType.SAD);
        startSpr.transform.localPosition = Vector3.zero;
        startSpr.spriteName = "TimeUP";
        startBlackPanel.transform.localPosition = Vector3.zero;
        startSpr.MakePixelPerfect();
        startSpr.transform.localScale = Vector3.zero;
        TweenScale.Begin(startSpr.gameObject, 0.5f, Vector3.one);
        SoundController.Instance.ResetPitch();
        SoundController.Instance.PlaySFX(SoundController.SFXType.TIMEUP);
        ParticleController.Instance.HideBonusTimeParticle();
        yield return new WaitForSeconds(0.5f);
        // A card still held when time runs out is put back under the grid and closed, so it is not
        // left on the selection panel.
        if (selectingCard != null)
        {
            selectingCard.gameObject.SetActive(false);
            selectingCard.transform.parent = grid.transform;
            selectingCard.gameObject.SetActive(true);
            selectingCard.MustCloseCard();
            selectingCard = null;
            yield return new WaitForSeconds(1);
            startSpr.transform.localPosition = Vector3.up * 10000;
        }

        // Wait for every queued batch to finish, so the last bonus and the result see a settled
        // board.
        while (isStartDestroy)
        {
            yield return null;
        }
        yield return new WaitForSeconds(3f);
        startSpr.transform.localPosition = Vector3.up * 100000;
        // A remaining special card takes priority over a full power gauge; only one of the two
        // starts the last-bonus phase here, and CheckLast keeps it going after each batch.
        if (SpecialController.Instance.IsHaveSpecialCard)
        {
            isActiveBeforeResult = true;
            startSpr.transform.localPosition = Vector3.zero;
            startSpr.spriteName = "LastBonus";
            SoundController.Instance.PlaySFX(SoundController.SFXType.LASTBONUS);
            startSpr.MakePixelPerfect();
            startSpr.transform.localScale = Vector3.zero;
            TweenScale.Begin(startSpr.gameObject, 0.5f, Vector3.one);
            startBlackPanel.transform.localPosition = Vector3.up * 100000;
            lastBonusBlackPanel.transform.localPosition = Vector3.zero;
            yield return new WaitForSeconds(1.8f);
            SpecialController.Instance.ActiveSpecialCard();
        }
        else if (power >= maxPower)
        {
            isActiveBeforeResult = true;
            startSpr.transform.localPosition = Vector3.zero;
            startSpr.spriteName = "LastBonus";
            SoundController.Instance.PlaySFX(SoundController.SFXType.LASTBONUS);
            startSpr.MakePixelPerfect();
            startSpr.transform.localScale = Vector3.zero;
            TweenScale.Begin(startSpr.gameObject, 0.5f, Vector3.one);
            startBlackPanel.transform.localPosition = Vector3.up * 100000;
            lastBonusBlackPanel.transform.localPosition = Vector3.zero;
            yield return new WaitForSeconds(1.8f);
            ResetPower();
            StartCoroutine(GameOverDestroyPowerCard());
        }
        // Cleared by CheckLast when nothing is left to trigger, or at the end of
        // GameOverDestroyPowerCard.
        while (isActiveBeforeResult)
        {
            yield return null;
        }
        startSpr.transform.localPosition = Vector3.up * 10000;
        yield return new WaitForSeconds(1);
        allBlockPanel.transform.localPosition = Vector3.up * 10000;
        startBlackPanel.transform.localPosition = Vector3.up * 10000;
        WhaleBlackAnimationController.Instance.MoveInMoveOut();
        yield return new WaitForSeconds(0.8f);
        ResultController.Instance.ShowResult(int.Parse(score));

    }
    /// <summary>
    /// Turns one removed batch into coins, power and pending score. Cards of the player's character
    /// score ScorePerMyCharacterCard and charge power; all others score ScorePerCard. Each bonus is
    /// a share of the base value, cut to an integer on its own: base 30 with a 20% passive, combo 2
    /// and a 50% bonus time adds 6 + 6 + 15, giving 57.
    /// </summary>
    private void SetScore(List<CardControl> _destroyList)
    {
        int _value = 0;
        foreach (CardControl card in _destroyList)
        {
            // SetNewCard has already dealt new data to these cards by the time this runs, so the
            // Last* members are read, not the current ones.
            AddCoin(card.LastCoin + string.Empty);
            if (card.LastType == CardType.Normal && card.LastData.id == PlayerDataManager.Instance.currentCharacter)
            {
                SetPower();
                _value += settingConfig.ScorePerMyCharacterCard;
            }
            else
            {
                _value += settingConfig.ScorePerCard;
            }
        }
        int bonus = 0;
        if (SpecialController.Instance.PassiveBonusScore > 0)
        {
            bonus += (int)(_value * ((float)SpecialController.Instance.PassiveBonusScore / 100));
        }
        if (SpecialController.Instance.Combo > 0)
        {
            bonus += (int)(_value * (SpecialController.Instance.Combo * 0.1f));
        }
        if (isBonusTime)
        {
            bonus += (int)(_value * ((float)bonusScore / 100));
        }
        _value += bonus;

        // CheckLightning receives the batch value with all bonuses included.
        SpecialController.Instance.CheckLightning(_value);
        waitAddScore = (int.Parse(waitAddScore) + _value) + string.Empty;
        if (!isAnimatingScore)
        {
            cntAddScore = 0;
            isAnimatingScore = true;
        }

    }
    /// <summary>
    /// Adds one charge unless the round is over. The gauge sprite drains as power grows: with
    /// maxPower 10 and power 3, fillAmount is 0.7.
    /// </summary>
    private void SetPower()
    {
        if (isGameOver)
        {
            return;
        }
        power++;
        powerSpr.fillAmount = (float)(maxPower - power) / maxPower;
        // The button is enabled and pulsed to 1.25 scale only the first time the gauge fills;
        // BackPowerBTToNormal, called by name through Invoke, scales it back after 0.25 s.
        if (power >= maxPower && !powerBT.isEnabled)
        {
            powerBTScale.enabled = true;
            TweenScale.Begin(powerBT.gameObject, 0.25f, Vector3.one * 1.25f);
            Invoke("BackPowerBTToNormal", 0.25f);
            powerBT.isEnabled = true;

            ParticleController.Instance.ShowNormalParticle(ParticleController.ParticleType.SKILLREADY);
        }
        // Power keeps counting past the maximum, so this equality plays the full-gauge sound once
        // per fill.
        if (power == maxPower)
        {
            SoundController.Instance.PlaySFX(SoundController.SFXType.FULLSKILL);
        }
    }
    private void BackPowerBTToNormal()
    {
        TweenScale.Begin(powerBT.gameObject, 0.25f, Vector3.one);
    }

    /// <summary>
    /// Takes the amount as text; int.Parse throws if it is not a whole number.
    /// </summary>
    private void AddCoin(string value)
    {
        coin = int.Parse(coin) + int.Parse(value) + string.Empty;
        coinLB.text = coin;
    }
    /// <summary>
    /// Empties the gauge; fillAmount 1 is the empty state because the sprite shows what is still
    /// missing.
    /// </summary>
    public void ResetPower()
    {
        power = 0;
        powerSpr.fillAmount = 1;
        powerBT.isEnabled = false;
        powerBTScale.enabled = false;
    }
    /// <summary>
    /// Builds the five-entry dealing pool: the current character first, then four other distinct
    /// characters at random. exceptIndexes stops repeats, so characterDataList needs enough unused
    /// entries left or the inner while loop never ends.
    /// </summary>
    private void SetupStarterCard()
    {
        List<int> exceptIndexes = new List<int>();
        // When the profile holds this literal, characterDataList entry 5 is made the current
        // character, and that index is also excluded from the random picks.
        if (playerProfile.currentCharacter == "[string]")
        {
            playerProfile.currentCharacter = characterConfig.characterDataList[5].id;
            exceptIndexes.Add(5);
        }

        AnimationCharacterControl.Instance.Character(PlayerDataManager.Instance.currentCharacter);
        starterCharacterList.Add(characterConfig.GetCharacterDataByID(PlayerDataManager.Instance.currentCharacter));
        // The player's own character is excluded by its list index, so it is never drawn again as
        // one of the four.
        exceptIndexes.Add(characterConfig.characterDataList.IndexOf(starterCharacterList[0]));
        for (int i = 0; i < 4; i++)
        {
            int rand = UnityEngine.Random.Range(0, characterConfig.characterDataList.Count);
            while (exceptIndexes.Contains(rand))
            {
                rand = UnityEngine.Random.Range(0, characterConfig.characterDataList.Count);
            }
            exceptIndexes.Add(rand);
            starterCharacterList.Add(characterConfig.characterDataList[rand]);
        }

    }
    //function for card game
    public enum CardType
    {
        Normal,
        Bomb,
        Lightning,
        FreeCard
    }
    /// <summary>
    /// Converts a percentage to the 0 to 1 chance used by RandomCard: 35 gives 0.35.
    /// </summary>
    public void SetChanceCard(int percent)
    {
        chanceMycard = (float)percent / 100;
    }
    /// <summary>
    /// Random.value at or below chanceMycard deals entry 0, the player's character; anything higher
    /// deals one of entries 1 to Count - 1, since the integer Range excludes its upper bound. With
    /// chance 0.2, a roll of 0.15 deals the player's character.
    /// </summary>
    private CharacterData RandomCard()
    {
        float rand = UnityEngine.Random.value;
        int index;
        if (rand > chanceMycard)
        {
            index = UnityEngine.Random.Range(1, starterCharacterList.Count);
        }
        else
        {
            index = 0;
        }
        return starterCharacterList[index];
    }
    /// <summary>
    /// Rerolls until the id differs from exceptData; the pool must hold at least one other id, or
    /// this never returns.
    /// </summary>
    private CharacterData RandomCard(CharacterData exceptData)
    {
        CharacterData data = RandomCard();
        while (data.id == exceptData.id)
        {
            data = RandomCard();
        }
        return data;
    }
    /// <summary>
    /// Handles a tap on a card. The first tap holds the card, and the second tap resolves the pair:
    /// equal character ids, or a FreeCard on either side, count as a match and queue both for
    /// removal. Any other pair closes again and resets the combo.
    /// </summary>
    public void CheckCard(CardControl cardControl)
    {
        waitTime = 0;
        // During show-all, tapping the held card again releases it instead of being ignored.
        if (isShowAllCard && selectingCard == cardControl)
        {
            selectingCard.ResetPositionAndScaleCard();
            selectingCard = null;
            return;
        }
        if (selectingCard == cardControl)
        {
            Debug.Log("selectingCard == cardControl return");
            return;
        }
        // Tapping the second card again puts it back and keeps the first one held.
        if (selectingCard2 == cardControl)
        {
            selectingCard2.ResetPositionAndScaleCard();
            selectingCard2 = null;
            return;
        }
        if (selectingCard == null)
        {
            selectingCard = cardControl;
            // Deactivating the card around the parent change makes its components run through
            // disable and enable under the new parent. The same pattern is used wherever a card
            // moves between grid and selectedPanel.
            selectingCard.gameObject.SetActive(false);
            selectingCard.transform.parent = selectedPanel.transform;
            selectingCard.gameObject.SetActive(true);
            SoundController.Instance.PlaySFX(SoundController.SFXType.SELECTCARD);
        }
        else if (selectingCard2 == null)
        {
            if (selectingCard.Type == CardType.FreeCard && selectingCard == cardControl)
            {
                return;
            }
            selectingCard2 = cardControl;
            selectingCard2.gameObject.SetActive(false);
            selectingCard2.transform.parent = selectedPanel.transform;
            selectingCard2.gameObject.SetActive(true);
            List<CardControl> destroyCard = new List<CardControl>();
            destroyCard.Add(selectingCard);
            destroyCard.Add(selectingCard2);
            // A FreeCard on either side skips the id comparison, so it matches any card.
            if (selectingCard.Type != CardType.FreeCard && selectingCard2.Type != CardType.FreeCard)
            {
                if (selectingCard.cardData.id == selectingCard2.cardData.id)
                {
                    ParticleController.Instance.ShowParticleOnRightCard(destroyCard[0].gameObject, destroyCard[1].gameObject);
                    StartDeleteCard(destroyCard);
                    SpecialController.Instance.CheckFreeCard();
                    ResetSelectedCard();
                    SoundController.Instance.PlaySFX(SoundController.SFXType.RIGHTCARD);
                    SoundController.Instance.PlayAnimalSFX(PlayerDataManager.Instance.currentCharacter + "_right");
                }
                else
                {
                    AnimationCharacterControl.Instance.ChangeAnimation(CharacterAnimationType.FRIGHTEN);
                    // Outside show-all the wrong pair flips closed again; during show-all the
                    // cards stay face up and only play the sad reaction.
                    if (!isShowAllCard)
                    {
                        foreach (CardControl item in destroyCard)
                        {
                            item.ResetScale(true);
                            item.WaitOpenToCloseCard();
                        }
                    }
                    else
                    {
                        foreach (CardControl item in destroyCard)
                        {
                            item.ResetScale(true);
                            item.SadForShowAllCard();
                        }
                    }

                    ResetSelectedCard();
                    SpecialController.Instance.ResetCombo();
                    SoundController.Instance.PlaySFX(SoundController.SFXType.WRONGCARD);
                }
            }
            else
            {
                ParticleController.Instance.ShowParticleOnRightCard(destroyCard[0].gameObject, destroyCard[1].gameObject);
                StartDeleteCard(destroyCard);
                ResetSelectedCard();
                SoundController.Instance.PlaySFX(SoundController.SFXType.RIGHTCARD);
                SoundController.Instance.PlayAnimalSFX(PlayerDataManager.Instance.currentCharacter + "_skill");
            }
        }

    }

    public bool IsSelectingCard(CardControl cardControl)
    {
        if (selectingCard == cardControl)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Releases the held card only if it is the one given; any other card is ignored.
    /// </summary>
    public void UnseletCard(CardControl cardControl)
    {
        if (selectingCard == cardControl)
        {
            selectingCard.ResetPositionAndScaleCard();
            selectingCard = null;
        }
    }
    /// <summary>
    /// Returns both held cards to the grid, keeping whether each was active, clears any isUsing
    /// state with its scale, and then forgets both selections.
    /// </summary>
    private void ResetSelectedCard(bool reNow = false)
    {
        bool isActive = false;
        if (selectingCard != null)
        {
            if (selectingCard.gameObject.activeSelf)
            {
                isActive = true;
                selectingCard.gameObject.SetActive(false);
            }
            selectingCard.transform.parent = grid.transform;
            if (isActive)
            {
                selectingCard.gameObject.SetActive(true);
            }
        }
        isActive = false;
        if (selectingCard2 != null)
        {
            if (selectingCard2.gameObject.activeSelf)
            {
                isActive = true;
                selectingCard2.gameObject.SetActive(false);
            }
            selectingCard2.transform.parent = grid.transform;
            if (isActive)
            {
                selectingCard2.gameObject.SetActive(true);
            }
        }

        // Unity's implicit bool on the object is false for null or destroyed cards.
        if (selectingCard && selectingCard.isUsing)
        {
            selectingCard.isUsing = false;
            selectingCard.ResetScale(false);
        }
        if (selectingCard2 && selectingCard2.isUsing)
        {
            selectingCard2.isUsing = false;
            selectingCard2.ResetScale(false);
        }
        selectingCard = null;
        selectingCard2 = null;
    }
    /// <summary>
    /// After one second, returns the given cards to the grid, keeping each card's active state;
    /// either argument may be null.
    /// </summary>
    private IEnumerator ResetParent(CardControl card1, CardControl card2)
    {
        yield return new WaitForSeconds(1);
        bool isActive = false;
        if (card1 != null)
        {
            if (card1.gameObject.activeSelf)
            {
                isActive = true;
                card1.gameObject.SetActive(false);
            }
            card1.transform.parent = grid.transform;
            if (isActive)
            {
                card1.gameObject.SetActive(true);
            }
        }
        isActive = false;
        if (card2 != null)
        {
            if (card2.gameObject.activeSelf)
            {
                isActive = true;
                card2.gameObject.SetActive(false);
            }
            card2.transform.parent = grid.transform;
            if (isActive)
            {
                card2.gameObject.SetActive(true);
            }
        }
    }
    /// <summary>
    /// The batch the removal state machine is working on, taken from the head of qDestroyList.
    /// </summary>
    List<CardControl> destroyList;
    public bool isStartDestroy = false;
    private float cntDestroyTime;
    private DestroyStep destroyStep;
    private enum DestroyStep
    {
        Starting,
        ShowAnim,
        Delete,
        SetNewCard,
        CheckLast
    }
    /// <summary>
    /// Queued batches. The lists are stored as given, so RandomGetNormalCard can later take a card
    /// out of a batch that is still waiting.
    /// </summary>
    private List<List<CardControl>> qDestroyList = new List<List<CardControl>>();
    /// <summary>
    /// Every removal route ends here. The state machine is reset to Starting only when it is idle;
    /// a batch added while it runs simply waits in the queue.
    /// </summary>
    private void StartDeleteCard(List<CardControl> _destroyCard)
    {
        AnimationCharacterControl.Instance.ChangeAnimation(CharacterAnimationType.HAPPY);
        qDestroyList.Add(_destroyCard);
        if (!isStartDestroy)
        {
            destroyStep = DestroyStep.Starting;
            isStartDestroy = true;
        }
    }
    /// <summary>
    /// Cards already DELETING, for example ones also caught in an earlier batch, are dropped from
    /// the batch so they are not deleted twice. They are removed after the loop because changing a
    /// list during foreach throws.
    /// </summary>
    private void ShowAnimDeleting()
    {
        List<CardControl> destroying = new List<CardControl>();
        foreach (CardControl card in destroyList)
        {
            if (card.status != CardControl.Status.DELETING)
            {
                card.ShowAnimForWaitDeleteCard();
            }
            else
            {
                destroying.Add(card);
            }
        }
        foreach (CardControl card in destroying)
        {
            destroyList.Remove(card);
        }

    }
    private void DeleteCard()
    {
        foreach (CardControl card in destroyList)
        {
            card.DeleteCard();
        }
    }
    /// <summary>
    /// A two-card batch is a matched pair, and its second card is dealt a character different from
    /// the first. Larger batches are dealt freely.
    /// </summary>
    private void SetNewCard()
    {
        if (destroyList.Count == 2)
        {
            destroyList[0].SetupNormalCard(RandomCard());
            destroyList[1].SetupNormalCard(RandomCard(destroyList[0].cardData));
        }
        else
        {
            foreach (CardControl card in destroyList)
            {
                card.SetupNormalCard(RandomCard());
            }
        }
        // Scoring happens after the new cards are dealt, which is why SetScore reads the Last*
        // values.
        SetScore(destroyList);
        // The card returned by SetCombo(1), if it is in this batch, is left out of the closing
        // below.
        CardControl combo1Card = SpecialController.Instance.SetCombo(1);
        if (combo1Card != null && destroyList.Contains(combo1Card))
        {
            destroyList.Remove(combo1Card);
        }
        if (!isShowAllCard)
        {
            foreach (CardControl card in destroyList)
            {
                // A card that is already held again is not closed under the player.
                if (card != selectingCard)
                {
                    card.WaitCloseCard();
                }
            }
        }
    }
    /// <summary>
    /// Runs after each batch in the last-bonus phase: it fires the next remaining special card or,
    /// failing that, a full power gauge. Only when neither is left does it clear
    /// isActiveBeforeResult, which lets GameOver continue.
    /// </summary>
    private void CheckLast()
    {
        if (isActiveBeforeResult)
        {
            if (SpecialController.Instance.IsHaveSpecialCard)
            {
                SpecialController.Instance.ActiveSpecialCard();
            }
            else
            {
                if (power >= maxPower)
                {
                    ResetPower();
                    StartCoroutine(GameOverDestroyPowerCard());
                }
                else
                {
                    isActiveBeforeResult = false;
                }
            }
        }
    }
    /// <summary>
    /// Intro: after 3 s it shows Ready, after another 1.8 s Go, then after 0.8 s it hides the
    /// banner and closes every card. After WaitingCardDuration input is unblocked and the clock
    /// starts, except on a first game.
    /// </summary>
    private IEnumerator StartAndCloseAllCard()
    {
        yield return new WaitForSeconds(3);
        startSpr.transform.localPosition = Vector3.zero;
        startSpr.spriteName = "Ready";
        startSpr.MakePixelPerfect();
        SoundController.Instance.PlaySFX(SoundController.SFXType.READY);
        startSpr.transform.localScale = Vector3.zero;
        TweenScale.Begin(startSpr.gameObject, 0.5f, Vector3.one);
        startBlackPanel.transform.localPosition = Vector3.zero;
        yield return new WaitForSeconds(0.7f);
        yield return new WaitForSeconds(1.1f);
        startSpr.spriteName = "Go";
        SoundController.Instance.PlaySFX(SoundController.SFXType.GO);
        startSpr.MakePixelPerfect();
        startSpr.transform.localScale = Vector3.zero;
        TweenScale.Begin(startSpr.gameObject, 0.5f, Vector3.one);
        yield return new WaitForSeconds(0.7f);
        yield return new WaitForSeconds(0.1f);
        startSpr.transform.localPosition = Vector3.up * 10000;
        startBlackPanel.transform.localPosition = Vector3.up * 10000;
        foreach (CardControl card in cards)
        {
            card.CloseCard();
        }
        timeLB.text = string.Empty + TimeLimit;
        // Time added before the intro ends is shown with its own animation; TimeLimit already
        // includes it.
        if (addTime > 0)
        {
            ParticleController.Instance.AnimateAddTime(addTime);
        }

        yield return new WaitForSeconds(settingConfig.animationData.WaitingCardDuration);

        blockPanel.SetActive(false);
        allBlockPanel.transform.localPosition = Vector3.up * 10000;
        // On a first game the clock stays stopped until SetStartTrue. Power is set one short of
        // full so the SetPower call fills the gauge and enables the skill button for the tutorial.
        if (Player.HighScore > 0)
        {
            isStart = true;
        }
        else
        {
            skillTutorPanel.SetActive(true);
            power = maxPower - 1;
            SetPower();
        }
    }
    /// <summary>
    /// Starts the clock only while the skill tutorial is showing; calls at any other time do
    /// nothing.
    /// </summary>
    public void SetStartTrue()
    {
        if (skillTutorPanel.activeSelf)
        {
            isStart = true;
            skillTutorPanel.SetActive(false);
        }
    }

    public void StartShowAllCard(float time)
    {
        StartCoroutine(ShowAllCard(time));
    }
    /// <summary>
    /// Flips every non-special card face up for FlipCardDuration + time seconds, then closes them
    /// again. Any held selection is released on both ends of the window.
    /// </summary>
    private IEnumerator ShowAllCard(float time)
    {
        if (selectingCard != null)
        {
            selectingCard.ResetScale(true);
        }
        ResetSelectedCard(true);
        isShowAllCard = true;
        foreach (CardControl card in cards)
        {
            if (!SpecialController.Instance.IsSpecialCard(card))
            {
                if (card.status != CardControl.Status.OPEN)
                {
                    card.MustOpenCard();
                }
                else
                {
                    card.ResetCardForShowAll();
                }
            }
        }
        yield return new WaitForSeconds(settingConfig.animationData.FlipCardDuration + time);
        // A special card still held when the window ends has its use cancelled before the
        // selection is cleared.
        if (selectingCard != null && SpecialController.Instance.IsSpecialCard(selectingCard))
        {
            selectingCard.CancelUsingSpecialCard();
        }
        ResetSelectedCard(true);
        isShowAllCard = false;
        foreach (CardControl card in cards)
        {
            if (!SpecialController.Instance.IsSpecialCard(card))
            {
                // Cards that are not starting cards close at once; starting cards go through
                // WaitCloseCard.
                if (!card.IsStartingCard)
                {
                    card.MustCloseCard();
                }
                else
                {
                    card.WaitCloseCard();
                }
            }
        }
    }
    /// <summary>
    /// Extends TimeLimit. If more than 10 seconds now remain, the last-ten-seconds sound is
    /// stopped.
    /// </summary>
    public void AddTime(int _time)
    {
        addTime += _time;
        if (TimeLimit - time > 10)
        {
            SoundController.Instance.StopLastTenSec();
        }
    }

    /// <summary>
    /// Starts or restarts a bonus window: for time seconds, each removed batch earns an extra bonus
    /// percent on its base score. LateUpdate ends the window.
    /// </summary>
    public void BonusTime(int bonus, int time)
    {
        bonusTime = 0;
        bonusScore = bonus;
        maxBonusTime = time;
        isBonusTime = true;
        ParticleController.Instance.ShowNormalParticle(ParticleController.ParticleType.BONUSTIME);

        blackBonusTimePanel.SetActive(true);
        SoundController.Instance.SpeedPitch();
    }
    /// <summary>
    /// "cross" takes the middle cell and its four neighbours: with a 4x5 grid that is [2,2], [1,2],
    /// [3,2], [2,1] and [2,3]. It indexes one step each way, so each grid dimension must be at
    /// least 3. "all" takes every Normal card, and any other type queues an empty batch.
    /// </summary>
    public void DestroyCard(string type)
    {
        List<CardControl> destroyCard = new List<CardControl>();
        if (type == "cross")
        {
            int cardX = maxX / 2;
            int cardY = maxY / 2;
            if (CanDestroy(cards[cardX, cardY]))
            {
                destroyCard.Add(cards[cardX, cardY]);
            }
            if (CanDestroy(cards[cardX - 1, cardY]))
            {
                destroyCard.Add(cards[cardX - 1, cardY]);
            }
            if (CanDestroy(cards[cardX + 1, cardY]))
            {
                destroyCard.Add(cards[cardX + 1, cardY]);
            }
            if (CanDestroy(cards[cardX, cardY - 1]))
            {
                destroyCard.Add(cards[cardX, cardY - 1]);
            }
            if (CanDestroy(cards[cardX, cardY + 1]))
            {
                destroyCard.Add(cards[cardX, cardY + 1]);
            }
        }
        else if (type == "all")
        {
            foreach (CardControl card in cards)
            {
                if (card.Type == CardType.Normal)
                {
                    destroyCard.Add(card);
                }
            }
        }
        // A held card that is about to be removed goes back to the grid and is released, so it is
        // not left on the selection panel.
        if (destroyCard.Contains(selectingCard))
        {
            selectingCard.gameObject.SetActive(false);
            selectingCard.transform.parent = grid.transform;
            selectingCard.gameObject.SetActive(true);
            selectingCard = null;
        }
        StartDeleteCard(destroyCard);
    }

    /// <summary>
    /// Picks a random Normal card, marks it BlankCard and takes it out of every queued batch so no
    /// pending removal deletes it. The grid must hold at least one Normal card, or the search loop
    /// never ends.
    /// </summary>
    public CardControl RandomGetNormalCard()
    {
        int rand = UnityEngine.Random.Range(0, cardsList.Count);
        while (cardsList[rand].Type != CardType.Normal)
        {
            rand = UnityEngine.Random.Range(0, cardsList.Count);
        }
        foreach (List<CardControl> list in qDestroyList)
        {
            list.Remove(cardsList[rand]);
        }
        cardsList[rand].BlankCard = true;
        return cardsList[rand];
    }

    /// <summary>
    /// Queues the whole row and column through the card, skipping special and deleting cards;
    /// Contains keeps the crossing cell from being added twice. Card [1,3] on a 4x5 grid yields up
    /// to 8 cards: 4 in the row plus 4 more in the column.
    /// </summary>
    public void DestroyCross(CardControl _card)
    {
        List<CardControl> destroyCard = new List<CardControl>();
        destroyCard.Add(_card);
        for (int j = 0; j < maxX; j++)
        {
            if (!destroyCard.Contains(cards[j, _card.Y]) && CanDestroy(cards[j, _card.Y]))
            {
                destroyCard.Add(cards[j, _card.Y]);
            }
        }
        for (int j = 0; j < maxY; j++)
        {
            if (!destroyCard.Contains(cards[_card.X, j]) && CanDestroy(cards[_card.X, j]))
            {
                destroyCard.Add(cards[_card.X, j]);
            }
        }
        if (destroyCard.Contains(selectingCard))
        {
            selectingCard.gameObject.SetActive(false);
            selectingCard.transform.parent = grid.transform;
            selectingCard.gameObject.SetActive(true);
            selectingCard = null;
        }

        StartDeleteCard(destroyCard);
    }
    /// <summary>
    /// Queues the card plus its up to eight neighbours, with bounds checks trimming the block at
    /// edges: card [0,0] adds only [1,0], [1,1] and [0,1]. The card itself is added without the
    /// CanDestroy check.
    /// </summary>
    public void BombCard(CardControl _card)
    {
        List<CardControl> destroyCard = new List<CardControl>();
        destroyCard.Add(_card);
        if (_card.X > 0)
        {
            if (CanDestroy(cards[_card.X - 1, _card.Y]))
            {
                destroyCard.Add(cards[_card.X - 1, _card.Y]);
            }
            if (_card.Y > 0 && CanDestroy(cards[_card.X - 1, _card.Y - 1]))
            {
                destroyCard.Add(cards[_card.X - 1, _card.Y - 1]);
            }
            if (_card.Y < maxY - 1 && CanDestroy(cards[_card.X - 1, _card.Y + 1]))
            {
                destroyCard.Add(cards[_card.X - 1, _card.Y + 1]);
            }
        }
        if (_card.X < maxX - 1)
        {
            if (CanDestroy(cards[_card.X + 1, _card.Y]))
            {
                destroyCard.Add(cards[_card.X + 1, _card.Y]);
            }
            if (_card.Y > 0 && CanDestroy(cards[_card.X + 1, _card.Y - 1]))
            {
                destroyCard.Add(cards[_card.X + 1, _card.Y - 1]);
            }
            if (_card.Y < maxY - 1 && CanDestroy(cards[_card.X + 1, _card.Y + 1]))
            {
                destroyCard.Add(cards[_card.X + 1, _card.Y + 1]);
            }
        }

        if (_card.Y > 0 && CanDestroy(cards[_card.X, _card.Y - 1]))
        {
            destroyCard.Add(cards[_card.X, _card.Y - 1]);
        }
        if (_card.Y < maxY - 1 && CanDestroy(cards[_card.X, _card.Y + 1]))
        {
            destroyCard.Add(cards[_card.X, _card.Y + 1]);
        }
        if (destroyCard.Contains(selectingCard))
        {
            selectingCard.gameObject.SetActive(false);
            selectingCard.transform.parent = grid.transform;
            selectingCard.gameObject.SetActive(true);
            selectingCard = null;
        }

        StartDeleteCard(destroyCard);
    }
    /// <summary>
    /// Adds every Normal card that is not already in the given list to that list, then queues it as
    /// one batch.
    /// </summary>
    public void DoubleBombCard(List<CardControl> _destroyCard)
    {
        foreach (CardControl card in cards)
        {
            if (card.Type == CardType.Normal && !_destroyCard.Contains(card))
            {
                _destroyCard.Add(card);
            }
        }
        if (_destroyCard.Contains(selectingCard))
        {
            selectingCard.gameObject.SetActive(false);
            selectingCard.transform.parent = grid.transform;
            selectingCard.gameObject.SetActive(true);
            selectingCard = null;
        }
        StartDeleteCard(_destroyCard);
    }
    /// <summary>
    /// Adds the middle row (onX) or the middle column to the list, skipping cards already in it and
    /// any that cannot be destroyed.
    /// </summary>
    private void SelectCrossCard(List<CardControl> _destroyCard, bool onX)
    {
        int count = 0;
        if (onX)
        {
            count = maxX;
        }
        else
        {
            count = maxY;
        }

        for (int i = 0; i < count; i++)
        {
            if (onX)
            {
                if (!_destroyCard.Contains(cards[i, maxY / 2]) && CanDestroy(cards[i, maxY / 2]))
                {
                    _destroyCard.Add(cards[i, maxY / 2]);
                }
            }
            else
            {
                if (!_destroyCard.Contains(cards[maxX / 2, i]) && CanDestroy(cards[maxX / 2, i]))
                {
                    _destroyCard.Add(cards[maxX / 2, i]);
                }
            }
        }
    }
    /// <summary>
    /// Power clear in the last-bonus phase: opens all non-special cards, then removes the player's
    /// character cards one every 0.3 s. These cards are deleted directly, bypassing the queue and
    /// the refill, and each one adds its coin, a power charge and ScorePerMyCharacterCard at once.
    /// </summary>
    private IEnumerator GameOverDestroyPowerCard()
    {
        foreach (CardControl card in cards)
        {

            if (!SpecialController.Instance.IsSpecialCard(card))
            {
                card.MustOpenCard();
            }
        }
        yield return new WaitForSeconds(settingConfig.animationData.FlipCardDuration + 2);
        List<CardControl> _destroyCard = new List<CardControl>();
        int _value = 0;
        int bonus = 0;
        foreach (CardControl card in cards)
        {
            if (card.Type == CardType.Normal && card.cardData.id == PlayerDataManager.Instance.currentCharacter)
            {
                _destroyCard.Add(card);
                card.DeleteCard();
                ParticleController.Instance.ShowParticleOnPosition(ParticleController.ParticleType.LASTBONUS, card.gameObject);
                // Reads Coin, not LastCoin, because these cards get no new data before being
                // counted.
                AddCoin(card.Coin + string.Empty);
                SetPower();
                _value += settingConfig.ScorePerMyCharacterCard;
                waitAddScore = (int.Parse(waitAddScore) + settingConfig.ScorePerMyCharacterCard) + string.Empty;
                if (!isAnimatingScore)
                {
                    cntAddScore = 0;
                    isAnimatingScore = true;
                }
                yield return new WaitForSeconds(0.3f);
            }
        }
        // Bonuses are worked out once on the total and use the same shares as SetScore; for
        // example 4 cards at 10 points with combo 3 add (int)(40 * 0.3), which is 12.
        if (SpecialController.Instance.PassiveBonusScore > 0)
        {
            bonus += (int)(_value * ((float)SpecialController.Instance.PassiveBonusScore / 100));
        }
        if (SpecialController.Instance.Combo > 0)
        {
            bonus += (int)(_value * (SpecialController.Instance.Combo * 0.1f));
        }
        if (isBonusTime)
        {
            bonus += (int)(_value * ((float)bonusScore / 100));
        }
        waitAddScore = (int.Parse(waitAddScore) + bonus) + string.Empty;
        if (!isAnimatingScore)
        {
            cntAddScore = 0;
            isAnimatingScore = true;
        }
        // Waits for the removal and refill timings to pass, then clears the phase flag that
        // GameOver is waiting on.
        yield return new WaitForSeconds(settingConfig.animationData.WaitingDestroy + settingConfig.animationData.WaitingNextStep);
        yield return new WaitForSeconds(settingConfig.animationData.WaitingNextStep);
        isActiveBeforeResult = false;

    }
    /// <summary>
    /// Area removals skip special cards and cards already being deleted; a card counts as removable
    /// only when neither applies.
    /// </summary>
    private bool CanDestroy(CardControl card)
    {
        return !SpecialController.Instance.IsSpecialCard(card) && card.status != CardControl.Status.DELETING;
    }
    /// <summary>
    /// Hides the first-game tutorial and starts the intro, which on a first game then stops at the
    /// skill tutorial.
    /// </summary>
    public void HideTutor()
    {
        tutorPanelObj.SetActive(false);
        StartCoroutine(StartAndCloseAllCard());
    }
}
