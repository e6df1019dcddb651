// Stand-in for the Facebook Graph service: the user, friends and pending requests of stubs/facebook.json,
// sign-in without a dialog, feeds and app requests recorded and printed a line each, and profile pictures on
// WWW host "graph.facebook.example".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.MiniJSON;
using UnityEngine;

namespace Facebook
{
	public static class FacebookService
	{
		public static bool CancelDialogs;	// tests: the player cancels the Feed and request dialogs
		public static readonly List<Dictionary<string, object>> Feeds = new List<Dictionary<string, object>>();
		public static readonly List<Dictionary<string, object>> AppRequests = new List<Dictionary<string, object>>();
		public static List<Dictionary<string, object>> PendingRequests;	// requests to the user, until deleted

		private static Dictionary<string, object> user;
		private static List<Dictionary<string, object>> friends;
		private static bool loggedIn;
		private static int nextId;

		public static void Reset()
		{
			Dictionary<string, object> _data = (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "stubs", "facebook.json")));
			user = (Dictionary<string, object>)_data["user"];
			friends = ((List<object>)_data["friends"]).Cast<Dictionary<string, object>>().ToList();
			PendingRequests = ((List<object>)_data["apprequests"]).Cast<Dictionary<string, object>>().ToList();
			Feeds.Clear();
			AppRequests.Clear();
			CancelDialogs = false;
			loggedIn = false;
			nextId = 1;
			WWW.Hosts["graph.facebook.example"] = Picture;
		}

		internal static FBResult Login()
		{
			if (!Device.Connected)
			{
				return new FBResult(string.Empty, "Network error");
			}
			loggedIn = true;
			// Sign-in succeeds whenever the device is connected and always hands back the same
			// fixed token; the Facebook login instead shows a dialog the player may cancel or
			// refuse.
			return Answer(new Dictionary<string, object> { { "user_id", user["id"] }, { "access_token", "stand-in-token" } });
		}

		internal static void Logout()
		{
			loggedIn = false;
		}

		internal static FBResult Api(string query, HttpMethod method)
		{
			// Everything after '?' is dropped, so fields and other query parameters change nothing
			// here, unlike the Graph API. Only GET /me, /me/friends and /me/apprequests and DELETE
			// of a pending request are answered. Any other path the Graph API would serve gets an
			// error.
			string _path = query.Split('?')[0];
			FBResult _refused = Refused(false);
			if (_refused != null)
			{
				return _refused;
			}
			if (method == HttpMethod.GET && _path == "/me")
			{
				return Answer(user);
			}
			if (method == HttpMethod.GET && (_path == "/me/friends" || _path == "/me/apprequests"))
			{
				return Answer(new Dictionary<string, object> { { "data", _path == "/me/friends" ? friends : PendingRequests } });
			}
			if (method == HttpMethod.DELETE && PendingRequests.RemoveAll(r => "/" + r["id"] == _path) > 0)
			{
				return Answer(new Dictionary<string, object> { { "success", true } });
			}
			return new FBResult(string.Empty, "(#803) Unknown path: " + method + " " + _path);
		}

		internal static FBResult AppRequest(string message, string[] to, string data, string title)
		{
			FBResult _refused = Refused(true);
			if (_refused != null)
			{
				return _refused;
			}
			List<string> _to = to != null ? to.ToList() : friends.Select(f => (string)f["id"]).ToList();
			string _id = (nextId++).ToString();
			AppRequests.Add(new Dictionary<string, object> { { "request", _id }, { "to", _to }, { "message", message }, { "data", data }, { "title", title } });
			Debug.Log("Facebook app request to " + string.Join(", ", _to) + ": \"" + title + "\" \"" + message + "\" (" + data + ")");
			return Answer(new Dictionary<string, object> { { "request", _id }, { "to", _to } });
		}

		internal static FBResult Feed(string to, string link, string name, string caption, string description, string picture)
		{
			FBResult _refused = Refused(true);
			if (_refused != null)
			{
				return _refused;
			}
			Feeds.Add(new Dictionary<string, object> { { "to", string.IsNullOrEmpty(to) ? user["id"] : to }, { "link", link }, { "name", name },
				{ "caption", caption }, { "description", description }, { "picture", picture } });
			Debug.Log("Facebook feed to " + Feeds.Last()["to"] + ": \"" + name + "\" \"" + caption + "\" \"" + description + "\"");
			return Answer(new Dictionary<string, object> { { "id", user["id"] + "_" + nextId++ } });
		}

		// An error without connection or sign-in; a dialog the player cancels answers "cancelled".
		private static FBResult Refused(bool dialog)
		{
			string _error = !Device.Connected ? "Network error" : !loggedIn ? "OAuthException: An active access token must be used" : null;
			if (_error != null)
			{
				return new FBResult(string.Empty, _error);
			}
			return dialog && CancelDialogs ? Answer(new Dictionary<string, object> { { "cancelled", true } }) : null;
		}

		private static FBResult Answer(object answer)
		{
			return new FBResult(Json.Serialize(answer), null);
		}

		// "/<id>/picture" answers a (blank) picture for any user id.
		private static string Picture(WWWRequest request)
		{
			string[] _segments = new Uri(request.url).AbsolutePath.Trim('/').Split('/');
			if (_segments.Length != 2 || _segments[1] != "picture" || !_segments[0].All(char.IsLetterOrDigit))
			{
				throw new Exception("404 Not Found");
			}
			return string.Empty;
		}
	}
}
