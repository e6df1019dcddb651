/*
 * Runs the lobby's top bar: level progress, money and diamond labels, the diamond and money shops,
 * and a purchase popup. Start caches the local player profile and level config, which the other
 * methods read, so UpdateTop and BuyMoney depend on Start having run; the tween coroutines reload
 * the profile if it is still null. Money and diamond changes write the new total into the profile
 * at once and animate only the label. Shops are hidden by parking them far off screen and shown by
 * restoring the position saved in Start, and each open or close also sets the lobby's current
 * page.
 */
using UnityEngine;
using System.Collections;

public class TopController : MonoBehaviour
{
    public GameObject blockTopSpr;

    private static TopController instance;
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one returned.
    /// </summary>
    public static TopController Instance { get { return instance; } }

    public UIProgressBar levelProgressBar;
    public UILabel levelLB;
    public UILabel expPercentLB;
    public UILabel moneyLB;
    public UILabel diamondLB;

    public GameObject diamondShopPanel;
    private Vector3 diamondShopPos;
    public GameObject moneyShopPanel;
    private Vector3 moneyShopPos;

    public GameObject popupPanel;
    public UILabel popupLB;
    public UILabel topicLB;

    public GameObject tweenMoneyObj;
    public GameObject tweenDiamondObj;

    private NorriLix.PlayerProfile playerProfile;
    private NorriLix.LevelConfig levelConfig;

    private int currentExp;
    private int nextExp;

