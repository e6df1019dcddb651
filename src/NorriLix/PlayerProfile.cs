/*
 * Persisted player state: identity, currencies, experience, high score, invite counters, dialogs
 * the player has silenced, and the selected and owned characters. Heart is held as a string like
 * Money and Diamond, while Exp and HighScore are ints.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using NorriLix;

namespace NorriLix
{
	public class PlayerProfile : BentoProfile
	{
		public string Name;
		public string LastName;
		public string UserID;
		 // store money and diamond for avoiding client hack
		public string Money;
		public string Diamond;

		public int Exp;
		public int HighScore;
		public string Heart;
		public int IsCheckShowTopRank;

		// invite
		public int inviteTime;
		public int inviteCnt;

		// dialog setting, don't show this dialog again
		public List<string> NotShowAgainList;

		// playing
		[XmlElement("CurrentVIPCharacter")]
		public string currentVIPCharacter;
		[XmlElement("CurrentCharacter")]
		public string currentCharacter;
		/// <summary>
		/// Owned character ids serialize as Character items under a MyCharacter element.
		/// </summary>
		[XmlArray("MyCharacter")]
		[XmlArrayItem("Character")]
		public List<string> characterList;
	}
}
