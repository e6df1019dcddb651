/*
 * Drives one character card in the lobby. It loads the character at position index from the
 * character config, then fills the card sprite, the name and the skill-detail labels. It also
 * switches the select button between a plain select look and a price look. The load runs only on
 * the first call, so the CharacterData property, ShowCost and HideCost all see filled labels.
 * Selected asks the lobby to unselect other buttons before disabling this one.
 */
using UnityEngine;
using NorriLix;

public class CharacterInfoScript : MonoBehaviour {
	
	public int index;
	
	public UIButton petBT;
	public UILabel nameLB;
	public UILabel activeSkillDetailLB;
	public UILabel passiveSkillDetailLB;
	public UISprite cardSpr;
	
	private PlayerProfile playerProfile;
	
	private CharacterData characterData;
	private SkillData activeSkillData;
	private SkillData passiveSkillData;
	
	/// <summary>
	/// Reading this property also fills the card UI the first time, as a side effect of
	/// FindCharacterData.
	/// </summary>
	public CharacterData CharacterData
	{
		get{
			FindCharacterData();
			return characterData;
		}
	}
	
	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	
	public void ShowCost()
	{
		FindCharacterData();
		// Owned characters and VIP mode both get the select sprites. Otherwise the price sprite is
		// picked by exact cost, so a cost of 10000 gives the 10k art. A cost matching none of the
		// four values keeps the button's current sprites.
		if(playerProfile.characterList.Contains(characterData.id) || VIPManager.Instance.IsVIPMode){
			petBT.normalSprite = "BTNSelect";
			petBT.hoverSprite = "BTNSelect";
			petBT.pressedSprite = "BTNSelectAc";
		}else{
			if(characterData.cost==10000){
				petBT.normalSprite = "BTN10k";
				petBT.hoverSprite = "BTN10k";
				petBT.pressedSprite = "BTN10kAc";
			}else if(characterData.cost==20000){
				petBT.normalSprite = "BTN20k";
				petBT.hoverSprite = "BTN20k";
				petBT.pressedSprite = "BTN20kAc";
			}else if(characterData.cost==30){
				petBT.normalSprite = "BTN30Diamond";
				petBT.hoverSprite = "BTN30Diamond";
				petBT.pressedSprite = "BTN30DiamondAc";
			}else if(characterData.cost==50){
				petBT.normalSprite = "BTN50Diamond";
				petBT.hoverSprite = "BTN50Diamond";
				petBT.pressedSprite = "BTN50DiamondaC";
			}
			petBT.SetState(UIButtonColor.State.Normal, true);
		}
	}
	
	public void HideCost()
	{
		FindCharacterData();
		petBT.normalSprite = "BTNSelect";
		petBT.hoverSprite = "BTNSelect";
		petBT.pressedSprite = "BTNSelectAc";
		petBT.SetState(UIButtonColor.State.Normal, true);
	}
	
	private void FindCharacterData()
	{
		// characterData doubles as the loaded flag: once it is set, later calls skip the whole
		// block, so changing index afterwards has no effect.
		if(characterData==null){
			playerProfile = (Local.GetProfile(typeof(PlayerProfile)) as PlayerProfile);
			characterData = (Local.GetConfig(typeof(CharacterConfig)) as CharacterConfig).characterDataList[index];
			cardSpr.spriteName = characterData.cardSpriteName;
			cardSpr.MakePixelPerfect();
			nameLB.text = characterData.characterName;
			SkillConfig skillConfig = (Local.GetConfig(typeof(SkillConfig)) as SkillConfig);
			// Each skill ID is sorted by its type. If several skills share a type, the last one
			// wins, and types other than passive or active are ignored. A slot left empty shows a
			// dash.
			foreach (string s in characterData.skillIDList) {
				SkillData skillData = skillConfig.GetSkillDataByID(s);
				if(skillData.type=="passive"){
					passiveSkillData = skillData;
				}else if(skillData.type=="active"){
					activeSkillData = skillData;
				}
			}
			if(passiveSkillData==null){
				passiveSkillDetailLB.text = "-";
			}else{
				passiveSkillDetailLB.text = passiveSkillData.detail;
			}
			if(activeSkillData==null){
				activeSkillDetailLB.text = "-";
			}else{
				activeSkillDetailLB.text = activeSkillData.detail;
			}
		}  
	}
	
	public void Selected()
	{
		LobbyController.Instance.UnselectedPetBT();
		petBT.isEnabled = false;
	}
	
	public void UnSelected()
	{
		petBT.isEnabled = true;
		ShowCost();
	}
}
