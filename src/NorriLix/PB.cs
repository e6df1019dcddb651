// Readies the NorriLix framework once: every config and the live profiles.
using System;
using System.Linq;

namespace NorriLix
{
	public static class PB
	{
		private static bool ready;

		public static void Init()
		{
			if (ready)
			{
				return;
			}
			ready = true;
			foreach (Type _type in typeof(BentoConfig).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BentoConfig))))
			{
				Local.GetConfig(_type);
			}
			Local.GetProfileKatsu();
		}

		// For the host: forgets configs, profiles and sign-in, so the next Init reads the new data folder.
		public static void Reset()
		{
			ready = false;
			Local.Reset();
			Social.Reset();
		}
	}
}
