/*
 * Builds and runs a shop screen laid out as a table of columns holding item cards. Init fills the
 * table once: an optional big featured card in column 0, the specials, the guns unlocked at the
 * player's level, and a trailing card for the next unlock. OnEnter rebuilds the gun columns if the
 * unlocked count changed, then refreshes labels, the featured column and the beginners pack. Cards
 * send buy, sell and info presses back here with an item id, and popups route the confirmations to
 * handlers that change inventory and currency, save, and broadcast UpdateItem. specialsPosition
 * and gunsPosition mark where each section starts, for tab syncing and tab jumps.
 */
using System.Collections.Generic;
using UnityEngine;

[UnityEngine.AddComponentMenu("")]
public class BlackMarketMenu : ShellMenu 
{
    /// <summary>
    /// Cards per column for every list layout, so rows 0 and 1 fill before a new column is opened.
    /// For example, five guns take three columns holding 2, 2 and 1 cards.
    /// </summary>
    public const int RowsPerColumn = 2;

    public PopupsQueueManager popupManager;
    public UIXTable table;

    public GameObject bigItemPrefab;
    public GameObject storeItemPrefab;
    public GameObject crateItemPrefab;
    public GameObject beginnersPackPrefab;
    public GameObject nextNewItemPrefab;

    public UICheckbox specialsTab;
    public UICheckbox gunsTab;

    ProfileManager profileManager;
    ItemDataManager itemDataManager;
    SpecialsManager specialsManager = null;
    /// <summary>
    /// First column of the specials section; when the featured card was inserted at build time it
    /// is counted inside this section.
    /// </summary>
    int specialsPosition;
    /// <summary>
    /// First gun column; UpdateFeaturedItem shifts it by one whenever it inserts or removes column
    /// 0, and AddNewGuns tears down and rebuilds from here.
    /// </summary>
    int gunsPosition;
    int gunsCount;
    /// <summary>
    /// Big card in column 0, or null until one is created; UpdateFeaturedItem refills it instead of
    /// inserting another column.
    /// </summary>
    BlackMarketItem featuredItem = null;
    GameObject beginnersPackItem = null;

	/// <summary>
	/// Set by a completed purchase and read in OnExit to choose the no-purchase placement; only
	/// Init resets it, not OnEnter.
	/// </summary>
	bool anyItemBought = false;
	
	[UnityEngine.HideInInspector]
	public bool active = false;

    /// <summary>
    /// Gun cards by item id, kept across rebuilds so AddNewGuns can reuse them; its count is
    /// compared with the unlocked gun list to detect new unlocks.
    /// </summary>
    Dictionary<string, GameObject> gunItemInstances = new Dictionary<string, GameObject>();

