/*
 * Holds the tutorial steps in a list that starts empty.
 */
using System.Collections.Generic;

namespace NorriLix
{
	public class TutorialConfig : BentoConfig
	{
		public List<TutorData> tutorDataList;

		public TutorialConfig()
		{
			tutorDataList = new List<TutorData>();
		}
	}
} 
