// The kinds of period (time-limited) mission MissionController counts.
public enum PeriodMissionType
{
	NONE, SCORETARGET, LEVELUP, USESKILL, OVERTAKE
}