    /// <summary>
    /// Specials are added before guns so specialsPosition comes first, and the next-item card is
    /// appended last so it follows the final gun.
    /// </summary>
    public override void Init()
    {
        base.Init();

		// Set flags
		anyItemBought = false;

		// Grab my data
        profileManager = GameApp.Instance.ProfileManager;
		itemDataManager = GameApp.Instance.ItemDataManager;
		specialsManager = GameApp.Instance.SpecialsManager;

		// Add Specials
		specialsPosition = AddBlackMarket();

		// Add all Guns
		gunsPosition = AddCategory("GUNS", gunItemInstances);
		
		// Add the next new item
		AppendNextNewItemCard();

        // Any item added to the profile from anywhere refreshes every card's label; OnDestroy
        // removes this handler.
        profileManager.PlayerProfile.NewItemEvent += OnNewItem;
    }

        
    /// <summary>
    /// Order matters: guns are rebuilt before labels refresh so new cards are updated too, and the
    /// featured step may shift gunsPosition.
    /// </summary>
    public override void OnEnter() 
	{
		base.OnEnter();
		
		// Grab my data again
		specialsManager = GameApp.Instance.SpecialsManager;
		
        //Re-add all new guns that were unlocked since last time this ran
        AddNewGuns("GUNS");
 
        // Update the shoppe items (ie the "Buy"/"Purchased" label)
        UpdateItems();

		// Update specials that may have been refreshed since last time we were here
		UpdateFeaturedItem();
		
		// Update the beginners pack
		UpdateBeginnersPack();

        // Subscribed per visit and removed in OnExit, so the handler is never attached twice.
        table.SelectionChangeEvent += OnTableSelectionChange;
		
		active = true;
		
		// Analytics
		AnalyticsWrapper.LogEvent("Player_BlackMarket_Entry", string.Empty, string.Empty, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), string.Empty, profileManager.PlayerProfile.GetStatsString());
		GameApp.Instance.PostFlurryEvent("Player_BlackMarket_Entry");	
        GWalletHelper.ShowNotification("STORE");
    }
    
    
    public override void OnExit() 
    {        
		base.OnExit();
		
		// Analytics if we did not purchase anything
		if ( anyItemBought == false )
		{
			// Show placement for no purchase in black market
			PlayHavenHandler.Instance.ShowPlacement("exit_black_market_no_purchase", false);
		}
		
        table.SelectionChangeEvent -= OnTableSelectionChange;
		
		active = false;
    }


    /// <summary>
    /// Detaches both handlers so neither the profile nor the table calls into a destroyed menu;
    /// removing an already removed handler is a no-op in C#.
    /// </summary>
    void OnDestroy() 
    {
        profileManager.PlayerProfile.NewItemEvent -= OnNewItem;
        table.SelectionChangeEvent -= OnTableSelectionChange;
		active = false;
    }


    void OnNewItem(ItemData item, bool statBonus)
    {
        // Update the shoppe items (ie the "Buy"/"Purchased" label)
        UpdateItems();
    }

    /// <summary>
    /// Reaches the table and all its child cards; DontRequireReceiver lets children without
    /// UpdateItem be skipped without an error.
    /// </summary>
    void UpdateItems () 
    {
        table.BroadcastMessage("UpdateItem", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Guns are tested first because their start column is larger. For example, with specials at 0
    /// and guns at 3, column 4 checks the guns tab and column 1 checks the specials tab. Columns
    /// before specialsPosition leave both tabs unchanged.
    /// </summary>
    void OnTableSelectionChange() 
    {
        if(table.GetSelectedColumn() >= gunsPosition)
        {
            if(gunsTab != null && !gunsTab.isChecked)
            {
                gunsTab.isChecked = true;
            }
        }
        else if(table.GetSelectedColumn() >= specialsPosition)
        {
            if(specialsTab != null && !specialsTab.isChecked)
            {
                specialsTab.isChecked = true;
            }
        }
    }

    void SpecialsPressed()
    {
        table.SetSelection(specialsPosition, 0);

        //Analytics
        AnalyticsWrapper.LogEvent("Player_BlackMarket_Specials", string.Empty, string.Empty, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), string.Empty, profileManager.PlayerProfile.GetStatsString());
        GameApp.Instance.PostFlurryEvent("Player_BlackMarket_Specials");
    }

    void GunsPressed()
    {
        table.SetSelection(gunsPosition, 0);

        //Analytics
        AnalyticsWrapper.LogEvent("Player_BlackMarket_Guns", string.Empty, string.Empty, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), string.Empty, profileManager.PlayerProfile.GetStatsString());
        GameApp.Instance.PostFlurryEvent("Player_BlackMarket_Guns");
    }

    /// <summary>
    /// Yes-callback of the low-funds popup; its argument is ignored.
    /// </summary>
    void BankPressed(object notUsed)
    {
		// Navigate to our main game screens
		parent.BankPressed();

		// Open up our bank
		BankPopup.whereWeCameFrom = "BlackMarket";

        // Analytics
        AnalyticsWrapper.LogEvent("Player_BlackMarket_Bank", string.Empty, string.Empty, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), string.Empty, profileManager.PlayerProfile.GetStatsString());
        GameApp.Instance.PostFlurryEvent("Player_BlackMarket_Bank");
    }

    /// <summary>
    /// Called from a card with its item id; empty or unknown ids do nothing. Both popup callbacks
    /// receive the ItemData.
    /// </summary>
    public void BuyPressed(object id)
    {
        string itemId = (string)id;
        if(string.IsNullOrEmpty(itemId)) return;
        ItemData itemData = itemDataManager.GetItem(itemId);
        if(itemData == null) return;

        GameObject itemPopupPrefab = UIPrefabsManager.Instance.GetBlackMarketItemPopupPrefab(itemData);

        parent.popupManager.ShowItemBuyPopup
        (
            itemData, 
            itemPopupPrefab,
            BuyYesPressed,
            BuyNoPressed
        );
    }

    /// <summary>
    /// When funds are short, this offers the bank, logs the failure by currency type and changes
    /// nothing. Otherwise it grants the item, or each item of a bundle, and only then deducts the
    /// price and saves. An empty bundle returns before anything is charged.
    /// </summary>
    void BuyYesPressed(object item)
    {
        ItemData itemData = (ItemData)item;
        if(itemData == null) return;

        GameCurrency buyPrice = itemData.BuyPrice;
        string itemName = itemData.itemName;
        string priceString = buyPrice.ToString();

            // Check to see if they have enough money
            if(!profileManager.PlayerProfile.PlayerData.IsEnoughMoney(buyPrice))
            {
                //Insufficient funds - Send to Bank
                parent.popupManager.ShowYesNoPopup(Localization.instance.Get("Low_Funds"), BankPressed, null);

                // Any currency type other than Hard is logged as soft.
                switch(buyPrice.GetType())
                {
                    case GameCurrencyType.Hard:
                    {
                        AnalyticsWrapper.LogEvent("HC_Purchase_BlackMarket_Failed", itemData.itemId, buyPrice.Hard, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), "Insufficient Funds", profileManager.PlayerProfile.Level.ToString());
                        GameApp.Instance.PostFlurryEvent("HC_Purchase_BlackMarket_Failed");
                    }
                    break;

                    default:
                    {
                        AnalyticsWrapper.LogEvent("SC_Purchase_BlackMarket_Failed", itemData.itemId, buyPrice.Soft, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), "Insufficient Funds", profileManager.PlayerProfile.Level.ToString());
                        GameApp.Instance.PostFlurryEvent("SC_Purchase_BlackMarket_Failed");
                    }
                    break;
                }

                return;
            }          
            
            // Add to Inventory
            ItemDataBundle bundle = itemData as ItemDataBundle;
            if(bundle != null)
            {
                // Will add multiple items for them
                List<BundleItem> bundleItems = profileManager.GetBundleItems(bundle);
                if(bundleItems.Count == 0)
                    return;

                // The crate analytics tag is HC when any hard currency is charged, otherwise SC.
                string costString = "SC";
                if(buyPrice.Hard > 0)
                    costString = "HC";
                
                // Analytics - what was in the bundle
                foreach(BundleItem bundleItem in bundleItems)
                {
                    ItemData iData = itemDataManager.GetItem(bundleItem.itemId);
                    AddItemToInventory(iData);

                    AnalyticsWrapper.LogEvent(iData.itemName, "CRATE_CONTENTS", bundle.itemName + costString, string.Empty, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), 0);
                }
                // At most three contained ids are logged, and absent slots are sent as empty
                // strings. Index 0 is valid because empty lists returned above.
                AnalyticsWrapper.LogEvent("CrateContents_BlackMarket", bundle.itemName, bundle.BuyPrice.ToString(), bundleItems[0].itemId, bundleItems.Count>1 ? bundleItems[1].itemId : string.Empty, bundleItems.Count>2 ? bundleItems[2].itemId : string.Empty);
                GameApp.Instance.PostFlurryEvent("CrateContents_BlackMarket");
            }
            else
            {
                // Regular item, only 1 will be added
                InventoryItem inventoryItem = AddItemToInventory(itemData);
                EquipItemIfApplicable(inventoryItem);
            }

            // Remove from Bank
            profileManager.PlayerProfile.PlayerData.RemoveCurrency(itemData.BuyPrice, itemData.itemId);
            profileManager.PlayerProfile.SaveProfile();

            // Update the shoppe items (ie the "Buy"/"Purchased" label)
            UpdateItems();

        	anyItemBought = true;

            // Analytics
            string payerString = profileManager.PlayerProfile.IsPayer() ? "PAYERS" : "NONPAYERS";

            // A price may have both a hard and a soft part; each non-zero part logs its own
            // success and sink events, with negative amounts for currency spent.
            if(buyPrice.Hard > 0)
            {
                AnalyticsWrapper.LogEvent("HC_Purchase_BlackMarket_Succeded", itemData.itemId, buyPrice.Hard, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), string.Empty, profileManager.PlayerProfile.Level.ToString());
                GameApp.Instance.PostFlurryEvent("HC_Purchase_BlackMarket_Succeded");

                AnalyticsWrapper.LogEvent(itemData.itemName, "SINK_ALL", "HC", "BlackMarket", profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -itemData.BuyPrice.Hard);
                AnalyticsWrapper.LogEvent(itemData.itemName, "SINK", "HC_"+payerString, "BlackMarket", profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -itemData.BuyPrice.Hard);
                AnalyticsWrapper.LogEvent(itemData.itemName, "HC_DURABLE_PURCHASED", "BlackMarket", ItemDataManager.GetItemTypeId(itemData), profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), itemData.BuyPrice.Hard);
            }

            if(buyPrice.Soft > 0)
            {
                AnalyticsWrapper.LogEvent("SC_Purchase_BlackMarket_Succeded", itemData.itemId, buyPrice.Soft, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), string.Empty, profileManager.PlayerProfile.Level.ToString());
                GameApp.Instance.PostFlurryEvent("SC_Purchase_BlackMarket_Succeded");

                AnalyticsWrapper.LogEvent(itemData.itemName, "SINK_ALL", "SC", "BlackMarket", profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -itemData.BuyPrice.Soft);
                AnalyticsWrapper.LogEvent(itemData.itemName, "SINK", "SC_"+payerString, "BlackMarket", profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -itemData.BuyPrice.Soft);
                AnalyticsWrapper.LogEvent(itemData.itemName, "SC_DURABLE_PURCHASED", "BlackMarket", ItemDataManager.GetItemTypeId(itemData), profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), itemData.BuyPrice.Soft);
            }
	}

    /// <summary>
    /// Puts a newly bought gun into slot 1 if that slot is empty or has less Power than slot 0,
    /// otherwise into slot 0. For example, with slot 0 at 50 and slot 1 at 30, the new gun replaces
    /// slot 1. Null and non-gun items are left unequipped, and the parent's view is refreshed
    /// afterwards.
    /// </summary>
    void EquipItemIfApplicable(InventoryItem item)
    {
        if(item == null)
            return;

        if(!item.ItemData.RelatesToCategory("GUNS"))
            return;

        InventoryManager inventory = profileManager.PlayerProfile.Inventory;
        InventoryItem gun0 = inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 0);
        InventoryItem gun1 = inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 1);

        if(gun1 == null || gun1.GetStatValue("Power") < gun0.GetStatValue("Power"))
            item.EquipOntoPlayer("GUNS", 1);
        else
            item.EquipOntoPlayer("GUNS", 0);

        parent.UpdateBro();
    }

    /// <summary>
    /// Logs a cancelled purchase by currency type; inventory and currency stay untouched.
    /// </summary>
    void BuyNoPressed(object item)
    {
        ItemData itemData = (ItemData)item;
        if(itemData != null)
        {
            GameCurrency buyPrice = itemData.BuyPrice;

            switch(buyPrice.GetType())
            {
                case GameCurrencyType.Hard:
                {
                    AnalyticsWrapper.LogEvent("HC_Purchase_BlackMarket_Failed", itemData.itemId, buyPrice.Hard, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), "Canceled", profileManager.PlayerProfile.Level.ToString());
                    GameApp.Instance.PostFlurryEvent("HC_Purchase_BlackMarket_Failed");
                }
                break;

                default:
                {
                    AnalyticsWrapper.LogEvent("SC_Purchase_BlackMarket_Failed", itemData.itemId, buyPrice.Soft, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), "Canceled", profileManager.PlayerProfile.Level.ToString());
                    GameApp.Instance.PostFlurryEvent("SC_Purchase_BlackMarket_Failed");
                }
                break;
            }
        }
    }

    /// <summary>
    /// Adds one copy unless CollectableAwarded returns true, which means the profile converted it
    /// into a currency reward. In that case only the reward analytics are logged and null is
    /// returned. remainingCount is not read here.
    /// </summary>
    InventoryItem AddItemToInventory(ItemData item)
    {
        int remainingCount = 0;
        GameCurrency  currencyReward = new GameCurrency();

        if(!profileManager.PlayerProfile.CollectableAwarded(item, out remainingCount, out currencyReward))
        {
            return profileManager.PlayerProfile.AddItem(item, 1);
        }

        // Analytics
        string payerString = profileManager.PlayerProfile.IsPayer() ? "PAYERS" : "NONPAYERS";
        
        if(currencyReward.Hard > 0)
        {
            AnalyticsWrapper.LogEvent(item.itemName, "SOURCE_ALL", "HC", "CRATE", profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), currencyReward.Hard);
            AnalyticsWrapper.LogEvent(item.itemName, "SOURCE", "HC_"+payerString, "CRATE",  profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), currencyReward.Hard);
        }

        if(currencyReward.Soft > 0)
        {
            AnalyticsWrapper.LogEvent(item.itemName, "SOURCE_ALL", "SC", "CRATE", profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), currencyReward.Soft);
            AnalyticsWrapper.LogEvent(item.itemName, "SOURCE", "SC_"+payerString, "CRATE",  profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), currencyReward.Soft);
        }

        return null;
    }


    /// <summary>
    /// The popup gets only a yes-callback, which opens a second confirmation before anything is
    /// sold.
    /// </summary>
    void SellPressed(object id)
    {
        string itemId = (string)id;
        if(string.IsNullOrEmpty(itemId)) return;
        ItemData itemData = itemDataManager.GetItem(itemId);
        if(itemData == null) return;

        GameObject itemPopupPrefab = UIPrefabsManager.Instance.GetBlackMarketItemPopupPrefab(itemData);

        parent.popupManager.ShowItemBuyPopup
        (
            itemData, 
            itemPopupPrefab,
            ShowSellConfirm,
            null
        );
    }

    /// <summary>
    /// Nothing is shown if the player doesn't own the item. The confirmation text takes the name
    /// and the sell price, and the yes-callback is given the inventory UniqueId.
    /// </summary>
    void ShowSellConfirm(object id)
    {
        // id is ItemData, but we need the inventory item.
        ItemData itemData = (ItemData)id;
        if(itemData == null) return;
        InventoryItem inventoryItem = profileManager.PlayerProfile.Inventory.GetItem(itemData.itemId);

        if(inventoryItem == null) return;

        string itemName = itemData.itemName;
        string priceString = inventoryItem.GetSellPrice().ToString();
        string confirmText = string.Format(Localization.instance.Get("Sell_Confirm"), itemName, priceString);

        parent.popupManager.ShowYesNoPopup
        (
            confirmText,
            SellYesPressed, 
            null, 
            inventoryItem.UniqueId
        );
    }

    /// <summary>
    /// Looks the item up again by unique id, so an item that is already gone is skipped, then sells
    /// it and refreshes every card.
    /// </summary>
    void SellYesPressed(object inventoryId)
    {
        if(inventoryId == null) return;
        int id = (int)inventoryId;
        
        InventoryItem item = profileManager.PlayerProfile.Inventory.GetItem(id);
        if(item == null)return;

        profileManager.Sell(item);
        UpdateItems();
    }

    /// <summary>
    /// No callbacks are given, so this popup only displays the item.
    /// </summary>
    void InfoPressed(object id)
    {
        string itemId = (string)id;
        if(string.IsNullOrEmpty(itemId)) return;
        ItemData item = GameApp.Instance.ItemDataManager.GetItem(itemId);
        if(item == null) return;

        GameObject itemPopupPrefab = UIPrefabsManager.Instance.GetBlackMarketItemPopupPrefab(item);

        parent.popupManager.ShowItemBuyPopup
        (
            item, 
            itemPopupPrefab,
            null,
            null
        );
    }

    /// <summary>
    /// Returns the column count read before anything was added, which becomes specialsPosition.
    /// With an empty table this is 0, the column the featured card is then inserted into. Specials
    /// and an available beginners pack are laid out through AddList without being stored in
    /// gunItemInstances.
    /// </summary>
    int AddBlackMarket()
    {
        int colPosition = table.GetColumnsCount();

        // Specials will live in the first column
        UpdateFeaturedItem();
    	List<ItemData> itemsList = new List<ItemData>();

        // Add Featured Items
        List<string> itemIds = specialsManager.CurrentItems;
        foreach(string id in itemIds)
        {
            ItemData item = itemDataManager.GetItem(id);
            if(item != null)
                itemsList.Add(item);
        }
        
        // Add BeginnersPack Items
        if(specialsManager.beginnersPackAvailable)
        {
            ItemData item = itemDataManager.GetItem("Beginners_Pack_1");
            if(item != null)
                itemsList.Add(item);
        }

        // Lower Order values land in earlier columns.
        itemsList.Sort((x,y) => x.Order.CompareTo(y.Order));
    
        AddList(itemsList, null);
        UpdateBeginnersPack();
        return colPosition;
    }

    /// <summary>
    /// Keeps column 0 in step with the current featured special. It inserts a column and a big card
    /// when one appears and none exists, refills the existing card when one exists, and removes
    /// column 0 when the special is gone. Each insert or removal moves gunsPosition by one.
    /// </summary>
    void UpdateFeaturedItem()
    {
        // Featured Item
        string featuredItemId = specialsManager.FeaturedItem;
        ItemData featuredItemData = GameApp.Instance.ItemDataManager.GetItem(featuredItemId);
        if(featuredItemData != null)
        {
            if(featuredItem == null)
            {
                table.InsertColumn(0); // Previous featuredItem, if it exists is no longer valid. Insert new column at 0.
                GameObject itemPrefab = UIPrefabsManager.Instance.GetBlackMarketBigItemPrefab(featuredItemData);
                
                featuredItem = AddItem(featuredItemData, 0, 0, itemPrefab);
                gunsPosition++;
            }
            else
            {
                featuredItem.Set(featuredItemData);
                featuredItem.SetButtonParameters(gameObject, featuredItemData.itemId);
            }
        }
        else if(featuredItem != null)
        {
            table.RemoveColumn(0);
            gunsPosition--;
        }
    }

    /// <summary>
    /// Drops the beginners pack card by its id once the specials manager stops offering it.
    /// </summary>
    public void UpdateBeginnersPack()
    {
        if(!specialsManager.beginnersPackAvailable)
        {
            table.RemoveItem("Beginners_Pack_1");
        }
    }
      
    /// <summary>
    /// Does nothing unless the unlocked gun count differs from the stored card count. Otherwise it
    /// reparents the stored cards and the next-item card to the table and hides the stored cards,
    /// so they are kept while the gun columns are removed. It then lays every unlocked gun out
    /// again from gunsPosition, reusing stored cards, and appends the next-item card.
    /// </summary>
    void AddNewGuns(string category)
    {
        List<ItemData> itemsList = itemDataManager.GetCategoryItems(category, profileManager.PlayerProfile.Level);
        if(itemsList.Count != gunItemInstances.Count)
        {
            GameObject nextItemNewItem = table.GetItemInstance("NextNewItem");
            nextItemNewItem.transform.parent = table.transform;

            foreach(GameObject itemInstance in gunItemInstances.Values)
            {
                itemInstance.transform.parent = table.transform;
                itemInstance.SetActiveRecursively(false);
            }

            // Removes from the last column down so the indices of columns still to be removed
            // don't shift.
            for(int i = table.GetColumnsCount()-1; i >= gunsPosition; --i)
            {
                table.RemoveColumnKeepItems(i);
            }

            int colPosition = table.AddColumn();
            int rowPosition = 0;
            for(int i = 0; i < itemsList.Count; ++i)
            {
                if(rowPosition >= RowsPerColumn)
                {
                    colPosition = table.AddColumn();
                    rowPosition = 0;
                }
                
                ItemData item = itemsList[i];
                int col = 0;
                int row = 0;

                // Reused cards are reactivated and re-added; new guns get a fresh card, which
                // AddItem records in gunItemInstances.
                if(gunItemInstances.ContainsKey(item.itemId))
                {
                    GameObject itemInstance = gunItemInstances[item.itemId];
                    if(itemInstance != null)
                    {
                        itemInstance.SetActiveRecursively(true);
                        table.AddItem(itemInstance, colPosition, item.itemId);
                    }
                }
                else
                {
                    AddItem(item, colPosition, rowPosition, gunItemInstances);
                }

                rowPosition++;
            }

            if(nextItemNewItem == null)
            {
                nextItemNewItem = Instantiate(nextNewItemPrefab) as GameObject;
            }

            // A full last column pushes the card into a new one; for example, four guns fill two
            // columns and the card opens a third.
            if(rowPosition >= RowsPerColumn)
            {
                colPosition = table.AddColumn();
                rowPosition = 0;
            }

            table.AddItem(nextItemNewItem, colPosition, "NextNewItem"); 

            table.UpdateItemState();
        }
        
    }

    /// <summary>
    /// Used from Init; the card goes into the last column, or into a new column when that one
    /// already holds RowsPerColumn cards. AddNewGuns later finds the card by its "NextNewItem" id.
    /// </summary>
    void AppendNextNewItemCard()
    {
        GameObject nextItemNewItem = Instantiate(nextNewItemPrefab) as GameObject;

        int col = table.GetColumnsCount() - 1;
        int row = table.GetRowCount(col);
        if(row >= RowsPerColumn)
        {
            col = table.AddColumn();
            row = 0;
        }
        table.AddItem(nextItemNewItem, col, "NextNewItem");

    }

    /// <summary>
    /// Lays out the category items available at the player's current level, storing each card in
    /// itemInstances, and returns the section's first column.
    /// </summary>
    int AddCategory(string category, Dictionary<string, GameObject> itemInstances)
    {
        // Guns are getting added later, as they are unlocked. 
        List<ItemData> itemsList = itemDataManager.GetCategoryItems(category, profileManager.PlayerProfile.Level);
        
        return AddList(itemsList, itemInstances);
    }

    /// <summary>
    /// Starts from a fresh column and fills columns RowsPerColumn at a time, returning that first
    /// column. With an empty list nothing is added and the current column count is returned.
    /// </summary>
    int AddList( List<ItemData> itemsList, Dictionary<string, GameObject> itemInstances)
    {
        int colPosition = table.GetColumnsCount();

        if(itemsList.Count > 0)
        {
            int col = colPosition = table.AddColumn();
            int row = 0;
            for(int i = 0; i < itemsList.Count; ++i)
            {
                if(row >= RowsPerColumn)
                {
                    col = table.AddColumn();
                    row = 0;
                }

                AddItem(itemsList[i], col, row, itemInstances);
                row++;
            }

            table.UpdateItemState();
        }

        return colPosition;
    }

    
    /// <summary>
    /// Instantiates the small-card prefab chosen for the item, appends it to the column, records it
    /// by item id when a dictionary is given, and wires its buttons back to this menu with the id.
    /// Dictionary.Add throws if the id is already present.
    /// </summary>
    void AddItem(ItemData item, int col, int row, Dictionary<string, GameObject> itemInstances)
    {
        GameObject itemPrefab = UIPrefabsManager.Instance.GetBlackMarketSmallItemPrefab(item);

        GameObject itemInstance = Instantiate(itemPrefab) as GameObject;
        table.AddItem(itemInstance, col, item.itemId);
        if(itemInstances != null)
        {
            itemInstances.Add(item.itemId, itemInstance);
        }
        

        BlackMarketItem blackMarketItem = itemInstance.GetComponent<BlackMarketItem>();
        if(blackMarketItem != null)
        {
            blackMarketItem.Set(item);
            blackMarketItem.SetButtonParameters(gameObject, item.itemId);
        }

    }

    /// <summary>
    /// Places the given prefab at an exact column and row through InsertItem, as used for the
    /// featured card. Returns the card's BlackMarketItem so it can be refilled later, or null if
    /// the prefab has none.
    /// </summary>
    BlackMarketItem AddItem(ItemData item, int col, int row, GameObject itemPrefab)
    {
        GameObject itemInstance = Instantiate(itemPrefab) as GameObject;
        table.InsertItem(itemInstance, col, row, item.itemId);
        
        BlackMarketItem blackMarketItem = itemInstance.GetComponent<BlackMarketItem>();
        if(blackMarketItem != null)
        {
            blackMarketItem.Set(item);
            blackMarketItem.SetButtonParameters(gameObject, item.itemId);
        }

        return blackMarketItem;
    }
}
