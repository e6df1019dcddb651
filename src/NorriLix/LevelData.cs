/*
 * One level: its number, its exp step and a PercentScore, all read from XML attributes.
 */
using System.Xml.Serialization;

namespace NorriLix
{
	public class LevelData 
	{
		[XmlAttribute("Level")]
		public int level;
		[XmlAttribute("Exp")]
		public int exp;
		[XmlAttribute("PercentScore")]
		public int percentScore;
	}
}
