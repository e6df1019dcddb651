// In-app purchases through the app store, and the packs on sale (Resources/Config/IAPConfig.xml).
using System.Collections.Generic;

namespace NorriLix
{
	public static class IAP
	{
		public delegate void PurchaseCallback(bool success, string id);

		public static void Purchase(string id, PurchaseCallback callback)
		{
			Store.AppStore.Purchase(id, _paid => callback(_paid, id));
		}
	}

	public class IAPConfig : BentoConfig
	{
		public List<IAPItem> Items;

		public IAPConfig()
		{
			Items = new List<IAPItem>();
		}
	}

	public class IAPItem
	{
		public string Id;
		public string Title;
		public int Price;
		public string Description;
	}
}
