/*
 * Keeps the player's heart count, stored as a string in PlayerProfile, in step with a timed refill
 * and the lobby UI. Start loads the configs and asks CloudControl for the last heart update; the
 * callback decides whether a countdown is needed and draws the heart icons. While fewer than five
 * hearts remain, Update redraws the countdown whenever the cloud timestamp changes. SetTime grants
 * hearts once a full refill interval has passed, then saves and checks again. Spending, adding and
 * buying hearts all write the profile and run the same check.
 */
using UnityEngine;
using System.Collections.Generic;
using NorriLix;

public class HeartController : MonoBehaviour {

	private static HeartController instance;
	
	public GameObject heartAllGroupObj;
	public List<UISprite> heartList;
	public UILabel timeLabel;
	
	private PlayerProfile playerProfile;
	private SettingConfig settingConfig;
	
	private bool needShowTime;
	private int lastTime;
	private bool isFinishedHeartLoading;
	
	public GameObject purchaseHeartPanel;
	
	private Vector3 heartShopPos;
	
	public static HeartController Instance
	{
		get{ return instance;}
	}
	
	/// <summary>
	/// Parses the stored string on every read, so Start must have set playerProfile first.
	/// </summary>
	public bool Canplay
	{
		get{ return int.Parse(playerProfile.Heart)>0;}
	}
	
	public bool IsFinishedHeartLoading
	{
		get{return isFinishedHeartLoading;}
	}
	
	void Awake()
	{
		instance = this;
	}
	
	// Use this for initialization
	void Start () 
	{
		// The panel is activated once so its authored position can be recorded, then parked far
		// off-screen; ShowPurchaseHeart puts it back at that saved position.
		purchaseHeartPanel.SetActive(true);
		heartShopPos = purchaseHeartPanel.transform.localPosition;
		purchaseHeartPanel.transform.localPosition = Vector3.up*2000000;
		settingConfig = (Local.GetConfig(typeof(SettingConfig)) as SettingConfig);
		playerProfile = (Local.GetProfile(typeof(PlayerProfile)) as PlayerProfile);
		// When offline, the heart load is never requested, so IsFinishedHeartLoading stays false
		// and no countdown starts.
		if(!CloudControl.IsConnectingInternet){
			LostConnectPanelControl.Instance.OpenPopup();
			return;
		}
		CloudControl.Instance.LoadHeartUpdate(LoadHeartUpdateHandle);
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(needShowTime)
		{
			if(lastTime!=CloudControl.Instance.TimeStamp){
				SetTime();
			}
		}
	}
	
	public void HideAllHeart()
	{
		heartAllGroupObj.transform.localPosition = Vector3.up*10000;
	}
	
	public void ShowAllHeart()
	{
		heartAllGroupObj.transform.localPosition = Vector3.zero;
	}


	
	private void LoadHeartUpdateHandle(bool success)
	{
		isFinishedHeartLoading = true;
		CheckNeedShowTime();
	}
	
	private void CheckNeedShowTime()
	{
		// Five is the refill cap. At five or more the timer stops and the label shows 0, or the
		// surplus, which SetupHeart writes.
		if(int.Parse(playerProfile.Heart)<5){
			Debug.Log("needShowTime");
			needShowTime = true;
		}else{
			needShowTime = false;
			timeLabel.text = "0";
		}
		SetupHeart();
	}
	


	
	private void SetTime()
	{
		lastTime = CloudControl.Instance.TimeStamp;
		// Gives the seconds elapsed since the last heart update. With MinuteToGetHeart at 10 the
		// interval is 600 s, so 1300 s elapsed earns 1300/600 = 2 hearts.
		int sec = CloudControl.Instance.TimeStamp - CloudControl.Instance.LastHeartUpdated;
		if(sec>settingConfig.MinuteToGetHeart*60){
			int earnedHearts = sec/(settingConfig.MinuteToGetHeart*60);
			// A refill is clamped at five hearts; below that the earned count is simply added.
			// Either way the update is saved and CheckNeedShowTime runs again, which redraws the
			// hearts and may stop the timer.
			if(int.Parse(playerProfile.Heart)+earnedHearts>=5){
				playerProfile.Heart = 5+string.Empty;
				if(!CloudControl.IsConnectingInternet){
					LostConnectPanelControl.Instance.OpenPopup();
					needShowTime = false;
					return;
				}
				CloudControl.Instance.SaveHeartUpdate(true, null);
				CheckNeedShowTime();
				return;
			}else{
				playerProfile.Heart = (int.Parse(playerProfile.Heart)+earnedHearts)+string.Empty;
				if(!CloudControl.IsConnectingInternet){
					LostConnectPanelControl.Instance.OpenPopup();
					needShowTime = false;
					return;
				}
				CloudControl.Instance.SaveHeartUpdate(true, null);
				CheckNeedShowTime();
				return;
			}
		}
		// Otherwise the label shows the time left in the current interval. With 600 s per interval
		// and 125 s elapsed, 475 s remain, shown as 07:55. Hours appear only when at least one
		// whole hour remains.
		int max = settingConfig.MinuteToGetHeart*60;
		sec = max-sec;
		int s = sec % 60;
		int m = sec / 60;
		int h = m / 60;
		string hs = string.Empty;
		if(h>0){
			m = m-(h*60);
			if(h>9){
				hs = h+":";	
			}else{
				hs = "0"+ h+":";	
			}
		}
		string ms = string.Empty;
		if(m>9){
			ms = m+":";
		}else{
			ms = "0"+m+":";
		}
		string ss = string.Empty;
		if(s>9){
			ss = s+string.Empty;
		}else{
			ss = "0"+s;
		}
		timeLabel.text = hs+ms+ss;
	}
	
		
	private void SetupHeart()
	{
		// An unassigned first slot stops the redraw. Icon i is shown while i is below the heart
		// count, so 3 hearts show icons 0 to 2.
		if(heartList[0]==null){
			return;
		}
		for (int i = 0; i < heartList.Count; i++) {
			if(i<int.Parse(playerProfile.Heart)){
				heartList[i].gameObject.SetActive(true);
			}else{
				heartList[i].gameObject.SetActive(false);
			}
		}
		// Above five, the surplus is written into the timer label, so 7 hearts show 2.
		if(int.Parse(playerProfile.Heart)>5){
			timeLabel.text = string.Empty+(int.Parse(playerProfile.Heart)-5);
		}
	}
	
