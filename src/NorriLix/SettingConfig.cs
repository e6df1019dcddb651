/*
 * Game tuning values: play time, scoring per card, invite limit, heart timer and hint item time,
 * plus grouped combo and bomb thresholds, animation timings, a coin range and two UI label texts.
 */
using System.Xml.Serialization;

namespace NorriLix
{
	public class SettingConfig : BentoConfig
	{
		public int MaxInviteFriendsPerDay;
		public int GamePlayTime;
		public int ScorePerCard;
		public int ScorePerMyCharacterCard;
		public int MaxPowerMyCharacter;
		public int MinuteToGetHeart;
		public int TimeHintItem;

		/// <summary>
		/// Each group is its own named XML element. ComboAndBombData and RandomData keep their
		/// values as attributes, while AnimationData and LabelData use child elements.
		/// </summary>
		[XmlElement("ComboAndBombData")]
		public ComboAndBombData comboData;

		[XmlElement("AnimationData")]
		public AnimationData animationData;

		[XmlElement("RandomData")]
		public RandomData randomData;

		[XmlElement("LabelData")]
		public LabelData labelData;
	}

	public class ComboAndBombData
	{
		[XmlAttribute]
		public int ComboToBomb;
		[XmlAttribute]
		public int NumberBombToDestroyAll;

		[XmlAttribute]
		public int ScoreToSpawnLightning;
		[XmlAttribute]
		public int NumberToSpawnFreeCard;
	}

	public class AnimationData
	{
		public float FlipCardDuration;
		public float WaitingCardDuration;
		public float WaitingShowCard;
		public float WaitingNextStep;
		public float WaitingDestroy;

		public float SelectedCardScaleDuration;
		public float SelectedCardScale;
	}

	public class RandomData
	{
		[XmlAttribute("MinCoin")]
		public int minCoin;
		[XmlAttribute("MaxCoin")]
		public int maxCoin;
	}

	public class LabelData
	{
		public string BoostItemNotEnoughMoneyLabel;
		public string BoostItemNormalDescription;
	}
}
