using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton holding the settings of the current session and the scene loading state
/// </summary>
[AddComponentMenu("")]
public class GameSettings : SingletonClass<GameSettings>
{
	#region Private Members
	/// <summary>
	/// Path to the prefab for the loading screen
	/// </summary>
	private static readonly string LoadingScreenPrefabPath = "LoadingScreens/LoadingScreen (UI Root) 2D";
	
	/// <summary>
	/// The loading screen object, if it is open
	/// </summary>
	private LoadingScreen loadingScreen;
	
	/// <summary>
	/// Name of the scene to load
	/// </summary>
	private string sceneToLoad;
	
	/// <summary>
	/// Name of the HUD scene to load
	/// </summary>
	private string hudSceneToLoad;

    /// <summary>
    /// Game mode of the selected planet
    /// </summary>
    private PlanetGameMode gameMode;

	/// <summary>
	/// Some network game modes require a tournament name in order to find games
	/// </summary>
	private string tournamentName;
	
	/// <summary>
	/// The initial menu
	/// </summary>
	private ShellManager.InitialMenu menuEntryState;
	
	/// <summary>
	/// Whether the scene has finished loading
	/// </summary>
	private bool sceneLoading;

	/// <summary>
	/// Whether or not network mode should become active
	/// </summary>
	private bool initiateMultiplayer;

    /// <summary>
    /// Planet and mission are -1 outside gameplay; LoadingToGameplay is true only when both are
    /// set, and LoadMenuScene resets both to -1.
    /// </summary>
    private int planet = -1;
    private int mission = -1;

    /// <summary>
    /// Hold the planet and mission that were active before the last menu load, so menus can tell
    /// which mission just ended.
    /// </summary>
    private int lastPlanet = -1;
    private int lastMission = -1;

	/// <summary>
	/// Only gameplay loads set this to true; menu loads clear it, so the loading screen waits for
	/// input only before a mission.
	/// </summary>
	private bool awaitInput = true;
	#endregion
	
	#region Public Properties
	
	/// <summary>
	/// Gets the name of the scene to load
	/// </summary>
	/// <value>
	/// The name of the scene to load
	/// </value>
	public string SceneToLoad
	{
		get
		{
			return sceneToLoad;
		}
	}
	
	/// <summary>
	/// Gets the name of the HUD scene to load
	/// </summary>
	/// <value>
	/// The name of the HUD scene to load
	/// </value>
	public string HUDSceneToLoad
	{
		get
		{
			return hudSceneToLoad;
		}
	}
	
	/// <summary>
	/// Gets or sets whether the scene has finished loading
	/// </summary>
	/// <value>
	/// Whether the scene has finised loading
	/// </value>
	public bool SceneLoading
	{
		get
		{
			return sceneLoading;
		}
		set
		{
			sceneLoading = value;
		}
	}
	
	/// <summary>
	/// Gets whether the loading screen is open
	/// </summary>
	/// <value>
	/// Whether the loading screen is open
	/// </value>
	public bool LoadingScreenOpen
	{
		get
		{
			// The reference is cleared when the loading screen object is destroyed, so this turns
			// false once the screen dismisses itself.
			return (loadingScreen != null);
		}
	}
	
	/// <summary>
	/// Gets the loading status text, if the load screen is open
	/// </summary>
	/// <value>
	/// The loading status text
	/// </value>
	public string LoadingScreenStatusText
	{
		get
		{
			// Returns an empty string rather than throwing when no loading screen is open.
			return (LoadingScreenOpen) ? loadingScreen.StatusText : string.Empty;
		}
		set
		{
			// can't be set if the loading screen isn't open
			if (LoadingScreenOpen)
			{
				loadingScreen.StatusText = value;
			}
		}
	}
	
	/// <summary>
	/// Gets whether the loading screen is awaiting input (gameplay only)
	/// </summary>
	/// <value>
	/// Whether user input has been recognized
	/// </value>
	public bool LoadingScreenAwaitInput
	{
		get
		{
			return awaitInput;
		}
	}
	
