/*
 * Shows a popup when the credit check reports coins. On Start it asks CreditManager for pending
 * credit; for a positive count it adds that as money, saves the profile to the cloud and moves the
 * panel into view.
 */
using UnityEngine;
using NorriLix;

public class GotCreditPopupManager : MonoBehaviour {

	private static GotCreditPopupManager instance;
	
	public GameObject panel;
	public UILabel detailLB;
	
	public static GotCreditPopupManager Instance
	{
		get{ return instance;}
	}
	
	void Awake()
	{
		instance = this;
	}
	
	// Use this for initialization
	void Start () 
	{
		CreditManager.Instance.CheckGetCredit(CheckGetCreditCallback);
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	
	private void CheckGetCreditCallback(bool _succeed, int _cnt)
	{
		Debug.Log("CheckGetCreditCallback: "+_cnt);
		if(_cnt>0){
			TopController.Instance.AddMoney(_cnt+string.Empty);
			NorriLix.Cloud.SaveProfile(null);
			detailLB.text = "You got "+_cnt+" coin.";
			Open();
		}
	}
	
	public void Open()
	{
		panel.transform.localPosition = Vector3.zero;
	}
	
	public void Close()
	{
		// The panel is hidden by shifting it far off-screen rather than deactivating it; Open
		// moves it back to the origin.
		panel.transform.localPosition = Vector3.up*1000000;
	}
}
