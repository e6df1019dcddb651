/*
 * Reads two Parse classes in coroutines and reports through callbacks. CheckGetCredit sums this
 * user's Credit rows still marked acceptStatus N, marks them Y, saves them all, and then passes
 * success and the sum. GetOfferwall rebuilds offerwallDataList from the active Offerwall rows and
 * requests each row's picture. Both wait on the Parse task frame by frame instead of blocking, and
 * an ObjectNotFound failure is handled like an empty result rather than an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using NorriLix;
using Parse;
using Social = NorriLix.Social;

public class CreditManager : MonoBehaviour 
{
	private static CreditManager instance;

	public List<OfferwallData> offerwallDataList = new List<OfferwallData>();

	void Awake()
	{
		instance = this;
	}

	public static CreditManager Instance 
	{
		get { return instance; }
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// ตรวจสอบคนเชิญ มีการใช้credit/เพิ่มcredit/ไหม
	/// </summary>
	public void CheckGetCredit(Social.SocialInviteSuccess callback)
	{
		Debug.Log("CheckGetCredit");
		StartCoroutine(ParseCheckGetCredit(callback));
	}

	private IEnumerator ParseCheckGetCredit(Social.SocialInviteSuccess callback)
	{
		Debug.Log("ParseCheckGetCredit");
		IEnumerable<ParseObject> parseObjectList = null;

		ParseQuery<ParseObject> query = ParseObject.GetQuery("Credit")
			.WhereEqualTo("uid", Social.UserID)
			.WhereEqualTo("acceptStatus", "N");

		var _task = query.FindAsync();
		// Yielding once per frame waits for the query without blocking, so the callback later runs
		// inside the coroutine on the main thread.
		while (!_task.IsCompleted)
		{
			yield return null;
		}

		if (_task.IsFaulted)
		{
			ParseException _parseEx = _task.Exception.InnerExceptions[0] as ParseException;
			// ObjectNotFound falls through with a null list and ends in the (false, 0) call at the
			// bottom; any other fault reports (false, 0) here.
			if (_parseEx.Code != ParseException.ErrorCode.ObjectNotFound)
			{
				if (callback != null)
				{
					callback(false, 0);
				}
				
				yield break;
			}
		}
		else
		{
			parseObjectList = _task.Result;
		}
		
		int _totalCredit = 0;
		if (parseObjectList != null)
		{
			foreach (ParseObject _parseObject in parseObjectList)
			{
				_totalCredit += _parseObject.Get<int>("credit");
				// Rows are flagged Y only in memory until SaveAllAsync succeeds. For example, rows
				// of 50 and 20 give (true, 70), and an empty result gives (true, 0).
				_parseObject["acceptStatus"] = "Y";
			}
			var _saveTask = parseObjectList.SaveAllAsync();
			while (!_saveTask.IsCompleted)
			{
				yield return null;
			}
			if (_saveTask.IsFaulted)
			{
				callback(false, 0);
				yield break;
			}
			
			callback(true, _totalCredit);
			yield break;
		}

		callback(false, 0);
	}

	public void GetOfferwall(Social.SocialCallback callback)
	{
		StartCoroutine(ParseGetOfferwall(callback));
	}

	private IEnumerator ParseGetOfferwall(Social.SocialCallback callback)
	{
		Debug.Log("ParseGetOfferwall");
		IEnumerable<ParseObject> parseObjectList = null;

		// Cleared before the query runs, so during the query and after a failure the list is
		// empty.
		offerwallDataList.Clear();

		ParseQuery<ParseObject> query = ParseObject.GetQuery("Offerwall");

		var _task = query.FindAsync();

		while (!_task.IsCompleted)
		{
			yield return null;
		}

		if (_task.IsFaulted)
		{
			ParseException _parseEx = _task.Exception.InnerExceptions[0] as ParseException;
			if (_parseEx.Code != ParseException.ErrorCode.ObjectNotFound)
			{
				if (callback != null)
				{
					callback();
				}
				
				yield break;
			}
		}
		else
		{
			parseObjectList = _task.Result;
		}
		
		if (parseObjectList != null)
		{
			foreach (ParseObject _parseObject in parseObjectList)
			{
				// Rows with no active field, or with active set to false, are left out.
				if (_parseObject.ContainsKey("active") && _parseObject.Get<bool>("active"))
				{
					OfferwallData _data = new OfferwallData();
					_data.name = _parseObject.Get<string>("title");
					_data.credit = _parseObject.Get<int>("credit");
					_data.url = _parseObject.Get<string>("url");

					if (_parseObject.ContainsKey("image"))
					{
						ParseFile imageFile = _parseObject.Get<ParseFile>("image");
						// The texture is filled in through SetPicture when GetPicture delivers it,
						// and stays null until then.
						CloudControl.Instance.GetPicture(imageFile.Url.AbsoluteUri, _data.SetPicture);
					}

					offerwallDataList.Add(_data);
				}
			}
		}
		
		if (callback != null)
		{
			callback();
		}
	}
}

/// <summary>
/// One active offer. Its texture is null when the row has no image or the picture has not arrived
/// yet.
/// </summary>
public class OfferwallData
{
	public Texture2D texture;
	public string name;
	public int credit;
	public string url;

	public OfferwallData() { }

	public void SetPicture(Texture2D _texture)
	{
		texture = _texture;
	}
}
