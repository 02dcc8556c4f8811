/*
 * Fills one shop row from an item data entry. Set stores the item and calls UpdateItem, which
 * looks up whether the player already owns it, fills the icon, name, description, price and rank
 * badges, then switches the buy, sell and equipped buttons. UpdateButtons does nothing while the
 * object is inactive, so OnEnable runs it again when the row appears. Each button collider is
 * switched to match whether its button is active.
 */
using UnityEngine;

public class BlackMarketItem : MonoBehaviour 
{
	public UILabel itemNameLabel ;
	public CurrencyLabel priceLabel ;
	public CurrencyLabel fullPriceLabel ;
	public UISprite iconSprite ;
	public UIAssetBundleSprite assetBundleIconSprite ;
	public UISprite rankBadgeSprite ;
	public UISprite rankBigBadgeSprite ;
	public UILabel descriptionLabel ;
	public GameObject badgeRoot ;
	public UILabel badgeLabel ;
	
	public GameObject buyButton ;
	public Collider buyCollider ;
    public GameObject sellButton ;
	public Collider sellCollider;
	public GameObject equippedButton ;

	public UIButtonMessageWithParam[] parameterButtons ;
	
	protected ProfileManager profileManager ;
	protected ItemDataManager itemDataManager ;
	
	protected ItemData targetItemData = null ;
	protected InventoryItem targetInventoryItem = null ;

	public Transform tutorialArrowPos ;
	/// <summary>
	/// Multiplier for the icon's x and y scale; at 1 the icon keeps its natural size.
	/// </summary>
	public float iconScale = 1f;
	private Vector3 assetBundleIconBaseScale ;
	private bool assetBundleIconBaseScaleSet = false ;
	
	private void Awake()
	{
		profileManager = GameApp.Instance.ProfileManager ;
		itemDataManager = GameApp.Instance.ItemDataManager ;
	}
	
	public virtual void UpdateItem()
	{
		if( targetItemData != null )
		{
			// A non-null result means the player owns the item, which decides both the price shown
			// and the buttons.
			targetInventoryItem = profileManager.PlayerProfile.Inventory.GetItem( targetItemData.itemId ) ;
			
			UpdateIcon() ;
			
	        if( itemNameLabel != null )
	        {
	            itemNameLabel.enabled = true ;
	            
	            itemNameLabel.text = Localization.instance.Get( targetItemData.itemName ) ;
	        }	
			
			if( descriptionLabel != null )
			{				
				descriptionLabel.text = Localization.instance.Get( targetItemData.localizedDescription ) ;
			}
			
			if( priceLabel != null )
			{				
				if( targetInventoryItem != null )
				{
					// Owned items show what they sell for instead of a buy price.
					priceLabel.Set( targetInventoryItem.GetSellPrice() ) ;
				}
				else if( targetItemData.BuyPrice.Hard < targetItemData.buyPrice.Hard || targetItemData.BuyPrice.Soft < targetItemData.buyPrice.Soft)
				{
        			// BuyPrice is lower than buyPrice in at least one currency, so both are shown:
        			// for example, buyPrice 100 soft and BuyPrice 80 soft shows 100 with 80 as the
        			// sale price.
        			priceLabel.Set( targetItemData.buyPrice);
					priceLabel.SetSalePrice(targetItemData.BuyPrice);
				}
				else
				{
        			priceLabel.Set( targetItemData.BuyPrice) ;
				}
			}
			
			if( rankBadgeSprite != null )
			{				
				rankBadgeSprite.spriteName = itemDataManager.GetRankPictureName( targetItemData ) ;
			}
			
			if( rankBigBadgeSprite != null )
			{				
				rankBigBadgeSprite.spriteName = itemDataManager.GetRankBigPictureName( targetItemData ) ;
			}
		}
		else if( iconSprite != null )
		{
			// With no item set, only the plain icon is hidden; labels and badges keep whatever
			// they showed before.
			iconSprite.enabled = false ;
		}
		
		UpdateButtons() ;
	}
	
