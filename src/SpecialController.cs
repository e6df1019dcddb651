/*
 * Runs the in-round specials: pre-round items, the character's active and passive skills, combos,
 * and the bomb, lightning and free cards placed on the board. Chosen items sit in a static list.
 * SetupItem reads their "name:value" abilities into the boost fields that ResultController reads,
 * and SetupSkill parses the character's skills. Gameplay calls SetCombo, CheckLightning and
 * CheckFreeCard, which count toward setting-config thresholds and turn random normal cards into
 * special ones. The tracking lists let ActiveSpecialCard fire those cards later.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using NorriLix;

public class SpecialController : MonoBehaviour
{
    private static SpecialController instance;
    public static SpecialController Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Static, so it is shared across instances and scene loads; ResultController clears it after
    /// each round.
    /// </summary>
    private static List<ItemData> selectedItem = new List<ItemData>();

    public static void ResetSelectedItem()
    {
        selectedItem.Clear();
    }

    public static bool HasItem(ItemData item)
    {
        return selectedItem.Contains(item);
    }

    /// <summary>
    /// Toggles membership, so a second call with the same item removes it and this method never
    /// adds a duplicate.
    /// </summary>
    public static void AddRemoveItem(ItemData item)
    {
        if (selectedItem.Contains(item))
        {
            selectedItem.Remove(item);
        }
        else
        {
           selectedItem.Add(item);
        }
    }

    public UISprite powerCardBTSpr;

    private int itemBoostScore;
    private int itemHint;
    private int itemBoostCoin;
    private int itemBoostExp;

    private CharacterData characterData;
    private SkillConfig skillConfig;
    private  SkillData activeSkill;

    private int passiveBonusScore;
    private int combo;

    public UILabel comboLabel;
    private int cntToSpawnBomb;
    private int cntToSpawnFreeCard;

    /// <summary>
    /// Special cards in spawn order; each is removed when fired, and bombList is emptied when two
    /// bombs meet.
    /// </summary>
    private List<CardControl> bombList = new List<CardControl>(); 
    private List<CardControl> lightningList = new List<CardControl>();
    private List<CardControl> freeCardList = new List<CardControl>();

    public UIButton hintBT;

    /// <summary>
    /// Makes IsHaveSpecialCard scan the board only on its first read. After that the lists are kept
    /// by spawn and fire calls alone.
    /// </summary>
    private  bool firstCheck = true;



    public int ItemBoostScore
    {
        get { return itemBoostScore; }
    }

    public int ItemBoostCoin
    {
        get { return itemBoostCoin; }
    }

    public int ItemBoostExp
    {
        get { return itemBoostExp; }
    }

    public int PassiveBonusScore
    {
        get { return passiveBonusScore; }
    }

    public int Combo
    {
        get { return combo; }
    }

    /// <summary>
    /// Lightning progress is held as a decimal string and parsed on each use.
    /// </summary>
    private string cntToSpawnLightning = 0 + "";
    /// <summary>
    /// True while any bomb or lightning is tracked; free cards do not count.
    /// </summary>
    public bool IsHaveSpecialCard
    {
        get
        {
            if (firstCheck)
            {
                bombList.Clear();
                lightningList.Clear();
                foreach (CardControl card in GamePlayController.Instance.CardsList)
                {
                    if (IsSpecialCard(card))
                    {
                        if (card.Type == GamePlayController.CardType.Bomb)
                        {
                            bombList.Add(card);
                        }
                        else if (card.Type == GamePlayController.CardType.Lightning)
                        {
                            lightningList.Add(card);
                        }
                    }
                }
                firstCheck = false;
            }

            if (bombList.Count > 0 || lightningList.Count > 0)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Any type other than Normal counts, including FreeCard, though the scan above files only
    /// bombs and lightning.
    /// </summary>
    public bool IsSpecialCard(CardControl card)
    {
        return !(card.Type == GamePlayController.CardType.Normal);
    }


    private void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Keys A, L, B, H and F trigger the skill, a lightning, a bomb, a three-second reveal and
        // a free card directly.
        if (Input.GetKeyUp(KeyCode.A))
        {
            ActiveSkill();
        }
        if (Input.GetKeyUp(KeyCode.L))
        {
            SpawnLightning();
        }
        if (Input.GetKeyUp(KeyCode.B))
        {
            SpawnBomb();
        }
        if (Input.GetKeyUp(KeyCode.H))
        {
            if (GamePlayController.Instance.IsShowAllCard)
            {
                return;
            }
            GamePlayController.Instance.StartShowAllCard(3);
        }
        if (Input.GetKeyUp(KeyCode.F))
        {
            SpawnFreeCard();
        }
    }

    /// <summary>
    /// Each ability is "name:value". score, money and exp become the percentages ResultController
    /// reads. time and chancecard go straight to GamePlayController, and hint sets the hint count.
    /// Example: "score:20" makes ItemBoostScore 20. A later item with the same name overwrites the
    /// earlier value rather than adding to it.
    /// </summary>
    public void SetupItem()
    {
        if (selectedItem.Count > 0)
        {
            foreach (ItemData item in selectedItem)
            {
                string[] abilityArray = item.ability.Split(':');
                if (abilityArray[0] == "score")
                {
                    itemBoostScore = int.Parse(abilityArray[1]);
                }
                else if (abilityArray[0] == "money")
                {
                    itemBoostCoin = int.Parse(abilityArray[1]);
                }
                else if (abilityArray[0] == "exp")
                {
                    itemBoostExp = int.Parse(abilityArray[1]);
                }
                else if (abilityArray[0] == "time")
                {
                    GamePlayController.Instance.AddTime(int.Parse(abilityArray[1]));
                }
                else if (abilityArray[0] == "hint")
                {
                    itemHint = int.Parse(abilityArray[1]);
                }
                else if (abilityArray[0] == "chancecard")
                {
                    GamePlayController.Instance.SetChanceCard(int.Parse(abilityArray[1]));
                }
            }
        }
        // Runs even with no items, so the hint button ends up disabled when itemHint is zero.
        CheckHint();
    }

    public void SetupSkill(CharacterData _charData)
    {
        characterData = _charData;
        powerCardBTSpr.spriteName = _charData.cardSpriteName;
        skillConfig = Local.GetConfig(typeof (SkillConfig)) as SkillConfig;
        foreach (string skillID in characterData.skillIDList)
        {
            SetupMySkill(skillConfig.GetSkillDataByID(skillID));
        }
    }

    /// <summary>
    /// Active skills are kept for ActiveSkill. Passive ones are a comma list of "name:value"
    /// matched by substring. For example, "bonusscore:10,addtime:5" sets PassiveBonusScore to 10
    /// and adds 5 seconds.
    /// </summary>
    private void SetupMySkill(SkillData skillData)
    {
        if (skillData.type == "active")
        {
            activeSkill = skillData;
        }
        else if (skillData.type == "passive")
        {
            string[] abilityArray = skillData.ability.Split(',');
            foreach (string abilityName in abilityArray)
            {
                string[] abilityGroup = abilityName.Split(':');
                if (abilityGroup[0].Contains("bonusscore"))
                {
                    passiveBonusScore = int.Parse(abilityGroup[1]);
                }
                else if (abilityGroup[0].Contains("addtime"))
                {
                    GamePlayController.Instance.AddTime(int.Parse(abilityGroup[1]));
                }
            }
        }
    }

    /// <summary>
    /// Needs activeSkill set by SetupSkill. The ability is a comma list whose first entry picks the
    /// action, shaped like "destroy,all", "bonusscore,boost:50,time:10" or "opencard,key:3". The
    /// part after the colon is the value.
    /// </summary>
    public void ActiveSkill()
    {
        GamePlayController.Instance.SetStartTrue();
        GamePlayController.Instance.waitTime = 0;
        string[] abilityArray = activeSkill.ability.Split(',');
        if (abilityArray[0] == "destroy")
        {
            if (activeSkill.id.Contains("lightning"))
            {
                SoundController.Instance.PlaySFX(SoundController.SFXType.THUNDERALL);
                ParticleController.Instance.ShowNormalParticle(ParticleController.ParticleType.THUNDER);
            }
            else
            {
                SoundController.Instance.PlaySFX(SoundController.SFXType.BOMB);
                if (abilityArray[1] == "all")
                {
                    ParticleController.Instance.ShowNormalParticle(ParticleController.ParticleType.BOMBALL);
                }
                else
                {
                    ParticleController.Instance.ShowNormalParticle(ParticleController.ParticleType.BOMB);
                }
            }
            GamePlayController.Instance.DestroyCard(abilityArray[1]);

        }
        else if (abilityArray[0] == "bonusscore")
        {
            int boost = 0;
            int time = 0;
            for (int index = 1; index < abilityArray.Length; index++)
            {
                string[] valueArray = abilityArray[index].Split(':');
                if (valueArray[0] == "boost")
                {
                    boost = int.Parse(valueArray[1]);
                }
                else if (valueArray[0] == "time")
                {
                    time = int.Parse(valueArray[1]);
                }
            }

            GamePlayController.Instance.BonusTime(boost, time);
        }
        else if (abilityArray[0] == "addtime")
        {
            SoundController.Instance.PlaySFX(SoundController.SFXType.ADDTIMESKILL);
            SoundController.Instance.PlaySFX(SoundController.SFXType.SHOWSKILL);
            ParticleController.Instance.ShowNormalParticle(ParticleController.ParticleType.PLUSTIME);
            string[] valueArray = abilityArray[1].Split(':');
            GamePlayController.Instance.AddTime(int.Parse(valueArray[1]));
            ParticleController.Instance.AnimateAddTime(int.Parse(valueArray[1]));
        }
        else if (abilityArray[0] == "spawn")
        {
            string[] valueArray = abilityArray[1].Split(':');
            SoundController.Instance.PlaySFX(SoundController.SFXType.SPAWNBOMB);
            if (valueArray[0] == "bomb")
            {
                SpawnBomb();
            }
            else if (valueArray[0] == "ligthing")
            {
                SpawnLightning();
            }
        }
        else if (abilityArray[0] == "opencard")
        {
            // Returning here while cards are already shown skips the mission count, ResetPower and
            // the skill sound below.
            if (GamePlayController.Instance.IsShowAllCard)
            {
                return;
            }
            SoundController.Instance.PlaySFX(SoundController.SFXType.HINTSKILL);
            SoundController.Instance.PlaySFX(SoundController.SFXType.SHOWSKILL);
            ParticleController.Instance.ShowNormalParticle(ParticleController.ParticleType.HINT);
            string[] valueArray = abilityArray[1].Split(':');
            GamePlayController.Instance.StartShowAllCard(float.Parse(valueArray[1]));
        }

        // Every other branch, and an unmatched first entry, counts a skill use, calls ResetPower
        // and plays the character's skill sound.
        MissionController.Instance.AddProcessDailyMission(DailyMissionType.USESKILL, 1);
        MissionController.Instance.AddProcessPeriodMission(PeriodMissionType.USESKILL, 1);
        GamePlayController.Instance.ResetPower();
        SoundController.Instance.PlayAnimalSFX(characterData.cardSpriteName + "_skill");

    }

    /// <summary>
    /// Adds to the combo and counts one step toward a bomb. When the count equals ComboToBomb,
    /// SpawnBomb runs and resets it. Returns the new bomb, or null. Example: with ComboToBomb 5,
    /// the fifth call since a reset spawns one.
    /// </summary>
    public CardControl SetCombo(int _value)
    {
        combo += _value;
        cntToSpawnBomb++;
        CardControl bomb = null;
        if (cntToSpawnBomb == GamePlayController.Instance.settingConfig.comboData.ComboToBomb)
        {
            bomb = SpawnBomb();
        }
        ShowCombo();
        return bomb;
    }

    public void ResetCombo()
    {
        combo = 0;
        cntToSpawnBomb = 0;
        ShowCombo();
    }

    /// <summary>
    /// A pending hide is cancelled first, so a fresh combo stays up a full three seconds; below 2
    /// the label hides at once.
    /// </summary>
    private void ShowCombo()
    {
        if (IsInvoking("HideCombo"))
        {
            CancelInvoke("HideCombo");
        }
        comboLabel.text = "x" + combo;
        if (combo >= 2)
        {
            ParticleController.Instance.ShowNormalParticle(ParticleController.ParticleType.COMBO);
            comboLabel.gameObject.SetActive(true);
            comboLabel.transform.localScale = Vector3.zero;
            TweenScale.Begin(comboLabel.gameObject, 0.1f, Vector3.one);
            Invoke("HideCombo", 3);
        }
        else
        {
            comboLabel.gameObject.SetActive(false);
        }

    }

    private void HideCombo()
    {
        comboLabel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns null after game over. When a second bomb is tracked, both go to DoubleBombCard
    /// together, the list empties and null is returned because no single bomb remains.
    /// </summary>
    private CardControl SpawnBomb()
    {
        if (GamePlayController.Instance.IsGameOver)
        {
            return null;
        }
        CardControl card = GamePlayController.Instance.RandomGetNormalCard();
        card.SetupSpecialCard(GamePlayController.CardType.Bomb);
        bombList.Add(card);
        ParticleController.Instance.ShowParticleOnPosition(ParticleController.ParticleType.SPAWN, card.gameObject);
        // The combo count is reset only when this spawn happens with the count at or past its
        // threshold.
        if (cntToSpawnBomb >= GamePlayController.Instance.settingConfig.comboData.ComboToBomb)
        {
            cntToSpawnBomb = 0;
        }


        if (bombList.Count == 2)
        {
            // A copy is handed over so bombList can be cleared before DoubleBombCard runs.
            List<CardControl> tmpList = new List<CardControl>(bombList);
            bombList.Clear();
            SoundController.Instance.PlaySFX(SoundController.SFXType.BOMB);
            ParticleController.Instance.ShowNormalParticle(ParticleController.ParticleType.BOMBALL);
            GamePlayController.Instance.DoubleBombCard(tmpList);
            card = null;
        }
        return card;
    }

    /// <summary>
    /// Drops the card from its tracking list and fires it. A bomb goes to BombCard, lightning to
    /// DestroyCross and a free card to CheckCard.
    /// </summary>
    public void ActiveSpecialCard(CardControl _card)
    {
        GamePlayController.Instance.waitTime = 0;
        if (_card.Type == GamePlayController.CardType.Bomb)
        {
            bombList.Remove(_card);
            SoundController.Instance.PlaySFX(SoundController.SFXType.BOMB);
            ParticleController.Instance.ShowParticleOnPosition(ParticleController.ParticleType.BOMB, _card.gameObject);
            GamePlayController.Instance.BombCard(_card);
            SoundController.Instance.PlayAnimalSFX(characterData.cardSpriteName + "_skill");

        }
        else if (_card.Type == GamePlayController.CardType.Lightning)
        {
            lightningList.Remove(_card);
            SoundController.Instance.PlaySFX(SoundController.SFXType.THUNDER);
            ParticleController.Instance.ShowParticleOnPosition(ParticleController.ParticleType.THUNDER, _card.gameObject);
            GamePlayController.Instance.DestroyCross(_card);
            SoundController.Instance.PlayAnimalSFX(characterData.cardSpriteName + "_skill");
        }
        else if (_card.Type == GamePlayController.CardType.FreeCard)
        {
            freeCardList.Remove(_card);
            GamePlayController.Instance.CheckCard(_card);
        }

    }

    /// <summary>
    /// Adds _value to the lightning counter. At or above ScoreToSpawnLightning it spawns one and
    /// subtracts the threshold, keeping the rest but never going below zero. Example: threshold 100
    /// and counter 90, plus 25, gives 115: one lightning, 15 left. After game over nothing spawns
    /// and the counter keeps its full value.
    /// </summary>
    public CardControl CheckLightning(int _value)
    {
        cntToSpawnLightning = (int.Parse(cntToSpawnLightning) + _value) + "";
        if (int.Parse(cntToSpawnLightning) >= GamePlayController.Instance.settingConfig.comboData.ScoreToSpawnLightning)
        {

            CardControl lightning = SpawnLightning();
            if (lightning == null)
            {
                return null;
            }
            cntToSpawnLightning = (int.Parse(cntToSpawnLightning) - GamePlayController.Instance.settingConfig.comboData.ScoreToSpawnLightning) + "";
            if (int.Parse(cntToSpawnLightning) < 0)
            {
                cntToSpawnLightning = 0 + "";
            }
            return lightning;
        }
        return null;
    }

    /// <summary>
    /// Returns null after game over; otherwise turns a random normal card into lightning and tracks
    /// it.
    /// </summary>
    public CardControl SpawnLightning()
    {
        if (GamePlayController.Instance.IsGameOver)
        {
            return null;
        }
        CardControl card = GamePlayController.Instance.RandomGetNormalCard();
        card.SetupSpecialCard(GamePlayController.CardType.Lightning);
        ParticleController.Instance.ShowParticleOnPosition(ParticleController.ParticleType.SPAWN, card.gameObject);
        lightningList.Add(card);
        return card;
    }

    /// <summary>
    /// Spawns a free card each time the count equals NumberToSpawnFreeCard, then starts the count
    /// over.
    /// </summary>
    public void CheckFreeCard()
    {
        cntToSpawnFreeCard++;
        if (cntToSpawnFreeCard == GamePlayController.Instance.settingConfig.comboData.NumberToSpawnFreeCard)
        {
            SpawnFreeCard();
            cntToSpawnFreeCard = 0;
        }
    }

    /// <summary>
    /// Turns a random normal card into a free card and tracks it for ActiveSpecialCard.
    /// </summary>
    public void SpawnFreeCard()
    {
        CardControl card = GamePlayController.Instance.RandomGetNormalCard();
        card.SetupSpecialCard(GamePlayController.CardType.FreeCard);
        ParticleController.Instance.ShowParticleOnPosition(ParticleController.ParticleType.SPAWN, card.gameObject);
        freeCardList.Add(card);
    }

    /// <summary>
    /// The hint button stays enabled while any hint uses remain.
    /// </summary>
    private void CheckHint()
    {
        if (itemHint > 0)
        {
            hintBT.isEnabled = true;
        }
        else
        {
            hintBT.isEnabled = false;
        }
    }

    /// <summary>
    /// Does nothing while cards are shown. Otherwise it spends one hint and disables the button for
    /// the reveal time. CheckHint then re-enables it only if hints remain.
    /// </summary>
    public void HintItem()
    {
        if (GamePlayController.Instance.IsShowAllCard)
        {
            return;
        }
        GamePlayController.Instance.waitTime = 0;
        SoundController.Instance.PlaySFX(SoundController.SFXType.HINTSKILL);
        SoundController.Instance.PlaySFX(SoundController.SFXType.SHOWSKILL);
        ParticleController.Instance.ShowNormalParticle(ParticleController.ParticleType.HINT);
        itemHint--;
        hintBT.isEnabled = false;
        GamePlayController.Instance.StartShowAllCard(GamePlayController.Instance.settingConfig.TimeHintItem);
        Invoke("CheckHint", GamePlayController.Instance.settingConfig.TimeHintItem);
    }

    /// <summary>
    /// Fires the oldest tracked bomb first, else the oldest lightning; with both lists empty
    /// nothing happens, and free cards are never fired here.
    /// </summary>
    public void ActiveSpecialCard()
    {
        if (bombList.Count > 0)
        {
            ActiveSpecialCard(bombList[0]);
        }
        else if (lightningList.Count > 0)
        {
            ActiveSpecialCard(lightningList[0]);
        }
    }
}
