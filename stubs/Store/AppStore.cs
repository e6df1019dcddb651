// Stand-in for the app store's billing: a purchase answers unpaid unless a test said paid.
using System;
using System.Collections.Generic;

namespace Store
{
	public static class AppStore
	{
		public static readonly List<string> History = new List<string>();
		private static bool paid;

		public static void Reset()
		{
			paid = false;
			History.Clear();
		}

		public static void AnswerPaid(bool isPaid)
		{
			paid = isPaid;
		}

		public static void Purchase(string productId, Action<bool> done)
		{
			History.Add(productId);
			done(paid);
		}
	}
}