	public void AddHeart(string value)
	{
		if(playerProfile == null){
			playerProfile = (Local.GetProfile(typeof(PlayerProfile)) as PlayerProfile);
		}
		playerProfile.Heart = (int.Parse(playerProfile.Heart)+int.Parse(value))+string.Empty;
		// Adding hearts always saves through SaveHeartUpdate, whatever the new count.
		CloudControl.Instance.SaveHeartUpdate(true, null);
		CheckNeedShowTime();
	}

	public void RemoveHeart()
	{
		playerProfile.Heart = (int.Parse(playerProfile.Heart)-1)+string.Empty;
		// The icon at the new count is the one just lost: with 4 hearts left, icon 4 animates.
		// Counts of five or more have no matching icon to animate.
		if(int.Parse(playerProfile.Heart)<5){
			heartList[int.Parse(playerProfile.Heart)].GetComponent<Animation>().Play();
			SoundController.Instance.PlaySFX(SoundController.SFXType.USEHEART);
		}
		// Dropping from five to four starts the refill clock, so only that step saves through
		// SaveHeartUpdate; other counts just save the profile.
		if(int.Parse(playerProfile.Heart)==4){
			CloudControl.Instance.SaveHeartUpdate(true, null);
		}else{
			NorriLix.Cloud.SaveProfile(null);
		}
	}
	
	public void ShowPurchaseHeart()
	{
		LobbyController.Instance.currentPage = PageType.Heartshop;
		TopController.Instance.blockTopSpr.SetActive(true);
		purchaseHeartPanel.transform.localPosition = heartShopPos;
		UIAnimationController.Instance.ScaleInPopup(purchaseHeartPanel);
	}
	
	public void ClosePurchaseHeart()
	{
		LobbyController.Instance.currentPage = PageType.Main;
		UIAnimationController.Instance.ScaleOutPopup(purchaseHeartPanel);
		// Waits for the scale-out animation to finish before moving the panel off-screen and
		// unblocking the top bar.
		Invoke("HidePurchaseHeart", UIAnimationController.Instance.ScaleDuration);
	}
	
	private void HidePurchaseHeart()
	{
		TopController.Instance.blockTopSpr.SetActive(false);
		purchaseHeartPanel.transform.localPosition = Vector3.up*2000000;
	}
	
	public void BuyHeart(GameObject btObj)
	{
		IAPInfoScript infoScript = btObj.GetComponent<IAPInfoScript>();
		// With too few diamonds the diamond shop opens instead. Otherwise the price is deducted,
		// the item's heart count is added and the profile is saved.
		if(int.Parse(playerProfile.Diamond)<infoScript.heartItem.Price){
			TopController.Instance.ShowDiamondShop();
			return;
		}
		SoundController.Instance.PlaySFX(SoundController.SFXType.BUYITEM);
		TopController.Instance.RemoveDiamond(infoScript.heartItem.Price.ToString());
		playerProfile.Heart = (int.Parse(playerProfile.Heart)+infoScript.heartItem.Product)+string.Empty;
		TopController.Instance.ShowPopup("Success");
		CheckNeedShowTime();
		NorriLix.Cloud.SaveProfile(null);
	}
}
