/*
 * Keeps the game's online state in one Unity object that survives scene loads: a clock synced with
 * the server, the weekly session number and its countdown, and the player's weekly best score. It
 * also reads and writes Parse classes for scores, saves, news, VIP rows and purchases. Public
 * methods only start coroutines. Each coroutine starts a Parse task, polls it once per frame until
 * it completes, then uses what a continuation stored in a local variable and calls back. Score
 * queries first ask the getSession cloud function for the current week, so rows are keyed by
 * network, uid and Session. Update advances timeStamp and the session countdown between server
 * calls, so LoadSetting has to fill them first.
 */
using UnityEngine;
using System.Collections.Generic;
using Parse;
using System.Collections;
using System;
using System.Threading.Tasks;
using NorriLix;
using static NorriLix.Cloud;
using static NorriLix.Social;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using Facebook;

/// <summary>
/// Reached through the static Instance property. Leaderboard lists, the weekly best score and the
/// clocks live here so every scene sees the same values.
/// </summary>
public class CloudControl : MonoBehaviour {	
	private static CloudControl instance;
	
	/// <summary>
	/// Shared result lists. ParseGetTop and the Private-network paths clear and refill them in
	/// place, so any caller holding a reference sees the new contents.
	/// </summary>
	private List<UserInfo> topFriend = new List<UserInfo>();
	private List<UserInfo> topWorld = new List<UserInfo>();
	/// <summary>
	/// Row limits for the world and friend leaderboard queries. ParseGetTop also uses them to
	/// decide when to pad the list with zero-score entries.
	/// </summary>
	public int limitTopWorld = 20;
	public int limitTopFriend = 20;
	
	/// <summary>
	/// Server time in seconds of the last heart update. LoadHeartUpdate reads it from the cloud,
	/// and SaveHeartUpdate sets it to timeStamp before writing it back.
	/// </summary>
	private int lastHeartUpdated;
	/// <summary>
	/// Server time in seconds. It stays 0 until GetAndSetTimeStamp succeeds, and Update only
	/// advances it once it is positive.
	/// </summary>
	private int timeStamp = 0;
	
	private int lastTime = 0;	
	
	/// <summary>
	/// Holds fractional real seconds that have not yet been added to timeStamp.
	/// </summary>
	private float time = 0;
	
	/// <summary>
	/// Best score for the current session. It is filled by GetWeekleyHighScore, ParseSubmitScore
	/// and ParseGetTop, and it is reset to 0 when no Score row is found.
	/// </summary>
	private	 int weeklyHighScore = 0;

    /// <summary>
    /// Week number from getSession. Update also increments it locally when the countdown runs out,
    /// and ParseGetPlayerOfTheWeek reads currentSession - 1 as the previous week.
    /// </summary>
    public int currentSession = 0;
    /// <summary>
    /// Same role as time, but for the session countdown in nextSessionTimeSpan.
    /// </summary>
    private float nextSessionTime = 0;
    private float lastNextSessionTime = 0;
    /// <summary>
    /// Time left until the next weekly session. It is set from getTimeOutNextSession and counted
    /// down whole seconds at a time in Update.
    /// </summary>
    public TimeSpan nextSessionTimeSpan;

    public delegate void NewsCallback(List<NewsData> newsDataList);

	// private var
	private PlayerProfile player;
	private SocialConfig socialConfig;
	
	/// <summary>
	/// Only one wall post can be outstanding, because each PostToFriendWall call replaces this
	/// callback.
	/// </summary>
	private SocialSuccessCallback postOnFriendWallCallback;
	
	public static readonly int oneDayToSeconds = 24*60*60;   // 60 seconds * 60 minutes * 24 hours
	
	public static CloudControl Instance {
		get { return instance; }
	}
	
	/// <summary>
	/// True on both mobile data and Wi-Fi. It only checks that a network route exists, not that the
	/// server can be reached.
	/// </summary>
	public static bool IsConnectingInternet {
		get { return Application.internetReachability != NetworkReachability.NotReachable; }
	}

	public List<UserInfo> TopFriend {
		get { return topFriend; }
	}
	
	public List<UserInfo> TopWorld {
		get { return topWorld; }
	}
	
	public int LastHeartUpdated {
		get { return this.lastHeartUpdated; }
	}
	
	public int TimeStamp {
		get { return this.timeStamp; }
	}
	
	public int WeeklyHighScore {
		get { return weeklyHighScore; }
	}

    public TimeSpan NextSessionTimeSpan {
        get { return nextSessionTimeSpan; }
    }

	/// <summary>
	/// Runs before any Start, so Instance is already set when other objects begin using it. If a
	/// second copy of this object runs Awake, it takes over instance.
	/// </summary>
	void Awake ()
	{
		PB.Init ();
        DontDestroyOnLoad (this.gameObject);
		instance = this;
	}
	
	/// <summary>
	/// Skips the initial sync when offline. LoadSetting can be called again later to fill timeStamp
	/// and the session data.
	/// </summary>
	void Start ()
	{
		if (CloudControl.IsConnectingInternet) {
			LoadSetting ();
		}
	}

    //--------------- Setting ---------------
	public void LoadSetting ()
	{
		StartCoroutine ( GetAndSetTimeStamp ());
		GetNextSessionTime();
	}

    void Update()
    {
        // Example: with deltaTime 0.4 on three frames, time reaches 1.2, timeStamp gains 1 and
        // time keeps 0.2, so no fraction of a second is lost.
        if (timeStamp > 0)
        {
            time += RealTime.deltaTime;
            if ((int)time != lastTime)
            {
                timeStamp += (int)time;
                time -= (int)time;
            }
        }

        if (Input.GetKeyDown(KeyCode.T))
        {
            Debug.Log("TimeStamp: " + timeStamp);
        }

        #region Check New Session
        // Runs even before any server data arrives. Reaching zero from the default TimeSpan value
        // also causes a rollover.
        nextSessionTime += RealTime.deltaTime;
        if ((int)nextSessionTime != lastNextSessionTime)
        {
            nextSessionTimeSpan = nextSessionTimeSpan.Subtract(new TimeSpan(0, 0, (int)nextSessionTime));
            nextSessionTime -= (int)nextSessionTime;
            // Local rollover without a server call: the next week is assumed to last seven days,
            // and currentSession moves on by one. Example: 00:00:01 left, one more whole second
            // passes, the span becomes 7 days and the session goes from 12 to 13.
            if (nextSessionTimeSpan <= TimeSpan.Zero)
            {
                nextSessionTimeSpan = new TimeSpan(7, 0, 0, 0);
                currentSession++;
            }
        }
        #endregion
    }

