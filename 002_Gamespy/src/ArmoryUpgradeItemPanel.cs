/*
 * Shows an item's name, icon and buy price, and sets two upgrade slots to the given level and the
 * next, with the second slot supplying the upgrade price.
 */
using UnityEngine;

[AddComponentMenu("")]
public class ArmoryUpgradeItemPanel : MonoBehaviour 
{
	public  UILabel priceLabel ;
	public UILabel nameLabel ;
	public UISprite iconSprite ;
	public UpgradeItem[] upgradeItem ;	
	int level ;	
	
	public void Init(ItemData item, int itemLevel)
	{
		level = itemLevel ;
		if(item != null)
		{
			nameLabel.text =item.itemName ;
			if(iconSprite != null)
			{
				// A missing atlas or missing icon name falls back to the "unknown" sprite.
				if(iconSprite.atlas != null && iconSprite.atlas.GetSprite(item.itemIconName)!=null)
				{
					iconSprite.spriteName = item.itemIconName ;
				}
				else
				{
					iconSprite.spriteName ="unknown" ;
				}		
				iconSprite.MakePixelPerfect() ;						
			}
			priceLabel.text = item.buyPrice.ToString() ;
			
			// The array needs at least two slots: with level 2, slot 0 gets level 2 and slot 1
			// gets level 3.
			upgradeItem[0].Init(item, level);
			upgradeItem[1].Init(item, level+1) ;			
		}				
	}	
	
	void Start () 
	{
	
	}	
	
	void Update () 
	{	
	
	}
	
	/// <summary>
	/// Reflects the next level only after Init has run.
	/// </summary>
	public string UpgradePriceString()
	{
		return upgradeItem[1].PriceString ;
	}
	
	public int UpgradePrice()
	{
		return upgradeItem[1].Price ;
	}
}
