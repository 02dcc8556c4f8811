using UnityEngine;
using static AJavaTools;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 
/// Gameplay Manager
/// Handles responsiblities of running levels: Ingame objects, rating popups, gameover popups, challenge mode
/// 
/// </summary>
[AddComponentMenu("")]
public class GameplayManager : SingletonMonoBehavior<GameplayManager>
{
    public static byte instantiateOnAccess = 0;

    // the wave sequence to run through this mission
    private SpawnSequenceManager mainSequence = null;
    
    // static sequence set in the level info script 
    // created from user data based on the current index into appropriate tournament player list of difficulty avail
    private SpawnSequenceManager missionSequence = null;                           

    // holds useful info about the setup of the game
    private MissionSettings missionSettings;

    // some useful manager references
    private PlayerSpawnPointManager playerSequence;
    private BroListManager broListManager;
    private ProfileManager profileManager;

    // flag for tank custom gameplay time metric
    private static bool missionActive = false;
    private static bool missionResumed = false;

    private float waveStartTimeSec = 0;
    private float missionStartTimeSec = 0;
    private float missionCompleteTimeSec = 0;

    public SpawnSequenceManager MainSequence
    {
        get { return mainSequence; }
    }

    public SpawnSequenceManager MissionSequence
    {
        get { return missionSequence; }
    }

    public MissionSettings MissionSettings
    {
        get { return missionSettings; }
    }

    public GameplayCamera MainCamera
    {
        get { return SingletonMonoBehavior<GameplayCameraManager>.Instance != null ? SingletonMonoBehavior<GameplayCameraManager>.Instance.MainCamera : null; }
    }

    public static bool MissionActive
    {
        // Reads false once the app is terminating, even if the mission flag is still set.
        get { return missionActive && !SingletonMonoBehavior<GameplayManager>.appTerminated; }
    }

    public float MissionDuration
    {
        // Once a completion time is stamped the duration freezes at completion minus start; before
        // that it grows with Time.time. Because resume shifts missionStartTimeSec back by the
        // saved seconds, a mission resumed with 120 s saved and played 30 s more reports 150.
        get { return missionCompleteTimeSec > 0 ? (missionCompleteTimeSec - missionStartTimeSec) : Time.time - missionStartTimeSec; }
    }

    public bool MissionCompleted
    {
        get { return missionCompleteTimeSec > 0; }
    }

    // ============ [ Instance ] ==========
    #region Instance

    // ~~~~~~~~~~~~~~~ [ MONOBEHAVOR METHODS ] ~~~~~~~~~~~~~~

    void Awake()
    {
        broListManager = GameApp.Instance.BroListManager;
        profileManager = GameApp.Instance.ProfileManager;

        // Both flags are static, so every new manager clears the previous mission's state.
        missionActive = false;
        missionResumed = false;
    }

    IEnumerator Start()
    {
        // Wait for mission resource load
        yield return StartCoroutine(GameSettings.Instance.WaitForSceneToLoad());
        GameSettings.Instance.OnSceneLoadComplete();

        // use for gameplay metrics
        missionActive = true;
        missionStartTimeSec = Time.time;
        waveStartTimeSec = Time.time;

        OnSessionStart();       

        yield return StartCoroutine(GameSettings.Instance.WaitForLoadingScreen());

        OnMissionStart();

        // Start Tracking Planet Progress Points;
        profileManager.PlayerProfile.MissionProgress.ScoreManager.OnMissionStart();
    }

    void Update()
    {
        if (missionActive)
        {
            SingletonClass<SimpleColliderManager>.Instance.UpdateColliders();
            profileManager.PlayerProfile.MissionProgress.ScoreManager.Update();
        }
    }

    void LateUpdate()
    {
        if (missionActive)
        {
            SingletonClass<SimpleColliderManager>.Instance.VisibilityCheckForColliders();
        }
    }

    // ~~~~~~~~~~~~~~~~ [ METHODS ] ~~~~~~~~~~~~~~~~~~
    // Renamed from InitializeMission a to OnMissionLoad to be more clear about when it actually runs
    public void OnMissionLoad()
    {
        FindPlayerSpawnPoints();
        
        broListManager.OnMissionLoad();

        // the gameplay manager is waiting to start gameplay
        missionActive = false;
        missionResumed = false;
    }