	protected void UpdateButtons()
	{
		// Skipped while inactive; OnEnable calls this again once the row becomes active.
		if (!(bool) this.gameObject.active) 
		{
			return;
		}
		
		if( targetItemData != null )
		{
			if( targetInventoryItem != null )
			{
				if( buyButton != null )
				{
					buyButton.SetActiveRecursively( false ) ;	
				}			
				
				// Equipped items show the equipped button instead of sell, so they cannot be sold
				// from this row.
				if( targetInventoryItem.IsEquippedToAnything )
				{
					if( equippedButton != null )
					{
						equippedButton.SetActiveRecursively( true ) ;
					}
				
					if( sellButton != null )
					{
						sellButton.SetActiveRecursively( false ) ;
					}
				}
				else
				{
					if( equippedButton != null )
					{
						equippedButton.SetActiveRecursively( false ) ;
					}
				
					if( sellButton != null )
					{
						sellButton.SetActiveRecursively( true ) ;
					}
				}
				
				if( badgeRoot != null )
				{
					badgeRoot.SetActiveRecursively( false ) ;
				}
			}
			else
			{
				if( buyButton != null )
				{
					buyButton.SetActiveRecursively( true ) ;
				}
				
				if( equippedButton != null )
				{
					equippedButton.SetActiveRecursively( false ) ;
				}
				
				if( sellButton != null )
				{
					sellButton.SetActiveRecursively( false ) ;
				}
				
				if( badgeRoot != null )
				{
					// For unowned items the badge appears only when a badge string id is set, and
					// that id is localized into the label.
					string badgeValue = targetItemData.BadgeStringId ;
					if (string.IsNullOrEmpty( badgeValue ))
					{
						badgeRoot.SetActiveRecursively( false ) ;
					}
					else
					{
						badgeRoot.SetActiveRecursively( true ) ;
						
						if( badgeLabel != null )
						{
							badgeLabel.text = Localization.instance.Get( badgeValue ) ;
						}
					}
				}
			}
			
			// Reapplies the stored collider state so the colliders match the buttons just
			// switched.
			EnableColliders( collidersEnabled ) ;
		}
	}
	
	bool collidersEnabled = true ;
	
	void EnableColliders( bool active )
	{
		collidersEnabled = active ;
		
		if( active )
		{
			if( buyButton != null && buyCollider != null )
			{
				// A collider is enabled only while its button object is active, so hidden buttons
				// cannot be clicked.
				buyCollider.enabled = buyButton.active ;
			}
			
			if( sellButton != null && sellCollider != null )
			{
				sellCollider.enabled = sellButton.active ;
			}
		}
		else
		{
			if( buyCollider != null )
			{
				buyCollider.enabled = false ;
			}
			
			if( sellCollider != null )
			{
				sellCollider.enabled = false ;
			}
		}
	}
	
	void OnEnable()
	{
		UpdateButtons() ;
	}
	
    public void Set(ItemData item)
    {
        targetItemData = item ;
        UpdateItem() ;
    }
    
    public void SetButtonParameters( GameObject target, object param )
	{
		// Every non-null button gets the same target and parameter, and unassigned slots are
		// skipped.
		for( int i = 0; i < parameterButtons.Length; ++i )
		{
			if( parameterButtons[i] != null )
			{
				parameterButtons[i].target = target ;
				parameterButtons[i].userParam = param ;
			}
		}
	}
	
	void UpdateIcon()
	{
		// The asset bundle icon is used when its details are valid and a bundle sprite is
		// assigned; otherwise the atlas sprite is shown.
		if( targetItemData.iconBundleDetails.IsValid() && assetBundleIconSprite != null )
		{
			if( iconSprite != null )
			{
				iconSprite.enabled = false ;
			}
			
			assetBundleIconSprite.SetBundleDetails( targetItemData.iconBundleDetails ) ;
			
			// Multiplies the scale the icon had before the first call, so repeated calls do not
			// compound; the sprite path resets size first with MakePixelPerfect.
			if (iconScale != 1f)
			{
				if (!assetBundleIconBaseScaleSet)
				{
					assetBundleIconBaseScale = assetBundleIconSprite.transform.localScale;
					assetBundleIconBaseScaleSet = true;
				}
				var scale = assetBundleIconBaseScale;
				scale.x *= iconScale;
				scale.y *= iconScale;
				assetBundleIconSprite.transform.localScale = scale;
			}
		}
		else if( iconSprite != null )
		{	
			iconSprite.enabled = true ;
			
			if( assetBundleIconSprite != null )
			{
				// Hides the bundle icon object so that an icon loaded for an earlier item does not
				// stay visible.
				assetBundleIconSprite.gameObject.SetActiveRecursively( false ) ;
			}
			
			// Falls back to the sprite named unknown when there is no atlas or the atlas lacks the
			// icon name.
			if( iconSprite.atlas != null && iconSprite.atlas.GetSprite( targetItemData.itemIconName ) != null )
			{
				iconSprite.spriteName = targetItemData.itemIconName ;
			}
			else
			{
				iconSprite.spriteName = "unknown" ;
			}
			
			iconSprite.MakePixelPerfect();

			if (iconScale != 1f)
			{
				// For example, a 64 by 64 sprite with iconScale 0.5 becomes 32 by 32; z is left
				// unchanged.
				var scale = iconSprite.cachedTransform.localScale;
				scale.x *= iconScale;
				scale.y *= iconScale;
				iconSprite.transform.localScale = scale;
			}
		}
	}
}
