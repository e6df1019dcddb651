// The lobby's news page: today's news from the backend, one row each.
using UnityEngine;
using System.Collections.Generic;

public class NewsController : MonoBehaviour
{
	private static NewsController instance;
	public static NewsController Instance { get { return instance; } }

	public GameObject newsPanel;
	public GameObject newsPF;
	public UIGrid newsGrid;

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Marks the lobby page as News, shows and scales in the panel, then asks CloudControl for the
	/// news; rows appear when GetNewsCallback runs.
	/// </summary>
	public void OpenNews()
	{
		LobbyController.Instance.currentPage = PageType.News;
		newsPanel.SetActive(true);
		UIAnimationController.Instance.ScaleInPopup(newsPanel);
		CloudControl.Instance.GetNews(GetNewsCallback);
	}

	// A null list (the request failed) shows no rows.
	private void GetNewsCallback(List<NewsData> newsDataList)
	{
		// Old rows are removed before the null check, so a failed request leaves the grid empty.
		foreach (Transform row in newsGrid.transform)
		{
			Destroy(row.gameObject);
		}
		if (newsDataList == null) return;
		foreach (NewsData news in newsDataList)
		{
			GameObject row = NGUITools.AddChild(newsGrid.gameObject, newsPF);
			row.GetComponentInChildren<UILabel>().text = news.text;
			row.GetComponentInChildren<UITexture>().mainTexture = news.texture2D;
		}
		newsGrid.repositionNow = true;
	}

	public void CloseNews()
	{
		LobbyController.Instance.currentPage = PageType.Main;
		UIAnimationController.Instance.ScaleOutPopup(newsPanel);
		// The panel is deactivated 0.1 seconds after the scale-out's duration, so the animation
		// has time to finish first.
		Invoke("HideNews", UIAnimationController.Instance.ScaleDuration + 0.1f);
	}

	private void HideNews()
	{
		newsPanel.SetActive(false);
	}
}
