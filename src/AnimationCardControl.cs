/*
 * Shows one face of a card at a time, either an idle sprite or one of three sprite animations, and
 * records which one in currentStatus. ChangeAnimation is the only path that switches faces.
 * RandomTimeToWorry schedules ShowWorry three seconds later with Invoke, and StopInvoke cancels
 * that pending call whenever the face changes or HideAllAnimation turns everything off.
 */
using UnityEngine;

using NorriLix;

public enum CardAnimationType
{
	IDLE, HAPPY, SAD, WORRY, HIDE
}

public class AnimationCardControl : MonoBehaviour
{
	public UISprite idle;
	public UISpriteAnimation happy;
	public UISpriteAnimation sad;
	public UISpriteAnimation worry;

	/// <summary>
	/// Starts at HIDE, and HideAllAnimation resets it to HIDE, so the next ChangeAnimation call is
	/// never skipped by the same-state check, whatever type it asks for.
	/// </summary>
	private CardAnimationType currentStatus = CardAnimationType.HIDE;

	/// <summary>
	/// While true, every ChangeAnimation request is ignored, including one from a pending
	/// ShowWorry; HideAllAnimation does not check this flag.
	/// </summary>
	private bool blockShowAnimation;

	public CardAnimationType CurrentStatus
	{
		get { return currentStatus; }
	}

	public bool BlockShowAnimation
	{
		get { return blockShowAnimation; }
		set { blockShowAnimation = value; }
	}

	// Use this for initialization
	void Start()
	{

	}

	void Update()
	{

	}

	public void ChangeAnimation(CardAnimationType animType)
	{
		if (blockShowAnimation) return;

		// Asking for the face already shown does nothing, so a playing animation is not restarted
		// and a pending worry is not cancelled.
		if (currentStatus == animType) return;

		StopInvoke();

		
		if (animType != CardAnimationType.IDLE && idle != null)
		{
			idle.gameObject.SetActive(false);
		}

		if (animType != CardAnimationType.HAPPY && happy != null)
		{
			happy.gameObject.SetActive(false);
		}

		if (animType != CardAnimationType.SAD && sad != null)
		{
			sad.gameObject.SetActive(false);
		}

		if (animType != CardAnimationType.WORRY && worry != null)
		{
			worry.gameObject.SetActive(false);
		}

		switch (animType)
		{
			case CardAnimationType.IDLE:
				if (idle != null)
				{
					idle.gameObject.SetActive(true);
				}
				break;
			case CardAnimationType.HAPPY:
				if (happy != null)
				{
					happy.gameObject.SetActive(true);
					happy.ResetToBeginning();
				}
				else
				{
					// When the requested animation is not assigned, the idle sprite is shown in
					// its place, while currentStatus still records the requested type.
					idle.gameObject.SetActive(true);
				}
				break;
			case CardAnimationType.SAD:
				if (sad != null)
				{
					sad.gameObject.SetActive(true);
					sad.ResetToBeginning();
				}
				else
				{
					idle.gameObject.SetActive(true);
				}
				break;
			case CardAnimationType.WORRY:
				if (worry != null)
				{
					worry.gameObject.SetActive(true);
					worry.ResetToBeginning();
				}
				else
				{
					idle.gameObject.SetActive(true);
				}
				break;
		}

		currentStatus = animType;
	}

	public void StopWorry()
	{
		StopInvoke();
		ChangeAnimation(CardAnimationType.IDLE);
	}

	public void RandomTimeToWorry()
	{
		if (GamePlayController.Instance.IsGameOver) return;

		// ShowWorry runs after three seconds unless StopInvoke cancels it first; it checks for
		// game over again because the game can end during the wait.
		Invoke("ShowWorry", 3f);
	}

	private void ShowWorry()
	{
		if (GamePlayController.Instance.IsGameOver) return;

		ChangeAnimation(CardAnimationType.WORRY);
	}

	private void HideWorry()
	{
		ChangeAnimation(CardAnimationType.IDLE);
		RandomTimeToWorry();
	}

	private void StopInvoke()
	{
		if (IsInvoking("ShowWorry"))
		{
			CancelInvoke("ShowWorry");
		}

		if (IsInvoking("HideWorry"))
		{
			CancelInvoke("HideWorry");
		}
	}

	public void HideAllAnimation()
	{
		StopInvoke();
		currentStatus = CardAnimationType.HIDE;

		if (idle != null)
		{
			idle.gameObject.SetActive(false);
		}

		if (happy != null)
		{
			happy.gameObject.SetActive(false);
		}
		
		if (sad != null)
		{
			sad.gameObject.SetActive(false);
		}
		
		if (worry != null)
		{
			worry.gameObject.SetActive(false);
		}
	}
}
