/*
 * A singleton that makes a panel pulse. OpenFlash shows the panel at zero alpha and starts a loop
 * that fades it to 1 over 0.2 s and back to 0 over 0.5 s, repeating every 1.2 s until CloseFlash
 * hides it.
 */
using UnityEngine;
using System.Collections;

using NorriLix;

public class FlashAnimation : MonoBehaviour
{
	private static FlashAnimation instance;

	public GameObject flashPanelObj;
	public UIPanel flashPanel;

	private bool isOpen;

	void Awake()
	{
		instance = this;
	}

	public static FlashAnimation Instance 
	{
		get { return instance; }
	}

	void Start()
	{
	}

	void LateUpdate()
	{
	}

	public void OpenFlash()
	{
		// Repeated calls while the panel is open return here, so a second loop is never started.
		if (isOpen) return;

		isOpen = true;
		flashPanel.alpha = 0f;
		flashPanelObj.SetActive(true);

		// Started by name so that CloseFlash can stop it with StopCoroutine using the same name.
		StartCoroutine("FlashAnimate");
	}

	public void CloseFlash()
	{
		if (!isOpen) return;

		isOpen = false;
		StopCoroutine("FlashAnimate");
		flashPanelObj.SetActive(false);
	}

	private IEnumerator FlashAnimate()
	{
		while (isOpen)
		{
			TweenAlpha.Begin(flashPanelObj, 0.2f, 1f);
			yield return new WaitForSeconds(0.6f);
			TweenAlpha.Begin(flashPanelObj, 0.5f, 0f);
			yield return new WaitForSeconds(0.6f);
		}
	}
}
