/*
 * Provides an in-game cheat and debug overlay drawn with Unity's immediate-mode GUI, which removes
 * itself in Awake unless cheats are enabled. Update samples frame rate and memory in real time
 * over a fixed interval. OnGUI draws a fold toggle, the configured toggle items, and text readouts
 * taken from the profile, gameplay, HUD and multiplayer singletons. When an item's toggle changes,
 * the coroutine named in that item's function field is started with the item, so each action below
 * is matched by method name. Several flags are static, so their values outlive this component;
 * Reset restores the defaults from Start.
 */
using System.Collections;

using UnityEngine;

[AddComponentMenu("Scripts/Debug/DebugMenu")]
public class DebugMenu : SingletonMonoBehavior<DebugMenu>
{
	public DebugToggleItem[] items;

	/// <summary>
	/// True means the menu is collapsed; the item toggles are drawn only while it is false.
	/// </summary>
	[HideInInspector]
	public static bool foldMenu;
	public static bool invincible;
	public static bool spawnEnemies;
	public bool healthInfo;
	
	public static bool aiBroOn = true;
	
	public int menuButtonX = 20;
	public int startY = 50;
	public int startX = 300;
	public int lineSpacing = 60;

	public bool hazards = true;
	public bool displayFPS = true;
	public Rect fpsRect = new Rect(40, 20, 200, 30);
	public float fpsUpdateInterval = 0.5F;
	public Rect memRect = new Rect(150, 20, 150, 30);
	
	public bool displaySessionInfo = true;
	public Rect sessionInfoRect = new Rect(300, 20, 200, 30);

	public bool displayPlayerPos = true;
	public Rect posRect = new Rect(40, 40, 300, 30);

	public bool displayWaveTime = true;
	public Rect waveTimeRect = new Rect(300, 40, 200, 30);

	public bool displayMissionTime = true;
	public Rect missionTimeRect = new Rect(500, 40, 200, 30);
	public Rect enemyInfoRect = new Rect(700, 40, 200, 30);

	public bool displayGunInfo = true;
	public Rect gunInfoRect = new Rect(500, 20, 200, 30);

	public bool displayMultiplayerInfo = true;
	public Rect multiplayerInfoRect = new Rect(650, 20, 200, 40);

	private Rect sticksLeftInfoRect = new Rect(50, 300, 200, 40);
	private Rect sticksRightInfoRect = new Rect(750, 300, 200, 40);
	private Rect sticksSpeedInfoRect = new Rect(50, 340, 200, 40);
	
	public static bool hideUI;
	private float healthMax = 0;
	
	private static bool music;
	private static bool sfx;
	
	private float		accum;	// FPS accumulated over the interval
	private int			frames;	// Frames drawn over the interval
	/// <summary>
	/// Seconds left in the current FPS sampling interval, counted down in real time.
	/// </summary>
	private float		timeleft;
	private string 		fpsString;

	private string memString;
	private string peakMemString;
	
	private float		realTime; // Time between OnGUI
	
	private ProfileManager profileManager = null;

	public GameObject		backgroundPanel;
	
	/// <summary>
	/// The last fold state applied to backgroundPanel, used by OnGUI to detect a change.
	/// </summary>
	bool foldMenuOld;
	
	private void Awake()
	{
		profileManager = GameApp.Instance.ProfileManager;
		
		// Destroy menu if cheats are not enabled
		if (!AppConfigData.CheatsEnabled)
		{		
			// Destroy takes effect at the end of the frame, so the rest of Awake still runs.
			Destroy(this.gameObject);	
		}
		
		if (backgroundPanel != null)
		{		
			backgroundPanel.SetActiveRecursively(false);	
		}

		foldMenuOld = foldMenu;
	}
	
	// Use this for initialization
	private void Start()
	{
		if (displayFPS == true && hideUI == false)
		{
			// Otherwise timeleft stays 0, so the first Update with displayFPS on takes a sample
			// straight away.
			timeleft = fpsUpdateInterval;
		}
			
		realTime = Time.realtimeSinceStartup;
		
		Reset();
	}
	private void Update()
	{
		if (displayFPS == false)
		{
			return;
		}

		// Uses realtimeSinceStartup so readings ignore Time.timeScale. Example: with a 0.5 s
		// interval and 30 frames counted in 0.5 s, frames / accum gives 60.00.
		float deltaTime = Time.realtimeSinceStartup - realTime;
		realTime = Time.realtimeSinceStartup;
		
		timeleft -= deltaTime;
		accum += deltaTime;
		++frames;
			
		// Interval ended - update GUI text and start new interval
		if(timeleft <= 0.0){
			// display two fractional digits (f2 format)
			if (Mathf.Abs(accum) < 0.001f)
			{
				// Prevents a division by zero when an interval ends with no measured time.
				accum = 0.001f;
			}
			
			fpsString =("" + (frames/accum).ToString("f2"));
			timeleft = fpsUpdateInterval;
			accum = 0.0f;
			frames = 0;
			
			// Bytes divided by 1024 * 1024 give mebibytes, printed with two decimals.
			memString = ((NativeUtils.GetCurrentMemoryBytes()) / (1024.0f * 1024.0f)).ToString("f2");
			peakMemString = ((NativeUtils.GetPeakMemoryBytes()) / (1024.0f*1024.0f)).ToString("f2");
		}
	}
	
