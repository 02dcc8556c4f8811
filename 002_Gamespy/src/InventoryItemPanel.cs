/*
 * Fills an item card from either an owned inventory item or a catalog item definition. Both Set
 * overloads store the target and call UpdateItem. UpdateItem first resets price, icons and labels
 * to neutral defaults, then fills in name, power, rating, price, frames and attachment-slot
 * indicators. Whether an owned item is present decides the sprite names, whether the sell or buy
 * price is shown, and which buttons remain. Buttons are destroyed rather than hidden, so a later
 * Set on the same panel cannot restore them.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Scripts/UI/ShopItem")]
public class InventoryItemPanel : MonoBehaviour 
{
	// UI refs
	public UILabel itemNameLabel;
	public UISprite itemIconSprite;
	public UILabel itemCountLabel;
	public UISprite frameSprite;
	public UISprite backgroundSprite;
	public UISprite powerFrameSprite;
	public UISprite powerBackgroundSprite;
	public UILabel powerLabel;
	public UILabel itemTypeLabel;
	public UISprite itemRatingSprite;
	public UILabel valueHeaderLabel;
	public UISprite headerSprite;
	public UILabel priceLabel;
	public UISprite scIconSprite;
	public UISprite hcIconSprite;
	public CurrencyLabel currencyLabel;
	public UISprite[] attachmentSprites;
	public GameObject[] attachmentSubpanels;
	public UISprite[] attachmentIconSprites;
	public UISprite[] attachmentFrameSprites;
	public UISprite[] attachmentNewSprites;
	public ControlStateController[] attachmentPanels;
	public GameObject buyButton;
	public GameObject sellButton;
	public GameObject equipButton;
	public UIButtonMessageWithParam[] parameterButtons;

	public InventoryItem targetInventoryItem;
	public ItemData targetItemData;
	
	public UnityEngine.Transform tutorialArrowPos;

	/// <summary>
	/// Looked up on the same GameObject in Awake. If the component is absent this stays null and
	/// the badge update is skipped.
	/// </summary>
	NewBadge newBadgeScript;
	
	void Awake()
	{
		newBadgeScript = GetComponent<NewBadge>();
	}

	/// <summary>
	/// The reset steps run first so values from a previous item do not linger. Everything that
	/// reads targetItemData runs only when it is non-null. The attachment, badge, panel and button
	/// steps after that block run even when there is no item data.
	/// </summary>
	public void UpdateItem()
	{
		if (newBadgeScript != null)
		{
			// Owned items key the badge by inventory id. Catalog items key it by itemId, with the
			// inventory id set to -1. If both targets are null, the badge keeps whatever ids it
			// had before.
			if (targetInventoryItem != null)
			{
				newBadgeScript.itemInventoryId = targetInventoryItem.UniqueId;
				newBadgeScript.itemId = null;
			}
			else if (targetItemData != null)
			{
				newBadgeScript.itemInventoryId = -1;
				newBadgeScript.itemId = targetItemData.itemId;
			}
		}
		
		// Clean
		if (hcIconSprite != null)
		{
			// Default state: hard-currency icon hidden, soft-currency icon shown, price "0", no
			// type text and no rating.
			hcIconSprite.enabled = false;
		}
	
		if (scIconSprite != null)
		{
			scIconSprite.enabled = true;
		}
	
		if (priceLabel != null)
		{
			priceLabel.text = "0";
		}
	
		if (itemTypeLabel != null)
		{
			itemTypeLabel.text = string.Empty;
		}
		
		// Clean more
		if (itemRatingSprite != null)
		{
			itemRatingSprite.enabled = false;
		}
		
		if(currencyLabel) {
			 currencyLabel.Hide();
		}
		
		if(valueHeaderLabel != null) {
			valueHeaderLabel.enabled = false;
		}
		
		if (targetItemData != null)
		{
			if (itemIconSprite != null)
			{
				// Prefixed, so that we don't need to have AtlasCatalog to do reverse lookup.
				itemIconSprite.atlas = UIPrefabsManager.Instance.GetAtlasForItemIcon(targetItemData);

				// Falls back to the "unknown" sprite when there is no atlas or the icon name is
				// not in it. Only a found sprite is made pixel perfect.
				if ((itemIconSprite.atlas != null) &&
					(itemIconSprite.atlas.GetSprite(targetItemData.itemIconName) != null))
				{
					itemIconSprite.spriteName = targetItemData.itemIconName;
					itemIconSprite.MakePixelPerfect();
				}
				else
				{
					itemIconSprite.spriteName = "unknown";
				}
			}
			
			if (itemNameLabel != null)
			{
				// Without a Localization instance, the raw itemName key is shown as the name.
				if (Localization.instance != null)
				{
					itemNameLabel.text = Localization.instance.Get(targetItemData.itemName);
				}
				else
				{
					itemNameLabel.text = targetItemData.itemName;
				}
				
				if (targetInventoryItem != null)
			    {
			        SetWidgetColorPreserveAlpha(itemNameLabel, targetInventoryItem.GetShieldColor());
			    }
			}
			
			if (powerLabel != null)
			{
				string powerText = "0";
				
				// Catalog items read Power at level 0; owned items read it at their own level. The
				// int cast truncates, so a Power of 12.9 shows as "12".
				int level = 0;
				if (targetInventoryItem != null)
				{
					level = targetInventoryItem.level;
				}
				
				float power = targetItemData.GetStatValue("Power", level);
				
				powerText = ((int) power).ToString();
								
				powerLabel.text = powerText;
				
				if (targetInventoryItem != null)
				{
				    SetWidgetColorPreserveAlpha(powerLabel, targetInventoryItem.GetShieldColor());
				}
			}
			
			if (itemRatingSprite != null)
			{
				itemRatingSprite.enabled = true;
				itemRatingSprite.spriteName = GameApp.Instance.ItemDataManager.GetRankPictureName(targetItemData);
			}
			
			if (scIconSprite != null)
			{
				// Both currency icons are cleared again here, so only the shown price's type can
				// re-enable one. If priceLabel is null, or the type is neither Hard nor Soft, both
				// icons stay hidden.
				scIconSprite.enabled = false;
			}
		
			if (hcIconSprite != null)
			{
				hcIconSprite.enabled = false;
			}
	
			// Tracks the currency type of the displayed price. It stays Invalid when neither
			// priceLabel nor currencyLabel is assigned, and that keeps the value header hidden.
			GameCurrencyType type = GameCurrencyType.Invalid;
			
			if (priceLabel != null)
			{
				if (targetInventoryItem != null)
				{
					// Owned items show what they sell for; catalog items show their buy price.
					GameCurrency gc = targetInventoryItem.GetSellPrice();
					
					type = gc.GetType();
					
					priceLabel.text = gc.ToString(false);
					
					switch (gc.GetType())
					{
					case GameCurrencyType.Hard:
						if (hcIconSprite != null)
						{
							hcIconSprite.enabled = true;
						}
						
						break;
					
					case GameCurrencyType.Soft:
						if (scIconSprite != null)
						{
							scIconSprite.enabled = true;
						}
						
						break;
					}
				}
				else
				{
					priceLabel.text = targetItemData.BuyPrice.ToString(false);
	
					type = targetItemData.BuyPrice.GetType();
					
					switch (targetItemData.BuyPrice.GetType())
					{
					case GameCurrencyType.Hard:
						if (hcIconSprite != null)
						{
							hcIconSprite.enabled = true;
						}
						
						break;
					
					case GameCurrencyType.Soft:
						if (scIconSprite != null)
						{
							scIconSprite.enabled = true;
						}
						
						break;
					}
				}
			}
			
			if(currencyLabel)
			{
				if (targetInventoryItem != null)
				{
					GameCurrency gc = targetInventoryItem.GetSellPrice();
			
					type = gc.GetType();
					
					currencyLabel.Set(gc);
				}
				else
				{
					// Discount
					bool hasDiscount = (targetItemData.BuyPrice.Hard < targetItemData.buyPrice.Hard) || (targetItemData.BuyPrice.Soft < targetItemData.buyPrice.Soft);
					// A discount exists when BuyPrice is below buyPrice in either hard or soft
					// currency. Example: buyPrice soft 100 and BuyPrice soft 80 shows 100 as the
					// regular price and 80 as the sale price.
					if (hasDiscount)
					{
						currencyLabel.Set(targetItemData.buyPrice);
						currencyLabel.SetSalePrice(targetItemData.BuyPrice);
					}
					else
					{
						currencyLabel.Set(targetItemData.BuyPrice);
					}
					
					type = targetItemData.BuyPrice.GetType();
				}
			}

			if(valueHeaderLabel != null) {

				// The header appears only for a real, non-zero price.
				if(type != GameCurrencyType.Invalid && type != GameCurrencyType.Zero) {
					valueHeaderLabel.enabled = true;
				}
			}
		
			if (backgroundSprite != null)
			{
				if (targetInventoryItem != null)
				{
					backgroundSprite.spriteName = "Item_Background_Owned";
				}
				else
				{
					backgroundSprite.spriteName = "Item_Background_ForSale";
				}
			}
			
			if (frameSprite != null)
			{
				if (targetInventoryItem != null)
				{
					frameSprite.spriteName = "Item_Frame_Owned";
				}
				else
				{
					frameSprite.spriteName = "Item_Frame_ForSale";
				}
			}
			
			if (powerBackgroundSprite != null && targetInventoryItem != null)
			{
			    SetWidgetColorPreserveAlpha(powerBackgroundSprite, targetInventoryItem.GetShieldColor());
			}

			if (powerFrameSprite != null)
			{
			    if (targetInventoryItem != null)
				{
				    powerFrameSprite.spriteName = "Power_Frame_Owned";
				}
				else
				{
				    powerFrameSprite.spriteName = "Power_Frame_ForSale";
				}
			}

			if (headerSprite != null)
			{
			    headerSprite.spriteName = GameApp.Instance.ItemDataManager.GetHeaderFramePictureName(targetItemData);
			}
			
			if (itemTypeLabel != null)
			{
				itemTypeLabel.text = GameApp.Instance.ItemDataManager.GetItemTypeName(targetItemData);
			}
			
			if (attachmentIconSprites != null)
			{
				// The SLT stat is read at level 0 for a catalog item, and an owned item overrides
				// it with its own value.
				int slotCount = (int) targetItemData.GetStatValue("SLT", 0);
				
				if (targetInventoryItem != null)
				{
			    	slotCount = (int) targetInventoryItem.GetStatValue("SLT");
				}
				
				for (int i = 0; i < attachmentIconSprites.Length; ++i)
				{
					if (attachmentIconSprites[i] == null)
					{
			            continue;
					}
					
					// Attachment icons are rewritten only for owned items. For a catalog item
					// these sprites keep their previous state.
					if (targetInventoryItem != null)
					{
						InventoryItem attachment = targetInventoryItem.GetEquippedItemAtIndex(i);
						if (attachment != null && attachment.ItemData != null)
						{
							string ataachmentItemId = attachment.ItemId;

							// It looks very funny since the sprite is just way too big...
							// but resizing it before packing looks very ugly.
							attachmentIconSprites[i].spriteName = attachment.ItemData.itemIconName;
							// The icon is halved after MakePixelPerfect sets its size, so a
							// 128-unit sprite ends up at 64.
							attachmentIconSprites[i].MakePixelPerfect();
							
							Vector3 wh = attachmentIconSprites[i].transform.localScale;
							attachmentIconSprites[i].transform.localScale = wh * 0.5f;


						}
						else
						{
							// Shown for a slot index with no equipped attachment.
							attachmentIconSprites[i].spriteName = "Attach_Icon_Empty";
							attachmentIconSprites[i].MakePixelPerfect();
						}
						
						attachmentIconSprites[i].enabled = true;
					}
				}
			}
		}
		
		if (attachmentSprites != null)
		{
			// The first attachedCount indicators are lit and the rest unlit. Indices at or past
			// slotCount are hidden. Example: SLT 3, one attachment and four sprites gives lit,
			// unlit, unlit, hidden. With no targets both counts are 0, so all indicators are
			// hidden.
			int attachedCount = 0;
			int slotCount = 0;
			if (targetInventoryItem != null)
			{
				List<InventoryItem> equippedItems = targetInventoryItem.GetEquippedAttachments();
				attachedCount = equippedItems.Count;
				
				slotCount = (int) targetInventoryItem.GetStatValue("SLT");
			}
			else if (targetItemData != null)
			{
				slotCount = (int) targetItemData.GetStatValue("SLT", 0);
			}
	
			for (int i = 0; i < attachmentSprites.Length; ++i)
			{
				if (attachmentSprites[i] == null)
				{
		            continue;
				}
			
				if (attachedCount > i)
				{
					attachmentSprites[i].spriteName = "Attach_Lit_Icon";
				}
				else
				{
					attachmentSprites[i].spriteName = "Attach_Unlit_Icon";
				}
				
				if (i >= slotCount)
				{
					attachmentSprites[i].enabled = false;
				}
				else
				{
					attachmentSprites[i].enabled = true;
				}
			}
		}

		if (attachmentNewSprites != null)
		{
			for (int i = 0; i < attachmentNewSprites.Length; ++i)
			{
			    if (attachmentNewSprites[i] == null)
				{
		            continue;
				}
				
			    attachmentNewSprites[i].enabled = false;
			}
		}
		
		if (attachmentPanels != null)
		{
			// Slot panels open only for owned items. A catalog item leaves slotCount at 0, which
			// dismisses every panel.
			int slotCount = 0;
			
			if (targetInventoryItem != null)
			{
				slotCount = (int) targetInventoryItem.GetStatValue("SLT");
			}
			
			for (int i = 0; i < attachmentPanels.Length; ++i)
			{
				if (attachmentPanels[i] == null)
				{
		            continue;
				}
				
				if (i >= slotCount)
				{
					attachmentPanels[i].Dismiss();
				}
				else
				{
					attachmentPanels[i].BringIn();
				}
			}
		}
		
		if (buyButton != null)
		{
			if (targetInventoryItem != null)
			{
				// Owned items cannot be bought again, so the buy button is removed for good.
				Loader.Instance.DestroyObject(buyButton);
			}
		}
		
		if (equipButton != null)
		{
			// Equip and sell are removed for catalog items and for items already equipped to
			// something.
			if ((targetInventoryItem == null) ||
				(targetInventoryItem.IsEquippedToAnything))
			{
				Loader.Instance.DestroyObject(equipButton);
			}
		}
		
		if (sellButton != null)
		{
			if ((targetInventoryItem == null) ||
				(targetInventoryItem.IsEquippedToAnything))
			{
				Loader.Instance.DestroyObject(sellButton);
			}
			else
			{
				// The sell button is kept only when the sell price at the item's current level is
				// a real, non-zero amount.
				GameCurrency gc = ((targetInventoryItem != null) && (targetItemData != null))
				                  ? targetItemData.GetSellPrice(targetInventoryItem.level) : null;

				if ((gc == null) || (gc.GetType() == GameCurrencyType.Zero) ||
				    (gc.GetType() == GameCurrencyType.Invalid))
				{
					Loader.Instance.DestroyObject(sellButton);
				}
			}
		}
	}
	
	/// <summary>
	/// A null item clears both targets. UpdateItem then applies only the defaults and the
	/// empty-slot states.
	/// </summary>
	public void Set(InventoryItem item)
	{
		targetInventoryItem = item;
		if (item != null)
		{
			targetItemData = item.ItemData;
		}
		else
		{
			targetItemData = null;
		}
		UpdateItem();
	}

	/// <summary>
	/// Clearing targetInventoryItem makes the panel render in its for-sale form.
	/// </summary>
	public void Set(ItemData item)
	{
		targetInventoryItem = null;
		targetItemData = item;
		UpdateItem();
	}
	
	public InventoryItem GetInventoryItem()
	{
		return targetInventoryItem;
	}
	
	// Sets the "target" readonly param
	public void SetButtonParameters(GameObject target, object param)
	{
		// parameterButtons must be assigned. Null entries are skipped, and every other button gets
		// the same target and parameter.
		for (int i = 0; i < parameterButtons.Length; ++i)
		{
			if (parameterButtons[i] != null)
			{
				parameterButtons[i].target = target;
				parameterButtons[i].userParam = param;
			}
		}
	}
	
    void SetWidgetColorPreserveAlpha(UIWidget widget, Color color)
	{
		// Only the RGB of the given color is applied. The widget keeps its current alpha, so any
		// fade already applied to it is not overwritten.
		color.a = widget.color.a;
	    widget.color = color;
	}
}
