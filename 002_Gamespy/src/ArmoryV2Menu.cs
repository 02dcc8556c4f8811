/*
 * Runs the armory screen of the shell menus. It lists owned and purchasable guns, attachments and
 * armor in two scrolling tables, shows what the player has equipped, and handles equip, buy, sell,
 * preview, power upgrade and color upgrade. Button handlers fill the shared `selection` object,
 * and then `UpdateSelection` switches the visible panel, table selection and arrow buttons to
 * match `selection.selectedCategory`. Table rows are keyed by a string `itemId` for shop entries
 * or an int `UniqueId` for owned items. `FindProperPlace` inserts each row so a column stays
 * ordered by descending Power. `OnEnter` and `OnExit` add and remove the event handlers, and
 * `OnEnable` resyncs every column with the inventory.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("")]
public class ArmoryV2Menu : ShellMenu
{
	/// <summary>
	/// Describes what the player is editing. `selectedLoadoutControl` indexes the control inside
	/// `selectedLoadout`: for guns 0 is primary, 1 is secondary and 2 is attachments; for armor 0
	/// is head, 1 is legs and 2 is torso. `targetGunIndex` is the gun slot (0 or 1) that equips and
	/// attachment views act on.
	/// </summary>
	public class SelectionInfo
	{
		public InventoryItem selectedItem;
		public string selectedCategory;
		/// <summary>
		/// Attachment slot index on the selected gun, taken from the button's `userParam` set in
		/// `Start`.
		/// </summary>
		public int selectedAttachment;

		public LoadoutController selectedLoadout;
		public int selectedLoadoutControl;
		public int targetGunIndex;
	}

	/// <summary>
	/// Orders item definitions by Power from high to low. The result of `CompareTo` is negated, so
	/// an item with Power 80 sorts before one with Power 50.
	/// </summary>
	private class ItemDataComparePwr : IComparer<ItemData>
	{
		public int Compare(ItemData x, ItemData y)
		{
			return -x.GetStatValue("Power", 0).CompareTo(y.GetStatValue("Power", 0));
		}
	}

	/// <summary>
	/// Same high-to-low Power ordering as `ItemDataComparePwr`, but for owned items, using their
	/// own stat lookup.
	/// </summary>
	private class InventoryItemComparePwr : IComparer<InventoryItem>
	{
		public int Compare(InventoryItem x, InventoryItem y)
		{
			return -x.GetStatValue("Power").CompareTo(y.GetStatValue("Power"));
		}
	}

	/// <summary>
	/// The numeric values (ArmorInfo 0 through GunsInfo 4) are used directly as page indices of
	/// `panels`, both when casting a drag result and when calling `SetSelection((int)state)`.
	/// Reordering the members would therefore change which page each state shows.
	/// </summary>
	public enum ArmoryState
	{
		ArmorInfo,
		ArmorInventory,
		Default,
		GunsInventory,
		GunsInfo
	}

	/// <summary>
	/// Column indices inside `gunsXTable`. Guns are in column 0 and unequipped attachments in
	/// column 1.
	/// </summary>
	public const int GunsColumn = 0;
	public const int AttachColumn = 1;

	/// <summary>
	/// Column indices inside `armorXTable`, one column per armor slot.
	/// </summary>
	public const int HeadsColumn = 0;
	public const int TorsoColumn = 1;
	public const int LegsColumn = 2;

    public PopupsQueueManager popupManager;

    public StateMachine broStateMachine;
	public GunManager broGunManager;
	public ControlStateController gunsModsButtons;

	public ControlStateController rightArrow;
	public ControlStateController leftArrow;

	public NewBadge[] topLevelNewBadges;

	public LoadoutController gunsLoadout;
	public LoadoutController armorLoadout;

	public InventoryItemPanel primaryWeaponPanel;
	public InventoryItemPanel secondaryWeaponPanel;

	public InventoryItemPanel headPanel;
	public InventoryItemPanel torsoPanel;
	public InventoryItemPanel legsPanel;

	public LoadoutAttachmentsPanel attachmentsPanel;

	public UpgradeItemPanel weaponUpgrade;
	public UpgradeItemDialog upgradePowerDialog;
	public InsufficientPowerPopup insufficientPowerDialog;

	public UpgradeColorPanel colorUpgrade;
	public UpgradeColorDialog upgradeColorDialog;

	public UIButtonMessageWithParam[] primaryWeaponAttachmentButtons;
	public UIButtonMessageWithParam[] secondaryWeaponAttachmentButtons;

	public UIXTable gunsXTable;
	public UIXTable armorXTable;

	public GameObject gunItemPrefab;
	public GameObject armorItemPrefab;
	public GameObject attachItemPrefab;

	public GameObject gunShopItemPrefab;
	public GameObject attachmentShopItemPrefab;

	public GameObject nextNewItemPrefab;
	/// <summary>
	/// Makes sure the "next new item" panel is inserted only once, even though `OnEnable` can run
	/// many times.
	/// </summary>
	private bool nextNewItemAdded;

	public SelectionInfo selection = new SelectionInfo();
	/// <summary>
	/// Current page. `OnPanelDragged` and `UpdateSelection` write it, and the table selection
	/// handlers read it to ignore events from the table that is not showing.
	/// </summary>
	private ArmoryState state = ArmoryState.Default;
	public DraggablePanelGroup panels;
	public LinkObjectPosition broPivot;

	public GameObject noAttachmentsMessage;

	private ProfileManager profileManager;
	private ItemDataManager itemDataManager;

	public ArmoryState State
	{
		get { return state; }
	}

	void Awake()
	{
		profileManager = GameApp.Instance.ProfileManager;
		itemDataManager = GameApp.Instance.ItemDataManager;
	}

	void Start()
	{
		// Starts on the designer-chosen default page before any selection exists.
		panels.SetSelection(panels.defaultSelection);

		// Stores each button's slot index as its parameter, so the attachment-selected handlers
		// receive it as a boxed int and cast it with `(int)param`.
		for (int i=0; i<primaryWeaponAttachmentButtons.Length; i++)
		{
			UIButtonMessageWithParam button = primaryWeaponAttachmentButtons[i];
			button.userParam = i;
		}

		for (int i=0; i<secondaryWeaponAttachmentButtons.Length; i++)
		{
			UIButtonMessageWithParam button = secondaryWeaponAttachmentButtons[i];
			button.userParam = i;
		}

		// Clears the category so the screen starts in the Default state with nothing selected.
		SelectNothing();

		attachmentsPanel.Set(null, 0);
	}

	public override void OnEnter()
	{
		base.OnEnter();
		// The handlers added here are removed again in `OnExit`, so they only fire while this menu
		// is the active one.
		profileManager.PlayerProfile.NewItemEvent += OnNewItem;

		gunsXTable.SelectionChangeEvent += OnGunsSelectionChange;
		armorXTable.SelectionChangeEvent += OnArmorSelectionChange;

		panels.DragEvent += OnPanelDragged;

		// Disable item panels while viewing
		parent.DisableItemPopups();

		// `row` is read once as the guns column count. Each row that has an `InventoryItemPanel`
		// refreshes its display. Rows without that component, such as the next-new-item panel, are
		// skipped.
		for (int row = gunsXTable.GetRowCount(GunsColumn), i = 0; i < row; ++i)
		{
			GameObject go = gunsXTable.GetItemInstance(GunsColumn, i);
			if (go != null)
			{
				InventoryItemPanel item = go.GetComponent<InventoryItemPanel>();
				if (item != null) item.UpdateItem();
			}
		}

		primaryWeaponPanel.UpdateItem();
		secondaryWeaponPanel.UpdateItem();
	}

	public override void OnExit()
	{
		base.OnExit();
		// Resets to the default page so the next visit does not reopen an inventory view with a
		// stale selection.
		state = ArmoryState.Default;
		panels.SetSelection(panels.defaultSelection);

		gunsLoadout.Reset();
		armorLoadout.Reset();

		// Hides the character model shown by the armory.
		broPivot.gameObject.active = false;

		// A preview replaced the character's loadout with a temporary one. Asking the parent to
		// update the character rebuilds it from the real profile.
		if (itemPreviewed)
		{
			parent.UpdateBro();
			itemPreviewed = false;
		}

		gunsXTable.SelectionChangeEvent -= OnGunsSelectionChange;
		armorXTable.SelectionChangeEvent -= OnArmorSelectionChange;

		panels.DragEvent -= OnPanelDragged;

		profileManager.PlayerProfile.NewItemEvent -= OnNewItem;

		parent.EnableItemPopups();
	}

	/// <summary>
	/// Removes the same handlers as `OnExit`, in case the object is destroyed without `OnExit`
	/// running. Each reference is null-checked because scene teardown order is not fixed.
	/// </summary>
	void OnDestroy()
	{
		if(gunsXTable != null)
		{
			gunsXTable.SelectionChangeEvent -= OnGunsSelectionChange;
		}

		if(armorXTable != null)
		{
			armorXTable.SelectionChangeEvent -= OnArmorSelectionChange;
		}

		if(panels != null)
		{
			panels.DragEvent -= OnPanelDragged;
		}

		if(profileManager != null && profileManager.PlayerProfile != null)
		{
			profileManager.PlayerProfile.NewItemEvent -= OnNewItem;
		}
	}

	void OnEnable()
	{
		// Refreshes the equipped panels before the tables are rebuilt, so both reflect the same
		// inventory state.
		UpdateLoadout();

		gunsModsButtons.BringIn();

		rightArrow.Dismiss();
		leftArrow.Dismiss();

		// The cast picks the `InventoryItem` overload of `Set`, because a bare null would be
		// ambiguous. Clearing both upgrade panels means nothing is shown as upgradable until
		// something is selected.
		weaponUpgrade.Set((InventoryItem)null);
		colorUpgrade.Set(null);

		// Guns combine shop and owned entries in one column. Attachments and armor only list
		// owned, unequipped items.
		AddCombinedCategory("GUNS", gunsXTable, GunsColumn, gunItemPrefab, gunShopItemPrefab, true);

		AddInventoryCategory("ATTACHMENTS", gunsXTable, AttachColumn, attachItemPrefab);

		AddInventoryCategory("HEAD", armorXTable, HeadsColumn, armorItemPrefab);
		AddInventoryCategory("TORSO", armorXTable, TorsoColumn, armorItemPrefab);
		AddInventoryCategory("LEGS", armorXTable, LegsColumn, armorItemPrefab);
		
		// If we have a next item make a panel for it
		if(nextNewItemPrefab != null && !nextNewItemAdded)
		{
			// The panel is inserted at row 0 of the guns column with `false` as its id. Because
			// that id is neither string nor int, the id-type checks in `FindProperPlace` and in
			// the cleanup pass of `AddCombinedCategory` skip it, so it stays at the top.
			GameObject nextObject = (GameObject) Instantiate(nextNewItemPrefab);
			gunsXTable.InsertItem(nextObject, 0, 0, false);
			NextNewItemPanel nextPanel = nextObject.GetComponent<NextNewItemPanel>();

			if (nextPanel != null)
			{
				nextPanel.category = "GUNS";
			}

			nextNewItemAdded = true;
		}
	}

	/// <summary>
	/// Rebuilds only the column for the first category the new item relates to, then shows the
	/// new-item popup. `statBonus` is passed through to the popup.
	/// </summary>
	void OnNewItem(ItemData item, bool statBonus)
	{
		if(item.RelatesToCategory("GUNS"))
		{
			AddCombinedCategory("GUNS", gunsXTable, GunsColumn, gunItemPrefab, gunShopItemPrefab, true);
		}
		else if(item.RelatesToCategory("ATTACHMENTS"))
		{
			AddInventoryCategory("ATTACHMENTS", gunsXTable, AttachColumn, attachItemPrefab);
		}
		else if(item.RelatesToCategory("HEAD"))
		{
			AddInventoryCategory("HEAD", armorXTable, HeadsColumn, armorItemPrefab);
		}
		else if(item.RelatesToCategory("TORSO"))
		{
			AddInventoryCategory("TORSO", armorXTable, TorsoColumn, armorItemPrefab);
		}
		else if(item.RelatesToCategory("LEGS"))
		{
			AddInventoryCategory("LEGS", armorXTable, LegsColumn, armorItemPrefab);
		}
		
		popupManager.ShowItemPopup(item, statBonus, null, null);
	}

	void UpdateLoadout()
	{
		InventoryManager inventory = profileManager.PlayerProfile.Inventory;

		// The secondary slot may be empty, in which case `Set` receives null.
		primaryWeaponPanel.Set( inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 0) );
		secondaryWeaponPanel.Set( inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 1) );

		headPanel.Set( inventory.GetEquippedItemOnPlayerAtIndex("HEAD", 0) );
		torsoPanel.Set( inventory.GetEquippedItemOnPlayerAtIndex("TORSO", 0) );
		legsPanel.Set( inventory.GetEquippedItemOnPlayerAtIndex("LEGS", 0) );

		// Run after the panels are set, because it overrides the icon sprites those panels show.
		ShowEmptySlotNewBadge();
	}

	/// <summary>
	/// Flags the first empty attachment slot on each equipped gun with a "new" sprite. This only
	/// happens while the attachments category is marked new. The totals decide whether any badge is
	/// shown: with slot counts of 2 and 1, one mod attached and five attachment definitions, 3 &gt;
	/// 1 and 1 &lt; 5, so badges appear.
	/// </summary>
	private void ShowEmptySlotNewBadge()
	{
		if(profileManager.PlayerProfile.IsInventoryCategoryNew("ATTACHMENTS"))
		{
			InventoryManager inventory = profileManager.PlayerProfile.Inventory;
			// Counts attachment definitions in the item data, not owned attachments.
			List<ItemData> attachments = itemDataManager.GetCategoryItems("ATTACHMENTS");

			int attachmentCount = attachments.Count;
			int attachSlotsCount = 0;
			int numAttached = 0;

			for(int gunIndex = 0; gunIndex < GunManager.NumGuns; ++gunIndex)
			{
				Gun gun = broGunManager.GetGun(gunIndex);

				if(gun != null)
				{
					attachSlotsCount += gun.AttachmentSlotCount;
				}

				InventoryItem gunItem = inventory.GetEquippedItemOnPlayerAtIndex("GUNS", gunIndex);

				if(gunItem != null)
				{
					numAttached += gunItem.GetEquippedAttachments().Count;
				}
			}

			// If we can show an empty slot new badge
			if(attachSlotsCount > numAttached && numAttached < attachmentCount)
			{
				// A second pass now marks slots. The `break` stops after the first empty slot of
				// each gun, so each gun shows at most one badge.
				for(int gunIndex = 0; gunIndex < GunManager.NumGuns; ++gunIndex)
				{
					Gun gun = broGunManager.GetGun(gunIndex);
					InventoryItem gunItem = inventory.GetEquippedItemOnPlayerAtIndex("GUNS", gunIndex);

					if(gun != null && gunItem != null)
					{
						for(int i = 0; i < gun.AttachmentSlotCount; ++i)
						{
							if(gunItem.GetEquippedItemAtIndex(i) == null)
							{
								// Gun index 0 maps to the primary panel and every other index to
								// the secondary panel. The length and null checks keep sprite
								// arrays shorter than the slot count from being indexed.
								if(gunIndex == 0)
								{
									if(primaryWeaponPanel.attachmentNewSprites.Length > i && primaryWeaponPanel.attachmentNewSprites[i] != null)
									{
										primaryWeaponPanel.attachmentNewSprites[i].enabled = true;
										primaryWeaponPanel.attachmentIconSprites[i].enabled = false;
									}
								}
								else
								{
									if(secondaryWeaponPanel.attachmentNewSprites.Length > i && secondaryWeaponPanel.attachmentNewSprites[i] != null)
									{
										secondaryWeaponPanel.attachmentNewSprites[i].enabled = true;
										secondaryWeaponPanel.attachmentIconSprites[i].enabled = false;
									}
								}

								break;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// `newSelection` is the page the user dragged to, cast to the enum (see `ArmoryState`). The
	/// local `state` shadows the field. The field is written last, so it ends up as the dragged
	/// page even after `UpdateSelection` has set it.
	/// </summary>
	void OnPanelDragged(int newSelection)
	{
		ArmoryState state = (ArmoryState) newSelection;

		switch(state)
		{
		case ArmoryState.ArmorInfo:
			gunsModsButtons.Dismiss();
			break;

		case ArmoryState.ArmorInventory:
			// Entering an inventory page first picks a sensible selection if the current one
			// belongs to the other table.
			FilterSelection(state);
			UpdateSelection();
			break;

		case ArmoryState.Default:
			SelectNothing();
			UpdateLoadout();
			UpdateSelection();
			break;

		case ArmoryState.GunsInventory:
			FilterSelection(state);
			UpdateSelection();
			break;

		case ArmoryState.GunsInfo:
			gunsModsButtons.Dismiss();
			break;
		}

		this.state = state;
	}

	/// <summary>
	/// Entering the guns page with nothing selected, or with armor selected, selects the gun slot
	/// the character is holding. The armor page falls back to the torso.
	/// </summary>
	void FilterSelection(ArmoryState state)
	{
		switch (state)
		{
		case ArmoryState.GunsInventory:
			if(IsNothingSelected() || selection.selectedLoadout == armorLoadout)
			{
				if (broGunManager.GetCurrentGunIndex() == 0)
				{
					PrimaryGunSelected();
				}
				else
				{
					SecondaryGunSelected();
				}
			}
			break;

		case ArmoryState.ArmorInventory:
			if(IsNothingSelected() || selection.selectedLoadout == gunsLoadout)
			{
				TorsoSelected();
			}
			break;
		}
	}

	void UpdateSelection()
	{
		// Each category sets the page, focuses a table column, and shows the right arrow for guns
		// and mods or the left arrow for armor. Any other value, including the empty string from
		// `SelectNothing`, returns to the Default page.
		switch(selection.selectedCategory)
		{
		case "GUNS":
			state = ArmoryState.GunsInventory;
			panels.SetSelection((int)state);

			// The character switches to the targeted gun, and the choice is saved as the player's
			// current weapon.
			broGunManager.SetCurrentGunIndex(selection.targetGunIndex);
			profileManager.PlayerProfile.PlayerData.CurrentWeapon = broGunManager.GetCurrentGunIndex();

			// The equipped gun is not in the table, so this returns the row it would occupy. `idx
			// - 1` selects the entry just above it. For powers [50, 40, 30] and an equipped gun of
			// Power 35, `idx` is 2 and row 1 (Power 40) is selected.
			int idx = FindProperPlace(selection.selectedItem, gunsXTable, GunsColumn);
			gunsXTable.SetSelection(GunsColumn, idx - 1);

			if(noAttachmentsMessage != null)
			{
				noAttachmentsMessage.SetActiveRecursively(false);
			}

			// mod and item buttons
			gunsModsButtons.Dismiss();
			rightArrow.BringIn();
			leftArrow.Dismiss();

			weaponUpgrade.Set(selection.selectedItem);
			weaponUpgrade.gameObject.SetActiveRecursively(true);
			colorUpgrade.Set(selection.selectedItem);
			colorUpgrade.gameObject.SetActiveRecursively(true);
			break;

		case "ATTACHMENTS":
			state = ArmoryState.GunsInventory;
			panels.SetSelection((int)state);

			broGunManager.SetCurrentGunIndex(selection.targetGunIndex);
			profileManager.PlayerProfile.PlayerData.CurrentWeapon = broGunManager.GetCurrentGunIndex();

			// Shows the target gun with the chosen attachment slot active. Row 0 of the
			// attachments column is then selected.
			attachmentsPanel.Set(selection.selectedItem, selection.selectedAttachment);

			gunsXTable.SetSelection(AttachColumn, 0);

			// An empty attachments column shows the "no attachments" message instead of a blank
			// list.
			if(gunsXTable.GetRowCount(AttachColumn) == 0)
			{
				if(noAttachmentsMessage != null)
				{
					noAttachmentsMessage.SetActiveRecursively(true);
				}
			}
			else
			{
				if(noAttachmentsMessage != null)
				{
					noAttachmentsMessage.SetActiveRecursively(false);
				}
			}

			gunsModsButtons.Dismiss();
			rightArrow.BringIn();
			leftArrow.Dismiss();
			break;

		case "HEAD":
			state = ArmoryState.ArmorInventory;
			panels.SetSelection((int)state);
			armorXTable.SetSelection(HeadsColumn, 0);
			gunsModsButtons.Dismiss();
			rightArrow.Dismiss();
			leftArrow.BringIn();
			break;

		case "TORSO":
			state = ArmoryState.ArmorInventory;
			panels.SetSelection((int)state);
			armorXTable.SetSelection(TorsoColumn, 0);
			gunsModsButtons.Dismiss();
			rightArrow.Dismiss();
			leftArrow.BringIn();
			break;

		case "LEGS":
			state = ArmoryState.ArmorInventory;
			panels.SetSelection((int)state);
			armorXTable.SetSelection(LegsColumn, 0);
			gunsModsButtons.Dismiss();
			rightArrow.Dismiss();
			leftArrow.BringIn();
			break;

		default:
			if(gunsModsButtons.Dismissed())
			{
				gunsModsButtons.BringIn();
			}

			rightArrow.Dismiss();
			leftArrow.Dismiss();
			state = ArmoryState.Default;
			panels.SetSelection((int)state);

			// Returning to Default clears loadout highlights and the upgrade panels. It also
			// restores the character if a preview changed it, and refreshes every top-level "new"
			// badge.
			gunsLoadout.Reset();
			armorLoadout.Reset();

			weaponUpgrade.Set((InventoryItem)null);
			colorUpgrade.Set(null);

			if(itemPreviewed)
			{
				parent.UpdateBro();
				itemPreviewed = false;
			}

			foreach(NewBadge badge in topLevelNewBadges)
			{
				if(badge != null)
				{
					badge.UpdateBadge();
				}
			}

			break;
		}

		// Highlights the chosen control in the selected loadout. This relies on every handler that
		// sets a category also setting `selectedLoadout`.
		if(IsNothingSelected() == false)
		{
			selection.selectedLoadout.ActivateItem(selection.selectedLoadoutControl);
		}
	}

	/// <summary>
	/// Only the category is cleared. The other selection fields keep old values, but
	/// `IsNothingSelected` looks only at the category.
	/// </summary>
	void SelectNothing()
	{
		selection.selectedCategory = string.Empty;
	}

	public bool IsNothingSelected()
	{
		return string.IsNullOrEmpty(selection.selectedCategory);
	}

	/// <summary>
	/// Back button: clears the selection, reloads the equipped panels and shows the Default page.
	/// </summary>
	void ReturnPressed()
	{
		SelectNothing();
		UpdateLoadout();
		UpdateSelection();
	}

	/// <summary>
	/// The selection helpers below only fill `selection`. The caller must still call
	/// `UpdateSelection` to show it.
	/// </summary>
	void PrimaryGunSelected()
	{
		InventoryManager inventory = profileManager.PlayerProfile.Inventory;

		selection.selectedCategory = "GUNS";
		selection.selectedItem = inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 0);
		selection.selectedLoadout = gunsLoadout;
		selection.selectedLoadoutControl = 0;
		selection.targetGunIndex = 0;
	}

	void SecondaryGunSelected()
	{
		InventoryManager inventory = profileManager.PlayerProfile.Inventory;

		selection.selectedCategory = "GUNS";
		selection.selectedItem = inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 1);
		selection.selectedLoadout = gunsLoadout;
		selection.selectedLoadoutControl = 1;
		selection.targetGunIndex = 1;
	}

	void HeadSelected()
	{
		InventoryManager inventory = profileManager.PlayerProfile.Inventory;

		selection.selectedCategory = "HEAD";
		selection.selectedItem = inventory.GetEquippedItemOnPlayerAtIndex("HEAD", 0);
		selection.selectedLoadout = armorLoadout;
		selection.selectedLoadoutControl = 0;
	}

	void TorsoSelected()
	{
		InventoryManager inventory = profileManager.PlayerProfile.Inventory;

		selection.selectedCategory = "TORSO";
		selection.selectedItem = inventory.GetEquippedItemOnPlayerAtIndex("TORSO", 0);
		selection.selectedLoadout = armorLoadout;
		selection.selectedLoadoutControl = 2;
	}

	void LegsSelected()
	{
		InventoryManager inventory = profileManager.PlayerProfile.Inventory;

		selection.selectedCategory = "LEGS";
		selection.selectedItem = inventory.GetEquippedItemOnPlayerAtIndex("LEGS", 0);
		selection.selectedLoadout = armorLoadout;
		selection.selectedLoadoutControl = 1;
	}

	/// <summary>
	/// `param` is the slot index that `Start` stored in the button's `userParam`.
	/// </summary>
	void PrimaryWeaponAttachmentSelected(object param)
	{
		InventoryManager inventory = profileManager.PlayerProfile.Inventory;

		selection.selectedCategory = "ATTACHMENTS";
		selection.selectedItem = inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 0);
		selection.selectedLoadout = gunsLoadout;
		selection.selectedLoadoutControl = 2;
		selection.selectedAttachment = (int)param;
		selection.targetGunIndex = 0;
	}

	void SecondaryWeaponAttachmentSelected(object param)
	{
		InventoryManager inventory = profileManager.PlayerProfile.Inventory;

		selection.selectedCategory = "ATTACHMENTS";
		selection.selectedItem = inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 1);

		// Without a secondary gun there is nothing to attach to. The selection is cleared, so the
		// following `UpdateSelection` shows the Default page.
		if(selection.selectedItem == null)
		{
			SelectNothing();
			return;
		}

		selection.selectedLoadout = gunsLoadout;
		selection.selectedLoadoutControl = 2;
		selection.selectedAttachment = (int)param;
		selection.targetGunIndex = 1;
	}

	void GunsPressed()
	{
		if (broGunManager.GetCurrentGunIndex() == 0)
		{
			PrimaryGunSelected();
		}
		else
		{
			SecondaryGunSelected();
		}
		
		UpdateSelection();
	}

	/// <summary>
	/// Opens the attachments view on the held gun if it has attachment slots ("SLT" stat above 0).
	/// Otherwise it tries the primary, then the secondary. For example, holding the secondary with
	/// 0 slots while the primary has 2 opens the primary's slot 0. With no slots on either gun a
	/// popup appears, and the earlier selection is what `UpdateSelection` shows.
	/// </summary>
	void ModsPressed()
	{
		InventoryManager inventory = profileManager.PlayerProfile.Inventory;

		InventoryItem primaryItem = inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 0);
		InventoryItem secondaryItem = inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 1);

		int primarySlots = 0;
		int secondarySlots = 0;

		if(primaryItem != null)
		{
			primarySlots = (int)primaryItem.GetStatValue("SLT");
		}

		if(secondaryItem != null)
		{
			secondarySlots = (int)secondaryItem.GetStatValue("SLT");
		}

		if (broGunManager.GetCurrentGunIndex() == 0 && primarySlots > 0)
		{
			PrimaryWeaponAttachmentSelected(0);
		}
		else if (broGunManager.GetCurrentGunIndex() == 1 && secondarySlots > 0)
		{
			SecondaryWeaponAttachmentSelected(0);
		}
		else if(primarySlots > 0)
		{
			PrimaryWeaponAttachmentSelected(0);
		}
		else if(secondarySlots > 0)
		{
			SecondaryWeaponAttachmentSelected(0);
		}
        else
        {
	        popupManager.ShowOkPopup(Localization.instance.Get("No_Mods"), null);
        }
		
		UpdateSelection();
	}

	void ItemPressed()
	{
		UpdateSelection();
	}

	/// <summary>
	/// Selects the held gun slot, then focuses the guns column on the row just above where the
	/// attachment's Power would be inserted. In a descending column that is the weakest gun whose
	/// Power is at least the attachment's, which is the condition `AttachmentEquipPressed` checks.
	/// </summary>
	public void SelectProperGunForAttachment(InventoryItem attach)
	{
		GunsPressed();
		int idx = FindProperPlace(attach, gunsXTable, GunsColumn);	// we found the place for attachment
		gunsXTable.SetSelection(GunsColumn, idx - 1);
	}

	int AddStoreCategory(string category, UIXTable table, int column, GameObject itemPrefab)
	{
		// Adds columns until `column` exists, so callers can fill columns in any order.
		while (column >= table.GetColumnsCount())
		{
			table.AddColumn();
		}

		List<ItemData> items = GameApp.Instance.ItemDataManager.GetCategoryItems(category);
		if (items.Count == 0)
		{
			return column;
		}

		// Shop rows are keyed by `itemId`, so an item already listed is not added twice.
		foreach (ItemData item in items)
		{
			int foundColumn = 0; int foundRow = 0;
			bool found = table.Find(item.itemId, ref foundColumn, ref foundRow);

			if(!found)
			{
				AddShopItem(item, table, column, itemPrefab);
			}
		}

		return column;
	}

	/// <summary>
	/// Syncs one column with owned items. Equipped items are removed and unequipped ones are
	/// inserted if missing, at their Power position. Owned items that drop out of the inventory are
	/// not looked for here.
	/// </summary>
	int AddInventoryCategory(string category, UIXTable table, int column, GameObject itemPrefab)
	{
		while (column >= table.GetColumnsCount())
		{
			table.AddColumn();
		}

		List<InventoryItem> items = profileManager.PlayerProfile.Inventory.GetCategoryItems(category, null);
		if (items.Count == 0)
		{
			return column;
		}

		foreach (InventoryItem item in items)
		{
			int foundColumn = 0; int foundRow = 0;
			bool found = table.Find((object)item.UniqueId, ref foundColumn, ref foundRow);

			if(item.IsEquippedToPlayer() || item.IsEquippedToAnything)
			{
				if(found)
				{
					table.RemoveItem(foundColumn, foundRow);
				}
			}
			else if(!found)
			{
				InsertInventoryItem(item, table, column, itemPrefab);
			}
		}

		return column;
	}

	/// <summary>
	/// Builds the guns column from shop and owned entries. Shop items above the player's level are
	/// excluded. When `removeOwnedStoreItem` is set, shop rows for owned items are dropped. Owned
	/// rows that are no longer in the inventory, or that are equipped, are removed. Missing entries
	/// are then inserted in Power order, shop items first.
	/// </summary>
	void AddCombinedCategory(string category, UIXTable table, int column, GameObject inventoryItemPrefab, GameObject storeItemPrefab, bool removeOwnedStoreItem)
	{
		while (column >= table.GetColumnsCount())
		{
			table.AddColumn();
		}

		// Get the category items that match our player level
		List<ItemData> storeItems = GameApp.Instance.ItemDataManager.GetCategoryItems(category, profileManager.PlayerProfile.Level);
		
		// optionally strip out owned store items
		if(removeOwnedStoreItem)
		{
			// The loop runs backwards so `RemoveAt` does not shift entries that are still to be
			// visited.
			for(int i = storeItems.Count - 1; i >= 0; --i)
			{
				if(profileManager.PlayerProfile.Inventory.Contains(storeItems[i].itemId))
				{
					storeItems.RemoveAt(i);
				}
			}
		}
		
		// Get our inventory items to match against the store items
		List<InventoryItem> inventoryItems = profileManager.PlayerProfile.Inventory.GetCategoryItems(category, null);

		// optionally strip out owned inventory items (which match shop items based on inventory id)
		if(removeOwnedStoreItem)
		{
			for(int i = 0; i < inventoryItems.Count; ++i)
			{
				int foundColumn = 0;
				int foundRow = 0;
				
				// An owned item shares its `ItemId` with the shop row for the same item, so a
				// match in this column is the shop entry for something now owned.
				if(table.Find((object) inventoryItems[i].ItemId, ref foundColumn, ref foundRow) && foundColumn == column)
				{
					table.RemoveItem(foundColumn, foundRow);
				}
			}
		}
		
		// remove inventory items that are no longer owned or are equipped from the table
		for(int i = table.GetRowCount(column) - 1; i >= 0; --i)
		{
			object objectId = table.GetItemId(column, i);

			if(objectId is int)
			{
				int invId = (int) objectId;
				InventoryItem ownedItem = inventoryItems.Find((InventoryItem item) => { return item.UniqueId.Equals(invId); });
				
				if(ownedItem == null || ownedItem.IsEquippedToAnything)
				{
					table.RemoveItem(column, i);
				}
			}
		}
		
		// add all store items we don't own to the table
		for(int i = 0; i < storeItems.Count; ++i)
		{
			int foundColumn = 0;
			int foundRow = 0;
			
			if(!table.Find(storeItems[i].itemId, ref foundColumn, ref foundRow))
			{
				InsertShopItem(storeItems[i], table, column, storeItemPrefab);
			}
		}
		
		// add all inventory items we own but don't exist in the store to the table
		for(int i = 0; i < inventoryItems.Count; ++i)
		{
			int foundColumn = 0;
			int foundRow = 0;
			
			// Equipped items stay out of the list. They appear in the loadout panels instead.
			if(!inventoryItems[i].IsEquippedToAnything && !table.Find((object) inventoryItems[i].UniqueId, ref foundColumn, ref foundRow))
			{
				InsertInventoryItem(inventoryItems[i], table, column, inventoryItemPrefab);
			}
		}
	}
	
	private void AddInventoryItem(InventoryItem item, UIXTable table, int column, GameObject itemPrefab)
	{
		GameObject newItemObject = Instantiate(itemPrefab) as GameObject;	
		table.AddItem(newItemObject, column, item.UniqueId);
		SetupInventoryItem(newItemObject, item);
	}

	private void AddShopItem(ItemData item, UIXTable table, int column, GameObject itemPrefab)
	{
		GameObject newItemObject = Instantiate(itemPrefab) as GameObject;	
		table.AddItem(newItemObject, column, item.itemId);

		InventoryItemPanel panel = newItemObject.GetComponent<InventoryItemPanel>();
		if (panel != null)
		{
			panel.Set(item);
			panel.SetButtonParameters(gameObject, item.itemId);
		}
	}

	/// <summary>
	/// Returns the first row whose Power is strictly lower than the item's, or the row count if
	/// there is none. Inserting there keeps a descending column in order, with equal powers placed
	/// after existing entries. For powers [50, 40, 30]: Power 35 gives 2, Power 40 gives 2, Power
	/// 60 gives 0, and Power 20 gives 3. A null item gives 0.
	/// </summary>
	int FindProperPlace(InventoryItem item, UIXTable table, int column)
	{
		if (item == null)
		{
			return 0;
		}

		float pwr = item.GetStatValue("Power");

		for (int i = 0; i < table.GetRowCount(column); ++i)
		{
			object obj = table.GetItemId(column, i);
			// A string id is a shop row, looked up in the item definitions. An int id is an owned
			// row, looked up in the inventory. Any other id is skipped.
			if (obj is string)
			{
				ItemData d = GameApp.Instance.ItemDataManager.GetItem((string) obj);
				if (pwr > d.GetStatValue("Power", 0))
				{
					return i;
				}
			}
			else if (obj is int)
			{
				InventoryItem ii = profileManager.PlayerProfile.Inventory.GetItem((int) obj);
				if (pwr > ii.GetStatValue("Power"))
				return i;
			}
		}

		return table.GetRowCount(column);
	}

	/// <summary>
	/// Same placement rule as the `InventoryItem` overload, for a shop definition. Its Power comes
	/// from the item data with a default of 0.
	/// </summary>
	int FindProperPlace(ItemData item, UIXTable table, int column)
	{
		if (item == null)
		{
			return 0;
		}

		float pwr = item.GetStatValue("Power", 0);

		for (int i = 0; i < table.GetRowCount(column); ++i)
		{
			object obj = table.GetItemId(column, i);
			if (obj is string)
			{
				ItemData d = GameApp.Instance.ItemDataManager.GetItem((string) obj);
				if (pwr > d.GetStatValue("Power", 0))
				{
					return i;
				}
			}
			else if (obj is int)
			{
				InventoryItem ii = profileManager.PlayerProfile.Inventory.GetItem((int) obj);
				if (pwr > ii.GetStatValue("Power"))
				return i;
			}
		}

		return table.GetRowCount(column);
	}
	
	private void InsertInventoryItem(InventoryItem item, UIXTable table, int column, GameObject itemPrefab)
	{
		GameObject newItemObject = Instantiate(itemPrefab) as GameObject;			
		int idx = FindProperPlace(item, table, column);

		// Owned rows use the int `UniqueId` as their table id. That is the value later passed to
		// `OnItemViewed` and to sell and equip handlers.
		table.InsertItem(newItemObject, column, idx, item.UniqueId);
		SetupInventoryItem(newItemObject, item);
	}

	private void InsertShopItem(ItemData item, UIXTable table, int column, GameObject itemPrefab)
	{
		GameObject newItemObject = Instantiate(itemPrefab) as GameObject;	
		int idx = FindProperPlace(item, table, column);

		table.InsertItem(newItemObject, column, idx, item.itemId);
		InventoryItemPanel panel = newItemObject.GetComponent<InventoryItemPanel>();

		if (panel != null)
		{
			panel.Set(item);
			// Shop panels send the string `itemId` back to this menu's handlers, which is why
			// `GunsBuyPressed` and `GunsPreviewPressed` cast their argument to string.
			panel.SetButtonParameters(gameObject, item.itemId);
		}
	}

	/// <summary>
	/// `uniqueId` is the boxed int set by `SetupInventoryItem`. An equipped item can only be sold
	/// if there is a spare copy: quantity 2 while equipped is allowed, quantity 1 while equipped is
	/// ignored.
	/// </summary>
	void SellPressed(object uniqueId)
	{
		int id = (int) uniqueId;

		InventoryItem item = profileManager.PlayerProfile.Inventory.GetItem(id);
		if (item == null) { return; }

		if (item.quantity > 0)
		{
			if(!item.IsEquippedToAnything || item.quantity > 1)
			{
				ShowSellConfirm(id);
			}
		}
	}

	void ShowSellConfirm(int inventoryId)
	{
		InventoryItem item = profileManager.PlayerProfile.Inventory.GetItem(inventoryId);
		
		if (item == null)
		{
			return;
		}

		ItemData data = item.ItemData;

		string localizedName = data.itemName;
		string price = item.GetSellPrice().ToString();

		string message = string.Format(Localization.instance.Get("Sell_Confirm"), localizedName, price);
		// The inventory id travels as the popup parameter and comes back to
		// `ArmorySellYesPressed`.
		popupManager.ShowYesNoPopup(message, ArmorySellYesPressed, null, inventoryId);
	}

	/// <summary>
	/// Re-fetches the item by id because the inventory may have changed while the popup was open.
	/// </summary>
	void ArmorySellYesPressed(object inventoryId)
	{
		if (inventoryId == null)
		{
			return;
		}

		int id = (int) inventoryId;
		
		InventoryItem item = profileManager.PlayerProfile.Inventory.GetItem(id);
		if (item == null) { return; }

		ItemData data = item.ItemData;
		if (data == null) { return; }

		profileManager.Sell(item);

		int foundColumn = 0; int foundRow = 0;
		// Removes the sold row from whichever table holds it, then updates the viewed state of
		// that table's selection.
		if (gunsXTable.Find(id, ref foundColumn, ref foundRow))
		{
			gunsXTable.RemoveItem(foundColumn, foundRow);
			OnSelectionChange(gunsXTable);
		}
		if (armorXTable.Find(id, ref foundColumn, ref foundRow))
		{
			armorXTable.RemoveItem(foundColumn, foundRow);
			OnSelectionChange(armorXTable);
		}

		// A sold gun goes back on sale as a shop row at its Power position. The attachments column
		// is resynced with the inventory after the sale.
		if(data.RelatesToCategory("GUNS"))
		{
			InsertShopItem(data, gunsXTable, GunsColumn, gunShopItemPrefab);
			AddInventoryCategory("ATTACHMENTS", gunsXTable, AttachColumn, attachItemPrefab);
			OnSelectionChange(gunsXTable);
		}
	}

	/// <summary>
	/// Equips an owned item into the slot for its category. The previously equipped item goes back
	/// into the table at its Power position, and the new item's row is removed. Guns use
	/// `selection.targetGunIndex`, so the selection must name the slot before this is called.
	/// Attachments go into the attachments panel's target weapon and active slot.
	/// </summary>
	public void GunsEquipPressed(object uniqueId)
	{
		int id = (int) uniqueId;
				
		InventoryManager inventory = profileManager.PlayerProfile.Inventory;
		InventoryItem item = inventory.GetItem(id);

		InventoryItem prevEquippedInventoryItem = null;
		InventoryItemPanel equippedItemPanel = null;
		UIXTable table = null;
		int column = 0;
		GameObject prefab = null;
		// Only guns keep the current selection after equipping. Armor and attachment equips return
		// the view to Default.
		bool selectNothing = true;

		if (item != null)
		{
			ItemData itemData = item.ItemData;
			
			if (itemData.RelatesToCategory("GUNS"))
			{
				int gunSlot = selection.targetGunIndex;

				if(gunSlot == 0)
				{
					equippedItemPanel = primaryWeaponPanel;
				}
				else
				{
					equippedItemPanel = secondaryWeaponPanel;
				}
				
				table = gunsXTable;
				column = GunsColumn;
				prefab = gunItemPrefab;
				// The old item is read before `EquipOntoPlayer`, because afterwards the slot holds
				// the new item.
				prevEquippedInventoryItem = inventory.GetEquippedItemOnPlayerAtIndex("GUNS", gunSlot);
				item.EquipOntoPlayer("GUNS", gunSlot);
				selectNothing = false;
			}
			else if (itemData.RelatesToCategory("TORSO"))
			{
				table = armorXTable;
				column = TorsoColumn;
				prefab = armorItemPrefab;
				equippedItemPanel = torsoPanel;
				prevEquippedInventoryItem = inventory.GetEquippedItemOnPlayerAtIndex("TORSO", 0);
				item.EquipOntoPlayer("TORSO", 0);
			}
			else if (itemData.RelatesToCategory("HEAD"))
			{
				table = armorXTable;
				column = HeadsColumn;
				prefab = armorItemPrefab;
				equippedItemPanel = headPanel;
				prevEquippedInventoryItem = inventory.GetEquippedItemOnPlayerAtIndex("HEAD", 0);
				item.EquipOntoPlayer("HEAD", 0);
			}
			else if (itemData.RelatesToCategory("LEGS"))
			{
				table = armorXTable;
				column = LegsColumn;
				prefab = armorItemPrefab;
				equippedItemPanel = legsPanel;
				prevEquippedInventoryItem = inventory.GetEquippedItemOnPlayerAtIndex("LEGS", 0);
				item.EquipOntoPlayer("LEGS", 0);
			}
			else if (itemData.RelatesToCategory("ATTACHMENTS"))
			{
				table = gunsXTable;
				column = AttachColumn;
				prefab = attachItemPrefab;
				equippedItemPanel = null;
				prevEquippedInventoryItem = attachmentsPanel.targetWeapon.GetEquippedItemAtIndex(attachmentsPanel.ActiveAttachement);
				item.EquipOntoItem(attachmentsPanel.targetWeapon, attachmentsPanel.ActiveAttachement);
				attachmentsPanel.UpdateItem();
			}

			// Saves right after the equip, before any table or UI refresh.
			profileManager.SaveProfile();

			parent.UpdateBro();
			// `uniqueId` is passed still boxed, matching the int id under which the row was
			// inserted.
			table.RemoveItem(uniqueId);
			if (prevEquippedInventoryItem != null)
			{
				InsertInventoryItem(prevEquippedInventoryItem, table, column, prefab);
			}

			if (item != null && equippedItemPanel != null)
			{
				equippedItemPanel.Set(item);
				selection.selectedItem = item;
				weaponUpgrade.Set(item);
				colorUpgrade.Set(item);
			}

			if (selectNothing) { SelectNothing(); }

			UpdateLoadout();
			UpdateSelection();

			OnSelectionChange(table);
		}
	}

	void GunsBuyPressed(object id)
	{
		string itemId = (string) id;
		if (string.IsNullOrEmpty(itemId))
		{
			return;
		}

		ItemData item = GameApp.Instance.ItemDataManager.GetItem(itemId);
		if (item == null)
		{
			return;
		}

		string localizedName = item.itemName;
		string price = item.BuyPrice.ToString();

		// If the player cannot pay, a yes/no popup offers the bank, and a failed purchase is
		// logged under the currency type of the price.
		if (!profileManager.PlayerProfile.PlayerData.IsEnoughMoney(item.BuyPrice))
        {
            popupManager.ShowYesNoPopup(Localization.instance.Get("Low_Funds"), BankPressed, null);
			
			GameCurrencyType currencyType = item.BuyPrice.GetType();
			if(currencyType == GameCurrencyType.Hard)
			{
				AnalyticsWrapper.LogEvent("HC_Purchase_Armory_Failed", itemId, item.BuyPrice.Hard, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), "Insufficient Funds", profileManager.PlayerProfile.Level.ToString());
				
				GameApp.Instance.PostFlurryEvent("HC_Purchase_Armory_Failed");
			}
			else
			{
				AnalyticsWrapper.LogEvent("SC_Purchase_Armory_Failed", itemId, item.BuyPrice.Soft, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), "Insufficient Funds", profileManager.PlayerProfile.Level.ToString());
				
				GameApp.Instance.PostFlurryEvent("SC_Purchase_Armory_Failed");
			}
		}
		else
		{
			string message = string.Format(Localization.instance.Get("Buy_Confirm"), localizedName, price);
			// The item id is passed on to both the yes and no callbacks.
			popupManager.ShowYesNoPopup(message, ArmoryBuyYesPressed, ArmoryBuyNoPressed, id);
		}
	}

	void BankPressed(object id)
	{
		parent.BankPressed();
		// Records the armory as the return point for the bank popup.
		BankPopup.whereWeCameFrom = "Armory";
	}

	/// <summary>
	/// Shows the character with the previewed item without changing the profile. A temporary
	/// inventory copies the equipped primary, head, torso and legs, which are dereferenced without
	/// null checks and so must be equipped. The secondary is copied only if present. The preview
	/// item is added, and only a gun is equipped here, into the held slot. The temporary loadout is
	/// then put on the character.
	/// </summary>
	void GunsPreviewPressed(object id)
	{
		ItemData preview = GameApp.Instance.ItemDataManager.GetItem((string) id);
		if (preview != null)
		{
			InventoryManager inventory = profileManager.PlayerProfile.Inventory;
			InventoryManager temp = new InventoryManager(GameApp.Instance.ItemDataManager);

			temp.AddItem(inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 0).ItemId, 1).EquipOntoPlayer("GUNS", 0);

			if(inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 1) != null)
			{
				temp.AddItem(inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 1).ItemId, 1).EquipOntoPlayer("GUNS", 1);
			}

			temp.AddItem(inventory.GetEquippedItemOnPlayerAtIndex("HEAD", 0).ItemId, 1).EquipOntoPlayer("HEAD", 0);
			temp.AddItem(inventory.GetEquippedItemOnPlayerAtIndex("TORSO", 0).ItemId, 1).EquipOntoPlayer("TORSO", 0);
			temp.AddItem(inventory.GetEquippedItemOnPlayerAtIndex("LEGS", 0).ItemId, 1).EquipOntoPlayer("LEGS", 0);
			
			var newlyAdded = temp.AddItem(preview.itemId, 1);

			if (preview.RelatesToCategory("GUNS"))
			{
				int indexToEquip = 0;
				GunManager gunManager = broGunManager;
				if (gunManager)
				{
					indexToEquip = gunManager.GetCurrentGunIndex();
				}
				newlyAdded.EquipOntoPlayer("GUNS", indexToEquip);
			}

			temp.EquipBroLoadout(broGunManager.gameObject);
			
			// Sends the "Load" message so the gun manager picks up the temporary loadout.
			broGunManager.SendMessage("Load");

			// Tells `OnExit` and the Default branch of `UpdateSelection` to restore the real
			// loadout.
			itemPreviewed = true;
		}
	}
	
	void ArmoryBuyYesPressed(object id)
	{
		string itemId = (string) id;
		if (string.IsNullOrEmpty(itemId))
		{
			return;
		}

		ItemData item = GameApp.Instance.ItemDataManager.GetItem(itemId);
		
		// Detaching `OnNewItem` around `Buy` means no `NewItemEvent` raised by the purchase
		// reaches it. That keeps it from rebuilding a column and showing the new-item popup for an
		// item this method handles itself.
		profileManager.PlayerProfile.NewItemEvent -= OnNewItem;
		InventoryItem newItem = profileManager.Buy(itemId);
		profileManager.PlayerProfile.NewItemEvent += OnNewItem;
		
		if (newItem != null)
		{
			// A fresh purchase counts as viewed and is equipped straight away, using the current
			// `selection` to choose the gun slot.
			OnItemViewed(newItem.UniqueId);
			GunsEquipPressed(newItem.UniqueId);
			
			if(!newItem.RelatesToCategory("ATTACHMENTS"))
			{
				// `id` is the string shop id, so this removes the shop row for the item just
				// bought. Attachment shop rows are kept.
				gunsXTable.RemoveItem(id);
				armorXTable.RemoveItem(id);
			}

			// Success events are logged separately for each currency with a non-zero price. The
			// "SINK" events record the price as a negative amount.
			string payerString = profileManager.PlayerProfile.IsPayer() ? "PAYERS" : "NONPAYERS";
			
			if(item.BuyPrice.Hard > 0)
			{
				AnalyticsWrapper.LogEvent("HC_Purchase_Armory_Succeded", itemId, item.BuyPrice.Hard, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), GameApp.Instance.GetIAPPriceString(itemId), profileManager.PlayerProfile.Level.ToString());
				
				GameApp.Instance.PostFlurryEvent("HC_Purchase_Armory_Succeded");
				
				AnalyticsWrapper.LogEvent(item.itemName, "SINK_ALL", "HC", "Armory", profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -item.BuyPrice.Hard);
				AnalyticsWrapper.LogEvent(item.itemName, "SINK", "HC_" + payerString, "Armory", profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -item.BuyPrice.Hard);
				AnalyticsWrapper.LogEvent(item.itemName, "HC_DURABLE_PURCHASED", "Armory", ItemDataManager.GetItemTypeId(item), profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), item.BuyPrice.Hard);
			}

			if(item.BuyPrice.Soft > 0)
			{
				AnalyticsWrapper.LogEvent("SC_Purchase_Armory_Succeded", itemId, item.BuyPrice.Soft, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), GameApp.Instance.GetIAPPriceString(itemId), profileManager.PlayerProfile.Level.ToString());
				
				GameApp.Instance.PostFlurryEvent("SC_Purchase_Armory_Succeded");
				
				AnalyticsWrapper.LogEvent(item.itemName, "SINK_ALL", "SC", "Armory", profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -item.BuyPrice.Soft);
				AnalyticsWrapper.LogEvent(item.itemName, "SINK", "SC_" + payerString, "Armory", profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -item.BuyPrice.Soft);
				AnalyticsWrapper.LogEvent(item.itemName, "SC_DURABLE_PURCHASED", "Armory", ItemDataManager.GetItemTypeId(item), profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), item.BuyPrice.Soft);
			}
		}
		else
		{
			GameCurrencyType currencyType = item.BuyPrice.GetType();
			if(currencyType == GameCurrencyType.Hard)
			{
				AnalyticsWrapper.LogEvent("HC_Purchase_Armory_Failed", itemId, item.BuyPrice.Hard, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), GameApp.Instance.GetIAPPriceString(itemId), profileManager.PlayerProfile.Level);

				GameApp.Instance.PostFlurryEvent("HC_Purchase_Armory_Failed");
			}
			else
			{
				AnalyticsWrapper.LogEvent("SC_Purchase_Armory_Failed", itemId, item.BuyPrice.Soft, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), GameApp.Instance.GetIAPPriceString(itemId), profileManager.PlayerProfile.Level);

				GameApp.Instance.PostFlurryEvent("SC_Purchase_Armory_Failed");
			}
		}
	}

	void ArmoryBuyNoPressed(object id)
	{
		string itemId = (string) id;
		if (string.IsNullOrEmpty(itemId))
		{
			return;
		}

		ItemData item = GameApp.Instance.ItemDataManager.GetItem(itemId);
		if (item != null)
		{
			GameCurrencyType currencyType = item.BuyPrice.GetType();
			if(currencyType == GameCurrencyType.Hard)
			{
				AnalyticsWrapper.LogEvent("HC_Purchase_Armory_Failed", itemId, item.BuyPrice.Hard, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), "Canceled", profileManager.PlayerProfile.Level.ToString());
				
				GameApp.Instance.PostFlurryEvent("HC_Purchase_Armory_Failed");
			}
			else
			{
				AnalyticsWrapper.LogEvent("SC_Purchase_Armory_Failed", itemId, item.BuyPrice.Soft, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), "Canceled", profileManager.PlayerProfile.Level.ToString());
				
				GameApp.Instance.PostFlurryEvent("SC_Purchase_Armory_Failed");
			}
		}
	}

	/// <summary>
	/// An attachment can be equipped only if the gun's Power is at least the attachment's. A gun at
	/// 120 accepts a mod at 120 but opens the insufficient-power dialog for one at 150. The
	/// mod-equip flag is set and saved in both branches.
	/// </summary>
	void AttachmentEquipPressed(object uniqueId)
	{
		int id = (int) uniqueId;

		InventoryManager inventory = profileManager.PlayerProfile.Inventory;
		InventoryItem item = inventory.GetItem(id);
		InventoryItem gunItem = attachmentsPanel.targetWeapon;

		if(gunItem != null && item != null)
		{
			if (gunItem.GetStatValue("Power") >= item.GetStatValue("Power"))
			{
				GunsEquipPressed(uniqueId);
			}
			else
			{
				insufficientPowerDialog.Init(gunItem, item, this);
			}
			
			profileManager.PlayerProfile.PlayerData.EquipModDone = true;
			profileManager.SaveProfile();
		}
	}

	void AttachmentUnequipPressed()
	{
		// Reads the attachment in the panel's active slot on its target weapon. An empty slot does
		// nothing.
		InventoryItem attach = attachmentsPanel.targetWeapon.GetEquippedItemAtIndex(attachmentsPanel.ActiveAttachement);

		if(attach != null)
		{
			attach.Unequip();
			
			// restore this to the gun panel
			AddInventoryCategory("ATTACHMENTS", gunsXTable, AttachColumn, attachItemPrefab);
			int row = 0; int column = 0;
			
			// select it so we can see it updated
			if(gunsXTable.Find(attach.UniqueId, ref column, ref row))
			{
				gunsXTable.SetSelection(column, row);
			}

			// Toggles the "no attachments" message from the resynced row count, as in
			// `UpdateSelection`.
			if(gunsXTable.GetRowCount(AttachColumn) == 0)
			{
				if(noAttachmentsMessage != null)
				{
					noAttachmentsMessage.SetActiveRecursively(true);
				}
			}
			else
			{
				if(noAttachmentsMessage != null)
				{
					noAttachmentsMessage.SetActiveRecursively(false);
				}
			}
			
			OnSelectionChange(gunsXTable);
			attachmentsPanel.UpdateItem();
			profileManager.SaveProfile();
		
			// we need to refresh, because equipment is modified
			parent.UpdateBro();
		}
	}

	void UpgradeColorPressed()
	{
		if (upgradeColorDialog != null)
		{
			// `OnUpgradeSuccess` refreshes the loadout and upgrade panels once the dialog reports
			// back.
			upgradeColorDialog.Init(selection.selectedItem, OnUpgradeSuccess, parent);
		}
	}

	void UpgradeWeaponPressed()
	{
		// Does nothing unless the upgrade panel holds an item that can still be upgraded.
		if (weaponUpgrade.UpgradeItem == null) { return; }
		if (weaponUpgrade.UpgradeItem.Upgradable() == false) { return; }

		// `UpgradeWeaponPressed` is also handed to the dialog as a callback.
		upgradePowerDialog.Init(weaponUpgrade.UpgradeItem, OnUpgradeSuccess, UpgradeWeaponPressed, parent);
	}

	void OnUpgradeSuccess()
	{
		// This happens when the user closes the dialog *and* when they click upgrade. We need the upgrade button to be disappear.
		UpdateLoadout();
		
		// Re-setting the same item makes the panel redraw with the item's new level and price.
		weaponUpgrade.Set(weaponUpgrade.UpgradeItem);
		colorUpgrade.UpdateItem();
	}

	/// <summary>
	/// `parameters` is the boxed int inventory id. When the player can pay, the level goes up by
	/// one and the price is deducted with a note such as "gun: level 2-&gt;3". The achievement is
	/// reported at 100 percent, and the profile is saved. The upgrade panels are refreshed even
	/// when the purchase did not happen.
	/// </summary>
	void UpgradeWeaponYesPressed(object parameters)
	{
		int id = (int) parameters;

		InventoryItem item = profileManager.PlayerProfile.Inventory.GetItem(id);
		if (item == null) { return; }
		if (item.Upgradable() == false) { return; }

		GameCurrency upgradePrice = item.GetUpgradePrice();
		PlayerData playerData = profileManager.PlayerProfile.PlayerData;
		if (playerData.IsEnoughMoney(upgradePrice))
		{
			int prevLevel = item.level;
			item.level++;

			playerData.RemoveCurrency(upgradePrice, item.ItemId + ": level " + prevLevel + "->" + item.level);

			// achievement
			GameApp.Instance.AchievementManager.ReportAchievement("GB2_ACHIEVE_GUN_UPGRADE", 100.0f);

			profileManager.SaveProfile();

			// power changed -- UI refresh
			UpdateLoadout();
		}

		weaponUpgrade.Set(weaponUpgrade.UpgradeItem);
		colorUpgrade.UpdateItem();
	}

	/// <summary>
	/// Both tables raise selection events. Only the table whose page is showing updates the viewed
	/// state.
	/// </summary>
	void OnGunsSelectionChange()
	{
		if (State == ArmoryState.GunsInventory)
		{
			OnSelectionChange(gunsXTable);
		}
	}

	void OnArmorSelectionChange()
	{
		if (State == ArmoryState.ArmorInventory)
		{
			OnSelectionChange(armorXTable);
		}
	}

	void OnSelectionChange(UIXTable table)
	{
		// The id is a string for shop rows or an int for owned rows. `OnItemViewed` dispatches on
		// that type.
		object item = table.GetSelectedItemId();

		OnItemViewed(item);

		int row = 0; int column = 0;
		
		table.GetSelection(ref row, ref column);
		
		object lastSelectedItem = table.GetItemId(row, column -1);
		
		if(lastSelectedItem != null)
		{
			OnItemViewed(lastSelectedItem);
		}
	}

	/// <summary>
	/// Marks an item as seen in the profile. Strings are passed on as item ids and ints as
	/// inventory unique ids. Any other id type, such as the next-new-item panel's bool, is ignored.
	/// </summary>
	void OnItemViewed(object id)
	{
		if (id is string)
		{
			string itemName = (string) id;
			profileManager.PlayerProfile.OnItemViewed(itemName);
		}
		else if (id is int)
		{
			int uniqueId = (int) id;
			profileManager.PlayerProfile.OnItemViewed(uniqueId);
		}
	}

	/// <summary>
	/// Owned panels send their int `UniqueId` back to this menu's handlers, which cast it back with
	/// `(int)`.
	/// </summary>
	void SetupInventoryItem(GameObject inventoryItemInstance, InventoryItem item)
	{
		InventoryItemPanel panel = inventoryItemInstance.GetComponent<InventoryItemPanel>();
		if(item != null && panel != null)
		{
			panel.Set(item);
			panel.SetButtonParameters(gameObject, item.UniqueId);
		}
	}

	/// <summary>
	/// Set by `GunsPreviewPressed`. It is cleared when `OnExit` or the Default branch of
	/// `UpdateSelection` restores the real loadout.
	/// </summary>
	private bool itemPreviewed = false;

	private static Dictionary<string, int> hw;
}
