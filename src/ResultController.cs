/*
 * Computes the end-of-round rewards, shows them and applies them to the player profile and the
 * cloud. ShowResult derives level bonus, item bonus, experience and coins from the score. On a
 * level-up it opens a level-up panel; otherwise it goes straight to the overtake panel or the
 * final result effects. CloseLevelupPanel and CloseOvertake carry on that same chain. Profile and
 * configs are loaded in Start, so ShowResult must come after it. The restart and menu buttons
 * start a transition and load a scene after a short delay.
 */
using Facebook;
using UnityEngine;
using NorriLix;

public class ResultController : MonoBehaviour
{
    private static  ResultController instance;
    public GameObject resultPanel;

    public UILabel thisTimeScoreLabel;
    public UILabel levelBonusPercentLabel;
    public UILabel levelBonusScoreLabel;
    public UILabel itemBonusPercentLabel;
    public UILabel itemBonusScoreLabel;


    public UILabel expLabel;
    public UILabel coinLabel;

    public UILabel weeklyHighScoreLabel;
    public UILabel allTimeHighScoreLabel;

    public GameObject starIcon;
    public GameObject coinIcon;

    public GameObject levelupPanel;
    public UILabel levelupLevelLB;
    public UILabel bonusScoreLB;
    public GameObject blockObj;

    public GameObject winkParticle;
    public GameObject resultWinkParticle;

    private int totalScore;
    private LevelConfig levelconfig;
    private PlayerProfile playerProfile;
    private CharacterConfig charCF;

    public static ResultController Instance
    {
        get { return instance; }
    }

    private bool isLevelup;

    public GameObject overtakePanel;
    public UserSocialControl upUser;
    public UserSocialControl downUser;
    public Animator rankUpAnimator;

    private  SocialConfig socialConfig;
    private int level;

