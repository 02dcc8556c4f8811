/*
 * Runs the Specials (black market) view. Init builds it from SpecialsManager: the featured item
 * goes into bigSpecialItem, and the remaining current items are instantiated into itemListPanel
 * two per column. Each item's child buttons are pointed back at this object with the item id as
 * their parameter. The first Update after Init scales the icons and keeps the timer label and
 * back-key handling running. BuyPressed checks funds and opens a confirm popup whose yes answer
 * calls BuyConfirmed. BuyConfirmed grants the item or bundle, charges the price, saves, logs
 * analytics and refreshes only the bought row. The id of the item being bought is carried from
 * BuyPressed to BuyConfirmed in itemToPurchase.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// This script must be attached to Specials view
/// </summary>
[AddComponentMenu("")]
public class SpecialsPopup : MonoBehaviour
{
    public delegate void PopupEvent();

    public ShellManager parent;
    public PopupsQueueManager popupManager;

    public GameObject specialItemPrefab;
    public GameObject iapFlowPrefab;
    public GameObject bigSpecialItem;

    /// <summary>
    /// Only its null-ness is checked in Init, which then overwrites it with SpecialsManager's
    /// featured item. AddItems uses it to leave that item out of the list, and BuyConfirmed uses it
    /// to pick which view to refresh.
    /// </summary>
    public string featuredItemId;

    public UIXTable itemListPanel;
    private ControlStateController control;

    public UILabel titleLabel;
    public UILabel timerLabel;

    /// <summary>
    /// Cleared in Awake and Init and set by the first following Update, so the icon scaling there
    /// happens once per Init.
    /// </summary>
    private bool productsInitialized;

    /// <summary>
    /// Set by BuyPressed and read by BuyConfirmed. It stays set after a purchase or a cancelled
    /// popup until the next BuyPressed.
    /// </summary>
    private string itemToPurchase;

    private SpecialsManager specialsManager;
    private ProfileManager profileManager;
    private ItemDataManager itemDataManager;

    /// <summary>
    /// addColumn and column lay items out two per column: addColumn says whether the next item
    /// starts a new column, and column is the index of the last column added.
    /// </summary>
    private bool addColumn;
    private int column;


    private void Awake()
    {
        specialsManager = GameApp.Instance.SpecialsManager;
        profileManager = GameApp.Instance.ProfileManager;
        itemDataManager = GameApp.Instance.ItemDataManager;

        control = GetComponent<ControlStateController>();
        productsInitialized = false;
    }

    void OnEnable()
    {
    }

    // Must be called everytime this view is activated
    public void Init()
    {
       if (titleLabel)
           titleLabel.text = Localization.instance.Get("SpecialsTitle");

        CleanUpItemList();
        productsInitialized = false;

        // big icon

        if (bigSpecialItem != null && featuredItemId != null)
        {
            SpecialItem bigItemUI = bigSpecialItem.GetComponent<SpecialItem>();
            // The inspector value is replaced here, so the displayed featured item always comes
            // from SpecialsManager.
            featuredItemId = GameApp.Instance.SpecialsManager.FeaturedItem;
            ItemData _item = GameApp.Instance.ItemDataManager.GetItem(featuredItemId);
            if (bigItemUI != null && _item != null)
            {
                // Copies the BuyPrice property into the buyPrice field unless it is Frozen. Later
                // code reads the field directly, for example in the analytics and the confirm
                // message.
                GameCurrency priceOverride = _item.BuyPrice;
                if (priceOverride.GetType() != GameCurrencyType.Frozen)
                {
                    _item.buyPrice = priceOverride;
                }
                // Set already runs UpdateItem(true); the next line runs it again on the same item.
                bigItemUI.Set(_item, this);
                bigItemUI.UpdateItem(true);
                // Each child button is given the featured item's id and this popup as its target,
                // so the id reaches handlers such as BuyPressed as their object argument.
                UIButtonMessageWithParam[] buttons = bigSpecialItem.GetComponentsInChildren<UIButtonMessageWithParam>();
                foreach (UIButtonMessageWithParam button in buttons)
                {
                    button.userParam = bigItemUI.GetItem().itemId;
                    button.target = gameObject;
                }
            }
        }
        else if (bigSpecialItem != null)
        {
            // Hides the featured slot only when featuredItemId is null; a null bigSpecialItem is
            // simply skipped.
            bigSpecialItem.SetActiveRecursively(false);
        }

        // Starting at -1 with addColumn set makes the first item create column 0. Five items, for
        // example, land in columns 0, 0, 1, 1, 2.
        addColumn = true;
        column = -1;

        // items
        AddItems(itemListPanel);
    }

    private void Update()
    {
        // Icon scaling waits for the first frame after Init rather than running inside Init, and
        // runs once until the next Init.
        if (!productsInitialized)
        {
            if (bigSpecialItem != null && featuredItemId != null)
            {
                SpecialItem bigItemUI = bigSpecialItem.GetComponent<SpecialItem>();
                // Featured icons are doubled and list icons shrunk to 0.8; both factors multiply
                // the current scale.
                SetItemIconScale(bigItemUI, 2f);
            }

            for (int column = 0; column < itemListPanel.GetColumnsCount(); column++)
            {
                for (int row = 0; row < itemListPanel.GetRowCount(column); row++)
                {
                    GameObject instance = itemListPanel.GetItemInstance(column, row);
                    SpecialItem itemUi = instance.GetComponent<SpecialItem>();
                    SetItemIconScale(itemUi, 0.8f);
                }
            }

            productsInitialized = true;
        }

        if (timerLabel)
            timerLabel.text = specialsManager.GetTimeRemaining();

        // Back dismisses this view only when the bank popup is dismissed and no queued popup is
        // showing, so the back key closes the topmost popup first.
        if (GameApp.IsBackKeyPressed(null))
        {
            if (parent.bankPopupControl.Dismissed() && popupManager.IsEmpty())
            {
                control.Dismiss();
            }
        }
    }

    /// <summary>
    /// Multiplies x and y and keeps z; for example, a scale of (1, 1, 1) with factor 0.8 becomes
    /// (0.8, 0.8, 1). Repeated calls compound.
    /// </summary>
    public void SetItemIconScale(SpecialItem item, float scaleFactor)
    {
        if (item != null)
        {
            // Starts from localScale and writes it back as local scale; x and y are
            // multiplied, z is kept.
            Vector3 scale = item.itemIcon.gameObject.transform.localScale;
            scale.x *= scaleFactor;
            scale.y *= scaleFactor;
            item.itemIcon.gameObject.transform.localScale = scale;
        }
    }

    private void CleanUpItemList()
    {
        if (itemListPanel != null)
        {
            itemListPanel.Clear();
        }
    }

    #region Events


    private void Cancel(object notUsed)
    {
        control.Dismiss();
    }

    /// <summary>
    /// Runs as the yes callback of the confirm popup from BuyPressed. It grants first, then charges
    /// the price once, then saves, so a bundle costs one BuyPrice however many items it holds.
    /// </summary>
    private void BuyConfirmed(object notUsed)
    {
        if (itemToPurchase == null)
        {
            return;
        }

        ItemData item = GameApp.Instance.ItemDataManager.GetItem(itemToPurchase);
        // Check if we are buying an item bundle
        ItemDataBundle itemBundle = item as ItemDataBundle;
        if (itemBundle != null)
        {
            List<BundleItem> bundleItems = profileManager.GetBundleItems(itemBundle);
            // An empty bundle returns before any currency is removed or anything is saved.
            if (bundleItems.Count == 0)
            {
                return;
            }
            foreach (BundleItem bundleItem in bundleItems)
            {
                ItemData itemFromBundle = itemDataManager.GetItem(bundleItem.itemId);
                AddItemToInventory(itemFromBundle);
            }
        }
        else
        {
            AddItemToInventory(item);
        }

        profileManager.PlayerProfile.PlayerData.RemoveCurrency(item.BuyPrice, itemToPurchase);
        profileManager.PlayerProfile.SaveProfile();


        #region Analytics
        // Uses the buyPrice field. Any type other than Hard falls through the default label into
        // the soft-currency event.
        GameCurrencyType curType = item.buyPrice.GetType();
        switch (curType)
        {
            case (GameCurrencyType.Hard):
                {
                    AnalyticsWrapper.LogEvent("HC_Purchase_BlackMarket_Succeded",
                        item.itemId,
                        item.buyPrice.Hard,
                        profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(),
                        GameApp.Instance.GetIAPPriceString(item.itemId),
                        profileManager.PlayerProfile.Level.ToString());

                    GameApp.Instance.PostFlurryEvent("HC_Purchase_BlackMarket_Succeded");

                    break;
                }
            default:
            case (GameCurrencyType.Soft):
                {
                    AnalyticsWrapper.LogEvent("SC_Purchase_BlackMarket_Succeded",
                        item.itemId,
                        item.buyPrice.Soft,
                        profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(),
                        GameApp.Instance.GetIAPPriceString(item.itemId),
                        profileManager.PlayerProfile.Level.ToString());

                    GameApp.Instance.PostFlurryEvent("SC_Purchase_BlackMarket_Succeded");

                    break;
                }
        }
        #endregion


        // update items
        if (itemToPurchase == featuredItemId && bigSpecialItem != null)
        {
            SpecialItem bigItemUI = bigSpecialItem.GetComponent<SpecialItem>();
            bigItemUI.UpdateItem(false);
            SetItemIconScale(bigItemUI, 2f);
        }
        else
        {
            // The break leaves only the row loop, so this flag stops the column loop once the
            // bought item is found.
            bool updated = false;
            // iterate through all items
            for (int column = 0; column < itemListPanel.GetColumnsCount(); column++)
            {
                for (int row = 0; row < itemListPanel.GetRowCount(column); row++)
                {
                    GameObject instance = itemListPanel.GetItemInstance(column, row);
                    SpecialItem itemUi = instance.GetComponent<SpecialItem>();
                    ItemData itemData = itemUi.GetItem();
                    if (itemData.itemId == itemToPurchase)
                    {
                        itemUi.UpdateItem(false);
                        SetItemIconScale(itemUi, 0.8f);
                        updated = true;
                        break;
                    }
                }
                if (updated)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// item is the string id set on the button by Init or AddItems. Unknown ids are ignored.
    /// Otherwise the id is stored before the funds check, and either a low-funds popup leading to
    /// the bank or a purchase confirmation is shown.
    /// </summary>
    private void BuyPressed(object item)
    {
        ItemData theItem = GameApp.Instance.ItemDataManager.GetItem((string)item);

        if (theItem == null)
        {
            return;
        }

        itemToPurchase = (string)item;

        if (!profileManager.PlayerProfile.PlayerData.IsEnoughMoney(theItem.BuyPrice))
        {
            // The yes answer opens the bank through BankPressed; no cancel callback is given.
            popupManager.ShowYesNoPopup(Localization.instance.Get("Low_Funds"), BankPressed, null);

            #region Analytics
            GameCurrencyType curType = theItem.buyPrice.GetType();
            switch (curType)
            {
                case (GameCurrencyType.Hard):
                    {
                        AnalyticsWrapper.LogEvent("HC_Purchase_BlackMarket_Failed",
                            theItem.itemId,
                            theItem.buyPrice.Hard,
                            profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(),
                            "Insufficient Funds",
                            profileManager.PlayerProfile.Level.ToString());

                        GameApp.Instance.PostFlurryEvent("HC_Purchase_BlackMarket_Failed");

                        break;
                    }
                default:
                case (GameCurrencyType.Soft):
                    {
                        AnalyticsWrapper.LogEvent("SC_Purchase_BlackMarket_Failed",
                            theItem.itemId,
                            theItem.buyPrice.Soft,
                            profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(),
                            "Insufficient Funds",
                            profileManager.PlayerProfile.Level.ToString());

                        GameApp.Instance.PostFlurryEvent("SC_Purchase_BlackMarket_Failed");

                        break;
                    }
            }
            #endregion

            return;
        }

        // Fills the localized template with the item name as {0} and the price text as {1}.
        string message = string.Format(Localization.instance.Get("Buy_Confirm"),
                                            theItem.itemName, theItem.buyPrice.ToString());
        popupManager.ShowYesNoPopup(message, BuyConfirmed, null);
    }

    private void BankPressed(object id)
    {
        parent.BankPressed();
        // Set after the bank opens, recording that the player came from the black market.
        BankPopup.whereWeCameFrom = "BlackMarket";
    }

	#endregion

	#region Methods

    /// <summary>
    /// Ids that ItemDataManager can't resolve are kept in the list as nulls and skipped in the
    /// second loop, along with the featured item. A prefab without a SpecialItem is instantiated
    /// but never added. The selection is set to the first cell afterwards.
    /// </summary>
    private void AddItems(UIXTable uiXTable)
    {
        List<ItemData> items = new List<ItemData>();
        List<string> itemKeys = GameApp.Instance.SpecialsManager.CurrentItems;
        foreach(string key in itemKeys)
        {
            items.Add ( GameApp.Instance.ItemDataManager.GetItem(key) );
        }

        // With no current items, the method returns before SetSelection is called.
        if(items.Count == 0)
            return;

        foreach (ItemData item in items)
        {
            if (item != null && item.itemId != featuredItemId)
            {
                GameObject specialItem = (GameObject) Instantiate(specialItemPrefab);
                SpecialItem itemUI = specialItem.GetComponent<SpecialItem>();

                if (itemUI != null)
                {
                    if (addColumn)
                    {
                        itemListPanel.AddColumn();
                        column++;
                    }
                    addColumn = !addColumn;

                    GameCurrency priceOverride = item.BuyPrice;
                    if (priceOverride.GetType() != GameCurrencyType.Frozen)
                    {
                        item.buyPrice = priceOverride;
                    }

                    itemUI.Set(item, this);
                    // The item goes into the column chosen above, keyed by its id; UpdateItem runs
                    // after the item is added to the table.
                    uiXTable.AddItem(specialItem, column, itemUI.GetItem().itemId);
                    itemUI.UpdateItem(true);
                    UIButtonMessageWithParam[] buttons = specialItem.GetComponentsInChildren<UIButtonMessageWithParam>();
                    foreach (UIButtonMessageWithParam button in buttons)
                    {
                        button.userParam = itemUI.GetItem().itemId;
                        button.target = gameObject;
                    }
                }
            }
        }

        uiXTable.SetSelection(0, 0);
    }

    public void InfoPressed(SpecialItem item)
    {
        if (item != null)
        {
            ItemData itemData = item.GetItem();
            if (itemData != null)
            {
                ShowItem(itemData);
            }
        }
    }

    /// <summary>
    /// Passes whether an armor bonus is available for the item to the info popup, with no
    /// callbacks.
    /// </summary>
    private void ShowItem(ItemData item)
    {
        popupManager.ShowInfoPopup(item,
                                profileManager.PlayerProfile.ArmorBonusAvailable(item),
                                null, null);
    }

    /// <summary>
    /// CollectableAwarded decides how the purchase is granted. When it returns false the item is
    /// added once. When it returns true the item is not added, and any bonus hard or soft currency
    /// it reports is logged twice: once for all players and once split by payer status.
    /// </summary>
    private void AddItemToInventory(ItemData item)
    {
        int exp = 0;
        GameCurrency bonusCurrency = new GameCurrency();
        if (!profileManager.PlayerProfile.CollectableAwarded(item, out exp, out bonusCurrency))
        {
            profileManager.PlayerProfile.AddItem(item, 1);
        }
        else
        {
            string adjective = profileManager.PlayerProfile.IsPayer() ? "PAYERS" : "NONPAYERS";
            if (bonusCurrency.Hard > 0)
            {
                AnalyticsWrapper.LogEvent(item.itemName, "SOURCE_ALL", "HC", "CRATE",
                    profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), bonusCurrency.Hard);

                AnalyticsWrapper.LogEvent(item.itemName, "SOURCE", "HC_" + adjective, "CRATE",
                    profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), bonusCurrency.Hard);
            }
            if (bonusCurrency.Soft > 0)
            {
                AnalyticsWrapper.LogEvent(item.itemName, "SOURCE_ALL", "SC", "CRATE",
                    profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), bonusCurrency.Soft);

                AnalyticsWrapper.LogEvent(item.itemName, "SOURCE", "SC_" + adjective, "CRATE",
                    profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), bonusCurrency.Soft);
            }
        }
    }

    #endregion
}