	private void OnGUI()
	{
		int y = startY;
		
        if (items.Length > 0)
        {		
			if (hideUI == false || foldMenu == true)
			{
				foldMenu = GUI.Toggle(new Rect(menuButtonX, y, 200, 30), foldMenu, "Debug Menu");
			}
			else
			{
				// With the UI hidden and the menu folded, the toggle has no label but stays
				// clickable, so the menu can still be reopened.
				foldMenu = GUI.Toggle(new Rect(menuButtonX, y, 200, 30), foldMenu, "");
			}

			if (foldMenu != foldMenuOld)
			{
				if (backgroundPanel !=null)
				{
					// The panel is active while the menu is folded and inactive while it is open.
					backgroundPanel.SetActiveRecursively(!foldMenu);	
					foldMenuOld = foldMenu;
				}
			}
			
			
			// This changes the shared GUI skin, so later toggles drawn in the frame use the same
			// font size.
			GUI.skin.toggle.fontSize = 24;
			
            if (foldMenu == false)
            {
				y += lineSpacing;
				
				foreach (DebugToggleItem item in items)
				{
					bool lastValue = item.toggle;
					// Toggles are drawn one lineSpacing apart, starting one line below the fold
					// toggle.
					item.toggle = GUI.Toggle(new Rect(startX + 30, y, 200, 30), item.toggle, item.menuItemName);
					
					// StartCoroutine with a string finds the method by name on this behaviour, so
					// item.function must name one of the coroutines below. It fires on any change,
					// whether the toggle turns on or off.
					if (item.toggle != lastValue)
						StartCoroutine(item.function, item);						
					
					y += lineSpacing;
				}
			}
        }
		
		if (displayFPS == true && hideUI == false)
		{
			GUI.Label(fpsRect, "FPS:" + fpsString);
			GUI.Label(memRect, "MEM:" + memString + " (" + peakMemString + ")");
		}

		if (displaySessionInfo == true && hideUI == false)
		{
			string str = "XP: " + profileManager.PlayerProfile.PlayerData.XP + 
				" SC: " + profileManager.PlayerProfile.MissionProgress.CollectedSC +
				" KILLS: " + profileManager.PlayerProfile.MissionProgress.CollectedKills;
			
			GUI.Label(sessionInfoRect, str);
		}
		
		if (SingletonClass<EntityManager>.Instance.Player != null && displayPlayerPos == true && hideUI == false)
		{
			GUI.Label(posRect, "Player pos: " + SingletonClass<EntityManager>.Instance.Player.Center);
		}
		
		// Wave Timer
		if (GameplayManager.MissionActive == true && displayWaveTime == true && hideUI == false)
		{
			string waveName = string.Empty;
			
			SpawnSequenceManager seqMan = SingletonMonoBehavior<GameplayManager>.Instance.MissionSequence;
			if (seqMan != null)
			{
				// Shows the name of the target object of the sequence's currently active entry.
				waveName = seqMan.spawnObjectsData[seqMan.GetCurrentActiveIndex()].target.name;	
			}
			
			// The format puts the name ({1}) before the wave time ({0}, one decimal).
			GUI.Label(waveTimeRect, string.Format("{1} time: {0:0.0}", SingletonMonoBehavior<GameplayManager>.Instance.GetCurrentWaveTime(), waveName));
		}
		
		// Mission Timer
		if (GameplayManager.MissionActive == true && displayMissionTime == true && hideUI == false && 
			SingletonMonoBehavior<GameplayManager>.Instance.MissionSequence != null)
		{
			GUI.Label(missionTimeRect, string.Format("{1} time: {0:0.0}", SingletonMonoBehavior<GameplayManager>.Instance.GetCurrentMissionTime(), 
				SingletonMonoBehavior<GameplayManager>.Instance.MissionSequence.name));

			// Count up all active enemies
			int numEnemies = 0;
			// Sums the active objects from every enemy pool's spawn manager.
			if(SingletonMonoBehavior<GameplayManager>.Instance.MissionSettings.enemyPools != null) {
				for(int poolIndex = 0; poolIndex < SingletonMonoBehavior<GameplayManager>.Instance.MissionSettings.enemyPools.Length; poolIndex++) {
					EntitySpawnManager enemyPool = SingletonMonoBehavior<GameplayManager>.Instance.MissionSettings.enemyPools[poolIndex].spawnManager;
					numEnemies += enemyPool.GetActiveObjectCount();
				}
			}
			
			GUI.Label(enemyInfoRect, string.Format("Active Enemies: {0}", numEnemies));
		}
		
		// Health Debug
		if (healthInfo == true && hideUI == false && SingletonMonoBehavior<HUDController>.InstanceExists == true)
		{
			var hud = SingletonMonoBehavior<HUDController>.Instance;
			
			GUI.Label(sticksLeftInfoRect, hud.NormalControls.MovementVector.ToString());
			GUI.Label(sticksRightInfoRect, hud.NormalControls.ShootVector.ToString());
			
			GUI.Label(sticksSpeedInfoRect, string.Format("Speed: {0:0.00} Normalized: {1:0.00}", hud.TargetedActor.Speed,hud.TargetedActor.SpeedActualNormalized));
		}
		
		// Multiplayer
		var multiplayer = SingletonMonoBehavior<Multiplayer>.Instance;
		if (SingletonMonoBehavior<HUDController>.Instance != null &&
			displayMultiplayerInfo == true &&
			hideUI == false &&
			multiplayer.IsGameplay())
		{
			// The finished label is used as a format string, and its {0:0.0} slot is filled with
			// the delta ratio at the end.
			string label = "MP players: " + multiplayer.GetNumberPlayers();
			
			if (multiplayer.IsHost)
			{
				label += " (HOST)";
			}
			
			label += " Delta Ratio: {0:0.0} ";
			
			label += " Heartbeat: " + multiplayer.heartBeatPeriod;
			
			if (!multiplayer.IsGameRunning())
			{
				label += "STOPPED ";
			}
			
			label += " T" + multiplayer.TimeStamp;
			
			GUI.Label(multiplayerInfoRect, string.Format(label, multiplayer.GetDeltaRatio()));
		}

		// Gun Info
		if (SingletonClass<EntityManager>.Instance.Player != null && displayGunInfo == true && hideUI == false)
		{
			GUI.Label(gunInfoRect, string.Format("Gun shield type: "+ SingletonClass<EntityManager>.Instance.Player.GunManager.GetGunShieldLayer()));
		}
	}
	
