/*
 * One skill record: ID and Type come from XML attributes, and the name, detail and ability come
 * from child elements.
 */
using System.Xml.Serialization;

namespace NorriLix
{
	public class SkillData 
	{
		[XmlAttribute("ID")]
		public string id;
		[XmlElement("Name")]
		public string skillName;
		[XmlElement("Detail")]
		public string detail;
		[XmlElement("Ability")]
		public string ability;
		[XmlAttribute("Type")]
		public string type;
	}
}
