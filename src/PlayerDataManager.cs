// Keeps the signed-in player's profile for the scenes and names the pet in play.
using UnityEngine;
using NorriLix;

public class PlayerDataManager : MonoBehaviour
{
	private static PlayerDataManager instance;
	public static PlayerDataManager Instance { get { return instance; } }

	private PlayerProfile playerProfile;

	/// <summary>
	/// The pet in play, read from the live profile so a pet changed in the lobby counts at once:
	/// the VIP pet in VIP mode (the normal one while no VIP pet was picked), else the normal pet.
	/// </summary>
	public string currentCharacter
	{
		get
		{
			if (playerProfile == null)
			{
				GetData();
			}
			if (VIPManager.Instance != null && VIPManager.Instance.IsVIPMode
			    && !string.IsNullOrEmpty(playerProfile.currentVIPCharacter) && playerProfile.currentVIPCharacter != "[string]")
			{
				return playerProfile.currentVIPCharacter;
			}
			return playerProfile.currentCharacter;
		}
	}

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		instance = this;
	}

	// Title start: the next sign-in may load another player's profile.
	public void ClearData()
	{
		playerProfile = null;
	}

	// After the cloud profile has loaded.
	public void GetData()
	{
		playerProfile = Local.GetProfile(typeof(PlayerProfile)) as PlayerProfile;
	}
}
