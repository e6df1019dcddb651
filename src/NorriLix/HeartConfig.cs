/*
 * Lists heart items for sale as plain records; the list starts empty.
 */
using System.Collections.Generic;

namespace NorriLix
{
	public class HeartConfig : BentoConfig
	{
		public List<HeartItem> Items;

		public HeartConfig()
		{
			Items = new List<HeartItem>();
		}
	}

	public class HeartItem
	{
		public string Title;
		public string Description;
		public int Price;
		public int Product;
		public bool Consumable;
	}
}
