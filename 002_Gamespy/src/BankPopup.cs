/*
 * Runs the bank popup. It fills a table with a Tapjoy offer tile, subscription, hard- and
 * soft-currency tiles and an optional beginner's pack, starts a purchase when a tile's buy button
 * is pressed, and credits currency and logs analytics when the purchase flow reports back. Init
 * must be called each time the bank opens; it clears the table, resets the per-visit anyItemBought
 * flag and rebuilds. A purchase goes from BuyPressed to IAPProgressPanel.StartIAP to IAPFinished,
 * with a native confirmation dialog and BuyConfirmed in between on TStore builds. Failures and
 * cancellations go through LogIAPFailure, and closing the bank without a purchase shows a
 * PlayHaven placement.
 */
using UnityEngine;
using System.Collections.Generic;

//-----------------------------------------------------------------------------
[AddComponentMenu("")]
public class BankPopup : MonoBehaviour 
{
    //-----------------------------------------------------------------------------
    public delegate void PopupEvent();
    /// <summary>
    /// Static, so it keeps its value between bank openings; it is attached to the attempted,
    /// succeeded and failed analytics events.
    /// </summary>
    public static string whereWeCameFrom = string.Empty; // for tracking the "place" we came from the bank (or empty)

	//-----------------------------------------------------------------------------
	public PopupsQueueManager	popupsManager;
	public GameObject			bankItemPrefab;
	public GameObject 			iapFlowPrefab;
    public GameObject           tapjoyBankItemPrefab;
    public GameObject           beginnersPackItemPrefab;
	public UIXTable				itemListPanel;

	//-----------------------------------------------------------------------------
	private ControlStateController	control			 	= null;
	private ProfileManager 			profileManager 		= null;
	private ItemDataManager			itemDataManager		= null;
    /// <summary>
    /// numColumns is reset by CleanUpItemList and counted up only by AddCategoryItems;
    /// selectedColumn starts at 1 and is the column the scroll buttons move between.
    /// </summary>
    private int numColumns;
    private int selectedColumn;
    public string IAPCategoryName;
    public string HCCategoryName;
    public string SCCategoryName;
	public UILabel loadingLabel;
    public GameObject leftScrollArrow;
    public GameObject rightScrollArrow;

    private bool productsInitialized;
    /// <summary>
    /// Id from the last BuyPressed; LogIAPFailure uses it when the store reports no product id.
    /// </summary>
    private string selectedItemId;
    private bool anyItemBought; // added to determine whether to show "rejected offer" PH placement upon exit

    private ShellManager shellManager;
	/// <summary>
	/// Holds the product id between BuyPressed and the later BuyConfirmed callback on the
	/// confirmation-dialog path.
	/// </summary>
	private string curIAP = string.Empty;
	
    /// <summary>
    /// Optional; when set, purchases refresh its currency display and a beginner's pack award is
    /// reported to it.
    /// </summary>
    public void SetShell(ShellManager shellManager)
    {
        this.shellManager = shellManager;
    }
	
	//-----------------------------------------------------------------------------
	private void Awake()
	{
		profileManager  = GameApp.Instance.ProfileManager;
		itemDataManager  = GameApp.Instance.ItemDataManager;
			
		control = GetComponent<ControlStateController>();

        productsInitialized = false;

		// The loading label is hidden but its text is prepared here; Init hides it again after
		// rebuilding.
		if(loadingLabel)
		{
			loadingLabel.gameObject.active = false;
			loadingLabel.text = Localization.instance.Get("Loading");
		}
	}
	//---------------------------------------------------------------------
	public void Init()
	{
	    // Order matters: the old tiles are cleared and the scroll position reset before
	    // BuildItemList adds new tiles, otherwise they would be added to the previous visit's
	    // table.
	    CleanUpItemList();
	    productsInitialized = false;
        anyItemBought = false;
	    BuildItemList();
	
		if(loadingLabel)
			loadingLabel.gameObject.active = false;

		GWalletHelper.ShowNotification("BANK");
	}
	
	//-----------------------------------------------------------------------------
	private void Update()
	{
		//if popups queue is not empty, control may be not on top, escape should be dissmused by control in front of it
		if(GameApp.IsBackKeyPressed(null) && popupsManager.IsEmpty()) 
		{
			control.Dismiss();
		}
		
	}

