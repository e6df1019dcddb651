// The player's social side: sign-in on Facebook (through the Facebook SDK) or Private (a guest whose
// id is kept on the phone), friends, gifts, invites, posts and profile pictures. A guest has none.
using System;
using System.Collections.Generic;
using Facebook;
using Facebook.MiniJSON;
using UnityEngine;

namespace NorriLix
{
	public static class Social
	{
		public enum SocialNetwork { Facebook, Private }

		public delegate void SocialCallback();
		public delegate void SocialSuccessCallback(bool success);
		public delegate void SocialPictureCallback(Texture2D texture);
		public delegate void SocialInviteSuccess(bool success, int count);

		private static SocialNetwork network;
		private static string userID = string.Empty;
		private static string firstName = string.Empty;
		private static string lastName = string.Empty;
		private static string email = string.Empty;
		private static List<UserInfo> friendList = new List<UserInfo>();
		private static List<RequestInfo> gifts = new List<RequestInfo>();

		public static SocialNetwork Network { get { return network; } }
		public static string UserID { get { return userID; } }
		public static string FirstName { get { return firstName; } }
		public static string LastName { get { return lastName; } }
		public static string Email { get { return email; } }
		public static List<UserInfo> FriendList { get { return friendList; } }
		public static List<RequestInfo> Gifts { get { return gifts; } }

		public static void SelectNetwork(SocialNetwork _network)
		{
			network = _network;
		}

		public static void Login(SocialSuccessCallback callback)
		{
			// Logout runs first, so names, friends and gifts from an earlier session are cleared,
			// and Facebook is logged out when the selected network is Facebook.
			Logout();
			if (network == SocialNetwork.Private)
			{
				// The guest id is made once and kept in PlayerPrefs: guest followed by the first
				// 12 of the 32 hex digits of a new GUID. Later guest logins reuse it.
				if (!PlayerPrefs.HasKey("GuestID"))
				{
					PlayerPrefs.SetString("GuestID", "guest" + Guid.NewGuid().ToString("N").Substring(0, 12));
				}
				userID = PlayerPrefs.GetString("GuestID");
				firstName = "Guest";
				callback(true);
				return;
			}
			FB.Login("public_profile,email,user_friends", login =>
			{
				if (login.Error != null)
				{
					callback(false);
					return;
				}
				// The profile and friends requests are nested. Errors from both are checked only
				// after the second answers, and the user fields are set only when both succeed,
				// after the friends are added.
				FB.API("/me?fields=id,first_name,last_name,email", HttpMethod.GET, me =>
				{
					FB.API("/me/friends", HttpMethod.GET, friends =>
					{
						if (me.Error != null || friends.Error != null)
						{
							callback(false);
							return;
						}
						Dictionary<string, object> _me = Json.Deserialize(me.Text) as Dictionary<string, object>;
						foreach (Dictionary<string, object> _friend in Data(friends))
						{
							UserInfo _info = new UserInfo();
							_info.id = (string)_friend["id"];
							_info.firstName = (string)_friend["first_name"];
							_info.lastName = (string)_friend["last_name"];
							friendList.Add(_info);
						}
						userID = (string)_me["id"];
						firstName = (string)_me["first_name"];
						lastName = (string)_me["last_name"];
						email = (string)_me["email"];
						callback(true);
					});
				});
			});
		}

		public static void Logout()
		{
			if (network == SocialNetwork.Facebook)
			{
				FB.Logout();
			}
			userID = firstName = lastName = email = string.Empty;
			friendList.Clear();
			gifts.Clear();
		}

		// Reads the pending gift requests into Gifts, each with its sender's picture.
		public static void GetGift(SocialCallback callback)
		{
			// Gifts is emptied first, and a guest gets the callback at once with no gifts.
			gifts.Clear();
			if (network == SocialNetwork.Private)
			{
				callback();
				return;
			}
			FB.API("/me/apprequests", HttpMethod.GET, result =>
			{
				if (result.Error == null)
				{
					foreach (Dictionary<string, object> _request in Data(result))
					{
						Dictionary<string, object> _from = (Dictionary<string, object>)_request["from"];
						// The sender's name splits at the first space, so "Ann Lee Ko" gives first
						// name Ann and last name Lee Ko; a single word leaves the last name empty.
						string[] _name = ((string)_from["name"]).Split(new char[] { ' ' }, 2);
						RequestInfo _info = new RequestInfo();
						_info.requestId = (string)_request["id"];
						_info.firstName = _name[0];
						_info.lastName = _name.Length > 1 ? _name[1] : string.Empty;
						_info.payload = _request.ContainsKey("data") ? (string)_request["data"] : string.Empty;
						gifts.Add(_info);
						// Pictures load separately, so a gift's picture may still be null when the
						// callback runs.
						LoadProfilePicture((string)_from["id"], texture => _info.picture = texture);
					}
				}
				callback();
			});
		}

		public static void AcceptGift(string requestId, SocialSuccessCallback callback)
		{
			if (network == SocialNetwork.Private)
			{
				callback(false);
				return;
			}
			// Deleting the request accepts it, and the local gift is removed only on success.
			FB.API("/" + requestId, HttpMethod.DELETE, result =>
			{
				if (result.Error == null)
				{
					gifts.RemoveAll(g => g.requestId == requestId);
				}
				callback(result.Error == null);
			});
		}

		// Sends app requests to the friends the player picks and answers how many were invited.
		public static void Invite(SocialInviteSuccess callback)
		{
			if (network == SocialNetwork.Private)
			{
				callback(false, 0);
				return;
			}
			FB.AppRequest("Come and play with me!", null, null, null, null, "invite", "Invite friends", result =>
			{
				// An error or a cancelled dialog reports false with 0. Otherwise the count is the
				// number of ids in the answer's to list.
				if (result.Error != null || result.Text.Contains("cancelled"))
				{
					callback(false, 0);
					return;
				}
				Dictionary<string, object> _answer = Json.Deserialize(result.Text) as Dictionary<string, object>;
				callback(true, ((List<object>)_answer["to"]).Count);
			});
		}

		// Posts the SocialConfig object of that id to the player's own wall.
		public static void PostAchivement(string id, SocialSuccessCallback callback)
		{
			SocialObject _post = (Local.GetConfig(typeof(SocialConfig)) as SocialConfig).Objects.Find(o => o.Id == id);
			// Fails for a guest, or when no SocialConfig object has that id.
			if (network == SocialNetwork.Private || _post == null)
			{
				callback(false);
				return;
			}
			FB.Feed(string.Empty, _post.Link, _post.Name, _post.Caption, _post.Description, _post.Picture, string.Empty, string.Empty, string.Empty, string.Empty, null,
				result => callback(result.Error == null && !result.Text.Contains("cancelled")));
		}

		public static void LoadProfilePicture(string id, SocialPictureCallback callback)
		{
			// For a guest the callback is never called, so any picture stays as it was.
			if (network == SocialNetwork.Private)
			{
				return;
			}
			CloudControl.Instance.GetPicture("http://graph.facebook.example/" + id + "/picture", callback);
		}

		internal static void Reset()
		{
			Logout();
			// Reset returns to Facebook, the network's default value.
			network = SocialNetwork.Facebook;
		}

		private static IEnumerable<Dictionary<string, object>> Data(FBResult result)
		{
			// Reads the data array of a Graph answer and yields each entry as a dictionary.
			foreach (object _item in (List<object>)(Json.Deserialize(result.Text) as Dictionary<string, object>)["data"])
			{
				yield return (Dictionary<string, object>)_item;
			}
		}
	}
}
