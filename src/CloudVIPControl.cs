/*
 * Keeps the player's VIP state on Parse. The single instance is set in Awake and runs coroutines
 * that poll each Parse task once per frame until it completes. Those coroutines send Social.UserID
 * to the addVIP cloud function or query the VIP class for that id. CheckGetVIPTime judges each VIP
 * row first by its EndDate against MissionController.Instance.DateTime, then by asking an HTTP
 * check service about its phone number, writing a changed active flag back. The service answers in
 * XML read by CheckStringToXml, and CheckShowTelBT reads the App row's showVIPTelBT flag.
 */
using UnityEngine;
using System.Collections;

using Parse;
using Facebook.MiniJSON;
using System;
using System.Collections.Generic;
using NorriLix;
using System.Xml;
using System.Linq;
using System.Net;
using Social = NorriLix.Social;

/// <summary>
/// For News
/// </summary>
public class NewsData
{
	/// <summary>
	/// NewsController copies this text and picture into one row's UILabel and UITexture.
	/// </summary>
	public string text;
	public Texture2D texture2D;

	public NewsData() { }

	public void SetPicture(Texture2D _texture)
	{
		texture2D = _texture;
	}
}

/// <summary>
/// For VIP
/// </summary>
public class CloudVIPControl : MonoBehaviour
{
	/// <summary>
	/// The DateTime is the local end date when the end date decides, and null when the phone check
	/// or a failure decides.
	/// </summary>
	public delegate void VIPCallback(bool _active, DateTime? _dateTime);

	private static CloudVIPControl instance;

	void Awake()
	{
		// The last CloudVIPControl to wake becomes Instance.
		instance = this;
	}

