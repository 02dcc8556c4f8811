using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class InventoryItem
{
	/***********************************************************************************************/
	
	private string 		itemId;
	private int 		uniqueId;
	public ItemData 	ItemData
	{
		get
		{
			// Item data is looked up lazily from the item id, for items created by the loading
			// constructor.
			if(itemData == null)
			{
				itemData = itemDataManager.GetItem(itemId);
			}
			return itemData;
		}
	}
	public string 		ItemId
	{
		get
		{
			return itemId;
		}
	}
	public int 			UniqueId
	{
		get
		{
			return uniqueId;
		}
	}
	public int 			quantity;
	public int 			level;
	public int 			xp;
	public bool IsEquippedToAnything
	{
		get
		{
			// An index of -1 means unequipped; equippedToUniqueId of -1 with a valid index means
			// equipped to the player.
			return equippedIndex >= 0;
		}
	}
	public int 			EquippedIndex
	{
		get
		{
			return equippedIndex;
		}
	}
	public bool 		isNew;
	public int 			shieldColor;
	
	int 				equippedToUniqueId;
	int 				equippedIndex;
	
	// data
	ItemDataManager 	itemDataManager;
	InventoryManager 	parentInventory;
	/***********************************************************************************************/
	
	static readonly string ATTR_ITEM_NAME						= "ItemName";
	
	// meta attributes (in gserve parlance, meta is "part" of the attribute)
	static readonly string META_ATTR_UNIQUE_ID 					= "UniqueId";
	static readonly string META_ATTR_QUANTITY 					= "Quantity";
	static readonly string META_ATTR_LEVEL						= "Level";
	static readonly string META_ATTR_XP							= "Xp";
	static readonly string META_ATTR_EQUIPPED_TO_UNIQUE_ID		= "EquippedToUniqueId";
	static readonly string META_ATTR_EQUIPPED_INDEX				= "EquippedIndex";
	static readonly string META_ATTR_NEW						= "New";
	static readonly string META_ATTR_SHIELD_COLOR				= "ShieldColor";

	/***********************************************************************************************/
	
	private InventoryItem(ItemDataManager itemDataManager, InventoryManager parentInventory)
	{
		this.itemDataManager	= itemDataManager;
		this.parentInventory 	= parentInventory;
	}
	
	public InventoryItem(ItemDataManager itemDataManager, InventoryManager parentInventory, string itemId, int uniqueId, int quantity)
	{
		this.itemDataManager = itemDataManager;
		this.parentInventory = parentInventory;
		
		this.itemId = itemId;
		this.uniqueId = uniqueId;
		this.quantity = quantity;
		this.level = 0;
		this.xp = 0;
		
		equippedToUniqueId = -1;
		equippedIndex = -1;
		
		isNew = true;
		
		itemData = itemDataManager.GetItem(itemId);
	}
	private ItemData itemData;
	
	WELBELIXAttribute.ErrorCode LoadProfile(WELBELIXUser user, string collectionName, int itemIndex)
	{
		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;
		
		// The item name attribute carries every other field as meta values, so it must be read
		// first.
		itemId = GServeUtil.GetStringAttributeValue(user, ATTR_ITEM_NAME + "_" + itemIndex, collectionName, string.Empty, ref error);

		// load metadata
		WELBELIXAttribute itemAttribute = GServeUtil.GetAttribute(user, ATTR_ITEM_NAME + "_" + itemIndex, collectionName, ref error);
		
		uniqueId                = (int)GServeUtil.GetIntegerMetaAttributeValue(META_ATTR_UNIQUE_ID, itemAttribute, 0, ref error);
		quantity                = (int)GServeUtil.GetIntegerMetaAttributeValue(META_ATTR_QUANTITY, itemAttribute, 0, ref error);
		level               	= (int)GServeUtil.GetIntegerMetaAttributeValue(META_ATTR_LEVEL, itemAttribute, 0, ref error);
		xp					  	= (int)GServeUtil.GetIntegerMetaAttributeValue(META_ATTR_XP, itemAttribute, 0, ref error);
		// A missing record reads as 0 for these fields rather than -1, so it is treated as
		// equipped to slot 0 of item 0.
		equippedToUniqueId  	= (int)GServeUtil.GetIntegerMetaAttributeValue(META_ATTR_EQUIPPED_TO_UNIQUE_ID, itemAttribute, 0, ref error);
		equippedIndex		  	= (int)GServeUtil.GetIntegerMetaAttributeValue(META_ATTR_EQUIPPED_INDEX, itemAttribute, 0, ref error);
		
		// Items with no saved flag load as new.
		isNew					= GServeUtil.GetBoolMetaAttributeValue(META_ATTR_NEW, itemAttribute, true, ref error);

		shieldColor 			= (int)GServeUtil.GetIntegerMetaAttributeValue(META_ATTR_SHIELD_COLOR, itemAttribute, 0, ref error);
		
		itemData = itemDataManager.GetItem(itemId);
		
		return error;
	}

	public WELBELIXAttribute.ErrorCode SaveProfile(WELBELIXUser user, string collectionName, int itemIndex)
	{
		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

		GServeUtil.SetStringAttributeValue(user, ATTR_ITEM_NAME + "_" + itemIndex, itemId, collectionName, ref error);

		// save metadata
		WELBELIXAttribute itemAttribute = GServeUtil.GetAttribute(user, ATTR_ITEM_NAME + "_" + itemIndex, collectionName, ref error);
		GServeUtil.SetIntegerMetaAttributeValue(META_ATTR_UNIQUE_ID, uniqueId, itemAttribute, ref error);
		GServeUtil.SetIntegerMetaAttributeValue(META_ATTR_QUANTITY, quantity, itemAttribute, ref error);
		GServeUtil.SetIntegerMetaAttributeValue(META_ATTR_LEVEL, level, itemAttribute, ref error);
		GServeUtil.SetIntegerMetaAttributeValue(META_ATTR_XP, xp, itemAttribute, ref error);

		GServeUtil.SetIntegerMetaAttributeValue(META_ATTR_EQUIPPED_TO_UNIQUE_ID, equippedToUniqueId, itemAttribute, ref error);	
		GServeUtil.SetIntegerMetaAttributeValue(META_ATTR_EQUIPPED_INDEX, equippedIndex, itemAttribute, ref error);	
		GServeUtil.SetBoolMetaAttributeValue(META_ATTR_NEW, isNew, itemAttribute, ref error);

		GServeUtil.SetIntegerMetaAttributeValue(META_ATTR_SHIELD_COLOR, shieldColor, itemAttribute, ref error);
		
		return error;
	}
	
	public bool RelatesToCategory(string categoryId)
	{
		ItemData thisItemData = ItemData;
		
		if (thisItemData != null)
		{
			return thisItemData.RelatesToCategory(categoryId);
		}
		
		return false;
	}
	
	/// <summary>
	/// Determines whether this instance is equipped to the same object as any other item, and whether the slot index matches.
    /// NOTE: This should only be called by items of the same category as the primary weapon items!
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance is equipped to same object as the specified item; otherwise, <c>false</c>.
	/// </returns>
	public bool IsEquippedToSameObjectAndSlot(InventoryItem item)
    {
        // need to equip to the same object, and the same index
        if (IsEquippedToAnything && equippedIndex == item.equippedIndex && equippedToUniqueId == item.equippedToUniqueId)
        {
            // but if they are both equipped to the player, they have to be in the same category (primary weapon hack)
            if (equippedToUniqueId == -1)
            {
                // Player slots are shared by index across categories, so two player items only
                // collide when they share one of these categories.
                return ((RelatesToCategory("GUNS") && item.RelatesToCategory("GUNS")) ||
                        (RelatesToCategory("HEAD") && item.RelatesToCategory("HEAD")) ||
                        (RelatesToCategory("TORSO") && item.RelatesToCategory("TORSO")) ||
                        (RelatesToCategory("LEGS") && item.RelatesToCategory("LEGS")));
            }

            // attachment, so they are the right matching unique object and slot
            return true;
        }

		return false;
	}
	
	/// <summary>
	/// Determines whether this item is equipped to the specifeid item
	/// </summary>
	/// <returns>
	/// <c>true</c> if this item is equipped to the specifeid item; otherwise, <c>false</c>.
	/// </returns>
	public bool IsEquippedToItem(InventoryItem item)
	{
		return (item != null && IsEquippedToAnything && equippedToUniqueId == item.uniqueId);
	}
	
	/// <summary>
	/// Determines whether this item is equipped to the specified item and index
	/// </summary>
	/// <returns>
	/// <c>true</c> if this item is equipped to the specified item and index; otherwise, <c>false</c>.
	/// </returns>
	public bool IsEquippedToItemAtIndex(InventoryItem item, int index)
	{
		return (item != null && IsEquippedToItem(item) && equippedIndex == index);
	}
	
	/// <summary>
	/// Determines whether this item is equipped to the player
	/// </summary>
	/// <returns>
	/// <c>true</c> if this item is equipped to the player; otherwise, <c>false</c>.
	/// </returns>
	public bool IsEquippedToPlayer()
	{
		return (equippedIndex >= 0 && equippedToUniqueId < 0);
	}
	
	/// <summary>
	/// Determines whether this item is equipped to the player at the specified index
	/// </summary>
	/// <returns>
	/// <c>true</c> if this item is equipped to the player at the specified index; otherwise, <c>false</c>.
	/// </returns>
	public bool IsEquippedToPlayerAtIndex(int index)
	{
		return (IsEquippedToPlayer() && equippedIndex == index);
	}
	
	/// <summary>
	/// Returns the first index which has no attachments
	/// </summary>
	/// <returns>
	/// The first free index.
	/// </returns>
	public int FindFirstFreeIndex(int maxIndex)
	{
		List<InventoryItem> equippedAttachments = GetEquippedAttachments();
		
		int index = 0;
		
		while (true)
		{
			bool indexIsFree = true;
			foreach (InventoryItem item in equippedAttachments)
			{
				if (item.IsEquippedToItemAtIndex(this, index))
				{
					indexIsFree = false;
					break;
				}
			}
			
			// if we found index, break
			if (indexIsFree)
			{
				break;
			}
			// otherwise, try the next one
			// handles -1 on infinite max, or when max is above the index
			else if (maxIndex < 0 || index < maxIndex)
			{
				++index;
			}
			// found no free index, flag error with -1
			else
			{
				index = -1;
				break;
			}
		}
		
		return index;
	}
	
	/// <summary>
	/// Gets all inventory items which are equipped with this one
	/// </summary>
	/// <returns>
	/// The equipped attachments.
	/// </returns>
	public List<InventoryItem> GetEquippedAttachments()
	{
		return parentInventory.GetEquippedAttachments(this);
	}
	
	/// <summary>
	/// Gets the equipped item at index.
	/// </summary>
	/// <returns>
	/// The equipped item at index.
	/// </returns>
	/// <param name='index'>
	/// Index.
	/// </param>
	public InventoryItem GetEquippedItemAtIndex(int index)
	{
		foreach (InventoryItem item in parentInventory.items)
		{
			if (item.IsEquippedToItemAtIndex(this, index))
			{
				return item;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Unequips this item from its equip target, setting -1 for both
	/// </summary>
	public void Unequip()
	{
		equippedToUniqueId = -1;
		equippedIndex = -1;
	}
	
	/// <summary>
	/// Equips this inventory item onto another item.  Pass -1 to index to find the first free index.
	/// </summary>
	/// <param name='equipOntoItem'>
	/// Equip onto item.
	/// </param>
	/// <param name='index'>
	/// Index.
	/// </param>
	public void EquipOntoItem(InventoryItem equipOntoItem, int index)
	{
		if (index < 0)
		{
			// A -1 index searches without a limit, so this always finds a slot.
			index = equipOntoItem.FindFirstFreeIndex(-1);
		}
		
		// if there is an item already equipped to this slot, unequip it
		UnequipItemIndex(equipOntoItem, index);
		
		// now, apply equipping
		equippedToUniqueId = equipOntoItem.uniqueId;
		equippedIndex = index;
	}
	
	/// <summary>
	/// Equips onto the player.  Pass -1 to index to find the first free index.
	/// </summary>
	/// <param name='category'>
	/// Category.
	/// </param>
	/// <param name='index'>
	/// Index.
	/// </param>
	public void EquipOntoPlayer(string category, int index)
	{
		if (index < 0)
		{
			index = parentInventory.FindFirstFreeCategoryIndex(category, -1);
		}
		
		// if there is a weapon equipped at this slot, unequip it
		UnequipCategoryIndex(category, index);
		
		// now, apply equipping
		equippedToUniqueId = -1;
		equippedIndex = index;
	}
	
	public static InventoryItem CreateAndLoadProfile(InventoryManager parentInventory, ItemDataManager itemDataManager, WELBELIXUser user, string collectionName, int itemIndex, ref WELBELIXAttribute.ErrorCode error)
	{
		InventoryItem item = null;

		if (error == WELBELIXAttribute.ErrorCode.None)
		{
			// The private constructor leaves the item blank; LoadProfile fills every field.
			item = new InventoryItem(itemDataManager, parentInventory);
			
			error = item.LoadProfile(user, collectionName, itemIndex);
			
			if (error != WELBELIXAttribute.ErrorCode.None)
			{
				item = null;
			}
		}
		
		return item;
	}
	
	public void UnequipAttachments()
	{
		parentInventory.UnequipAttachmentsFromItem(this);
	}
	
	/// <summary>
	/// If another item is equipped to this here, unequip it.  For example, if another gun is equipped here, remove it.
	/// </summary>
	/// <param name='baseItem'>
	/// Base item.
	/// </param>
	/// <param name='index'>
	/// Index.
	/// </param>
	private void UnequipItemIndex(InventoryItem baseItem, int index)
	{
		InventoryItem equippedItem = baseItem.GetEquippedItemAtIndex(index);
		
		if (equippedItem != null)
		{
			equippedItem.Unequip();
		}
	}
	
	/// <summary>
	/// Unequips all items which are equipped to the player in the specified category and index
	/// </summary>
	/// <param name='category'>
	/// Category.
	/// </param>
	/// <param name='index'>
	/// Index.
	/// </param>
	private void UnequipCategoryIndex(string category, int index)
	{
		List<InventoryItem> equippedItems = parentInventory.GetEquippedCategoryItems(category);
		
		foreach (InventoryItem item in equippedItems)
		{
			if (item.equippedIndex == index)
			{
				item.Unequip();
			}
		}
	}
	
	/// <summary>
	/// Returns whether this item may be upgraded
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance is upgradable; otherwise, <c>false</c>.
	/// </returns>
	public bool Upgradable()
	{
		// get the next level
		int nextLevel = level + 1;
		
		ItemData thisItemData = ItemData;
		
		if (thisItemData == null)
		{
			return false;
		}
		
		if(thisItemData.levelData == null)
		{
			return false;
		}
		
		for (int i=0 ; i<thisItemData.levelData.Length ; ++i)
		{
			if(thisItemData.levelData[i] == null)
			{
				return false;
			}
			
			// validate that the upgraded level stays within the level data values
			if (nextLevel >= thisItemData.levelData[i].fieldValue.Length)
			{
				return false;
			}
		}

		return true;
	}
	
	/// <summary>
	/// Gets the price to upgrade.  If there are no upgrades available, returns 0.
	/// </summary>
	/// <returns>
	/// The upgrade price.
	/// </returns>
	public GameCurrency GetUpgradePrice()
	{
		ItemData thisItemData = ItemData;
		
		if (thisItemData == null)
		{
			return new GameCurrency();
		}
		
		// The price is for the single step to the next level only.
		return thisItemData.GetUpgradePrice(level+1);
	}
	
	/// <summary>
	/// Gets the price to upgrade from the current level to the target level
	/// </summary>
	/// <returns>
	/// The upgrade price.
	/// </returns>
	/// <param name='targetLevel'>
	/// Target level.
	/// </param>
	public GameCurrency GetUpgradePrice(int targetLevel)
	{
		GameCurrency price = new GameCurrency();
		
		ItemData thisItemData = ItemData;
		
		// Returns zero when the target is not above the current level.
		if (thisItemData == null || targetLevel <= level)
		{
			return price;
		}
		
		// Prices every step; from level 1 to 3 it sums the prices of levels 2 and 3.
		for (int checkLevel = level+1; checkLevel <= targetLevel; ++checkLevel)
		{
			price += thisItemData.GetUpgradePrice(checkLevel);
		}
		
		return price;
	}
	
	/// <summary>
	/// Gets the sell price for this item.  If there are no sell prices, returns 0.
	/// </summary>
	/// <returns>
	/// The sell price.
	/// </returns>
	public GameCurrency GetSellPrice()
	{
		ItemData thisItemData = ItemData;
		
		if (thisItemData == null)
		{
			return new GameCurrency();
		}
		
		// note: sell price is for the current level, and not the next one
		return thisItemData.GetSellPrice(level);
	}
	
	/// <summary>
	/// Given the stat name, returns the current value
	/// </summary>
	/// <returns>
	/// The stat value.
	/// </returns>
	/// <param name='statName'>
	/// Stat name.
	/// </param>
	public float GetStatValue(string statName)
	{
		ItemData thisItemData = ItemData;
		// Unlike the other lookups, this does not check for missing item data.
		return thisItemData.GetStatValue(statName, level);
	}
	
	/// <summary>
	/// Prints out debug from entire inventory
	/// </summary>
	public void Print(StringBuilder sb, int depth)
	{
		for (int i=0;i<depth;++i)
		{
			sb.Append(' ');
		}
		sb.AppendLine("itemId:" + itemId + " uniqueId:" + uniqueId + " equippedToUniqueId:" + equippedToUniqueId + " equippedIndex:" + equippedIndex);
	}
	
	/// <summary>
	/// Gets the shield color from the byte code
	/// </summary>
	/// <returns>
	/// The shield color.
	/// </returns>
	public Color GetShieldColor()
	{
		// Unknown or out-of-range values fall through to white.
		switch ((ShieldRingLayerType)shieldColor)
		{
			case ShieldRingLayerType.Blue:
				return new Color32(7, 176, 255, 255);
			
			case ShieldRingLayerType.Red:
				return Color.red;
			
			case ShieldRingLayerType.Purple:
				return Color.magenta;
			
			case ShieldRingLayerType.White:
			default:
				return Color.white;
		}
	}
}
