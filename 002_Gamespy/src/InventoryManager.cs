using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The items a profile owns. Copies of an item stack into one InventoryItem; each InventoryItem
/// has a unique id, which attachments use to say what they are equipped to. Equipped items are
/// saved to the public loadout collection, the others to the private inventory collection.
/// </summary>
public class InventoryManager
{
	public List<InventoryItem> items = new List<InventoryItem>();

	private ItemDataManager itemDataManager;
	private int nextUniqueId = 1;

	static readonly string ATTR_ITEM_COUNT		= "ItemCount";

	public InventoryManager(ItemDataManager itemDataManager)
	{
		this.itemDataManager = itemDataManager;
	}

	/// <summary>
	/// Adds count copies of the item: to the stack already held, or as a new item, which is not
	/// equipped. The id is not checked against the catalogue.
	/// </summary>
	public InventoryItem AddItem(string itemId, int count)
	{
		if (string.IsNullOrEmpty(itemId))
		{
			return null;
		}

		InventoryItem item = GetItem(itemId);
		if (item != null)
		{
			item.quantity += count;
			return item;
		}

		item = new InventoryItem(itemDataManager, this, itemId, nextUniqueId++, count);
		items.Add(item);
		return item;
	}

	/// <summary>
	/// Takes one copy of the item away; the last copy leaves the inventory, unequipped, and so do
	/// the attachments equipped onto it.
	/// </summary>
	public bool RemoveItem(InventoryItem item)
	{
		if (item == null || !items.Contains(item))
		{
			return false;
		}

		item.quantity--;
		if (item.quantity <= 0)
		{
			UnequipAttachmentsFromItem(item);
			item.Unequip();
			items.Remove(item);
		}
		return true;
	}

	public bool RemoveItem(string itemId)
	{
		return RemoveItem(GetItem(itemId));
	}

	/// <summary>
	/// Ids compare as the catalogue compares them, ignoring case.
	/// </summary>
	public InventoryItem GetItem(string itemId)
	{
		if (itemId == null)
		{
			return null;
		}

		foreach (InventoryItem item in items)
		{
			if (itemId.Equals(item.ItemId, StringComparison.OrdinalIgnoreCase))
			{
				return item;
			}
		}
		return null;
	}

	public InventoryItem GetItem(int uniqueId)
	{
		foreach (InventoryItem item in items)
		{
			if (item.UniqueId == uniqueId)
			{
				return item;
			}
		}
		return null;
	}

	public int GetItemCount(string itemId)
	{
		InventoryItem item = GetItem(itemId);
		return item != null ? item.quantity : 0;
	}

	public bool Contains(string itemId)
	{
		return GetItem(itemId) != null;
	}

	/// <summary>
	/// The items of the category that pass the filter; a null filter passes all.
	/// </summary>
	public List<InventoryItem> GetCategoryItems(string category, Predicate<InventoryItem> filter)
	{
		List<InventoryItem> result = new List<InventoryItem>();
		foreach (InventoryItem item in items)
		{
			if (item.RelatesToCategory(category) && (filter == null || filter(item)))
			{
				result.Add(item);
			}
		}
		return result;
	}

	public List<InventoryItem> GetEquippedCategoryItems(string category)
	{
		return GetCategoryItems(category, delegate(InventoryItem item) { return item.IsEquippedToPlayer(); });
	}

	public InventoryItem GetEquippedItemOnPlayerAtIndex(string category, int index)
	{
		foreach (InventoryItem item in items)
		{
			if (item.IsEquippedToPlayerAtIndex(index) && item.RelatesToCategory(category))
			{
				return item;
			}
		}
		return null;
	}

	public List<InventoryItem> GetEquippedAttachments(InventoryItem baseItem)
	{
		List<InventoryItem> result = new List<InventoryItem>();
		foreach (InventoryItem item in items)
		{
			if (item.IsEquippedToItem(baseItem))
			{
				result.Add(item);
			}
		}
		return result;
	}

	public void UnequipAttachmentsFromItem(InventoryItem baseItem)
	{
		foreach (InventoryItem item in GetEquippedAttachments(baseItem))
		{
			item.Unequip();
		}
	}

