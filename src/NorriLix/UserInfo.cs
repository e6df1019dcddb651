// A player shown in a leaderboard, and a gift request from a friend.
using UnityEngine;

namespace NorriLix
{
	public class UserInfo
	{
		public string id;
		public int score;
		public string firstName;
		public string lastName;
		public bool isVip;
		public string currentChar;
		public PlayerProfile userProfile;
		public Texture2D picture;

		public void SetPicture(Texture2D _texture)
		{
			picture = _texture;
		}
	}

	public class RequestInfo
	{
		public string requestId;
		public string firstName;
		public string lastName;
		public string payload;
		public Texture2D picture;
	}
}
