/*
 * Confirms buying or selling an item. Init inspects the player's inventory: an owned item shows
 * its sell price and loses the buy button and badge, and an unowned item loses the sell button.
 * Mystery packs show per-entry rank rows, and other items show a power stat and rank picture. Text
 * labels are looked up by itemId with fixed suffixes. Modify refreshes only the price and handler
 * data, and Update keeps the specials timer text current and treats the back key as No.
 */
using UnityEngine;

public class ItemBuyConfirmPopup : YesNoPopup
{
	public UILabel itemNameLabel;
	public UILabel itemDescriptionLabel;
	public UISprite itemIconSprite;
	public UIAssetBundleSprite assetBundleIconSprite;
	public CurrencyLabel priceLabel;
	public UILabel line1Label;
	public UILabel line2Label;
	public UILabel line3Label;
	public UILabel item1Label;
	public UILabel item2Label;
	public UILabel item3Label;
	public UILabel item4Label;
	public GameObject buyButton;
	public GameObject sellButton;
	public UILabel specialsTimerLabel;
	
	public GameObject itemSpecificRoot;
	public UILabel powerLabel;
	public UISprite ratingBigSprite;

	public GameObject crateSpecificRoot;
	public UISprite[] rankSprite;
	public UILabel[] rankValueLabel;
	
	public GameObject badgeRoot;
	public UILabel badgeLabel;
	
	
	private ProfileManager profileManager;
	private ItemDataManager itemDataManager;
	private ItemData receivedItemData;
	public string itemId;
	public Transform tutorialArrowPos;
	
	// some icons have oddball sizes, so we need a way to shrink them a bit
	public float itemIconScale = 1.0f;
	
	
	void Awake()
	{
		profileManager = GameApp.Instance.ProfileManager;
		itemDataManager = GameApp.Instance.ItemDataManager;
		control = GetComponent<ControlStateController>();
	}
	
	public void Init(ItemData item, OnYesPressed yesEvent, OnNoPressed noEvent)
	{
		receivedItemData = item;
		itemId = item.itemId;
		// Ownership is decided by whether the player's inventory holds this item id.
		InventoryItem inventoryItem = profileManager.PlayerProfile.Inventory.GetItem(item.itemId);
		bool itemEquipped = false;
		if(inventoryItem != null)
		{
			if(inventoryItem.IsEquippedToPlayer() == true)
			{
				itemEquipped = true;
			}
		}
		
		if(itemNameLabel != null)
			itemNameLabel.text = Localization.instance.Get(receivedItemData.itemName);
		UpdateIcon();
		if(itemDescriptionLabel != null)
			itemDescriptionLabel.text = Localization.instance.Get(receivedItemData.localizedDescription);
		if(priceLabel != null)
		{
			// Owned items show their sell price. Otherwise, a sale shows when BuyPrice is lower
			// than buyPrice in either currency; for example, a soft price of 100 reduced to 80
			// shows 100 with 80 as the sale price.
			if(inventoryItem != null)
				priceLabel.Set(inventoryItem.GetSellPrice());
			else if(item.BuyPrice.Hard < item.buyPrice.Hard || item.BuyPrice.Soft < item.buyPrice.Soft)
			{
				priceLabel.Set(item.buyPrice);
				priceLabel.SetSalePrice(item.BuyPrice);
			}
			else
				priceLabel.Set(item.BuyPrice);
		}
		
		if(inventoryItem != null)
		{
			Destroy(buyButton);
			if(itemEquipped)
			{
				// Equipped items cannot be sold from here, so the sell button goes.
				Destroy(sellButton);
			}
			else
			{
				// we need to destroy the sell button if this item can't be sold
				GameCurrency sellPrice = inventoryItem.GetSellPrice();
				// An Invalid or Null sell price also removes the sell button.
				if((sellPrice.GetType() == GameCurrencyType.Invalid) || 
				   (sellPrice.GetType() == GameCurrencyType.Null))
				{
					Destroy(sellButton);
				}
			}
			
			
			if(badgeRoot != null)
				Destroy(badgeRoot);
		}
		else
		{
			Destroy(sellButton);
			
			if(badgeRoot != null)
			{
				string badgeLabelId = receivedItemData.BadgeStringId;
				if(string.IsNullOrEmpty(badgeLabelId))
				{
					Destroy(badgeRoot);
				}
				else
				{
					if(badgeLabel != null)
					{
						badgeLabel.text = Localization.instance.Get(badgeLabelId);
					}
				}
			}
		}
		
		if(item.RelatesToCategory("MYSTERYPACKS"))
		{
			Destroy(itemSpecificRoot);
			
			// Rows are filled up to the shorter of the icon and description arrays. For example,
			// with 4 icons and 3 descriptions, rows 0 to 2 are filled.
			ItemDataBundle itemBundle = (ItemDataBundle)receivedItemData;
			if(itemBundle != null)
			{
				for(int i = 0; i < Mathf.Min(itemBundle.entryIconNames.Length, itemBundle.entryDescriptions.Length); i++)
				{
					SetRankValues(i, itemBundle.entryDescriptions[i], itemBundle.entryIconNames[i]);
				}
			}
		}
		else
		{
			Destroy(crateSpecificRoot);
			
			// Gun/Armor power level stats label
			if(powerLabel != null)
			{
				string mainStat = receivedItemData.MainStat;
				// Items without a main stat hide the power label instead of formatting an empty
				// key.
				if(!string.IsNullOrEmpty(mainStat))
				{
					powerLabel.enabled = true;
					powerLabel.text = string.Format(Localization.instance.Get("Collections_"+mainStat), receivedItemData.GetStatValue(mainStat, 0));
				}
				else
				{
					powerLabel.enabled = false;
				}
			}
			if(ratingBigSprite != null)
			{
				ratingBigSprite.spriteName = itemDataManager.GetRankBigPictureName(receivedItemData);
			}
		}
		
		if(line1Label != null)
		{
			// Each optional text label uses the item id plus a fixed suffix as its localization
			// key.
			string resourceId1 = itemId+"_Line1";
			string text1 = Localization.instance.Get(resourceId1);
			line1Label.text = text1;
		}
		
		if(line2Label != null)
		{
			string resourceId = itemId+"_Line2";
			string text = Localization.instance.Get(resourceId);
			line2Label.text = text;
		}
		
		if(line3Label != null)
		{
			string resourceId = itemId+"_Line3";
			string text = Localization.instance.Get(resourceId);
			line3Label.text = text;
		}
		
		if(item1Label != null)
		{
			string resourceId = itemId+"_Item1";
			string text = Localization.instance.Get(resourceId);
			item1Label.text = text;
		}
		
		if(item2Label != null)
		{
			string resourceId = itemId+"_Item2";
			string text = Localization.instance.Get(resourceId);
			item2Label.text = text;
		}
		
		if(item3Label != null)
		{
			string resourceId = itemId+"_Item3";
			string text = Localization.instance.Get(resourceId);
			item3Label.text = text;
		}
		
		if(item4Label != null)
		{
			string resourceId = itemId+"_Item4";
			string text = Localization.instance.Get(resourceId);
			item4Label.text = text;
		}
		
		AssignPressDelegates(yesEvent, noEvent, item);
	}
	
