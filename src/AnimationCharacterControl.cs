/*
 * A scene-wide singleton that shows one animated character chosen by id and forwards animation
 * requests to that character's AnimationCharacterScript. On the first Character call, child
 * objects are found by each character's cardSpriteName, hidden and cached in a dictionary; later
 * calls reuse that cache.
 */
using UnityEngine;

using System.Collections.Generic;
using Parse;
using NorriLix;

public enum CharacterAnimationType
{
	IDLE, HAPPY1, HAPPY2, SAD, WIN, TEN_SEC, NONE, HAPPY, WORRY, FRIGHTEN
}

public class AnimationCharacterControl : MonoBehaviour 
{
	private static AnimationCharacterControl instance;

	private CharacterConfig charConfig;
	private AnimationCharacterScript currentChar;
	private Dictionary<string, AnimationCharacterScript> idToCharacterScript = new Dictionary<string, AnimationCharacterScript>();

	void Awake()
	{
		instance = this;
	}

	public static AnimationCharacterControl Instance 
	{
		get { return instance; }
	}

	// Use this for initialization
	void Start () 
	{
		charConfig = Local.GetConfig(typeof(CharacterConfig)) as CharacterConfig;
	}
	
	// Update is called once per frame
	void Update () 
	{
		
	}

	private void FindAllAnimCharacter()
	{
		// The cache is filled only once, so a character whose child object is missing at that
		// moment is skipped and never looked up again.
		if (idToCharacterScript.Count == 0)
		{
			foreach (CharacterData _charData in GamePlayController.Instance.CharConfig.characterDataList)
			{
				if (transform.FindChild(_charData.cardSpriteName) == null) continue;

				AnimationCharacterScript _charScript = transform.FindChild(_charData.cardSpriteName).GetComponent<AnimationCharacterScript>();
				_charScript.gameObject.SetActive(false);
				
				idToCharacterScript.Add(_charData.cardSpriteName, _charScript);
			}
		}
	}

	public void Character(string id)
	{
		FindAllAnimCharacter();

		// An unknown id leaves the current character unchanged; selecting a new one does not
		// deactivate the previous one here.
		if (!idToCharacterScript.ContainsKey(id)) return;

		currentChar = idToCharacterScript[id];
		currentChar.gameObject.SetActive(true);
		currentChar.SetToIdle();
	}

	public void SetTenSec()
	{
		// Calls made before any character has been selected are ignored.
		if (currentChar == null) return;
		
		currentChar.SetTenSec();
	}

	public void ChangeAnimation(CharacterAnimationType type)
	{
		if (currentChar == null) return;

		currentChar.ChangeAnimation(type);
	}
}
