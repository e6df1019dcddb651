using System;

/// <summary>
/// Plain data holder with no checks; unset times stay at DateTime.MinValue.
/// </summary>
public class MissionObject {
	public string condition;	//the main condition of the mission eg. level finish, gem, trophy, char upgrade
	public int target;			//os required amount of mission condition
	public string reward;		//weither currency will be gem or gold
	public int rewardAmount;	//the amount of reward for the mission
	public DateTime startTime;  //generated time of mission
	public DateTime endTime;	//resetting time of mission
}
