/*
 * Drives the armory and store screen. Tab checkboxes rebuild armoryXTable from item categories,
 * keyed by item id. Every action re-reads the selected id from the table, including popup
 * callbacks. OnArmorySelectionChange shows or hides the action buttons for the selected item and
 * refreshes whichever side panel is open. ShowInfoPanel swaps side panels, moves the bro and
 * toggles the inventory buttons. customizeGun holds the gun whose attachments are being edited,
 * and armoryGunManager previews it. Buys, sells and upgrades go through yes/no popups, and the
 * profile is saved after equipping.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("")]
public class ArmoryMenu : MonoBehaviour
{
	public ShellManager parent;

	public PopupsQueueManager popupManager;

	public UIXTable armoryXTable;

	public GameObject shopItemPrefab;

	public UIPanel shopButtons;

	public UIPanel inventoryButtons;

	public Transform armoryBro1Pos;

	public Transform armoryBro2Pos;

	public Transform storeBro1Pos;

	public UICheckbox gunsButton;

	public ControlStateController broPanel;

	public ControlStateController itemInfoPanel;

	public ControlStateController bundleContentsPanel;

	public ControlStateController upgradeItemPanel;

	public ControlStateController attachmentPanel;

	/// <summary>
	/// The side panel now shown; null means none is open. Selection changes and the button logic
	/// branch on it.
	/// </summary>
	private ControlStateController currentPanel;

	public GameObject sellButton;

	public GameObject equipButton;

	public GameObject upgradeButton;

	public GameObject customizeButton;

	/// <summary>
	/// The owned gun chosen through Customize; the attach, remove and preview steps need it to be
	/// non-null.
	/// </summary>
	private InventoryItem customizeGun;

	public GunManager armoryGunManager;

	/// <summary>
	/// The tab last opened; the upgrade panel previews the gun only on the guns tab.
	/// </summary>
	private PanelType currentPanelType;

	private ProfileManager profileManager;

	private void Awake()
	{
		profileManager = GameApp.Instance.ProfileManager;
	}

	private void Start()
	{
		// Subscribed in Start, so the table must exist by then; every selection change refreshes
		// the buttons and panels.
		armoryXTable.SelectionChangeEvent += OnArmorySelectionChange;
	}

	private void Update()
	{
	}

	private void OnEnable()
	{
		parent.MoveBro(parent.bro1, armoryBro1Pos);
		parent.MoveBro(parent.bro2, armoryBro2Pos);
		// Hides every side panel without animation on each entry, so the menu never reopens with a
		// panel left up from last time.
		itemInfoPanel.DismissImmediate();
		bundleContentsPanel.DismissImmediate();
		upgradeItemPanel.DismissImmediate();
		attachmentPanel.DismissImmediate();
		// Checking the guns checkbox selects the guns tab every time the menu opens.
		gunsButton.isChecked = true;
	}

	private void OnDisable()
	{
	}

	private void ArmoryBackPressed()
	{
		HideGun();
	}

	/// <summary>
	/// Adds one column per category, with the category's items stacked in it. An empty category
	/// adds no column at all.
	/// </summary>
	private void AddCategoryItems(string category)
	{
		List<ItemData> categoryItems = GameApp.Instance.ItemDataManager.GetCategoryItems(category);
		if (categoryItems.Count <= 0)
		{
			return;
		}
		int column = armoryXTable.AddColumn();
		foreach (ItemData item in categoryItems)
		{
			GameObject gameObject = Object.Instantiate(shopItemPrefab) as GameObject;
			ShopItem component = gameObject.GetComponent<ShopItem>();
			if (component != null)
			{
				component.Set(item);
			}
			armoryXTable.AddItem(gameObject, column, item.itemId);
		}
	}

	/// <summary>
	/// Adds one column per item, so the items line up in a single row.
	/// </summary>
	private void AddCategoryItemsHoriz(string category)
	{
		List<ItemData> categoryItems = GameApp.Instance.ItemDataManager.GetCategoryItems(category);
		if (categoryItems.Count <= 0)
		{
			return;
		}
		foreach (ItemData item in categoryItems)
		{
			int column = armoryXTable.AddColumn();
			GameObject gameObject = Object.Instantiate(shopItemPrefab) as GameObject;
			ShopItem component = gameObject.GetComponent<ShopItem>();
			if (component != null)
			{
				component.Set(item);
			}
			armoryXTable.AddItem(gameObject, column, item.itemId);
		}
	}

	private void ArmoryGunsPressed(bool pressed)
	{
		// Checkbox callbacks fire with false when a tab is unchecked; only the newly checked tab
		// rebuilds the table.
		if (pressed)
		{
			currentPanelType = PanelType.GunsTab;
			armoryXTable.Clear();
			AddCategoryItems("rifle");
			AddCategoryItems("shotgun");
			AddCategoryItems("pistol");
			AddCategoryItems("laser");
			AddCategoryItems("flame");
			AddCategoryItems("spread");
			AddCategoryItems("rocket");
			AddCategoryItems("chain");
			AddCategoryItems("homing");
			// The panel is shown before the selection refresh, so the button logic below sees the
			// new currentPanel.
			ShowInfoPanel(broPanel);
			OnArmorySelectionChange();
		}
	}

	private void ArmoryArmorPressed(bool pressed)
	{
		if (pressed)
		{
			currentPanelType = PanelType.ArmorTab;
			armoryXTable.Clear();
			AddCategoryItems("TORSO");
			AddCategoryItems("HEAD");
			AddCategoryItems("LEGS");
			ShowInfoPanel(broPanel);
			OnArmorySelectionChange();
		}
	}

	private void ArmoryAttachmentsPressed(bool pressed)
	{
		if (pressed)
		{
			currentPanelType = PanelType.AttachmentsTab;
			armoryXTable.Clear();
			AddCategoryItemsHoriz("ATTACHMENTS");
			ShowInfoPanel(broPanel);
			OnArmorySelectionChange();
		}
	}

	private void ArmoryShopPressed(bool pressed)
	{
		if (pressed)
		{
			currentPanelType = PanelType.StoreTab;
			armoryXTable.Clear();
			AddCategoryItems("MYSTERYPACKS");
			AddCategoryItems("HEALTHPACKS");
            AddCategoryItems("IAPS");
			ShowInfoPanel(itemInfoPanel);
			OnArmorySelectionChange();
		}
	}

	private void ArmoryCustomizePressed()
	{
		string text = (string)armoryXTable.GetSelectedItemId();
		if (text == null)
		{
			return;
		}
		// Customizing needs an owned item. If the selected id is not in the inventory, the table
		// is left as it is.
		customizeGun = profileManager.PlayerProfile.Inventory.GetItem(text);
		if (customizeGun != null)
		{
			// Replaces the gun list with the attachments row, so the selection now names an
			// attachment, not the gun.
			armoryXTable.Clear();
			AddCategoryItemsHoriz("ATTACHMENTS");
			ShowInfoPanel(attachmentPanel);
		}
	}

	private void AttachmentCancelPressed()
	{
		customizeGun = null;
		// Rebuilds the guns tab as if its checkbox had been pressed, and leaves customize mode.
		ArmoryGunsPressed(true);
		parent.UpdateBro();
	}

	private void AttachmentAttachPressed()
	{
		if (customizeGun == null)
		{
			return;
		}
		string text = (string)armoryXTable.GetSelectedItemId();
		if (text == null)
		{
			return;
		}
		InventoryManager inventory = profileManager.PlayerProfile.Inventory;
		InventoryItem item = inventory.GetItem(text);
		if (item == null)
		{
			return;
		}
		int count = customizeGun.GetEquippedAttachments().Count;
		// A gun holds at most 3 attachments; at 3, pressing Attach does nothing.
		if (count < 3)
		{
			item.EquipOntoItem(customizeGun, -1);
			// Saves the profile before refreshing, so the buttons and preview reflect the stored
			// state.
			profileManager.SaveProfile();
			OnArmorySelectionChange();
			UpdateGun();
		}
	}

	private void AttachmentRemovePressed()
	{
		if (customizeGun == null)
		{
			return;
		}
		string text = (string)armoryXTable.GetSelectedItemId();
		if (text == null)
		{
			return;
		}
		InventoryManager inventory = profileManager.PlayerProfile.Inventory;
		InventoryItem item = inventory.GetItem(text);
		if (item != null)
		{
			item.Unequip();
			profileManager.SaveProfile();
			OnArmorySelectionChange();
			UpdateGun();
		}
	}

	private void ArmoryEquipPressed()
	{
		string text = (string)armoryXTable.GetSelectedItemId();
		if (text == null)
		{
			return;
		}
		InventoryManager inventory = profileManager.PlayerProfile.Inventory;
		InventoryItem item = inventory.GetItem(text);
		if (item != null)
		{
			ItemData item2 = GameApp.Instance.ItemDataManager.GetItem(item.ItemId);
			if (item2.RelatesToCategory("GUNS"))
			{
				// A gun goes into the slot bro1 currently holds, or slot 0 when bro1 has no
				// GunManager. Armor pieces always use slot 0 of their category.
				int gunIndex = 0;
				GunManager component = parent.bro1.GetComponent<GunManager>();
				if ((bool)component)
				{
					gunIndex = component.GetCurrentGunIndex();
				}
				item.EquipOntoPlayer("GUNS", gunIndex);
			}
			else if (item2.RelatesToCategory("TORSO"))
			{
				item.EquipOntoPlayer("TORSO", 0);
			}
			else if (item2.RelatesToCategory("HEAD"))
			{
				item.EquipOntoPlayer("HEAD", 0);
			}
			else if (item2.RelatesToCategory("LEGS"))
			{
				item.EquipOntoPlayer("LEGS", 0);
			}
			profileManager.SaveProfile();
			parent.UpdateBro();
		}
		// Runs even when the selected item is not owned.
		UpdateArmoryTable();
		OnArmorySelectionChange();
	}

	private void ArmoryBuyPressed()
	{
		string itemId = (string)armoryXTable.GetSelectedItemId();
		if (itemId == null)
		{
			return;
		}
		profileManager.Buy(itemId);
		UpdateArmoryTable();
		OnArmorySelectionChange();
	}

	private void ArmorySellPressed()
	{
		string text = (string)armoryXTable.GetSelectedItemId();
		if (text == null)
		{
			return;
		}
		InventoryManager inventory = profileManager.PlayerProfile.Inventory;
		int itemCount = inventory.GetItemCount(text);
		if (itemCount > 0)
		{
			InventoryItem item = inventory.GetItem(text);
			// Blocks selling the only copy of an equipped item; the sell button uses the same
			// rule.
			if (!item.IsEquippedToAnything || itemCount != 1)
			{
				ShowSellConfirm();
			}
		}
	}

	private void StoreBuyPressed()
	{
		string text = (string)armoryXTable.GetSelectedItemId();
		if (text == null)
		{
			return;
		}
		ItemData item = GameApp.Instance.ItemDataManager.GetItem(text);
		if (!(item != null))
		{
			return;
		}
        // IAPS items go to the purchase confirmation; other items are confirmed only if
        // affordable, otherwise the bank opens.
        if (item.RelatesToCategory("IAPS"))
        {
            ShowIAPBuyConfirm();
        }
        else if (profileManager.PlayerProfile.PlayerData.IsEnoughMoney(text))
		{
			ShowStoreBuyConfirm();
		}
		else
		{
			parent.BankPressed();
		}
	}

    private void ShowIAPBuyConfirm()
    {
        string text = (string)armoryXTable.GetSelectedItemId();
        if (text == null)
        {
            return;
        }
        ItemData item = GameApp.Instance.ItemDataManager.GetItem(text);
        if (!item.RelatesToCategory("IAPS"))
        {
            return;
        }
        popupManager.ShowYesNoPopup("Do you want to buy " + item.itemName + " for $1.99?", IAPBuyYesPressed, null);
    }

    private void IAPBuyYesPressed(object notUsed)
    {
        string text = (string)armoryXTable.GetSelectedItemId();
        if (text == null)
        {
            return;
        }
        ItemData item = GameApp.Instance.ItemDataManager.GetItem(text);
        if (!item.RelatesToCategory("IAPS"))
        {
            return;
        }
        // For IAPS items, buyPrice is the amount of currency added, not a cost charged.
        profileManager.PlayerProfile.PlayerData.AddCurrency(item.buyPrice, GWalletTransaction.CREDIT_GC_PURCHASE, item.itemId);
    }

    private void ShowStoreBuyConfirm()
	{
		string text = (string)armoryXTable.GetSelectedItemId();
		if (text == null)
		{
			return;
		}
		ItemData item = GameApp.Instance.ItemDataManager.GetItem(text);
		string text2 = item.itemName;
		string text3 = item.buyPrice.ToString();
		popupManager.ShowYesNoPopup("Do you want to buy " + text2 + " for " + text3 + "?", StoreBuyYesPressed, null);
	}

	private void StoreBuyYesPressed(object notUsed)
	{
		string text = (string)armoryXTable.GetSelectedItemId();
		if (text == null)
		{
			return;
		}
		ItemData item = GameApp.Instance.ItemDataManager.GetItem(text);
		ItemDataBundle itemDataBundle = item as ItemDataBundle;
		UpdateArmoryTable();
	}

	private void ShowSellConfirm()
	{
		string text = (string)armoryXTable.GetSelectedItemId();
		if (text == null)
		{
			return;
		}
		ItemData item = GameApp.Instance.ItemDataManager.GetItem(text);
		string text2 = item.itemName;
		string text3 = item.sellPrice.ToString();
		popupManager.ShowYesNoPopup("Do you want to sell " + text2 + " for " + text3 + "?", ArmorySellYesPressed, null);
	}

	/// <summary>
	/// Popup callbacks re-read the selection, so they act on whatever is selected when Yes is
	/// pressed.
	/// </summary>
	private void ArmorySellYesPressed(object notUsed)
	{
		string itemId = (string)armoryXTable.GetSelectedItemId();
		if (itemId == null)
		{
			return;
		}
		profileManager.Sell(itemId);
		UpdateArmoryTable();
		OnArmorySelectionChange();
	}

	private void ShowBuyConfirm()
	{
		string text = (string)armoryXTable.GetSelectedItemId();
		if (text == null)
		{
			return;
		}
		ItemData item = GameApp.Instance.ItemDataManager.GetItem(text);
		string text2 = item.itemName;
		string text3 = item.buyPrice.ToString();
		popupManager.ShowYesNoPopup("Do you want to buy " + text2 + " for " + text3 + "?", ArmoryBuyYesPressed, null);
	}

	private void ArmoryBuyYesPressed(object notUsed)
	{
		string itemId = (string)armoryXTable.GetSelectedItemId();
		if (itemId == null)
		{
			return;
		}
		profileManager.Buy(itemId);
		UpdateArmoryTable();
		OnArmorySelectionChange();
	}

	private void ArmoryUpgradePressed()
	{
		ShowInfoPanel(upgradeItemPanel);
	}

	private void ArmoryUpgradeBuyPressed()
	{
		string text = (string)armoryXTable.GetSelectedItemId();
		if (text == null)
		{
			return;
		}
		ItemData item = GameApp.Instance.ItemDataManager.GetItem(text);
		string text2 = item.itemName;
		ArmoryUpgradeItemPanel component = upgradeItemPanel.GetComponent<ArmoryUpgradeItemPanel>();
		if (component == null)
		{
			return;
		}
		string text3 = component.UpgradePriceString();
		popupManager.ShowYesNoPopup("Do you want to upgrade " + text2 + " for " + text3 + "?", ArmoryUpgradeBuyYesPressed, null);
	}

	private void ArmoryUpgradeBuyYesPressed(object notUsed)
	{
		string text = (string)armoryXTable.GetSelectedItemId();
		if (text == null)
		{
			return;
		}
		InventoryItem item = profileManager.PlayerProfile.Inventory.GetItem(text);
		if (item == null)
		{
			return;
		}
		ItemData item2 = GameApp.Instance.ItemDataManager.GetItem(text);
		ArmoryUpgradeItemPanel component = upgradeItemPanel.GetComponent<ArmoryUpgradeItemPanel>();
		// Stops if the panel is missing or the player's soft currency is below the upgrade price.
		if (component == null || profileManager.PlayerProfile.PlayerData.GetSoftCurrency() < component.UpgradePrice())
		{
			return;
		}
		// Deducts the price with a note of the change. For example, an item at level 2 records
		// "<id>: level 2->3", and the level then goes up by one.
		profileManager.PlayerProfile.PlayerData.AddSoftCurrency(-component.UpgradePrice(), item.ItemId + ": level " + item.level + "->" + (item.level + 1));
		item.level++;
		popupManager.ShowOkPopup("Your " + item2.itemName + " is now level " + item.level + "!", null);
		UpdateItemUpgradePanel();
	}

	private void ArmoryUpgradeCancelPressed()
	{
		ShowInfoPanel(broPanel);
	}

	private void OnArmorySelectionChange()
	{
		string text = (string)armoryXTable.GetSelectedItemId();
		if (text == null)
		{
			return;
		}
		ItemData item = GameApp.Instance.ItemDataManager.GetItem(text);
		if (item == null)
		{
			return;
		}
		// Marks the item as viewed whenever it is selected, owned or not.
		profileManager.PlayerProfile.OnItemViewed(text);
		if (currentPanel == itemInfoPanel)
		{
			UpdateItemInfoPanel();
		}
		// A new selection closes the bundle panel back to item info and the upgrade panel back to
		// the bro panel. An upgrade cannot carry over to another item.
		if (currentPanel == bundleContentsPanel)
		{
			ShowInfoPanel(itemInfoPanel);
		}
		if (currentPanel == upgradeItemPanel)
		{
			ShowInfoPanel(broPanel);
		}
		if (currentPanel == attachmentPanel)
		{
			UpdateAttachmentPanel();
		}
		// Store panels hide the inventory buttons, so button visibility is only worked out while
		// they are shown.
		if (!inventoryButtons.gameObject.active)
		{
			return;
		}
		// Owned attachments can be sold or upgraded but not equipped or customized here; they go
		// on a gun through the attach panel.
		if (item.RelatesToCategory("ATTACHMENTS"))
		{
			int itemCount = profileManager.PlayerProfile.Inventory.GetItemCount(text);
			if (itemCount > 0)
			{
				sellButton.SetActiveRecursively(state: true);
				equipButton.SetActiveRecursively(state: false);
				upgradeButton.SetActiveRecursively(state: true);
				customizeButton.SetActiveRecursively(state: false);
			}
			else
			{
				sellButton.SetActiveRecursively(state: false);
				equipButton.SetActiveRecursively(state: false);
				upgradeButton.SetActiveRecursively(state: false);
				customizeButton.SetActiveRecursively(state: false);
			}
			return;
		}
		int itemCount2 = profileManager.PlayerProfile.Inventory.GetItemCount(text);
		if (itemCount2 > 0)
		{
			InventoryItem item2 = profileManager.PlayerProfile.Inventory.GetItem(text);
			if (item2.IsEquippedToAnything && itemCount2 == 1)
			{
				sellButton.SetActiveRecursively(state: false);
			}
			else
			{
				sellButton.SetActiveRecursively(state: true);
			}
			if (item2.IsEquippedToAnything)
			{
				equipButton.SetActiveRecursively(state: false);
			}
			else
			{
				equipButton.SetActiveRecursively(state: true);
			}
			upgradeButton.SetActiveRecursively(state: true);
			customizeButton.SetActiveRecursively(state: true);
		}
		else
		{
			sellButton.SetActiveRecursively(state: false);
			equipButton.SetActiveRecursively(state: false);
			upgradeButton.SetActiveRecursively(state: false);
			customizeButton.SetActiveRecursively(state: false);
		}
		// Only guns can be customized, whatever their owned or equipped state.
		if (!item.RelatesToCategory("GUNS"))
		{
			customizeButton.SetActiveRecursively(state: false);
		}
	}

	private void ShowInfoPanel(ControlStateController newPanel)
	{
		if (currentPanel != null)
		{
			// The old panel is dismissed and the gun preview hidden before any switch; the
			// attachment and upgrade paths turn the preview back on.
			currentPanel.Dismiss();
		}
		HideGun();
		currentPanel = newPanel;
		// No panel and the bro panel both put the bro at the armory spot and show the inventory
		// buttons. Other panels move it to the store spot and hide the buttons.
		if (currentPanel == null)
		{
			parent.MoveBro(parent.bro1, armoryBro1Pos);
			inventoryButtons.gameObject.SetActiveRecursively(state: true);
		}
		else if (currentPanel == broPanel)
		{
			parent.MoveBro(parent.bro1, armoryBro1Pos);
			inventoryButtons.gameObject.SetActiveRecursively(state: true);
			currentPanel.BringIn();
		}
		else
		{
			parent.MoveBro(parent.bro1, storeBro1Pos);
			inventoryButtons.gameObject.SetActiveRecursively(state: false);
			currentPanel.BringIn();
			if (currentPanel == itemInfoPanel)
			{
				UpdateItemInfoPanel();
			}
			else if (currentPanel == upgradeItemPanel)
			{
				UpdateItemUpgradePanel();
			}
			else if (currentPanel == attachmentPanel)
			{
				UpdateAttachmentPanel();
				UpdateGun();
			}
		}
	}

	private void HideGun()
	{
		if (armoryGunManager != null)
		{
			// Unequips the preview gun and disables the manager until ShowGun is called.
			armoryGunManager.UnEquip(false);
			armoryGunManager.enabled = false;
		}
	}

	private void ShowGun()
	{
		if (armoryGunManager != null)
		{
			armoryGunManager.enabled = true;
		}
	}

	private void UpdateGun()
	{
		if (customizeGun != null)
		{
			// The preview manager gets a one-item list, so only the gun being customized is
			// loaded.
			List<InventoryItem> list = new List<InventoryItem>();
			list.Add(customizeGun);
			armoryGunManager.Configure(profileManager.PlayerProfile.Inventory, list);
			armoryGunManager.Load();
		}
	}

	private void UpdateArmoryTable()
	{
		// Asks every row under the table to refresh itself. DontRequireReceiver lets rows without
		// an UpdateItem method be skipped without an error.
		armoryXTable.gameObject.BroadcastMessage("UpdateItem", SendMessageOptions.DontRequireReceiver);
	}

	private void UpdateAttachmentPanel()
	{
		ArmoryAttachmentsPanel component = attachmentPanel.GetComponent<ArmoryAttachmentsPanel>();
		if (component == null)
		{
			return;
		}
		string text = (string)armoryXTable.GetSelectedItemId();
		if (text != null)
		{
			ItemData item = GameApp.Instance.ItemDataManager.GetItem(text);
			if (item != null)
			{
				// Shows customizeGun's attachments; the selected attachment is passed along with
				// it.
				component.Init(customizeGun, item);
				ShowGun();
			}
		}
	}

	private void UpdateItemInfoPanel()
	{
		ArmoryItemInfoPanel component = itemInfoPanel.GetComponent<ArmoryItemInfoPanel>();
		if (component == null)
		{
			return;
		}
		string text = (string)armoryXTable.GetSelectedItemId();
		if (text != null)
		{
			ItemData item = GameApp.Instance.ItemDataManager.GetItem(text);
			if (item != null)
			{
				component.Init(item);
			}
		}
	}

	private void UpdateItemUpgradePanel()
	{
		ArmoryUpgradeItemPanel component = upgradeItemPanel.GetComponent<ArmoryUpgradeItemPanel>();
		if (component == null)
		{
			return;
		}
		string text = (string)armoryXTable.GetSelectedItemId();
		if (text != null)
		{
			InventoryItem item = profileManager.PlayerProfile.Inventory.GetItem(text);
			ItemData item2 = GameApp.Instance.ItemDataManager.GetItem(text);
			if (item2 != null)
			{
				// Passes the owned item's current level so the panel can show the next upgrade.
				component.Init(item2, item.level);
			}
			if (item != null)
			{
				ShowGun();
				// Only guns are loaded into the preview manager, and only while the guns tab is
				// active.
				if (currentPanelType == PanelType.GunsTab)
				{
					List<InventoryItem> list = new List<InventoryItem>();
					list.Add(item);
					armoryGunManager.Configure(profileManager.PlayerProfile.Inventory, list);
					armoryGunManager.Load();
				}
			}
		}
	}
}
