/*
 * Builds the planet list menu for one game mode. Init loads planet data and rebuilds the list each
 * time the data manager reports a change, or at once if the data is already loaded. Each rebuild
 * destroys the old entries, creates one PlanetInfo per planet, fills its missions with status and
 * scene, selects the planet of the last mission that is not locked, and can mark that mission with
 * an indicator. In campaign mode, OnEnter sets a one-shot check; Update then offers to resume a
 * started mission once the menu is active. OnDestroy unsubscribes and destroys the entries.
 */
using UnityEngine;

[AddComponentMenu("")]
public class PlanetMenu : ShellMenu
{
	public PlanetGameMode gameMode;
	
	public PlanetInfo 	    planetInfoPrefab;		// The prefab to use for the planet info list
	public UIXTable			planetListPanel;	// The panel containing all info blocks

	/// <summary>
	/// Has one more slot than there are planets; that last slot is never filled, which is why loops
	/// over it skip nulls.
	/// </summary>
	private PlanetInfo      []planetInfo;	// The planet info prefab instances
	
	private bool			checkIsMissionStarted;
	public GameObject		nextMissionIndicatorPrefab;

	ProfileManager profileManager;

	//--------------------------------------------------------------------------------------------
	public PlanetInfo[] PlanetInfo
	{
		get
		{
			return planetInfo;
		}
	}

	void OnDestroy ()
	{
		PlanetDataManager pdm = SingletonClass<PlanetDataManager>.Instance;
		pdm.PlanetDataChangedEvent -= InitializePlanetData;
		
		CleanUpPlanetInfo();
	}
	
	//--------------------------------------------------------------------------------------------
	public override void Init()
	{
		base.Init();
		
		if ( planetInfoPrefab != null && planetListPanel != null )
		{
			PlanetDataManager planetData = SingletonClass<PlanetDataManager>.Instance;
			planetData.LoadPlanetData();
			// Subscribed before the Initialized check, so data that finishes loading later still
			// builds the list; OnDestroy removes the handler.
			planetData.PlanetDataChangedEvent += InitializePlanetData;
			if ( planetData.Initialized && planetData.LoadComplete )
			{
				InitializePlanetData( planetData );
			}
		}

		profileManager = GameApp.Instance.ProfileManager;
	}
	
	//--------------------------------------------------------------------------------------------
	public override void OnEnter()
	{
		base.OnEnter();

		if( gameMode == PlanetGameMode.Campaign )
		{
			// Switches to local progress before the resume check in Update reads MissionProgress.
			profileManager.PlayerProfile.SwitchToLocalMissionProgress();
			checkIsMissionStarted = true;
		}

		if ( planetInfo != null )
		{
			for ( int p = 0; p < planetInfo.Length; ++p )
			{
				if ( planetInfo[p] != null )
				{
					planetInfo[p].UpdatePower();
				}
			}
		}
	}
	
	//--------------------------------------------------------------------------------------------
	private PlanetInfo InstantiatePlanetInfo()
	{
		PlanetInfo script = SingletonMonoBehavior<Loader>.Instance.InstantiateObject( planetInfoPrefab ) as PlanetInfo;
		
		// Destroy any UI floaters
		UIPanel[] panels = script.GetComponentsInChildren<UIPanel>();
		foreach ( UIPanel panel in panels )
		{
			SingletonMonoBehavior<Loader>.Instance.DestroyObject( panel );
		}
		
		return script;
	}
	
