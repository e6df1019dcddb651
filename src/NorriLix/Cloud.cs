// The profiles on the backend: the signed-in player's "Save" row (uid, network and a column per
// profile type holding its XML form), as CloudControl also reads and writes it.
using System;
using System.Threading.Tasks;
using Parse;

namespace NorriLix
{
	public static class Cloud
	{
		public delegate void CloudCallback();
		public delegate void CloudSuccessCallback(bool success);
		public enum CloudAction { GETTOPFRIEND, GETTOPWORLD, LOADPROFILE, SAVEPROFILE }

		// Keeps the profiles on the phone and writes them to the player's row.
		public static void SaveProfile(CloudSuccessCallback callback = null)
		{
			Local.SaveProfile();
			ParseObject _row;
			bool _success = FindRow(out _row);
			if (_success)
			{
				if (_row == null)
				{
					_row = new ParseObject("Save");
				}
				_row["uid"] = Social.UserID;
				_row["network"] = Social.Network.ToString();
				foreach (BentoProfile _profile in Local.GetProfileKatsu().Objects)
				{
					_row[_profile.GetType().Name] = _profile.GetXML();
				}
				_success = Done(_row.SaveAsync());
			}
			if (callback != null)
			{
				callback(_success);
			}
		}

		// Reads the player's row into the live profiles; with no row (a new player) they stay as they are.
		public static void LoadProfile(CloudSuccessCallback callback)
		{
			ParseObject _row;
			bool _success = FindRow(out _row);
			if (_row != null)
			{
				foreach (BentoProfile _profile in Local.GetProfileKatsu().Objects)
				{
					string _column = _profile.GetType().Name;
					if (_row.ContainsKey(_column))
					{
						Local.CopyInto(_profile, _row.Get<string>(_column));
					}
				}
				Local.SaveProfile();
			}
			if (callback != null)
			{
				callback(_success);
			}
		}

		// False when nobody is signed in or the request failed; row is null when the player has none.
		private static bool FindRow(out ParseObject row)
		{
			row = null;
			if (string.IsNullOrEmpty(Social.UserID))
			{
				return false;
			}
			Task<ParseObject> _find = ParseObject.GetQuery("Save").WhereEqualTo("network", Social.Network.ToString()).WhereEqualTo("uid", Social.UserID).FirstAsync();
			if (Done(_find))
			{
				row = _find.Result;
				return true;
			}
			ParseException _error = _find.Exception.InnerExceptions[0] as ParseException;
			return _error != null && _error.Code == ParseException.ErrorCode.ObjectNotFound;
		}

		private static bool Done(Task task)
		{
			try
			{
				task.Wait();
				return true;
			}
			catch (AggregateException)
			{
				return false;
			}
		}
	}
}
