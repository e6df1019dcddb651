/*
 * One tutorial step: its text and a picture id, both child elements.
 */
using System.Xml.Serialization;

namespace NorriLix
{
	public class TutorData 
	{
		[XmlElement("Text")]
		public string text;
		[XmlElement("PictureId")]
		public string pictureID;
	}
}
