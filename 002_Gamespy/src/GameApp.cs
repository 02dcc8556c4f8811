/*
 * GameApp is a single persistent MonoBehaviour that starts the game and routes its app-wide
 * events. Awake initializes the native plugins, analytics, ads, notifications and the purchase
 * plugin. It then builds the data, server, profile, friend-list, rating, specials, localization
 * and achievement managers in dependency order and picks a language. Start opens the analytics
 * session and moves on from the startup scene. Update runs the friend-reload retry timer and adds
 * up real elapsed time. Pause, quit and purchase-plugin events are passed to analytics, ads, the
 * server manager and the player's currency, and static helpers translate store product IDs, search
 * transform trees and persist the notification setting.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class GameApp : MonoBehaviour
{
	public static readonly bool debugStatusBarEnabled = true;
	
	public static Hashtable iapPrices = new Hashtable();
	public static Hashtable iapValues = new Hashtable();
	
	/// <summary>
	/// Keys for hc_3 and sc_2 use the ".2" form that ChangeIapId and UnResumeIapId produce, not the
	/// plain form ResumeIapId returns.
	/// </summary>
	public Dictionary<string, string> defaultTStoreIAPPrices = new Dictionary<string, string>()
	{
		{ "com.zenmetor.gb2.hc_1", "5900" },
		{ "com.zenmetor.gb2.hc_2", "11700" },
		{ "com.zenmetor.gb2.hc_3.2", "23400" },
		{ "com.zenmetor.gb2.hc_4", "35100" },
		{ "com.zenmetor.gb2.hc_5", "58500" },
		{ "com.zenmetor.gb2.hc_6", "116900" },
		{ "com.zenmetor.gb2.sc_1", "5900" },
		{ "com.zenmetor.gb2.sc_2.2", "11700" },
		{ "com.zenmetor.gb2.sc_3", "23400" },
		{ "com.zenmetor.gb2.sc_4", "35100" },
		{ "com.zenmetor.gb2.sc_5", "58500" },
		{ "com.zenmetor.gb2.sc_6", "116900" },
	};

	/// <summary>
	/// Read from android.os.Build$VERSION.SDK_INT in Awake, or 0 when that lookup throws;
	/// IsChordEnabled compares against it.
	/// </summary>
	private long osVersion;

    private DebugStatusBar debugStatusBar = null;
    private DebugStatusBar flurryEventLog = null;

	public GameObject itemDataManagerPrefab = null;
	private ItemDataManager itemDataManager = null;
	public ItemDataManager ItemDataManager {
		get { return itemDataManager; }
	}
	public GameObject specialsManagerPrefab = null;
	private SpecialsManager specialsManager = null;
	/// <summary>
	/// Unlike the other managers this one has a setter, and OnSpecialsLoadComplete also replaces it
	/// with a bundle-loaded copy.
	/// </summary>
	public SpecialsManager SpecialsManager {
		get { return specialsManager; }
		set { specialsManager = value; }
	}
	private GServeManager gserveManager = null;
	public GServeManager GServeManager {
		get { return gserveManager; }
	}
    private ProfileManager profileManager = null;
    public ProfileManager ProfileManager {
		get { return profileManager; }
	}
	private BroListManager broListManager = null;
	public BroListManager BroListManager {
		get { return broListManager; }
	}
	public GameObject defaultBroListPrefab = null;
	private RateGameManager rateGameManager = null;
	public RateGameManager RateGameManager {
		get { return rateGameManager; }
	}
	public GameObject achievementManagerPrefab = null;
	private AchievementManager achievementManager = null;
	public AchievementManager AchievementManager {
		get { return achievementManager; }
	}

	/// <summary>
	/// GetIAPCurrencyCode and GetIAPPrice return their fallback values while this is false instead
	/// of walking productList.
	/// </summary>
	private bool productsInitialized = false;
	public bool ProductsInitialized {
		get { return productsInitialized; }
	}
	/// <summary>
	/// Set by Reboot to block a second reboot and cleared by OnLevelWasLoaded, which then loads
	/// Init_Scene.
	/// </summary>
	private bool isRebooting = false;
	private CInAppPurchaseProduct[] productList = null;
	
	public GameObject localizationManagerPrefab = null;
        	
    public UIFont[] localizedFonts = null;
    
	private Localization localizationManager = null;
    
    /// <summary>
    /// The first GameApp to run Awake claims this; any later one destroys its own GameObject.
    /// </summary>
    private static GameApp instance = null;
	public static GameApp Instance {
		get { return instance; }
	}

    private static readonly string SuspendTimePrefsKey = "suspendTime";
    /// <summary>
    /// Seconds since the stored bundle update time before CheckForContentUpdates requests a
    /// refresh; 3600 is one hour.
    /// </summary>
    private static readonly float ContentUpdateCheckTime = 3600.0f;

	/// <summary>
	/// Created lazily and shared by ShowNativeInputDialog and GetDeviceEmail.
	/// </summary>
	private static AndroidJavaClass m_gserveUtil = null;
	/// <summary>
	/// Static cache filled by GetDeviceEmail; it is recomputed only while it is null or empty.
	/// </summary>
	private static string deviceEmail = null;
	
	/// <summary>
	/// Retry state for ReloadGameCenterFriends: the interval, the countdown, the attempts left, and
	/// the friend count captured when retries began.
	/// </summary>
	private float reloadGameCenterFriendsTime = 0;
	private float reloadGameCenterFriendsTimer = 0;
	private float reloadGameCenterFriendsNumAttempts = 0;
	private int reloadGameCenterFriendCount = 0;	
	
	private float sessionStartEventTimer = 0f;

	/// <summary>
	/// Built from realtimeSinceStartup, so it keeps advancing while Time.timeScale is 0, for
	/// example during a non-immediate Reboot.
	/// </summary>
	public float GameTimeSec 
	{
		get { return gameTimeSec; }
		set { gameTimeSec = value; }
	}
	
	private float gameTimeSec = 0;
	private float oldRealTimeSec = 0;

    void Awake()
    {
		// Sampled before the singleton check so the first Update adds only the time since Awake,
		// not the time since app start.
		oldRealTimeSec = Time.realtimeSinceStartup;
		
        if (instance == null)
        {
            instance = this;
            // Because this object outlives scene loads, Start never runs again after Reboot loads
            // Startup_Scene; OnLevelWasLoaded makes the jump to Init_Scene instead.
            DontDestroyOnLoad(gameObject);

            Screen.sleepTimeout = GeneralConfig.ScreenSleepTimeout;

			AJavaTools.Init(gameObject);
			AJavaTools.Util.VerifySignature();
			
            AStats.Init();
			AStats.MobileAppTracking.Init();
			AAds.Init((GameObject)null);
			if (AJavaTools.Properties.IsBuildAmazon())
				AAds.Amazon.Init("600x90");
            ANotificationManager.Init(string.Empty);
            // ToggleNotification stores bool.ToString(), which is "True" or "False", so the
            // comparison ignores case to accept "True".
            if (PlayerPrefs.HasKey("GB2ANM"))
                ANotificationManager.SetEnabled(string.Compare(PlayerPrefs.GetString("GB2ANM"), "true", true) == 0);
			// These handlers are removed again in OnApplicationQuit before the plugin is
			// destroyed.
			Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.Init(gameObject);
			Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.PurchasePending += HandlePurchasePending;
			Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.PurchaseFailed += HandlePurchaseFailed;
			Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.PurchaseCancelled += HandlePurchaseCancelled;
			GWalletHelper.Init(gameObject);
			
        	// Only Amazon builds register the player-name callback; Update requests the name once
        	// on its first frame.
        	if (AJavaTools.Properties.IsBuildAmazon())
        	{
        		Zenmetor.Plugins.ASocial.Amazon.Init(Zenmetor.Plugins.ASocial.Amazon.GameCircleFeatures.All);
				Zenmetor.Plugins.ASocial.Amazon.QueryPlayerNameHandler += AmazonPlayerNameCallback;
        		amazonPlayerNameInited = false;
				amazonPlayerName = String.Empty;
			}
			
			ResetInviteData();
			
			// Reads the SDK level through raw JNI; any failure leaves osVersion at 0, which turns
			// IsChordEnabled off.
			try
			{
				IntPtr build = AndroidJNI.FindClass("android.os.Build$VERSION");
				IntPtr SDK_INT = AndroidJNI.GetStaticFieldID(build, "SDK_INT", "I");
				osVersion = AndroidJNI.GetStaticIntField(build, SDK_INT);
			}
			catch(Exception)
			{
				osVersion = 0;
			}

			// The item data manager must exist first because ProfileManager takes it in its
			// constructor.
			GameObject itemDataManagerObject = Loader.Instance.InstantiateObject(itemDataManagerPrefab) as GameObject;
			itemDataManager = itemDataManagerObject.GetComponent<ItemDataManager>();
              
			Multiplayer multiplayer = Multiplayer.Instance;

			// Order matters: BroListManager needs GServeManager, ProfileManager needs all three,
			// and the back-reference is set after construction because the two depend on each
			// other.
			gserveManager = GServeManager.CreateInstance();
			broListManager = new BroListManager(gserveManager);
            
			profileManager = new ProfileManager(itemDataManager, gserveManager, broListManager);
			
			broListManager.SetProfileManager(profileManager);

			rateGameManager = new RateGameManager(profileManager);

            // This prefab copy is the default; LoadSpecials may later replace it with one from the
            // Special bundle.
            GameObject specialsManagerObject = Loader.Instance.InstantiateObject(specialsManagerPrefab) as GameObject;
			specialsManager = specialsManagerObject.GetComponent<SpecialsManager>();

            GameObject localizationObject = Loader.Instance.InstantiateObject(localizationManagerPrefab) as GameObject;
            localizationManager = localizationObject.GetComponent<Localization>();

            GameObject achievementObject = Loader.Instance.InstantiateObject(achievementManagerPrefab) as GameObject;
			achievementManager = achievementObject.GetComponent<AchievementManager>();
            achievementManager.SyncOfflineAchievements();

            // Must come after the localization manager is created, because SelectLanguage writes
            // its startingLanguage.
            SelectLanguage();

			productList = null;
			productsInitialized = false;
			
			PlayHavenHandler.Instance.Initialize();
        }
        else
        {
            // A duplicate skips all initialization; its OnDestroy still runs, but removing a
            // handler it never added from a C# event does nothing.
            DestroyObject(gameObject);
        }
    }

    void OnEnable()
    {
    }    

    /// <summary>
    /// Undoes the Amazon subscription made in Awake.
    /// </summary>
    void OnDestroy()
    {
		if (AJavaTools.Properties.IsBuildAmazon())
			Zenmetor.Plugins.ASocial.Amazon.QueryPlayerNameHandler -= AmazonPlayerNameCallback;
    }    

    void Start()
    {
        CFlurry.SetDebugLogEnabled(false);
        CFlurry.StartSession(AppConfig.GetFlurryAppKey());
		
		AJavaTools.Util.LogEventOBB();
		AJavaTools.Util.LogEventDataRestored();

        AAds.Tapjoy.Init(name, "640x100");

        AAds.PlayHaven.Init(name);
		
        AAds.ChartBoost.Init();
		
		// First launch goes Startup_Scene to Init_Scene here; after a reboot OnLevelWasLoaded does
		// the same jump.
		if(Application.loadedLevelName == "Startup_Scene")
		{
			Application.LoadLevel("Init_Scene");
		}
    }

	void Update()
	{
		// The flag is set before the request, so the name is asked for only once per instance; the
		// answer arrives in AmazonPlayerNameCallback.
		if(!amazonPlayerNameInited && AJavaTools.Properties.IsBuildAmazon())
		{
			amazonPlayerNameInited = true;
			Zenmetor.Plugins.ASocial.Amazon.GetPlayerName();
		}
		
		// When the countdown expires, friends are reloaded again only if the count has not grown
		// past the baseline and more than one attempt remains. Example: ReloadGameCenterFriends(2,
		// 3) with 5 friends reloads after 2 s (attempts 2) and again after 4 s (attempts 1), then
		// stops. If the count rises above 5, the timer stays at or below 0 and retries end.
		if(reloadGameCenterFriendsTimer > 0)
		{
			reloadGameCenterFriendsTimer -= Time.deltaTime;
			
			if(reloadGameCenterFriendsTimer <= 0)
			{
				int numGameCenterBros = this.broListManager != null ? this.broListManager.NumGameCenterBros : 0;			
				
				if(numGameCenterBros <= reloadGameCenterFriendCount && reloadGameCenterFriendsNumAttempts > 1)
				{
					gserveManager.ReloadGameCenterFriends();
					reloadGameCenterFriendsTimer = reloadGameCenterFriendsTime;
					reloadGameCenterFriendsNumAttempts--;
				}
			}
		}
		
		// Adds the real time since the last frame regardless of timeScale; both values are sampled
		// from the same clock so no time is lost between frames.
		gameTimeSec += Time.realtimeSinceStartup - oldRealTimeSec;
		oldRealTimeSec = Time.realtimeSinceStartup;
	}

    // This function called when the application pauses and comes back only on mobile platforms  
    void OnApplicationPause(bool pause)
    {

        // On resume: restart the session, poll ad points, flag a bundle refresh if due, arm the
        // resume placement, clear all notifications and check pending friend requests.
        if (pause == false)
		{
            CFlurry.StartSession(string.Empty);
            
			AAds.Tapjoy.GetPoints();
	        CheckForContentUpdates();
	        PlayHavenHandler.Instance.ShowOnResumePlacement = true;
			
	        ANotificationManager.ClearActiveNotifications();
	        ANotificationManager.ClearScheduledNotifications();
			
			CheckGamespyPendingRequest();
        }
		else
		{
			// Background: the analytics session stops, and Amazon builds sync before a possible
			// process kill.
			CFlurry.StopSession();
			if (AJavaTools.Properties.IsBuildAmazon())
				Zenmetor.Plugins.ASocial.Amazon.SyncOnExit();
		}
		
        // The progress panel is told about both pause and resume.
        if (IAPProgressPanel.Instance)
		{
            IAPProgressPanel.Instance.ApplicationPuase(pause);
		}

		if(gserveManager != null)
			gserveManager.HandleApplicationPause(pause);
    }
	
	void OnApplicationFocus(bool focus)
	{
	}

    void OnApplicationQuit()
    {
        // profileManager is set only on the live singleton, so quit analytics are logged once and
        // never by a destroyed duplicate.
        if (profileManager != null)
        {
	       AnalyticsWrapper.LogEvent("App_Quit", string.Empty, WELBELIX.GetClientVersion(), Time.realtimeSinceStartup.ToString(), string.Empty, profileManager.PlayerProfile.Level.ToString());
	       PostFlurryEvent("App_Quit");
		   
		   AnalyticsWrapper.LogEvent("Session_Stop", string.Empty, WELBELIX.GetClientVersion(), string.Empty, Time.realtimeSinceStartup.ToString(), profileManager.PlayerProfile.Level.ToString());
		   PostFlurryEvent("Session_Stop");
		}
		
        CFlurry.StopSession();

        // Remove delegates to avoid crashes at Unity shutdown:
        Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.PurchasePending -= HandlePurchasePending;
        Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.PurchaseFailed -= HandlePurchaseFailed;
        Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.PurchaseCancelled -= HandlePurchaseCancelled;

		// Called only after the three handlers above are removed.
		Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.Destroy();
		
		if (AJavaTools.Properties.IsBuildAmazon())
			Zenmetor.Plugins.ASocial.Amazon.SyncOnExit();

		gserveManager.HandleApplicationQuit();
    }

    /// <summary>
    /// Handles the scene load that Reboot started, sending the game on to Init_Scene.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        if (isRebooting)
        {
            isRebooting = false;
			Application.LoadLevel("Init_Scene");
        }
    }

    /// <summary>
    /// Maps the system language to the two-letter folder and asset code used for localization and
    /// fonts; any language not listed falls back to "en".
    /// </summary>
    void SelectLanguage()
    {

        string currentLanguage = "en";

		switch (Application.systemLanguage) 
		{
	        case SystemLanguage.Chinese:
				// Chinese is split by device locale: exactly "zhtw" selects "ct", any other value
				// selects "ch".
				string deviceLocale = AJavaTools.DeviceInfo.GetDeviceLocale();
	            if (deviceLocale == "zhtw")
				{
					currentLanguage = "ct";
				}
				else
				{
					currentLanguage = "ch";
				}
	            break;
	        case SystemLanguage.French:
	            currentLanguage = "fr";
	            break;
	        case SystemLanguage.German:
	            currentLanguage = "ge";
	            break;
	        case SystemLanguage.Italian:
	            currentLanguage = "it";
	            break;
	        case SystemLanguage.Japanese:
	            currentLanguage = "ja";
	            break;
	        case SystemLanguage.Korean:
	            currentLanguage = "ko";
	            break;
	        case SystemLanguage.Portuguese:
	            currentLanguage = "po";
	            break;
	        case SystemLanguage.Russian:
	            currentLanguage = "ru";
	            break;
	        case SystemLanguage.Spanish:
	            currentLanguage = "sp";
	            break;
	        default:
	            currentLanguage = "en";
	            break;
        }

        localizationManager.startingLanguage = currentLanguage;

        // Example: for "fr" the path is "Fonts/fr/FR_"; a font named "Main_EN" keeps "Main" (text
        // before the first underscore) and loads "Fonts/fr/FR_Main". A name with no underscore is
        // used whole.
        string path = "Fonts/" + currentLanguage + "/" + currentLanguage.ToUpper() + "_";
        
        foreach (UIFont font in localizedFonts)
        {
            int index = font.name.IndexOf("_");
            
            string fontName = index != -1 ? font.name.Substring(0, index) : font.name;

            GameObject localizedFontObject = Loader.Instance.LoadObject(path + fontName) as GameObject;

            UIFont replacementFont = localizedFontObject != null ? localizedFontObject.GetComponent<UIFont>() : null;

            // When the localized asset is missing, the font's existing replacement is left as it
            // was.
            if (replacementFont != null)
            {
                font.replacement = replacementFont;
            }
        }
    }

    public void PostDebugStatus(string text)
    {
    }

    public void PostFlurryEvent(string text)
    {
    }

    public void PostKontagentEvent(string name, string text1, string text2, string text3)
    {
    }

    public void PostToDebugStatus(string text)
    {
    }        

	/// <summary>
	/// Resets the managers, audio and ad requests, then goes back to Startup_Scene. Immediate mode
	/// loads that scene at once; otherwise timeScale is set to 0 to freeze gameplay while
	/// GameSettings loads it. Calls made while a reboot is already running are ignored.
	/// </summary>
	public void Reboot(bool immediate)
    {
        if (!isRebooting)
        {
            PostDebugStatus("Reboot");

            isRebooting = true;
            // Restores normal time first, so systems reset below are not left frozen by a pause.
            Time.timeScale = 1.0f;
            AvatarConflictScreen.isOpen = false;

            broListManager.HandleReboot();
            gserveManager.HandleReboot();
            profileManager.HandleReboot();
            AudioPlayer.Instance.Clear();
            AudioPlayer.Instance.StopMusicClip();
            PlayHavenHandler.Instance.CancelContentRequest();

            if (immediate)
            {
				Application.LoadLevel("Startup_Scene");
            }
            else
            {
                Time.timeScale = 0.0f;
                GameSettings.Instance.LoadMenuScene("Startup_Scene");
            }
        }
    }
	
   /// <summary>
   /// Returns null until productList is filled; Awake resets it to null.
   /// </summary>
   public CInAppPurchaseProduct[] GetAvailableProducts()
   {
	  return productList;
   }

	/// <summary>
	/// Prices come from the item catalogue, not the store: first the Android IAP lookup, then a
	/// linear search of the "IAPS" category by itemId, and "N/A" if neither finds the ID.
	/// </summary>
	public string GetIAPPriceString(string productID)
	{
		ItemData product = itemDataManager.GetAndroidIap(productID);
		if(product != null)
			return product.buyPrice.ToString();

		List<ItemData> IAPs = itemDataManager.GetCategoryItems("IAPS");

		for(int i = 0; i < IAPs.Count; i++)
		{
			if(IAPs[i].itemId == productID)
			{
				return IAPs[i].buyPrice.ToString();
			}
		}

		return "N/A";
	}

    /// <summary>
    /// Returns the store's currency code, or "N/A" when products are not initialized or the ID is
    /// not in the list.
    /// </summary>
    public string GetIAPCurrencyCode(string productID)
    {
        if (!Instance.ProductsInitialized)
        {
            return "N/A";
        }

        foreach (CInAppPurchaseProduct product in productList)
        {
            if (product.GetProductIdentifier() == productID)
            {
                return product.GetCurrencyCode();
            }
        }

        return "N/A";
    }
	
	/// <summary>
	/// Returns the store price narrowed from GetPrice to float, or 0 when products are not
	/// initialized or the ID is not found.
	/// </summary>
	public float GetIAPPrice(string productID)
	{
		if(!Instance.ProductsInitialized)
		{
			return 0.0f;
		}

		foreach(CInAppPurchaseProduct product in productList)
		{
			if (product.GetProductIdentifier() == productID)
			{
				return (float)product.GetPrice();
			}
		}
		return 0.0f;
	}

	/// <summary>
	/// Checks only the catalogue's "IAPS" category; the store product list is not consulted.
	/// </summary>
	public bool ProductIsAvailable(string productID)
	{
		List<ItemData> IAPs = itemDataManager.GetCategoryItems("IAPS");
		
		for(int i = 0; i < IAPs.Count; i++)
		{
			if(IAPs[i].itemId == productID)
			{
				return true;
			}
		}
		return false;
	}

    /// <summary>
    /// Example: with a stored update time of 1000 and cheats on, a refresh is requested once
    /// realtimeSinceStartup passes 1120; with no stored key PlayerPrefs returns 0, so it is
    /// requested after the first 120 s (or hour).
    /// </summary>
    private void CheckForContentUpdates()
    {
        if (AppConfigData.CheatsEnabled)
        {
            Loader.Instance.BundleRefreshRequested = Time.realtimeSinceStartup > PlayerPrefs.GetFloat(Loader.BundleUpdateTimePrefsKey) + 120.0f;    // Every 2 min
        }
        else
        {
            Loader.Instance.BundleRefreshRequested = Time.realtimeSinceStartup > PlayerPrefs.GetFloat(Loader.BundleUpdateTimePrefsKey) + ContentUpdateCheckTime;
        }
    }

	private void LoadSpecials()
	{
		// Loads asynchronously; the result arrives in OnSpecialsLoadComplete.
		Loader.Instance.LoadObject("SpecialsManager", Loader.BundleType.Special, OnSpecialsLoadComplete, false);
	}

  	/// <summary>
  	/// On a null result the current specials manager is kept. Otherwise the new one is kept across
  	/// scenes, the old one is destroyed through the Loader, and the profile reloads its specials
  	/// before the manager initializes items and applies overrides.
  	/// </summary>
  	private void OnSpecialsLoadComplete(GameObject instance, object notUsed)
	{
		if(instance != null)
		{
			DontDestroyOnLoad(instance);
            if (specialsManager != null)
            {
                Loader.Instance.DestroyObject(specialsManager.gameObject);
            }
			specialsManager = instance.GetComponent<SpecialsManager>();

			profileManager.PlayerProfile.LoadSpecials();
			specialsManager.InitSpecialItems();
			specialsManager.ApplyOverrides();
		}
	}

	/// <summary>
	/// Dynamic items must finish loading before specials are requested, because the specials
	/// callback initializes special items. Specials and localization are then requested together,
	/// and the coroutine ends once the Loader is idle.
	/// </summary>
	public IEnumerator UpdateDynamicContent()
	{
		itemDataManager.LoadDynamicItems();
		yield return StartCoroutine(itemDataManager.WaitForItemsToLoad());

		LoadSpecials();
		LoadLocalization();
		
        yield return StartCoroutine(WaitForLoaderFinish());
    }
		
	/// <summary>
	/// A time of 0 becomes 1 s; a negative time leaves the timer at or below 0, so Update never
	/// retries. numAttempts must be above 1 for any reload to happen.
	/// </summary>
	public void ReloadGameCenterFriends(float time, int numAttempts)
	{
		if(time == 0)
			time = 1.0f; //Default to 1 second by default.
			
		reloadGameCenterFriendsTime = time;
		reloadGameCenterFriendsTimer = time;
		reloadGameCenterFriendsNumAttempts = numAttempts;	
		reloadGameCenterFriendCount = broListManager != null ? broListManager.NumGameCenterBros : 0;
	}	

	public void LoadLocalization()
	{
		// The language code chosen in SelectLanguage, such as "fr", is the name of the text asset
		// requested.
		Loader.Instance.LoadText(Localization.instance.startingLanguage, Loader.BundleType.Text, OnLocalizationLoaded);
	}

    private void OnLocalizationLoaded(TextAsset fileContents, object notUsed)
    {
        // A null or empty asset is ignored, and the current strings stay loaded.
        if (fileContents != null && !string.IsNullOrEmpty(fileContents.text))
        {
	    	Localization.instance.Load(fileContents);
		}
	}

    /// <summary>
    /// Waits at least 0.2 s even if the Loader is already idle, then polls IsBusy at the same
    /// interval.
    /// </summary>
    private IEnumerator WaitForLoaderFinish()
    {
    	yield return new WaitForSeconds(0.2f);

    	while (Loader.Instance.IsBusy)
    	{
    		yield return new WaitForSeconds(0.2f);
    	}
	}

	/// <summary>
	/// True only when the lowercased device model contains the checked maker name and the SDK level
	/// is at least 14; an osVersion of 0 from a failed lookup gives false.
	/// </summary>
	public bool IsChordEnabled()
	{
		if(SystemInfo.deviceModel.ToLower().IndexOf("samsung") != -1 && osVersion >= 14)
			return true;
		return false;
	}

	private bool IsS4()
	{
		// Models are uppercased and suffix-matched, so a model string with a maker prefix still
		// matches.
		string model = SystemInfo.deviceModel.ToUpper();
		if(model.EndsWith("ET-FI950") ||
		   model.EndsWith("GT-I9500") ||
		   model.EndsWith("GT-I9502") ||
		   model.EndsWith("GT-I9505") ||
		   model.EndsWith("GT-I9505X") ||
		   model.EndsWith("GT-I9507") ||
		   model.EndsWith("GT-I9508") ||
		   model.EndsWith("GT-I9508C") ||
		   model.EndsWith("SCH-I545") ||
		   model.EndsWith("SCH-I545L") ||
		   model.EndsWith("SCH-I959") ||
		   model.EndsWith("SCH-R970") ||
		   model.EndsWith("SCH-R970C") ||
		   model.EndsWith("SGH-I337") ||
		   model.EndsWith("SGH-I337M") ||
		   model.EndsWith("SGH-M919") ||
		   model.EndsWith("SGH-M919N") ||
		   model.EndsWith("SGH-M919V") ||
		   model.EndsWith("SGH-N045") ||
		   model.EndsWith("SHV-E300K") ||
		   model.EndsWith("SHV-E300L") ||
		   model.EndsWith("SHV-E300S") ||
		   model.EndsWith("SPH-L720"))
			return true;
		return false;
	}

	private void HandleADPoints(int amount)
	{

		// The round trip through uint leaves positive amounts unchanged, and
		// onTapjoyPointsReceived passes only values above 0.
		uint gameCurrencyAmount = unchecked((uint)amount);

		profileManager.PlayerProfile.PlayerData.AddHardCurrency((Int32)gameCurrencyAmount, GWalletTransaction.CREDIT_TAPJOY_AWARD, "Tapjoy");
		profileManager.SaveProfile();

		string message = Localization.instance.Get("Tapjoy_Got_Warbucks");
		// The localized template gets the amount in place of its {0} placeholder.
		string formattedMsg = string.Format(message, gameCurrencyAmount);
					
        WELBELIXPlatform.ShowGenericAlertPopup(formattedMsg);
	}

	private void onTapjoyPointsReceived(string info)
	{
		// A non-numeric string throws here; a null string converts to 0, so nothing is awarded.
		int points = Convert.ToInt32(info);

		Debug.Log("Unity: onTapjoyPointsReceived: " + points);

		if (points > 0) HandleADPoints(points);
        // Points are cleared whether or not any were awarded, so the same balance is not credited
        // twice.
        AAds.Tapjoy.ClearPoints();
	}

    /// <summary>
    /// Routes a placement purchase request: the offer-wall ID opens the offer wall and reports a
    /// purchase, the award ID credits 50 hard currency, and any other string is sent to the store
    /// as a product purchase.
    /// </summary>
    private void onPlayHavenShouldMakePurchase(string info)
    {
        Debug.Log("Unity: onPlayHavenShouldMakePurchase: " + info);
        if (info.Equals("com.zenmetor.tapjoy"))
        {
		    AAds.Tapjoy.Launch(false);
            AAds.PlayHaven.ReportResolution(info, 1, "buy");
        }
        else if (info.Equals("com.zenmetor.gunbros2.s4"))
        {
			profileManager.PlayerProfile.PlayerData.AddHardCurrency(50, GWalletTransaction.CREDIT_IN_GAME_AWARD, "Galaxy S4 Award");
        }
        else
        {
            Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.RequestPurchase(info, Zenmetor.Plugins.AInAppPurchase.ItemType.Product);
        }
    }

    private void onTapjoyOfferWallClosed(string info)
    {
        Debug.Log("Unity: onTapjoyOfferWallClosed: " + info);
        AAds.PlayHaven.Show("tj_closed");
    }
	
	
	/// <summary>
	/// Only one native dialog may be open at a time; a second request gets an empty string back at
	/// once and does not open a dialog.
	/// </summary>
	public delegate void NativeInputDialogHandler(string input);
 
	/// <summary>
	/// Called by name from the native side with the text the user entered; the callback is cleared
	/// after one use so a later dialog can open.
	/// </summary>
	private void NativeInputDialogCallback(string input)
	{
		if( dialogCallback != null )
		{
			dialogCallback( input );
			
			dialogCallback = null;
		}
	}
 
	private NativeInputDialogHandler dialogCallback = null;
	
	public void ShowNativeInputDialog( string text, string defaultText, string btn, NativeInputDialogHandler callback )
	{
 		if( dialogCallback != null )
		{
			if( callback != null )
				callback( string.Empty );
			
			return;
		}
            
		if (m_gserveUtil == null)
			m_gserveUtil = new AndroidJavaClass("com.zenmetor.android.ZenmetorGServeUtil");

		if (m_gserveUtil != null)
		{
			dialogCallback = callback;
			// Passes this GameObject's name and the callback method name so the native dialog can
			// send its result back.
			m_gserveUtil.CallStatic("ShowInputDialog", this.gameObject.name, "NativeInputDialogCallback", text, defaultText, btn);
		}
		else
		{
			if( callback != null )
				callback( string.Empty );
			
			return;
		}
	}
	
	/// <summary>
	/// Handles a completed purchase. The SKU is first mapped back from its ".2" form. Items that
	/// have neither the Product flag nor the Subscription type are dropped without confirming.
	/// Subscriptions are then registered with the wallet. The result goes to the progress panel if
	/// one exists, else to the one-shot iapFinish callback, else straight into the profile.
	/// Accepted receipts are always confirmed.
	/// </summary>
	private void HandlePurchasePending(object sender, Zenmetor.Plugins.AInAppPurchase.ReceiptReceivedEventArgs e)
	{
		var receipt = e.Receipt;
		var iapId = ResumeIapId(receipt.SKU);
		var itemType = receipt.Type;

		if ((itemType & Zenmetor.Plugins.AInAppPurchase.ItemType.Product) == 0 && itemType != Zenmetor.Plugins.AInAppPurchase.ItemType.Subscription)
		{
			string message = string.Format("Unexpected item type (sku={0}, type={1})", iapId, receipt.Type);
			return;
		}

        AAds.PlayHaven.ReportResolution(AJavaTools.GameInfo.GetPackageName(), 1, "buy");

		if(itemType == Zenmetor.Plugins.AInAppPurchase.ItemType.Subscription)
		{
			// Example: receipt data {"a":1} becomes {"nonce":-100, "orders":[{"a":1}]}.
			string postdata = "{\"nonce\":-100, \"orders\":[" + receipt.Data + "]}";
			GWallet.Subscribe(postdata, Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.UserID);

			if(iapId.ToLower().Contains("gold"))
				AAds.Tapjoy.ActionComplete(AJavaTools.Properties.GetTapjoyPPASubscription());
		}

        if (IAPProgressPanel.Instance)
        {
            IAPProgressPanel.Instance.Send(ICInAppPurchase.TRANSACTION_STATE.SUCCESS, iapId);
        }

		else if (iapFinish != null)
		{
			iapFinish(ICInAppPurchase.TRANSACTION_STATE.SUCCESS, iapId);
		}
		else
		{
            // Fallback crediting: IDs containing ".sub." are saved without adding currency; others
            // add the catalogue buyPrice.
            ItemData iap = itemDataManager.GetItem(iapId);
            if (iap != null)
            {
				if(!iapId.Contains(".sub."))
					profileManager.PlayerProfile.PlayerData.AddCurrency(iap.buyPrice, GWalletTransaction.CREDIT_GC_PURCHASE, iapId);
                profileManager.SaveProfile();
            }
		}
		receipt.Confirm();
		// iapFinish is one-shot and is cleared after every accepted, failed or cancelled purchase.
		iapFinish = null;
	}
	
	private void HandlePurchaseFailed(object sender, Zenmetor.Plugins.AInAppPurchase.ReceiptReceivedEventArgs e)
	{
		// Receipts that come from a query are ignored here, so only live failures are reported.
		if (e.IsQueried)
			return;
			
		string id = ResumeIapId(e.Receipt.SKU);
        AAds.PlayHaven.ReportResolution(AJavaTools.GameInfo.GetPackageName(), 1, "error");
        if (IAPProgressPanel.Instance)
        {
            IAPProgressPanel.Instance.Send(ICInAppPurchase.TRANSACTION_STATE.FAILED, id);
        }
		iapFinish = null;
	}
	
	private void HandlePurchaseCancelled(object sender, Zenmetor.Plugins.AInAppPurchase.ReceiptReceivedEventArgs e)
	{
		// Same flow as a failure but reported as a cancel; queried receipts are ignored.
		if (e.IsQueried)
			return;
			
		string id = null;
        AAds.PlayHaven.ReportResolution(AJavaTools.GameInfo.GetPackageName(), 1, "cancel");
        if (IAPProgressPanel.Instance)
        {
            IAPProgressPanel.Instance.Send(ICInAppPurchase.TRANSACTION_STATE.CANCELLED, id);
        }
		iapFinish = null;
	}

    /// <summary>
    /// Only Google builds give the rating reward; other builds do nothing.
    /// </summary>
    public void AwardRateGame(object userData)
    {
        if (AJavaTools.Properties.IsBuildGoogle())
        {
            StartCoroutine(AwardGameCurrencyAfterRating(userData));
        }
    }

    /// <summary>
    /// userData must be a PopupsQueueManager or null; null skips the popup but still awards 5 hard
    /// currency after the 2 s delay.
    /// </summary>
    IEnumerator AwardGameCurrencyAfterRating(object userData)
    {
        yield return new WaitForSeconds(2.0f);

        var pm = (PopupsQueueManager)userData;
        if (pm != null)
        {
            pm.ShowOkPopup(Localization.instance.Get("rate_game_award_body"), null);
        }

        profileManager.PlayerProfile.PlayerData.AddHardCurrency(5, GWalletTransaction.CREDIT_IN_GAME_AWARD, "Incentivized Rate Me");

        profileManager.SaveProfile();
    }

 	/// <summary>
 	/// Notifies the magnet plugin, then waits half a second before Application.Quit.
 	/// </summary>
 	public void QuitApplicaiton()
	{
		StartCoroutine(CoQuit());
	}
	
	private IEnumerator CoQuit()
	{
		AndroidMagnet.onQuitGame();
		yield return new WaitForSeconds(0.5f);
        Application.Quit();
	}
	
	/// <summary>
	/// Escape is the key Unity reports for the Android back button. It counts only when
	/// DebugMenu.invincible is off, when the given controller is the active popup (if one is
	/// given), and when no wallet screen is showing.
	/// </summary>
	public static bool IsBackKeyPressed(ControlStateController ctr=null)
    {
		if (Input.GetKeyUp(KeyCode.Escape) && !DebugMenu.invincible)
		{
            if (ctr != null)
            {
                var pm = PopupsQueueManager.Instance;
                if (pm != null && ctr != pm.GetActivePopup())
                {
                    return false;
                }
            }

            if (GWalletHelper.IsGWalletDisplayActive())
            {
                return false;
            }

			return true;
		}
		
		return false;
	}
	
    /// <summary>
    /// PlayerPrefs is written only when the setting changed or was never stored, and gets "True" or
    /// "False"; Awake reads it back case-insensitively.
    /// </summary>
    public static void ToggleNotification(bool on)
    {
        bool userChange = false;

        if (ANotificationManager.IsEnabled() != on)
        {
            ANotificationManager.SetEnabled(on);
            AStats.Flurry.LogEvent("NOTIFICATION_SETTING_CHANGED_TO", on.ToString());
            userChange = true;
        }
        if (!PlayerPrefs.HasKey("GB2ANM") || userChange)
        {
            PlayerPrefs.SetString("GB2ANM", on.ToString());
        }
    }	

    /// <summary>
    /// Depth-first pre-order search that checks the parent itself first and returns the first
    /// transform whose name matches, or null.
    /// </summary>
    private static Transform FindChildTransform(Transform parent, string name)
    {
        if (parent.name == name)
        {
            return parent;
        }

        for (int i = 0; i < parent.transform.childCount; ++i)
        {
            Transform child = FindChildTransform(parent.transform.GetChild(i), name);

            if (child != null)
            {
                return child;
            }
        }

        return null;
    }

    public static GameObject FindChildObject(GameObject parent, string childName)
    {
        Transform child = FindChildTransform(parent.transform, childName);

        if (child != null)
        {
            return child.gameObject;
        }

        return null;
    }

    /// <summary>
    /// Finds the named child, then looks up a component by type name; returns null when either is
    /// missing.
    /// </summary>
    public static Component FindChildComponent(GameObject parent, string childName, string typeName)
    {
        Transform child = FindChildTransform(parent.transform, childName);

        if (child != null)
        {
            return child.GetComponent(typeName);
        }

        return null;
    }

    /// <summary>
    /// Maps a plain ID to its store form: "com.zenmetor.gb2.hc_3" becomes
    /// "com.zenmetor.gb2.hc_3.2", and the same for sc_2; all other IDs pass through. UnResumeIapId
    /// gives the same mapping.
    /// </summary>
    public static string ChangeIapId(string id)
    {
        if (id == "com.zenmetor.gb2.hc_3" || id == "com.zenmetor.gb2.sc_2")
        {
            id = id + ".2";
        }
        return id;
    }

    /// <summary>
    /// Inverse of ChangeIapId: the ".2" store IDs for hc_3 and sc_2 map back to their plain IDs,
    /// and all others pass through.
    /// </summary>
    public static string ResumeIapId(string id)
    {
        if (id == "com.zenmetor.gb2.hc_3.2")
        {
            id = "com.zenmetor.gb2.hc_3";
        }
        else if (id == "com.zenmetor.gb2.sc_2.2")
        {
            id = "com.zenmetor.gb2.sc_2";
        }
        return id;
    }

    public static string UnResumeIapId(string id)
    {
        if (id == "com.zenmetor.gb2.hc_3")
        {
            id = "com.zenmetor.gb2.hc_3.2";
        }
        else if (id == "com.zenmetor.gb2.sc_2")
        {
            id = "com.zenmetor.gb2.sc_2.2";
        }
        return id;
    }
	
	/// <summary>
	/// Queries approvals only when the pending list exists and is empty; a null list or any pending
	/// entry does nothing.
	/// </summary>
	public static void CheckGamespyPendingRequest()
	{
		List<Gamespy_Friend> pendingList = Gamespy_FriendManager.Instance.GetPendingFriends();
		if(pendingList != null && pendingList.Count == 0)
		{
			Gamespy_FriendManager.Instance.CheckPendingApproval(null);
		}
	}

    /// <summary>
    /// Filled asynchronously by AmazonPlayerNameCallback after Update's one-time request.
    /// </summary>
    public string amazonPlayerName = string.Empty;
    bool amazonPlayerNameInited = false;

    void AmazonPlayerNameCallback(object obj, Zenmetor.Plugins.ASocial.AmazonEventArgs args)
    {
        amazonPlayerName = args.GetPlayerName();
    }
	
    /// <summary>
    /// Invite state: set by ProcessGServeMessage and cleared together by ResetInviteData.
    /// </summary>
    public bool isInviteAvailable = false;
	public bool isInviteAgreed = false;
	public string inviter = null;
	public string invitee = null;
	public bool isInInvitedGame = false;
	
    /// <summary>
    /// Doubles every single quote, e.g. O'Neil becomes O''Neil.
    /// </summary>
    public static string ParseSqlValue(string val)
	{
		val = val.Replace("'", "''");//sql value parse
		return val;
	}
	
	/// <summary>
	/// Example: "invite:player1" splits into two parts and is consumed (true). The inviter is
	/// recorded only if no invite is pending, no invited game is running and no magnet game is
	/// active. "invite:a:b" has three parts and returns false.
	/// </summary>
	public bool ProcessGServeMessage(string str)
	{
		string[] desc = str.Split(':');
		if(desc.Length>0 && desc[0] == "invite" && desc.Length == 2)
		{
			if(!isInInvitedGame && !isInviteAvailable && !IsInMagnetGame())
			{
				isInviteAvailable = true;
				inviter = desc[1];
			}
			return true;
		}
		
		return false;
	}
	
	public void ResetInviteData()
	{
		isInviteAvailable = false;
		inviter = null;
		isInInvitedGame = false;
		invitee = null;
		isInviteAgreed = false;
	}

    /// <summary>
    /// One-shot purchase callback used by HandlePurchasePending when no progress panel exists.
    /// </summary>
    public IAPProgressPanel.OnIAPFinish iapFinish = null;

    public string GetDeviceEmail()
    {
        if (string.IsNullOrEmpty(deviceEmail))
        {
            string justEmail = GWallet.GetAccountEmail();
            if (justEmail == null || justEmail.Length == 0)
            {
                if (m_gserveUtil == null)
                    m_gserveUtil = new AndroidJavaClass("com.zenmetor.android.ZenmetorGServeUtil");

                if (m_gserveUtil != null)
                    justEmail = m_gserveUtil.CallStatic<string>("getDeviceID");
            }

            if (justEmail != null && justEmail.Length > 0 && !justEmail.Contains("@"))
                justEmail = justEmail + "@devices.example";

            deviceEmail = justEmail;
        }

        return deviceEmail;
    }

	/// <summary>
	/// True only when chord is enabled, the magnet is connected, and the wrapper state lies outside
	/// the enum range from Online to SinglePlayer inclusive.
	/// </summary>
	public bool IsInMagnetGame()
	{
		if( IsChordEnabled() && AndroidMagnet.isMagnetConnected() )
		{
			if( SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.state < AndroidMagnetWrapper.MagnetGameState.Online 
				|| SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.state > AndroidMagnetWrapper.MagnetGameState.SinglePlayer )
			{
				return true;
			}
		}
		
		return false;
	}
}
