using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("")]
public class InitScript : MonoBehaviour
{
	public AvatarConflictScreen avatarConflictScreen;
	public SessionConflictScreen sessionConflictScreen;
	public LoginScreen loginScreen;
	public UILabel loadingText;
	
	private ItemDataManager itemDataManager;
	
	private ProfileManager profileManager;
	
	private BroListManager broListManager;

	private GServeManager gserveManager;

	bool loadingSpecials = false;
	
	public float postLoadCompletionDelay = 0.5f;
	
	
	// Note that if the last load stage applies for init, the stage number needs to be bumped up or scene loader waits forever.
	static readonly string LoadingStagePrefix = "Load_Stage_";
	

	
	// Loader script should track the initial activation level (it receives a level-change notification even if it's not done yet).
	int activationLevel = -1;
	
	/// <summary>
	/// Grabs manager references and the starting scene index; Start runs later and assumes these
	/// fields are already filled.
	/// </summary>
	void Awake()
	{
		itemDataManager = GameApp.Instance.ItemDataManager;
		
		profileManager = GameApp.Instance.ProfileManager;
		
		broListManager = GameApp.Instance.BroListManager;
		gserveManager = GameApp.Instance.GServeManager;

		// Records the scene this loader woke up in, so OnLevelWasLoaded can tell its own scene
		// from a later one.
		activationLevel = Application.loadedLevel;
		
		// Keeps the loader alive across the scene load that Start triggers at the end of its
		// sequence.
		DontDestroyOnLoad(gameObject);
	}
	
