// The posts the game shares (Resources/Config/SocialConfig.xml).
using System.Collections.Generic;

namespace NorriLix
{
	public class SocialConfig : BentoConfig
	{
		/// <summary>
		/// The constructor starts this list empty, so a config built with no entries holds an empty
		/// list rather than null.
		/// </summary>
		public List<SocialObject> Objects;

		public SocialConfig()
		{
			Objects = new List<SocialObject>();
		}
	}

	public class SocialObject
	{
		public string Id;
		public string Description;
		public string Link;
		public string Name;
		public string Picture;
		public string Caption;
	}
}