	private void SetRankValues(int rankIndex, string value, string spriteName)
	{
		// Indices beyond either array, or null elements, are skipped, so a bundle with more
		// entries than rows only fills the rows that exist.
		if(rankSprite.Length > rankIndex && rankSprite[rankIndex] != null)
			rankSprite[rankIndex].spriteName = spriteName;
		if(rankValueLabel.Length > rankIndex && rankValueLabel[rankIndex] != null)
			rankValueLabel[rankIndex].text = Localization.instance.Get(value);
	}
	
	private void SetPercentValue(UILabel label, float value)
	{
		if(label != null)
		{
			// Formats as a whole percentage, so 0.25 shows as 25 percent. A value of exactly zero
			// is colored red.
			label.text = string.Format("{0:P0}", value);
			if(value == 0.0f)
			{
				label.color = Color.red;
			}
			else
			{
				label.color = Color.white;
			}
		}
	}
	
	
	/// <summary>
	/// Updates only the price and the data passed to the handlers; labels, buttons and ownership
	/// handling from Init stay as they were.
	/// </summary>
	public void Modify(ItemData item)
	{
		receivedItemData = item;
		if(priceLabel != null)
		{
			if(item.BuyPrice.Hard < item.buyPrice.Hard || item.BuyPrice.Soft < item.buyPrice.Soft)
			{
				priceLabel.Set(item.buyPrice);
				priceLabel.SetSalePrice(item.BuyPrice);
			}
			else
				priceLabel.Set(item.BuyPrice);
		}
		data = item;
	}

	void Update()
	{
		// Constantly set specials timer label.
		if(specialsTimerLabel != null == true && GameApp.Instance.SpecialsManager != null == true)
		{
			specialsTimerLabel.text = GameApp.Instance.SpecialsManager.GetTimeRemaining();
		}
		
		if(GameApp.IsBackKeyPressed(control) == true)
		{
			NoPressed();
		}
	}
	
	private void UpdateIcon()
	{
		// A valid asset-bundle icon takes priority and hides the atlas sprite. Otherwise, the
		// atlas sprite is shown and the bundle sprite's object is deactivated.
		if(receivedItemData.bigIconBundleDetails.IsValid() == true &&
		   assetBundleIconSprite != null == true)
		{
			if(itemIconSprite != null == true)
			{
				itemIconSprite.enabled = false;
			}
						
			assetBundleIconSprite.SetBundleDetails(receivedItemData.bigIconBundleDetails);
		}
		else if(itemIconSprite != null == true)
		{
			itemIconSprite.enabled = true;
			if(assetBundleIconSprite != null == true)
			{
				assetBundleIconSprite.gameObject.SetActiveRecursively(false);
			}

			itemIconSprite.atlas = SingletonMonoBehavior<UIPrefabsManager>.Instance.GetAtlasForItemIcon(receivedItemData);
			itemIconSprite.spriteName = receivedItemData.itemIconName;
			itemIconSprite.MakePixelPerfect();
			// Scaling after MakePixelPerfect applies itemIconScale to the icon's native size; for
			// example, 0.8 shrinks it to 80 percent.
			itemIconSprite.transform.localScale *= itemIconScale;
		}
	}
}
