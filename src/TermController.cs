using UnityEngine;

public class TermController : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	
	
	public void GoToTitle(){
		// Loads the scene named "Title" by name, so that scene must be in the build settings.
		Application.LoadLevel("Title");
	}
}
