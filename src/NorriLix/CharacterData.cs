/*
 * One character record read by XmlSerializer. ID, Rank and Cost come from attributes, the names
 * from child elements, and the skill ids from SkillID items inside a Skills element.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace NorriLix
{
	public class CharacterData 
	{
		[XmlAttribute("ID")]
		public string id;
		[XmlElement("Name")]
		public string characterName;
		/// <summary>
		/// Also the child object name AnimationCharacterControl looks up to find this character's
		/// animation.
		/// </summary>
		[XmlElement("CardName")]
		public string cardSpriteName;
		[XmlElement("ModelName")]
		public string modelName;
		[XmlAttribute("Rank")]
		public string rank;
		[XmlAttribute("Cost")]
		public int cost;

		[XmlArray("Skills")]
		[XmlArrayItem("SkillID")]
		public List<string> skillIDList;
	}
}
