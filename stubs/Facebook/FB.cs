// Stand-in for the Facebook SDK (FB, FBResult, FacebookDelegate): FacebookService answers each call; as from the
// real service, API, AppRequest and Feed answers reach their callback on the next frame.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook
{
	public delegate void FacebookDelegate(FBResult result);

	public enum HttpMethod { GET, POST, DELETE }

	public class FBResult
	{
		public FBResult(string text, string error)
		{
			Text = text;
			Error = error;
		}

		public string Text { get; private set; }
		public string Error { get; private set; }
	}

	public static class FB
	{
		public static void Login(string scope, FacebookDelegate callback)
		{
			callback(FacebookService.Login());
		}

		public static void Logout()
		{
			FacebookService.Logout();
		}

		public static void API(string query, HttpMethod method, FacebookDelegate callback)
		{
			FBResult _result = FacebookService.Api(query, method);
			Engine.Later(() => callback(_result));
		}

		// The request dialog: the stand-in player picks every friend unless "to" names them.
		public static void AppRequest(string message, string[] to, List<object> filters, string[] excludeIds, int? maxRecipients,
			string data, string title, FacebookDelegate callback)
		{
			FBResult _result = FacebookService.AppRequest(message, to, data, title);
			Engine.Later(() => callback(_result));
		}

		public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "",
			string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "",
			Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
		{
			FBResult _result = FacebookService.Feed(toId, link, linkName, linkCaption, linkDescription, picture);
			if (callback != null)
			{
				Engine.Later(() => callback(_result));
			}
		}
	}
}
