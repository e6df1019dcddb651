/*
 * Fills one offerwall row from an OfferwallData entry and opens its link; Update applies the
 * picture once the texture has arrived, once per SetData.
 */
using NorriLix;
using UnityEngine;

public class OfferwallInfoScript : MonoBehaviour {
	public UITexture texture;
	public UILabel nameLB;
	public UILabel creditLB;
	public UIDragScrollView dragScrollView;
	public OfferwallData data;
	private bool isShowPicture;
	
	public void SetData(OfferwallData _data, UIScrollView _scrollView) {
		data = _data;
		isShowPicture = false;
		nameLB.text = data.name; 
		creditLB.text = "Get "+ data.credit + " Coins.";
		dragScrollView.scrollView = _scrollView;
		
	}

	// Update is called once per frame
	void Update () {
		
		if(!isShowPicture && data != null && data.texture != null) {
			texture.mainTexture = data.texture;
			isShowPicture = true;
		}
	}
	
	public void OpenUrl(){
		// A fresh id replaces the [[clickid]] marker on every click; user id and credit are
		// appended.
		string url = data.url.Replace("[[clickid]]", GetGUID());
		Application.OpenURL(url + "&uid=" + NorriLix.Social.UserID + "&credit=" + data.credit );
	}
	
	
	private string GetGUID(){
		// The Guid text without its four hyphens is 32 hex digits, cut to 30.
		string guidStr = System.Guid.NewGuid().ToString();
		string[] guidArr = guidStr.Split('-');
		guidStr = string.Empty;
		foreach(string guidSlot in guidArr){
			guidStr += guidSlot;
		}
		if(guidStr.Length > 30){
			guidStr = guidStr.Substring(0, 30);
		} else if(guidStr.Length < 30) {
			guidStr += CloudControl.Instance.TimeStamp.ToString().Substring(0, 30-guidStr.Length);
		}
		
		return guidStr;
	}
}
