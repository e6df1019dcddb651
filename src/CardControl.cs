/*
 * A single memory-style card in a grid: it holds a character or special type, a coin value and an
 * open/closed status, and flips between faces when clicked or when asked to by GamePlayController
 * or SpecialController. Opening and closing don't run tweens; they set a flag and step counter
 * that LateUpdate advances frame by frame until the new face is applied and the flag is cleared.
 * Delayed closes are queued with Invoke and are cancelled through CancelCloseCard whenever the
 * card is reset or opened again. Each setup call resets rotation, scale, the flip state and
 * selection before it assigns the new content.
 */
using UnityEngine;
using NorriLix;
using System.Collections.Generic;

public class CardControl : MonoBehaviour
{
    /// <summary>
    /// OPEN and CLOSE are set by the setup methods and the flip steps. DELETING is set by the
    /// delete paths, and once it is set MustOpenCard ignores the card.
    /// </summary>
    public enum Status
    {
        OPEN = 0,
        CLOSE = 1,
        FLIPPING = 2,
        DELETING = 3
    };

    Status currentStatus;

    public Status status
    {
        get
        {
            return currentStatus;
        }
    }

    int x;

    public int X
    {
        get
        {
            return x;
        }
    }

    int y;

    public int Y
    {
        get
        {
            return y;
        }
    }

    public GameObject cardGroup;
    public UISprite cardBGSpr;
    public UISprite cardSpr;

    CharacterData characterData;
                 
    public CharacterData cardData
    {
        get
        {
            return characterData;
        }
    }

    string cardName = string.Empty;

    /// <summary>
    /// The setter copies the previous value into lastData first. After setting up character B and
    /// then character A, Data is A and LastData is B. SetupSpecialCard assigns null, so LastData
    /// then keeps the last character.
    /// </summary>
    CharacterData Data
    {
        get
        {
            return characterData;
        }
        set
        {
            lastData = characterData;
            characterData = value;
        }
    }

    CharacterData lastData;

    public CharacterData LastData
    {
        get
        {
            return lastData;
        }
    }

    GamePlayController.CardType type;

    public GamePlayController.CardType Type
    {
        get
        {
            return type;
        }
    }

    /// <summary>
    /// Works like Data: each assignment moves the old type into lastType before it stores the new
    /// one.
    /// </summary>
    GamePlayController.CardType currentType
    {
        get
        {
            return type;
        }
        set
        {
            lastType = type;
            type = value;
        }
    }

    GamePlayController.CardType lastType;

    public GamePlayController.CardType LastType
    {
        get
        {
            return lastType;
        }
    }

    public bool IsStartingCard
    {
        get
        {
            return isStartingCard;
        }
    }

    AnimationCardControl currentAnim;

    /// <summary>
    /// Animated card faces, keyed by cardSpriteName. FindAllAnimCard fills it only while it is
    /// empty, so it is built once per card.
    /// </summary>
    public Dictionary<string, AnimationCardControl> idToAnimCardDic = new Dictionary<string, AnimationCardControl>();

    /// <summary>
    /// Copied from FlipCardDuration in SetupNormalCard. It is the wait for the step-3 branches and
    /// the base of the WaitOpenToCloseCard delay. SetupSpecialCard leaves it unchanged.
    /// </summary>
    float duration;

    bool isStartingCard = false;
    bool isStartingSpecialCard = false;

    /// <summary>
    /// While true, ClickCard ignores the card. SetupSpecialCard clears it.
    /// </summary>
    bool blankCard = false;

    public bool BlankCard
    {
        get
        {
            return blankCard;
        }
        set
        {
            blankCard = value;
        }
    }

    int _coin;

    /// <summary>
    /// Like Data, each assignment keeps the old coin in lastCoin. RandomCoin and SetupSpecialCard
    /// write through this setter.
    /// </summary>
    int coin
    {
        get
        {
            return _coin;
        }
        set
        {
            lastCoin = _coin;
            _coin = value;
        }
    }

    public int Coin
    {
        get
        {
            return _coin;
        }
    }

    int lastCoin;

    public int LastCoin
    {
        get
        {
            return lastCoin;
        }
    }

