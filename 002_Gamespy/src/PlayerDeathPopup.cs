/*
 * Drives the popup shown when the player dies, which either revives the player by spending a
 * health pack or ends the run. Init supplies the revive and quit callbacks, starts an optional
 * ten-second countdown and logs a death analytics event naming the weapon used longest. The revive
 * button spends an owned pack, else buys one with in-game currency, else offers the smallest
 * in-app purchase that covers the price; a successful purchase credits the currency and retries
 * the buy through BuyPressed. DismissPositive and DismissNegative run the stored callback and
 * close the popup through the ControlStateController found in Start. Update runs the countdown,
 * refreshes the hard-currency label and turns the back key into a surrender.
 */
using UnityEngine;
using ZenmetorMobile;

[AddComponentMenu("")]
public class PlayerDeathPopup : MonoBehaviour {

    public delegate void PopupEvent();
    /// <summary>
    /// Set with plain assignment in Init, so each Init replaces any earlier handler instead of
    /// adding to it.
    /// </summary>
    private event PopupEvent onNegative;
    private event PopupEvent onPositive;

    public PopupsQueueManager popupsManager;
    public UIGrid lostItemsList;
    public ControlStateController buyHealthpackUI;
    public UILabel healthPackPrice;
    public ControlStateController useHealthpackUI;
    public UISprite healthPackSprite;
    public UILabel healthPackCount;
    public UISprite reviveTimerSprite;
    public UILabel reviveTimerLabel;
    public UILabel reviveButtonLabel;
    public GameObject collectableItemPrefab;
    public GameObject iapFlowPrefab;
    public bool useReviveTimer = false;
	public UILabel hcLabel;

    public LeaderboardItem leaderboardItem1;
    public LeaderboardItem leaderboardItem2;

    private ControlStateController control;
    private ProfileManager profileManager=null;
    /// <summary>
    /// After Init with useReviveTimer this holds an absolute deadline in Time.realtimeSinceStartup
    /// seconds, not a remaining duration.
    /// </summary>
    private float reviveTimer=10.0f;
    private PlayStinger stinger;

    /// <summary>
    /// Fetched in Awake because Init, Start and the buy paths all read the profile; Init must
    /// therefore come after Awake.
    /// </summary>
    private void Awake()
    {
      profileManager = GameApp.Instance.ProfileManager;
    }