    /// <summary>
    /// Polls the cloud call each frame, then parses the string result as whole seconds. On failure
    /// the string stays empty and timeStamp keeps its old value.
    /// </summary>
    IEnumerator GetAndSetTimeStamp ()
    {
        Debug.Log ( "GetTimeStamp" );
        string _timeStampStr = string.Empty;
        var param = new Dictionary<string, object> ();
        // The continuation only stores the result in the captured local. The coroutine reads it
        // after the task completes, back on Unity's update loop.
        var timeStampTask = ParseCloud.CallFunctionAsync<string> ( "getTimeStamp", param ).ContinueWith ( t => {
            if (t.IsFaulted || t.IsCanceled) {
                foreach (var e in t.Exception.InnerExceptions) {
                    ParseException parseException = (ParseException)e;
                    Debug.Log ( "Parse CloudCallStr Error:  " + parseException.Message + ",  " + parseException.Code);
                }
            }
            else if (t.IsCompleted) {
                _timeStampStr = t.Result;
            }
        });
        while (!timeStampTask.IsCompleted)
            yield return null;
        if (_timeStampStr != string.Empty)
            timeStamp = int.Parse(_timeStampStr);
    }

    #region Get Session
    /// <summary>
    /// Fires getSession and getTimeOutNextSession at the same time. Each continuation writes its
    /// own field whenever its call returns, so the two can arrive in either order.
    /// </summary>
    void GetNextSessionTime ()
    {
        var param = new Dictionary<string, object>();
        Task sessionTask = ParseCloud.CallFunctionAsync<string>("getSession", param).ContinueWith(t =>
        {
            if (t.IsFaulted || t.IsCanceled)
            {
                foreach (var e in t.Exception.InnerExceptions)
                {
                    ParseException parseException = (ParseException)e;
                    Debug.Log("Parse CloudCallStr Error:  " + parseException.Message + ",  " + parseException.Code);
                }
            }
            else if (t.IsCompleted)
            {
                currentSession = int.Parse(t.Result);
            }
        });

        // getTimeOutNextSession returns milliseconds as a string. For example, "90061500" / 1000 =
        // 90061 seconds, which logs as Day 1 Hour 1 Minute 1 Seconds 1, and the 500 ms are dropped
        // by integer division.
        Task timeTask = ParseCloud.CallFunctionAsync<string>("getTimeOutNextSession", param).ContinueWith(t =>
        {
            if (t.IsFaulted || t.IsCanceled)
            {
                foreach (var e in t.Exception.InnerExceptions)
                {
                    ParseException parseException = (ParseException)e;
                    Debug.Log("Parse CloudCallStr Error:  " + parseException.Message + ",  " + parseException.Code);
                }
            }
            else if (t.IsCompleted)
            {
                // Whole seconds only: Update counts down a second at a time and starts a new week at exactly zero.
                nextSessionTimeSpan = TimeSpan.FromSeconds(long.Parse(t.Result) / 1000);
                Debug.Log("Day: " + nextSessionTimeSpan.Days + " Hour: " + nextSessionTimeSpan.Hours + " Minute: " + nextSessionTimeSpan.Minutes + " Seconds: " + nextSessionTimeSpan.Seconds);
            }
        });
    }
    #endregion

    #region Highscore
    public void GetWeeklyHighScore ()
    {
        StartCoroutine (GetWeekleyHighScore ());
    }
    
    /// <summary>
    /// Fetches the current session first so it reads this week's Score row for the signed-in
    /// network and uid. If no row was read, weeklyHighScore becomes 0.
    /// </summary>
    IEnumerator GetWeekleyHighScore ()
    {
        // Stays 0 if getSession fails, so the following query looks for session 0.
        int session = 0;
        var param = new Dictionary<string, object>();
        Task sessionTask = ParseCloud.CallFunctionAsync<string>("getSession", param).ContinueWith(t =>
        {
            if (t.IsFaulted || t.IsCanceled)
            {
                foreach (var e in t.Exception.InnerExceptions)
                {
                    ParseException parseException = (ParseException)e;
                    Debug.Log("Parse CloudCallStr Error:  " + parseException.Message + ",  " + parseException.Code);
                }
            }
            else if (t.IsCompleted)
            {
                session = int.Parse(t.Result);
            }
        });
        while (!sessionTask.IsCompleted)
            yield return null;

        string parseClass = "Score";
        ParseObject parseObject = null;
        ParseQuery<ParseObject> query = ParseObject.GetQuery(parseClass).WhereEqualTo("network", Social.Network.ToString()).WhereEqualTo("uid", Social.UserID).WhereEqualTo("Session", session);
        var task = query.FirstAsync().ContinueWith (t => {
            if (t.IsFaulted) {
                Debug.Log ("SubmitScore isFaulted = " + t.Exception.ToString());
            }
            if (t.IsCompleted) {
                parseObject = t.Result;
            }
            if (t.IsCanceled) {
                Debug.Log ("SubmitScore Canceled");
            }
        });
        while (!task.IsCompleted)
            yield return null;

        if (task.IsCanceled) {
            yield break;
        }
        if (parseObject == null) {
            weeklyHighScore = 0;
        } else {
            weeklyHighScore = parseObject.Get<int>("score");
        }
    }

    public void SubmitScore (int score)
    {
        StartCoroutine (ParseSubmitScore (score));
    }