    /// <summary>
    /// Each flip is driven by a flag, a timer and a step that starts at 1. FlipCardOpen and
    /// FlipCardClose arm them; ResetOpeningCard and ResetClosingCard disarm them and put the step
    /// back to 1.
    /// </summary>
    bool isClosingCard;
    float closingTime;
    int closingCardStep = 1;

    bool isOpeningCard;
    float openingTime;
    int openingCardStep = 1;

	void Awake ()
	{
        // The closed face is the logo sprite, so it is shown from creation, before any setup call.
        cardSpr.spriteName = "logo";
	}

	void Start ()
    {

	}

    void LateUpdate()
    {
        // Frame 1 after FlipCardClose only moves the step to 2 and zeroes the timer. On frame 2
        // the closed face is applied and ResetClosingCard ends the flip, so the close lands two
        // LateUpdates after it is requested.
        if (isClosingCard)
        {
            closingTime += Time.deltaTime;

            if (closingCardStep == 1)
            {
                closingCardStep++;
                closingTime = 0;
            }
            else if (closingCardStep == 2)
            {
                isSad = false;

                // The frame is cleared and the logo is shown at its native size.
                // BlockShowAnimation keeps the character animation hidden while the card is
                // closed.
                cardBGSpr.spriteName = string.Empty;

                cardSpr.spriteName = "logo";
                cardSpr.MakePixelPerfect();

                if (currentAnim != null)
                {
                    currentAnim.BlockShowAnimation = true;
                    currentAnim.HideAllAnimation();
                }

                ResetScale(false);

                ResetTweenRotation();
                transform.localRotation = Quaternion.AngleAxis(0, Vector3.up);
                currentStatus = Status.CLOSE;
                isStartingCard = false;

                ResetClosingCard();
            }
            else if (closingCardStep == 3)
            {
                // Closes only after closingTime reaches duration. With duration 0.3, the face
                // changes on the first frame where the summed deltaTime is at least 0.3.
                if (closingTime >= duration)
                {
                    if (currentAnim != null)
                    {
                        currentAnim.HideAllAnimation();
                    }

                    ResetScale(false);

                    ResetTweenRotation();
                    transform.localRotation = Quaternion.AngleAxis(0, Vector3.up);
                    currentStatus = Status.CLOSE;
                    isStartingCard = false;

                    ResetClosingCard();
                }
            }
        }

        // Same two-frame pattern as closing: the step moves to 2 first, and the open face is
        // applied on the next frame.
        if (isOpeningCard)
        {
            openingTime += Time.deltaTime;

            if (openingCardStep == 1)
            {
                openingCardStep++;
                openingTime = 0;
            }
            else if (openingCardStep == 2)
            {
                // An animated card clears the static sprite and plays SAD if WaitOpenToCloseCard
                // set isSad, otherwise IDLE. A card with no animation shows its sprite at 80 by
                // 80. isSad is cleared afterwards so it affects only this one opening.
                cardBGSpr.spriteName = "Frame";

                if (currentAnim != null)
                {
                    currentAnim.BlockShowAnimation = false;

                    cardSpr.spriteName = string.Empty;

                    if (isSad)
                    {
                        currentAnim.ChangeAnimation(CardAnimationType.SAD);
                    }
                    else
                    {
                        currentAnim.ChangeAnimation(CardAnimationType.IDLE);
                    }
                }
                else
                {
                    cardSpr.spriteName = cardName;
                    cardSpr.width = 80;
                    cardSpr.height = 80;
                }

                isSad = false;

                ResetTweenRotation();
                transform.localRotation = Quaternion.AngleAxis(0, Vector3.up);

                currentStatus = Status.OPEN;

                // Random worry timing is started only when the game is not in show-all mode.
                if (currentAnim != null && !GamePlayController.Instance.IsShowAllCard)
                {
                    currentAnim.RandomTimeToWorry();
                }

                ResetOpeningCard();
            }
            else if (openingCardStep == 3)
            {
                // Applies the same open face as step 2, but only once openingTime reaches
                // duration.
                if (openingTime >= duration)
                {
                    if (currentAnim != null)
                    {
                        currentAnim.BlockShowAnimation = false;

                        cardSpr.spriteName = string.Empty;

                        if (isSad)
                        {
                            currentAnim.ChangeAnimation(CardAnimationType.SAD);
                        }
                        else
                        {
                            currentAnim.ChangeAnimation(CardAnimationType.IDLE);
                        }
                    }
                    else
                    {
                        cardSpr.spriteName = cardName;
                        cardSpr.width = 80;
                        cardSpr.height = 80;
                    }

                    ResetTweenRotation();
                    transform.localRotation = Quaternion.AngleAxis(0, Vector3.up);

                    currentStatus = Status.OPEN;

                    if (currentAnim != null && !GamePlayController.Instance.IsShowAllCard)
                    {
                        currentAnim.RandomTimeToWorry();
                    }

                    ResetOpeningCard();
                }
            }
        }
    }