	/// <summary>
	/// Startup runs as one coroutine, and each stage waits for the previous one: login, bundles,
	/// IAP and XP, avatar conflict, loader finish, intro, login completion, profile, analytics,
	/// then scene choice.
	/// </summary>
	IEnumerator Start()
	{ 
		// On game load, resetScene is set to false for the first level.
		SingletonClass<GameSettings>.Instance.OnSceneLoadComplete();
		
		// Resets the time scale in case an earlier scene left the game paused or slowed.
		Time.timeScale = 1;		

		//only on launch
		Zenmetor.MobileAppTracking.MobileAppTracking.Init(AppConfig.GetMobileAppTrackAdvertiserID(),AppConfig.GetMobileAppTrackAppKey());
		
		// Both screens start hidden; the login screen is re-shown only when the static flag asks
		// for it.
		sessionConflictScreen.gameObject.SetActiveRecursively(false);
		loginScreen.gameObject.SetActiveRecursively(false);
	
		if (LoginScreen.shouldShowLoginScreen)
		{
			// Clears the flag so the login screen is shown once per request rather than on every
			// launch.
			LoginScreen.shouldShowLoginScreen = false;
			loginScreen.isLoginScreenOpen = true;
			loginScreen.gameObject.SetActiveRecursively(true);
		}

		// Bundle loading waits until the login screen is closed, or is gone.
		yield return StartCoroutine(WaitForLoginScreen());
		
        // Loading labels come from localization keys "Load_Stage_0" to "Load_Stage_3", in step
        // with progress.
        loadingText.text = Localization.instance.Get(LoadingStagePrefix + 0);
		
		// Version data is fetched before bundles are cached; the App_Start and Session_Start
		// events later read its entry at index 1.
		yield return StartCoroutine(Loader.Instance.RetrieveBundleVersionData());
		yield return StartCoroutine(Loader.Instance.RetrieveAndCacheBundles());
		yield return StartCoroutine(GameApp.Instance.UpdateDynamicContent());
		
		loadingText.text = Localization.instance.Get(LoadingStagePrefix + 1);

		InitIAP();
		
		SingletonClass<LevelData>.Instance.LoadXP();
		
	    // Starts the login check here; WaitForLoginCompletion polls its result much later, after
	    // loading and the intro.
	    gserveManager.CheckLoginState();

		yield return StartCoroutine(WaitForAvatarConflictScreen());
		
		
		SingletonClass<PlanetDataManager>.Instance.LoadPlanetData();
		
		
		// Reading Instance here forces the Multiplayer singleton to exist before the scene
		// changes.
		Multiplayer multiplayer = Multiplayer.Instance;
		
		
        loadingText.text = Localization.instance.Get(LoadingStagePrefix + 2);
		
		yield return StartCoroutine(WaitForLoaderFinish());

       loadingText.text = Localization.instance.Get(LoadingStagePrefix + 3);
		// Play the intro full screen movie
		if( Handheld.PlayFullScreenMovie("GB2_Intro_1280x720.3gp", Color.black, FullScreenMovieControlMode.CancelOnInput) ) {			
		   // A short pause after the movie returns, before the login polling starts.
		   yield return new WaitForSeconds(0.5f);
		} 

		// The profile is loaded only after login completes or is skipped.
		yield return StartCoroutine(WaitForLoginCompletion());
		
		// To be at the right place, this call must be after the loading screen...
		profileManager.LoadAll();
		broListManager.LoadHiredFriend();
		
		// Since we are not sure if the game could ask for IAPS before the profile is loaded
		// we retrieve postponed IAP here.
		RetrievePostponedIAPs();
		
		// THE LAUNCH #2 event
		AnalyticsWrapper.LogEvent("App_Start", new object[] {
			"",
			Loader.Instance.BundleVersionData[1].version, //[@version] 
			WELBELIX.GetLastTimePlayedTimestamp().ToString(), //[@lastVersion]
			"", //[@isActive]
			profileManager.PlayerProfile.Level, //[@level]
		});
		
		GameApp.Instance.PostFlurryEvent("App_Start");
		
		AnalyticsWrapper.LogEvent("Session_Start", new object[] {
			"",
			Loader.Instance.BundleVersionData[1].version, //[@version]
			"0" //[@logsCount]
		});
		
		GameApp.Instance.PostFlurryEvent("Session_Start");

	    // A profile with no character set means a first launch, which goes to character select.
	    // Otherwise an invite opens the main menu, a finished mission resumes wrap-up, an
	    // unfinished one reloads its campaign scene, and with no mission started the main menu
	    // opens.
	    if (profileManager.PlayerProfile.IsBroCharacterSet())
	    {
			//do not show the tutorial screen if player opened the game from an invite message
			if( GameApp.Instance.isInviteAvailable ) {
				SingletonClass<GameSettings>.Instance.LoadMenuScene("Menu_V2_Scene", ShellManager.InitialMenu.Main);
			} else {
				if( profileManager.PlayerProfile.MissionProgress.IsMissionStarted() ) {
					//mission was ended -> resume wrap up process
					if( profileManager.PlayerProfile.MissionProgress.MissionSuccess() ) {
						SingletonClass<GameSettings>.Instance.LoadMenuScene("Menu_V2_Scene", ShellManager.InitialMenu.WrapUp);
					}
					//mission is in progress -> resume mission
					else {
						// Planet and Mission are copied into GameSettings before the scene name
						// lookup, which reads them back.
						SingletonClass<GameSettings>.Instance.Planet = profileManager.PlayerProfile.MissionProgress.Planet;
						SingletonClass<GameSettings>.Instance.Mission = profileManager.PlayerProfile.MissionProgress.Mission;

						string sceneName = SingletonClass<PlanetDataManager>.Instance.GetSceneName(
							SingletonClass<GameSettings>.Instance.Planet,
							SingletonClass<GameSettings>.Instance.Mission,
							PlanetGameMode.Campaign
						);
	
				    	SingletonClass<GameSettings>.Instance.LoadGameplayScene(sceneName, "HUD_Scene");
					}
				} else {
					SingletonClass<GameSettings>.Instance.LoadMenuScene("Menu_V2_Scene", ShellManager.InitialMenu.Main);
					// Set only when the plain main-menu path is taken.
					SingletonMonoBehavior<PlayHavenHandler>.Instance.ShowOnResumePlacement = true;		
				}
			}
	    }
	    else
	    {
	        // On fresh install, first launch, no tutorial.
			SingletonClass<GameSettings>.Instance.LoadMenuScene("BroSelect_Scene");
	    }
	}