	public void Reset()
	{
		// Starts collapsed, with the AI partner, enemy spawning, hazards, music and sound on, and
		// with invincibility, health info and hidden UI off.
		foldMenu = true;
		
		aiBroOn = true;
		invincible = false;
		spawnEnemies = true;
		healthInfo = false;
		hazards = true;
		hideUI = false;
		music = true;
		sfx = true;
 	}
	
	private IEnumerator ToggleAIBro(DebugToggleItem item)
	{
		// The partner and the spawn point manager are looked up by object name. Nothing happens
		// when the spawner is missing, or when turning off with no partner present. Turning off
		// sends the GameEvent built here to the partner's Actor; turning on asks the spawner to
		// spawn.
		aiBroOn = item.toggle;

		var aiBrother = GameObject.Find("Bro_1_HQ_AI");
		var aiSpawner = GameObject.Find("Player_SpawnPoints");
		if(aiBrother == null && aiBroOn == false)
		{
		}
		else if(aiSpawner != null)
		{
			if(aiBrother != null && aiBroOn == false)
			{
				var aiActor = aiBrother.GetComponent<Actor>();
				GameEvent killEvent = new GameEvent(634092609);
				aiActor.OnGameEvent(killEvent);
			}
			else if(aiSpawner != null && aiBroOn == true)
			{
				var spawner = aiSpawner.GetComponent<PlayerSpawnPointManager>();
				spawner.Spawn(true);
			}
		}
		
		yield return null;
	}
	
	private IEnumerator ToggleInvincibility(DebugToggleItem item)
	{
		invincible = item.toggle;
		
		GameObject player = GameObject.FindWithTag("Player");
		if(player) {
			Actor actor = player.GetComponent<Actor>();
			if(actor) {
				if(invincible) {
					// The normal maximum is kept so that turning the cheat off can restore it;
					// health is refilled to the current maximum either way.
					healthMax = actor.healthMax;
					actor.healthMax = 1.7014117e+38f;
				}
				else {
					actor.healthMax = healthMax;
				}
				actor.Health = actor.healthMax;
			}
		}
		
		yield return null;
	}
	