    public void SetupIndex(int _x, int _y)
    {
        x = _x;
        y = _y;
    }

    /// <summary>
    /// Looks for a child of cardGroup named after each configured cardSpriteName, hides it and
    /// stores it. Names without a matching child are skipped. A name that repeats in
    /// characterDataList would make Dictionary.Add throw.
    /// </summary>
    void FindAllAnimCard()
    {
        if (idToAnimCardDic.Count == 0)
        {
            foreach (CharacterData _characterData in GamePlayController.Instance.CharConfig.characterDataList)
            {
                if (cardGroup.transform.FindChild(_characterData.cardSpriteName) == null)
                {
                    continue;
                }

                AnimationCardControl _anim = cardGroup.transform.FindChild(_characterData.cardSpriteName).GetComponent<AnimationCardControl>();
                _anim.HideAllAnimation();

                idToAnimCardDic.Add(_characterData.cardSpriteName, _anim);
            }
        }
    }

    /// <summary>
    /// Pending closes are cancelled and any running flip is stopped before the new face is set, so
    /// a close queued for the old content can't shut the new card.
    /// </summary>
    public void SetupNormalCard(CharacterData _characterData)
    {
        isSad = false;
        FindAllAnimCard();
        CancelCloseCard();

        if (isOpeningCard || isClosingCard)
        {
            ResetClosingCard();
            ResetOpeningCard();
        }

        ResetTweenRotation();
        ResetTweenScale();

        GamePlayController.Instance.UnseletCard(this);
        transform.localScale = Vector3.one;
        transform.rotation = Quaternion.identity;
                               
        // The flip duration is read again from settings on every setup.
        duration = GamePlayController.Instance.settingConfig.animationData.FlipCardDuration;

        cardGroup.transform.localPosition = Vector3.zero;

        Data = _characterData;

        cardName = _characterData.cardSpriteName;

        currentType = GamePlayController.CardType.Normal;

        currentStatus = Status.OPEN;

        cardBGSpr.spriteName = "Frame";

        if (currentAnim != null)
        {
            currentAnim.HideAllAnimation();
        }

        // If an animated face exists for cardName it is used and the static sprite is emptied.
        // Otherwise the plain sprite is shown at 80 by 80.
        currentAnim = null;

        if (idToAnimCardDic.ContainsKey(cardName))
        {
            currentAnim = idToAnimCardDic[cardName];
            currentAnim.BlockShowAnimation = false;
            cardSpr.spriteName = string.Empty;
            currentAnim.ChangeAnimation(CardAnimationType.IDLE);
        }
        else
        {
            cardSpr.spriteName = cardName;
            cardSpr.width = 80;
            cardSpr.height = 80;
        }

        // A starting card is sent straight to CheckCard when clicked, without flipping.
        isStartingCard = true;
        isStartingSpecialCard = false;

        isUsing = false;

        // After 0.01 seconds, ResetPositionCard reapplies scale and rotation and clears any flip
        // that started in the meantime.
        Invoke("ResetPositionCard", 0.01f);

        // Runs last, so LastCoin holds the coin of the previous content.
        RandomCoin();
    }

    /// <summary>
    /// Status is derived from the animation: a HIDE animation means CLOSE, anything else OPEN.
    /// Cards without an animation keep their current status.
    /// </summary>
    void ResetPositionCard()
    {
        ResetOpeningCard();
        ResetClosingCard();

        transform.localScale = Vector3.one;
        transform.rotation = Quaternion.identity;

        if (currentAnim != null)
        {
            if (currentAnim.CurrentStatus == CardAnimationType.HIDE)
            {
                currentStatus = Status.CLOSE;
            }
            else
            {
                currentStatus = Status.OPEN;
            }
        }
    }

