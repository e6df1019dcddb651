/*
 * Holds the CharacterData records and finds one by id with a linear scan, returning the first
 * match, or null when no record matches.
 */
using System.Collections.Generic;

namespace NorriLix
{
	public class CharacterConfig : BentoConfig
	{
		public List<CharacterData> characterDataList; 

		public CharacterConfig()
		{
			characterDataList = new List<CharacterData>();
		}

		public CharacterData GetCharacterDataByID(string id)
		{
			foreach (CharacterData _cData in characterDataList)
			{
				if (_cData.id == id)
				{
					return _cData;
				}
			}
			
			return null;
		}
	}
} 
