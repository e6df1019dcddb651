/*
 * Builds the offerwall list: Start asks CreditManager for offers, and the callback adds one row
 * per entry under the grid and repositions it.
 */
using UnityEngine;
using NorriLix;

public class OfferwallUIManager : MonoBehaviour {
	
	private static OfferwallUIManager instance;


	public GameObject offerwallPF;
	public GameObject panel;
	public UIGrid grid;
	public UIScrollView scrollView;

	public static OfferwallUIManager Instance{
		get { return instance; }
	}

	// Use this for initialization
	void Awake () {
		instance = this;
	}
	
	void Start(){
		CreditManager.Instance.GetOfferwall(GetOfferwallCallback);
	}
	
	void GetOfferwallCallback () {
		
		// An empty list leaves the grid untouched.
		if(CreditManager.Instance.offerwallDataList.Count > 0) {
			
			foreach(OfferwallData offerData in CreditManager.Instance.offerwallDataList) {
				GameObject objSlot = NGUITools.AddChild(grid.gameObject, offerwallPF);
				OfferwallInfoScript offerInfoScript = objSlot.GetComponent<OfferwallInfoScript>();
				offerInfoScript.SetData(offerData, scrollView);
			}
			
			grid.repositionNow = true;
		}
	}
	
	public void Open(){
		panel.transform.localPosition = Vector3.zero;
	}
	
	public void Close() {
		// Closing moves the panel far off screen instead of deactivating it, so Open only has to
		// move it back.
		panel.transform.localPosition = Vector3.up * 400000;
	}
	
}
