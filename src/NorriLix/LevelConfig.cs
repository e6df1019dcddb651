/*
 * Treats each LevelData exp as the step up from the previous level, and sums the steps in list
 * order to turn total experience into a level, that level's step, and the progress within it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NorriLix
{
	public class LevelConfig : BentoConfig
	{
		[XmlElement("LevelData")]
		public List<LevelData> levelDataList;

		public LevelConfig()
		{
			levelDataList = new List<LevelData>();
		}

		public LevelData GetDataByExp(int exp)
		{
			if (exp == 0)
			{
				return levelDataList[0];
			}

			int _acc = 0;
			for (int i = 0; i < levelDataList.Count; i++)
			{
				_acc += levelDataList[i].exp;

				if (exp < _acc)
				{
					// With steps 0, 100 and 200, exp 150 first falls under the running sum at 300,
					// on the third entry, so the second entry is returned; 300 or more returns the
					// last entry.
					return levelDataList[i - 1];
				}
			}

			return levelDataList[levelDataList.Count - 1];
		}

		public int GetNextExp(int exp)
		{
			if (exp == 0)
			{
				return levelDataList[1].exp;
			}

			int _acc = 0;
			for (int i = 0; i < levelDataList.Count; i++)
			{
				_acc += levelDataList[i].exp;

				if (exp < _acc)
				{
					// With the same steps, 150 returns 200; past the end, the full sum of 300 is
					// returned.
					return levelDataList[i].exp;
				}
			}

			return _acc;
		}

		public int GetCurrentExp(int exp)
		{
			int _acc = 0;
			foreach (LevelData _levelData in levelDataList)
			{
				_acc += _levelData.exp;
				if (exp < _acc)
				{
					_acc -= _levelData.exp;
					// With the same steps, 150 gives 150 - 100 = 50.
					return exp - _acc;
				}
			}

			return exp;
		}
	}
}
