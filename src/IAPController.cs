/*
 * Handles diamond purchases, either through IAP or through a code-entry flow driven by selectable
 * toggles. Purchase stores the pressed item's IAPInfoScript under its product ID, shows the
 * loading panel and starts the purchase. PurchaseCallback looks the item up by the returned ID,
 * records the purchase history and credits the diamonds. The code-entry flow opens its panel,
 * tracks one selected toggle, fills a message template from it and, for any non-empty input,
 * credits the toggle's ruby amount.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using NorriLix;

public class IAPController : MonoBehaviour {

	private static IAPController instance;
	/// <summary>
	/// Maps a product ID to the button info that started the purchase, so the callback, which gets
	/// only the ID, can find the diamond amount. Each ID is added once and never removed.
	/// </summary>
	private Dictionary<string, IAPInfoScript> idToIAPInfoDic = new Dictionary<string, IAPInfoScript>();
	
	public GameObject iapPanel;
	public UIButton buyBySmsBT;
	
	private IAPConfig iapConfig;
	private PlayerProfile playerProfile;
	
	public GameObject buyByRubyPanel;
	public GameObject bbrPasswordPanel;
	public UILabel bbrPasswordLB;
	public string bbrPasswordStr;
	public UIInput bbrPasswordIP;
	public GameObject bbrSuccessPanel;
	public UILabel bbrSuccessLB;
	public string bbrSuccessStr;
	
	public List<BuyBySmsToggleInfoScript> toggleInfoList = new List<BuyBySmsToggleInfoScript>();
	
	private BuyBySmsToggleInfoScript currentToggle;
	
	public string apiUrl = "http://www.api.example/gameAPI/chkRuby.do";
	
	public static IAPController Instance
	{
		get{ return instance;}
	}
	
	// Use this for initialization
	void Awake () 
	{
		instance = this;
	}
	
	// Use this for initialization
	void Start () 
	{
		iapConfig = (Local.GetConfig(typeof(IAPConfig)) as IAPConfig);
		if(toggleInfoList.Count>0){
			currentToggle = toggleInfoList[0];
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	
	public void Purchase(GameObject btObj)
	{
		if(!CloudControl.IsConnectingInternet){
			LostConnectPanelControl.Instance.OpenPopup();
			return;
		}
		IAPInfoScript infoScript = btObj.GetComponent<IAPInfoScript>();
		if(!idToIAPInfoDic.ContainsKey(infoScript.iapItem.Id)){
			idToIAPInfoDic.Add(infoScript.iapItem.Id, infoScript);
		}
		LobbyController.Instance.loadingPanel.SetActive(true);
		IAP.Purchase(infoScript.iapItem.Id, PurchaseCallback);
	}
	
	private void PurchaseCallback(bool success, string id)
	{
		LobbyController.Instance.loadingPanel.SetActive(false);
		if(success){
			SoundController.Instance.PlaySFX(SoundController.SFXType.BUYITEM);
			TopController.Instance.ShowPopup("Success");
			if(playerProfile==null){
				playerProfile = (Local.GetProfile(typeof(PlayerProfile)) as PlayerProfile);
			}
			// diamondAmount is the item title: its first character is dropped and the rest is
			// parsed as the count, so a title like x100 credits 100. The history gets the balance
			// from before the diamonds are added.
			CloudControl.Instance.SavePurchasedHistory(int.Parse(playerProfile.Diamond), int.Parse(idToIAPInfoDic[id].diamondAmount.Substring(1)), null);
			TopController.Instance.AddDiamond(idToIAPInfoDic[id].diamondAmount.Substring(1));
			NorriLix.Cloud.SaveProfile(null);
		}else{
			TopController.Instance.ShowPopup("Can't Buy Item");
		}
	}
	
	public void OpenIAPByRuby()
	{
		buyByRubyPanel.SetActive(true);
	}
	
	/// <summary>
	/// Only one toggle stays selected: the previous one is told to unselect before the new one is
	/// stored. Start preselects the first toggle when the list is not empty.
	/// </summary>
	public void SelectIAPRuby(BuyBySmsToggleInfoScript _toggle)
	{
		if(currentToggle!=null){
			currentToggle.UnSelected();
		}
		currentToggle = _toggle;
	}
	
	public void CloseIAPByRuby()
	{
		buyByRubyPanel.SetActive(false);
	}
	
	public void ShowPassword()
	{
		bbrPasswordPanel.SetActive(true);
		// The [ruby], [tel] and [sms] placeholders are replaced in turn from the current toggle.
		// currentToggle must already be set, which needs a non-empty toggleInfoList or an earlier
		// selection.
		bbrPasswordLB.text = bbrPasswordStr.Replace("[ruby]", currentToggle.ruby+string.Empty);
		bbrPasswordLB.text = bbrPasswordLB.text.Replace("[tel]", currentToggle.tel+string.Empty);
		bbrPasswordLB.text = bbrPasswordLB.text.Replace("[sms]", currentToggle.sms+string.Empty);
	}
	
	public void HidePassword()
	{
		bbrPasswordPanel.SetActive(false);
	}
	
	public void PurchaseBySMS()
	{
		// Empty input does nothing; any other input goes straight to the success step.
		if(string.IsNullOrEmpty(bbrPasswordIP.value)){
			return;
		}
		ShowBBRSuccess();
	}
	
	private IEnumerator CoroutinePurchaseBySMS() {
        byte[] rawData = GetBytes("");

        // Set the headers
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("User-Agent", "ZOOBADABOOAPI");
		headers.Add("Content-Type", "application/xml; charset=UTF-8");
		headers.Add("Authorization", "YOUR_API_AUTHORIZATION");
		headers.Add("Connection", "Close");

        // Specify parameters
        string code = bbrPasswordIP.value;
        string simserial = string.Empty;
        string imei = string.Empty;
        WWW www = new WWW(apiUrl+"?code="+code+"&simserial="+simserial+"&imei="+imei, rawData, headers);

        // Wait for API response
        yield return www;

        // Print the raw text received
        Debug.Log("Result = " + www.text);
    }
	
	private static byte[] GetBytes(string str)
    {
        byte[] bytes = new byte[str.Length * sizeof(char)];
        System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
        return bytes;
    }
	
	/// <summary>
	/// Closes both panels, credits the current toggle's ruby count as diamonds, saves the profile
	/// and shows the success panel.
	/// </summary>
	private void ShowBBRSuccess()
	{
		HidePassword();
		CloseIAPByRuby();
		TopController.Instance.AddDiamond(currentToggle.ruby+string.Empty);
		NorriLix.Cloud.SaveProfile(null);
		bbrSuccessPanel.SetActive(true);
	}
	
	public void CloseBBRSuccess()
	{
		bbrSuccessPanel.SetActive(false);
	}
}