    // After the level is done loading the LevelLoader will call this to inform the Gameplay Manager that the MissionSequence should be running
    public void OnMissionLoadComplete(SpawnSequenceManager loadedSequence)
    {
        mainSequence = loadedSequence;
        if (mainSequence != null)
        {
            mainSequence.BroadcastMessage("Init", SendMessageOptions.DontRequireReceiver);
            missionSettings = mainSequence.GetComponent<MissionSettings>();

            // required to make bosses appear to work
            mainSequence.DeactivateChildren();
            mainSequence.gameObject.active = false;
            mainSequence.Pause(true);           

            if (missionSettings != null)
            {
                missionSequence = missionSettings.missionSequence;

                // disable the spawners so they will play the mission cut which is queued in GameSettings.OnMissionLoadComplete
                if (missionSettings.continiousSpawners != null)
                {
                    for (int i = 0; i < missionSettings.continiousSpawners.Length; ++i)
                    {
                        if (missionSettings.continiousSpawners[i] == null)
                            continue;

                        EntitySpawnManager cs = missionSettings.continiousSpawners[i].spawnManager;
                        if (cs != null)
                            cs.gameObject.active = false;
                    }
                }
            }
        }
    }
  
    // This would be start mission, but the process is completed once the loading screen is faded away
    // Furthermore, you never start on first frame because in order to be here, you had to have been removed the loading screen, which would be second frame
    void OnMissionStart()
    {
        // Open the mission HUD only when we have the loaded mission
        if (SingletonMonoBehavior<HUDController>.InstanceExists)
        {
            SingletonMonoBehavior<HUDController>.Instance.OnMissionLoadComplete();
            SingletonMonoBehavior<HUDController>.Instance.EnableHUD(false);
        }

        // apply any gameplay stat modification the player might have earned
        // gameplay stat increase is set up via tournament progress for competitive, a PowerupGem type for arcade
        if (missionSettings != null && missionSettings.missionIncreases != null
            && missionSettings.missionIncreases.stats != null)
        {
            ApplyEnemyStatIncrease(missionSettings.missionIncreases.stats, null);
        }

        GameApp.Instance.RateGameManager.OnMissionStart();
        
        // Attach the mission finish method to the mission sequence's finish event
        if (missionSequence != null)
        {
            // OnSessionFinish removes every handler added here, so that a terminated or finished
            // mission leaves no handlers on the sequences.
            missionSequence.FinishEvent += OnMissionFinish;

            // Attach sub wave finish listeners
            SpawnSequenceManager lastFinishEvent = null;
            for (int k = 0; k < missionSequence.spawnObjectsData.Length; ++k)
            {
                SpawnSequenceManager sub = missionSequence.spawnObjectsData[k].sequence;
                if (sub != null)
                {
                    // Any earlier OnWaveFinish handler is removed first, so the same sub-sequence
                    // never ends up with it attached twice.
                    sub.FinishEvent -= OnWaveFinish;
                    int count = 0;
                    int max = 0;
                    sub.GetSpawnedCount(out count, out max);

                    // Dont add listeners to this sub wave if it never used.
                    if (count > 0)
                    {
                        sub.FinishEvent += OnWaveFinish;
                        lastFinishEvent = sub;
                    }
                }
            }

            // Add listener for mission sequence end on the last sequence that spawns anything
            if (lastFinishEvent != null)
            {
                // Mastery and the completion time come from the last wave that spawns anything,
                // not from the mission sequence's own finish event.
                lastFinishEvent.FinishEvent += OnMissionSpawningFinish;
            }
        }

        // Enable on start so that the pause will happen on the frame after start.
        if (mainSequence != null)
        {
            mainSequence.gameObject.active = true;
            mainSequence.Pause(false);
        }

        // Post Mission Start flurry event
        LogMissionFlurryEvents("Started", false);
    }
    
    // Function to allow powerup gems to trigger an enemy stat change
    public void ApplyEnemyStatIncrease(EntityStatModifiers mods, string enemyId)
    {
        // NOTE!! in OnMissionStart we apply the increases a little differently using a messaging system.
        // this listens for a specific packet, this just loops through all unit spawners which covers
        // all normal enemies whether they are spawned or not. Issue is this is called from activatables...
        // which is just not a valid time to call the mission increases.

        if (missionSettings.enemyPools == null)
            return;

        // The pools are walked directly, so actors not yet spawned get the modifier too. Each pool
        // must have a spawnManager.
        for (int i = 0; i < missionSettings.enemyPools.Length; i++)
        {
            EntitySpawnManager spawnManager = missionSettings.enemyPools[i].spawnManager;
            foreach (GameObject aiObject in spawnManager)            
            {
                Actor aiActor = aiObject.GetComponent<Actor>();
                if (aiActor != null)
                {
                    // A null or empty id applies the modifier to every pooled actor. Otherwise it
                    // applies only to actors whose object name equals the id.
                    if (string.IsNullOrEmpty(enemyId) || aiActor.gameObject.name.Equals(enemyId))
                        aiActor.ApplyStatModifier(mods);
                }
            }
        }
    }
    
