/*
 * Holds ItemData records, which serialize as repeated ItemData elements with no wrapper element,
 * and finds one by id with a linear scan, or returns null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NorriLix
{
	public class ItemConfig : BentoConfig
	{
		[XmlElement("ItemData")]
		public List<ItemData> itemDataList; 

		public ItemConfig()
		{
			itemDataList = new List<ItemData>();
		}

		public ItemData GetItemDataByID(string id)
		{
			foreach (ItemData _iData in itemDataList)
			{
				if (_iData.id == id)
				{
					return _iData;
				}
			}
			
			return null;
		}
	}
} 
