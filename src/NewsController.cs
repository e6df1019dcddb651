// The lobby's news page.
using UnityEngine;

public class NewsController : MonoBehaviour
{
	private static NewsController instance;
	public static NewsController Instance { get { return instance; } }

	public GameObject newsPanel;

	void Awake()
	{
		instance = this;
	}

	public void OpenNews()
	{
		LobbyController.Instance.currentPage = PageType.News;
		newsPanel.SetActive(true);
		UIAnimationController.Instance.ScaleInPopup(newsPanel);
	}

	public void CloseNews()
	{
		LobbyController.Instance.currentPage = PageType.Main;
		UIAnimationController.Instance.ScaleOutPopup(newsPanel);
		Invoke("HideNews", UIAnimationController.Instance.ScaleDuration + 0.1f);
	}

	private void HideNews()
	{
		newsPanel.SetActive(false);
	}
}
