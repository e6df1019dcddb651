// Bases of the NorriLix configs and profiles, and the list of live profiles.
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace NorriLix
{
	public abstract class BentoConfig
	{
	}

	public abstract class BentoProfile
	{
		public string GetXML()
		{
			StringWriter _writer = new StringWriter();
			new XmlSerializer(GetType()).Serialize(_writer, this);
			return _writer.ToString();
		}
	}

	public class Katsu
	{
		public List<BentoProfile> Objects = new List<BentoProfile>();
	}
}