	/// <summary>
	/// The first player slot of the category with nothing equipped, or -1 when every slot up to
	/// maxIndex is taken; a negative maxIndex has no limit.
	/// </summary>
	public int FindFirstFreeCategoryIndex(string category, int maxIndex)
	{
		List<InventoryItem> equipped = GetEquippedCategoryItems(category);
		for (int index = 0; maxIndex < 0 || index <= maxIndex; ++index)
		{
			bool taken = false;
			foreach (InventoryItem item in equipped)
			{
				if (item.EquippedIndex == index)
				{
					taken = true;
					break;
				}
			}

			if (!taken)
			{
				return index;
			}
		}
		return -1;
	}

	/// <summary>
	/// Hands the equipped guns and armour to the bro's GunManager and ArmorManager; the bro loads
	/// them on its "Load" message.
	/// </summary>
	public void EquipBroLoadout(GameObject bro)
	{
		GunManager gunManager = bro.GetComponent<GunManager>();
		if (gunManager != null)
		{
			gunManager.Configure(this, GetEquippedCategoryItems("GUNS"));
		}

		ArmorManager armorManager = bro.GetComponent<ArmorManager>();
		if (armorManager != null)
		{
			armorManager.Configure(GetEquippedItemOnPlayerAtIndex("TORSO", 0), GetEquippedItemOnPlayerAtIndex("LEGS", 0), GetEquippedItemOnPlayerAtIndex("HEAD", 0));
		}
	}

	/// <summary>
	/// Whether the bro has finished loading the loadout handed over by EquipBroLoadout.
	/// </summary>
	public bool IsLoadComplete(GameObject bro)
	{
		GunManager gunManager = bro.GetComponent<GunManager>();
		if (gunManager != null && !gunManager.IsLoadComplete())
		{
			return false;
		}

		ArmorManager armorManager = bro.GetComponent<ArmorManager>();
		if (armorManager != null && !armorManager.IsLoadComplete())
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Reads the loadout, and for the local player the inventory too; another player's inventory is
	/// private. Unique ids carry on after the highest one read.
	/// </summary>
	public WELBELIXAttribute.ErrorCode LoadProfile(WELBELIXUser user, bool isLocalUser)
	{
		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

		items.Clear();
		nextUniqueId = 1;

		LoadCollection(user, GServeUtil.COLLECTION_LOADOUT, ref error);
		if (isLocalUser)
		{
			LoadCollection(user, GServeUtil.COLLECTION_INVENTORY, ref error);
		}
		return error;
	}

	public WELBELIXAttribute.ErrorCode SaveProfile(WELBELIXUser user)
	{
		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

		List<InventoryItem> loadout = new List<InventoryItem>();
		List<InventoryItem> inventory = new List<InventoryItem>();
		foreach (InventoryItem item in items)
		{
			if (item.IsEquippedToAnything)
			{
				loadout.Add(item);
			}
			else
			{
				inventory.Add(item);
			}
		}

		SaveCollection(user, GServeUtil.COLLECTION_LOADOUT, loadout, ref error);
		SaveCollection(user, GServeUtil.COLLECTION_INVENTORY, inventory, ref error);
		return error;
	}

	private void LoadCollection(WELBELIXUser user, string collectionName, ref WELBELIXAttribute.ErrorCode error)
	{
		int count = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_ITEM_COUNT, collectionName, 0, ref error);
		for (int i = 0; error == WELBELIXAttribute.ErrorCode.None && i < count; ++i)
		{
			InventoryItem item = InventoryItem.CreateAndLoadProfile(this, itemDataManager, user, collectionName, i, ref error);
			if (item != null)
			{
				items.Add(item);
				nextUniqueId = Mathf.Max(nextUniqueId, item.UniqueId + 1);
			}
		}
	}

	private void SaveCollection(WELBELIXUser user, string collectionName, List<InventoryItem> collectionItems, ref WELBELIXAttribute.ErrorCode error)
	{
		GServeUtil.SetIntegerAttributeValue(user, ATTR_ITEM_COUNT, collectionItems.Count, collectionName, ref error);
		for (int i = 0; error == WELBELIXAttribute.ErrorCode.None && i < collectionItems.Count; ++i)
		{
			error = collectionItems[i].SaveProfile(user, collectionName, i);
		}
	}
}