	public static CloudVIPControl Instance
	{
		get { return instance; }
	}

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}

	/// <summary>
	/// Check
	/// </summary>
	public bool IsVip(ParseObject _parseObj)
	{
		// A row with neither key is not VIP. A true active flag wins without any date check;
		// otherwise EndDate decides, and only a date earlier than now fails. For example, active
		// false with EndDate tomorrow gives true.
		if (!_parseObj.ContainsKey("active") && !_parseObj.ContainsKey("EndDate"))
		{
			return false;
		}

		bool _active = false;
		if (_parseObj.ContainsKey("active"))
		{
			_active = _parseObj.Get<bool>("active");
		}

		if (!_active && _parseObj.ContainsKey("EndDate"))
		{
			DateTime _endDate = _parseObj.Get<DateTime>("EndDate");
			_endDate = _endDate.ToLocalTime();

			if (_endDate < MissionController.Instance.DateTime.ToLocalTime())
			{
				_active = false;
			}
			else
			{
				_active = true;
			}
		}

		return _active;
	}

	/// <summary>
	/// check and add tel
	/// </summary>
	public void AddTel(string tel, Cloud.CloudSuccessCallback callback = null)
	{
		StartCoroutine(ParseCheckTel(tel, callback));
	}

	/// <summary>
	/// add vip
	/// </summary>
	public void AddVIP(int day, Cloud.CloudCallback callback = null)
	{
		// An empty tel is passed, so ParseAddVip sends only uid and day.
		StartCoroutine(ParseAddVip(day, string.Empty, callback));
	}

	/// <summary>
	/// add vip
	/// </summary>
	private IEnumerator ParseAddVip(int day = 0, string tel = "", Cloud.CloudCallback callback = null)
	{
		Dictionary<string, object> _data = new Dictionary<string, object>();
		_data.Add("uid", Social.UserID);

		// day is sent only when positive, and tel only when non-empty.
		if (day > 0)
		{
			_data.Add("day", day);
		}

		if (!string.IsNullOrEmpty(tel))
		{
			_data.Add("tel", tel);
		}

		// The cloud result is never read. The callback runs once the task completes, whether or
		// not it faulted.
		var _task = ParseCloud.CallFunctionAsync<string>("addVIP", _data);
		while (!_task.IsCompleted)
		{
			yield return null;
		}
		Debug.Log("IsCompleted");

		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// check and add tel
	/// </summary>
	private IEnumerator ParseCheckTel(string tel, Cloud.CloudSuccessCallback callback)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["User-Agent"] = "vipcheckclient";
		headers["Authorization"] = "<AUTHORIZATION_TOKEN>";

		WWW w = new WWW("http://www.vip-service.example/api/checkVIP.do?tel=" + tel, null, headers);
		yield return w;

		bool _active = false;

		if (w.error == null)
		{
			_active = CheckStringToXml(w.text);
		}
		else
		{
			Debug.Log("err: " + w.error);
		}

		// Only a number the service reports active is sent to addVIP with active true. An HTTP
		// error or an inactive answer just reports false to the callback.
		if (_active)
		{
			Dictionary<string, object> _data = new Dictionary<string, object>();
			_data.Add("uid", Social.UserID);
			_data.Add("tel", tel);
			_data.Add("active", _active);

			var _task = ParseCloud.CallFunctionAsync<string>("addVIP", _data);
			while (!_task.IsCompleted)
			{
				yield return null;
			}
		}

		Debug.Log("IsCompleted");

		if (callback != null)
		{
			callback(_active);
		}
	}

	/// <summary>
	/// check end date when player join game
	/// </summary>
	public void CheckGetVIPTime(VIPCallback callback)
	{
		Debug.Log("CheckGetVIPTime");
		StartCoroutine(ParseCheckGetVIPTime(callback));
	}

	private IEnumerator ParseCheckGetVIPTime(VIPCallback callback)
	{
		Debug.Log("ParseCheckGetVIPTime");
		IEnumerable<ParseObject> parseObjectList = null;

		ParseQuery<ParseObject> query = ParseObject.GetQuery("VIP")
			.WhereEqualTo("uid", Social.UserID);

		var _task = query.FindAsync();
		while (!_task.IsCompleted)
		{
			yield return null;
		}

		// A fault with ObjectNotFound falls through with a null list and ends in callback(false,
		// null); any other fault reports false at once.
		if (_task.IsFaulted)
		{
			ParseException _parseEx = _task.Exception.InnerExceptions[0] as ParseException;
			if (_parseEx.Code != ParseException.ErrorCode.ObjectNotFound)
			{
				if (callback != null)
				{
					callback(false, null);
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
			// Rows are checked in the order the query returned them, and the first that passes
			// ends the coroutine.
			foreach (ParseObject _parseObject in parseObjectList)
			{
				bool _active = false;

				// Date Time Check
				if (_parseObject.ContainsKey("EndDate"))
				{
					DateTime _endDate = _parseObject.Get<DateTime>("EndDate");
					_endDate = _endDate.ToLocalTime();

					// A future end date answers true with that date, without checking the phone.
					if (MissionController.Instance.DateTime.ToLocalTime() < _endDate)
					{
						callback(true, _endDate);
						yield break;
					}
				}

				// Telephone Check
				if (_parseObject.ContainsKey("tel"))
				{
					string _tel = _parseObject.Get<string>("tel");

					Dictionary<string, string> headers = new Dictionary<string, string>();
					headers["User-Agent"] = "vipcheckclient";
					headers["Authorization"] = "<AUTHORIZATION_TOKEN>";

					WWW w = new WWW("http://www.vip-service.example/api/checkVIP.do?tel=" + _tel, null, headers);
					yield return w;

					if (w.error == null)
					{
						_active = CheckStringToXml(w.text);

						// change it if check is different
						if (!_parseObject.ContainsKey("active") || _parseObject.Get<bool>("active") != _active)
						{
							_parseObject["active"] = _active;
							_parseObject.SaveAsync();
						}
					}
					else
					{
						Debug.Log("err: " + w.error);
					}

					// if true, break;
					if (_active)
					{
						callback(true, null);
						yield break;
					}
				}
			}
		}

		callback(false, null);
	}

	private bool CheckStringToXml(string _xml)
	{
		XmlDocument xmldoc = new XmlDocument();
		// With XmlResolver null, no external resources are fetched while parsing.
		xmldoc.XmlResolver = null;
		xmldoc.LoadXml(_xml);

		Debug.Log(xmldoc.GetElementsByTagName("active"));

		// Only the first active element counts, and its text must be exactly "true"; any other
		// text, or no such element, gives false.
		foreach (XmlNode _node in xmldoc.GetElementsByTagName("active"))
		{
			if (_node.InnerText == "true")
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		return false;
	}

	/// <summary>
	/// ต้องโชว์ ApplyTel ไหม
	/// </summary>
	public void CheckShowTelBT(Cloud.CloudSuccessCallback callback)
	{
		StartCoroutine(ParseCheckShowTelBT(callback));
	}

	private IEnumerator ParseCheckShowTelBT(Cloud.CloudSuccessCallback callback)
	{
		ParseQuery<ParseObject> query = ParseObject.GetQuery("App");

		var _task = query.FirstAsync();
		while (!_task.IsCompleted)
		{
			yield return null;
		}
		// No App row (the query faults) shows the phone-number route.
		ParseObject parseObject = _task.IsFaulted ? null : _task.Result;

		// A row without the flag shows the button; only showVIPTelBT set to false hides it.
		if (parseObject != null)
		{
			if (parseObject.ContainsKey("showVIPTelBT"))
			{
				if (callback != null)
				{
					callback(parseObject.Get<bool>("showVIPTelBT"));
				}
			}
			else
			{
				if (callback != null)
				{
					callback(true);
				}
			}
		}
		else
		{
			if (callback != null)
			{
				callback(true);
			}
		}
	}
}