	/// <summary>
	/// Gets whether we are loading to gameplay
	/// </summary>
	/// <value>
	/// Whether we are loading to gameplay
	/// </value>
	public bool LoadingToGameplay
	{
		get
		{
            // Both indices must be set; a planet without a mission still counts as a menu load.
            return (planet != -1 && mission != -1);
		}
	}
	
	/// <summary>
	/// Gets the menu entry state
	/// </summary>
	/// <value>
	/// The menu entry state
	/// </value>
	public ShellManager.InitialMenu MenuEntryState
	{
		get
		{
			return menuEntryState;
		}
	}
	
	/// <summary>
	/// Gets ord sets the current planet
	/// </summary>
	/// <value>
	/// The current planet
	/// </value>
	public int Planet
	{
		get
		{
			return planet;
		}
		set
		{
			planet = value;
		}
	}

    /// <summary>
    /// Gets ord sets the current mission
    /// </summary>
    /// <value>
    /// The current mission
    /// </value>
    public int Mission
    {
        get
        {
            return mission;
        }
        set
        {
            mission = value;
        }
    }

    public int LastPlanet
    {
        get { return lastPlanet; }
    }

    public int LastMission
    {
        get { return lastMission; }
    }
	
	/// <summary>
	/// Gets or sets the game mode for the next planet
	/// </summary>
	/// <value>
	/// The next game mode
	/// </value>
	public PlanetGameMode GameMode
	{
		get
		{
			return gameMode;
		}
		set
		{
			gameMode = value;
		}
	}
    
    /// <summary>
    /// Gets or sets the tournament name associated with the network tournament
    /// </summary>
    public string TournamentName
    {
        get
        {
            return tournamentName;
        }
        set
        {
            tournamentName = value;
        }
    }
	
	/// <summary>
	/// Gets whether the player chose to enter multiplayer
	/// </summary>
	public bool InitiateMultiplayer
	{
		get
		{
			return initiateMultiplayer;
		}
		set
		{
			initiateMultiplayer = value;
		}
	}
	#endregion
	
	#region Public Methods
	
	/// <summary>
	/// Loads a gameplay scene.  Assumes a call has already been made to purge other scenes.
	/// </summary>
	/// <param name="scene">
	/// The scene name
	/// </param>
	/// <param name="hudScene">
	/// The HUD scene name
	/// </param>
	public void LoadGameplayScene(string scene, string hudScene)
	{
		// set loading structures
		sceneToLoad = scene;
		hudSceneToLoad = hudScene;
		// The caller must set Planet and Mission before this call, or LoadingToGameplay stays
		// false for this load.
		awaitInput = true;
		
		// instantiate the loading screen
		BeginLoad(Localization.instance.Get("Loading_Mission"));
	}
	
	/// <summary>
	/// Loads a main menu scene.  Use this for: a) continuing to next stage post-gameplay, b) reporting score errors
	/// </summary>
	/// <param name="scene">
	/// The scene name
	/// </param>
	public void LoadMenuScene(string scene)
	{
		LoadMenuScene(scene, ShellManager.InitialMenu.Main);
	}
	
	/// <summary>
	/// Loads a main menu scene.  Use this for: a) continuing to next stage post-gameplay, b) reporting score errors
	/// </summary>
	/// <param name="scene">
	/// The scene name
	/// </param>
	/// <param name="menuEntryState">
	/// The initial menu state.
	/// </param>
	public void LoadMenuScene(string scene, ShellManager.InitialMenu menuEntryState)
	{
		LoadMenuScene(scene, Localization.instance.Get("Loading_Menus"), menuEntryState);
	}
	