    //---------------------------------------------------------------------
    private void CleanUpItemList()
    {
        if (itemListPanel != null)
            itemListPanel.Clear();

        // Column 1 is the first tile after the Tapjoy column 0, matching the selection
        // BuildItemList sets.
        numColumns = 0;
        selectedColumn = 1;
    }

    //-----------------------------------------------------------------------------
    private void BuildItemList()
    {
        // col is the next table column to fill; column 0 always receives the Tapjoy tile first.
        int col = 0;
        bool hasItems = false;

        AddTapjoyBankItemPanel(col);
        col++;

        // These two lists, filtered by category and store availability, are the fallback for the
        // Android lists and also decide hasItems below.
        List<ItemData> itemDataListHC = itemDataManager.GetFilteredItems(HCItemFilter);
        List<ItemData> itemDataListSC = itemDataManager.GetFilteredItems(SCItemFilter);

        //	If we're using Google IAP with their odd 49/14/8/3 split between subscription, HC, and SC items, we
        //	need to restructure this so we have sub/HC/SC ordering, as well as allowing us to show SC-specific
        //	sale graphics.
        itemDataManager.InitAndroidIaps();
        List<ItemData> itemDataListAndroidHC = itemDataManager.GetAndroidHC();
        List<ItemData> itemDataListAndroidSC = itemDataManager.GetAndroidSC();
        List<ItemData> itemDataListAndroidSub = itemDataManager.GetAndroidSub();

        //	Google Play product list may be empty, so just leave some generic fallback code in case that's the deal.
        if (itemDataListAndroidHC.Count == 0)
        {
            itemDataListAndroidHC = itemDataListHC;
        }
        // The subscription list gets no fallback; when it is empty every 's' in the ordering adds
        // nothing.
        if (itemDataListAndroidSC.Count == 0)
        {
            itemDataListAndroidSC = itemDataListSC;
        }

        //	Order bank elements as [(Sub), HC, SC, BC] so there's no need to touch the fancy graphic header.
        //	Might be an odd restriction when using something else.
        int hcAt = 0;
        int scAt = 0;
        // Each 'i' in the ordering string places the next HC item, or once HC runs out the next SC
        // item, and each 's' places the next subscription; other characters, and letters beyond
        // the end of a list, add nothing. scAt counts subscriptions placed, not SC items.
        string order = AJavaTools.Properties.GetIAPOrdering();
        for (int i = 0; i < order.Length; ++i)
        {
            if (order[i] == 'i')
            {
                if (hcAt < itemDataListAndroidHC.Count)
                {
                    AddBankItemPanel(itemDataListAndroidHC[hcAt++], col++);
                    // When the last HC item is placed, col goes back to 0 so SC items fill the
                    // columns again from the left. Example with ordering "siiii", 1 sub, 2 HC, 2
                    // SC and the pack available: sub at column 1, HC at 2 and 3, then the pack at
                    // 0 and the SC items at 1 and 2.
                    if (hcAt == itemDataListAndroidHC.Count)
                    {
                        col = 0;
                        // The pack is added here only if every subscription is already placed; if
                        // one is still pending, the 's' branch adds it instead.
                        if (GameApp.Instance.SpecialsManager.beginnersPackAvailable && scAt >= itemDataListAndroidSub.Count)
                        {
                            AddBeginnersPackItemPanel(col++);
                        }
                    }
                }
                else if (hcAt < itemDataListAndroidHC.Count + itemDataListAndroidSC.Count)
                {
                    // Indexes past the HC count are mapped into the SC list; with 2 HC items, hcAt
                    // 3 selects SC item 1.
                    AddBankItemPanel(itemDataListAndroidSC[hcAt - itemDataListAndroidHC.Count], col++);
                    ++hcAt;
                }
            }
            else if (order[i] == 's')
            {
                if (scAt < itemDataListAndroidSub.Count)
                {
                    AddBankItemPanel(itemDataListAndroidSub[scAt++], col++);
                    // If HC items finished before the last subscription, the beginner pack goes right
                    // after that sub so it is still added exactly once.
                    if (hcAt >= itemDataListAndroidHC.Count && scAt == itemDataListAndroidSub.Count && GameApp.Instance.SpecialsManager.beginnersPackAvailable)
                    {
                        AddBeginnersPackItemPanel(col++);
                    }
                }
            }
        }

        // Both the filtered HC and SC lists must be non-empty; if either is empty the player sees
        // the failure popup and the bank is dismissed, even though other tiles may already be in
        // the table.
        hasItems = (itemDataListHC.Count > 0 && itemDataListSC.Count > 0);

        // Selects column 1, the first tile after the Tapjoy column.
        itemListPanel.SetSelection(1, 0);

		if(!hasItems) {
		    popupsManager.ShowOkPopup(Localization.instance.Get("IAP_Failed"), null);
		    productsInitialized = false;
            control.Dismiss();
		}
    }