    // Used to restart gameplay metrics in the event that from the pause menu the gameplay was resumed
    public void OnMissionResume()
    {
        // recalc duration based O NSAVED TIME NOT ACTUAL COMPLETION TIME
        if (playerSequence != null)
        {
            MissionProgressManager progress = profileManager.PlayerProfile.MissionProgress;
            // Moving the start time back by the saved duration makes MissionDuration and
            // GetCurrentMissionTime include play from before the save, so mastery tiers and
            // analytics times cover the whole mission. This must run after Start has set
            // missionStartTimeSec, or the shift is overwritten.
            missionStartTimeSec -= progress.DurationSeconds;
        }

        missionResumed = true;               	
    }

    public void TerminateMission()
    {
        TerminateMission(false);
    }

    public void TerminateMission(bool silently)
    {       
        // stop the music clip
        if (SingletonMonoBehavior<AudioPlayer>.Instance != null)
        {
			SingletonMonoBehavior<AudioPlayer>.Instance.StopMusicClip();
        }

        // if this level was terminated unexpectedly mark this ridiculous exit
        if (!silently)
        {
            if (GameSettings.Instance.GameMode == PlanetGameMode.Campaign)
            {
                //Campaign Mission quit
                string status = SingletonClass<EntityManager>.Instance.Player == null || SingletonClass<EntityManager>.Instance.Player.Health > 0 ? "Quit" : "Failed";
                LogMissionFlurryEvents(status, true);
                profileManager.PlayerProfile.MissionProgress.OnMissionFail();
            }
            else if (GameSettings.Instance.GameMode == PlanetGameMode.Arcade)
            {
                LogMissionFlurryEvents("Completed", true);
                
                AwardKills();
                profileManager.PlayerProfile.PlayerStatistics.ReportMissionPoints(profileManager.PlayerProfile.MissionProgress.ScoreManager.MissionScore, GameSettings.Instance.Planet, GameSettings.Instance.Mission, PlanetGameMode.Arcade);

                // In arcade mode the hired remote partner is released. The silent path below also
                // releases it.
                broListManager.UnhireRemoteProfile();

                if (Properties.IsBuildAmazon())
                {
                    Zenmetor.Plugins.ASocial.Amazon.SubmitScore("GB2_COOP", (long)profileManager.PlayerProfile.MissionProgress.ScoreManager.MissionScore);
                }

                profileManager.SaveProfile();
            }
            else if (GameSettings.Instance.GameMode == PlanetGameMode.Tournament)
            {
                // no op
            }
        }
        else
        {
            broListManager.UnhireRemoteProfile();
        }

        // Force the Multiplayer state to shutdown if it isn't already in idle
        if (Multiplayer.Instance.State != Multiplayer.MultiplayerState.IDLE)
        {
            Multiplayer.Instance.DisconnectMultiplayerMatch(false);
            
            GameApp.Instance.AchievementManager.ReportAchievement("GB2_ACHIEVE_PLAY_COOP", 100f);
        }

        // stop traking mission time
        missionActive = false;

        // Handlers are detached after missionActive is cleared, so Update stops collider and score
        // work from the same frame on.
        OnSessionFinish();

        // if we had an invite always assume its activated. This is just to be safe.
        // also in this case if the mission activation comes from invite the mission will just end.
        if (GameApp.Instance.isInInvitedGame)
        {
            GameApp.Instance.ResetInviteData();
        }
    }

    // ~~~~~~~~~~~~~~~ [ HELPER METHODS ] ~~~~~~~~~~~

