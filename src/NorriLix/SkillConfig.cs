/*
 * Holds SkillData records and finds the first one with a given id by a linear scan, returning null
 * when no record matches.
 */
using System.Collections.Generic;

namespace NorriLix
{
	public class SkillConfig : BentoConfig
	{
		public List<SkillData> skillDataList; 

		public SkillConfig()
		{
			skillDataList = new List<SkillData>();
		}

		public SkillData GetSkillDataByID(string id)
		{
			foreach (SkillData _sData in skillDataList)
			{
				if (_sData.id == id)
				{
					return _sData;
				}
			}
			
			return null;
		}
	}
} 