	private IEnumerator ToggleSpawnEnemies(DebugToggleItem item) 
	{
		spawnEnemies = item.toggle;
		
		GameObject missions = GameObject.Find("Missions");
		if(missions != null) {
			// GetComponentsInChildren without arguments returns components on active objects only,
			// so spawners on inactive objects keep their state.
			ProximitySpawnManager[] spawners = missions.GetComponentsInChildren<ProximitySpawnManager>();
			foreach(ProximitySpawnManager psm in spawners) {
				psm.enabled = item.toggle;
			}
		}

		yield return null;
	}


	private IEnumerator SkipCurrentWave(DebugToggleItem item)
	{
		SpawnSequenceManager currentMission = SingletonMonoBehavior<GameplayManager>.Instance.MissionSequence;
		if(currentMission != null)
		{
			GameObject sequence = currentMission.spawnObjectsData[currentMission.GetCurrentActiveIndex()].target;
			SpawnSequenceManager wave = sequence.GetComponent<SpawnSequenceManager>();
			if (wave != null)
			{
				wave.Finish();
			}
		}

		SingletonClass<EntityManager>.Instance.BroadcastEvent(2033048419);

		// StartCoroutine runs this step at once, inside OnGUI. Clearing the toggle here makes the
		// item act as a one-shot button, because the next OnGUI reads false as the last value.
		item.toggle = false;
		yield return null;
	}
	
	
	private IEnumerator ResetPlayerData(DebugToggleItem item) 
	{
		profileManager.Reset();
		
		GameApp.Instance.AchievementManager.ResetAchievements();

		item.toggle = false;		
		// Reboot runs on the next frame, after the profile reset and the achievement reset have
		// already run.
		yield return null;

		GameApp.Instance.Reboot(true);
	}
	
	private IEnumerator ToggleSFX(DebugToggleItem item) 
	{
		sfx = item.toggle;
		SingletonMonoBehavior<AudioPlayer>.Instance.SFX = sfx;
		yield return null;
	}
	
	private IEnumerator ToggleMusic(DebugToggleItem item) 
	{
		music = item.toggle;
		SingletonMonoBehavior<AudioPlayer>.Instance.Music = music;
		yield return null;
	}
	
	private IEnumerator HideUI(DebugToggleItem item) 
	{
		hideUI = item.toggle;

		// Toggle HUD visibility

		if (SingletonMonoBehavior<HUDController>.Instance)
		{
			SingletonMonoBehavior<HUDController>.Instance.SetVisibility(!hideUI);
		}
		
		yield return null;
	}
	
	private IEnumerator ToggleDisplayHealth(DebugToggleItem item) 
	{
		healthInfo = item.toggle;
		yield return null;
	}
	
	
	
	private IEnumerator ToggleHazards(DebugToggleItem item) 
	{
		hazards = item.toggle;
		yield return null;
	}

	private IEnumerator LevelUp(DebugToggleItem item)
	{
		
		// Adds one XP point beyond the amount still needed for the next level; folding the menu
		// afterwards hides the items.
		profileManager.PlayerProfile.AddXP(profileManager.PlayerProfile.GetXPToNextLevel() + 1);
		foldMenu = true;
		
		yield return null;
	}

	private IEnumerator Add10000SC(DebugToggleItem item) 
	{
		profileManager.PlayerProfile.PlayerData.AddSoftCurrency(10000, "cheat");

		yield return null;
	}
	
	private IEnumerator Add20HC(DebugToggleItem item) 
	{
		profileManager.PlayerProfile.PlayerData.AddHardCurrency(200000, GWalletTransaction.CREDIT_GC_PURCHASE, "cheat");
		yield return null;
	}

	private IEnumerator AddArmorBonus(DebugToggleItem item)
	{
		profileManager.PlayerProfile.AddStat("DEF", 5f);
		profileManager.PlayerProfile.AddStat("HPB", 5f);
		profileManager.PlayerProfile.AddStat("SPD", 0.05f);
		yield return null;
	}
	
	private IEnumerator gServeDebugLogin(DebugToggleItem item)
	{
		GameApp.Instance.GServeManager.DebugLogin();
		yield return null;
	}

	private IEnumerator FacebookLogout(DebugToggleItem item)
	{
		yield return null;
	}
	
	private IEnumerator FacebookFindFriends(DebugToggleItem item)
	{
		yield return null;
	}