	//Unity Callback
	void OnLevelWasLoaded(int level)
	{
		// Once an activation level is recorded, any scene load with another index destroys this
		// loader. A load of the same scene is ignored.
		bool shouldIgnore = false;
		
		// Detect load event for a different level
		if (activationLevel > -1 && activationLevel != level)
		{
			shouldIgnore = true;
		}
		
		if (shouldIgnore)
		{ 
			// Nuke ourself
			Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// Polls every 0.2 s, and waits at least one interval even when the screen was never opened.
	/// </summary>
	IEnumerator WaitForLoginScreen()
	{
		yield return new WaitForSeconds (0.2f);
		while (loginScreen != null && loginScreen.isLoginScreenOpen)
		{
			yield return new WaitForSeconds (0.2f);
		}
	}

	IEnumerator WaitForLoginCompletion()
	{
		yield return new WaitForSeconds (0.2f);
		
		// Each pass shows the screen for the current conflict and hides the other one. A skipped
		// login ends the wait without a logged-in user.
		while (!gserveManager.IsLoggedIn())
		{
		    if (gserveManager.HasSessionConflict)
		    {
			avatarConflictScreen.gameObject.SetActiveRecursively(false);
			gserveManager.BeginResolvingSessionConflict();
			sessionConflictScreen.gameObject.SetActiveRecursively(true);
			// Init runs after the screen is activated, so it fills an active screen.
			sessionConflictScreen.Init(gserveManager.ConflictLoalUser, gserveManager.ConflictRemoteUser);
		    }
		    else if (gserveManager.HasAvatarConflict)
		    {
			sessionConflictScreen.gameObject.SetActiveRecursively(false);
			gserveManager.BeginResolvingAvatarConflict();
			avatarConflictScreen.gameObject.SetActiveRecursively(true);
		    }
			else if (gserveManager.IsLoginSkipped())
			{
				GameApp.Instance.PostDebugStatus("Skipping login!");
				yield break;
			}
	    
			yield return new WaitForSeconds (0.2f);
		}
			
	}

	IEnumerator WaitForAvatarConflictScreen ()
	{
		yield return new WaitForSeconds (0.2f);
		while (AvatarConflictScreen.isOpen)
		{
			yield return new WaitForSeconds (0.2f);
		}
		
	}
	
	IEnumerator WaitForLoaderFinish()
	{
		yield return new WaitForSeconds (0.2f);
		while (Loader.Instance.IsBusy)
		{
			yield return new WaitForSeconds (0.2f);
		}
	}
	
	/// <summary>
	/// Button callbacks for the session conflict screen: true keeps the local user, false keeps the
	/// remote one.
	/// </summary>
	void LocalSelected ()
	{
		sessionConflictScreen.gameObject.SetActiveRecursively(false);
		gserveManager.EndResolvingSessionConflict(true);
	}

	void RemoteSelected ()
	{
		sessionConflictScreen.gameObject.SetActiveRecursively(false);
		gserveManager.EndResolvingSessionConflict(false);
	}

	#region IAP Stuff
	void InitIAP()
	{
		if (itemDataManager == null)
		{
			return;
		}
		
		// Collects IAP id-to-key pairs, skipping entries with an empty id or key and items that
		// are not ItemDataIAP. Adding a duplicate itemId throws ArgumentException.
		var categoryItems = itemDataManager.GetCategoryItems("IAPS");
		Dictionary<string, string> iaps = new Dictionary<string, string>();
		for (int i = 0; i < categoryItems.Count; i++)
		{
			if (categoryItems[i].itemId == null || categoryItems[i].itemId.Length == 0)
			{
				continue;
			}
			ItemDataIAP item = categoryItems[i] as ItemDataIAP;
			if (item == null)
			{
				continue;
			}
			if (item.itemIAPKey == null || item.itemIAPKey.Length == 0)
			{
				continue;
			}
			
			iaps.Add(item.itemId, item.itemIAPKey);				
		}
	}
	
	
	void RetrievePostponedIAPs()
	{
		if (!profileManager.IsLoaded)
		{
		}
		
		// Queried after the profile is loaded, so restored purchases have a profile to land in.
		Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.QueryOwnedItems();
	}

	#endregion

}
