/*
 * Fills one level row. Init writes "Level " followed by the level number and stores the item data.
 * It sets the crit label to "?" only when that data has levelData, and leaves the other labels as
 * they are.
 */
using UnityEngine;

[AddComponentMenu("Scripts/UI/UpgradeItem")]
public class UpgradeItem : MonoBehaviour
{
	public UILabel	levelLabel;
	public UILabel	powerLabel;
	public UILabel	damageLabel;
	public UILabel	rpmLabel;
	public UILabel	critLabel;
	public UILabel	priceLabel;
	
	private string priceString;
	public string PriceString
	{
		get {return this.priceString;}
	}
	
	private int price;
	public int Price
	{
		get {return this.price;}
	}
	
	private ItemData target;
	
	// Use this for initialization
	private void Start()
	{
	}	
	
	public void Init(ItemData targetIn, int level)
	{
		this.levelLabel.text = "Level " + level;
		this.target = targetIn;
		
		if(this.target.levelData == null)
		{
			return;
		}
		this.critLabel.text = "?";
	}
}
