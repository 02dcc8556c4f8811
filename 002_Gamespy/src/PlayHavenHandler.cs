/*
 * Connects the game to the PlayHaven SDK. Initialize subscribes the dismiss, error and
 * purchase-initiated callbacks once, and Destroy removes them. The Initialized property gates
 * every SDK call. ShowPlacement opens a placement only when ads are allowed and no purchase is
 * running, and the dismiss or error callback marks it closed again. A purchase started by the SDK
 * is only stored as a product id until ServicePendingIAP is called with a popup manager. That call
 * shows a progress panel and starts the purchase, and IAPComplete then credits currency, logs
 * analytics and reports the outcome back to the SDK.
 */
using System;
using static AJavaTools;

public class PlayHavenHandler : SingletonMonoBehavior<PlayHavenHandler>
{
	public static byte instantiateOnAccess;
	static readonly string IAPProgressUIPrefab = "IAPProgressPanel";
	
	bool initialized = false;
	public bool Initialized
	{ 
	    get
	    {
	        // All three conditions must hold, so turning PlayHaven off in AppConfig disables every
	        // gated call even after Initialize has run.
	        return AppConfig.IsPlayHavenEnabled && initialized && !appTerminated;
	    }
	}
	
	bool showOnResumePlacement = false;
	public bool ShowOnResumePlacement
	{
	    get
	    {
			return showOnResumePlacement;
	    }
	    set
	    {
			// Setting true has an effect only while initialized, so the flag cannot be armed
			// before the SDK is set up; ShowPlacement clears it once a request starts.
			showOnResumePlacement = Initialized && value;
	    }
	}
	
	bool placementOpen = false;
	public bool PlacementOpen
	{
	    get
	    {
	        return placementOpen;
	    }
	}
	
	bool VGPIAPInProgress = false;
	
	/// <summary>
	/// Product id received by PurchaseInitiatedHandler and waiting for ServicePendingIAP; null or
	/// empty means nothing is pending, and ServicePendingIAP resets it to empty once it has been
	/// taken.
	/// </summary>
	string VGPProductId = null;
	public bool PendingIAPRequest
	{
		get
		{
			return VGPProductId != null && VGPProductId.Length > 0;
		}
	}
	
	public bool IAPInProgress
	{
		get
		{
			return VGPIAPInProgress;
		}
	}
	
	PopupsQueueManager popupManager = null;
	UnityEngine.GameObject iapProgressPanel = null;
	
	void Awake()
	{
		// Only when InitInstance returns true is the handler kept across scene loads.
		if (InitInstance())
			UnityEngine.Object.DontDestroyOnLoad(this);
	}
	
	public void Destroy()
	{
	    if (Initialized)
	    {
			PlayHavenInterface.OnDismiss    -= DismissHandler;
	        PlayHavenInterface.OnError      -= ErrorHandler;
	        PlayHavenInterface.OnPurchaseInitiated  -= PurchaseInitiatedHandler;
	        
	        PlayHavenInterface.Destroy();
	        // Clearing the field lets a later Restore or Initialize subscribe the callbacks again.
	        initialized = false;
	    }
	}
	
	public void Restore()
	{
		Initialize();
	}
	
	public void Initialize()
	{
	    // Checking the field keeps the callbacks from being added twice, since each extra += would
	    // make a handler run one more time per event.
	    if (!initialized && AppConfig.IsPlayHavenEnabled)
	    {
		    PlayHavenInterface.Init(AppConfig.GetPlayHavenAppToken(), AppConfig.GetPlayHavenSecretCode());
		    
		    PlayHavenInterface.OnDismiss    += DismissHandler;
		    PlayHavenInterface.OnError      += ErrorHandler;
		    PlayHavenInterface.OnPurchaseInitiated  += PurchaseInitiatedHandler;
		    
		    initialized = true;
	    }
	}
	