    // Start mission related gameplay setup
    void OnSessionStart()
    {
        // Reset the debug menu counters for a new mission
        if (AppConfigData.CheatsEnabled && SingletonMonoBehavior<DebugMenu>.Instance != null)
            SingletonMonoBehavior<DebugMenu>.Instance.Reset();

        // Player spawn points are looked up again here in case OnMissionLoad never ran.
        if (playerSequence == null)
        {
            FindPlayerSpawnPoints();
        }

        MissionProgressManager progress = profileManager.PlayerProfile.MissionProgress;

        // to make cut scenes and pause menu work check if this level is already set up
        if (missionSequence != null && (string.IsNullOrEmpty(progress.SceneName) || progress.SceneName == Application.loadedLevelName))
        {
            // if the progress is for the current level and we're not just paused
            if (progress.Planet == GameSettings.Instance.Planet &&
                progress.Mission == GameSettings.Instance.Mission &&
                progress.Wave < missionSequence.spawnObjectsData.Length)
            {
                GameApp.Instance.PostDebugStatus("Resume Mission (" + progress.Planet + ")-(" + progress.Mission + ")");                
				progress.ResumeCurrentGame(missionSettings);
                OnMissionResume();
            }
        }

        if (playerSequence)
        {
            // the player actor
            Actor actor = playerSequence.GetLocalPlayer();
            Actor ai = playerSequence.GetAiPlayer();

            // resume pos
            bool paused = false;
            if (missionResumed)
            {
                UnityEngine.NavMeshHit hit;
                // Saved positions are snapped to the walkable navmesh within 10 units. If no point
                // is found, the actor keeps its spawn point and is not marked paused.
                if (actor != null && UnityEngine.NavMesh.SamplePosition(progress.playerPos, out hit, 10f, SingletonClass<EnvironmentManager>.Instance.WalkableMask))
                {
                    actor.transform.position = hit.position;
                    actor.FacingActual = progress.playerDir;
                    paused = true;
                }        

                if (ai != null && UnityEngine.NavMesh.SamplePosition(progress.aiPos, out hit, 10f, SingletonClass<EnvironmentManager>.Instance.WalkableMask))
                {                    
                    ai.transform.position = hit.position;
                    ai.FacingActual = progress.aiDir;
                }     
            }

            playerSequence.gameObject.active = true;
            // The spawn takes the paused flag, which is true only when the player's position was
            // restored.
            playerSequence.Spawn(paused);

            if (ai != null)
            {
                ai.DeathCompleteEvent += OnAiPlayerDeath;
            }

            // Health is restored after Spawn, so the saved values are not overwritten by whatever
            // the spawn sets.
            if (missionResumed)
            {
                if(actor != null)
                {
                    actor.Health = progress.playerHealth;
                }
                if(ai != null)
                {
                    ai.Health = progress.aiHealth;
                }
            }

            Player player = actor as Player;
            if (player != null)
            {
                player.WeaponChangedEvent += OnPlayerChangeWeapon;
            }
        }

        progress.OnMissionStart();
        SingletonMonoBehavior<GameplayCameraManager>.Instance.MainCamera.SnapToTarget = true;

        // if the player had resumed and then went to tournament activation, they did so through the pauseMenu HUD
        // go ahead and open their pause menu for them
        if (missionResumed && SingletonMonoBehavior<HUDController>.Instance != null)
        {
            // The pause menu is opened on a resumed mission.
            SingletonMonoBehavior<HUDController>.Instance.PauseButtonPressed();
        }
    }

    private void OnPlayerChangeWeapon(GameObject notUsed1, int gunIndex, int notUsed2)
    {
        profileManager.PlayerProfile.MissionProgress.OnWeaponChange(gunIndex);

        InventoryItem item = profileManager.PlayerProfile.Inventory.GetEquippedItemOnPlayerAtIndex("GUNS", gunIndex);
        string itemName = string.Empty;
        if (item != null)
        {
            itemName = item.ItemData.itemName;
        }

        AnalyticsWrapper.LogEvent(itemName, "GAMEPLAY_WEAPON", string.Empty, string.Empty, GameSettings.Instance.GetProgressId(), 0);
    }

    // End mission related gameplay teardown, as opposed to level i.e game termination this can happen when using in app store etc.
    void OnSessionFinish()
    {
        // Detach wave finish listener
        if (missionSequence != null)
        {
            missionSequence.FinishEvent -= OnMissionFinish;
            for (int i = 0; i < missionSequence.spawnObjectsData.Length; ++i)
            {
                SpawnSequenceManager s = missionSequence.spawnObjectsData[i].sequence;
                if (s != null)
                {
                    s.FinishEvent -= OnWaveFinish;
                    s.FinishEvent -= OnMissionSpawningFinish;
                }
            }
        }

        if (playerSequence != null)
        {
            Actor ai = playerSequence.GetAiPlayer();
            if (ai != null)
            {
                ai.DeathCompleteEvent -= OnAiPlayerDeath;
            }

            Player player = playerSequence.GetLocalPlayer() as Player;
            if (player != null)
            {
                player.WeaponChangedEvent -= OnPlayerChangeWeapon;
            }
        }
    }

