// The kinds of daily mission MissionController counts (its Condition "scoretarget", "levelup", ...).
public enum DailyMissionType
{
	NONE, SCORETARGET, LEVELUP, USESKILL, OVERTAKE
}