	public bool ShowPlacement( string placementName, bool showOverlayImmediately )
	{
	    if (Initialized)
	    {
			// When ads are not allowed, nothing is requested and placementOpen keeps its value.
			if (GameApp.Instance.GServeManager.OkToShowAds() == false)
	        {
				return false;
	        }

			// No placement is requested while a purchase started by ServicePendingIAP is running,
			// so content does not open over the progress panel.
			if (IAPInProgress == false)
	        {
	            PlayHavenInterface.StartPublisherContentRequest( placementName, showOverlayImmediately );
	            showOnResumePlacement = false;
	            placementOpen = true;
	            return true;
	        }
	    }
	    return false;
	}

	public void CancelContentRequest()
	{
	    if (Initialized)
	    {
	        PlayHavenInterface.CancelCurrentContentRequest();
	        placementOpen = false;
	    }
	}
		
	public void LogIAPSuccess(string productId)
	{
	    if (Initialized)
	    {
	        PlayHavenInterface.SendIapTrackingRequest(productId, PlayHaven.PurchaseResolution.SUCCESSFUL );
	    }
	}
	
	public void LogIAPFailure(string productId)
	{
	    if (Initialized)
	    {
	        PlayHavenInterface.SendIapTrackingRequest(productId, PlayHaven.PurchaseResolution.FAILED );
	    }
	}
	
	public void LogIAPCancellation (string productId)
	{
	    if (Initialized)
	    {
	        PlayHavenInterface.SendIapTrackingRequest(productId, PlayHaven.PurchaseResolution.CANCELED );
	    }
	}
	
	#region Delegate Handlers
	
	void DismissHandler(string placement)
	{
		// A dismissal and an error both end the placement, so PlacementOpen becomes false in
		// either case.
		placementOpen = false;
	}
	
	void ErrorHandler(string placement, string errorDescription)
	{
		placementOpen = false;
	}
	
	void PurchaseInitiatedHandler(string productId)
	{
	    // Empty ids are ignored, and a new id replaces any that is still waiting.
	    if (Initialized && productId != null && productId.Length > 0)
	    {
			VGPProductId = productId;
		}
	}
	
	#endregion

	public void ServicePendingIAP(PopupsQueueManager popupMgr)
	{		
		// Does nothing when no id is pending or no popup manager is given; the manager is kept for
		// IAPComplete's failure popup.
		if (VGPProductId != null && VGPProductId.Length > 0 && popupMgr != null)
		{
			popupManager = popupMgr;
			IAPProgressPanel iapProgressPanelScript = null;
			// Outside the IsBuildAmazon build, the panel prefab is loaded and instantiated, placed
			// at the origin under popupsParent on the popups layer, and shown through the popup
			// manager; if the prefab fails to load, the script stays null.
			if (AJavaTools.Properties.IsBuildAmazon() == false)
			{
				UnityEngine.GameObject iapProgressPanelPrefab = (UnityEngine.GameObject)Loader.Instance.LoadObject(IAPProgressUIPrefab);
				if (iapProgressPanelPrefab != null)
				{
					iapProgressPanel = (UnityEngine.GameObject)Loader.Instance.InstantiateObject(iapProgressPanelPrefab);
				}
				if (iapProgressPanel != null)
				{
					ControlStateController controlStateControler = iapProgressPanel.GetComponent<ControlStateController>();
					
					iapProgressPanel.transform.parent = popupManager.popupsParent;
					iapProgressPanel.transform.localPosition = UnityEngine.Vector3.zero;
					iapProgressPanel.gameObject.layer = UnityEngine.LayerMask.NameToLayer(popupMgr.popupsLayer);
					popupManager.ShowPopup( controlStateControler );
					iapProgressPanelScript = iapProgressPanel.GetComponent<IAPProgressPanel>();
				}
			}
			else  // amazon mode
			{
				// Here no prefab is loaded: an existing panel instance is reused, and a new one is
				// created only when none exists.
				if (IAPProgressPanel.Instance != null)
				{  // already instantiated
					iapProgressPanelScript = IAPProgressPanel.Instance;				
				}
				else
				{
					iapProgressPanelScript = new IAPProgressPanel();
				}
			}
			
			if (iapProgressPanelScript != null)
			{
				// IAPComplete is passed as the callback, so the panel reports the transaction
				// result back to this handler.
				iapProgressPanelScript.StartIAP( VGPProductId, IAPComplete );
				VGPIAPInProgress = true;
			}
			// The pending id is cleared even when no panel script was found, so a failed setup
			// drops the request instead of retrying it.
			VGPProductId = string.Empty;
		}
	}