    /// <summary>
    /// The card is deactivated, moved back under the grid and reactivated, and its scale, rotation
    /// and status are then reset.
    /// </summary>
    public void ResetPositionAndScaleCard()
    {
        gameObject.SetActive(false);

        transform.parent = GamePlayController.Instance.grid.transform;

        gameObject.SetActive(true);

        ResetPositionCard();
    }

    /// <summary>
    /// A special card shows its icon on the "FrameAc" frame with status CLOSE, holds no character
    /// data and carries no coin. A type other than Bomb, Lightning or FreeCard keeps the previous
    /// cardName.
    /// </summary>
    public void SetupSpecialCard(GamePlayController.CardType _type)
    {
        isSad = false;
        CancelCloseCard();

        if (isOpeningCard || isClosingCard)
        {
            ResetClosingCard();
            ResetOpeningCard();
        }

        ResetTweenRotation();
        ResetTweenScale();

        GamePlayController.Instance.UnseletCard(this);

        cardGroup.transform.localPosition = Vector3.zero;

        // isStartingSpecialCard blocks clicks until UnblockSpecialCard runs 0.01 seconds later.
        // isStartingCard is set here but is false again by the end of the method.
        isStartingSpecialCard = true;
        isStartingCard = true;

        transform.localScale = Vector3.one;
        transform.rotation = Quaternion.identity;

        coin = 0;

        currentType = _type;

        Data = null;

        if (currentAnim != null)
        {
            currentAnim.HideAllAnimation();
            currentAnim = null;
        }

        if (type == GamePlayController.CardType.Bomb)
        {
            cardName = "bomb";
        }
        else if (type == GamePlayController.CardType.Lightning)
        {
            cardName = "lightning";
        }
        else if (type == GamePlayController.CardType.FreeCard)
        {
            cardName = "free";
        }

        currentStatus = Status.CLOSE;

        cardSpr.spriteName = cardName;

        cardBGSpr.spriteName = "FrameAc";

        cardSpr.width = 80;
        cardSpr.height = 80;
        
        isUsing = false;
        isStartingCard = false;

        blankCard = false;

        Invoke("UnblockSpecialCard", 0.01f);

        CancelCloseCard();
    }

    void UnblockSpecialCard()
    {
        transform.localScale = Vector3.one;
        transform.rotation = Quaternion.identity;

        isStartingSpecialCard = false;
    }

    /// <summary>
    /// Random.Range(0, 2) returns 0 or 1, so half the cards get a coin. The integer upper bound is
    /// exclusive, hence the +1: with minCoin 1 and maxCoin 5 the coin is 1 to 5.
    /// </summary>
    void RandomCoin()
    {
        int rand = Random.Range(0, 2);

        if (rand > 0)
        {
            coin = Random.Range(GamePlayController.Instance.settingConfig.randomData.minCoin,
                GamePlayController.Instance.settingConfig.randomData.maxCoin + 1);
        }
        else
        {
            coin = 0;
        }
    }

    public void ClickCard()
    {
        if(GamePlayController.Instance.IsGameOver)
        {
            return;
        }

        // Clicks are ignored while flipping, on blank cards, during the special-card startup
        // delay, or when the controller already has this card selected.
        if (currentStatus == Status.FLIPPING || blankCard || isStartingSpecialCard ||
            (isOpeningCard && GamePlayController.Instance.IsSelectingCard(this)) ||
            GamePlayController.Instance.IsSelectingCard(this))
        {
            return;
        }

        // A click during a close on a normal card stops the close and starts opening instead.
        if (isClosingCard)
        {
            if (type == GamePlayController.CardType.Normal)
            {
                ResetClosingCard();
                CancelCloseCard();
                FlipCardOpen();
            }
        }

        // The card is enlarged only from scale one, so repeated clicks don't keep growing it.
        if (transform.localScale == Vector3.one)
        {
            transform.localScale = Vector3.one * GamePlayController.Instance.settingConfig.animationData.SelectedCardScale;
        }

        if (type != GamePlayController.CardType.Normal)
        {
            // isUsing makes sure a special card is activated only once, until
            // CancelUsingSpecialCard clears it.
            if (isUsing)
            {
                return;
            }

            SpecialController.Instance.ActiveSpecialCard(this);

            isUsing = true;
        }
        else
        {
            if (isStartingCard)
            {
                CancelCloseCard();

                GamePlayController.Instance.CheckCard(this);
            }
            else if (GamePlayController.Instance.IsShowAllCard)
            {
                GamePlayController.Instance.CheckCard(this);
            }
            else
            {
                // Only a closed card starts a flip; the check runs either way.
                if (currentStatus == Status.CLOSE)
                {
                    FlipCardOpen();
                }

                GamePlayController.Instance.CheckCard(this);
            }
        }
    }

