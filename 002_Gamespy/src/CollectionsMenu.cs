/*
 * Builds the collections screen. Init fills each configured page's table once from the item data:
 * one column per collection, then columns of standalone items, each cell a CollectionsItem or
 * CompleteSetItem instantiated from a prefab. Switching tabs or re-enabling the menu shows only
 * the pages whose tab is checked and broadcasts UpdateItem into their tables so cells re-read the
 * profile. It then refreshes the progress label; the managers are cached only in Init, so progress
 * appears only after Init has run.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollectionsMenu : ShellMenu
{
	[System.Serializable]
	public class CollectionsPageInfo
	{
		public string category;
		public GameObject root;
		public UIXTable table;
		public UICheckbox tabButton;
		public UILabel progressLabel;
	}

	public CollectionsPageInfo[] pages;

	public GameObject collectionItemPrefab;
	public GameObject completeSetPrefab;
	
	private ProfileManager profileManager;
	private ItemDataManager itemDataManager;
	
	public override void Init()
	{
		base.Init();
		profileManager = GameApp.Instance.ProfileManager;
		itemDataManager = GameApp.Instance.ItemDataManager;

		foreach (var page in pages)
		{
			InitPage(page);
		}
	}

	public override void OnEnter()
	{
		base.OnEnter();

		// Entering the screen clears the profile flag that marks collections as having something
		// new.
		profileManager.PlayerProfile.PlayerData.CollectionsNew = false;
		SingletonMonoBehavior<PlayHavenHandler>.Instance.ShowPlacement("collections_launch", false);
	}

	void OnEnable()
	{
		UpdateSelectedTab();
	}
	
	void InitPage(CollectionsPageInfo page)
	{
		AddCategory(page.category, page.table, page.progressLabel);
	}

	void UpdatePage(CollectionsPageInfo page)
	{
		page.table.gameObject.BroadcastMessage("UpdateItem", SendMessageOptions.DontRequireReceiver);

		// OnEnable can run before Init has the managers.
		if (itemDataManager != null && profileManager != null)
			ShowProgress(itemDataManager.GetCategoryItems(page.category), page.progressLabel);
	}

	/// <summary>Shows how many of the category's items the player has ever collected.</summary>
	void ShowProgress(List<ItemData> items, UILabel collectedCountLabel)
	{
		if (collectedCountLabel != null)
		{
			int collectedCount = 0;
			foreach (ItemData item in items)
			{
				if (profileManager.PlayerProfile.ItemEverCollected(item))
					collectedCount++;
			}
			collectedCountLabel.text = string.Format(
				Localization.instance.Get("Collections_Progress"),
				collectedCount, items.Count);
		}
	}
	
	void AddCategory(string category, UIXTable table, UILabel collectedCountLabel)
	{
		List<CollectionData> collections = itemDataManager.GetCategoryCollections(category);
		foreach (CollectionData collection in collections)
		{
			AddCollection(collection, table);
		}
		
		// Standalone items start in a fresh column after all the collection columns.
		int column = table.AddColumn();
		
		List<ItemData> items = itemDataManager.GetCategoryItems(category);
		foreach (ItemData item in items)
		{
			// Items with a collection id other than zero were already placed by AddCollection.
			if (item.CollectionId == 0)
			{
				// A column takes up to three rows before a new one opens, so four mods give one
				// column of three and a second of one. An armor piece adds three rows, so the item
				// after it always starts a new column.
				if (table.GetRowCount(column) >= 3)
					column = table.AddColumn();
			
				if (item.RelatesToCategory("ARMOR"))
				{
					// Armor fills a whole column, with the piece in its slot row (head top, torso
					// middle, legs bottom) and null spacers elsewhere; armor matching none of
					// these slots adds nothing.
					if (item.RelatesToCategory("HEAD"))
					{
						AddItem(item, table, column);
						AddItem(null, table, column);
						AddItem(null, table, column);
					}
					else if (item.RelatesToCategory("TORSO"))
					{
						AddItem(null, table, column);
						AddItem(item, table, column);
						AddItem(null, table, column);
					}
					else if (item.RelatesToCategory("LEGS"))
					{
						AddItem(null, table, column);
						AddItem(null, table, column);
						AddItem(item, table, column);
					}
				}
				else
				{
					AddItem(item, table, column);
				}
			}
		}
		
		ShowProgress(items, collectedCountLabel);
	}
	
	void AddCollection(CollectionData collection, UIXTable table)
	{
		List<ItemData> collectionItems = null;
		// Armor sets get fixed head, torso and legs rows with null spacers for missing pieces, and
		// if two pieces share a slot the later one wins. Other sets keep their item order.
		if (collection.category == "ARMOR")
		{
			collectionItems = new List<ItemData>(3);
			collectionItems.Add(null);
			collectionItems.Add(null);
			collectionItems.Add(null);
			
			foreach (ItemData item in collection.items)
			{
				if (item.RelatesToCategory("HEAD"))
				{
					collectionItems[0] = item;
				}
				else if (item.RelatesToCategory("TORSO"))
				{
					collectionItems[1] = item;
				}
				else if (item.RelatesToCategory("LEGS"))
				{
					collectionItems[2] = item;
				}
			}
		}
		else
		{
			collectionItems = collection.items;
		}
		
		if (collectionItems != null)
		{
			int column = table.AddColumn();
			for (int i = 0; i < collectionItems.Count; ++i)
			{
				AddItem(collectionItems[i], table, column);
			}
			// The complete-set cell goes at the bottom of the set's column.
			AddCollection(collection, table, column);
		}
	}

	void AddItem(ItemData item, UIXTable table, int column)
	{
		GameObject shopItemObject;
		CollectionsItem shopItem;

		shopItemObject = SingletonMonoBehavior<Loader>.Instance.InstantiateObject(collectionItemPrefab) as GameObject;
		shopItem = shopItemObject.GetComponent<CollectionsItem>();
		// If the prefab has no CollectionsItem, the instance is destroyed and the cell is skipped.
		if (shopItem != null)
		{
			table.AddItem(shopItemObject, column, item);
			// Set runs UpdateItem at once, so the new cell shows the current profile state.
			shopItem.Set(item, parent.popupManager);
		}
		else
		{
			SingletonMonoBehavior<Loader>.Instance.DestroyObject(shopItemObject);
		}
	}
	
	void AddCollection(CollectionData collection, UIXTable table, int column)
	{
		GameObject shopItemObject;
		CompleteSetItem shopItem;

		shopItemObject = SingletonMonoBehavior<Loader>.Instance.InstantiateObject(completeSetPrefab) as GameObject;
		shopItem = shopItemObject.GetComponent<CompleteSetItem>();
		if (shopItem != null)
		{
			table.AddItem(shopItemObject, column, collection);
			shopItem.Set(collection);
		}
		else
		{
			SingletonMonoBehavior<Loader>.Instance.DestroyObject(shopItemObject);
		}
	}

	void ArmorPressed()
	{
		UpdateSelectedTab();
	}
	
	void ModsPressed()
	{
		UpdateSelectedTab();
	}
	
	/// <summary>
	/// Tab buttons reach this through ArmorPressed and ModsPressed. Only pages with a checked tab
	/// are activated and refreshed; hidden pages keep their old cell state until they are shown
	/// again.
	/// </summary>
	void UpdateSelectedTab()
	{
		foreach (var page in pages)
		{
			if (page.tabButton.isChecked)
			{
				page.root.SetActiveRecursively(true);
				page.progressLabel.enabled = true;
				UpdatePage(page);
			}
			else
			{
				page.root.SetActiveRecursively(false);
				page.progressLabel.enabled = false;
			}
		}
	}
}
