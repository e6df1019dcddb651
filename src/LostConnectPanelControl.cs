/*
 * Shows a connection-lost popup through a static instance that Awake sets; closing the popup hides
 * it and then loads the Title scene, leaving the current one.
 */
using UnityEngine;

public class LostConnectPanelControl : MonoBehaviour {

	private static LostConnectPanelControl instance;
	
	public GameObject popupGObj;
	
	public static LostConnectPanelControl Instance{
		get { return instance; }
	}

	// Use this for initialization
	void Awake () {
	
		instance = this;
	}
	
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	
	public void OpenPopup() {
		popupGObj.SetActive(true);
	}
	
	public void ClosePopup() {
		popupGObj.SetActive(false);
		Application.LoadLevel("Title");
		
	}
}