    //-----------------------------------------------------------------------------
    private bool HCItemFilter(ItemData item)
    {
        // An item qualifies when it is in both the IAP category and the currency category and the
        // store reports the product as available.
        return (item.RelatesToCategory(IAPCategoryName)
                && item.RelatesToCategory(HCCategoryName)
                && GameApp.Instance.ProductIsAvailable(item.itemId));
    }

    //-----------------------------------------------------------------------------
    private bool SCItemFilter(ItemData item)
    {
        return (item.RelatesToCategory(IAPCategoryName)
                && item.RelatesToCategory(SCCategoryName)
                && GameApp.Instance.ProductIsAvailable(item.itemId));
    }

    //-----------------------------------------------------------------------------
    private void AddBankItemPanel(ItemData itemData, int column)
    {
        // Adds columns until the index exists; with two columns and column 3 requested, two
        // columns are added.
        while (itemListPanel.GetColumnsCount() <= column)
        {
            itemListPanel.AddColumn();
        }

        GameObject obj = Instantiate(bankItemPrefab) as GameObject;

        if (obj != null)
        {
            BankItem bankItem = obj.GetComponent<BankItem>();
            if (bankItem != null)
            {
                bankItem.Set(itemData);
                // The item id is the table key for this tile, and every parameter button in it
                // carries the same id, so a press identifies the product to buy.
                itemListPanel.AddItem(obj, column, itemData.itemId);

                UIButtonMessageWithParam[] buttons = obj.GetComponentsInChildren<UIButtonMessageWithParam>();
                foreach (UIButtonMessageWithParam but in buttons)
                {
                    but.userParam = itemData.itemId;
                }
            }
        }
    }

    //-----------------------------------------------------------------------------
    private void AddTapjoyBankItemPanel(int column)
    {
        while (itemListPanel.GetColumnsCount() <= column)
        {
            itemListPanel.AddColumn();
        }

        GameObject obj = Instantiate(tapjoyBankItemPrefab) as GameObject;

        if (obj != null)
        {
            // The tile is added only if the prefab instance has a TapjoyBankItem component; no
            // parameters are set on it.
            TapjoyBankItem tapjoyBankItem = obj.GetComponent<TapjoyBankItem>();
            if (tapjoyBankItem != null)
            {
                itemListPanel.AddItem(obj, column, string.Empty);
            }
        }
    }

    //-----------------------------------------------------------------------------
    private void AddBeginnersPackItemPanel(int column)
    {
        while (itemListPanel.GetColumnsCount() <= column)
        {
            itemListPanel.AddColumn();
        }

        GameObject obj = Instantiate(beginnersPackItemPrefab) as GameObject;

        if (obj != null)
        {
            itemListPanel.AddItem(obj, column, "Beginners_Pack_1");
        }
    }
    
	//-----------------------------------------------------------------------------
	private void Cancel(object notUsed)
	{
        // The no-purchase placement is shown only if nothing was bought since the last Init.
        if (!anyItemBought) {
            SingletonMonoBehavior<PlayHavenHandler>.Instance.ShowPlacement("exit_bank_no_purchase", false);
        }
		control.Dismiss();
	}
    //-----------------------------------------------------------------------------
    private void ScrollRightPressed()
    {
        // Right scrolling stops at numColumns - 3, so with 6 columns selectedColumn can reach 3;
        // left scrolling stops at column 1 and never reaches the Tapjoy column.
        if (selectedColumn < numColumns - 3)
        {
            selectedColumn++;
            itemListPanel.SetSelection(selectedColumn, 0);
        }
        
    }

