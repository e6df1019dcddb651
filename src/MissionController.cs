/*
 * Picks and tracks a daily mission and a time-bound period mission, storing both with their
 * progress in the local mission profile. Loading is a chain of coroutines: LoadAll fetches the
 * DailyMission objects, then the server time, then the PeriodMission objects, and only then runs
 * CheckAndSetMission, which chooses missions and saves the profile. Update keeps the fetched
 * server time moving with real time, and that clock decides which period mission is live and
 * whether period progress still counts. GetProfile loads the profiles and fills empty mission
 * slots, so it runs before profile fields are read.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using NorriLix;
using Parse;

public class MissionController : MonoBehaviour {
	
	
	
	private static MissionController instance;
	
	/// <summary>
	/// Candidates for the daily pick, filled from the backend in GetAllDailyMission.
	/// </summary>
	private List<MissionObject> dailyMissionList = new List<MissionObject>();
	/// <summary>
	/// The period mission whose start and end times contain the server time; it stays null while
	/// none has matched.
	/// </summary>
	private MissionObject currentPeriodMission;
	private List<MissionObject> periodMissionList = new List<MissionObject>();
	
	/// <summary>
	/// Server-based clock, set from the getTime result and advanced by Update; period progress and
	/// completion compare its ticks with the stored end ticks.
	/// </summary>
	public DateTime DateTime {
		get{ return dateTime;}
		set{ dateTime = value; }
	}
	
	public DailyMissionType currentDailyMissionType = DailyMissionType.NONE;
	public PeriodMissionType currentPeriodMissionType = PeriodMissionType.NONE;
		
	
	private LevelConfig levelConfig;
	private MissionProfile missionProfile;
	private PlayerProfile playerProfile;
	
	/// <summary>
	/// Set once the server time has been parsed; until then Update leaves dateTime untouched.
	/// </summary>
	private bool isNeedUpdateDateTime;
	private DateTime dateTime;
	private float cntDateTime;
	private int lastSecond;
	
	public static MissionController Instance{
		get { return instance; }
	}
	
	void Awake () {
	
		instance = this;
	}

	
	// Use this for initialization
	void Start () {
		
		levelConfig = Local.GetConfig(typeof(LevelConfig)) as LevelConfig;
		// Without internet nothing loads here; LoadAll can be called later to start the chain.
		if(CloudControl.IsConnectingInternet) {
			LoadAll();
		}
		
	}
	
	public void LoadAll(){
		
		StartCoroutine(GetAllDailyMission());
	}
	
	void Update(){
		
		if(isNeedUpdateDateTime) {
			cntDateTime += RealTime.deltaTime;
			// Once a whole second has built up it is added to dateTime and only the fraction
			// stays, e.g. cntDateTime 1.3 adds one second and leaves 0.3.
			if((int)cntDateTime != lastSecond) {
				dateTime = dateTime.AddSeconds((int)cntDateTime);
				cntDateTime -= (int)cntDateTime;
			}
		}
		
	}
	
	#region Daily Mission
	private IEnumerator GetAllDailyMission(){
		
		ParseQuery<ParseObject> query = ParseObject.GetQuery("DailyMission");
		IEnumerable<ParseObject> parseDailyMissionList = null;
		// Any failed query leaves the list null and no missions are added, yet the server time,
		// the period list and CheckAndSetMission still follow.
		var task = query.FindAsync ().ContinueWith(t => {
			if (t.IsCompleted){
				 parseDailyMissionList = t.Result;
			}
		});
		// Waits a frame at a time until the query and its continuation finish, so the list is read
		// only after the continuation has stored it.
		while(!task.IsCompleted){
				yield return null;
		}
		
		if(parseDailyMissionList != null) {
			foreach(ParseObject parseObject in parseDailyMissionList) {
				
				string Condition = parseObject.Get<string>("Condition");
				int Target = parseObject.Get<int>("Target");
				string Reward = parseObject.Get<string>("Reward");
				int RewardAmount = parseObject.Get<int>("RewardAmount");
				
				MissionObject newMission = new MissionObject();
				newMission.condition = Condition;
				newMission.target = Target;
				newMission.reward = Reward;
				newMission.rewardAmount = RewardAmount;
				
				dailyMissionList.Add(newMission);
			}
		}
		
		// Daily and period selection run once the server time and the period list have arrived.
		StartCoroutine(GetAndSetTime());
	}
	
	public void CheckAndSetMission(){
		CheckTimeupAndSetDailyMission();
		CheckAndSetPeriodMission();
		
		Cloud.SaveProfile();
	}
	
	
	
	private void CheckTimeupAndSetDailyMission() {
		GetProfile();
		Debug.Log("MissionTime: " + missionProfile.DailyMission.MissionTime + 
		          " TimeStamp: " + CloudControl.Instance.TimeStamp +
		          " oneDayToSeconds: " + CloudControl.oneDayToSeconds);
		Debug.Log("IsDailyTimeUp: " + IsDailyTimeUp());
		
		// A MissionTime of 0 means no daily mission has been assigned yet.
		if(missionProfile.DailyMission.MissionTime == 0 || IsDailyTimeUp()) {
			SetDailyMission();
		}
		// Runs even when no new mission was chosen, so a mission stored in an earlier session also
		// sets the type.
		SetDailyType();
		
	}
	
	
	
	
	private void SetDailyMission(){
		
		// Private-network players never get a new daily mission; nor does anyone while the backend has
		// given none.
		if(NorriLix.Social.Network == NorriLix.Social.SocialNetwork.Private || dailyMissionList.Count == 0) return;
		
		missionProfile.DailyProcessTarget = 0;
		
		MissionData newData = new MissionData();
		// Random.Range with ints excludes the upper bound, so any index from 0 to Count-1 can be
		// picked.
		MissionObject randomMission = dailyMissionList[UnityEngine.Random.Range(0, dailyMissionList.Count)];
		newData.Condition = randomMission.condition;
		// Level-up and overtake missions need one occurrence, whatever target the backend gives.
		if(newData.Condition.ToLower() == "levelup" || newData.Condition.ToLower() == "overtake") {
			newData.Target = 1;
		} else {
			newData.Target = randomMission.target;
		}
		newData.Reward = randomMission.reward;
		newData.RewardAmount = randomMission.rewardAmount;
		// Daily MissionTime holds the CloudControl timestamp at assignment, which IsDailyTimeUp
		// measures from.
		newData.MissionTime = CloudControl.Instance.TimeStamp;
		
		missionProfile.DailyMission = newData;
	}
	
	
	
	/// <summary>
	/// Conditions other than the four known ones leave currentDailyMissionType as it was.
	/// </summary>
	private void SetDailyType() {
		if(missionProfile.DailyMission.Condition.ToLower() == "scoretarget") {
			currentDailyMissionType = DailyMissionType.SCORETARGET;
		} else if(missionProfile.DailyMission.Condition.ToLower() == "levelup") {
			currentDailyMissionType = DailyMissionType.LEVELUP;
		} else if(missionProfile.DailyMission.Condition.ToLower() == "useskill") {
			currentDailyMissionType = DailyMissionType.USESKILL;
		} else if(missionProfile.DailyMission.Condition.ToLower() == "overtake") {
			currentDailyMissionType = DailyMissionType.OVERTAKE;
		}
	}
	
	public bool IsDailyNeedShowComplete() {
		GetProfile();
		
		// IsComplete is a string, so only the exact text false counts as not yet claimed; a target
		// of 0 never shows.
		if(missionProfile.DailyMission.Target > 0 && missionProfile.DailyProcessTarget >= missionProfile.DailyMission.Target &&
		   missionProfile.DailyMission.IsComplete == "false") {
			return true;
		}
		
		return false;
	}
	
	private bool IsDailyTimeUp() {
		
		// E.g. a mission assigned at timestamp 1000 is due once TimeStamp reaches 1000 +
		// oneDayToSeconds.
		return (CloudControl.Instance.TimeStamp - missionProfile.DailyMission.MissionTime >= CloudControl.oneDayToSeconds);
	}
	
	public void AddProcessDailyMission(DailyMissionType _dailyType, int value){
		
		if(NorriLix.Social.Network == NorriLix.Social.SocialNetwork.Private) return;
		
		GetProfile();
		
		if(_dailyType == currentDailyMissionType) {
			
			// Other types add up; level-up replaces progress with the given value, which against
			// the forced target of 1 completes on any value of 1 or more.
			if(_dailyType != DailyMissionType.LEVELUP) {
				missionProfile.DailyProcessTarget += value;
			} else {
				missionProfile.DailyProcessTarget = value;
			}
		}
	
	}
	#endregion
	
	#region Period Mission
	private void CheckAndSetPeriodMission() {
		
		GetProfile();
		
		// A new period mission is needed when none is stored, none is live, or the stored one ends
		// at a different time than the live one.
		if(missionProfile.PeriodMission.MissionTime == 0 ||
		   currentPeriodMission == null || 
		   missionProfile.PeriodMission.MissionTime != currentPeriodMission.endTime.Ticks) {
		
			SetPeriodMission();
		}
		
		SetPeriodType();
	}
	
	private void SetPeriodMission() {
		
		if(NorriLix.Social.Network == NorriLix.Social.SocialNetwork.Private) return;
		
		// Progress is reset before the checks below, so both early returns also leave it at 0.
		missionProfile.PeriodProcessTarget = 0;
		
		MissionData newData = new MissionData();
		
		// With no live period mission an empty record is stored, which SetPeriodType maps to NONE.
		if(currentPeriodMission == null) {
			missionProfile.PeriodMission = newData;
			return;
		}
		
		if(missionProfile.PeriodMission.IsComplete == "true" &&
		   missionProfile.PeriodMission.MissionTime == currentPeriodMission.endTime.Ticks) {
			return;
		}
		
		Debug.Log("-- SetPeriodMission --");
		newData.Condition = currentPeriodMission.condition;
		if(newData.Condition.ToLower() == "levelup" || newData.Condition.ToLower() == "overtake") {
			newData.Target = 1;
		} else {
			newData.Target = currentPeriodMission.target;
		}
		newData.Reward = currentPeriodMission.reward;
		newData.RewardAmount = currentPeriodMission.rewardAmount;
		// Period MissionTime holds the end time in DateTime ticks, unlike the daily timestamp;
		// matching it against endTime.Ticks tells periods apart.
		newData.MissionTime = currentPeriodMission.endTime.Ticks;
		
		missionProfile.PeriodMission = newData;
	}
	
	/// <summary>
	/// Unlike the daily type, an empty or unknown condition maps to NONE.
	/// </summary>
	private void SetPeriodType() {
		
		if(missionProfile.PeriodMission == null) {
			currentPeriodMissionType = PeriodMissionType.NONE;
			return;
		}
		
		if(String.IsNullOrEmpty(missionProfile.PeriodMission.Condition)) {
			currentPeriodMissionType = PeriodMissionType.NONE;
		} else if(missionProfile.PeriodMission.Condition.ToLower() == "scoretarget") {
			currentPeriodMissionType = PeriodMissionType.SCORETARGET;
		} else if(missionProfile.PeriodMission.Condition.ToLower() == "levelup") {
			currentPeriodMissionType = PeriodMissionType.LEVELUP;
		} else if(missionProfile.PeriodMission.Condition.ToLower() == "useskill") {
			currentPeriodMissionType = PeriodMissionType.USESKILL;
		} else if(missionProfile.PeriodMission.Condition.ToLower() == "overtake") {
			currentPeriodMissionType = PeriodMissionType.OVERTAKE;
		} else {
			currentPeriodMissionType = PeriodMissionType.NONE;
		}
	}
	
	public void AddProcessPeriodMission(PeriodMissionType _type, int value){
		
		if(NorriLix.Social.Network == NorriLix.Social.SocialNetwork.Private || currentPeriodMissionType == PeriodMissionType.NONE) return;
		
		GetProfile();
		
		// Progress counts only before the period ends on the server clock; once DateTime.Ticks
		// reaches the stored end ticks, further calls change nothing.
		if(_type == currentPeriodMissionType && DateTime.Ticks < missionProfile.PeriodMission.MissionTime) {
			
			if(currentPeriodMissionType != PeriodMissionType.LEVELUP) {
				missionProfile.PeriodProcessTarget += value;
			} else {
				missionProfile.PeriodProcessTarget = value;
			}
		}
		
	}
	
	public bool IsPeriodNeedShowComplete() {
		GetProfile();
		// Also false once the period has ended by the server clock, even when the target was met.
		if(!String.IsNullOrEmpty(missionProfile.PeriodMission.Condition) && missionProfile.PeriodMission.MissionTime > DateTime.Ticks &&
		   missionProfile.PeriodMission.Target > 0 && missionProfile.PeriodProcessTarget >= missionProfile.PeriodMission.Target &&
		   missionProfile.PeriodMission.IsComplete == "false") {
			return true;
		}
		
		return false;
	}
	
	
	
	#region GetAndSetTime
	private IEnumerator GetAndSetTime(){
		
		Debug.Log("GetAndSetTime");
		string _timeStr = string.Empty;
		// The continuation writes the result; a faulted call logs each inner exception and a
		// canceled one leaves the string empty.
		var timeTask = ParseCloud.CallFunctionAsync<string>("getTime", new Dictionary<string, object>()).ContinueWith(t => {
			
			if(t.IsFaulted) {
				foreach(Exception ex in t.Exception.InnerExceptions) {
					ParseException pe = ex as ParseException;
					Debug.Log ("Parse CloudCallStr Error:  " + ex.Message + (pe != null ? ",  " + pe.Code : ""));
				}
			} else if(!t.IsCanceled) {
				_timeStr = t.Result;
			}
		});
		
		while(!timeTask.IsCompleted) {
			
			yield return null;
		}
		
		Debug.Log("TimeStr: " + _timeStr);
		// A failed call leaves no time, and nothing is set until LoadAll runs again.
		if(_timeStr == string.Empty) yield break;
		string[] _timeArr = _timeStr.Split(' ');
		// Reorders space-separated fields 2, 1, 3 and 4 into day, month name, year and time for
		// the exact format below; a reply with fewer than five fields throws here.
		string _newTime = _timeArr[2] + "/" + _timeArr[1] + "/" + _timeArr[3] + " " + _timeArr[4];
		// InvariantCulture lets the English month abbreviation parse whatever the device locale.
		dateTime = DateTime.ParseExact(_newTime, "dd/MMM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
		
		isNeedUpdateDateTime = true;
		
		Debug.Log("Start _dateTime: " + dateTime.ToString());
		Debug.Log("Local _dateTime: " + dateTime.ToLocalTime().ToString());
		
		
		// The period list is fetched only after the time is known, because selection compares
		// against it.
		StartCoroutine(GetAllPeriodMission());
	}
	#endregion
	
	#region GetAllPeriodMission
	private IEnumerator GetAllPeriodMission(){
		
		periodMissionList.Clear();
		
		ParseQuery<ParseObject> query = ParseObject.GetQuery("PeriodMission");
		IEnumerable<ParseObject> parsePeriodMissionList = null;
		var task = query.FindAsync ().ContinueWith(t => {
			if (t.IsCompleted){
				parsePeriodMissionList = t.Result;
			}
		});
		while(!task.IsCompleted){
			yield return null;
		}
		
		if(parsePeriodMissionList != null) {
			foreach(ParseObject parseObject in parsePeriodMissionList) {
				
				// Entries lacking either time can't be placed in a period and are skipped.
				if(!parseObject.ContainsKey("StartTime") || !parseObject.ContainsKey("EndTime")) continue;
				
				DateTime _startTime = parseObject.Get<DateTime>("StartTime");
				DateTime _endTime = parseObject.Get<DateTime>("EndTime");
				
				// Start is inclusive and end exclusive; the first matching entry wins and the loop
				// stops.
				if(_startTime <= dateTime && dateTime < _endTime) {
					
					MissionObject newMission = new MissionObject();
					
					string Condition = parseObject.Get<string>("Condition");
					
					// A missing Target stays 0; level-up and overtake later get 1 regardless.
					int Target = 0;
					if(parseObject.ContainsKey("Target")) {
						Target = parseObject.Get<int>("Target");
					}
					string Reward = parseObject.Get<string>("Reward");
					int RewardAmount = parseObject.Get<int>("RewardAmount");
					
					newMission.condition = Condition;
					newMission.target = Target;
					newMission.reward = Reward;
					newMission.rewardAmount = RewardAmount;
					
					newMission.startTime = _startTime;
					newMission.endTime = _endTime;
					
					currentPeriodMission = newMission;
					break;
				}
			}
		}
		
		// Runs even when the query failed, keeping any earlier currentPeriodMission.
		CheckAndSetMission();
	}
	#endregion
	#endregion
	
	/// <summary>
	/// Loads each profile once and replaces null mission slots with empty ones, so callers can read
	/// DailyMission and PeriodMission fields without null checks.
	/// </summary>
	private void GetProfile(){
		if(missionProfile == null) {
			missionProfile = Local.GetProfile(typeof(MissionProfile)) as MissionProfile;
		}
		
		if(playerProfile == null) {
			playerProfile = Local.GetProfile(typeof(PlayerProfile)) as PlayerProfile;
		}
		
		if(missionProfile.DailyMission == null) {
			missionProfile.DailyMission = new MissionData();
		}
		
		if(missionProfile.PeriodMission == null) {
			missionProfile.PeriodMission = new MissionData();
		}
		
	}
	
}