    void Awake()
    {
        instance = this;
    }
    // Use this for initialization
    void Start()
    {
        // The panel is activated, its designed position is saved, and it is then moved 2000000
        // units up to stay out of view.
        diamondShopPanel.SetActive(true);
        diamondShopPos = diamondShopPanel.transform.localPosition;
        diamondShopPanel.transform.localPosition = Vector3.up * 2000000;

        moneyShopPanel.SetActive(true);
        moneyShopPos = moneyShopPanel.transform.localPosition;
        moneyShopPanel.transform.localPosition = Vector3.up * 2000000;

        playerProfile = NorriLix.Local.GetProfile(typeof(NorriLix.PlayerProfile)) as NorriLix.PlayerProfile;
        levelConfig = NorriLix.Local.GetConfig(typeof(NorriLix.LevelConfig)) as NorriLix.LevelConfig;

        UpdateTop();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void UpdateTop()
    {
        currentExp = levelConfig.GetCurrentExp(playerProfile.Exp);
        nextExp = levelConfig.GetNextExp(playerProfile.Exp);
        // Progress within the current level as a float; with 45 of 60 the bar gets 0.75 and the
        // label "75%", and flooring makes 59.9% show as "59%".
        levelProgressBar.value = currentExp * 1f / nextExp;
        expPercentLB.text = Mathf.Floor(currentExp * 1f / nextExp * 100) + "%";
        
        levelLB.text = string.Empty + levelConfig.GetDataByExp(playerProfile.Exp).level;
        
        moneyLB.text = string.Empty + playerProfile.Money;
        diamondLB.text = string.Empty + playerProfile.Diamond;
    }

    public void RemoveMoney(string cost)
    {
        // The cost is negated and passed back as text, so "50" becomes "-50" and the shared tween
        // subtracts it.
        StartCoroutine(MoneyTween(-int.Parse(cost) + string.Empty));
    }
    public void AddMoney(string amount)
    {
        StartCoroutine(MoneyTween(amount));
    }
    
    private IEnumerator MoneyTween(string amount)
    {
        if (playerProfile == null)
        {
            playerProfile = NorriLix.Local.GetProfile(typeof(NorriLix.PlayerProfile)) as NorriLix.PlayerProfile;
        }
        // Tweens from the old total to the old total plus amount over 0.2 s; with 1000 and "-50"
        // it runs from 1000 to 950.
        TweenValue tweenMoney = TweenValue.Begin(tweenMoneyObj, 0.2f, int.Parse(playerProfile.Money), (int.Parse(playerProfile.Money)) + (int.Parse(amount)));
        // The profile is updated before the animation runs, so callers can save right away while
        // the label is still counting.
        playerProfile.Money = int.Parse(playerProfile.Money) + int.Parse(amount) + string.Empty;

        while (!tweenMoney.IsFinished)
        {
            moneyLB.text = string.Empty + Mathf.FloorToInt(tweenMoney.Value);
            yield return null;
        }
        // After the tween ends, the label shows the exact stored total instead of the floored
        // tween value.
        moneyLB.text = playerProfile.Money;
    }

    public void AddDiamond(string amount)
    {
        StartCoroutine(DiamondTween(amount));
    }
    public void RemoveDiamond(string cost)
    {
        StartCoroutine(DiamondTween(-int.Parse(cost) + string.Empty));
    }
    
    private IEnumerator DiamondTween(string amount)
    {
        if (playerProfile == null)
        {
            playerProfile = NorriLix.Local.GetProfile(typeof(NorriLix.PlayerProfile)) as NorriLix.PlayerProfile;
        }
        // Same pattern as MoneyTween, applied to the diamond count.
        TweenValue tweenDiamond = TweenValue.Begin(tweenDiamondObj, 0.2f, int.Parse(playerProfile.Diamond), (int.Parse(playerProfile.Diamond)) + (int.Parse(amount)));
        playerProfile.Diamond = int.Parse(playerProfile.Diamond) + int.Parse(amount) + string.Empty;

        while (!tweenDiamond.IsFinished)
        {
            diamondLB.text = string.Empty + Mathf.FloorToInt(tweenDiamond.Value);
            yield return null;
        }
        diamondLB.text = playerProfile.Diamond;
    }

    public void ShowDiamondShop()
    {
        LobbyController.Instance.currentPage = PageType.Jewelshop;
        diamondShopPanel.transform.localPosition = diamondShopPos;

        UIAnimationController.Instance.ScaleInPopup(diamondShopPanel);
        blockTopSpr.SetActive(true);
    }

    public void CloseDiamondShop()
    {
        LobbyController.Instance.currentPage = PageType.Main;
        UIAnimationController.Instance.ScaleOutPopup(diamondShopPanel);
        // Hiding waits ScaleDuration + 0.1 s (0.3 s by default) so the scale-out tween finishes
        // before the panel is parked off screen.
        Invoke("HideDiamondShop", UIAnimationController.Instance.ScaleDuration + 0.1f);
    }

    private void HideDiamondShop()
    {
        blockTopSpr.SetActive(false);
        diamondShopPanel.transform.localPosition = Vector3.up * 2000000;
    }

    public void ShowMoneyShop()
    {
        LobbyController.Instance.currentPage = PageType.Moneyshop;
        blockTopSpr.SetActive(true);
        moneyShopPanel.transform.localPosition = moneyShopPos;

        UIAnimationController.Instance.ScaleInPopup(moneyShopPanel);
    }
    public void CloseMoneyShop()
    {
        LobbyController.Instance.currentPage = PageType.Main;
        UIAnimationController.Instance.ScaleOutPopup(moneyShopPanel);
        Invoke("HideMoneyShop", UIAnimationController.Instance.ScaleDuration + 0.1f);
    }

    private void HideMoneyShop()
    {
        blockTopSpr.SetActive(false);
        moneyShopPanel.transform.localPosition = Vector3.up * 2000000;
    }

    public void BuyMoney(GameObject btObj)
    {
        if(!CloudControl.IsConnectingInternet)
        {
            LostConnectPanelControl.Instance.OpenPopup();
            return;
        }
        
        IAPInfoScript info = btObj.GetComponent<IAPInfoScript>();

        // With too few diamonds the diamond shop opens instead of a purchase; with 30 diamonds and
        // a price of 50, nothing changes.
        if (int.Parse(playerProfile.Diamond) < info.moneyItem.Price)
        {
            ShowDiamondShop();
            return;
        }

        SoundController.Instance.PlaySFX(SoundController.SFXType.BUYITEM);
        // Each call starts its own tween coroutine, and both profile totals change at once, before
        // the cloud save below.
        RemoveDiamond(info.moneyItem.Price.ToString());
        AddMoney(info.moneyItem.Product.ToString());
        ShowPopup("Success");
        NorriLix.Cloud.SaveProfile(null);
    }

    public void ShowPopup(string str)
    {
        HeartController.Instance.ClosePurchaseHeart();
        // Closing both shops sets the page to Main, so the TopPopup assignment must come after
        // these calls.
        CloseMoneyShop();
        CloseDiamondShop();
        LobbyController.Instance.currentPage = PageType.TopPopup;

        popupLB.text = str;
        topicLB.text = "Purchase";
        popupPanel.SetActive(true);
    }

    public void ShowPopup(string _topic, string _detail)
    {
        HeartController.Instance.ClosePurchaseHeart();
        CloseMoneyShop();
        CloseDiamondShop();
        LobbyController.Instance.currentPage = PageType.TopPopup;

        popupLB.text = _detail;
        topicLB.text = _topic;
        popupPanel.SetActive(true);
    }

    public void ClosePopup()
    {
        LobbyController.Instance.currentPage = PageType.Main;
        popupPanel.SetActive(false);
    }
}
