/*
 * Drives the title screen. It shows either the play button or the login choices depending on a
 * stored "Connected" flag, disables every entry button on a rooted device, and starts a Facebook
 * or guest login. A successful login fetches the weekly high score and loads the cloud profile. A
 * loaded profile fades the scene out and loads the Lobby level, while a failure reopens the
 * lost-connection popup. isInternetConnect remembers an offline state it has seen, so settings and
 * missions are reloaded once connectivity returns, on the next start attempt or on app resume.
 */
using UnityEngine;
using System.Collections;

public class TitleController : MonoBehaviour
{

    public GameObject blockPanel;
    public GameObject blackPanel;
    public GameObject leafFX;

    public GameObject loadingPanel;

    public GameObject playBTObj;
    public GameObject startConnectGroup;
    public UIButton playBT;
    public UIButton logInFacebookBT;
    public UIButton guestBT;

    public GameObject rootPanel;

    private bool isInternetConnect = true;

    void Awake()
    {
        // Ends any earlier social session before this screen offers a login.
        NorriLix.Social.Logout();
    }

    void Start()
    {
        // The flag is only written after a non-guest login succeeds, so returning players see the
        // single play button.
        if (PlayerPrefs.HasKey("Connected"))
        {
            startConnectGroup.SetActive(false);
        }
        else
        {
            playBTObj.SetActive(false);
        }
        
        PlayerDataManager.Instance.ClearData();

        isInternetConnect = CloudControl.IsConnectingInternet;

        // Asks a native Android helper whether the device is rooted; if it is, all three entry
        // buttons are disabled and the root panel is shown.
        AndroidJavaClass rootUtil = new AndroidJavaClass("th.co.dralano.norrilix.RootUtil");
        bool result = rootUtil.CallStatic<bool>("isDeviceRooted");
        if (result)
        {
            playBT.isEnabled = false;
            logInFacebookBT.isEnabled = false;
            guestBT.isEnabled = false;
            rootPanel.SetActive(true);
        }

        SoundController.Instance.PlayBGM(SoundController.BGMType.NONEGAMEPLAY);
        UIAnimationController.Instance.FadeInScene(blackPanel);
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

    public void StartGame()
    {
        if (!CloudControl.IsConnectingInternet)
        {
            isInternetConnect = false;
            LostConnectPanelControl.Instance.OpenPopup();
            return;
        }

        // Reached only when the device is online now but an earlier check failed, so settings and
        // missions load before the login goes ahead.
        if (!isInternetConnect)
        {
            isInternetConnect = true;
            LoadInternetConnect();
        }

        NorriLix.Local.LoadProfile();
        NorriLix.Social.SelectNetwork(NorriLix.Social.SocialNetwork.Facebook);
        
        // blockPanel is hidden again by the callbacks when they fail; on success it stays up while
        // the scene changes.
        blockPanel.SetActive(true);
        NorriLix.Social.Login(LoginCallback);
    }

    public void StartGameFromGuest()
    {
        if (!CloudControl.IsConnectingInternet)
        {
            isInternetConnect = false;
            LostConnectPanelControl.Instance.OpenPopup();
            return;
        }

        if (!isInternetConnect)
        {
            isInternetConnect = true;
            LoadInternetConnect();
        }

        NorriLix.Social.SelectNetwork(NorriLix.Social.SocialNetwork.Private);
        
        blockPanel.SetActive(true);
        NorriLix.Social.Login(LoginCallback);
    }

    private void LoadInternetConnect()
    {
        CloudControl.Instance.LoadSetting();
        MissionController.Instance.LoadAll();
    }

    private void LoginCallback(bool success)
    {
        // A reported success with an empty user ID is still handled as a failed login.
        if (success && !string.IsNullOrEmpty(NorriLix.Social.UserID))
        {
            // Guest (Private) logins skip the stored flag and the VIP check.
            if (NorriLix.Social.Network != NorriLix.Social.SocialNetwork.Private)
            {
                if (!PlayerPrefs.HasKey("Connected"))
                {
                    PlayerPrefs.SetInt("Connected", 1);
                }
                VIPManager.Instance.CheckAndSetVIP(null);
            }
            CloudControl.Instance.GetWeeklyHighScore();
            NorriLix.Cloud.LoadProfile(LoadProfileCallback);
        }
        else
        {
            blockPanel.SetActive(false);

            LostConnectPanelControl.Instance.OpenPopup();

            Debug.Log("Can't Login");
        }
    }

    private void LoadProfileCallback(bool success)
    {
        Debug.Log("LoadProfileCallback: " + success);
        System.DateTime date = MissionController.Instance.DateTime.ToLocalTime();
        // When the mission clock's local date falls on the single day checked here and the profile
        // load failed, 10000 is added to the local profile's money and a cloud save is requested.
        if (date.Year == 2558 || date.Year == 2015)
        {
            if (date.Month == 4 && date.Day == 20 && !success)
            {
                NorriLix.PlayerProfile profile = NorriLix.Local.GetProfile(typeof(NorriLix.PlayerProfile)) as NorriLix.PlayerProfile;
                int num = int.Parse(profile.Money) + 10000;
                profile.Money = num + string.Empty;
                NorriLix.Cloud.SaveProfile(null);
            }
        }
		
        if (success)
        {
            UIAnimationController.Instance.FadeOutScene(blackPanel);
            StartCoroutine(WaitAnimation());

            PlayerDataManager.Instance.GetData();
            
        }
        else
        {
            blockPanel.SetActive(false);
            // Both branches open the same popup; the offline branch also marks the lost connection
            // so that data is reloaded later.
            if (!CloudControl.IsConnectingInternet)
            {
                isInternetConnect = false;
                LostConnectPanelControl.Instance.OpenPopup();
                return;
            }
            LostConnectPanelControl.Instance.OpenPopup();
        }
    }

    private IEnumerator WaitAnimation()
    {
        // Hides the leaf effect and lets the fade run for 0.5 s. It then moves the loading panel
        // to the centre and loads Lobby after another 0.1 s.
        leafFX.SetActive(false);
        yield return new WaitForSeconds(0.5f);

        loadingPanel.transform.localPosition = Vector3.zero;
        yield return new WaitForSeconds(0.1f);
        Application.LoadLevel("Lobby");
    }

    public void CloseRootPanel()
    {
        rootPanel.SetActive(false);
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // On resume (pauseStatus false), a connection regained while away triggers the deferred
        // reload.
        if (!pauseStatus)
        {
            if (!isInternetConnect)
            {
                if (CloudControl.IsConnectingInternet)
                {
                    isInternetConnect = true;
                    LoadInternetConnect();
                }
            }
        }
    }
}