    /// <summary>
    /// Upserts the player's Score row for the current session and only ever raises the stored
    /// score. A missing row (ObjectNotFound) creates a new one, while any other query error ends
    /// the coroutine without saving.
    /// </summary>
    IEnumerator ParseSubmitScore (int score)
    {
        int session = 0;
        #region Get Session
        var param = new Dictionary<string, object>();
        Task sessionTask = ParseCloud.CallFunctionAsync<string>("getSession", param).ContinueWith(t =>
        {
            if (t.IsFaulted || t.IsCanceled)
            {
                foreach (var e in t.Exception.InnerExceptions)
                {
                    ParseException parseException = (ParseException)e;
                    Debug.Log("Parse CloudCallStr Error:  " + parseException.Message + ",  " + parseException.Code);
                }
            }
            else if (t.IsCompleted)
            {
                session = int.Parse(t.Result);
            }
        });
        while (!sessionTask.IsCompleted)
            yield return null;
        #endregion Get Session

        string parseClass = "Score";
        ParseObject parseObject = null;
        ParseQuery<ParseObject> query = ParseObject.GetQuery(parseClass).WhereEqualTo("network", Social.Network.ToString()).WhereEqualTo("uid", Social.UserID).WhereEqualTo("Session", session);
        var task = query.FirstAsync();
        while (!task.IsCompleted)
            yield return null;

        #region Find Result
        // FirstAsync reports an empty result as a faulted task with ObjectNotFound. That case
        // leaves parseObject null, so a new row gets created.
        if (task.IsFaulted)
        {
            ParseException parseEx = task.Exception.InnerExceptions[0] as ParseException;
            if (parseEx.Code != ParseException.ErrorCode.ObjectNotFound)
                yield break;
        }
        else
        {
            parseObject = task.Result;
        }
        if (task.IsCanceled)
        {
            yield break;
        }
        #endregion Find Result

        #region Save Result
        // Example: stored 800 and score 500, the coroutine stops and nothing is written. With
        // stored 800 and score 800, the equal score passes and the row is rewritten.
        if (parseObject == null) {
            parseObject = new ParseObject(parseClass);
        } else {
            if (parseObject.Get<int>("score") > score)
            {
                yield break;
            }
        }
        Task save = null;
        if (parseObject.ContainsKey("score") && parseObject.Get<int>("score") > score) {
            weeklyHighScore = parseObject.Get<int>("score");
            yield break;
        } else {
            parseObject["score"] = score;
            parseObject["uid"] = Social.UserID;
            parseObject["network"] = Social.Network.ToString ();
            parseObject["first_name"] = Social.FirstName;
            parseObject["last_name"] = Social.LastName;
            parseObject["Session"] = session;
            // Stores the character used, which ParseGetTop and ParseGetPlayerOfTheWeek later read
            // into currentChar.
            parseObject["character"] = PlayerDataManager.Instance.currentCharacter;
            // Set before the save finishes, so weeklyHighScore shows the new score even if the
            // save then fails.
            weeklyHighScore = score;
        }
        save = parseObject.SaveAsync ();
        while (save != null && !save.IsCompleted)
            yield return null;

        if (save.IsFaulted) {
            foreach (var error in save.Exception.InnerExceptions) {
                ParseException parseException = (ParseException)error;
                Debug.Log ("SubmitScore Error:  " + parseException.Message + ",  " + parseException.Code);
            }
        }
        Debug.Log ("SubmitScore Finished!");
        #endregion Save Result
    }

    #endregion Highscore

    #region TOP
    /// <summary>
    /// On the Private network there is no shared leaderboard, so the list holds only the local
    /// player with weeklyHighScore and the callback runs synchronously. Other networks fill
    /// topFriend through ParseGetTop.
    /// </summary>
    public void GetTopFriends (CloudCallback callback)
	{
		if (Social.Network == NorriLix.Social.SocialNetwork.Private) {
			topFriend.Clear ();
			
			UserInfo userInfo = new UserInfo ();
			userInfo.id = Social.UserID;
			userInfo.score = weeklyHighScore;
			userInfo.firstName = Social.FirstName;
			userInfo.lastName = Social.LastName;
			Social.LoadProfilePicture (userInfo.id, userInfo.SetPicture);

			if (player == null)
				player = Local.GetProfile(typeof(PlayerProfile)) as PlayerProfile;
			userInfo.userProfile = player;
			topFriend.Add (userInfo);
			if (callback != null) {
				callback ();
			}
		} else {
			StartCoroutine (ParseGetTop (NorriLix.Cloud.CloudAction.GETTOPFRIEND, topFriend, callback));
		}
	}

	/// <summary>
	/// Same as GetTopFriends, but it fills topWorld and queries without a friend filter.
	/// </summary>
	public void GetTopWorld (CloudCallback callback)
	{
		if (Social.Network == NorriLix.Social.SocialNetwork.Private) {
			topWorld.Clear ();
			
			UserInfo userInfo = new UserInfo ();
			userInfo.id = Social.UserID;
			userInfo.score = weeklyHighScore;
			userInfo.firstName = Social.FirstName;
			userInfo.lastName = Social.LastName;
			Social.LoadProfilePicture (userInfo.id, userInfo.SetPicture);

			if (player == null)
				player = Local.GetProfile(typeof(PlayerProfile)) as PlayerProfile;
			userInfo.userProfile = player;
			topWorld.Add (userInfo);
			if (callback != null) {
				callback ();
			}
		} else {
			StartCoroutine (ParseGetTop (NorriLix.Cloud.CloudAction.GETTOPWORLD, topWorld, callback));
		}
	}
	