	void IAPComplete( ICInAppPurchase.TRANSACTION_STATE state, string productId )
	{
		switch( state )
		{
		case ICInAppPurchase.TRANSACTION_STATE.SUCCESS:
			if (productId != null)
			{
				// Ids that do not resolve to an ItemDataIAP produce no credit, no SDK resolution
				// and no analytics.
				ItemDataIAP si = GameApp.Instance.ItemDataManager.GetItem(productId) as ItemDataIAP;
				if (si != null)
				{
					ProfileManager pm = GameApp.Instance.ProfileManager;
	                GameCurrency cost = si.BuyPrice;
	                pm.PlayerProfile.PlayerData.AddCurrency( cost, GWalletTransaction.CREDIT_GC_PURCHASE, productId );
	                if(Initialized)
	                {
	                    PlayHavenInterface.SendVgpResolutionRequest( PlayHaven.PurchaseResolution.COMPLETED );
	                }
				Zenmetor.MobileAppTracking.MobileAppTracking.TrackAction("iap_purchased", productId, GameApp.Instance.GetIAPPrice(productId), GameApp.Instance.GetIAPCurrencyCode(productId));
	                pm.PlayerProfile.PlayerStatistics.ReportIAPPurchased( si.itemIAPValue, si.BuyPrice );
	                AStats.Kontagent.RevenueTracking(si.itemIAPValue);
	                AnalyticsWrapper.LogEvent("DEVICE_TRANSACTION", "MONETIZATION_DEVICE", AppConfig.GetDeviceFamily(), AppConfig.GetDeviceModel(), pm.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), si.itemIAPValue);
	                AnalyticsWrapper.LogEvent(si.itemName, "IAP_PURCHASED", String.Empty, String.Empty, pm.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), si.itemIAPValue);
					// The payer label is added to the source events; for example, a cost with Hard
					// 50 and Soft 0 logs only the two HC events, with the value 50.
					string sPayer = pm.PlayerProfile.IsPayer() ? "PAYERS" : "NONPAYERS";
					if(cost.Hard > 0)
					{
						AnalyticsWrapper.LogEvent(si.itemName, "SOURCE_ALL", "HC", "PLAYHAVEN", pm.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), cost.Hard);
						AnalyticsWrapper.LogEvent(si.itemName, "SOURCE", "HC_" + sPayer, "PLAYHAVEN", pm.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), cost.Hard);
					}
					if(cost.Soft > 0)
					{ 
						AnalyticsWrapper.LogEvent(si.itemName, "SOURCE_ALL", "SC", "PLAYHAVEN", pm.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), cost.Soft);
						AnalyticsWrapper.LogEvent(si.itemName, "SOURCE", "SC_" + sPayer, "PLAYHAVEN", pm.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), cost.Soft);
					}
				}
			}
			break;
		case ICInAppPurchase.TRANSACTION_STATE.CANCELLED:
            if(Initialized)
            {
                PlayHavenInterface.SendVgpResolutionRequest( PlayHaven.PurchaseResolution.USER_CANCELED );
            }
			break;
		
		// Interrupted and any unlisted state take the failure path and report FAILED to the SDK.
		case ICInAppPurchase.TRANSACTION_STATE.INTERRUPTED:
		default:
			// The popup appears only when ServicePendingIAP stored a manager and the build is not
			// IsBuildAmazon.
			if (popupManager != null && AJavaTools.Properties.IsBuildAmazon() == false) // amazon blocks native ui atm
			{
				popupManager.ShowOkPopup(Localization.instance.Get("IAP_Failed"), null);
			}
            if(Initialized)
            {
                PlayHavenInterface.SendVgpResolutionRequest( PlayHaven.PurchaseResolution.FAILED );
            }
			break;
		}
		// Reset for every state, so ShowPlacement can open placements again after any outcome.
		iapProgressPanel = null;
		VGPIAPInProgress = false;
	}
}
