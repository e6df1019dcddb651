/*
 * Lists money items for sale as plain records with a title, a description, an integer price and
 * product, and a consumable flag.
 */
using System.Collections.Generic;

namespace NorriLix
{
	public class MoneyConfig : BentoConfig
	{
		public List<MoneyItem> Items;

		public MoneyConfig()
		{
			Items = new List<MoneyItem>();
		}
	}

	public class MoneyItem
	{
		public string Title;
		public string Description;
		public int Price;
		public int Product;
		public bool Consumable;
	}
}