    public void OnPlayerDeath()
    {
        profileManager.PlayerProfile.MissionProgress.OnPlayerDeath();
    }

    public void OnPlayerRevived()
    {
        profileManager.PlayerProfile.MissionProgress.OnPlayerRevive();

        // Player position is not restored, but health is... so instead of respawning the player, jump them there or just loose time.
        if (playerSequence != null)
        {
            // The player respawns in paused mode at the spawn point, because the position was not
            // kept.
            playerSequence.Spawn(true);
        }
    }

    public void OnAiPlayerDeath(GameObject playerOwner)
    {
        broListManager.UnhireRemoteProfile();
    }

    // evaluates mission mastery after the last enemy in is destroyed
    void OnMissionSpawningFinish(GameObject entityOwner)
    {
        // placed this here to fix timing issue with victory in charge mode, was compiling too many stats before and boss VO was getting cut
        missionCompleteTimeSec = Time.time;

        // end the score timer and apply time bonuses
        profileManager.PlayerProfile.MissionProgress.ScoreManager.OnMissionFinish();

        // get easy access to GameSettings data
        GameSettings gs = GameSettings.Instance;
        PlanetDataManager pdm = PlanetDataManager.Instance;

        // Temporary fix to make sure the planet data is loaded 
        // this should not be an issue once multiplayer goes away and 
        // gameplay data is no longer being reloaded on level load
        if (!pdm.Initialized)
            return;

        // Can this mission be mastered..
        if (pdm.CanMissionBeMastered(gs.Planet, gs.Mission, gs.GameMode))
        {
            // test if mission completion time is <= the thresholds set in PlanetData.xml file
            int lowestTierReached = 0;
            int masteryBonus = 0;
            if (gs.GameMode == PlanetGameMode.Campaign)
            {
                lowestTierReached = pdm.GetLowestMasteryTierForValue(gs.Planet, gs.Mission, gs.GameMode, MissionDuration);
                // A tier of -1 means no threshold was met, so no bonus XP or mastery is recorded.
                if (lowestTierReached > -1)
                {
                    masteryBonus = pdm.GetMissionMasteryBonus(gs.Planet, gs.Mission, gs.GameMode, lowestTierReached);

                    // Apply the addition xp bonus as well...
                    if (SingletonClass<EntityManager>.Instance.Player != null)
                        SingletonClass<EntityManager>.Instance.Player.AwardXP(masteryBonus);

                    profileManager.PlayerProfile.MissionStatusInfo.SetMissionMastered(gs.Planet, gs.Mission, gs.GameMode, lowestTierReached); 
                }
            }
        }
    }

    void OnMissionFinish(GameObject entityOwner)
    {
        // stop the music clip
        if (SingletonMonoBehavior<AudioPlayer>.Instance != null)
        {
            SingletonMonoBehavior<AudioPlayer>.Instance.StopMusicClip();
        }

        // stop tracking mission time
        missionActive = false;

        // Get a ref to the Mission Progress Manager
        MissionProgressManager missionProgress = profileManager.PlayerProfile.MissionProgress;

        LogMissionFlurryEvents("Completed", true);
        missionProgress.OnMissionSuccess();
        profileManager.PlayerProfile.MissionStatusInfo.SetMissionCompleted(GameSettings.Instance.Planet, GameSettings.Instance.Mission, GameSettings.Instance.GameMode);

        // Push kill count to PlayerData
        AwardKills();
        profileManager.SaveMissionStatus();
        GameApp.Instance.AchievementManager.CheckCampaignAchievements(GameSettings.Instance.Planet, GameSettings.Instance.Mission);
        
        // Amazon Whispersync
        if (Properties.IsBuildAmazon())
        {
            Zenmetor.Plugins.ASocial.Amazon.Sync("Beat " + GameSettings.Instance.Planet + ", " + GameSettings.Instance.Mission, string.Empty);
        }

        // Turn off the gameplay HUD
        SingletonMonoBehavior<HUDController>.Instance.OnMissionSuccess();

        //Check to see if we're in a multiplayer match and if so see if we finished before our host
        Multiplayer multiplayerInstance = Multiplayer.Instance;
        // In co-op, mission stats are sent to the peer. A lost connection is disconnected instead.
        // Only single-player finishes go through the rating flow.
        if (multiplayerInstance.IsGameplay())
        {
            multiplayerInstance.ClearLoadedFlags();
            SingletonMonoBehavior<MultiplayerPacketManager>.Instance.SendMissionStatsPacket(missionProgress.CollectedKills, missionProgress.TotalMissionXP, missionProgress.CollectedSC);
            GameApp.Instance.AchievementManager.ReportAchievement("GB2_ACHIEVE_PLAY_COOP", 100f);
        }
        else if (SingletonMonoBehavior<Multiplayer>.Instance.State == Multiplayer.MultiplayerState.LOST_CONNECTION)
        {
            SingletonMonoBehavior<Multiplayer>.Instance.DisconnectMultiplayerMatch(true);
        }
        else
        {
            //Mission is over 
            GameApp.Instance.RateGameManager.OnMissionFinish();
        }

        OnSessionFinish();
    }