    //-----------------------------------------------------------------------------
    private void ScrollLeftPressed()
    {
        if (selectedColumn > 1)
        {
            selectedColumn--;
            itemListPanel.SetSelection(selectedColumn, 0);
        }   
    }
    //---------------------------------------------------------------------
	private void BuyPressed(object iapId)
	{
        // Kept for LogIAPFailure in case the store reports the result without a product id.
        selectedItemId = (string) iapId;

		IAPProgressPanel iapProg = null;
		// Google builds instantiate the purchase flow prefab as a queued popup under the popups
		// parent; TStore builds first ask the player to confirm and return; other builds reuse the
		// existing IAPProgressPanel or create one.
		if(AJavaTools.Properties.IsBuildGoogle())
		{
	        GameObject iapProgObj = (GameObject) Instantiate(iapFlowPrefab);
	        ControlStateController contStates = iapProgObj.GetComponent<ControlStateController>();
	        iapProgObj.transform.parent = 	popupsManager.popupsParent;
	        iapProgObj.transform.localPosition = Vector3.zero;
	       		
	        popupsManager.ShowPopup(contStates);
	        iapProg = iapProgObj.GetComponent<IAPProgressPanel>();

		} else if(AJavaTools.Properties.IsBuildTStore()) {
			string priceStr = null;
			string valueStr = null;
			
			// Prices and values are read under the converted id; the price comes from live prices
			// or else the default table, and the value is the amount BankItem cached for this
			// product.
			string newIapid = GameApp.ChangeIapId((string)iapId);
			
			if(GameApp.iapPrices.ContainsKey(newIapid))
			{
			 	priceStr = (string) GameApp.iapPrices[newIapid];
			}
			else
			{
				Debug.Log("dbg, defaulting price");
				priceStr = GameApp.Instance.defaultTStoreIAPPrices[newIapid];
			}
			
		    valueStr = (string) GameApp.iapValues[newIapid];
			
		    Debug.Log("dbg, iap value is " + valueStr);
		    Debug.Log("dbg, price text is " + priceStr);

			curIAP = (string) iapId;

            // The native alert reports its answer by calling BuyConfirmed on this object by name,
            // so the method name and the object's name passed here must keep matching.
            AJavaTools.UI.ShowAlert(gameObject.name, "BuyConfirmed", string.Empty, string.Format(AJavaTools.UI.GetString("PurchaseConfirmation"), valueStr, priceStr), Localization.instance.Get("Yes"), Localization.instance.Get("No"), string.Empty);
			// Returns before StartIAP; the purchase starts only when BuyConfirmed receives the
			// confirm answer.
			return;
		}
		else if(IAPProgressPanel.Instance != null)
		{
			iapProg = IAPProgressPanel.Instance;
		}
		else
		{
			iapProg = new IAPProgressPanel();
		}
		
        // IAPFinished receives every outcome of the started purchase.
        iapProg.StartIAP((string)iapId, IAPFinished);

        AnalyticsWrapper.LogEvent("IAP_Bank_Attempted", (string) iapId, string.Empty, whereWeCameFrom, string.Empty, profileManager.PlayerProfile.Level.ToString());
        GameApp.Instance.PostFlurryEvent("IAP_Bank_Attempted");

		gameObject.transform.parent = null; // make the bank popup a root gameobject again, this because shouldn't have to wait on huge iap flow to open the buy bonus popup if the purchase of the bank fails
	}