    public void Init( PopupEvent onUseHealth, PopupEvent onQuit ) {

        this.onNegative = onQuit;
        this.onPositive = onUseHealth;

        stinger = GetComponent<PlayStinger>();
        if ( stinger != null )
        {
            stinger.enabled = true;
        }

        if ( useReviveTimer == true )
        {
            // Real time keeps counting when Time.timeScale is changed, so the countdown runs even
            // while gameplay time is slowed or paused.
            reviveTimer = Time.realtimeSinceStartup + 10.0f;
        }
        else
        {
            reviveTimerSprite.enabled = false;
            reviveTimerLabel.enabled = false;
        }

        // leaderboards
        LeaderboardUtilities.InitReviveLeaderboard(leaderboardItem1, leaderboardItem2);

        MissionProgressManager missionProgress = profileManager.PlayerProfile.MissionProgress;
        InventoryItem primaryWeapon = profileManager.PlayerProfile.Inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 0);
        InventoryItem secondaryWeapon = profileManager.PlayerProfile.Inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 1);
        string firstWeaponName = (primaryWeapon != null) ? primaryWeapon.ItemData.itemName : "Empty";
        string secondWeaponName = (secondaryWeapon != null) ? secondaryWeapon.ItemData.itemName : "Empty";
        string lastWeaponName = null;
        string firstWeaponName2 = null;

        // The weapon with the larger use time names the event and the other goes in custom data;
        // with primary 30 and secondary 12 the event is the primary's name, and a tie favours the
        // secondary.
        if(missionProgress.PrimaryWeaponTime > missionProgress.SecondaryWeaponTime)
        {
          lastWeaponName = firstWeaponName;
          firstWeaponName2 = secondWeaponName;
        }
        else
        {
          lastWeaponName = secondWeaponName;
          firstWeaponName2 = firstWeaponName;
        }

        System.Collections.Generic.Dictionary<string, string> customDataPlayerDeath = new System.Collections.Generic.Dictionary<string, string>();
        customDataPlayerDeath.Add("SecondaryWeapon", firstWeaponName2);
        string monetizationState = (profileManager.PlayerProfile.IsPayer() ? "PAYERS" : "NONPAYERS");
        AnalyticsWrapper.LogEvent(lastWeaponName, "PLAYER_DEATH", string.Empty, monetizationState, SingletonClass<GameSettings>.Instance.GetProgressId(), 0, customDataPlayerDeath);
    }

    /// <summary>
    /// Uses control, which Start assigns, so a dismissal before Start has run would have no
    /// controller; only this path resumes the HUD music.
    /// </summary>
    private void DismissPositive() {
        if ( onPositive != null ) {
            onPositive();
        }
        control.Dismiss();
        SingletonMonoBehavior<HUDController>.Instance.ResumeMusic();
    }

    private void DismissNegative() {
        if ( onNegative != null ) {
            onNegative();
        }
        control.Dismiss();
    }

    /// <summary>
    /// Does not close the popup itself; the placement is skipped during multiplayer gameplay and
    /// the surrender goes to the HUD controller.
    /// </summary>
    private void QuitPressed() {
        if ( !SingletonMonoBehavior<Multiplayer>.Instance.IsGameplay() )
        {
            SingletonMonoBehavior<PlayHavenHandler>.Instance.ShowPlacement("player_died", false);
        }
        SingletonMonoBehavior<HUDController>.Instance.SurrenderPressed();
    }

    /// <summary>
    /// Three-way choice: spend an owned pack and revive, buy one at once when the currency covers
    /// the price, or fall through to the in-app purchase offer.
    /// </summary>
    private void UsePressed() {
        InventoryManager inventory = profileManager.PlayerProfile.Inventory;
        int healthPackCount = inventory.GetItemCount("Health_Pack_1");
        if ( healthPackCount > 0 ) {
            // The profile is saved before the revive callback runs, so the spent pack stays spent
            // even if the run ends afterwards.
            inventory.RemoveItem("Health_Pack_1");
            profileManager.SaveProfile();
            DismissPositive();
        } else {
            if (profileManager.PlayerProfile.PlayerData.IsEnoughMoney("Health_Pack_1"))
            {
                BuyPressed(null);
            }
            else
            {
                ShowBuyConfirm();
            }
        }
    }

    /// <summary>
    /// From UsePressed the currency check already failed, so the in-app branch is the usual one;
    /// when no suitable purchase exists nothing is shown and the popup stays as it was.
    /// </summary>
    private void ShowBuyConfirm() {
        if (profileManager.PlayerProfile.PlayerData.IsEnoughMoney("Health_Pack_1"))
        {
            ItemData itemData = GameApp.Instance.ItemDataManager.GetItem("Health_Pack_1");
            string confirm = string.Format(Localization.instance.Get("Revive_Confirm"), itemData.BuyPrice.ToString());
            popupsManager.ShowOkCancelPopup(confirm, null, BuyPressed, null);
        }
        else
        {
            ItemData itemData = GameApp.Instance.ItemDataManager.GetItem("Health_Pack_1");
            ItemData iAPItemData = profileManager.GetMinimalSuitableIAPForBuying(itemData);
            if (iAPItemData != null)
            { 
                string iAPconfirm;
                // Multiplayer gameplay gets a different message text, since accepting disconnects
                // the match in BuyHCYes.
                if (SingletonMonoBehavior<Multiplayer>.Instance.IsGameplay())
                {
                    // Buy IAP but disconnect from multiplayer match
                    iAPconfirm = string.Format(Localization.instance.Get("IAP_Revive_Confirm_Multiplayer"), iAPItemData.itemName);
                }
                else
                {
                    iAPconfirm = string.Format(Localization.instance.Get("IAP_Revive_Confirm"), iAPItemData.itemName);
                }
                // The purchase's itemId rides along as the popup's user data and comes back as the
                // iapId argument of BuyHCYes.
                popupsManager.ShowYesNoPopup(iAPconfirm, BuyHCYes, BuyHCNo, iAPItemData.itemId);
            }
        }
    }

    /// <summary>
    /// The unused argument matches the popup callback signature, so this serves both as the OK
    /// handler and as a direct call with null.
    /// </summary>
    private void BuyPressed( object notUsed )
    {
        ItemData iAPItemData = GameApp.Instance.ItemDataManager.GetItem("Health_Pack_1");
    	if (iAPItemData != null)
    	{
    	    GameCurrency itemPrice = iAPItemData.BuyPrice;
    	    if (profileManager.PlayerProfile.PlayerData.IsEnoughMoney(itemPrice))
    	    {
    	        // RemoveItem follows Buy at once, so the purchase goes straight into this revive
    	        // instead of staying in the inventory.
    	        profileManager.Buy("Health_Pack_1");
                InventoryManager inventory = profileManager.PlayerProfile.Inventory;
                inventory.RemoveItem("Health_Pack_1");
                profileManager.SaveProfile();
                string monetizationState = (profileManager.PlayerProfile.IsPayer() ? "PAYERS" : "NONPAYERS");
                // Hard and soft parts are logged separately, each twice (overall and by payer
                // state), as negative amounts; a price of Hard 5, Soft 0 gives two events of -5
                // tagged HC and none tagged SC.
                if (itemPrice.Hard > 0)
                {
                    AnalyticsWrapper.LogEvent(iAPItemData.itemName, "SINK_ALL", "HC", "Revive",
                      profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -itemPrice.Hard);
                    AnalyticsWrapper.LogEvent(iAPItemData.itemName, "SINK", "HC" + "_" + monetizationState, "Revive",
                      profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -itemPrice.Hard);
                }
                if (itemPrice.Soft > 0)
                {
                    AnalyticsWrapper.LogEvent(iAPItemData.itemName, "SINK_ALL", "SC", "Revive",
                      profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -itemPrice.Soft);
                    AnalyticsWrapper.LogEvent(iAPItemData.itemName, "SINK", "SC" + "_" + monetizationState, "Revive",
                      profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -itemPrice.Soft);
                }

            	AnalyticsWrapper.LogEvent("REVIVE_USED", "REVIVE_USED", "PLAYER_REVIVE_USED", string.Empty, SingletonClass<GameSettings>.Instance.GetProgressId(),0);

                DismissPositive();
            }
            else
            {
                // Not enough currency: offer the smallest in-app purchase that covers the price,
                // with the same multiplayer message split as ShowBuyConfirm.
                ItemData iAPItemData2 = profileManager.GetMinimalSuitableIAPForBuying(iAPItemData);
                if (iAPItemData2 != null)
                {
                    string iAPconfirm;
                    if (SingletonMonoBehavior<Multiplayer>.Instance.IsGameplay())
                    {
                        // Buy IAP but disconnect from multiplayer match
                        iAPconfirm = string.Format(Localization.instance.Get("IAP_Buy_Confirm_Multiplayer"), iAPItemData2.itemName);
                    }
                    else
                    {
                        iAPconfirm = string.Format(Localization.instance.Get("IAP_Buy_Confirm"), iAPItemData2.itemName);
                    }
                    popupsManager.ShowYesNoPopup(iAPconfirm, BuyHCYes, BuyHCNo, iAPItemData2.itemId);
                }
            }
        }
    }

    /// <summary>
    /// Runs only after the player accepts the purchase; leaving the multiplayer match comes first
    /// so the match is dropped before the store flow begins.
    /// </summary>
    private void BuyHCYes(object iapId)
	{
        if (SingletonMonoBehavior<Multiplayer>.Instance.IsGameplay())
        {
            // Disconnect from multiplayer session
            SingletonMonoBehavior<Multiplayer>.Instance.DisconnectMultiplayerMatchAndContinueGameplay();
        }

        IAPProgressPanel iapProgressPanel = null;
        // Outside IsBuildAmazon builds a fresh progress panel is spawned under the popup parent,
        // put on the popup layer and queued like any other popup.
        if (!AJavaTools.Properties.IsBuildAmazon())
        {
            GameObject gameObject = (GameObject)Instantiate(iapFlowPrefab);
            ControlStateController scs = gameObject.GetComponent<ControlStateController>();
            gameObject.transform.parent = popupsManager.popupsParent;
            gameObject.transform.localPosition = Vector3.zero;
            NGUITools.SetLayer(gameObject, LayerMask.NameToLayer(popupsManager.popupsLayer));
            popupsManager.ShowPopup(scs);
            iapProgressPanel = gameObject.GetComponent<IAPProgressPanel>();
        }
        else if (IAPProgressPanel.Instance != null)
        {
            iapProgressPanel = IAPProgressPanel.Instance;
        }
        else
        {
            iapProgressPanel = new IAPProgressPanel();
        }

        // IAPFinished receives the outcome; everything after this line only logs the attempt.
        iapProgressPanel.StartIAP((string)iapId, IAPFinished);
	    AnalyticsWrapper.LogEvent("IAP_Revive_Attempted", (string)iapId,string.Empty,string.Empty,string.Empty,profileManager.PlayerProfile.Level.ToString());
        GameApp.Instance.PostFlurryEvent("IAP_Revive_Attempted");
	}

    /// <summary>
    /// Success credits the purchased currency and calls BuyPressed again, so the revive goes
    /// through if the new balance covers it, or another purchase is offered if not. Any other state
    /// leaves the death popup open for another choice.
    /// </summary>
    private void IAPFinished(ICInAppPurchase.TRANSACTION_STATE state, string productID)
    {
        switch(state)
        {
        case ICInAppPurchase.TRANSACTION_STATE.SUCCESS:
            // A successful state with a null product id does nothing at all: no credit, no
            // logging, no retry.
            if ( productID != null ) {
                ItemData iAPItemData = GameApp.Instance.ItemDataManager.GetItem(productID);
                string productPriceString = GameApp.Instance.GetIAPPriceString(productID);
                // Product ids containing ".sub." are logged as purchases but credit no currency
                // here.
                if (!productID.Contains(".sub."))
                {
                  profileManager.PlayerProfile.PlayerData.AddCurrency(iAPItemData.BuyPrice, GWalletTransaction.CREDIT_GC_PURCHASE, productID);
                }
                AnalyticsWrapper.LogEvent("HC_Purchase_Revive_Succeeded", productID, productPriceString, SingletonClass<GameSettings>.Instance.GetProgressFlurryString(),string.Empty,profileManager.PlayerProfile.Level.ToString());
                GameApp.Instance.PostFlurryEvent("HC_Purchase_Revive_Succeeded");

                // Campaign and Tournament get their own event names; every other mode is logged as
                // Arcade.
                if (SingletonClass<GameSettings>.Instance.GameMode == PlanetGameMode.Campaign)
                {
                    AnalyticsWrapper.LogEvent("IAP_Revive_Succeeded", productID, productPriceString, SingletonClass<GameSettings>.Instance.GetProgressFlurryString(),string.Empty,profileManager.PlayerProfile.Level.ToString());
                    GameApp.Instance.PostFlurryEvent("IAP_Revive_Succeeded");
                }
                else if (SingletonClass<GameSettings>.Instance.GameMode == PlanetGameMode.Tournament)
                {
                    AnalyticsWrapper.LogEvent("IAP_Tournament_Revive_Succeeded", productID, productPriceString, SingletonClass<GameSettings>.Instance.GetProgressFlurryString(),string.Empty,profileManager.PlayerProfile.Level.ToString());
                    GameApp.Instance.PostFlurryEvent("IAP_Tournament_Revive_Succeeded");
                }
                else
                {
                    AnalyticsWrapper.LogEvent("IAP_Arcade_Revive_Succeeded", productID, productPriceString, SingletonClass<GameSettings>.Instance.GetProgressFlurryString(),string.Empty,profileManager.PlayerProfile.Level.ToString());
                    GameApp.Instance.PostFlurryEvent("IAP_Arcade_Revive_Succeeded");
                }

                AnalyticsWrapper.LogEvent("IAP_Completed", productID, productPriceString, SingletonClass<GameSettings>.Instance.GetProgressFlurryString(),string.Empty,profileManager.PlayerProfile.Level.ToString());
                GameApp.Instance.PostFlurryEvent("IAP_Completed");
                SingletonMonoBehavior<PlayHavenHandler>.Instance.LogIAPSuccess (productID);
                Zenmetor.MobileAppTracking.MobileAppTracking.TrackAction("iap_purchased", productID, GameApp.Instance.GetIAPPrice(productID), GameApp.Instance.GetIAPCurrencyCode(productID));

                // Only ItemDataIAP items carry itemIAPValue, so statistics and revenue reporting
                // are skipped for other item types.
                ItemDataIAP itemDataIAP = iAPItemData as ItemDataIAP;
                if (itemDataIAP != null)
                {
                    profileManager.PlayerProfile.PlayerStatistics.ReportIAPPurchased(itemDataIAP.itemIAPValue, itemDataIAP.BuyPrice);
                }

                string monetizationState = (profileManager.PlayerProfile.IsPayer() ? "PAYERS" : "NONPAYERS");
                // Mirrors the sink logging in BuyPressed, but with positive amounts tagged IAP as
                // the source.
                if (iAPItemData.BuyPrice.Hard > 0)
                {
                    AnalyticsWrapper.LogEvent("Revive", "SOURCE_ALL", "HC", "IAP",
                      profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), iAPItemData.BuyPrice.Hard);
                    AnalyticsWrapper.LogEvent("Revive", "SOURCE", "HC" + "_" + monetizationState, "IAP",
                      profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), iAPItemData.BuyPrice.Hard);
                }
                if (iAPItemData.BuyPrice.Soft > 0)
                {
                    AnalyticsWrapper.LogEvent("Revive", "SOURCE_ALL", "SC", "IAP",
                      profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), iAPItemData.BuyPrice.Soft);
                    AnalyticsWrapper.LogEvent("Revive", "SOURCE", "SC" + "_" + monetizationState, "IAP",
                      profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), iAPItemData.BuyPrice.Soft);
                }

			    if (itemDataIAP != null)
			    {
                    AStats.Kontagent.RevenueTracking(itemDataIAP.itemIAPValue);
			        AnalyticsWrapper.LogEvent("DEVICE_TRANSACTION", "MONETIZATION_DEVICE", 
                       AppConfig.GetDeviceFamily(), AppConfig.GetDeviceModel(), profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), 
                       itemDataIAP.itemIAPValue);
                    AnalyticsWrapper.LogEvent(iAPItemData.itemName, "IAP_PURCHASED", string.Empty, string.Empty, 
                       profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), itemDataIAP.itemIAPValue);
			    }

                // Retry with the freshly credited balance; this is what finally spends the
                // currency and dismisses the popup.
                BuyPressed(null);

            }
            break;
        case ICInAppPurchase.TRANSACTION_STATE.CANCELLED:
        case ICInAppPurchase.TRANSACTION_STATE.INTERRUPTED:
        // Cancelled, interrupted and unknown states share this path; only a cancellation gets the
        // extra cancellation log.
        default:
            {
                if (state == ICInAppPurchase.TRANSACTION_STATE.CANCELLED)
                {
                    SingletonMonoBehavior<PlayHavenHandler>.Instance.LogIAPCancellation(productID);
                }
                if (!AJavaTools.Properties.IsBuildAmazon())
                {
                    popupsManager.ShowOkPopup(Localization.instance.Get("IAP_Failed"), IAPFailOKPressed);
                }
                // The null-safe id is used for the logged events, while the price lookup and the
                // failure log receive productID as given.
                string productId = productID ?? string.Empty;
                string productPriceString = GameApp.Instance.GetIAPPriceString(productID);
                AnalyticsWrapper.LogEvent("HC_Purchase_Revive_Failed", productId, productPriceString, SingletonClass<GameSettings>.Instance.GetProgressFlurryString(), state.ToString(),
                    profileManager.PlayerProfile.Level.ToString());
                GameApp.Instance.PostFlurryEvent("HC_Purchase_Revive_Failed");

                if (SingletonClass<GameSettings>.Instance.GameMode == PlanetGameMode.Campaign)
                {
                    AnalyticsWrapper.LogEvent("IAP_Revive_Failed", productId, productPriceString, SingletonClass<GameSettings>.Instance.GetProgressFlurryString(), state.ToString(),
                      profileManager.PlayerProfile.Level.ToString());
                    GameApp.Instance.PostFlurryEvent("IAP_Revive_Failed");
                }
                else if (SingletonClass<GameSettings>.Instance.GameMode == PlanetGameMode.Tournament)
                {
                    AnalyticsWrapper.LogEvent("IAP_Tournament_Revive_Failed", productId, productPriceString, SingletonClass<GameSettings>.Instance.GetProgressFlurryString(), state.ToString(),
                        profileManager.PlayerProfile.Level.ToString());
                    GameApp.Instance.PostFlurryEvent("IAP_Tournament_Revive_Failed");
                }
                else
                {
                    AnalyticsWrapper.LogEvent("IAP_Arcade_Revive_Failed", productId, productPriceString, SingletonClass<GameSettings>.Instance.GetProgressFlurryString(), state.ToString(),
                      profileManager.PlayerProfile.Level.ToString());
                    GameApp.Instance.PostFlurryEvent("IAP_Arcade_Revive_Failed");
                }

                SingletonMonoBehavior<PlayHavenHandler>.Instance.LogIAPFailure(productID);
            } break;
        }
    }

    private void IAPFailOKPressed(object notUsed) 
	{
	}

    private void BuyHCNo(object iapId)
	{
	}

    /// <summary>
    /// The controller is looked up here rather than in Awake or Init, so Update and the dismiss
    /// methods depend on Start having run.
    /// </summary>
    void Start () 
	{
        control = GetComponent<ControlStateController>();
		ItemData iAPItemData = GameApp.Instance.ItemDataManager.GetItem("Health_Pack_1");
        if (reviveButtonLabel != null)
        {
            reviveButtonLabel.text = string.Format(Localization.instance.Get("Revive_Confirm"), iAPItemData.BuyPrice.ToString());
        }
	}
	
	void Update() 
	{
        // Dismissed() stops the countdown once the popup closes, so DismissNegative fires only
        // once on timeout.
        if (useReviveTimer && !control.Dismissed())
        {
            // The cast truncates, so 3.7 seconds left shows "3", and just after the deadline it
            // shows "0" before the dismissal.
            int displayNumber = (int)(reviveTimer - Time.realtimeSinceStartup);
            reviveTimerLabel.text = displayNumber.ToString();

            if (reviveTimer < Time.realtimeSinceStartup)
            {
                DismissNegative();
            }
        }

        // Refreshed every frame so the label follows balance changes from purchases without any
        // explicit notification.
        RefreshCurrency();

        // Ignored while other popups are queued, so the back key quits from here only when this
        // popup is the sole one on screen.
        if (GameApp.IsBackKeyPressed(null) && popupsManager.IsEmpty())
        {
            QuitPressed();
        }
    }

	public void RefreshCurrency()
	{
		if (hcLabel != null)
		{
			hcLabel.text = profileManager.PlayerProfile.PlayerData.GetHardCurrency().ToString();
		}
	}
}