    public bool isUsing;

    public void CancelUsingSpecialCard()
    {
        isUsing = false;

        ResetScale(true);
    }

    /// <summary>
    /// Unlike OpenCard, this opens special and already-open cards too and cuts short a running
    /// close. It does nothing for deleting or inactive cards or while an open is already running.
    /// </summary>
    public void MustOpenCard()
    {
        if (currentStatus == Status.DELETING)
        {
            return;
        }

        CancelCloseCard();

        if (!gameObject.activeSelf)
        {
            return;
        }

        if (isOpeningCard)
        {
            return;
        }
        else if (isClosingCard)
        {
            ResetClosingCard();
            ResetTweenRotation();
        }

        FlipCardOpen();
    }

    /// <summary>
    /// Ignored while a flip runs, when the card is already OPEN, when it is inactive, or when it is
    /// not a normal card.
    /// </summary>
    public void OpenCard()
    {
        if (isOpeningCard || isClosingCard || (currentStatus != Status.FLIPPING &&
            status == Status.OPEN) || !gameObject.activeSelf || type != GamePlayController.CardType.Normal)
        {
            return;
        }

        CancelCloseCard();

        FlipCardOpen();
    }

    /// <summary>
    /// Cuts short a running open and starts closing, unless the card is inactive or already
    /// closing.
    /// </summary>
    public void MustCloseCard()
    {
        CancelCloseCard();

        if (!gameObject.activeSelf)
        {
            return;
        }

        if (isClosingCard)
        {
            return;
        }
        else if (isOpeningCard)
        {
            ResetOpeningCard();
            ResetTweenRotation();
        }

        FlipCardClose();
    }

    public void CloseCard()
    {
        // In show-all mode, a close only clears the starting flag and the card stays open.
        if (GamePlayController.Instance.IsShowAllCard)
        {
            ResetStartCardForShowAll();

            return;
        }

        if (isOpeningCard || isClosingCard || (currentStatus != Status.FLIPPING &&
            status == Status.CLOSE) || !gameObject.activeSelf || type != GamePlayController.CardType.Normal)
        {
            return;
        }

        if (GamePlayController.Instance.IsShowAllCard)
        {
            return;
        }

        CancelCloseCard();

        FlipCardClose();
    }

    /// <summary>
    /// The close fires after the WaitingShowCard delay unless CancelCloseCard runs first.
    /// </summary>
    public void WaitCloseCard()
    {
        Invoke("CloseCard", GamePlayController.Instance.settingConfig.animationData.WaitingShowCard);
    }

    /// <summary>
    /// The card shows SAD now if it is open. isSad makes the next open frame show SAD. After twice
    /// the flip duration plus 0.02 seconds it closes: with duration 0.3, ShowAnimBeforeCloseCard
    /// runs at 0.62 s and MustCloseCard at 0.82 s.
    /// </summary>
    public void WaitOpenToCloseCard()
    {
        if (currentAnim != null)
        {
            if (currentStatus == Status.OPEN)
            {
                currentAnim.ChangeAnimation(CardAnimationType.SAD);
            }
        }

        isSad = true;

        Invoke("ShowAnimBeforeCloseCard", duration + duration + 0.02f);
    }

    /// <summary>
    /// Set by WaitOpenToCloseCard. The close flip, FlipCardClose and both setup methods clear it.
    /// </summary>
    bool isSad;

    public void ShowAnimBeforeCloseCard()
    {
        if (currentAnim != null)
        {
            currentAnim.ChangeAnimation(CardAnimationType.SAD);
        }

        Invoke("MustCloseCard", 0.2f);
    }

    public void SadForShowAllCard()
    {
        if (currentAnim != null)
        {
            currentAnim.ChangeAnimation(CardAnimationType.SAD);

            // BackToIdle switches back only if SAD is still playing, so an animation started
            // within that second is kept.
            Invoke("BackToIdle", 1f);
        }
    }