    //-----------------------------------------------------------------------------
	private void BuyConfirmed(string info)
	{
		Debug.Log("dbg, buy confirmed " + info);
		
		// The alert answer arrives as button-id text; only -1 starts the purchase and any other id
		// does nothing, while text that is not an integer makes Convert.ToInt32 throw.
		int buttonId = System.Convert.ToInt32(info);
		
		if(buttonId == -1)
		{
	        GameObject iapProgObj = (GameObject) Instantiate(iapFlowPrefab);
			IAPProgressPanel iapProg = null;
					ControlStateController contStates = iapProgObj.GetComponent<ControlStateController>();
			        iapProgObj.transform.parent = 	popupsManager.popupsParent;
			        iapProgObj.transform.localPosition = Vector3.zero;			       		
			        popupsManager.ShowPopup(contStates);
			        iapProg = iapProgObj.GetComponent<IAPProgressPanel>();
			        
	        // Uses curIAP saved by BuyPressed; this path always uses the flow prefab, as Google
	        // builds do.
	        iapProg.StartIAP(curIAP, IAPFinished);
	
	        AnalyticsWrapper.LogEvent("IAP_Bank_Attempted", curIAP, string.Empty, whereWeCameFrom, string.Empty, profileManager.PlayerProfile.Level.ToString());
	        GameApp.Instance.PostFlurryEvent("IAP_Bank_Attempted");
		
			gameObject.transform.parent = null; // make the bank popup a root gameobject again, this because shouldn't have to wait on huge iap flow to open the buy bonus popup if the purchase of the bank fails
		}
		
	}
    //-----------------------------------------------------------------------------
    private void IAPFinished(ICInAppPurchase.TRANSACTION_STATE state, string productID)
    {
        switch (state)
        {
            // ACTIVE takes no action; only the states below do anything.
            case ICInAppPurchase.TRANSACTION_STATE.ACTIVE:
                {
                }
                break;
  
            case ICInAppPurchase.TRANSACTION_STATE.SUCCESS:
                {
                    //	If productID is not null, we are dealing with a bank kiosk IAP, so this is
                    //	the first time we need to give the player their money.  Otherwise the
                    //	purchase is logged as a failure.
                    
					if(productID != null)
                    {
	                    ItemData iapItem = itemDataManager.GetItem(productID);
	                    
	                    if(iapItem != null)
	                    {
	                        // Subscriptions credit no currency here; every other product adds its
	                        // BuyPrice to the player's currency, and CheckBeginnersPack and
	                        // SaveProfile run in both cases.
	                        if (productID.Contains(".sub.") == false) {
	                            profileManager.PlayerProfile.PlayerData.AddCurrency(iapItem.BuyPrice, GWalletTransaction.CREDIT_GC_PURCHASE, productID);
	                        }
	                        CheckBeginnersPack(iapItem);
	                        profileManager.SaveProfile();
	
	                        ItemDataIAP iapItemData = iapItem as ItemDataIAP;
	                        if (iapItemData != null)
	                        {
	                            string price = GameApp.Instance.GetIAPPriceString(productID);
	
	                            // Hard-currency products log the HC event with the hard amount;
	                            // every other currency type falls to the SC event with the soft
	                            // amount.
	                            switch (iapItem.BuyPrice.GetType())
	                            {
	                                case GameCurrencyType.Hard:
	                                    {
	                                        AnalyticsWrapper.LogEvent("HC_Purchase_Bank_Succeeded", productID, iapItem.BuyPrice.Hard,
	                                                                  profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(),
	                                                                  price, profileManager.PlayerProfile.Level.ToString());
	                                        GameApp.Instance.PostFlurryEvent("HC_Purchase_Bank_Succeeded");
	                                        break;
	                                    }
	                                default:
	                                    {
	                                        AnalyticsWrapper.LogEvent("SC_Purchase_Bank_Succeeded", productID, iapItem.BuyPrice.Soft,
	                                                                  profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(),
	                                                                  price, profileManager.PlayerProfile.Level.ToString());
	                                        GameApp.Instance.PostFlurryEvent("SC_Purchase_Bank_Succeeded");
	                                        break;
	                                    }
	                            }
	                            AnalyticsWrapper.LogEvent("IAP_Bank_Succeeded", productID, price, whereWeCameFrom, string.Empty, profileManager.PlayerProfile.Level.ToString());
	                            GameApp.Instance.PostFlurryEvent("IAP_Bank_Succeeded");
	                            AnalyticsWrapper.LogEvent("IAP_Completed", productID, price, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), string.Empty, profileManager.PlayerProfile.Level.ToString());
	                            GameApp.Instance.PostFlurryEvent("IAP_Completed");
	
	                            SingletonMonoBehavior<PlayHavenHandler>.Instance.LogIAPSuccess(productID);
	
	                            // tell tune how much was purchased
	                            Zenmetor.MobileAppTracking.MobileAppTracking.TrackAction("iap_purchased", productID, GameApp.Instance.GetIAPPrice(productID), GameApp.Instance.GetIAPCurrencyCode(productID));
	                            profileManager.PlayerProfile.PlayerStatistics.ReportIAPPurchased(iapItemData.itemIAPValue, iapItemData.BuyPrice);
	                            
	                            // kontagent analytics for revenue tracking
	                            AStats.Kontagent.RevenueTracking(iapItemData.itemIAPValue);	                        
	                            
	                            // Device Features analytics (this needs to be after SC and HC purchase analytics have been submitted
	                            AnalyticsWrapper.LogEvent("DEVICE_TRANSACTION", "MONETIZATION_DEVICE", AppConfig.GetDeviceFamily(),
	                                                    AppConfig.GetDeviceModel(), profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(),
	                                                    iapItemData.itemIAPValue);
	                            AnalyticsWrapper.LogEvent(iapItem.itemName, "IAP_PURCHASED", string.Empty, string.Empty, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), iapItemData.itemIAPValue);
	                            // Source events are logged for each currency the product grants,
	                            // so a product with both hard and soft amounts logs four events,
	                            // split by whether the player counts as a payer.
	                            string payer = profileManager.PlayerProfile.IsPayer() ? "PAYERS" : "NONPAYERS";
	
	                            if (iapItemData.BuyPrice.Hard > 0)
	                            {
	                                AnalyticsWrapper.LogEvent(iapItem.itemName, "SOURCE_ALL", "HC", "IAP", profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), iapItem.BuyPrice.Hard);
	                                AnalyticsWrapper.LogEvent(iapItem.itemName, "SOURCE", "HC_" + payer, "IAP", profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), iapItem.BuyPrice.Hard);
	                            }
	                            if (iapItemData.BuyPrice.Soft > 0)
	                            {
	                                AnalyticsWrapper.LogEvent(iapItem.itemName, "SOURCE_ALL", "SC", "IAP", profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), iapItem.BuyPrice.Soft);
	                                AnalyticsWrapper.LogEvent(iapItem.itemName, "SOURCE", "SC_" + payer, "IAP", profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), iapItem.BuyPrice.Soft);
	                            }
	                        }
	                        
	                        // Set for any found item, even one that is not an ItemDataIAP, which
	                        // stops Cancel from showing the no-purchase placement.
	                        anyItemBought = true;
	                        
							if(shellManager != null && shellManager.menuInfoBar != null)
								shellManager.menuInfoBar.RefreshCurrency();
						}
					}
					else
					{
						// A success without a product id is treated as a failure, while a success
						// whose id is not found in the item data logs nothing at all.
						LogIAPFailure(state, productID);
					}

                }
                break;
			
            case ICInAppPurchase.TRANSACTION_STATE.CANCELLED:
                // Cancellation shows no popup; it logs the failure and reports the cancellation to
                // PlayHaven.
                LogIAPFailure(state, productID);
                SingletonMonoBehavior<PlayHavenHandler>.Instance.LogIAPCancellation(productID);
                break;

            case ICInAppPurchase.TRANSACTION_STATE.INTERRUPTED:
            default:
				// Interrupted and any unlisted state show the failure popup except on Amazon
				// builds, then log the failure.
				if (!AJavaTools.Properties.IsBuildAmazon())
				{
					popupsManager.ShowOkPopup(Localization.instance.Get("IAP_Failed"), IAPFailOKPressed);
				}
                LogIAPFailure(state, productID);
                SingletonMonoBehavior<PlayHavenHandler>.Instance.LogIAPFailure(productID);
                break;
        }
    }

    //-----------------------------------------------------------------------------
    private void LogIAPFailure(ICInAppPurchase.TRANSACTION_STATE state, string productID)
    {
        // Falls back to the id remembered by BuyPressed; with both null a generic N/A event is
        // logged, and with an id that is not in the item data nothing is logged.
        string id = (productID == null) ? selectedItemId : productID;

        if (id != null)
        {
            ItemData iapItem = itemDataManager.GetItem(id);
            string price = GameApp.Instance.GetIAPPriceString(id);

            if (iapItem != null)
            {
                // The HC or SC failure event is chosen by the product's currency type, and the
                // generic IAP_Bank_Failed event is logged in both cases.
                switch (iapItem.BuyPrice.GetType())
                {
                    case GameCurrencyType.Hard:
                        {
                            AnalyticsWrapper.LogEvent("HC_Purchase_Bank_Failed", id, price, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), 
                                                      state.ToString(), profileManager.PlayerProfile.Level.ToString());
                            GameApp.Instance.PostFlurryEvent("HC_Purchase_Bank_Failed");
                            AnalyticsWrapper.LogEvent("IAP_Bank_Failed", id, price, whereWeCameFrom, state.ToString(), profileManager.PlayerProfile.Level.ToString());
                            GameApp.Instance.PostFlurryEvent("IAP_Bank_Failed");
                            break;
                        }
                    default:
                        {
                            AnalyticsWrapper.LogEvent("SC_Purchase_Bank_Failed", id, price, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), 
                                                      state.ToString(), profileManager.PlayerProfile.Level.ToString());
                            GameApp.Instance.PostFlurryEvent("SC_Purchase_Bank_Failed");
                            AnalyticsWrapper.LogEvent("IAP_Bank_Failed", id, price, whereWeCameFrom, state.ToString(), profileManager.PlayerProfile.Level.ToString());
                            GameApp.Instance.PostFlurryEvent("IAP_Bank_Failed");
                            break;
                        }
                }
            }
        }
        else
        {
            AnalyticsWrapper.LogEvent("IAP_Bank_Failed", "N/A", "N/A", whereWeCameFrom, state.ToString(), profileManager.PlayerProfile.Level.ToString());
            GameApp.Instance.PostFlurryEvent("IAP_Bank_Failed");
        }
    }

    //-----------------------------------------------------------------------------
    private void IAPFailOKPressed(object notUsed)
    {

    }

    //-----------------------------------------------------------------------------
    private void CheckBeginnersPack(ItemData iapItem)
    {
        // Only products in the AWARDSBP category award the pack, and only while the specials
        // manager reports it available.
        if (iapItem != null && iapItem.RelatesToCategory("AWARDSBP")
            && GameApp.Instance.SpecialsManager != null
            && GameApp.Instance.SpecialsManager.beginnersPackAvailable
            )
        {
            GameApp.Instance.SpecialsManager.AwardBeginnersPack();
            // Removes the tile that BuildItemList added under the Beginners_Pack_1 key.
            itemListPanel.RemoveItem("Beginners_Pack_1");
            if (shellManager != null) {
                shellManager.OnBeginnersPackAwarded();
            }
        }
    }

    //-----------------------------------------------------------------------------
    private void AddCategoryItems(string category, UIXTable uiXTable, bool addColumns)
    {
        // Adds one tile per item whose first category is the IAP category and whose product is
        // available, counting them in numColumns; a category with no items returns before
        // numColumns or the selection are touched.
        List<ItemData> items = itemDataManager.GetCategoryItems(category);

        if (items.Count == 0)
        {
            return;
        }
    
        int row = 0;
        numColumns = 0;
		
        foreach (ItemData item in items)
        {
            if (item.categories[0] == IAPCategoryName && GameApp.Instance.ProductIsAvailable(item.itemId))
            {
                // With addColumns a column is added before each tile; AddItem returning -1 also
                // adds a column and retries once.
                if (addColumns)
                {
                    uiXTable.AddColumn();
                }

                GameObject newObj = Instantiate(bankItemPrefab) as GameObject;
                BankItem bankItem = newObj.GetComponent<BankItem>();

                if (bankItem != null)
                {	
                    bankItem.Set(item);
                    if(uiXTable.AddItem(newObj, row, bankItem.GetItem().itemId) == -1)	// -1 means we need a new column
                    {
                        uiXTable.AddColumn();
                        uiXTable.AddItem(newObj, row, bankItem.GetItem().itemId);
                    }
                    row++;
                    UIButtonMessageWithParam[] buttons = newObj.GetComponentsInChildren<UIButtonMessageWithParam>();
                    foreach (UIButtonMessageWithParam but in buttons)
                    {
                        but.userParam = bankItem.GetItem().itemId; 
                    }

                    numColumns++;
                }
            }
        }
        uiXTable.SetSelection(selectedColumn, 0);
    }
}
