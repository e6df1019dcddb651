/*
 * Fills one shop button from config on Start. type picks the config (IAP, money, heart or VIP
 * items) and index picks the entry, whose price, title and description go into the labels.
 * Controllers read the stored item back from this component when the button is pressed.
 */
using UnityEngine;
using NorriLix;

public class IAPInfoScript : MonoBehaviour {

	public enum InfoType{IAP, MONEY, HEART, VIP}
	public InfoType type;
	public int index;
	
	public UIButton buyBT;
	public UISprite costSpr;
	public UILabel costLB;
	public UILabel descriptionLB;
	public UILabel gemLB;
	public UISprite gemSpr;
	
	public IAPItem iapItem;
	public MoneyItem moneyItem;
	public HeartItem heartItem;
	/// <summary>
	/// Set only for the IAP and VIP types, as a copy of the item title; IAPController parses it
	/// after dropping its first character.
	/// </summary>
	public string diamondAmount;
	
	void Awake () 
	{
	
	}
	
	// Use this for initialization
	void Start () 
	{
		if(type==InfoType.IAP){
			iapItem = (Local.GetConfig(typeof(IAPConfig)) as IAPConfig).Items[index];
			costLB.text = iapItem.Price+" Baht";
			gemLB.text = iapItem.Title;
			diamondAmount = gemLB.text;
			descriptionLB.text = iapItem.Description;
			gemSpr.spriteName = "Diamond";
		}else if(type==InfoType.MONEY){
			moneyItem = (Local.GetConfig(typeof(MoneyConfig)) as MoneyConfig).Items[index];
			costLB.text = moneyItem.Price+string.Empty;
			gemLB.text = moneyItem.Title;
			descriptionLB.text = moneyItem.Description;
			gemSpr.spriteName = "Money";
			
			costSpr.spriteName = "DiamondBox";
			buyBT.normalSprite = "BTNTrade";
			buyBT.hoverSprite = "BTNTrade";
			buyBT.pressedSprite = "BTNTradeAc";
			buyBT.disabledSprite = "BTNTrade";
		}else if(type==InfoType.HEART){
			heartItem = (Local.GetConfig(typeof(HeartConfig)) as HeartConfig).Items[index];
			costLB.text = heartItem.Price+string.Empty;
			gemLB.text = heartItem.Title;
			descriptionLB.text = heartItem.Description;
			gemSpr.spriteName = "Heart";
			
			costSpr.spriteName = "DiamondBox";
			buyBT.normalSprite = "BTNTrade";
			buyBT.hoverSprite = "BTNTrade";
			buyBT.pressedSprite = "BTNTradeAc";
			buyBT.disabledSprite = "BTNTrade";
		}else if(type==InfoType.VIP)
		{
			iapItem = (Local.GetConfig(typeof(IAPConfig)) as IAPConfig).Items[index];
			costLB.text = iapItem.Price+" Baht";
			gemLB.text = iapItem.Title;
			diamondAmount = gemLB.text;
			descriptionLB.text = iapItem.Description;
		}


		// Runs for every type. VIP entries never set gemSpr's sprite name, so this resizes
		// whatever sprite is already assigned.
		gemSpr.MakePixelPerfect();
	}
	
	/// <summary>
	/// Passes this button, with its loaded iapItem, to VIPUIController.
	/// </summary>
	public void BuyVIP()
	{
		VIPUIController.Instance.TopupVIP(this);
	}
	
	
}
