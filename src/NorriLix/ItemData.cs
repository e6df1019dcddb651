/*
 * One item record: ID and Cost come from XML attributes, and the name, detail and ability come
 * from child elements.
 */
using System.Xml.Serialization;

namespace NorriLix
{
	public class ItemData 
	{
		[XmlAttribute("ID")]
		public string id;
		[XmlElement("Name")]
		public string itemName;
		[XmlAttribute("Cost")]
		public int cost;
		[XmlElement("Detail")]
		public string detail;
		[XmlElement("Ability")]
		public string ability;
	}
}
