/*
 * Stores the daily and period missions with their progress targets. IsComplete is a string written
 * as an XML attribute, and a new mission starts it as the text false.
 */
using System.Xml.Serialization;

namespace NorriLix
{
	public class MissionProfile : BentoProfile
	{
		public int DailyProcessTarget;
		public int PeriodProcessTarget;

		public MissionData DailyMission;
		public MissionData PeriodMission;
	}

	public class MissionData
	{
		[XmlAttribute("IsComplete")]
		public string IsComplete;
		public long MissionTime;
		public string Condition;
		public int Target;
		public string Reward;
		public int RewardAmount;

		public MissionData() 
		{
			IsComplete = "false";
		}
	}
}		