	/// <summary>
	/// Builds a ranked list for the current session in four stages: read the top Score rows, pad
	/// with zero-score entries, attach each user's stored PlayerProfile from the Save class, then
	/// set VIP flags. The callback runs at the end whether or not the queries succeeded.
	/// </summary>
	IEnumerator ParseGetTop (NorriLix.Cloud.CloudAction actionID, List<UserInfo> userList, CloudCallback callback)
	{	
        int session = 0;
        #region Get Session
        var param = new Dictionary<string, object>();
        Task sessionTask = ParseCloud.CallFunctionAsync<string>("getSession", param).ContinueWith(t =>
        {
            if (t.IsFaulted || t.IsCanceled)
            {
                foreach (var e in t.Exception.InnerExceptions)
                {
                    ParseException parseException = (ParseException)e;
                    Debug.Log("Parse CloudCallStr Error:  " + parseException.Message + ",  " + parseException.Code);
                }
            }
            else if (t.IsCompleted)
            {
                session = int.Parse(t.Result);
            }
        });
        while (!sessionTask.IsCompleted)
            yield return null;
        #endregion Get Session

        // Any other action leaves limit at 0.
        int limit = 0;
        if (actionID == CloudAction.GETTOPFRIEND) {
            limit = limitTopFriend;
        } else if  (actionID == CloudAction.GETTOPWORLD) {
            limit = limitTopWorld;
        }

        // Holds the same UserInfo objects as userList, keyed by uid, so the profile and VIP stages
        // can update list entries without searching.
        var idToUserDic = new Dictionary<string, UserInfo> ();	// for faster search
		
		// Cleared before the first await, so the shared list stays empty while the queries run.
		userList.Clear ();
        ParseQuery<ParseObject> query = ParseObject.GetQuery("Score").WhereEqualTo("network", Social.Network.ToString()).OrderByDescending("score").WhereEqualTo("Session", session).Limit(limit);

        var idList = new List<string>();
        var friendIDList = new List<string>();


        #region  Find Userinfo  ^0^
        // For friends, the query only covers the friend uids plus the player's own uid, so the
        // player always ranks among friends.
        if (actionID == CloudAction.GETTOPFRIEND) {
            int i = 0;
            while (i < Social.FriendList.Count) {
                friendIDList.Add (Social.FriendList [i].id);
                ++i;
            }
            Debug.Log ("FriendIDList.Count: " + friendIDList.Count);
            friendIDList.Add(Social.UserID);
            query = query.WhereContainedIn("uid", friendIDList);
        }

        IEnumerable<ParseObject> parseScoreList = null;
        // A faulted query leaves parseScoreList null. In that case the list stays empty, gets no
        // padding, and only the callback runs.
        var task = query.FindAsync().ContinueWith (t => {
            if (t.IsCompleted) {
                parseScoreList = t.Result;
            }
        });
        while (!task.IsCompleted)
            yield return null;
        #endregion Find Userinfo
        // Set UserInfo
        if (parseScoreList != null) {
            #region Set UserInfo
            foreach (ParseObject parseScoreObject in parseScoreList) {
                // Skips rows from other uids in friend mode, and skips any second row for a uid
                // already added. This keeps uids unique, which idToUserDic.Add needs, since Add
                // throws on a duplicate key.
                if ((actionID == CloudAction.GETTOPFRIEND && !friendIDList.Contains(parseScoreObject.Get<string>("uid"))) || idList.Contains(parseScoreObject.Get<string>("uid"))) {
                    continue;
                }

                var userScoreInfo = new UserInfo ();
                userScoreInfo.id = parseScoreObject.Get<string>("uid");
                userScoreInfo.score = parseScoreObject.Get<int>("score");
                userScoreInfo.firstName = parseScoreObject.Get<string>("first_name");
                userScoreInfo.lastName = parseScoreObject.Get<string>("last_name");
                userScoreInfo.isVip = false;     // vip

                if(parseScoreObject.ContainsKey("character")){
                    userScoreInfo.currentChar = parseScoreObject.Get<string> ("character");
                }

                // The player's own row in the ranking also refreshes weeklyHighScore.
                if(userScoreInfo.id == Social.UserID) {
                    weeklyHighScore = userScoreInfo.score;
                }

                Social.LoadProfilePicture (userScoreInfo.id, userScoreInfo.SetPicture);
                userList.Add (userScoreInfo);
                idList.Add(userScoreInfo.id);
                idToUserDic.Add(userScoreInfo.id, userScoreInfo);
            }
            if (actionID == CloudAction.GETTOPFRIEND)
                Debug.Log (actionID + "userListCount: " + userList.Count + " idListCount: " + idList.Count);

            // Pads short lists with zero-score entries for the player and for each friend not yet
            // listed, in both friend and world mode. Example: limit 20 and 5 rows found gives 6 <
            // 20, so padding happens. With 19 rows found, 20 < 20 is false and no padding happens.
            if (userList.Count + 1 < limit) {
                if (!idList.Contains(Social.UserID))
                {
                    var userScoreInfo = new UserInfo();
                    userScoreInfo.id = Social.UserID;
                    userScoreInfo.score = 0;
                    userScoreInfo.firstName = Social.FirstName;
                    userScoreInfo.lastName = Social.LastName;
                    userScoreInfo.isVip = false;     // vip

                    Social.LoadProfilePicture(userScoreInfo.id, userScoreInfo.SetPicture);
                    userList.Add(userScoreInfo);
                    idList.Add(userScoreInfo.id);
                    idToUserDic.Add(userScoreInfo.id, userScoreInfo);
                }

                int i = 0;
                while (i < Social.FriendList.Count)
                {
                    if (!idList.Contains(Social.FriendList[i].id))
                    {
                        var userScoreInfo = new UserInfo();
                        userScoreInfo.id = Social.FriendList[i].id;
                        userScoreInfo.score = 0;
                        userScoreInfo.firstName = Social.FriendList[i].firstName;
                        userScoreInfo.lastName = Social.FriendList[i].lastName;
                        userScoreInfo.isVip = false;     // vip

                        Social.LoadProfilePicture(userScoreInfo.id, userScoreInfo.SetPicture);
                        userList.Add(userScoreInfo);
                        idList.Add(userScoreInfo.id);
                        idToUserDic.Add(userScoreInfo.id, userScoreInfo);
                    }
                    ++i;
                }
            }
            #endregion Set UserInfo
        }



        // Get UserInfo details
        if (idList.Count > 0) {
            // Looks up Save rows for every listed uid at once. Padded users are included, so they
            // can receive profiles too.
            ParseQuery<ParseObject> infoQuery = ParseObject.GetQuery ("Save").WhereEqualTo ("network", Social.Network.ToString ()).WhereContainedIn("uid", idList);

			IEnumerable<ParseObject > infoParseList = null;
			var infoTask = infoQuery.FindAsync().ContinueWith(t => {
				if (t.IsFaulted) {
					Debug.Log (actionID + "Error Find Playerprofile: " + t.Exception.ToString());
				} else if (t.IsCompleted) {
					infoParseList = t.Result;
				}
			});
			while(!infoTask.IsCompleted)
				yield return null;
			
			// Set Info
			if (infoParseList != null) {
				int _cnt = 0;
				foreach (ParseObject infoParseObj in infoParseList) {
					string _uid = infoParseObj.Get<string>("uid");
					// Skips Save rows for unknown uids and rows that have no PlayerProfile column.
					// Those users keep a null userProfile.
					if(!idToUserDic.ContainsKey(_uid) || !infoParseObj.ContainsKey("PlayerProfile")){
						continue;
					}
					
					PlayerProfile uProfile = new PlayerProfile ();
					string xml = infoParseObj.Get<string>("PlayerProfile");
					XmlSerializer xmlSerial = new XmlSerializer (uProfile.GetType ());
					XmlReaderSettings readerSettings = new XmlReaderSettings ();
					// A null resolver stops the reader from loading external resources named in
					// the stored XML.
					readerSettings.XmlResolver = null;
					
					object profile = xmlSerial.Deserialize (XmlReader.Create (new StringReader (xml), readerSettings));	// convert xml to object
					
					// clone all field from object to uProfile
					FieldInfo[] myObjectFields = uProfile.GetType ().GetFields (BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);
					foreach (FieldInfo fi in myObjectFields) {
						fi.SetValue (uProfile, fi.GetValue (profile));
					}
					idToUserDic [_uid].userProfile = uProfile;
					if (actionID == CloudAction.GETTOPFRIEND)
					Debug.Log (actionID + " Profile: " + idToUserDic [_uid].firstName);
					++_cnt;
				}
			}


            // Get vip^0^
            infoQuery = ParseObject.GetQuery("VIP").WhereContainedIn("uid", idList);
            IEnumerable<ParseObject> vipParseList = null;
            infoTask = infoQuery.FindAsync().ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Debug.Log(actionID + "Error Find Playerprofile: " + t.Exception.ToString());
                }
                else if (t.IsCompleted)
                {
                    vipParseList = t.Result;
                }
            });
            while (!infoTask.IsCompleted)
                yield return null;

            // Set Info
            if (vipParseList != null)
            {
                foreach (ParseObject vipParseObj in vipParseList)
                {
                    string _uid = vipParseObj.Get<string>("uid");
                    // A user can have several VIP rows. Once one row makes isVip true, that user's
                    // later rows are skipped, so the flag stays true.
                    if (!(idToUserDic.ContainsKey(_uid)) || idToUserDic[_uid].isVip)
                    {
                        continue;
                    }
                    idToUserDic[_uid].isVip = CloudVIPControl.Instance.IsVip(vipParseObj);
                }
            }
        }

        Debug.Log ("Get Finish!!");
		if (callback != null) {
			callback();
		}
	}
    #endregion TOP

    #region HeartUpdate
    /// <summary>
    /// Reads only the HeartUpdate value from the player's Save row into lastHeartUpdated. A missing
    /// row still reports success.
    /// </summary>
    public void LoadHeartUpdate (CloudSuccessCallback callback = null)
	{
		StartCoroutine (ParseSaveLoadHeartUpdate(CloudAction.LOADPROFILE, false, callback));
	}
	
	/// <summary>
	/// Stamps lastHeartUpdated with the current server time before saving. When needSaveAllProfile
	/// is set, every local profile is uploaded as XML as well.
	/// </summary>
	public void SaveHeartUpdate (bool needSaveAllProfile, CloudSuccessCallback callback = null)
	{
		lastHeartUpdated = timeStamp;
		StartCoroutine (ParseSaveLoadHeartUpdate(CloudAction.SAVEPROFILE, needSaveAllProfile, callback));
	}
	
	/// <summary>
	/// Finds the player's Save row by network and uid, then either reads from it or writes to it
	/// depending on actionID. A query error other than ObjectNotFound reports false and stops
	/// before any read or write.
	/// </summary>
	IEnumerator ParseSaveLoadHeartUpdate (CloudAction actionID, bool needSaveAllProfile = false, CloudSuccessCallback callback = null)
	{
		Debug.Log ( "SaveLoadHeartUpdate" );
		
		ParseObject parseObject = null;
		ParseQuery<ParseObject> query = ParseObject.GetQuery ("Save").WhereEqualTo ("network", Social.Network.ToString()).WhereEqualTo ("uid", Social.UserID);
		var task = query.FirstAsync ();
		while (!task.IsCompleted)
			yield return null;
		
		if (task.IsFaulted) {
			ParseException parseEx = task.Exception.InnerExceptions[0] as ParseException;
			if (parseEx.Code != ParseException.ErrorCode.ObjectNotFound)  {
				if (callback != null) {
					callback (false);
				}
				yield break;
			}
		} else {
			parseObject = task.Result;
		}

		if (actionID == CloudAction.LOADPROFILE) {
			if (parseObject != null) {
				if (parseObject.ContainsKey ("HeartUpdate")) {
					lastHeartUpdated = parseObject.Get<int> ("HeartUpdate");
				}
			} else {
				Debug.Log ("No Profile On Cloud");
			}
			if (callback != null) {
				callback (true);
			}
			yield break;
		} else if (actionID == CloudAction.SAVEPROFILE) {
			if (parseObject == null) {
				parseObject = new ParseObject ("Save");
			}
			
			Task saveTask = null;
			
			List<BentoProfile> profileList = Local.GetProfileKatsu().Objects;
			parseObject["uid"] = Social.UserID;
			parseObject["network"] = Social.Network.ToString();
			parseObject["HeartUpdate"] = lastHeartUpdated;
			// Each profile is stored under a column named after its type, so PlayerProfile lands
			// in the column that ParseGetTop and ParseGetPlayerOfTheWeek read back.
			if (needSaveAllProfile) {
				foreach (BentoProfile profile in profileList) {
					parseObject[profile.GetType().Name] = profile.GetXML();
				}
			}
			
			saveTask = parseObject.SaveAsync();
			// The callback reports true for any save that did not fault.
			while (saveTask != null && !saveTask.IsCompleted && !saveTask.IsCanceled)
				yield return null;
			if (callback != null) {
				if (saveTask.IsFaulted) {
					callback (false);
				} else {
					callback (true);
				}
			}
		}
		
		Debug.Log ("SaveLoadHeartUpdate Finish!!");
	}
    #endregion HeartUpdate

    #region News
    public void GetNews (NewsCallback callback)
    {
        StartCoroutine(ParseGetNews(callback));
    }

    /// <summary>
    /// Reads News rows ordered by ascending priority, keeps the rows switched on whose local-day
    /// window contains the current MissionController date, and downloads each image in turn before
    /// going on to the next row. The callback gets null if the query failed, or a list that may be
    /// empty.
    /// </summary>
    IEnumerator ParseGetNews(NewsCallback callback)
    {
        Debug.Log("SaveLoadHeartUpdate");

        IEnumerable<ParseObject> parseObjectList = null;
        ParseQuery<ParseObject> query = ParseObject.GetQuery("News").OrderBy("priority");
        var task = query.FindAsync().ContinueWith(t =>
        {
            if (t.IsFaulted)
            {
                Debug.Log("GetNew Err: " + t.Exception.ToString());
            }
            else if (t.IsCompleted)
            {
                parseObjectList = t.Result;
            }
        });
        while (!task.IsCompleted)
            yield return null;

        Debug.Log("Time Now" + System.DateTime.Now.ToUniversalTime());
        if (parseObjectList != null)
        {
            DateTime _startDay = new DateTime();
            DateTime _endDay = new DateTime();


            List<NewsData> newsDataList = new List<NewsData>();
            foreach (ParseObject parseObject in parseObjectList)
            {
                if (parseObject.Get<bool>("on"))
                {
                    // Both dates are converted to local time and cut to midnight. A row starting
                    // on day 3 and ending on day 5 therefore shows from the start of day 3 through
                    // all of day 5.
                    _startDay = parseObject.Get<DateTime>("startDay");
                    _startDay = _startDay.ToLocalTime();
                    _startDay = new DateTime(_startDay.Year, _startDay.Month, _startDay.Day);

                    _endDay = parseObject.Get<DateTime>("endDay");
                    _endDay = _endDay.ToLocalTime();
                    _endDay = new DateTime(_endDay.Year, _endDay.Month, _endDay.Day);
                }
                if (parseObject.Get<bool>("on"))
                {
                    // The start check compares against the full local time, and the end check
                    // compares against the local date only.
                    if (_startDay <= MissionController.Instance.DateTime.ToLocalTime())
                    {
                        if (MissionController.Instance.DateTime.ToLocalTime().Date <= _endDay)
                        {
                            var newsData = new NewsData();

                            var imageFile = parseObject.Get<ParseFile>("image");
                            var www = new WWW(imageFile.Url.AbsoluteUri);
                            // Waits for each image download, so the callback only runs after every
                            // matching image has finished.
                            yield return www;

                            newsData.text = parseObject.Get<string>("text");
                            newsData.texture2D = www.texture;

                            newsDataList.Add(newsData);
                        }
                    }
                }
            }
            // The callback is called without a null check, so callers must pass one.
            callback(newsDataList);
        }
        else
        {
            callback(null);
        }
    }
    #endregion News


    #region Check Active
    /// <summary>
    /// Returns true only when it has started a fetch of the previous week's top players into
    /// userList. The callback runs once that fetch finishes. On the Private network, or once
    /// IsCheckShowTopRank is 1, it returns false and never calls back.
    /// </summary>
    public bool CheckShowTopRank (List<UserInfo> userList, CloudCallback callback)
    {
        if (Social.Network == SocialNetwork.Private)
        {
            return false;
        }

        if (player == null)
            player = Local.GetProfile(typeof(PlayerProfile)) as PlayerProfile;
		if (player.IsCheckShowTopRank != 1 && weeklyHighScore==0) {
			// A player with no experience is marked as checked without any fetch, so the check
			// does not come up again for that player.
			if (player.Exp ==0 ) {
				player.IsCheckShowTopRank = 1;
				return false;
			}
			StartCoroutine (ParseGetPlayerOfTheWeek(userList, callback));
			return true;
		};
		return false;
	}
	
	/// <summary>
	/// Loads the top five Score rows of the previous session (currentSession - 1), adds the
	/// matching PlayerProfiles from Save, then marks the check as done. The player's own score and
	/// VIP flags are not looked up here.
	/// </summary>
	IEnumerator ParseGetPlayerOfTheWeek (List<UserInfo> userList, CloudCallback callback)
	{
		int session = currentSession - 1;
		int limit = 5;
		
		List<string> idList = new List<string> ();
		var idToUserDic = new Dictionary<string, UserInfo> ();	// for faster search
		
		userList.Clear ();
        ParseQuery<ParseObject> query = ParseObject.GetQuery("Score").WhereEqualTo("network", Social.Network.ToString()).OrderByDescending("score").WhereEqualTo("Session", session).Limit(limit);
		
		IEnumerable<ParseObject> parseScoreList = null;
		var task = query.FindAsync().ContinueWith(t => {
			if (t.IsCompleted) {
				parseScoreList = t.Result;
			}
		});
		while (!task.IsCompleted) {
            yield return null;
        }
		if (parseScoreList != null) {
			foreach (ParseObject parseScoreObject in parseScoreList) {
				if (idList.Contains(parseScoreObject.Get<string>("uid"))) {
					continue;
				}
				var userScoreInfo = new UserInfo();
				userScoreInfo.id = parseScoreObject.Get<string>("uid");
				userScoreInfo.score = parseScoreObject.Get<int>("score");
				userScoreInfo.firstName = parseScoreObject.Get<string>("first_name");
				userScoreInfo.lastName = parseScoreObject.Get<string>("last_name");
				if(parseScoreObject.ContainsKey("character")){
					userScoreInfo.currentChar = parseScoreObject.Get<string> ("character");
				}
				Social.LoadProfilePicture (userScoreInfo.id, userScoreInfo.SetPicture);
				userList.Add(userScoreInfo);
				idList.Add(userScoreInfo.id);
				idToUserDic.Add(userScoreInfo.id, userScoreInfo);
			}
		}
		
		// Get UserInfo details
		if (idList.Count > 0) {
			ParseQuery<ParseObject> infoQuery = ParseObject.GetQuery ("Save").WhereEqualTo ("network", Social.Network.ToString ()).WhereContainedIn("uid", idList);

			IEnumerable<ParseObject > infoParseList = null;
			var infoTask = infoQuery.FindAsync().ContinueWith(t => {
				if (t.IsCompleted) {
					infoParseList = t.Result;
				}
			});
			while(!infoTask.IsCompleted)
				yield return null;
			
			// Set Info
			if (infoParseList != null) {
				foreach (ParseObject infoParseObj in infoParseList) {
					string _uid = infoParseObj.Get<string>("uid");
					if(!idToUserDic.ContainsKey(_uid) || !infoParseObj.ContainsKey("PlayerProfile")){
						continue;
					}
					
					PlayerProfile uProfile = new PlayerProfile ();
					string xml = infoParseObj.Get<string>("PlayerProfile");
					XmlSerializer xmlSerial = new XmlSerializer (uProfile.GetType ());
					XmlReaderSettings readerSettings = new XmlReaderSettings ();
					readerSettings.XmlResolver = null;
					
					object profile = xmlSerial.Deserialize (XmlReader.Create (new StringReader (xml), readerSettings));	// convert xml to object
					
					// clone all field from object to uProfile
					FieldInfo[] myObjectFields = uProfile.GetType ().GetFields (BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);
					foreach (FieldInfo fi in myObjectFields) {
						fi.SetValue (uProfile, fi.GetValue (profile));
					}
					idToUserDic [_uid].userProfile = uProfile;
				}
			}
		}

        // Set whether or not the queries succeeded, so the player of the week is looked for at
        // most once per profile.
        player.IsCheckShowTopRank = 1;

		Debug.Log ("Get Top of the Week Finish!!");
		if (callback != null) {
			callback();
		}
	}
	#endregion Check Active
	
	#region Post On Friend Wall
	/// <summary>
	/// Looks up the share entry by id and fills any empty field from the "default" entry, then
	/// replaces "[NAME]" in the message with the player's first name and opens a feed dialog aimed
	/// at the friend. If the id is unknown it returns without ever calling the callback.
	/// </summary>
	public void PostToFriendWall (string id, string _friendUID, SocialSuccessCallback callback)
	{
		postOnFriendWallCallback = callback;
		SocialObject postObject = GetShareObject (id);
		SocialObject defaultObject = GetShareObject ("default");
		if (postObject == null) {
			return;
		}
		string message = (string.IsNullOrEmpty(postObject.Description)) ? defaultObject.Description : postObject.Description;
		string url = (string.IsNullOrEmpty(postObject.Link)) ? defaultObject.Link : postObject.Link;
		string linkName = (string.IsNullOrEmpty(postObject.Name)) ? defaultObject.Name : postObject.Name;
		string picture = (string.IsNullOrEmpty(postObject.Picture)) ? defaultObject.Picture : postObject.Picture;
		string caption = (string.IsNullOrEmpty(postObject.Caption)) ? defaultObject.Caption : postObject.Caption;
			
		message = message.Replace ("[NAME]", Social.FirstName);
		
		Debug.Log ("description = " + message);
		Debug.Log ("link = " + url);
		Debug.Log ("name = " + linkName);
		Debug.Log ("picture = " + picture);
		Debug.Log ("caption = " + caption);
        FB.Feed(_friendUID, url, linkName, caption, message, picture, string.Empty, string.Empty, string.Empty, string.Empty, null, PostToFriendWallCallback);
    }
	
	/// <summary>
	/// Reports false when the result has an error or its text contains "cancelled", and true
	/// otherwise.
	/// </summary>
	void PostToFriendWallCallback (FBResult result)
	{
		if (postOnFriendWallCallback != null) {
			if (result.Error != null || result.Text.Contains("cancelled")) {
				postOnFriendWallCallback.Invoke (false);
            } else {
				postOnFriendWallCallback.Invoke (true);
            }
		}
	}
	
	/// <summary>
	/// Loads SocialConfig on first use and returns the first entry with a matching Id, or null if
	/// none matches.
	/// </summary>
	SocialObject GetShareObject (string id)
	{
		if (socialConfig == null)
			socialConfig = Local.GetConfig (typeof(SocialConfig)) as SocialConfig;
		foreach (SocialObject obj in socialConfig.Objects) {
			if (obj.Id == id) {
				return obj;
			}
		}
		return null;
	}
	#endregion Post On Friend Wall

	#region Purchased History
    public void SavePurchasedHistory(int currentRuby, int buyRuby, CloudSuccessCallback callback = null)
    {
        StartCoroutine(ParseSavePurchasedHistory(currentRuby, buyRuby, callback));
    }

    /// <summary>
    /// Adds a new PurchasedHistory row on every call, holding the ruby balance, the amount bought
    /// and MissionController's current time. The callback reports false only when the save faulted.
    /// </summary>
    IEnumerator ParseSavePurchasedHistory(int currentRuby, int buyRuby, CloudSuccessCallback callback = null)
    {
		Debug.Log ("SavePurchasedHistory");
		
        ParseObject parseObject = new ParseObject("PurchasedHistory");
		Task saveTask = null;
		
		parseObject["uid"] = Social.UserID;
		parseObject["network"] = Social.Network.ToString();
        parseObject["lastRuby"] = currentRuby;
        parseObject["buyRuby"] = buyRuby;
		parseObject["PurchaseTime"] = MissionController.Instance.DateTime;
		
		saveTask = parseObject.SaveAsync();
		while (saveTask != null && !saveTask.IsCompleted && !saveTask.IsCanceled)
			yield return null;
		
		if (callback != null) {
			if (saveTask.IsFaulted) {
				callback (false);
			} else {
				callback (true);
				yield break;
			}
		}

		Debug.Log ("SavePurchasedHistory Finish!!");
    }

	#endregion Purchased History

	#region Invite

	/// <summary>
	/// Resets the invite counters when timeStamp and inviteTime are at least a day apart in either
	/// direction. Example: 200000 and 100000 differ by 100000 ≥ 86400, so both counters reset.
	/// While timeStamp is still 0, any inviteTime of 86400 or more also resets them.
	/// </summary>
	public void CheckInvite()
	{
        if (player == null)
            player = Local.GetProfile(typeof(PlayerProfile)) as PlayerProfile;

        if (Mathf.Abs(this.timeStamp - player.inviteTime) >= oneDayToSeconds)
        {
            player.inviteTime = 0;
            player.inviteCnt = 0;
        }
	}

    #endregion Invite

	#region Add column for SaveData   

    public void SubmitScoreInUserInfo(int _score, string _characterUse)
    {
        StartCoroutine(ParseSubmitScoreInUserInfo(_score, _characterUse));
    }

    /// <summary>
    /// Upserts one UserInfo row per network and uid. It keeps the all-time highscore and its
    /// character, the latest score and its character, and a play count. Query errors other than
    /// ObjectNotFound end the coroutine without saving.
    /// </summary>
    IEnumerator ParseSubmitScoreInUserInfo(int _score, string _characterUse)
    {
        string parseClass = "UserInfo";

        ParseObject parseObject = null;
        ParseQuery<ParseObject> query = ParseObject.GetQuery(parseClass).WhereEqualTo("network", Social.Network.ToString()).WhereEqualTo("uid", Social.UserID);
        var task = query.FirstAsync();
        while (!task.IsCompleted)
            yield return null;

        #region Find Result
        if (task.IsFaulted)
        {
            ParseException parseEx = task.Exception.InnerExceptions[0] as ParseException;
            if (parseEx.Code != ParseException.ErrorCode.ObjectNotFound)
                yield break;
        }
        else
        {
            parseObject = task.Result;
        }
        if (task.IsCanceled)
        {
            yield break;
        }
        #endregion Find Result

        #region Save Result

        if (parseObject == null)
        {
            parseObject = new ParseObject(parseClass);
        }

        Task save = null;
            parseObject["uid"] = Social.UserID;
            parseObject["email"] = Social.Email;
            parseObject["first_name"] = Social.FirstName;
            parseObject["last_name"] = Social.LastName;
            parseObject["Android"] = "YES";



            // highscore is only raised: a stored 500 with a new 300 keeps 500 along with its
            // character, while a new 700 replaces both.
            if (!parseObject.ContainsKey("highscore"))
            {
                parseObject.Add("highscore", _score);
                if (!parseObject.ContainsKey("highscoreCharacter"))
                {
                    parseObject.Add("highscoreCharacter", _characterUse);
                }
                else
                {
                    parseObject["highscoreCharacter"] = _characterUse; ;
                }
            }
            else
            {
                if (parseObject.Get<int>("highscore") < _score)
                {
                    parseObject["highscore"] = _score;
                    if (!parseObject.ContainsKey("highscoreCharacter"))
                    {
                        parseObject.Add("highscoreCharacter", _characterUse);
                    }
                    else
                    {
                        parseObject["highscoreCharacter"] = _characterUse; ;
                    }
                }
            }



            // score and scoreCharacter always hold the latest submission, whatever its value.
            if (!parseObject.ContainsKey("score"))
            {
                parseObject.Add("score", _score);
                if (!parseObject.ContainsKey("scoreCharacter"))
                {
                    parseObject.Add("scoreCharacter", _characterUse);
                }
                else
                {
                    parseObject["scoreCharacter"] = _characterUse; ;
                }
            }
            else
            {
                parseObject["score"] = _score;
                if (!parseObject.ContainsKey("scoreCharacter"))
                {
                    parseObject.Add("scoreCharacter", _characterUse);
                }
                else
                {
                    parseObject["scoreCharacter"] = _characterUse; ;
                }
            }



            // count starts at 1 on a new row and goes up by one with every submission.
            if (!parseObject.ContainsKey("count"))
            {
                parseObject.Add("count", 1);
            }
            else
            {
                parseObject["count"] = parseObject.Get<int>("count") + 1;
            }

        save = parseObject.SaveAsync();
        while (save != null && !save.IsCompleted)
            yield return null;

        if (save.IsFaulted)
        {
            foreach (var error in save.Exception.InnerExceptions)
            {
                ParseException parseException = (ParseException)error;
                Debug.Log("ParseSubmitScoreInUserInfo Error:  " + parseException.Message + ",  " + parseException.Code);
            }
        }
        Debug.Log("ParseSubmitScoreInUserInfo Finished!");
        #endregion Save Result
    }

    #endregion Add column for SaveData

    // Tool
	public void GetPicture (string url, SocialPictureCallback callback)
	{
		StartCoroutine (CoroutineGetPicture (url, callback));
	}

	/// <summary>
	/// Waits for the download to end, then passes the resulting texture to the callback, which must
	/// not be null.
	/// </summary>
	IEnumerator CoroutineGetPicture (string url, SocialPictureCallback callback) {
		WWW www = new WWW (url);
		yield return www;
		callback (www.texture);
	}
}
