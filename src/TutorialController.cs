/*
 * Shows a paged tutorial from the locally stored tutorial config. Opening resets to the first
 * page, and next and previous step the page index. Each change refreshes the text and picture and
 * shows only the buttons that lead to an existing page.
 */
using UnityEngine;

public class TutorialController : MonoBehaviour
{
    private static TutorialController instance;
    public static TutorialController Instance { get { return instance; } }

    public GameObject tutorialPanel;

    public UILabel textLB;
    public UISprite picSpr;
    public UIButton nextBT;
    public UIButton prevBT;

    private NorriLix.TutorialConfig tutorConfig;
    /// <summary>
    /// Index into tutorConfig.tutorDataList; it stays in range only because CheckButton hides the
    /// buttons at either end.
    /// </summary>
    private int page = 0;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        tutorialPanel.SetActive(true);
        // Kept active but parked 2000000 units up until OpenTutorial moves it to the centre.
        tutorialPanel.transform.localPosition = Vector3.up * 2000000;
        tutorConfig = NorriLix.Local.GetConfig(typeof(NorriLix.TutorialConfig)) as NorriLix.TutorialConfig;
    }

    void Update()
    {
    }

    public void OpenTutorial()
    {
        tutorialPanel.transform.localPosition = Vector3.zero;
        LobbyController.Instance.currentPage = PageType.Tutorial;
        UIAnimationController.Instance.ScaleInPopup(tutorialPanel);
        page = 0;
        ShowPage();
        CheckButton();
    }

    public void CloseTutorial()
    {
        LobbyController.Instance.currentPage = PageType.Main;
        UIAnimationController.Instance.ScaleOutPopup(tutorialPanel);
        // Parking waits ScaleDuration + 0.1 s so the scale-out finishes first.
        Invoke("HideTutorial", UIAnimationController.Instance.ScaleDuration + 0.1f);
    }

    private void HideTutorial()
    {
        tutorialPanel.transform.localPosition = Vector3.up * 2000000;
    }

    public void NextTutorial()
    {
        ++page;
        ShowPage();
        CheckButton();
    }

    public void PrevTutorial()
    {
        --page;
        ShowPage();
        CheckButton();
    }

    private void CheckButton()
    {
        if (page == 0)
        {
            prevBT.gameObject.SetActive(false);
        }
        else
        {
            prevBT.gameObject.SetActive(true);
        }

        // With 3 pages, page 2 hides Next; with a single page both buttons are hidden.
        if (page == tutorConfig.tutorDataList.Count - 1)
        {
            nextBT.gameObject.SetActive(false);
        }
        else
        {
            nextBT.gameObject.SetActive(true);
        }
    }

    private void ShowPage()
    {
        textLB.text = tutorConfig.tutorDataList[page].text;
        picSpr.spriteName = tutorConfig.tutorDataList[page].pictureID;
    }
}
