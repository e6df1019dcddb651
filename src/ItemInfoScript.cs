using UnityEngine;
using NorriLix;

/// <summary>
/// Shows the cost of the shop item at itemIndex in ItemConfig. itemIndex must be a valid index into
/// itemDataList.
/// </summary>
public class ItemInfoScript : MonoBehaviour
{
    public int itemIndex;
    public UIButton bt;
    public UILabel costLB;
    public ItemData itemData;


    // Use this for initialization
    void Start()
    {
        itemData = (Local.GetConfig(typeof (ItemConfig)) as ItemConfig).itemDataList[itemIndex];
        bt = GetComponent<UIButton>();
        costLB.text = itemData.cost + "";
    }
    

	// Update is called once per frame
	void Update () {
	
	}
}
