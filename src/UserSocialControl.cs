// One leaderboard row (top friends, top world, player of the week, overtake): rank, name, score, VIP mark, pet and picture.
using UnityEngine;
using NorriLix;

public class UserSocialControl : MonoBehaviour
{
	public UIDragScrollView dragScrollView;
	public UILabel rankLabel;
	public UILabel nameLabel;
	public UILabel scoreLabel;
	public GameObject vipMark;
	public UISprite petSprite;
	public UITexture picTexture;

	UserInfo userInfo;
	bool hasPicture;

	// Rows look the same on the friends and the world board (isTopWorld).
	public void SetupData(int rank, UserInfo _userInfo, UIScrollView mainScrollView, bool isTopWorld)
	{
		dragScrollView.scrollView = mainScrollView;
		SetupOvertakeData(rank - 1, _userInfo);
	}

	/// <summary>
	/// index is the row's place in CloudControl.TopFriend (from 0); the rank shown is one more.
	/// </summary>
	public void SetupOvertakeData(int index, UserInfo _userInfo)
	{
		userInfo = _userInfo;
		hasPicture = false;
		rankLabel.text = (index + 1) + string.Empty;
		nameLabel.text = userInfo.firstName + " " + userInfo.lastName;
		scoreLabel.text = userInfo.score + string.Empty;
		vipMark.SetActive(userInfo.isVip);

		// The pet of the score row, or else the one of the player's saved profile.
		string pet = userInfo.currentChar;
		if (string.IsNullOrEmpty(pet) && userInfo.userProfile != null)
		{
			pet = userInfo.userProfile.currentCharacter;
		}
		CharacterData petData = (Local.GetConfig(typeof(CharacterConfig)) as CharacterConfig).GetCharacterDataByID(pet);
		petSprite.gameObject.SetActive(petData != null);
		if (petData != null)
		{
			petSprite.spriteName = petData.cardSpriteName;
		}
	}

	void Update()
	{
		// The picture may arrive after setup, so it is polled until present, as MailControl does.
		if (!hasPicture && userInfo != null && userInfo.picture != null)
		{
			hasPicture = true;
			picTexture.mainTexture = userInfo.picture;
		}
	}
}