    void OnWaveFinish(GameObject entityOwner)
    {
        // At each wave end the running duration is saved, which later lets OnMissionResume restore
        // elapsed time.
        profileManager.PlayerProfile.MissionProgress.DurationSeconds = MissionDuration;
        profileManager.SaveProfile();
        profileManager.SaveMissionProgress();        
        // The wave clock restarts for the next wave.
        waveStartTimeSec = Time.time;      
    }

    // find and store reference
    void FindPlayerSpawnPoints()
    {
        GameObject sequenceObject = GameObject.Find(PlayerSpawnPointManager.PlayerSpawnObjectName);
        if (sequenceObject != null)
            playerSequence = sequenceObject.GetComponent<PlayerSpawnPointManager>();
    }

    int FindObjectByName(string name, SpawnSequenceObjectData[] objects)
    {
        int index = -1;
        for (int i = 0; i < objects.Length; ++i)
        {
            GameObject g = objects[i].target;
            // Returns the first index whose target has this name, or -1 when none matches. Every
            // target must be non-null.
            if (g.name == name)
            {
                index = i;
                break;
            }
        }

        return index;
    }

    /// <summary>
    /// Post game metrics to flurry
    /// Moved this block into a function to keep Mission Finish readable
    /// </summary>
    void LogMissionFlurryEvents(string status, bool isCompleted)
    {
        // Return if the player is null as we cannot read their stats
        // This was causing analytics to fail on LOST_CONNECTION in co-op matches
        if (SingletonClass<EntityManager>.Instance.Player == null)
            return;

        string logStatus;
        InventoryItem weap1 = profileManager.PlayerProfile.Inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 0);
        InventoryItem weap2 = profileManager.PlayerProfile.Inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 1);
        string primary = weap1 != null ? weap1.ItemData.itemName : "Empty";
        string secondary = weap2 != null ? weap2.ItemData.itemName : "Empty";

        string prefix = string.Empty;
        string suffix = string.Empty;
        switch (GameSettings.Instance.GameMode)
        {
            case PlanetGameMode.Arcade:
                {
                    prefix = "Arcade_";
                    if (Multiplayer.Instance.IsGameplay())
                        suffix = "_Co-op";
                    else
                        suffix = "_SinglePlayer";
                }
                break;
            case PlanetGameMode.Tournament:
                {
                    prefix = "Tournament_";
                }
                break;
            default:
                prefix = "Mission_";
                break;
        }

        // Level Timing
        string missionStr = GameSettings.Instance.GetProgressFlurryString();
        string levelStr = profileManager.PlayerProfile.Level.ToString();

        // Mission Completion & Timing
        string completed = prefix + status + suffix;
        if (isCompleted)
        {            
            string collected = profileManager.PlayerProfile.MissionProgress.GetItemsCollectedString();
            logStatus = completed;
            AnalyticsWrapper.LogEvent(logStatus, new object[] {
                missionStr,                
                collected,
                profileManager.PlayerProfile.MissionProgress.RevivesUsed.ToString(),                
                "time: " + ((int)GetCurrentMissionTime() / 10)*10,
                levelStr
                });
            GameApp.Instance.PostFlurryEvent(logStatus);
        }

        // primary secondary
        logStatus = prefix + status + "_Player_Guns" + suffix;
        AnalyticsWrapper.LogEvent(logStatus, new object[] { missionStr, primary, secondary, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), levelStr });
        GameApp.Instance.PostFlurryEvent(logStatus);

        // primary items
        InventoryItem gun1Item1 = weap1 != null ? weap1.GetEquippedItemAtIndex(0) : null;
        InventoryItem gun1item2 = weap1 != null ? weap1.GetEquippedItemAtIndex(1) : null;
        InventoryItem gun1item3 = weap1 != null ? weap1.GetEquippedItemAtIndex(2) : null;

        // gun names
        string primaryItem1 = gun1Item1 != null ? gun1Item1.ItemId : "Empty";
        string primaryItem2 = gun1item2 != null ? gun1item2.ItemId : "Empty";
        string primaryItem3 = gun1item3 != null ? gun1item3.ItemId : "Empty";

        logStatus = prefix + status + "_Player_Gun1" + suffix;
        AnalyticsWrapper.LogEvent(logStatus, new object[] { primary, primaryItem1, primaryItem2, primaryItem3, levelStr });
        GameApp.Instance.PostFlurryEvent(logStatus);

        // secondary items
        gun1Item1 = weap2 != null ? weap2.GetEquippedItemAtIndex(0) : null;
        gun1item2 = weap2 != null ? weap2.GetEquippedItemAtIndex(1) : null;
        gun1item3 = weap2 != null ? weap2.GetEquippedItemAtIndex(2) : null;

        // gun names
        string secondaryItem1 = gun1Item1 != null ? gun1Item1.ItemId : "Empty";
        string secondaryItem2 = gun1item2 != null ? gun1item2.ItemId : "Empty";
        string secondaryItem3 = gun1item3 != null ? gun1item3.ItemId : "Empty";

        logStatus = prefix + status + "_Player_Gun2" + suffix;
        AnalyticsWrapper.LogEvent(logStatus, new object[] { secondary, secondaryItem1, secondaryItem2, secondaryItem3, levelStr });
        GameApp.Instance.PostFlurryEvent(logStatus);

        // armor mix
        List<InventoryItem> armorTorso = profileManager.PlayerProfile.Inventory.GetEquippedCategoryItems("TORSO");
        List<InventoryItem> armorHead = profileManager.PlayerProfile.Inventory.GetEquippedCategoryItems("HEAD");
        List<InventoryItem> armorLegs = profileManager.PlayerProfile.Inventory.GetEquippedCategoryItems("LEGS");

        // armor names
        string armorTorsoName = (armorTorso.Count > 0) ? armorTorso[0].ItemId : "EMPTY";
        string armorHeadName = (armorHead.Count > 0) ? armorHead[0].ItemId : "EMPTY";
        string armorLegsName = (armorLegs.Count > 0) ? armorLegs[0].ItemId : "EMPTY";

        logStatus = prefix + status + "_Player_Armor" + suffix;
        AnalyticsWrapper.LogEvent(logStatus, new object[] { armorHeadName, armorTorsoName, armorLegsName, missionStr, levelStr });
        GameApp.Instance.PostFlurryEvent(logStatus);

        // track heavily equipped weapon and heaviest primary vs heaviest secondary
        MissionProgressManager m = profileManager.PlayerProfile.MissionProgress;
        int wave = 0;
        if (MissionSequence != null)
        {
            // The active index is halved after adding one, so indices 0 and 1 give wave 1 and
            // indices 2 and 3 give wave 2. The value is computed but not sent in any event below.
            wave = (MissionSequence.GetCurrentActiveIndex() + 1) / 2;
        }

        string whaleProfile = profileManager.PlayerProfile.IsPayer() ? "PAYERS" : "NONPAYERS";
        m.UpdateWeaponTimes();

        string eventStr = string.Empty;
        string secondaryStr = string.Empty;
        if (isCompleted)
        {
            // A tie in weapon time goes to the secondary.
            if (m.PrimaryWeaponTime > m.SecondaryWeaponTime)
            {
                eventStr = primary;
                secondaryStr = secondary;
            } 
            else
            {
                eventStr = secondary;
                secondaryStr = primary;
            }
        }
        else if (weap2 == null || (weap1 != null && weap1.GetStatValue("Power") >= weap2.GetStatValue("Power")))
        {
            eventStr = primary;
            secondaryStr = secondary;
        } 
        else
        {
            eventStr = secondary;
            secondaryStr = primary;
        }

        Dictionary<string, string> extraParams = new Dictionary<string, string>();
        extraParams.Add("SecondaryWeapon", secondaryStr);
        AnalyticsWrapper.LogEvent(eventStr, "PROGRESSION", completed, whaleProfile, GameSettings.Instance.GetProgressId(), 0, extraParams);

        if (isCompleted)
        {
            AnalyticsWrapper.LogEvent("REVIVE_TOTAL", "REVIVE_USED", "TOTAL_REVIVES_USED", 
                completed, GameSettings.Instance.GetProgressId(), profileManager.PlayerProfile.MissionProgress.RevivesUsed);

            if (GameSettings.Instance.GameMode == PlanetGameMode.Campaign)
            {
                // The step name is the progress id offset by 88 and zero padded to three digits,
                // followed by one-based planet and mission numbers. For example, progress id 5 on
                // planet 0, mission 2 gives "093_Planet1Mission3".
                string tutStep = string.Format("{0:000}_Planet{1}Mission{2}", 88 + GameSettings.Instance.GetProgressId(), GameSettings.Instance.Planet + 1, GameSettings.Instance.Mission + 1);
                AnalyticsWrapper.LogEvent(tutStep, "TUTORIAL_STEP_COMPLETED", string.Empty, string.Empty, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), 0);
                
                if (status != "Completed")
                {
                    AnalyticsWrapper.LogEvent("INCOMPLETE", "MISSION_INCOMPLETE", status, whaleProfile, GameSettings.Instance.GetProgressId(), 0);
                }
                else
                {
                    AnalyticsWrapper.LogEvent("COMPLETED", "MISSION_COMPLETED", string.Empty, whaleProfile, GameSettings.Instance.GetProgressId(), 0);
                }
            }
            else
            {
                AnalyticsWrapper.LogEvent("COMPLETED", "ENDLESS_COMPLETED", whaleProfile, status, GameSettings.Instance.GetProgressId(), 0);

                // Endless time uses the same ten-second buckets as the completion event, and the
                // score below is cut down to whole thousands, so 12345 logs as 12000.
                AnalyticsWrapper.LogEvent("ENDLESS_TIME", new object[] { "ENDLESS_TIME", whaleProfile, GameSettings.Instance.Planet, GameSettings.Instance.GetProgressId(), (((int)GetCurrentMissionTime() / 10) * 10) });
                AnalyticsWrapper.LogEvent("ENDLESS_SCORE", new object[] { "ENDLESS_SCORE", whaleProfile, GameSettings.Instance.Planet, GameSettings.Instance.GetProgressId(), (m.ScoreManager.MissionScore / 1000) * 1000 });
            }
        }
        else
        {
            AnalyticsWrapper.LogEvent(eventStr, "PLAYER_MISSION_ENTERED", string.Empty, whaleProfile, GameSettings.Instance.GetProgressId(), 0, extraParams);
            AnalyticsWrapper.LogEvent("STARTED", "MISSION_STARTED", string.Empty, whaleProfile, GameSettings.Instance.GetProgressId(), 0);
        }
    }

    public float GetCurrentWaveTime()
    {
        return Time.time - waveStartTimeSec;
    }

    public float GetCurrentMissionTime()
    {
        return Time.time - missionStartTimeSec;
    }

    public void AwardKills()
    {
        // The count is read before adding this mission's kills, so that a player who starts at or
        // below a threshold still reports once when this award crosses it.
        int startedKills = profileManager.PlayerProfile.PlayerData.Kills;
        int collected = profileManager.PlayerProfile.MissionProgress.CollectedKills;

        profileManager.PlayerProfile.PlayerData.Kills += collected;

        // Catch Achieve Kills mid-mission
        if (startedKills <= 100)
        {
            // Progress is the percentage of 100 kills, capped at 100. With 80 kills before and 30
            // collected, the total is 110 and the report is 100. Reporting stops once the kills
            // counted before this award are above the threshold.
            float progress = Mathf.Min((profileManager.PlayerProfile.PlayerData.Kills / 100.0f) * 100.0f, 100.0f);
            GameApp.Instance.AchievementManager.ReportAchievement("GB2_ACHIEVE_KILL_ENEMY_A", progress);
        }

        if (startedKills <= 500)
        {
            // This works the same way against 500 kills, so 450 plus 20 reports 94.
            float progress = Mathf.Min((profileManager.PlayerProfile.PlayerData.Kills / 500.0f) * 100.0f, 100.0f);
            GameApp.Instance.AchievementManager.ReportAchievement("GB2_ACHIEVE_KILL_ENEMY_B", progress);
        }
    }
    #endregion
}