	private IEnumerator ToggleMissionLock(DebugToggleItem item)
	{
		// Unlock all missions
		profileManager.PlayerProfile.MissionStatusInfo.UnlockAll();
		profileManager.SaveAll();
		
		// Debug hack: force the planet screens to refresh
		var shellMan = (ShellManager) FindObjectOfType(typeof(ShellManager));
		if (shellMan != null)
		{
			shellMan.planetV2Menu_COOP.Init();
			shellMan.planetV2Menu_SP.Init();
		}
		
		
		yield return null;
	}
	
	private IEnumerator CheatBuyEverything(DebugToggleItem item)
	{
		item.toggle = false;

		// Buy all weapons & costumes

		string[] buyCategories = {"GUNS", "HEAD", "TORSO", "LEGS", "ATTACHMENTS"}; 

		// Adds one of every item in each listed category to the inventory.
		foreach (var category in buyCategories)
		{
			var list = GameApp.Instance.ItemDataManager.GetCategoryItems(category);
			foreach (var itemData in list)
			{
				profileManager.PlayerProfile.Inventory.AddItem(itemData.itemId, 1);
			}
		}

		yield return null;
	}

	private IEnumerator DebugSceneSelect(DebugToggleItem item)
	{
		Application.LoadLevel("Debug_Scene");
		yield return null;
	}
	
	private IEnumerator SpawnEntity(DebugToggleItem item)
	{
        // Load the prefab from the bundles registry
		GameObject obj = SingletonMonoBehavior<Loader>.Instance.InstantiateObject(item.objectParam) as GameObject;
		Entity entity = obj.GetComponent<Entity>();
		if(entity != null) {
			// Spawns at the player's centre, or at the world origin when there is no player.
			entity.SpawnEntity(SingletonClass<EntityManager>.Instance.Player != null ? SingletonClass<EntityManager>.Instance.Player.Center : Vector3.zero);	
		}
		
		yield return null;
	}

	private IEnumerator MultiplayerHeartbeat(DebugToggleItem item)
	{
		float currentHeartbeat = SingletonMonoBehavior<Multiplayer>.Instance.heartBeatPeriod;
		
		float nextHeartbeat;
		
		// Cycles 0.05 → 0.1 → 0.15 → 0.2 → 0.25 → 0.05 seconds using exact float comparison. Any
		// value not in that chain, including 0.25, restarts at 0.05.
		if (currentHeartbeat == 0.05f)
		{
			nextHeartbeat = 0.1f;
		}
		else if (currentHeartbeat == 0.1f)
		{
			nextHeartbeat = 0.15f;
		}
		else if (currentHeartbeat == 0.15f)
		{
			nextHeartbeat = 0.2f;
		}
		else if (currentHeartbeat == 0.2f)
		{
			nextHeartbeat = 0.25f;
		}
		else
		{
			nextHeartbeat = 0.05f;
		}
		
		SingletonMonoBehavior<Multiplayer>.Instance.heartBeatPeriod = nextHeartbeat;
		// The packet manager's player-state period is kept equal to the heartbeat period.
		SingletonMonoBehavior<MultiplayerPacketManager>.Instance.playerStatePeriod = nextHeartbeat;
		
		yield return null;
	}

	private IEnumerator ScanMaterials(DebugToggleItem item)
	{
        // Release unused resources
        AsyncOperation unloadOp = Resources.UnloadUnusedAssets();
        while (!unloadOp.isDone) yield return null;
        
        // Release cached weak references
        System.GC.Collect();

        // Runs only after the unload operation has completed, polled once per frame, and after a
        // garbage collection, so the count reflects the materials still loaded after that cleanup.
        Material[] material = Resources.FindObjectsOfTypeAll(typeof(Material)) as Material[];

        string logMessage = "ScanMaterials " + material.Length + " materials found.";
	}
	
	
	private IEnumerator CollectionPopup(DebugToggleItem item)
	{
		PopupsQueueManager popupMan = (PopupsQueueManager)FindObjectOfType(typeof(PopupsQueueManager));
		if (popupMan != null)
		{
			// The collection is looked up by the hash code of the string, not by the string
			// itself.
			popupMan.ShowCollectionPopup(GameApp.Instance.ItemDataManager.GetCollection("002".GetHashCode()), null);
		}
		
		foldMenu = true;
		
		yield return null;
	}
	
	private IEnumerator Tournament(DebugToggleItem item)
	{
		// Acts only when the item's object parameter is set, is active, and carries a MainV2Menu.
		if (item != null && item.objectParam != null && item.objectParam.active)
		{
			var menu = item.objectParam.GetComponent<MainV2Menu>();
			if (menu != null)
			{
				menu.parent.TournamentPressed();
			} 
		}
		
		foldMenu = true;
		
		yield return null;
	}
}
