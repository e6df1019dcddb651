// The player's VIP state from the VIP row (CloudVIPControl): none, timed (counting down to the end date) or unlimited.
using UnityEngine;
using System;

public enum VIPType
{
	Nothing, ActiveLimitTime, ActiveUnLimitTime
}

public class VIPManager : MonoBehaviour
{
	public delegate void VIPManagerCallback();

	private static VIPManager instance;
	public static VIPManager Instance { get { return instance; } }

	public VIPType vipType = VIPType.Nothing;
	// Time left of a timed VIP, in whole seconds of server time.
	public TimeSpan currentTime;

	private DateTime endDate;
	private VIPManagerCallback checkCallback;
	private VIPManagerCallback endCallback;

	public bool IsVIPMode
	{
		get { return vipType != VIPType.Nothing; }
	}

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		instance = this;
	}

	void Update()
	{
		if (vipType != VIPType.ActiveLimitTime) return;

		currentTime = endDate - MissionController.Instance.DateTime.ToLocalTime();
		if (currentTime <= TimeSpan.Zero)
		{
			currentTime = TimeSpan.Zero;
			vipType = VIPType.Nothing;
			if (endCallback != null)
			{
				endCallback();
			}
		}
	}

	/// <summary>
	/// Asks the backend for the player's VIP row; callback (may be null) runs once vipType is set.
	/// </summary>
	public void CheckAndSetVIP(VIPManagerCallback callback)
	{
		checkCallback = callback;
		CloudVIPControl.Instance.CheckGetVIPTime(CheckGetVIPTimeCallback);
	}

	private void CheckGetVIPTimeCallback(bool _active, DateTime? _endDate)
	{
		if (!_active)
		{
			vipType = VIPType.Nothing;
		}
		else if (_endDate.HasValue)
		{
			// An end date in the future gives timed VIP.
			vipType = VIPType.ActiveLimitTime;
			endDate = _endDate.Value;
			currentTime = endDate - MissionController.Instance.DateTime.ToLocalTime();
		}
		else
		{
			// Active through the phone-number service, with no end date.
			vipType = VIPType.ActiveUnLimitTime;
		}

		if (checkCallback != null)
		{
			VIPManagerCallback _callback = checkCallback;
			checkCallback = null;
			_callback();
		}
	}

	// The lobby's VIP screen registers itself on every lobby start; the one of an earlier lobby is dropped.
	public void ResetAndAddEndCallback(VIPManagerCallback callback)
	{
		endCallback = callback;
	}
}
