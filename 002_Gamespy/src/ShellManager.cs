/*
 * Drives the main menu scene, from first load through menu navigation and on to starting a co-op
 * match. Start primes every menu, waits for the scene to load, hooks profile events, then sets
 * loaded so Update can begin. Update runs one pipeline per frame: it waits out menu transitions,
 * services popups and queued messages, and steps the multiplayer handshake. That handshake packs a
 * binary profile header, checks every remote header and then loads the gameplay scene. The button
 * handlers all go through SetActiveMenu, which dismisses the current menu, brings in the new one
 * and blocks input until Update sees the new controller become Active.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


[AddComponentMenu("")]
public class ShellManager : SingletonMonoBehavior<ShellManager>
{
	public Camera camera2dOverlays;
	public Camera camera2d;
	public Camera camera3d;
	public StateMachine bro1;
	public StateMachine bro2;
	/// <summary>
	/// The bro whose GunManager SwitchWeaponPressed uses. It stays null until Start or
	/// SetActiveMenu assigns bro1.
	/// </summary>
	private StateMachine activeBro;

	public PlayerInfoBar menuInfoBar;
	public ShellMenu mainMenu;
	public ShellMenu armoryV2Menu;
	public ShellMenu planetV2Menu_SP;
	public ShellMenu planetV2Menu_COOP;
	public ShellMenu tournamentMenu;

	public ShellMenu samsungMagnetMenu;

	public ShellMenu wrapupV2Menu;
	public ShellMenu brotherhoodMenu;
	public ShellMenu recommendationMenu;
	public ShellMenu collectionsMenu;
	public ShellMenu blackMarketMenu;

	public ControlStateController bankPopupControl;
	public BankPopup bankPopupPanel;
	public ControlStateController optionsPopupControl;
	public OptionsPopup optionsPopupPanel;
	public ControlStateController menuBackgroundControl;

	public Collider blockInputCollider;

	public PopupsQueueManager popupManager;

	public AutoMatchStatusPopUp m_AutoMatchStatusPopUp;

	/// <summary>
	/// Menu currently shown. It changes only through SetActiveMenu, and Update reads it to end a
	/// transition and to gate the back key.
	/// </summary>
	private ShellMenu activeMenu;
	public ShellMenu ActiveMenu
	{
		get { return this.activeMenu; }
	}
	/// <summary>
	/// Stack of menus to return to. The Forward* and MissionRecommendation handlers push the
	/// current menu, and BackButtonPressed pops the last entry.
	/// </summary>
	private List<ShellMenu> backHistory = new List<ShellMenu>();

	// Flags to disable popups
	private bool itemPopupsEnabled = true;
	private bool levelPopupsEnabled = true;

	// for pop-up
	private bool loaded;
	/// <summary>
	/// Set by SetActiveMenu. Update clears it once the new menu's controller is missing or Active,
	/// and skips everything else until then.
	/// </summary>
	private bool inTransition;
	
	/// <summary>
	/// True when the local player joined by invitation (INVITED_SET_PROFILE). It goes into the sent
	/// header's bool byte and is used again when the mission is picked.
	/// </summary>
	private bool invited;
	
	// for easier access
	private WrapupV2Menu wrapupV2;
	private RecommendationMenu recommendationControl;
	
	// cached references
	private BroListManager broListManager;
	private ProfileManager profileManager;
	private GServeManager gserveManager;
	private PlanetDataManager planetData;
	private Multiplayer multiplayer;
	/// <summary>
	/// Guards the cancel popup during the profile exchange so it is shown once per exchange, not
	/// every frame.
	/// </summary>
	private bool showingMPCancelPopup;
	/// <summary>
	/// Seconds left before OnCancelAutoMatch runs after an error popup. Zero means no countdown is
	/// pending.
	/// </summary>
	private float disconnectCountdown;
	/// <summary>
	/// Tells the Co-op analytics event whether this player was the invitee or the inviter.
	/// </summary>
	private bool invitedToMultiplayer;

	/// <summary>
	/// Entry state that SetupState reads from GameSettings.MenuEntryState once Start finishes.
	/// </summary>
	public enum InitialMenu
	{
		Main,
		Store,
		WrapUp,
		MultiplayerNextMission
	}
	
	/// <summary>
	/// Caches the manager singletons used by every later method, so it must run before Start and
	/// Update touch profileManager or multiplayer.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		
		broListManager = GameApp.Instance.BroListManager;
		profileManager = GameApp.Instance.ProfileManager;
		gserveManager = GameApp.Instance.GServeManager;
		planetData = PlanetDataManager.Instance;
		multiplayer = Multiplayer.Instance;
		
		if (GameApp.Instance.IsChordEnabled())
		{
			// back from multiplayer to the menus.
			if (multiplayer.State == Multiplayer.MultiplayerState.IDLE || multiplayer.State == Multiplayer.MultiplayerState.LOST_CONNECTION)
			{
				AndroidMagnetWrapper.Instance.state = AndroidMagnetWrapper.MagnetGameState.InMenus;
			}		
		}
		
		
		// Fix multiplayer aiming.
		Camera mainCam = this.transform.FindChild("Camera").GetComponent<Camera>();
		// Clears bit 26 of the culling mask, so objects on layer 26 are not drawn by this camera
		// and every other layer is kept.
		mainCam.cullingMask = mainCam.cullingMask & ~(1 << 26);
	}


	/// <summary>
	/// Runs as a coroutine. It primes each menu with Init and an immediate bring-in, loads both
	/// bros, dismisses every menu at once, then waits for the scene before calling SetupState.
	/// Update does nothing until loaded is set near the end.
	/// </summary>
	private IEnumerator Start()
	{
		// Block input each frame until enter transitions are finished.
		blockInputCollider.enabled = true;

		// Initialize everything.
		// Needs InitialMenu selection from previous scene to set correct state.
		
		// Initialize / Prime states and subcontrollers
		if (menuInfoBar.Controller != null)
		{
			menuInfoBar.Controller.BringInImmediate(true);
			
		}
		menuInfoBar.ShowMenuBackButton(true);
		menuInfoBar.ShowMoneyPanel(true);
		
		if (mainMenu != null)
		{
			mainMenu.Init();
			if (mainMenu.Controller != null)
			{
				mainMenu.Controller.BringInImmediate(true);
				
			}
		}
		if (armoryV2Menu != null)
		{
			armoryV2Menu.Init();
			if (armoryV2Menu.Controller != null)
			{
				armoryV2Menu.Controller.BringInImmediate(true);
			}
		}
		if (planetV2Menu_SP != null)
		{
			planetV2Menu_SP.Init();
			if (planetV2Menu_SP.Controller != null)
			{
				planetV2Menu_SP.Controller.BringInImmediate(true);
				
			}
		}
		if (planetV2Menu_COOP != null)
		{
			planetV2Menu_COOP.Init();
			if (planetV2Menu_COOP.Controller != null)
			{
				planetV2Menu_COOP.Controller.BringInImmediate(true);				
			}
		}
		if (tournamentMenu != null)
		{
			tournamentMenu.Init();
			if (tournamentMenu.Controller != null)
			{
				tournamentMenu.Controller.BringInImmediate(true);
			}
		}
		// When Chord is enabled and no match-list menu is assigned, one is instantiated from
		// Resources and parented under the 2D UI camera. It is deactivated before the usual Init
		// and bring-in.
		if (GameApp.Instance.IsChordEnabled())
		{
			if (samsungMagnetMenu == null)
			{
				GameObject mainObj = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/SamsungChordMenu/SamsungChordMatchListMenu"));
				samsungMagnetMenu = mainObj.GetComponent<ShellMenu>();
				samsungMagnetMenu.transform.parent = GameObject.Find("UI Root (2D)").transform.FindChild("Camera");		
				samsungMagnetMenu.gameObject.SetActiveRecursively(false);			
			}
			
			if (samsungMagnetMenu != null)
			{
				samsungMagnetMenu.Init();
				if (samsungMagnetMenu.Controller != null)
				{
					samsungMagnetMenu.Controller.BringInImmediate(true);				
				}
			}
		}
		
		if (brotherhoodMenu != null)
		{
			brotherhoodMenu.Init();
			if (brotherhoodMenu.Controller != null)
			{
				brotherhoodMenu.Controller.BringInImmediate(true);
			}
		}
		if (wrapupV2Menu != null)
		{
			wrapupV2Menu.Init();
			if (wrapupV2Menu.Controller != null)
			{
				wrapupV2Menu.Controller.BringInImmediate(true);
			}

			wrapupV2 = wrapupV2Menu as WrapupV2Menu;
		}
		if (recommendationMenu != null)
		{
			recommendationMenu.Init();
			if (recommendationMenu.Controller != null)
			{
				recommendationMenu.Controller.BringInImmediate(true);
			}

			recommendationControl = recommendationMenu as RecommendationMenu;
		}
		if (collectionsMenu != null)
		{
			collectionsMenu.Init();
			if (collectionsMenu.Controller != null)
			{
				collectionsMenu.Controller.BringInImmediate(true);
			}
		}
		if (blackMarketMenu != null)
		{
			blackMarketMenu.Init();
			if (blackMarketMenu.Controller != null)
			{
				blackMarketMenu.Controller.BringInImmediate(true);
			}
		}
		
		if (menuBackgroundControl != null)	
		{
			menuBackgroundControl.BringInImmediate();
		}

		// Waits 0.2 seconds between priming the menus and loading the bros.
		yield return new WaitForSeconds(0.2f);

		// Set brothers
		// Cached the calling game object and don't create ours anymore...
		if (bro1 != null)
		{	
		 	// Applies the player profile's loadout before sending Load, so Load sees the equipped
		 	// items. Menu_Idle is set only if it is not already active.
		 	profileManager.PlayerProfile.EquipBroLoadout(bro1.gameObject);
			bro1.SendMessage("Load");
			if (!bro1.IsStateActive("Menu_Idle"))
        	{
	        	bro1.SetStateActive("Menu_Idle");
			}
			
			// Set the gun to the weapon index specified in the PlayerData...
			GunManager gunMan = bro1.GetComponent<GunManager>();
			if (gunMan != null)
			{
				gunMan.SetInitialGunIndex(profileManager.PlayerProfile.PlayerData.CurrentWeapon); // set bro1's current weapon
			}		
		}
		
		if (bro2 != null)
		{
			profileManager.AiProfile.EquipBroLoadout(bro2.gameObject);
			bro2.SendMessage("Load");
			if (!bro2.IsStateActive("Menu_Idle"))
        	{
	        	bro2.SetStateActive("Menu_Idle");
			}
		}

		// Hide all menus
		if (menuInfoBar.Controller != null)
		{
			// Every menu was brought in only to prime it. All are now dismissed at once, so none
			// is visible until SetupState picks one.
			menuInfoBar.Controller.DismissImmediate();
		}
		menuInfoBar.HideMenuBackButton(true);
		
		if (mainMenu != null && mainMenu.Controller != null)
		{
			mainMenu.Controller.DismissImmediate();
		}
		if (armoryV2Menu != null && armoryV2Menu.Controller != null)
		{
			armoryV2Menu.Controller.DismissImmediate();
		}
		if (planetV2Menu_SP != null && planetV2Menu_SP.Controller != null)
		{
			planetV2Menu_SP.Controller.DismissImmediate();
		}
		if (planetV2Menu_COOP != null && planetV2Menu_COOP.Controller != null)
		{
			planetV2Menu_COOP.Controller.DismissImmediate();
		}
		if (tournamentMenu != null && tournamentMenu.Controller != null)
		{
			tournamentMenu.Controller.DismissImmediate();
		}
		
		if (GameApp.Instance.IsChordEnabled() && samsungMagnetMenu != null && samsungMagnetMenu.Controller != null)
		{
			samsungMagnetMenu.Controller.DismissImmediate();
		}
		
		if (brotherhoodMenu != null && brotherhoodMenu.Controller != null)
		{
			brotherhoodMenu.Controller.DismissImmediate();
		}
		if (wrapupV2Menu != null && wrapupV2Menu.Controller != null)
		{
			wrapupV2Menu.Controller.DismissImmediate();
		}
		if (recommendationMenu != null && recommendationMenu.Controller != null)
		{
			recommendationMenu.Controller.DismissImmediate();
		}
		if (collectionsMenu != null && collectionsMenu.Controller != null)
		{
			collectionsMenu.Controller.DismissImmediate();
		}
		if (blackMarketMenu != null && blackMarketMenu.Controller != null)
		{
			blackMarketMenu.Controller.DismissImmediate();
		}
		
		// Wait until the menu scene has fully loaded before entering the next state
		yield return StartCoroutine(GameSettings.Instance.WaitForSceneToLoad());

		// Each part should be initialized and hidden, time to bring in the first one.
		profileManager.PlayerProfile.NewCollectionEvent += OnCollectionComplete;
		profileManager.PlayerProfile.NewItemEvent += OnNewItem;
		profileManager.PlayerProfile.LevelUpEvent += OnLevelUp;

		// Events are hooked only after the scene has loaded. OnDestroy removes the same three
		// handlers.
		menuInfoBar.UpdateInfoBar = true;
		loaded = true;
		
		activeBro = bro1;

		GameSettings.Instance.OnSceneLoadComplete();
		// activeBro must be set first, because the entry state may open a menu that switches
		// weapons.
		SetupState(GameSettings.Instance.MenuEntryState);

		Debug.Log("~~~~~~~~~~jumping!~~~~~~~~~~~");
		// A pending jump flag opens the co-op planet menu in one-button mode, then clears the flag
		// so it fires once.
		if(NotificationStatus.gm_bIsJumpToMultiGame)
		{
			Debug.Log("~~~~~~~~~~jumping! succ~~~~~~~~~~~");
			PlanetV2CooperativePressed_Magnet();
			NotificationStatus.gm_bIsJumpToMultiGame = false;
		}
	}
	
	/// <summary>
	/// Shows the connecting popup only when none is cached, and returns the cached one otherwise.
	/// Update also overwrites the cache when it starts a match search.
	/// </summary>
	public AutoMatchStatusPopUp GetPopWindow()
	{
		if( m_AutoMatchStatusPopUp == null )
		{
			m_AutoMatchStatusPopUp = popupManager.ShowAutoMatchStatusPopUp( Localization.instance.Get( "menu_multiplayer_connecting" ), this.OnCancelAutoMatch );
		}
		return m_AutoMatchStatusPopUp;
	}
	
	/// <summary>
	/// Unhooks the profile events added in Start. The null checks cover a destroy that happens
	/// before Awake cached profileManager.
	/// </summary>
	public override void OnDestroy()
	{
		base.OnDestroy();
		
		if (profileManager != null && profileManager.PlayerProfile != null)
		{
			profileManager.PlayerProfile.NewCollectionEvent -= OnCollectionComplete;
			profileManager.PlayerProfile.NewItemEvent -= OnNewItem;
			profileManager.PlayerProfile.LevelUpEvent -= OnLevelUp;
		}
	}


	/// <summary>
	/// Per-frame pipeline in this order: load gate, transition gate, loading screen and bank popup
	/// gates, message processing, multiplayer state handling, back key, invites. Each early return
	/// skips every later stage for that frame.
	/// </summary>
	private void Update()
	{
		if (!loaded)
		{
			return;
		}

		if (inTransition)
		{
			// The transition ends when the new menu has no controller or its controller reports
			// Active, and only then is input unblocked.
			if (activeMenu.Controller == null || activeMenu.Controller.State == ControlStateController.ControlState.Active)
			{
				inTransition = false;
				blockInputCollider.enabled = false;
			}
			return;
		}

		// Don't process input while the loading screen is up.
		if (GameSettings.Instance.LoadingScreenOpen)
		{
			return;
		}
		
		// Don't process input while the bank pop-up control is up.
		if (!bankPopupControl.Dismissed())
		{
			// While the bank popup is open, the only other work done is servicing a pending
			// purchase request.
			if (PlayHavenHandler.Instance.PendingIAPRequest)
			{
				PlayHavenHandler.Instance.ServicePendingIAP(popupManager);
			}
			return;
		}

		// Check for completion of achievements and rewards
		int numMsgs = profileManager.GetNumGServeMessages();
		if (numMsgs > 0)
		{
			// Remove acked messages.
			WELBELIXMessageQueue q = WELBELIX.LocalUser.GetMessageQueue();
			if (q != null)
			{
				numMsgs = Math.Min(numMsgs, q.GetNumMessagesToProcess());
				// Walks from the highest index down to 0 and skips acked messages. Only High
				// priority ones are processed, and each success lowers the stored count. For
				// example, 3 messages with one processed store 2.
				for (int imsg = numMsgs - 1; imsg >= 0; --imsg)
				{
					WELBELIXMessage msg = q.GetMessageByIndex(imsg);
					if (msg.IsAcked()) continue;
					
					if(msg.GetPriority() == WELBELIXMessage.PriorityType.High)  
					{
						if (profileManager.ProcessGServeMessage(msg)){
							numMsgs--;
						}
					}
				}
				profileManager.SetNumGServeMessages(numMsgs);
			}
		}

		// The branches below follow multiplayer.State. The range checks depend on the enum order
		// from FINDING_MATCH up to READY_TO_LOAD.
		Multiplayer.MultiplayerState mpState = multiplayer.State;

		// With && binding tighter than ||, INVITED_SET_PROFILE enters this branch even when
		// InitiateMultiplayer is false. IDLE and FINDING_MATCH enter only when it is true.
		if ((GameSettings.Instance.InitiateMultiplayer && mpState == Multiplayer.MultiplayerState.IDLE) ||
			(GameSettings.Instance.InitiateMultiplayer && mpState == Multiplayer.MultiplayerState.FINDING_MATCH ||
			mpState == Multiplayer.MultiplayerState.INVITED_SET_PROFILE))
		{
			//send profile here and wait to load with other players until they ready too
			string profileStr = profileManager.PlayerProfile.ProfileToJsonString();
			// The profile JSON is encoded as UTF-16 (Encoding.Unicode). The receiving side decodes
			// it with the same encoding.
			byte[] profileBuffer = System.Text.Encoding.Unicode.GetBytes(profileStr);
			byte[] versionBuffer  = SingletonMonoBehavior<Loader>.Instance.BundleVersionData.ToByteStream();
			
			// The header is 21 bytes: five 4-byte ints (planet, mission, major, minor, micro) and
			// one bool byte, followed by the bundle version bytes and then the profile bytes.
			int buffSize = 21 + versionBuffer.Length + profileBuffer.Length;
			byte[] buff = new Byte[buffSize];
			int cur = 0;
			// An invitee sends -1 for planet and mission. Receivers treat -1 as "no preference"
			// and skip the range check for it.
			int planet = mpState == Multiplayer.MultiplayerState.INVITED_SET_PROFILE ? -1 : GameSettings.Instance.Planet;
			int mission = mpState == Multiplayer.MultiplayerState.INVITED_SET_PROFILE ? -1 : GameSettings.Instance.Mission;
			int versionMajor = int.Parse(AppConfig.GetGameVersionMajor());
			int versionMinor = int.Parse(AppConfig.GetGameVersionMinor());
			int versionMicro = int.Parse(AppConfig.GetGameVersionMicro());
			
			invited = (mpState == Multiplayer.MultiplayerState.INVITED_SET_PROFILE);
			
			BitConverter.GetBytes(planet).CopyTo(buff, cur);
			cur += 4;
			BitConverter.GetBytes(mission).CopyTo(buff, cur);
			cur += 4;
			BitConverter.GetBytes(versionMajor).CopyTo(buff, cur);
			cur += 4;
			BitConverter.GetBytes(versionMinor).CopyTo(buff, cur);
			cur += 4;
			BitConverter.GetBytes(versionMicro).CopyTo(buff, cur);
			cur += 4;
			// BitConverter writes a bool as a single byte, so the offset advances by 1, not 4.
			BitConverter.GetBytes(invited).CopyTo(buff, cur);
			cur++;
			//version data for DLC
			versionBuffer.CopyTo(buff, cur);
			cur += versionBuffer.Length;
			
			profileBuffer.CopyTo(buff, cur);
			cur += profileBuffer.Length;
			
			if (mpState == Multiplayer.MultiplayerState.INVITED_SET_PROFILE)
			{
				multiplayer.SetPlayerProfile(buff, false);
				invitedToMultiplayer = true;
			}
			else
			{
				// Packs the version and the planet into one match-group key, one byte each. For
				// example, version 1.2.3 on planet 4 gives 0x01020304, so only peers with the same
				// key are matched.
				int matchGroup = (byte)versionMajor << 24 | (byte)versionMinor << 16 | (byte)versionMicro << 8 | (byte)GameSettings.Instance.Planet;
				// Searches for a match with both arguments set to 2, then shows the connecting
				// popup, which can cancel the search.
				multiplayer.FindMultiplayerMatch(buff, 2, 2, (uint)matchGroup, false);
				invitedToMultiplayer = false;
				m_AutoMatchStatusPopUp = popupManager.ShowAutoMatchStatusPopUp(Localization.instance.Get("menu_multiplayer_connecting"), this.OnCancelAutoMatch );
			}
			
			GameSettings.Instance.InitiateMultiplayer = false;
		}
		else if (mpState >= Multiplayer.MultiplayerState.FINDING_MATCH && 
			mpState < Multiplayer.MultiplayerState.READY_TO_LOAD)
		{
			//trading profiles and in between
			if (!showingMPCancelPopup)
			{
				// Dismiss pop up...
				if( AutoMatchStatusPopUp.Instance != null )
				{
					AutoMatchStatusPopUp.Instance.Dismiss();
				}
				popupManager.ShowCancelPopup(Localization.instance.Get("Multiplayer_ExchangingPlayerInfo"), OnCancelAutoMatch);
				showingMPCancelPopup = true;
			}
			// Keeps the countdown at zero during the exchange, so a countdown left from an earlier
			// attempt cannot fire.
			disconnectCountdown = 0.0f;
		}
		else if (mpState == Multiplayer.MultiplayerState.READY_TO_LOAD)
		{
			//got profiles!  wait a sec
			if (disconnectCountdown > 0.0f)
			{
				// After an error popup, the countdown drops by the frame time. When it reaches
				// zero the match is cancelled and the counter is reset.
				disconnectCountdown -= Time.deltaTime;
				if (disconnectCountdown <= 0.0f)
				{
					OnCancelAutoMatch(null);
					disconnectCountdown = 0.0f;
				}
			}
			else
			{
				int numPlayers = multiplayer.GetNumberPlayers();
				
				// Too many players: closes the cancel popup, shows an error and starts the
				// 2-second countdown to disconnect.
				if (numPlayers > Multiplayer.maximumPlayers)
				{
					popupManager.DismissCancelPopup();
					showingMPCancelPopup = false;
					disconnectCountdown = 2.0f;
					popupManager.ShowOkPopup(Localization.instance.Get("Multiplayer_MaxPlayersExceeded"));
				}
				else
				{
					int planet = GameSettings.Instance.Planet;
					// An invitee starts at NumMissionMax so that the lowest mission offered by an
					// accepted peer wins. A host starts from its own mission.
					int mission = invited ? PlanetDataManager.NumMissionMax : GameSettings.Instance.Mission;
					
					//make sure everyone is at least as far along as this player, so they can play the correct level
					int numDelay = invited ? 1 : 0;
					int versionMajor = int.Parse(AppConfig.GetGameVersionMajor());
					int versionMinor = int.Parse(AppConfig.GetGameVersionMinor());
					int versionMicro = int.Parse(AppConfig.GetGameVersionMicro());
					bool isOlderVersion = false;
					bool isNewerVersion = false;
					bool versionDataOutOfDate = false;
					
					List<string> newerAliases = new List<string>();
					
					//compare the DLC version data of each player with the host's, and only accept the ones that match
					byte[] hostVersionData = SingletonMonoBehavior<Loader>.Instance.BundleVersionData.ToByteStream();
					
					// Index 0 is skipped, and each remote header is parsed in the order it was
					// written. The error flags stay set once raised, so after the first mismatch
					// no later profile is unpacked.
					for (int i = 1; i < numPlayers; i++)
					{
						byte[] buff = multiplayer.GetPlayerProfile(i);
						int off = 0;
						
						// A missing buffer or one shorter than header plus version data counts as
						// out of date, and nothing is read from it.
						if (buff == null || buff.Length < 21 + hostVersionData.Length)
						{
							versionDataOutOfDate = true;
							continue;
						}
						
						int profilePlanet = BitConverter.ToInt32(buff, off);
						off += 4;
						int profileMission = BitConverter.ToInt32(buff, off);
						off += 4;
						int profileVersionMajor = BitConverter.ToInt32(buff, off);
						off += 4;
						int profileVersionMinor = BitConverter.ToInt32(buff, off);
						off += 4;
						int profileVersionMicro = BitConverter.ToInt32(buff, off);
						off += 4;
						bool profileInvited = BitConverter.ToBoolean(buff, off);
						off++;
						
						// Compares major, then minor, then micro. For example, local 1.2.0 against
						// remote 1.3.0 sets isOlderVersion, while remote 1.1.9 adds that player's
						// alias to newerAliases.
						if (versionMajor < profileVersionMajor ||
							(versionMajor == profileVersionMajor && versionMinor < profileVersionMinor) ||
							(versionMajor == profileVersionMajor && versionMinor == profileVersionMinor && versionMicro < profileVersionMicro))
						{
							isOlderVersion = true;
						}
						
						if (versionMajor > profileVersionMajor ||
							(versionMajor == profileVersionMajor && versionMinor > profileVersionMinor) ||
							(versionMajor == profileVersionMajor && versionMinor == profileVersionMinor && versionMicro > profileVersionMicro))
						{
							newerAliases.Add(multiplayer.GetPlayerAlias(i));
							isNewerVersion = true;
						}
						
						// The bundle version bytes start right after the 21-byte header and must
						// match the local bytes.
						if (!SingletonMonoBehavior<Loader>.Instance.BundleVersionData.CompareToByteStream(hostVersionData, 0, buff, off))
						{
							versionDataOutOfDate = true;
						}
						
						off += hostVersionData.Length;
						
						// Planet and mission values other than -1 must fall within the arcade
						// planet count and NumMissionMax. Otherwise the data is treated as out of
						// date.
						if (profilePlanet != -1 && (profilePlanet < 0 || profilePlanet >= planetData.GetNumPlanets(PlanetGameMode.Arcade)))
						{
							versionDataOutOfDate = true;
						}
						
						if (profileMission != -1 && (profileMission < 0 || profileMission >= PlanetDataManager.NumMissionMax))
						{
							versionDataOutOfDate = true;
						}
						
						if (profileInvited)
						{
							numDelay++;
						}
						
						// Only while no error has been seen is the rest of the buffer decoded as a
						// profile, loaded, stored in slot i and locked. Planet takes the last
						// accepted non-(-1) value, and mission takes the minimum.
						if (!isOlderVersion && !isNewerVersion && !versionDataOutOfDate)
						{
							//unpack new profile
							int profileBuffSize = buff.Length - off;
							if (profileBuffSize > 0)
							{
								
								byte[] profileBuff = new byte[profileBuffSize];
								Array.Copy(buff, off, profileBuff, 0, profileBuffSize);
								
								string profileStr = System.Text.Encoding.Unicode.GetString(profileBuff);
								RemoteProfile remoteProfile = Profile.ProfileFromJsonString(profileStr);
								remoteProfile.DoLoad();
								profileManager.SetRemoteProfile(remoteProfile, i);
								remoteProfile.SetLocked(true);
							}
							
							if (profilePlanet != -1)
							{
								planet = profilePlanet;
							}
							
							if (profileMission != -1 && profileMission < mission)
							{
								mission = profileMission;
							}
						}
					}
					
					// numDelay counts invited players, including the local one. When every player
					// was invited, nobody chose a level, so play starts at planet 0, mission 0.
					// For example, 2 players who were both invited give 2 == 2.
					if (numDelay == numPlayers)
					{
						planet = 0;
						mission = 0;
					}
					
					popupManager.DismissCancelPopup();
					showingMPCancelPopup = false;
					
					// Only one error is reported, in priority order: older version, then newer
					// version, then bundle mismatch. Each starts the 2-second disconnect
					// countdown.
					if (isOlderVersion)
					{
						disconnectCountdown = 2.0f;
						popupManager.ShowOkPopup(Localization.instance.Get("Multiplayer_OlderVersion"));
					}
					else if (isNewerVersion)
					{
						disconnectCountdown = 2.0f;
						string text = string.Empty;
						// The localized format is chosen by how many players have a newer version.
						if (newerAliases.Count == 1)
						{
							text = string.Format(Localization.instance.Get("Multiplayer_NewerVersion1"), newerAliases[0]);
						}
						else if (newerAliases.Count == 2)
						{
							text = string.Format(Localization.instance.Get("Multiplayer_NewerVersion2"), newerAliases[0], newerAliases[1]);
						}
						else if (newerAliases.Count == 3)
						{
							text = string.Format(Localization.instance.Get("Multiplayer_NewerVersion3"), newerAliases[0], newerAliases[1], newerAliases[2]);
						}
						
						popupManager.ShowOkPopup(text);
					}
					else if (versionDataOutOfDate)
					{
						disconnectCountdown = 2.0f;
						popupManager.ShowOkPopup(Localization.instance.Get("Multiplayer_BundleVersionMismatch"));
					}
					else
					{
						// Success: stores the agreed level and switches to arcade progress with a
						// cleared mission progress. It then logs analytics and loads the gameplay
						// and HUD scenes, and tells multiplayer and the packet manager which level
						// was chosen.
						GameSettings.Instance.Planet = planet;
						GameSettings.Instance.Mission = mission;
						GameSettings.Instance.GameMode = PlanetGameMode.Arcade;
						profileManager.PlayerProfile.SwitchToArcadeMissionProgress();
						profileManager.PlayerProfile.MissionProgress.Clear();
						broListManager.UnhireRemoteProfile();
						
						AnalyticsWrapper.LogEvent("Arcade_Start_Co-op",
						                new object[]{
							GameSettings.Instance.GetProgressFlurryString(),
							"N/A",
							invitedToMultiplayer?"Invitee":"Inviter",
							profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(),
							profileManager.PlayerProfile.Level.ToString()
						});
						
						GameApp.Instance.PostFlurryEvent("Arcade_Start_Co-op");
						
						string sceneName = planetData.GetSceneName(GameSettings.Instance.Planet, GameSettings.Instance.Mission, PlanetGameMode.Arcade);
						GameSettings.Instance.LoadGameplayScene(sceneName, "HUD_Scene");
						multiplayer.Loading();
						
						MultiplayerPacketManager.Instance.Reset();
						MultiplayerPacketManager.Instance.Planet = planet;
						MultiplayerPacketManager.Instance.Mission = mission;
					}
				}
			}
		
		}
		else if (mpState == Multiplayer.MultiplayerState.LOST_CONNECTION)
		{
			// A lost connection closes the cancel popup, tears down the session and tells the
			// player.
			popupManager.DismissCancelPopup();
			showingMPCancelPopup = false;
			OnCancelAutoMatch(null);
			popupManager.ShowOkPopup(Localization.instance.Get("Multiplayer_MatchDisconnect"));
		}
		else if (mpState == Multiplayer.MultiplayerState.IDLE && !multiplayer.PotentialPendingInvite)
		{
			//singleplayer time to check for new downloads or messages etc
			
			//check for downloads and apply
			if (gserveManager.IsUpdateAvailable && !gserveManager.ShouldIgnoreForcedUpdate)
			{
				// Only one of these idle tasks runs per frame, in order. A bundle refresh reloads
				// the menu scene, except during wrapup, and returns before the back-key and invite
				// stages.
				gserveManager.ShowUpgradeDialog(popupManager);
			}
			else if (PlayHavenHandler.Instance.PendingIAPRequest)
			{
				PlayHavenHandler.Instance.ServicePendingIAP(popupManager);
			}
			else if(PlayHavenHandler.Instance.ShowOnResumePlacement)
			{
				PlayHavenHandler.Instance.ShowOnResumePlacement = false;
				PlayHavenHandler.Instance.ShowPlacement("game_launch", false);
			}
			else if (Loader.Instance.BundleRefreshRequested && activeMenu != wrapupV2) // skip bundle refresh when doing wrapup
			{
				GameSettings.Instance.LoadMenuScene("Menu_V2_Scene", Localization.instance.Get("Content_Checking"), InitialMenu.Main);
				return;
			}
		}
		
		// The back key acts only when no popup is queued, wrapup is not showing and options are
		// closed. It cancels the first open dialog found by name, otherwise goes back, otherwise
		// returns to the main menu.
		if (GameApp.IsBackKeyPressed(null) &&
			popupManager.IsEmpty() &&
			activeMenu != wrapupV2Menu &&
			optionsPopupControl.Dismissed())
		{
			GameObject upgradePopup = GameObject.Find("UpgradePowerPopup");
			GameObject insufficientPopup = GameObject.Find("InsufficientPowerPopup");
			GameObject upgradeColorPopup = GameObject.Find("UpgradeColorPopup");
			if(upgradePopup)
			{
				upgradePopup.GetComponent<UpgradeItemDialog>().CancelPressed();
			}
			else if(insufficientPopup)
			{
				insufficientPopup.GetComponent<InsufficientPowerPopup>().CancelPressed();
			}
			else if(upgradeColorPopup)
			{
				upgradeColorPopup.GetComponent<UpgradeColorDialog>().CancelPressed();
			}
			else if (!menuInfoBar.backButton.Dismissed())
			{
				BackButtonPressed();
			}
			else if (activeMenu != mainMenu)
			{
				MenuButtonPressed();
			}
		}
		
		//inivte gsmagnet
		if(GameApp.Instance.isInviteAvailable && !GameApp.Instance.isInInvitedGame && popupManager.IsEmpty() && !GameApp.Instance.IsInMagnetGame())
		{
			// A new invite asks the player first. An invite already agreed to is accepted at once.
			// Either way, OnInivteYes sets isInInvitedGame, which stops this block from running
			// again.
			if(GameApp.Instance.isInviteAgreed == false)
			{
				popupManager.ShowYesNoPopup(string.Format(Localization.instance.Get("mp_game_invite_body"), GameApp.Instance.inviter),OnInivteYes,OnInivteNo);
			}
			else
			{
				OnInivteYes(null);
			}
			
			if(MultiPlayerNotification.Instance)
				MultiPlayerNotification.Instance.CloseNotification();
		}
		//end inivte gsmagnet
	}
	
	/// <summary>
	/// Opens the menu for the entry state. An invited player with multiplayer available and
	/// authenticated starts the session setup first, unless returning to wrapup.
	/// </summary>
	public void SetupState(InitialMenu menuEntryState)
	{
		if (menuEntryState != InitialMenu.WrapUp && multiplayer.State == Multiplayer.MultiplayerState.INVITED_SET_PROFILE && multiplayer.IsAvailable() && multiplayer.IsAuthenticated())
		{
			InitiateMPSession();
		}
		
		switch (menuEntryState)
		{
		case InitialMenu.Main:
			if (menuInfoBar.Controller != null)
			{
				menuInfoBar.Controller.BringIn();
			}
			ReturnToMainMenuPressed();			
			break;
		case InitialMenu.Store:
			if (menuInfoBar.Controller != null)
			{
				menuInfoBar.Controller.BringIn();
			}
			ArmoryV2Pressed();
			break;
		case InitialMenu.WrapUp:
			if (menuInfoBar.Controller != null)
			{
				menuInfoBar.Controller.BringIn();
			}
			WrapupV2MenuSetActive();
			break;
		case InitialMenu.MultiplayerNextMission:
			// Continues a co-op run with the next mission on the same planet and loads it
			// directly, skipping the menus.
			int planet = MultiplayerPacketManager.Instance.Planet;
			int mission = MultiplayerPacketManager.Instance.Mission + 1;		
			
			GameSettings.Instance.Planet = planet;
			GameSettings.Instance.Mission = mission;
			GameSettings.Instance.GameMode = PlanetGameMode.Arcade;
			
			string sceneName = planetData.GetSceneName(planet, mission, PlanetGameMode.Arcade);
			GameSettings.Instance.LoadGameplayScene(sceneName, "HUD_Scene");
			multiplayer.Loading();
			
			MultiplayerPacketManager.Instance.Reset();
			MultiplayerPacketManager.Instance.Mission = mission;
			
			break;
		}
	}
	
	/// <summary>
	/// A null menu is ignored and leaves the state unchanged. Otherwise input is blocked, the old
	/// menu is dismissed and the new one is brought in and entered. Update unblocks input once the
	/// new controller is Active.
	/// </summary>
	public void SetActiveMenu(ShellMenu newActive)
	{
		if (newActive == null)
		{
			return;
		}

		// Disable input until transition is finished. This will be re-enabled in update
		blockInputCollider.enabled = true;
		inTransition = true;
		
		if (activeMenu != null && activeMenu.Controller != null)
		{
			activeMenu.Controller.Dismiss();
		}
		
		activeMenu = newActive;
		if (activeMenu != null)
		{
			if (activeMenu.Controller != null)
			{
				activeMenu.Controller.BringIn();
			}
			
			activeMenu.OnEnter();
		}
		
		// Every menu change resets the weapon target to bro1.
		activeBro = bro1;
	}
	
	/// <summary>
	/// Does nothing before Start has finished loading. Afterwards it refreshes bro2's loadout,
	/// restores specials if unavailable and syncs offline achievements.
	/// </summary>
	public void OnReturnToMainMenu()
	{
		if (!loaded) { return; }
		
		if (!PlayHavenHandler.Instance.ShowOnResumePlacement)
		{	
			PlayHavenHandler.Instance.ShowPlacement("main_menu", false);
		}
				
		if (bro2 != null)
		{
			profileManager.AiProfile.EquipBroLoadout(bro2.gameObject);
			bro2.gameObject.SendMessage("Load", SendMessageOptions.DontRequireReceiver);
		}
		
		// Recover specials if unavailable
		if (!GameApp.Instance.SpecialsManager.SpecialsAvailable)
		{
			GameApp.Instance.SpecialsManager.InitSpecialItems();
		}
		
		// Make sure achievements are synced!
		if (GameApp.Instance.AchievementManager != null)
		{
			GameApp.Instance.AchievementManager.SyncOfflineAchievements();
		}
	}

	// Initiate the flow to begin a multiplayer session
	private void InitiateMPSession()
	{
		// Planet -1 means none chosen. The scan ends on the last planet that has an unlocked first
		// mission, at the last mission before the first locked one. For example, if planet 1 has
		// missions 0–1 unlocked and planet 2 starts locked, the result is planet 1, mission 1.
		if (GameSettings.Instance.Planet == -1)
		{
			// Find mission to fight from remote's profile.
			for (int p = 0; p < planetData.GetNumPlanets(PlanetGameMode.Arcade); ++p)
			{
				for (int m = 0; m < planetData.GetNumMissions(p, PlanetGameMode.Arcade); ++m)
				{
					bool unlocked = profileManager.PlayerProfile.MissionStatusInfo.GetMissionStatus(p, m, PlanetGameMode.Arcade) != MissionStatus.Status.Locked;
					if (unlocked)
					{
						GameSettings.Instance.Planet = p;
						GameSettings.Instance.Mission = m;
					}
					else
					{
						break;
					}
				}
			}
		}
		else
		{
			// With a planet already chosen, only the mission is picked: the last one before the
			// first locked mission. If mission 0 is locked, Mission is left unchanged.
			int p = GameSettings.Instance.Planet;
			for (int m = 0; m < planetData.GetNumMissions(p, PlanetGameMode.Arcade); ++m)
			{
				bool unlocked = profileManager.PlayerProfile.MissionStatusInfo.GetMissionStatus(p, m, PlanetGameMode.Arcade) != MissionStatus.Status.Locked;
				if (unlocked)
				{
					GameSettings.Instance.Mission = m;
				}
				else
				{
					break;
				}
			}
		}
		
		profileManager.PlayerProfile.SwitchToArcadeMissionProgress();
		profileManager.PlayerProfile.MissionProgress.Clear();		
		// Update sees this flag on a later frame and starts the profile exchange.
		GameSettings.Instance.InitiateMultiplayer = true;
	}
	
	/// <summary>
	/// Disconnects the match, clears the popup guard and resets invite data, so Update can show the
	/// exchange popup again next time.
	/// </summary>
	private void OnCancelMPSession(object userData)
	{
		multiplayer.DisconnectMultiplayerMatch();
		showingMPCancelPopup = false;
		
		GameApp.Instance.ResetInviteData();
	}
	
	/// <summary>
	/// Tears down the session, then ends the auto-match component and destroys its object if one
	/// still exists. A missing instance only logs a warning.
	/// </summary>
	private void OnCancelAutoMatch(object userData)
	{
		OnCancelMPSession(null);
		Gamespy_AutoMatch.Term();
		
		if (Gamespy_AutoMatch.Instance == null || Gamespy_AutoMatch.Instance.gameObject == null) 
		{
			Debug.LogWarning ("OnCancelAutoMatch(): GameSpy instance is null.");
			return;
		}
		if(Gamespy_AutoMatch.Instance != null)
			GameObject.DestroyImmediate(Gamespy_AutoMatch.Instance.gameObject);
	}


	//////////////////////
	//Top Bar Functions
	///////////////////////

	public void SwitchWeaponPressed()
	{

		// Cycles the active bro's gun and saves the new index, so Start can restore it through
		// SetInitialGunIndex.
		GunManager gunMan = activeBro.GetComponent<GunManager>();
		if (gunMan != null)
		{
			gunMan.SwitchGun();
			profileManager.PlayerProfile.PlayerData.CurrentWeapon = gunMan.GetCurrentGunIndex(); // save current weapon...
		}
	}

	/// <summary>
	/// Re-equips bro1 from the player profile and reloads it, then starts unloading unused assets.
	/// </summary>
	public void UpdateBro()
	{
		profileManager.PlayerProfile.EquipBroLoadout(bro1.gameObject);
		bro1.SendMessage("Load", SendMessageOptions.DontRequireReceiver);
		StartCoroutine(Loader.Instance.UnloadUnusedAssets());
	}

	public void MoveBros(Transform bro1Pos, Transform bro2Pos)
	{
		MoveBro(bro1, bro1Pos);		
		MoveBro(bro2, bro2Pos);
	}

	public void MoveBro(StateMachine bro, Transform newPos)
	{
		MoveBro(bro, 0.4f, newPos); 
	}

	/// <summary>
	/// Tweens the bro to the target position. A null bro, bro object or target is skipped silently.
	/// The overload without a duration uses 0.4 seconds.
	/// </summary>
	public void MoveBro(StateMachine bro, float duration, Transform newPos)
	{
		if (bro != null && bro.gameObject != null && newPos != null)
		{
			TweenPosition.Begin(bro.gameObject, duration, newPos.position);
		}
	}
	
	public void ShowMoneyPanel()
	{
		menuInfoBar.ShowMoneyPanel(false);
	}

	public void HideMoneyPanel()
	{
		menuInfoBar.HideMoneyPanel(false);
	}
	
	public void RefreshMenuInfoBar()
	{
		menuInfoBar.RefreshInfo();
	}
	
	public void ShowBackButton()
	{
		menuInfoBar.ShowBackButton(false);
	}

	public void ShowMenuButton()
	{
		menuInfoBar.ShowMenuBackButton(false);
	}
	
	private void HideMenuButton()
	{
		menuInfoBar.HideMenuBackButton(false);
	}
	
	private void ShowBackground()
	{
		menuBackgroundControl.BringIn();
	}
	
	private void HideBackground()
	{
		menuBackgroundControl.Dismiss();
	}
	
	///////////////////////
	//Events - Menu Buttons
	///////////////////////

	public void MenuButtonPressed()
	{
		// Call the exit handler for cleanup consistency
		if (activeMenu != null)
		{
			// The current menu's OnExit runs before the main menu is shown. backHistory is left as
			// it is.
			activeMenu.OnExit();
		}
		
		ReturnToMainMenuPressed();
	}

	/// <summary>
	/// OnBack returning true consumes the press. Otherwise OnExit runs and the last stacked menu is
	/// restored, or the main menu if the stack is empty. The menu button comes back once the stack
	/// empties.
	/// </summary>
	public void BackButtonPressed()
	{
		if (activeMenu != null)
		{
			// Check the active menu for any onee off back actions that should happen instead of returning back.
			if (activeMenu.OnBack())
			{
				return;
			}

			// Call the exit handler for cleanup consistency
			activeMenu.OnExit();
		}
		if (backHistory.Count == 0)
		{
			ReturnToMainMenuPressed();
		}
		else
		{
			SetActiveMenu(backHistory[backHistory.Count - 1]);
			backHistory.RemoveAt(backHistory.Count - 1);
			if (backHistory.Count == 0)
			{
				menuInfoBar.ShowMenuBackButton(false);
			}
		}
	}
	
	public void BrotherhoodPressed()
	{
		SetActiveMenu(brotherhoodMenu);
		ShowMenuButton();
	}

	public void BankPressed()
	{
		if(!NativeUtils.IsNetworkAvailable())
			popupManager.ShowOkPopup(Localization.instance.Get("IAP_Failed"), NoConnectionPressed);
		else
		{
		    // Tags the bank popup with where it was opened from. The shell is passed before
		    // BringIn and Init run. Offline, only an error popup is shown.
		    BankPopup.whereWeCameFrom = "TopBar";
			bankPopupPanel.SetShell(this);
			bankPopupControl.BringIn();
			bankPopupPanel.Init();
			PlayHavenHandler.Instance.ShowPlacement("bank_launch", false);
		}
	}

	private void NoConnectionPressed(object notUsed)
	{
	}

	public void OptionsPressed()
	{
		optionsPopupControl.BringIn();
		optionsPopupPanel.Init();
	}
	
	public void ShowConnectingPopup()
	{
		popupManager.ShowAutoMatchStatusPopUp(Localization.instance.Get("menu_multiplayer_connecting"), OnCancelAutoMatch );
	}

	/////////////////////////
	//Events - Main Menu
	/////////////////////////

	public bool SpecialsPopupActive()
	{
		// True only while the black market controller reports Active, not during its transitions.
		return blackMarketMenu.Controller.State == ControlStateController.ControlState.Active;
	}

	public void BlackMarketPressed()
	{
		PlayHavenHandler.Instance.ShowPlacement("black_market_launch", false);
		SetActiveMenu(blackMarketMenu);
		ShowMenuButton();
		HideBackground();
	}

	public void ArmoryV2Pressed()
	{
		SetActiveMenu(armoryV2Menu);
		ShowMenuButton();
	}

	public void PlanetV2SinglePlayerPressed()
	{
		SetActiveMenu(planetV2Menu_SP);
		ShowMenuButton();
	}

	public void PlanetV2CooperativePressed()
	{
		// The co-op menu opened from a button uses the two-button notification style, and the jump
		// from Start uses the one-button style.
		if (GameApp.Instance.IsChordEnabled())
		{
			MultiPlayerNotification.Instance.CurNoteType = MultiPlayerNotification.MULTI_NOTE_TYPE.ENUM_TWO_BUTTON;
		}
		
		SetActiveMenu(planetV2Menu_COOP);
		ShowMenuButton();
	}

	public void TournamentPressed()
	{
		// Tournaments need both device network and an Online WELBELIX connection. Each failure
		// shows its own popup and the menu stays where it is.
		if (!NativeUtils.IsNetworkAvailable())
		{
			popupManager.ShowOkPopup(Localization.instance.Get("Tournaments_UserOffline"));
			return;
		}
		if (WELBELIX.GetNetworkConnectionState() != WELBELIXConnection.NetworkConnectionState.Online)
		{
			popupManager.ShowOkPopup(Localization.instance.Get("Tournaments_GserveOffline"));
			return;
		}
		
		SetActiveMenu(tournamentMenu);
		ShowMenuButton();
		HideBackground();
	}
	
	public void PlanetV2CooperativePressed_Magnet()
	{
		if (GameApp.Instance.IsChordEnabled())
		{
			MultiPlayerNotification.Instance.CurNoteType = MultiPlayerNotification.MULTI_NOTE_TYPE.ENUM_ONE_BUTTON;
		}
		SetActiveMenu(planetV2Menu_COOP);
		ShowMenuButton();
	}
	
	public void SamsungMagnetPressed()
	{
		SetActiveMenu(samsungMagnetMenu);
		ShowMenuButton();
	}
	
	/////////////////////////
	//Events - AEMS
	/////////////////////////

	public void MissionRecommendationPressed(int planet, int mission, PlanetGameMode gameMode)
	{
		// Pushes the current menu so Back returns here. The recommendation menu is activated
		// before SetMissionInfo fills in its mission.
		backHistory.Add(activeMenu);
		SetActiveMenu(recommendationMenu);
		recommendationControl.SetMissionInfo(planet, mission, gameMode);
		ShowBackButton();
	}
	
	public void ForwardToArmoryPressed()
	{
		backHistory.Add(activeMenu);
		SetActiveMenu(armoryV2Menu);
		ShowBackButton();
	}

	public void ForwardToBrotherhoodPressed()
	{
		backHistory.Add(activeMenu);
		SetActiveMenu(brotherhoodMenu);
		ShowBackButton();
	}


	///////////////////
	//Collections Pressed
	//////////////////
	public void CollectionsPressed()
	{
		SetActiveMenu(collectionsMenu);
		ShowMenuButton();
		HideBackground();
	}

	//More Games pressed
	public void MoreGamesPressed()
	{
		PlayHavenHandler.Instance.ShowPlacement("more_games", false);

	}
	/////////////////////////
	//Events - Wrapup
	/////////////////////////
	
	public void WrapupV2MenuSetActive()
	{
		// We need to cache the mission progress so that it is not lost in the calculations below 
		// because the Mission Progress manager is being cleared
		MissionProgressManager cachedProgressInfo = profileManager.PlayerProfile.MissionProgress;
		
		// Tournament mode uses its own wrapup
		if (GameSettings.Instance.GameMode == PlanetGameMode.Tournament) 
		{
			// In tournament mode the progress goes to the tournament menu's own wrapup instead of
			// the standard wrapup menu.
			TournamentMenu control = tournamentMenu as TournamentMenu;
			control.WrapUp(cachedProgressInfo);
			SetActiveMenu(tournamentMenu);
			HideBackground();
			ShowMenuButton();
		} 
		else 
		{
			SetActiveMenu(wrapupV2Menu);
			wrapupV2.Init(cachedProgressInfo, profileManager.PlayerProfile.PlayerData.XP, profileManager.PlayerProfile.Level);
			// Credits the soft currency collected in the mission, which must happen before the
			// Clear below.
			profileManager.PlayerProfile.PlayerData.AddSoftCurrency(profileManager.PlayerProfile.MissionProgress.CollectedSC, string.Format("Planet {0} Mission {1} Complete", cachedProgressInfo.Planet, cachedProgressInfo.Mission));
			menuInfoBar.HideMoneyPanel(true);
		}
		// Both branches clear mission progress and save all profiles, so the results are recorded
		// only once.
		profileManager.PlayerProfile.MissionProgress.Clear();
		profileManager.SaveAll();
	}

	/// <summary>
	/// Hides the menu button and shows the background before the main menu transition starts.
	/// </summary>
	private void ReturnToMainMenuPressed()
	{
		HideMenuButton();
		ShowBackground();
		SetActiveMenu(mainMenu);
	}
	
	///////////////////
	//Popup Control
	//////////////////
	
	public void EnableItemPopups()
	{
		itemPopupsEnabled = true;
	}
	
	public void DisableItemPopups()
	{
		itemPopupsEnabled = false;
	}
	
	public void EnableLevelPopups()
	{
		levelPopupsEnabled = true;
	}
	
	public void DisableLevelPopups()
	{
		levelPopupsEnabled = false;
	}

	/////
	//item pop-up
	/////
	private void OnNewItem(ItemData item, bool statBonus)
	{
		// Item and level-up popups can be turned off through the enable and disable methods.
		// Collection popups are always queued.
		if (itemPopupsEnabled)
		{
			popupManager.ShowItemPopup(item, statBonus, null, null);
		}
	}
	
	private void OnCollectionComplete(CollectionData collection)
	{
		popupManager.ShowCollectionPopup(collection);
	}
	
	private void OnLevelUp(int level)
	{
		if (levelPopupsEnabled)
		{
			popupManager.ShowLevelUpPopup(level);
		}
	}
	
	/// <summary>
	/// Callback from Playhaven close message when user has claimed an IAP reward
	/// </summary>
	public void OnBeginnersPackAwarded()
	{
		// Refreshes the beginner's pack only while the black market is the active menu.
		if (ActiveMenu == blackMarketMenu)
		{
			BlackMarketMenu specialsPopup = (BlackMarketMenu)blackMarketMenu;
			if (specialsPopup != null)
			{
				specialsPopup.UpdateBeginnersPack();
			}
		}
	}

	/// <summary>
	/// Parses text of the form planetN_missionM into 0-based ids. For "planet3_mission2", the
	/// planet digits sit between index 6 and the underscore at 7, giving 2. The mission starts at
	/// 7+7+1=15, giving 1.
	/// </summary>
	private void ExtractPlanetAndMission(string text, out int planetId, out int missionId)
	{
		string planetLabel = "planet";
		string splitter = "_";
		string missionLabel = "mission";
		int splitterIndex = text.IndexOf(splitter);
		// text: planet1_mission1

		if (text.Contains(missionLabel))
		{
			string planetIdStr = text.Substring(planetLabel.Length, splitterIndex - planetLabel.Length);
			planetId = int.Parse(planetIdStr) - 1;
			
			int missionStartIndex = splitterIndex + missionLabel.Length + 1;
			string missionIdStr = text.Substring(missionStartIndex);
			missionId = int.Parse(missionIdStr) - 1;
		}
		else
		{
			// Text without "mission" is taken as planet only. For example, "planet5" gives planet
			// 4 and mission 0.
			string planetIdStr = text.Substring(planetLabel.Length);
			planetId = int.Parse(planetIdStr) - 1;
			
			missionId = 0;
		}
	}
	
	/// <summary>
	/// Builds the 1-based text that ExtractPlanetAndMission parses. For example, (2, 1) gives
	/// "planet3_mission2".
	/// </summary>
	private string CreateMissionText(int planetId, int missionId)
	{
		return "planet" + (planetId + 1) + "_mission" + (missionId + 1);
	}
	
	/// <summary>
	/// Each key is a lower bound that hc must exceed to reach that bucket. Keys are listed in
	/// ascending order.
	/// </summary>
	private static Dictionary<int, string> ranges = new Dictionary<int, string>()
	{
		{2, "3-10"},
		{10, "11-20"},
		{20, "21-30"},
		{30, "31-40"},
		{40, "41-50"},
		{50, "51-100"},
		{100, "101-200"},
		{200, "201-500"},
		{500, "500+"},
	};
	
	/// <summary>
	/// Keeps the label of the last key below hc and stops at the first key it does not exceed. For
	/// example, hc=15 passes 2 and 10 and stops at 20, returning "11-20". hc≤2 returns "1-2".
	/// </summary>
	public static string CalcTapjoyCurrencyRange(int hc)
	{
		string curRange = "1-2";
		foreach (KeyValuePair<int, string> kvp in ranges)
		{
			if (hc > kvp.Key)
			{
				curRange = kvp.Value;
			}
			else
			{
				break;
			}
		}
		
		return curRange;
	}
	
	/// <summary>
	/// inivite gsmagnet
	/// </summary>
	/// <param name="data"></param>
	private void OnInivteYes(object data)
	{
		// Accepting sets both invite flags, which stops Update from asking again. It then prepares
		// arcade mode at planet 0, mission 0, and sets InitiateMultiplayer so Update starts the
		// profile exchange.
		GameApp.Instance.isInviteAgreed = true;
		GameApp.Instance.isInInvitedGame = true;
		// go to multi-player game.
		GameSettings.Instance.Planet = 0;
		GameSettings.Instance.Mission = 0;
		GameSettings.Instance.GameMode = PlanetGameMode.Arcade;
		profileManager.PlayerProfile.SwitchToArcadeMissionProgress();
		profileManager.PlayerProfile.MissionProgress.Clear();
		GameSettings.Instance.InitiateMultiplayer = true;
		Multiplayer.Instance.multiplayerType = Multiplayer.MultiplayerType.Gamespy;
	}
	
	
	/// <summary>
	/// Declining resets the invite data.
	/// </summary>
	private void OnInivteNo(object data)
	{
		GameApp.Instance.ResetInviteData();
	}
	//end inivte gsmagnet
}
