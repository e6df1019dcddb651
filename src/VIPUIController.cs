/*
 * Drives the lobby's VIP screens: the remaining-time label, the store bought through in-app
 * purchase, and the phone-number signup. Each panel change sets LobbyController's currentPage, the
 * dark blocking sprite and a scale animation. A purchase runs from TopupVIP to the IAP result,
 * then CloudVIPControl adds the days, VIPManager refreshes the VIP state and the result popup
 * opens; closing it after a success reloads the scene. The phone flow has the same shape through
 * AddTel and ConfirmCallback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Parse;
using NorriLix;

public class VIPUIController : MonoBehaviour {

	private static VIPUIController instance;
	
	public UIButton vipBT;
	public UIButton vipiOSBT;
	
	public GameObject normalBGGroup;
	public GameObject noSmsBGGroup;
	
	public List<UIButton> anotherPurchaseBTList = new List<UIButton>();
	
	public GameObject blackBlockUISpr;
	
	public GameObject vipTimePanel;
	public UILabel vipTimeLB;
	
	public GameObject vipPanel;
	public UIButton vipBuyBySmsBT;
	public UIButton addTelBT;
	
	public GameObject buyByCreditPanel;
	
	public GameObject topupPanel;
	public UILabel topupLB;
	/// <summary>
	/// The [x] marker is replaced by the bought day count in OpenTopupPopup.
	/// </summary>
	public string topupStr = "เป็นสมาชิก VIP \nระยะเวลา [x] วัน";
	
	public GameObject addTelPanel;
	public UILabel registerTopicTelLB;
	public UILabel registerTelLB;
	public UIInput telIP;
	
	public GameObject telSuccessPanel;
	public UILabel telSuccessLB;
	public string telSuccessStr;
	public string telUnSuccessStr;
	private bool isTelSuccess;

	/// <summary>
	/// Maps product ids to the store rows bought through, so the purchase callback can read the
	/// product title; an id is added only the first time.
	/// </summary>
	private Dictionary<string, IAPInfoScript> idToIAPInfoDic = new Dictionary<string, IAPInfoScript>();
	/// <summary>
	/// Set only by a successful purchase; CloseTopupPopup reloads the scene when it is set and then
	/// clears it.
	/// </summary>
	private string currentID = string.Empty;
	/// <summary>
	/// Last remaining time shown, so the label is rebuilt only when VIPManager's time changes.
	/// </summary>
	private TimeSpan lastTime;
	private bool needUpdateTime;
	
	public static VIPUIController Instance{
		get { return instance; }
	}

	void Awake(){
		instance = this;
		// The callback shows or hides the SMS buy and phone buttons and swaps the background group
		// to match.
		CloudVIPControl.Instance.CheckShowTelBT(CheckShowTelBT);
		vipBT.gameObject.SetActive(true);
		vipiOSBT.gameObject.SetActive(false);
		
	}
	
	// Use this for initialization
	void Start () {
		
	}
	
	void Update(){
		
		if(needUpdateTime && lastTime != VIPManager.Instance.currentTime ) {
			lastTime = VIPManager.Instance.currentTime;
			SetTimeLabel();
		}
	}
	
	#region CheckShowTelBT
	private void CheckShowTelBT(bool success){
		Debug.Log("CheckShowTelBT: " + success);
		vipBuyBySmsBT.gameObject.SetActive(success);
		addTelBT.gameObject.SetActive(success);
		
		normalBGGroup.SetActive(success);
		noSmsBGGroup.SetActive(!success);
	}
	#endregion
	
	#region CheckOnStart
	public void CheckOnStart() {
		
		if(NorriLix.Social.Network == NorriLix.Social.SocialNetwork.Private) {
			vipBT.isEnabled = false;
			vipiOSBT.isEnabled = false;
		} else {
		
			// The end callback is registered before StartVIPMode, so a timed VIP that runs out
			// restores the buttons and hearts.
			VIPManager.Instance.ResetAndAddEndCallback(EndVIPCallback);
			StartVIPMode();
		}
	}
	
	public void StartVIPMode() {
		
		if(VIPManager.Instance.vipType != VIPType.Nothing) {
			HeartController.Instance.HideAllHeart();
			vipTimePanel.SetActive(true);
			if(VIPManager.Instance.vipType == VIPType.ActiveUnLimitTime) {
				vipTimeLB.text = "Active";
				vipBT.isEnabled = false;
				vipiOSBT.isEnabled = false;
			} else {
				lastTime = VIPManager.Instance.currentTime;
				SetTimeLabel();
				needUpdateTime = true;
				vipBT.isEnabled = true;
				vipiOSBT.isEnabled = true;
				// During timed VIP the store stays open but SMS purchase is disabled.
				vipBuyBySmsBT.isEnabled = false;
			}
		} else {
			vipBT.isEnabled = true;
			vipiOSBT.isEnabled = true;
		}
	}
	
	private void SetTimeLabel(){
		// E.g. 1 day, 2 h, 3 min, 4 s shows as 01 days 02:03:04.
		vipTimeLB.text = string.Format("{0:00} days {1:00}:{2:00}:{3:00}", lastTime.Days, lastTime.Hours, lastTime.Minutes, lastTime.Seconds);
	}
	
	private void EndVIPCallback(){
		//return if this has destroyed
		if(instance == null) return;
		needUpdateTime = false;
		vipBT.isEnabled = true;
		vipiOSBT.isEnabled = true;
		vipBuyBySmsBT.isEnabled = true;
		HeartController.Instance.ShowAllHeart();
	}
	
	#endregion
	
	#region ShowPanel
	public void ShowVIPPanel() {
		
		LobbyController.Instance.currentPage = PageType.Vipshop1;
		blackBlockUISpr.SetActive(true);
		vipPanel.transform.localPosition = Vector3.zero;
		UIAnimationController.Instance.ScaleInPopup(vipPanel);
	}
	
	public void HideVIPPanel(){
		
		LobbyController.Instance.currentPage = PageType.Main;
		blackBlockUISpr.SetActive(false);
		UIAnimationController.Instance.ScaleOutPopup(vipPanel);
		
	}
	#endregion
	
	#region BuyByCredit
	public void ShowVIPStore() {
		// HideVIPPanel sets the page to Main, so Vipshop2 is set after it.
		HideVIPPanel();
		LobbyController.Instance.currentPage = PageType.Vipshop2;
		blackBlockUISpr.SetActive(true);
		buyByCreditPanel.transform.localPosition = Vector3.zero;
		UIAnimationController.Instance.ScaleInPopup(buyByCreditPanel);
	}
	
	public void TopupVIP(IAPInfoScript iapInfo){
		
		if(!CloudControl.IsConnectingInternet) {
			LostConnectPanelControl.Instance.OpenPopup();
			return;
		}
		
		if(!idToIAPInfoDic.ContainsKey(iapInfo.iapItem.Id)) {
			idToIAPInfoDic.Add(iapInfo.iapItem.Id, iapInfo);
		}
		
		// The loading panel stays up until SetVIPCallback or a failed purchase hides it.
		LobbyController.Instance.currentPage = PageType.Loading;
		LobbyController.Instance.loadingPanel.SetActive(true);
		NorriLix.IAP.Purchase(iapInfo.iapItem.Id, PurchaseCallback);
		
	}
	
	private void PurchaseCallback(bool success, string id){
		if( success ) {
			SoundController.Instance.PlaySFX(SoundController.SFXType.BUYITEM);
			currentID = id;
			// The title decides the days: a title with 7 is checked first and adds 7, otherwise
			// one with 30 adds 30.
			if( idToIAPInfoDic[id].iapItem.Title.Contains("7") ) {
				//7 Day
				CloudVIPControl.Instance.AddVIP(7, AddVIPCallback);
				
			} else if( idToIAPInfoDic[id].iapItem.Title.Contains("30") ) {
				//30 Day
				CloudVIPControl.Instance.AddVIP(30, AddVIPCallback);

			}
		} else {
			LobbyController.Instance.loadingPanel.SetActive(false);
			OpenTopupPopup(false, id, "Can't Buy VIP");
		}
	}
	
	public void AddVIPCallback(){
		VIPManager.Instance.CheckAndSetVIP(SetVIPCallback);
		
	}
	
	private void SetVIPCallback(){
		
		LobbyController.Instance.loadingPanel.SetActive(false);
		OpenTopupPopup(true, currentID);
	}
	
	public void HideVIPStore() {
		LobbyController.Instance.currentPage = PageType.Main;
		blackBlockUISpr.SetActive(false);
		UIAnimationController.Instance.ScaleOutPopup(buyByCreditPanel);
	}
	
	public void OpenTopupPopup(bool isSuccess, string id, string _text = ""){
		// HideVIPStore sets the page back to Main, so Vipshop3 is set after it.
		HideVIPStore();
		LobbyController.Instance.currentPage = PageType.Vipshop3;
		blackBlockUISpr.SetActive(true);
		topupPanel.transform.localPosition = Vector3.zero;
		UIAnimationController.Instance.ScaleInPopup(topupPanel);
		if(isSuccess) {
			int days = 0;
			// Same title rule as in PurchaseCallback; a title matching neither shows 0 days.
			if( idToIAPInfoDic[id].iapItem.Title.Contains("7") ) {
				days = 7;
				
			} else if( idToIAPInfoDic[id].iapItem.Title.Contains("30") ) {
				days = 30;
			} 
			
			topupLB.text = topupStr.Replace("[x]", "" + days);
		} else {
			topupLB.text = _text;
		}
	}
	
	public void CloseTopupPopup() {
		LobbyController.Instance.currentPage = PageType.Main;
		UIAnimationController.Instance.ScaleOutPopup(topupPanel);
		blackBlockUISpr.SetActive(false);
		if(currentID != string.Empty) {
			// Reloading the current scene after a purchase rebuilds the lobby with the new VIP
			// state.
			Application.LoadLevel(Application.loadedLevelName);
		}
		currentID = string.Empty;
	}
	
	public void GoToSignupVip() {
		Application.OpenURL("http://www.vip-signup.example/web/vipmember.html");
	}
	
	#endregion
	
	#region AddByTel
	
	public void OpenTopupSMS() {
		HideVIPPanel();
		blackBlockUISpr.SetActive(true);
		addTelPanel.transform.localPosition = Vector3.zero;
		LobbyController.Instance.currentPage = PageType.VipAddTel;
		UIAnimationController.Instance.ScaleInPopup(addTelPanel);
	}
	
	public void CloseTopupSMS() {
		LobbyController.Instance.currentPage = PageType.Main;
		UIAnimationController.Instance.ScaleOutPopup(addTelPanel);
		blackBlockUISpr.SetActive(false);
	}
	
	public void Confirm() {
		
		// An empty phone number sends nothing.
		if(string.IsNullOrEmpty(telIP.value)) return;
		
		LobbyController.Instance.currentPage = PageType.Loading;
		CloudVIPControl.Instance.AddTel(telIP.value, ConfirmCallback);
		LobbyController.Instance.loadingPanel.SetActive(true);
		
	}
	
	private void ConfirmCallback(bool success){
		
		isTelSuccess = success;
		
		if( success ) {
			
			telSuccessLB.text = telSuccessStr;
			// On success the VIP state is refreshed before the panel opens; on failure the panel
			// opens at once and gets the failure text.
			VIPManager.Instance.CheckAndSetVIP(ShowTelSuccessPanel);
		} else {
			
			ShowTelSuccessPanel();
			telSuccessLB.text = telUnSuccessStr;
		}
		
	}
	
	private void ShowTelSuccessPanel(){
		Debug.Log("ShowTelSuccessPanel: " + isTelSuccess);
		LobbyController.Instance.loadingPanel.SetActive(false);
		// CloseTopupSMS turns the blocking sprite off and sets the page to Main, so both are set
		// again after it.
		CloseTopupSMS();
		blackBlockUISpr.SetActive(true);
		LobbyController.Instance.currentPage = PageType.VipTelSuccess;
		UIAnimationController.Instance.ScaleInPopup(telSuccessPanel);
		telSuccessPanel.transform.localPosition = Vector3.zero;
	}
	
	public void CloseTelSuccessPanel(){
		
		if(isTelSuccess) {
			LobbyController.Instance.currentPage = PageType.Loading;
			LobbyController.Instance.loadingPanel.SetActive(true);
			// A successful phone signup reloads the Lobby scene to pick up the new VIP state.
			Application.LoadLevel("Lobby");
		} else {
			LobbyController.Instance.currentPage = PageType.Main;
		}
		
		UIAnimationController.Instance.ScaleOutPopup(telSuccessPanel);
		blackBlockUISpr.SetActive(false);
	}
	
	public void Tel(){
		CloseTelSuccessPanel();
	}
	#endregion

}