	/// <summary>
	/// Loads a main menu scene.  Use this for: a) continuing to next stage post-gameplay, b) reporting score errors
	/// </summary>
	/// <param name="scene">
	/// The scene name
	/// </param>
	/// <param name="statusMessage">
	/// The status message.
	/// </param>
	/// <param name="menuEntryState">
	/// The initial menu state.
	/// </param>
	public void LoadMenuScene(string scene, string statusMessage, ShellManager.InitialMenu menuEntryState)
	{
		// set loading structures
		sceneToLoad = scene;
		this.menuEntryState = menuEntryState;
		awaitInput = false;
		// Menu scenes have no HUD, so any HUD name left from an earlier gameplay load is cleared.
		hudSceneToLoad = null;
		
		// reset planet / mission
		lastPlanet = planet;
		lastMission = mission;
		planet = mission = -1;
		
		// instantiate the loading screen
		BeginLoad(statusMessage);
	}
	
	/// <summary>
	/// Call this when the load is complete
	/// </summary>
	public void OnSceneLoadComplete()
	{
		// close the loading screen
		if (loadingScreen != null)
		{
			loadingScreen.Dismiss();
		}
		
		// clear load structures
		sceneToLoad = null;
		// Clearing these names means SceneToLoad returns null once the load has finished.
		hudSceneToLoad = null;
	}
	
	/// <summary>
	/// Waits for the scene to load
	/// </summary>
	/// <returns>
	/// Coroutine enumerators
	/// </returns>
	public IEnumerator WaitForSceneToLoad()
	{
		// check every 1/5 second
		while (SceneLoading)
		{
			// Polling every 0.2 seconds, so a caller can resume up to 0.2 seconds after
			// SceneLoading turns false.
			yield return new WaitForSeconds(0.2f);
		}
	}
	
	/// <summary>
	/// Waits for the loading screen to close
	/// </summary>
	/// <returns>
	/// Coroutine enumerators
	/// </returns>
	public IEnumerator WaitForLoadingScreen()
	{
		// check every 1/5 second
		while (LoadingScreenOpen)
		{
			yield return new WaitForSeconds(0.2f);
		}
	}
	#endregion
	
	#region Private Methods
	/// <summary>
	/// Loads the loading screen
	/// </summary>
	/// <param name="statusMessage">
	/// The status message.
	/// </param>
	private void BeginLoad(string statusMessage)
	{
		// SceneLoading stays true until some other code clears it; WaitForSceneToLoad spins until
		// that happens.
		sceneLoading = true;
		
		// kill it if it already exists
		if (loadingScreen != null)
		{
			// Only one loading screen is kept; a second load replaces the open one instead of
			// stacking a new one on top.
			SingletonMonoBehavior<Loader>.Instance.DestroyObject(loadingScreen);
		}
			
		GameObject loadingScreenObject = SingletonMonoBehavior<Loader>.Instance.LoadObject(LoadingScreenPrefabPath, false);
		
        // The prefab must have a LoadingScreen component, or the next line throws.
        loadingScreen = loadingScreenObject.GetComponent<LoadingScreen>();
        loadingScreen.StatusText = statusMessage;
		// The object is loaded inactive and only activated after the status text is set, so the
		// old text never shows.
		loadingScreenObject.SetActiveRecursively(true);
	}
	#endregion

	#region Stats

	public string GetProgressFlurryString()
	{
		int wave = -1;
		
		if (SingletonMonoBehavior<GameplayManager>.InstanceExists)
		{
			SpawnSequenceManager spawnSequence = SingletonMonoBehavior<GameplayManager>.Instance.MissionSequence;
			if (spawnSequence != null)
			{
				// Two spawn sequence indices count as one wave; for example active index 5 gives
				// (5+1)/2 = wave 3. With no active sequence the wave stays -1.
				wave = (spawnSequence.GetCurrentActiveIndex()+1) / 2;
			}
		}
		
		// Planet and mission are shown 1-based and zero-padded to four digits; planet 2, mission 0
		// gives "p:0003 ... m:0001".
		return "p:" + string.Format("{0:0000}", Planet+1) + " r: N/A m:" + string.Format("{0:0000}", Mission+1) + " w:" + string.Format("{0:0000}", wave);
	}
	
	public int GetProgressId()
	{
		// Assumes five missions per planet; planet 2, mission 3 gives id 13. Outside gameplay both
		// are -1, giving -6.
		return this.Planet * 5 + this.Mission;
	}
	
	#endregion
}