    private void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    private void Start()
    {
        // Panels are hidden by moving them far off-screen rather than deactivating them;
        // ShowResult moves this one back to zero.
        resultPanel.transform.localPosition = Vector3.up * 10000;
        playerProfile = Local.GetProfile(typeof(PlayerProfile)) as PlayerProfile;
        levelconfig = Local.GetConfig(typeof(LevelConfig)) as LevelConfig;
        charCF = Local.GetConfig(typeof(CharacterConfig)) as CharacterConfig;
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public void ShowResult(int _score)
    {
        // Without a connection nothing is computed, shown or saved; only the lost-connection popup
        // opens.
        if (!CloudControl.IsConnectingInternet)
        {
            LostConnectPanelControl.Instance.OpenPopup();
            return;
        }

        LevelData ld = levelconfig.GetDataByExp(playerProfile.Exp);
        levelBonusPercentLabel.text = "(" + ld.percentScore + "%)";
        // Bonuses round up: a score of 1234 with a 5% level bonus gives ceil(61.7) = 62.
        int levelBonus = (int)Mathf.Ceil(_score*(ld.percentScore*0.01f));
        levelBonusScoreLabel.text = levelBonus + "";

        itemBonusPercentLabel.text = "(" + SpecialController.Instance.ItemBoostScore + "%)";
        int itemBonus = (int) Mathf.Ceil(_score*(SpecialController.Instance.ItemBoostScore*0.01f));
        itemBonusScoreLabel.text = itemBonus + "";

        // Experience is 1% of the raw score rounded up, and the item boost is a percent of that. A
        // score of 1234 gives ceil(12.34) = 13, and a 50% boost adds ceil(6.5) = 7, for 20.
        int expReceive = (int) Mathf.Ceil(_score*0.01f);
        int expItemBonus = (int) Mathf.Ceil(expReceive*(SpecialController.Instance.ItemBoostExp*0.01f));
        expLabel.text = "" + (expReceive + expItemBonus);
        LevelData newLV = levelconfig.GetDataByExp(playerProfile.Exp + (expReceive + expItemBonus));
        // Comparing the levels for the old and new experience detects a level-up. It grants one
        // diamond and raises hearts to 5 if below. The result and overtake step then waits for
        // CloseLevelupPanel.
        if (newLV.level != ld.level)
        {
            levelupPanel.transform.localPosition = Vector3.zero;
            winkParticle.SetActive(true);
            levelupLevelLB.text = "" + newLV.level;
            bonusScoreLB.text = newLV.percentScore+"%";
            isLevelup = true;
            level = newLV.level;
            // Diamond, Heart and Money are held as strings and parsed for each change.
            playerProfile.Diamond = (int.Parse(playerProfile.Diamond) + 1).ToString();
            if (int.Parse(playerProfile.Heart) < 5)
            {
                playerProfile.Heart = (5).ToString();
            }
            MissionController.Instance.AddProcessDailyMission(DailyMissionType.LEVELUP, 1);
            MissionController.Instance.AddProcessPeriodMission(PeriodMissionType.LEVELUP, 1);
            SoundController.Instance.StopBGM();
            SoundController.Instance.PlaySFX(SoundController.SFXType.LEVELUP);
        }

        // The coin boost is a percent of this round's coins: 40 coins with a 25% boost gives
        // ceil(10) = 10 more, 50 in all.
        int coinItemBonus = (int) Mathf.Ceil(int.Parse(GamePlayController.Instance.Coin)*(SpecialController.Instance.ItemBoostCoin*0.01f));
        int coinReceive = int.Parse(GamePlayController.Instance.Coin) + coinItemBonus;
        coinLabel.text = "" + coinReceive;
        

        // Set before the panel choice because CheckPlayerIsOvertake compares friends against this
        // total.
        totalScore = _score + levelBonus + itemBonus;

        // With a level-up, this choice is made later by CloseLevelupPanel using the same check.
        if (!isLevelup)
            if (!CheckPlayerIsOvertake())
            {
                ShowResultPanel();
            }
            else
            {
                ShowOvertake();
            }

        thisTimeScoreLabel.text = "" + totalScore;
        playerProfile.Exp += expReceive + expItemBonus;
        int playerTotalMoney = int.Parse(playerProfile.Money) + (int.Parse(GamePlayController.Instance.Coin) + coinItemBonus);
        playerProfile.Money = playerTotalMoney + "";
        CheckAndSetAllTimeHighScore();
        // The weekly label shows the larger of the cloud weekly best and this round's total.
        if (CloudControl.Instance.WeeklyHighScore > totalScore)
        {
            weeklyHighScoreLabel.text = "" + CloudControl.Instance.WeeklyHighScore;
        }
        else
        {
            weeklyHighScoreLabel.text = "" + totalScore;
        }
        allTimeHighScoreLabel.text = "" + playerProfile.HighScore;
        resultPanel.transform.localPosition = Vector3.zero;
        playerProfile.IsCheckShowTopRank = 0;
        MissionController.Instance.AddProcessDailyMission(DailyMissionType.SCORETARGET, totalScore);
        MissionController.Instance.AddProcessPeriodMission(PeriodMissionType.SCORETARGET, totalScore);
        Cloud.SaveProfile();
        
        CloudControl.Instance.SubmitScore(totalScore);
        CloudControl.Instance.SubmitScoreInUserInfo(totalScore, charCF.GetCharacterDataByID(PlayerDataManager.Instance.currentCharacter).characterName);
        // The selected items sit in a static list that outlives the scene, so they are cleared
        // once this round's boosts have been read.
        SpecialController.ResetSelectedItem();
    }

    private void UpdateTop()
    {
        TopController.Instance.UpdateTop();
    }

    private void CheckAndSetAllTimeHighScore()
    {
        if (totalScore > playerProfile.HighScore)
        {
            playerProfile.HighScore = totalScore;
        }
    }

    public void RestartGame()
    {
        // Invoke runs on scaled time, so time scale is restored first or the delayed scene load
        // would never fire while paused at zero.
        Time.timeScale = 1;
        WhaleBlackAnimationController.Instance.MoveIn();
        Invoke("InvokeToRestartGame", 0.6f);
    }

    private void InvokeToRestartGame()
    {
        Application.LoadLevel(Application.loadedLevelName);
    }

    public void GoToMainMenu()
    {
        Time.timeScale = 1;
        WhaleBlackAnimationController.Instance.MoveIn();
        Invoke("InvokeToMainMenu", 0.5f);
    }

    private void InvokeToMainMenu()
    {
        LobbyController.isNeedShowWhale = true;
        SoundController.Instance.StopLastTenSec();
        FlashAnimation.Instance.CloseFlash();
        Application.LoadLevel("Lobby");
    }

    public void CloseLevelupPanel()
    {
        // Continues to the overtake or result step that ShowResult held back for the level-up.
        levelupPanel.transform.localPosition = Vector3.up * 10000;
        if (!CheckPlayerIsOvertake())
        {
            ShowResultPanel();
        }
        else
        {
            ShowOvertake();
        }
    }

    /// <summary>
    /// The description template is filled with the player's name and new level, the post is made,
    /// then the template is restored. A later share therefore starts from the placeholders again.
    /// blockObj stays on until the callback runs.
    /// </summary>
    public void ShareLevelup()
    {
        blockObj.SetActive(true);
        SocialObject socialObject = GetShareObject("levelup");
        string descTemp = socialObject.Description;
        socialObject.Description = socialObject.Description.Replace("[NAME]", Social.FirstName);
        socialObject.Description = socialObject.Description.Replace("[LEVEL]", level + "");
        Social.PostAchivement("levelup", new Social.SocialSuccessCallback(ShareLevelupCallback));
        socialObject.Description = descTemp;

    }

    private void ShareLevelupCallback(bool success)
    {
        blockObj.SetActive(false);
        Debug.Log("ShareLevelupCallback: " + success);
    }


    /// <summary>
    /// Loads the social config on first use, then returns the first object with the given id, or
    /// null.
    /// </summary>
    private SocialObject GetShareObject(string id)
    {
        if (socialConfig == null)
        {
            socialConfig = Local.GetConfig(typeof (SocialConfig)) as SocialConfig;
        }

        foreach (SocialObject o in socialConfig.Objects)
        {
            if (o.Id == id)
            {
                return o;
            }
        }

        return null;
    }

    /// <summary>
    /// Last step of the result flow: shows the icons and result effects, then refreshes the top
    /// list after half a second.
    /// </summary>
    private void ShowResultPanel()
    {
        winkParticle.SetActive(false);
        coinIcon.SetActive(true);
        starIcon.SetActive(true);
        resultWinkParticle.SetActive(true);
        ParticleController.Instance.ShowNormalParticle(ParticleController.ParticleType.RESULT);
        Invoke("UpdateTop", 0.5f);
    }

    /// <summary>
    /// Shows the overtake panel, counts the overtake toward daily and period missions and saves the
    /// profile. CloseOvertake then leads to ShowResultPanel.
    /// </summary>
    private void ShowOvertake()
    {
        overtakePanel.transform.localPosition = Vector3.zero;
        rankUpAnimator.SetTrigger("RankUp");
        rankUpAnimator.enabled = true;
        MissionController.Instance.AddProcessDailyMission(DailyMissionType.OVERTAKE, 1);
        MissionController.Instance.AddProcessPeriodMission(PeriodMissionType.OVERTAKE, 1);
        Cloud.SaveProfile();
        SoundController.Instance.StopBGM();
        SoundController.Instance.PlaySFX(SoundController.SFXType.RANKUP);
    }

    public void CloseOvertake()
    {
        overtakePanel.transform.localPosition = Vector3.up * 100000;
        ShowResultPanel();
    }

    public void ShareOvertake()
    {
        blockObj.SetActive(true);
        // Relies on playerOvertakeInfo set by the last CheckPlayerIsOvertake call.
        CloudControl.Instance.PostToFriendWall("overtake", playerOvertakeInfo.id, new Social.SocialSuccessCallback(ShareOvertakeCallback));
    }

    private void ShareOvertakeCallback(bool success)
    {
        blockObj.SetActive(false);
        Debug.Log("ShareOvertakeCallback: " + success);
    }

    /// <summary>
    /// Written by CheckPlayerIsOvertake and read by ShareOvertake.
    /// </summary>
    private UserInfo playerOvertakeInfo;

    /// <summary>
    /// Only on a non-private network. upUser gets the player, carrying the new total, at the
    /// friend's index, and downUser gets the friend one index lower. myInfo is not null here, since
    /// GetPlayerOvertake returns null without it.
    /// </summary>
    private bool CheckPlayerIsOvertake()
    {
        if (Social.Network != Social.SocialNetwork.Private)
        {
            playerOvertakeInfo = GetPlayerOvertake();
            if (playerOvertakeInfo != null)
            {
                Debug.Log("CheckPlayerIsOverTake GetInfo ");
                UserInfo myInfo = GetMyUserInfo();
                myInfo.score = totalScore;
                upUser.SetupOvertakeData(CloudControl.Instance.TopFriend.IndexOf(playerOvertakeInfo),myInfo);
                downUser.SetupOvertakeData(CloudControl.Instance.TopFriend.IndexOf(playerOvertakeInfo) + 1, playerOvertakeInfo);
                return true;
            }
        }

        Debug.Log("CheckPlayerIsOverTake Don't GetInfo ");
        return false;
    }

    /// <summary>
    /// Returns the first friend in TopFriend order whose score was above the player's stored score
    /// and is now below totalScore. The player's own entry is skipped; a player not on the board
    /// overtakes no one.
    /// </summary>
    private UserInfo GetPlayerOvertake()
    {
        UserInfo myInfo = GetMyUserInfo();
        if (myInfo == null) return null;
        Debug.Log("myInfo"+ myInfo.score + " myWeeklyHigh: " + CloudControl.Instance.WeeklyHighScore);
        foreach (UserInfo userInfo in CloudControl.Instance.TopFriend)
        {
            // Example: stored score 800, friend 900, total 1000 is a match; a friend at 1100 is
            // not.
            if ((myInfo.score < userInfo.score &&  totalScore >userInfo.score) && userInfo.id != Social.UserID)
            {
                Debug.Log("ReturnInfo");
                return userInfo;
            }
        }
        return null;
    }

    /// <summary>
    /// Finds the player's own TopFriend entry by user id, or null if the player is not listed.
    /// </summary>
    private UserInfo GetMyUserInfo()
    {
        foreach (UserInfo user in CloudControl.Instance.TopFriend)
        {
            if (Social.UserID == user.id)
            {
                return user;
            }
        }
        return null;
    }
}
