// The lobby's setting page and the terms page opened from it.
using UnityEngine;

public class SettingController : MonoBehaviour
{
	private static SettingController instance;
	public static SettingController Instance { get { return instance; } }

	public GameObject settingPanel;
	public GameObject termPanel;

	void Awake()
	{
		instance = this;
	}

	public void OpenSetting()
	{
		LobbyController.Instance.currentPage = PageType.Setting;
		Open(settingPanel);
	}

	public void CloseSetting()
	{
		LobbyController.Instance.currentPage = PageType.Main;
		UIAnimationController.Instance.ScaleOutPopup(settingPanel);
		Invoke("HideSetting", UIAnimationController.Instance.ScaleDuration + 0.1f);
	}

	// The terms replace the setting page, so closing them goes back to the lobby.
	public void OpenTerm()
	{
		CloseSetting();
		LobbyController.Instance.currentPage = PageType.Term;
		Open(termPanel);
	}

	public void CloseTerm()
	{
		LobbyController.Instance.currentPage = PageType.Main;
		UIAnimationController.Instance.ScaleOutPopup(termPanel);
		Invoke("HideTerm", UIAnimationController.Instance.ScaleDuration + 0.1f);
	}

	private void Open(GameObject panel)
	{
		panel.SetActive(true);
		UIAnimationController.Instance.ScaleInPopup(panel);
	}

	private void HideSetting()
	{
		settingPanel.SetActive(false);
	}

	private void HideTerm()
	{
		termPanel.SetActive(false);
	}
}
