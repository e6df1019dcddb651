using UnityEngine;

/// <summary>
/// Startup router: after 4 seconds, the first launch goes to the Term scene and marks it as seen,
/// and later launches go to Title.
/// </summary>
public class InitController : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
       
        Invoke("NextScene", 4);
        
    }

    private void NextScene()
    {
        if (PlayerPrefs.HasKey("Term"))
        {
            Application.LoadLevel("Title");
        }
        else
        {
            // The key is set before loading, so Term is shown only once per install.
            PlayerPrefs.SetInt("Term",1);
            Application.LoadLevel("Term");
        }
    }

    // Update is called once per frame
    void Update () {
	
	}


}