	//--------------------------------------------------------------------------------------------
	private void InitializePlanetData( PlanetDataManager data )
	{
		// Each data change rebuilds everything, so the old entries are destroyed first to avoid
		// duplicates.
		CleanUpPlanetInfo();
		
		string format = Localization.instance.Get( "Mission" );
		
		planetListPanel.AddColumn();
		
		int numPlanets = data.GetNumPlanets( gameMode );
		planetInfo = new PlanetInfo[numPlanets+1];
		int bestPlanetIdx = 0;
		int bestMissionIdx = 0;
		for ( int p = 0; p < numPlanets; ++p )
		{
			//Planet info
			planetInfo[p] = InstantiatePlanetInfo();
			
			// Capped by the buttons the prefab provides. For example, 6 missions in the data but 5
			// buttons gives 5, and the sixth mission gets no entry.
			int planetMissions = Mathf.Min( data.GetNumMissions( p, gameMode ), planetInfo[p].InfoCount );
			planetInfo[p].SetPlanetInfo( data.GetPlanetName( p, gameMode ), data.GetPlanetName( p, gameMode ) + "_Desc" , data.GetPlanetIconName( p, gameMode ), planetMissions, data.GetRecommendedPower( p, gameMode ) );
			
			//Mission info
			for ( int m = 0; m < planetMissions; ++m )
			{
				MissionStatus.Status status = GetMissionStatus( p, m, data );
				if ( status != MissionStatus.Status.Locked )
				{
					// Overwritten for each mission that is not locked, so this ends at the last
					// one in planet-then-mission order. If every mission is locked it stays at 0,
					// 0.
					bestPlanetIdx = p;
					bestMissionIdx = m;
				}
				planetInfo[p].SetMissionInfo( p, m, format + " " + (m+1), status, data.GetSceneName( p, m, gameMode ), gameMode );
				planetInfo[p][m].gameObject.SetActiveRecursively( true );
				planetInfo[p][m].SetShell( parent );
			}
			planetListPanel.AddItem( planetInfo[p].gameObject, 0, "Planet"+p );
		}

		planetListPanel.SetSelection( 0, bestPlanetIdx );

		if ( nextMissionIndicatorPrefab != null )
		{
			// The indicator is added only if that mission's status is exactly Unlocked; any other
			// status gets no marker.
			MissionStatus.Status nextMissionStatus = GetMissionStatus( bestPlanetIdx, bestMissionIdx, data );
			if ( nextMissionStatus == MissionStatus.Status.Unlocked )
			{
				GameObject nextIndicator = (GameObject)SingletonMonoBehavior<Loader>.Instance.InstantiateObject( nextMissionIndicatorPrefab );
				nextIndicator.transform.parent = planetInfo[bestPlanetIdx][bestMissionIdx].gameObject.transform;
				nextIndicator.transform.localPosition = Vector3.zero;
			}
		}
		// SetActiveRecursively(false) forces every descendant, including the planet blocks just
		// added, inactive as well.
		if ( !planetListPanel.gameObject.active ) // we should have already initialized the list - disable it.
		{
			planetListPanel.gameObject.SetActiveRecursively( false );
		}
	}
	
	//--------------------------------------------------------------------------------------------
	private MissionStatus.Status GetMissionStatus( int planet, int mission, PlanetDataManager data )
	{
		// The profile's status comes first. A Locked status is raised to Unlocked when the planet
		// data's unlock rule allows it; other statuses pass through unchanged.
		MissionStatus.Status status = GameApp.Instance.ProfileManager.PlayerProfile.MissionStatusInfo.GetMissionStatus( planet, mission, gameMode );
		if ( status == MissionStatus.Status.Locked )
		{
			bool isUnlocked = data.IsMissionUnlocked( planet, mission, gameMode );
			if ( isUnlocked )
			{
				status = MissionStatus.Status.Unlocked;
			}
		}
		
		return status;
	}
	
	//--------------------------------------------------------------------------------------------
	private void CleanUpPlanetInfo()
	{
		if ( planetListPanel != null )
		{
			planetListPanel.Clear();
		}
		
		if ( planetInfo != null )
		{
			foreach( PlanetInfo info in planetInfo )
			{
				if ( info != null )
				{
					SingletonMonoBehavior<Loader>.Instance.DestroyObject( info );
				}
			}
		}
		
		// Cleared even though the array had an extra null slot, so later loops see no planets
		// until the next rebuild.
		planetInfo = null;
	}
	
	private void Update()
	{
		if ( checkIsMissionStarted )
		{
			// The check waits until the menu's controller is Active, then runs once. The flag is
			// cleared whether or not a started mission was found.
			if ( Controller.State == ControlStateController.ControlState.Active )
			{
				if ( profileManager.PlayerProfile.MissionProgress.IsMissionStarted() )
				{
					parent.popupManager.ShowYesNoPopup( Localization.instance.Get("Resume_Mission"), ( ResumeMission ), ( NotResumeMission ) );
				}
				
				checkIsMissionStarted = false;
			}
		}
	}
	
	private void ResumeMission( object notUsed )
	{
		// A finished mission goes to the wrap-up menu. Otherwise, planet, mission and campaign
		// mode are copied into GameSettings, and the mission's scene is loaded together with the
		// HUD scene.
		if( profileManager.PlayerProfile.MissionProgress.MissionSuccess() )
		{
			//show the coins
			SingletonClass<GameSettings>.Instance.LoadMenuScene("Menu_V2_Scene", ShellManager.InitialMenu.WrapUp);
		}
		else
		{
			SingletonClass<GameSettings>.Instance.Planet = profileManager.PlayerProfile.MissionProgress.Planet;
			SingletonClass<GameSettings>.Instance.Mission = profileManager.PlayerProfile.MissionProgress.Mission;
			SingletonClass<GameSettings>.Instance.GameMode = PlanetGameMode.Campaign;

			string scenename = SingletonClass<PlanetDataManager>.Instance.GetSceneName( SingletonClass<GameSettings>.Instance.Planet,  SingletonClass<GameSettings>.Instance.Mission, PlanetGameMode.Campaign );
			SingletonClass<GameSettings>.Instance.LoadGameplayScene( scenename, "HUD_Scene" );
		}
	}

	private void NotResumeMission( object notUsed )
	{
		// Declining the prompt clears the saved progress, so the prompt does not appear again for
		// that mission.
		profileManager.PlayerProfile.MissionProgress.Clear();
	}
}
