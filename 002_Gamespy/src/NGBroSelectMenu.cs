/*
 * Drives the character-select screen shown during onboarding. Awake caches the profile manager.
 * The Start coroutine loads planet data, waits for loading to end, reports the scene as loaded,
 * slows Percy's idle animation and logs the entry analytics. When a character button is pressed,
 * the player gets that character and the AI profile gets the other one. The profile is then saved,
 * exit analytics are logged and LoadNextScene opens the menu scene if an invite is available, or
 * otherwise the first campaign mission. The already-played button instead sets the login-screen
 * flag and reboots the app.
 */
using UnityEngine;
using System.Collections;

#region  NGBroSelectMenu

public class NGBroSelectMenu : MonoBehaviour
{
	private ProfileManager profileManager;
	
	public GameObject percyInstance;
	public GameObject francisInstance;
	
	// Use this for initialization
	void Awake( ) 
	{		
		profileManager = GameApp.Instance.ProfileManager;
		
		InitBro(BroCharacterType.Percy, percyInstance);
		InitBro(BroCharacterType.Francis, francisInstance);
	}
	
	void Update() {
		if(GameApp.IsBackKeyPressed()) {
			AJavaTools.UI.ShowExitPrompt();
		}
	}
	
	// Use this for initialization
	IEnumerator Start( ) 
	{	
		SingletonClass<PlanetDataManager>.Instance.LoadPlanetData();
		
		/// Hide Loading Screen.
		yield return StartCoroutine( WaitForLoadingToFinish() );
		// Runs only after WaitForLoadingToFinish has returned, so the scene is reported complete
		// once both the Loader and GameSettings report idle.
		SingletonClass<GameSettings>.Instance.OnSceneLoadComplete();
		
		 // Play idle on percy
		StateMachine percySM = percyInstance.GetComponent<StateMachine>();
		percySM.SetStateSpeed("Menu_Idle", .9f);
		
		// ANALYTICS
		
		// OLD
		AnalyticsWrapper.LogEvent("Onboard_0.5_BroSelect_Menu");		
		GameApp.Instance.PostFlurryEvent("Onboard_0.5_BroSelect_Menu");
		
		// NEW
		AnalyticsWrapper.LogEvent("010_BroSelectEnter", "TUTORIAL_STEP_COMPLETED", "", "", 0, 0);
		
	}
	
	IEnumerator WaitForLoadingToFinish() 
	{
	    // The first check comes 0.2 s after Start, and later checks every 0.2 s, so the end of
	    // loading is noticed up to about 0.2 s late.
	    yield return new WaitForSeconds(0.2f);
		
		// The loop keeps going while either flag is set; if neither ever clears, Start never
		// reaches the analytics below.
		while(Loader.Instance.IsBusy || SingletonClass<GameSettings>.Instance.SceneLoading) 
		{
			yield return new WaitForSeconds(0.2f);
		}
	}
	
	#region Init
		
			
	void InitBro(BroCharacterType broCharacter, GameObject broInstance) 
	{
		
	}
	
	#endregion
	
	
	#region Button Events
	
	void AlreadyPlayedPressed() 
	{
		// ANALYTICS
		
		// OLD
		AnalyticsWrapper.LogEvent("Onboard_1.0_BroSelect_Menu", "Returning Player", "", "", "", profileManager.GetSocialNetworkName());
		GameApp.Instance.PostFlurryEvent("Onboard_1.0_BroSelect_Menu");
		// NEW
		AnalyticsWrapper.LogEvent("011_BroSelectExit", "TUTORIAL_STEP_COMPLETED", "", "", 0, 0);
		
		// The static flag is set before Reboot(false) so it already holds true when the restart
		// runs.
		LoginScreen.shouldShowLoginScreen = true;
		
		GameApp.Instance.Reboot(false);
		
	}
	
	void FrancisButtonPressed() 
	{
		profileManager.PlayerProfile.SetBroCharacter(BroCharacterType.Francis);
		// The AI always gets the character the player did not pick, so the two profiles never
		// share one.
		profileManager.AiProfile.SetBroCharacter(BroCharacterType.Percy);
		
		// The choice is saved before any scene change, so it is stored by the time LoadNextScene
		// runs.
		profileManager.SaveProfile();
		
		// ANALYTICS
		
		// OLD
		AnalyticsWrapper.LogEvent("Onboard_1.0_BroSelect_Menu", "Francis", "", "", "", profileManager.GetSocialNetworkName());
		GameApp.Instance.PostFlurryEvent("Onboard_1.0_BroSelect_Menu");
		// NEW
		AnalyticsWrapper.LogEvent("011_BroSelectExit", "TUTORIAL_STEP_COMPLETED", "", "", 0, 0);
		AnalyticsWrapper.LogEvent("BRO_SELECTED", "GAMEPLAY_BRO", "Francis");
		
		
		LoadNextScene();
		
	}
	
	void PercyButtonPressed() 
	{
		profileManager.PlayerProfile.SetBroCharacter(BroCharacterType.Percy);
		profileManager.AiProfile.SetBroCharacter(BroCharacterType.Francis);
		
		profileManager.SaveProfile();
		
		// ANALYTICS
		
		// OLD
		AnalyticsWrapper.LogEvent("Onboard_1.0_BroSelect_Menu", "Percy", "", "", "", profileManager.GetSocialNetworkName());
		GameApp.Instance.PostFlurryEvent("Onboard_1.0_BroSelect_Menu");
		// NEW
		AnalyticsWrapper.LogEvent("011_BroSelectExit", "TUTORIAL_STEP_COMPLETED", "", "", 0, 0);
		AnalyticsWrapper.LogEvent("BRO_SELECTED", "GAMEPLAY_BRO", "Percy");
		
		LoadNextScene();
	}
	
	void LoadNextScene() 
	{
		// With an invite pending, the campaign setup and the anonymous login below are skipped and
		// Menu_V2_Scene loads instead.
		if(GameApp.Instance.isInviteAvailable) 
		{
			SingletonClass<GameSettings>.Instance.LoadMenuScene("Menu_V2_Scene");
		}
		else 
		{
			// An anonymous login starts only if the local user is neither busy nor authenticated
			// and no GServe login is already running, so two logins never overlap.
			if (!WELBELIX.LocalUser.IsBusy( ) && !WELBELIX.LocalUser.IsAuthenticated( ) && !GameApp.Instance.GServeManager.IsLoggingIn)
			{
				GameApp.Instance.GServeManager.LoginAnonymous( );
			}
			
			// Planet 0, mission 0 and Campaign mode are written to GameSettings before the load,
			// matching the scene name asked of PlanetDataManager with the same (0, 0, Campaign)
			// values.
			SingletonClass<GameSettings>.Instance.Planet = 0;
			SingletonClass<GameSettings>.Instance.Mission = 0;
			SingletonClass<GameSettings>.Instance.GameMode = PlanetGameMode.Campaign;
			SingletonClass<GameSettings>.Instance.LoadGameplayScene(SingletonClass<PlanetDataManager>.Instance.GetSceneName(0, 0, PlanetGameMode.Campaign), "HUD_Scene");
		}
	}
	
	#endregion
}

#endregion