    public void BackToIdle()
    {
        if (currentAnim != null)
        {
            if (currentAnim.CurrentStatus == CardAnimationType.SAD)
            {
                currentAnim.ChangeAnimation(CardAnimationType.IDLE);
            }
        }
    }

    public void ShowAnimForWaitDeleteCard()
    {
        if (currentAnim != null)
        {
            currentAnim.ChangeAnimation(CardAnimationType.HAPPY);
        }

        currentStatus = Status.DELETING;
    }

    /// <summary>
    /// Pending closes and running flips are stopped. cardGroup is moved 10000 units along x rather
    /// than deactivated, and both setup methods move it back to zero. Special cards have null data,
    /// so they skip the mini-card move.
    /// </summary>
    public void DeleteCard()
    {
        CancelCloseCard();
        ResetOpeningCard();
        ResetClosingCard();

        ResetTweenRotation();

        transform.rotation = Quaternion.identity;

        currentStatus = Status.DELETING;

        if (currentAnim != null)
        {
            currentAnim.HideAllAnimation();
        }

        cardGroup.transform.localPosition = new Vector3(10000, 0, 0);

        if (characterData != null)
        {
            miniCardAnimation.Move(characterData.cardSpriteName);
        }
    }

    public MiniCardAnimationControl miniCardAnimation;

    /// <summary>
    /// Stops any scale tween so that the direct assignment of scale one is not overwritten.
    /// </summary>
    public void ResetScale(bool isAnimation)
    {
        ResetTweenScale();

        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// A SAD animation returns to IDLE; any other animation only has its worry timer stopped.
    /// </summary>
    public void ResetCardForShowAll()
    {
        CancelCloseCard();

        isStartingCard = false;

        ResetScale(false);

        if (currentAnim != null)
        {
            if (currentAnim.CurrentStatus == CardAnimationType.SAD)
            {
                currentAnim.ChangeAnimation(CardAnimationType.IDLE);
            }
            else
            {
                currentAnim.StopWorry();
            }
        }
    }

    public void ResetStartCardForShowAll()
    {
        isStartingCard = false;
    }

    /// <summary>
    /// Pending CloseCard, ShowAnimBeforeCloseCard and MustCloseCard calls are cancelled.
    /// </summary>
    public void CancelCloseCard()
    {
        if (IsInvoking("CloseCard"))
        {
            CancelInvoke("CloseCard");
        }

        if (IsInvoking("ShowAnimBeforeCloseCard"))
        {
            CancelInvoke("ShowAnimBeforeCloseCard");
        }

        if (IsInvoking("MustCloseCard"))
        {
            CancelInvoke("MustCloseCard");
        }
    }

    /// <summary>
    /// Cards that SpecialController reports as special are never flipped open. Otherwise pending
    /// closes are cancelled and the opening steps start from step 1.
    /// </summary>
    void FlipCardOpen()
    {
        if (SpecialController.Instance.IsSpecialCard(this))
        {
            return;
        }

        CancelCloseCard();

        openingTime = 0;
        openingCardStep = 1;
        isOpeningCard = true;
    }

    /// <summary>
    /// Clears isSad so that a later open shows IDLE unless WaitOpenToCloseCard sets it again.
    /// </summary>
    void FlipCardClose()
    {
        if (SpecialController.Instance.IsSpecialCard(this))
        {
            return;
        }

        isSad = false;

        closingTime = 0;
        closingCardStep = 1;
        isClosingCard = true;
    }

    void ResetClosingCard()
    {
        isClosingCard = false;
        closingTime = 0;
        closingCardStep = 1;
    }

    void ResetOpeningCard()
    {
        isOpeningCard = false;
        openingTime = 0;
        openingCardStep = 1;
    }

    TweenRotation tweenRotation;
    TweenScale tweenScale;

    /// <summary>
    /// The duration is zeroed and the component disabled so the tween stops driving the transform.
    /// The rotation that callers set afterwards then stays in place.
    /// </summary>
    void ResetTweenRotation()
    {
        if (tweenRotation != null)
        {
            tweenRotation.duration = 0;
            tweenRotation.enabled = false;
        }
    }

    void ResetTweenScale()
    {
        if (tweenScale != null)
        {
            tweenScale.duration = 0;
            tweenScale.enabled = false;
        }
    }
}
