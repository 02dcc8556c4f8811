/*
 * Holds the state of one mission in progress: planet, mission, wave, elapsed time, health and
 * positions, currency, XP and kill tallies, picked-up items, per-weapon usage time, accumulated
 * enemy stat modifiers, and which scene entities were destroyed or still stand.
 * SaveMissionProgress reads live values from game singletons and writes them to the
 * mission-progress collection of a WELBELIX user through GServeUtil. LoadMissionProgress reads
 * them back, destroys scene objects recorded as destroyed and restores the ones still standing;
 * ResumeCurrentGame then replays earlier waves and re-applies the modifiers. A planet of -1 means
 * no mission: load and save skip everything after the planet in that case, and Clear resets to it.
 * Event methods such as death, revive, removals and success write single attributes at once when
 * saving is enabled here and in the profile manager, while the Cache methods only change memory
 * until the next full save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MissionProgressManager
{
	/// <summary>
	/// Level name captured at save time and restored at load; empty while no mission is recorded.
	/// </summary>
	private string sceneName = string.Empty;
	
	/// <summary>
	/// -1 is the "no mission" marker tested by IsMissionStarted, MissionSuccess and both load and
	/// save; Clear puts it back.
	/// </summary>
	private int planet = -1;
	private int mission = -1;
	/// <summary>
	/// One-based count of waves reached (active spawn index + 1) at save; ResumeCurrentGame replays
	/// this many earlier waves; OnMissionSuccess sets -1 to mark completion.
	/// </summary>
	private int wave = -1;

	/// <summary>
	/// Not advanced by this class; callers set it through DurationSeconds and save writes it as is.
	/// </summary>
	private float durationSeconds = 0;

	/// <summary>
	/// Save refreshes health and positions from the live actors when they exist; otherwise the last
	/// loaded or assigned values are written again.
	/// </summary>
	public float playerHealth = 0;
	public float aiHealth = 0;
	public Vector3 playerPos = Vector3.zero;
	public Vector3 playerDir = Vector3.zero;
	public Vector3 aiPos = Vector3.zero;
	public Vector3 aiDir = Vector3.zero;

	private bool isPlayerDead = false;
	/// <summary>
	/// Incremented only by OnPlayerRevive and zeroed by Clear.
	/// </summary>
	private int revivesUsed;

	/// <summary>
	/// Used directly as an index into weaponTime, which has two slots, so it is expected to be 0 or
	/// 1; the switch time is the Time.time of the last tally.
	/// </summary>
	private int currentWeaponIndex;
	private float currentWeaponSwitchTime;
	/// <summary>
	/// Seconds spent holding each weapon: slot 0 primary, slot 1 secondary.
	/// </summary>
	private float[] weaponTime = new float[2];

	public float PrimaryWeaponTime { get { return weaponTime[0]; } }
	public float SecondaryWeaponTime { get { return weaponTime[1]; } }

	public MissionScoreManager ScoreManager { get { return scoreManager; } }

	public string SceneName { get { return sceneName; } }
	public int Planet { get { return planet; } }
	public int Mission { get { return mission; } }
	public int Wave { get { return wave; } }
	public float DurationSeconds { get { return durationSeconds; } set { durationSeconds = value; } }
	public int CollectedSC { get { return collectedSC; } }
	public int CollectedXP { get { return collectedXP; } set { collectedXP = value; } }
	public int TotalMissionXP { get { return totalMissionXP; } set { totalMissionXP = value; } }
	public int CollectedKills { get { return collectedKills; } }
	public int RevivesUsed { get { return revivesUsed; } }

	private int collectedSC = 0;
	private int collectedHC = 0;
	private int collectedXP = 0;
	private int collectedKills = 0;
	private int totalMissionXP = 0;

	private BroListManager broListManager;
	private ProfileManager profileManager;

	/// <summary>
	/// Items of ValueType.Item picked up this mission; saved and loaded one entry per list index.
	/// </summary>
	public List<CollectableItem> collectables = new List<CollectableItem>();
    private MissionScoreManager scoreManager = new MissionScoreManager();
	/// <summary>
	/// Ids of saveable scene entities destroyed during the mission; filled by OnSaveableDestroy and
	/// by load, emptied only by Clear.
	/// </summary>
	private List<int> destroyedSaveables = new List<int>();

	/// <summary>
	/// Sum of enemy stat modifiers gathered this mission; persisted, and added into the mission's
	/// enemy increases on resume.
	/// </summary>
	private EntityStatModifiers accumulatedEnemyStatModifier = new EntityStatModifiers();

	/// <summary>
	/// When false, load and save return None at once and no event method writes anything.
	/// </summary>
	private readonly bool isSavingEnabled;
	
	public MissionProgressManager( BroListManager broListManager, ProfileManager profileManager, bool isSavingEnabled )
	{
		this.broListManager = broListManager;
		this.profileManager = profileManager;
		this.isSavingEnabled = isSavingEnabled;
	}

	// SAVE
	private static readonly string ATTR_SCENE_NAME = "SceneName";

	private static readonly string ATTR_PLANET = "Planet";
	private static readonly string ATTR_MISSION = "Mission";
	private static readonly string ATTR_WAVE = "Wave";
	private static readonly string ATTR_MISSION_DURATION = "DurationSeconds";
	private static readonly string ATTR_PLAYER_HEALTH = "PlayerHealth";
	private static readonly string ATTR_AI_HEALTH = "AiHealth";
	private static readonly string ATTR_PLAYER_POS = "PlayerPos";
	private static readonly string ATTR_PLAYER_DIR = "PlayerDir";
	private static readonly string ATTR_AI_POS = "AiPos";
	private static readonly string ATTR_AI_DIR = "AiDir";
	private static readonly string ATTR_COLLECTABLE_COUNT = "CollectableCount";
	private static readonly string ATTR_COLLECTED_SC = "CollectedSC";
	private static readonly string ATTR_COLLECTED_HC = "CollectedHC";
	private static readonly string ATTR_COLLECTED_XP = "CollectedXP";
	private static readonly string ATTR_COLLECTED_KILLS = "CollectedKills";
	private static readonly string ATTR_TOTAL_MISSION_XP = "TotalMissionXP";
	private static readonly string ATTR_PLAYER_ISDEAD = "PlayerDead";
	private static readonly string ATTR_REVIVES_USED = "RevivesUsed";
	private static readonly string ATTR_DESTROYED_SAVEABLES_COUNT = "DestroyedSaveablesCount";
	/// <summary>
	/// The two id keys below get the list index appended, so entry 3 is stored under the key with
	/// "3" on the end.
	/// </summary>
	private static readonly string ATTR_DESTROYED_SAVEABLE_ID = "DestroyedSaveableId";
	private static readonly string ATTR_EXISTING_SAVEABLES_COUNT = "ExistingSaveablesCount";
	private static readonly string ATTR_EXISTING_SAVEABLE_ID = "ExistingSaveableId";
	/// <summary>
	/// Meta attribute on each existing-saveable entry that holds the entity's Id; load matches on
	/// it.
	/// </summary>
	private static readonly string META_ATTR_SAVEABLE_ID = "Id";
	private static readonly string ATTR_ENEMY_STAT_MODIFIERS = "EnemyStatModifiers";
	private static readonly string ATTR_PRIMARY_WEAPON_TIME = "PrimaryWeaponTime";
	private static readonly string ATTR_SECONDARY_WEAPON_TIME = "SecondaryWeaponTime";


	/// <summary>
	/// Call after the scene is loaded, since destroyed and surviving saveables are looked up among
	/// live scene objects; ResumeCurrentGame is expected afterwards.
	/// </summary>
	public WELBELIXAttribute.ErrorCode LoadMissionProgress( WELBELIXUser user )
	{
		if(!isSavingEnabled)
		{
			return WELBELIXAttribute.ErrorCode.None;
		}

		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

		// planet
		planet = (int)GServeUtil.GetIntegerAttributeValue( user, ATTR_PLANET, GServeUtil.COLLECTION_MISSION_PROGRESS, -1, ref error );
		// A stored planet of -1, or a missing attribute (default -1), means no mission was saved,
		// so nothing else is read.
		if ( planet >= 0 )
		{
			// sceneName
			sceneName = GServeUtil.GetStringAttributeValue( user, ATTR_SCENE_NAME, GServeUtil.COLLECTION_MISSION_PROGRESS, string.Empty, ref error );

			// mission
			mission = (int)GServeUtil.GetIntegerAttributeValue( user, ATTR_MISSION, GServeUtil.COLLECTION_MISSION_PROGRESS, 0, ref error );

			// wave
			wave = (int)GServeUtil.GetIntegerAttributeValue( user, ATTR_WAVE, GServeUtil.COLLECTION_MISSION_PROGRESS, 0, ref error );

			// duration
			durationSeconds = GServeUtil.GetFloatAttributeValue( user, ATTR_MISSION_DURATION, GServeUtil.COLLECTION_MISSION_PROGRESS, 0f, ref error );

			// player health
			playerHealth = GServeUtil.GetFloatAttributeValue( user, ATTR_PLAYER_HEALTH, GServeUtil.COLLECTION_MISSION_PROGRESS, 0, ref error );

			// ai health
			aiHealth = GServeUtil.GetFloatAttributeValue( user, ATTR_AI_HEALTH, GServeUtil.COLLECTION_MISSION_PROGRESS, 0, ref error );

			// player pos
			playerPos = GServeUtil.GetVector3AttributeValue( user, ATTR_PLAYER_POS, GServeUtil.COLLECTION_MISSION_PROGRESS, Vector3.zero, ref error );

			// player dir
			playerDir = GServeUtil.GetVector3AttributeValue( user, ATTR_PLAYER_DIR, GServeUtil.COLLECTION_MISSION_PROGRESS, Vector3.zero, ref error );

			// ai pos
			aiPos = GServeUtil.GetVector3AttributeValue( user, ATTR_AI_POS, GServeUtil.COLLECTION_MISSION_PROGRESS, Vector3.zero, ref error );

			// ai dir
			aiDir = GServeUtil.GetVector3AttributeValue( user, ATTR_AI_DIR, GServeUtil.COLLECTION_MISSION_PROGRESS, Vector3.zero, ref error );

			// collected SC
			collectedSC = (int)GServeUtil.GetIntegerAttributeValue( user, ATTR_COLLECTED_SC, GServeUtil.COLLECTION_MISSION_PROGRESS, 0, ref error );
			
			// collected HC
			collectedHC = (int)GServeUtil.GetIntegerAttributeValue( user, ATTR_COLLECTED_HC, GServeUtil.COLLECTION_MISSION_PROGRESS, 0, ref error );

			// collected XP
			collectedXP = (int)GServeUtil.GetIntegerAttributeValue( user, ATTR_COLLECTED_XP, GServeUtil.COLLECTION_MISSION_PROGRESS, 0, ref error );

			// collected Kills
			collectedKills = (int)GServeUtil.GetIntegerAttributeValue( user, ATTR_COLLECTED_KILLS, GServeUtil.COLLECTION_MISSION_PROGRESS, 0, ref error );

			// total accum mission XP
			totalMissionXP = (int)GServeUtil.GetIntegerAttributeValue( user, ATTR_TOTAL_MISSION_XP, GServeUtil.COLLECTION_MISSION_PROGRESS, 0, ref error );

			// player dead
			isPlayerDead = GServeUtil.GetBoolAttributeValue( user, ATTR_PLAYER_ISDEAD, GServeUtil.COLLECTION_MISSION_PROGRESS, false, ref error );

			// revives used
            revivesUsed = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_REVIVES_USED, GServeUtil.COLLECTION_MISSION_PROGRESS, 0, ref error);

			// weapon usage
			weaponTime[0] = GServeUtil.GetFloatAttributeValue (user, ATTR_PRIMARY_WEAPON_TIME, GServeUtil.COLLECTION_MISSION_PROGRESS, 0.0f, ref error);
			weaponTime[1] = GServeUtil.GetFloatAttributeValue (user, ATTR_SECONDARY_WEAPON_TIME, GServeUtil.COLLECTION_MISSION_PROGRESS, 0.0f, ref error);

			// Enemy stat modifiers
			WELBELIXAttribute enemyStatModifiers = GServeUtil.GetAttribute( user, ATTR_ENEMY_STAT_MODIFIERS, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );
			// The attribute is null when it was never saved; the accumulated modifier then keeps
			// its current values.
			if ( enemyStatModifiers != null )
			{
				accumulatedEnemyStatModifier.Load( enemyStatModifiers, ref error );
			}
			
			// collectables
			if ( error == WELBELIXAttribute.ErrorCode.None )
			{
				// Cleared only when no earlier read reported an error; otherwise the in-memory
				// list is left as it was.
				collectables.Clear();
				long collectablesCount = GServeUtil.GetIntegerAttributeValue( user, ATTR_COLLECTABLE_COUNT, GServeUtil.COLLECTION_MISSION_PROGRESS, 0, ref error );
                // Stops at the first item that fails to load; items read before it are kept.
                for (int i = 0; error == WELBELIXAttribute.ErrorCode.None && i < collectablesCount; ++i)
				{
					CollectableItem collectable = new CollectableItem();
					error = collectable.LoadMissionProgress( user, i );
					if ( error == WELBELIXAttribute.ErrorCode.None )
					{
						collectables.Add( collectable );
					}
				}
			}

			// load loot inventory
			if ( error == WELBELIXAttribute.ErrorCode.None && SingletonMonoBehavior<LootManager>.Instance != null )
			{
				// Loot inventory is restored only when a LootManager instance is present in the
				// scene.
				error = SingletonMonoBehavior<LootManager>.Instance.LoadMissionProgress( user );
			}

			// saveable entities
			SaveableEntityBehavior[] saveables = UnityEngine.Object.FindSceneObjectsOfType(typeof(SaveableEntityBehavior)) as SaveableEntityBehavior[];

			// destroy saveables which are known to be destroyed
			List<int> destroyedSaveableIds = new List<int>();
			long destroyedSaveablesCount = GServeUtil.GetIntegerAttributeValue( user, ATTR_DESTROYED_SAVEABLES_COUNT, GServeUtil.COLLECTION_MISSION_PROGRESS, 0, ref error );
			
			// Ids read here are applied to the scene and also copied into destroyedSaveables,
			// so a later save keeps listing them along with objects destroyed after this load.
			destroyedSaveableIds.Clear();
			for ( int i = 0; i < destroyedSaveablesCount; ++i )
			{
				long saveableId = GServeUtil.GetIntegerAttributeValue( user, ATTR_DESTROYED_SAVEABLE_ID + i.ToString(), GServeUtil.COLLECTION_MISSION_PROGRESS, 0, ref error );
				destroyedSaveableIds.Add( (int)saveableId );
				// Keeps the list free of repeats if load runs more than once over the same save.
				if ( !destroyedSaveables.Contains( (int)saveableId ) )
				{
					destroyedSaveables.Add( (int)saveableId );
				}
			}

			foreach ( int destroyedId in destroyedSaveableIds )
			{
				// Matches by entity Id; ids with no scene object are skipped, which covers objects
				// that are already gone.
				SaveableEntityBehavior destroyedSaveable = Array.Find<SaveableEntityBehavior>( saveables, item => item.Id().Equals( destroyedId ) );
				if ( destroyedSaveable != null )
				{
					// Destruction goes through the Loader singleton rather than Unity's
					// Object.Destroy.
					SingletonMonoBehavior<Loader>.Instance.DestroyObject( destroyedSaveable.gameObject );
				}
			}

			// identify thing left standing
			long existingSaveablesCount = GServeUtil.GetIntegerAttributeValue( user, ATTR_EXISTING_SAVEABLES_COUNT, GServeUtil.COLLECTION_MISSION_PROGRESS, 0, ref error );
			// Each entry's value is only its index; the entity Id sits in the entry's meta
			// attribute.
			for ( int i = 0; i < existingSaveablesCount; ++i )
			{
				WELBELIXAttribute existingSaveable = GServeUtil.GetAttribute( user, ATTR_EXISTING_SAVEABLE_ID + i.ToString(), GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );
				if ( existingSaveable != null )
				{
					// A missing meta attribute yields 0, which then matches only an entity whose
					// Id is 0.
					int saveableId = (int)GServeUtil.GetIntegerMetaAttributeValue( META_ATTR_SAVEABLE_ID, existingSaveable, 0, ref error );
					SaveableEntityBehavior savedSaveable = Array.Find<SaveableEntityBehavior>( saveables, item => item.Id().Equals( saveableId ) );
					if ( savedSaveable != null )
					{
						savedSaveable.LoadMissionProgress( existingSaveable, ref error );
					}
				}
			}
		}

		// When planet is below zero, only an error from the planet read can come back.
		return error;
	}

	/// <summary>
	/// Every section writes to the same ref error; the collectable and loot sections check it first
	/// and are skipped after a reported error, while the other calls are still made.
	/// </summary>
	public WELBELIXAttribute.ErrorCode SaveMissionProgress( WELBELIXUser user )
	{
		if(!isSavingEnabled)
		{
			return WELBELIXAttribute.ErrorCode.None;
		}

		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

		// planet
		planet = SingletonClass<GameSettings>.Instance.Planet;
		// Written even when it is -1, so a later load sees that no mission is in progress and
		// reads nothing else.
		GServeUtil.SetIntegerAttributeValue( user, ATTR_PLANET, planet, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );
		if ( planet >= 0 )
		{
			// sceneName
			sceneName = Application.loadedLevelName;
			GServeUtil.SetStringAttributeValue( user, ATTR_SCENE_NAME, sceneName, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );

			// mission
			mission = SingletonClass<GameSettings>.Instance.Mission;
			GServeUtil.SetIntegerAttributeValue( user, ATTR_MISSION, mission, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );

			// wave
			if ( SingletonMonoBehavior<GameplayManager>.InstanceExists )
			{
				SpawnSequenceManager missionSequence = SingletonMonoBehavior<GameplayManager>.Instance.MissionSequence;
				if ( missionSequence != null )
				{
					// Example: active spawn index 2 is saved as wave 3, so resume replays indices
					// 0 to 2 and starts at index 3. Without a GameplayManager or sequence, the
					// previous wave value is written again.
					wave = missionSequence.GetCurrentActiveIndex() + 1;
				}
			}
			GServeUtil.SetIntegerAttributeValue( user, ATTR_WAVE, wave, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );

			// duration
			GServeUtil.SetFloatAttributeValue( user, ATTR_MISSION_DURATION, durationSeconds, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );

			// player health
			Actor player = SingletonClass<EntityManager>.Instance.Player;
			// Unity's object truth test, false for a null or destroyed actor.
			if ( player )
			{
				playerHealth = player.Health;
				
				if (DebugMenu.invincible)
				{
					// With the invincible debug option on, full HP for the player's profile level
					// is stored instead of current health.
					playerHealth = SingletonClass<LevelData>.Instance.GetHPForLevel(profileManager.PlayerProfile.Level);
				}

				// player pos
				playerPos = player.transform.position;
			}
			GServeUtil.SetFloatAttributeValue( user, ATTR_PLAYER_HEALTH, playerHealth, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );

			// player pos and dir
			GServeUtil.SetVector3AttributeValue( user, ATTR_PLAYER_POS, playerPos, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );
			GServeUtil.SetVector3AttributeValue( user, ATTR_PLAYER_DIR, playerDir, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );

			// ai player
			Actor aiPlayer = SingletonClass<EntityManager>.Instance.AIPlayer;
			if ( aiPlayer )
			{
				aiHealth = aiPlayer.Health;

				if (!DebugMenu.aiBroOn)
               {
					// When DebugMenu.aiBroOn is false, full HP for the AI profile's level is
					// stored instead of the AI's live health.
					aiHealth = SingletonClass<LevelData>.Instance.GetHPForLevel(profileManager.AiProfile.Level);
				}

				// ai pos
				aiPos = aiPlayer.transform.position;
			}
			// ai health
			GServeUtil.SetFloatAttributeValue( user, ATTR_AI_HEALTH, aiHealth, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );

			// ai pos
			GServeUtil.SetVector3AttributeValue( user, ATTR_AI_POS, aiPos, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );

			// ai dir
			GServeUtil.SetVector3AttributeValue( user, ATTR_AI_DIR, aiDir, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );

			// collectables
			if ( error == WELBELIXAttribute.ErrorCode.None )
			{
				// Items are saved under the same index i that CollectableItem.LoadMissionProgress
				// reads back.
				GServeUtil.SetIntegerAttributeValue( user, ATTR_COLLECTABLE_COUNT, collectables.Count, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );
				for ( int i = 0; error == WELBELIXAttribute.ErrorCode.None && i < collectables.Count; ++i )
				{
					error = collectables[ i ].SaveMissionProgress( user, i );
				}
			}

			// collected SC
			GServeUtil.SetIntegerAttributeValue( user, ATTR_COLLECTED_SC, collectedSC, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );

			// collected HC
			GServeUtil.SetIntegerAttributeValue( user, ATTR_COLLECTED_HC, collectedHC, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );

			// collected XP
			GServeUtil.SetIntegerAttributeValue( user, ATTR_COLLECTED_XP, collectedXP, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );

			// collected Kills
			GServeUtil.SetIntegerAttributeValue( user, ATTR_COLLECTED_KILLS, collectedKills, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );

			// total accum mission XP
			GServeUtil.SetIntegerAttributeValue( user, ATTR_TOTAL_MISSION_XP, totalMissionXP, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );

			// player dead flag
			GServeUtil.SetBoolAttributeValue( user, ATTR_PLAYER_ISDEAD, playerHealth <= 0, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );

			// revives used
            GServeUtil.SetIntegerAttributeValue(user, ATTR_REVIVES_USED, revivesUsed, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error);

			// weapon usage
			UpdateWeaponTimes ();
			// UpdateWeaponTimes ran just before, so time with the weapon currently held is counted
			// up to this moment.
			GServeUtil.SetFloatAttributeValue (user, ATTR_PRIMARY_WEAPON_TIME, weaponTime[0], GServeUtil.COLLECTION_MISSION_PROGRESS, ref error);
			GServeUtil.SetFloatAttributeValue (user, ATTR_SECONDARY_WEAPON_TIME, weaponTime[1], GServeUtil.COLLECTION_MISSION_PROGRESS, ref error);

			// clear the existing attribute
			GServeUtil.SetIntegerAttributeValue (user, ATTR_ENEMY_STAT_MODIFIERS, 0, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error);

			// Enemy stat modifiers
			WELBELIXAttribute enemyStatModifiers = GServeUtil.GetAttribute( user, ATTR_ENEMY_STAT_MODIFIERS, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );
			// The integer write just before replaces whatever the attribute held, and the
			// modifiers are saved into that fresh attribute.
			accumulatedEnemyStatModifier.Save( enemyStatModifiers, ref error );

			// loot inventory
			if ( error == WELBELIXAttribute.ErrorCode.None && SingletonMonoBehavior<LootManager>.Instance != null )
			{
				// Loot inventory is saved only when a LootManager instance exists and no error has
				// been reported so far.
				error = SingletonMonoBehavior<LootManager>.Instance.SaveMissionProgress( user );
			}

			// saveable entities
			SaveableEntityBehavior[] saveables = UnityEngine.Object.FindSceneObjectsOfType(typeof(SaveableEntityBehavior)) as SaveableEntityBehavior[];
			
			// track saveables which are still active
			GServeUtil.SetIntegerAttributeValue( user, ATTR_EXISTING_SAVEABLES_COUNT, saveables.LongLength, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );
			// Entries are keyed by array position, but load matches them by the Id meta attribute,
			// so scene object order can differ between sessions.
			for ( int i = 0; i < saveables.Length; ++i )
			{
				SaveableEntityBehavior saveable = saveables[i];
				GServeUtil.SetIntegerAttributeValue( user, ATTR_EXISTING_SAVEABLE_ID + i.ToString(), i, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );
				WELBELIXAttribute existingSaveable = GServeUtil.GetAttribute( user, ATTR_EXISTING_SAVEABLE_ID + i.ToString(), GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );
				GServeUtil.SetIntegerMetaAttributeValue( META_ATTR_SAVEABLE_ID, saveable.Id(), existingSaveable, ref error );
				saveable.SaveMissionProgress( existingSaveable, ref error );
			}

			// track saveables which are gone completely
			GServeUtil.SetIntegerAttributeValue( user, ATTR_DESTROYED_SAVEABLES_COUNT, destroyedSaveables.Count, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );
			// The full destroyed-id list is written each time, count first, in the indexed form
			// that load reads.
			for ( int i = 0; i < destroyedSaveables.Count; ++i )
			{
				GServeUtil.SetIntegerAttributeValue( user, ATTR_DESTROYED_SAVEABLE_ID + i.ToString(), destroyedSaveables[i], GServeUtil.COLLECTION_MISSION_PROGRESS, ref error );
			}
		}

		return error;
	}

	/// <summary>
	/// Resets all in-memory mission state; when saving is enabled, only planet (-1) and revives (0)
	/// are written, which is enough because load stops after reading a negative planet.
	/// </summary>
	public void Clear()
	{
		planet = -1;
		sceneName = string.Empty;
		ClearCollected();
		destroyedSaveables.Clear();
		scoreManager.Reset();
		isPlayerDead = false;
		revivesUsed = 0;
		weaponTime[0] = 0.0f;
		weaponTime[1] = 0.0f;

		if (isSavingEnabled && profileManager.IsSaveEnabled)
        {
            WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

            // planet
			GServeUtil.SetIntegerAttributeValue(WELBELIX.LocalUser, ATTR_PLANET, planet, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error);
            
			// revives used
            GServeUtil.SetIntegerAttributeValue(WELBELIX.LocalUser, ATTR_REVIVES_USED, revivesUsed, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error);
		}
	}

	/// <summary>
	/// Example: five waves and a saved wave of 7 clamp to 4; targets of indices 0 to 3 get
	/// OnMissionStart and the sequence starts at index 4. A saved wave of 0 replays nothing.
	/// </summary>
	public void ResumeCurrentGame( MissionSettings missionSettings )
	{
		// activate previous waves
		SpawnSequenceManager missionSequence = missionSettings.missionSequence;
		if ( wave >= missionSequence.spawnObjectsData.Length )
		{
			// clamp to the last wave
			wave = missionSequence.spawnObjectsData.Length - 1;
		}

		for ( int i = 0; i < wave; ++i )
		{
			GameObject go = missionSequence.spawnObjectsData[i].target;
			// Only wave targets carrying a MissionStartupObjectInterface component are notified.
			MissionStartupObjectInterface misObj = go.GetComponent<MissionStartupObjectInterface>();
			if ( misObj != null )
			{
				misObj.OnMissionStart();
			}
		}

		missionSequence.SetStartIndex( wave );

		// add in stat modifiers gathered from previous waves
		EnemyMissionIncreases increases = missionSettings.missionIncreases;
		if ( increases != null )
		{
			// Adds modifiers restored by load to the mission's enemy increases; skipped when the
			// mission has none.
			increases.stats.Add( accumulatedEnemyStatModifier );
		}
	}
	
	public bool IsMissionStarted()
	{
		return !( planet == -1 );
	}
	
	/// <summary>
	/// Starts the weapon-time clock with the profile's current weapon; it needs to run before
	/// UpdateWeaponTimes or OnWeaponChange.
	/// </summary>
	public void OnMissionStart()
	{
		currentWeaponIndex = profileManager.PlayerProfile.PlayerData.CurrentWeapon;
		currentWeaponSwitchTime = Time.time;
	}
	
	/// <summary>
	/// Only the wave is written here, leaving the other saved attributes in place so MissionSuccess
	/// can see a valid planet with wave -1.
	/// </summary>
	public void OnMissionSuccess()
	{
		wave = -1;

		if (isSavingEnabled && profileManager.IsSaveEnabled)
        {
            WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

            // wave
			GServeUtil.SetIntegerAttributeValue(WELBELIX.LocalUser, ATTR_WAVE, wave, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error);
        }

		// Success, failure and death all release the remote hired profile.
		broListManager.UnhireRemoteProfile();
	}
	
	/// <summary>
	/// Wipes all progress, both in memory and the planet marker in storage.
	/// </summary>
	public void OnMissionFail()
	{
		Clear();
		broListManager.UnhireRemoteProfile();
	}

	/// <summary>
	/// True only when a mission was recorded (planet not -1) and OnMissionSuccess has set the wave
	/// to -1.
	/// </summary>
	public bool MissionSuccess()
	{
		// planet should be valid or something is wrong
		// wave should be completed if != -1
		if ( planet != -1 && wave == -1 )
		{
			return true;
		}
		return false;
	}

	public void AddEnemyStatModifier( EntityStatModifiers stats, string enemyId )
	{
		// Only modifiers with a null or empty enemyId are accumulated; modifiers tied to a
		// specific enemy are ignored.
		if ( String.IsNullOrEmpty( enemyId ) )
		{
			accumulatedEnemyStatModifier.Add( stats );
		}
	}
	
	/* Local Kills */
	
	public void CacheKill()
	{
		// Memory only; the count reaches storage on the next SaveMissionProgress.
		collectedKills++;
	}
	
	/* Local Collected Items */
	
	public void CacheSC( int SC )
	{
		collectedSC += SC;
	}
	
	public void CacheItem( CollectableItem item )
	{
		// Value types other than the four listed leave all tallies unchanged.
		switch ( item.valueType )
		{
			case ValueType.SoftCurrency:
				collectedSC += item.quantity;
				break;
			case ValueType.HardCurrency:
				collectedHC += item.quantity;
				break;
			case ValueType.XP:
				collectedXP += item.quantity;
				// XP goes to both tallies, but RemoveCollectedXP lowers only collectedXP:
				// collecting 50 then removing 20 leaves 30 collected and 50 total.
				totalMissionXP += item.quantity;
				break;
			case ValueType.Item:
				collectables.Add( item );
				break;
		}
	}
	
	public void RemoveCollectedXP( int xp )
	{
		collectedXP -= xp;
		// Floors at zero: 10 collected minus 25 gives 0, not -15.
		if ( collectedXP < 0 )
		{
			collectedXP = 0;
		}

		if (isSavingEnabled && profileManager.IsSaveEnabled)
        {
            WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

            // collected XP
            GServeUtil.SetIntegerAttributeValue(WELBELIX.LocalUser, ATTR_COLLECTED_XP, collectedXP, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error);
        }
	}
	
	public void RemoveCollectedSC( int sc )
	{
		// Floors at zero like the XP removal, then writes the new value immediately when saving is
		// enabled.
		collectedSC -= sc;
		if ( collectedSC < 0 )
		{
			collectedSC = 0;
		}

		if (isSavingEnabled && profileManager.IsSaveEnabled)
        {
            WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

            // collected SC
            GServeUtil.SetIntegerAttributeValue(WELBELIX.LocalUser, ATTR_COLLECTED_SC, collectedSC, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error);
        }
	}

	public void RemoveCollectable( CollectableItem item )
	{
		// Removes the first equal entry; does nothing when the item is not in the list.
		collectables.Remove( item );
	}
	
	private void ClearCollected()
	{
		collectables.Clear();
		collectedSC = 0;
		collectedHC = 0;
		collectedXP = 0;
		collectedKills = 0;
		totalMissionXP = 0;
	}
	
	public void OnSaveableDestroy( int id )
	{
		// No duplicate check here, unlike the load path; the list is written in full on the next
		// save.
		destroyedSaveables.Add( id );
	}
	
	public void OnPlayerDeath()
	{
		// The dead flag is written immediately instead of waiting for a full save; a full save
		// later rewrites it from playerHealth.
		if (isSavingEnabled && profileManager.IsSaveEnabled)
        {
            WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

            // player dead
            GServeUtil.SetBoolAttributeValue(WELBELIX.LocalUser, ATTR_PLAYER_ISDEAD, true, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error);
        }

		broListManager.UnhireRemoteProfile();
	}
	
	public void OnPlayerRevive()
	{
		// The counter and the cleared dead flag are written at once when saving is enabled.
		revivesUsed += 1;

		if (isSavingEnabled && profileManager.IsSaveEnabled)
        {
            WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

            // player dead
            GServeUtil.SetBoolAttributeValue(WELBELIX.LocalUser, ATTR_PLAYER_ISDEAD, false, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error);

            // save the number of times the player has revived
            GServeUtil.SetIntegerAttributeValue(WELBELIX.LocalUser, ATTR_REVIVES_USED, revivesUsed, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error);
        }
    }

	public void OnWeaponChange( int newWeaponIndex )
	{
		// Tallies the time for the weapon being put away before switching, so it is not credited
		// to the new one.
		UpdateWeaponTimes ();
		currentWeaponIndex = newWeaponIndex;
	}

	public void UpdateWeaponTimes()
	{
		// Example: last tally at 10 s and now 25 s adds 15 s to the current weapon's slot and
		// restarts the clock at 25.
		weaponTime [ currentWeaponIndex ] += Time.time - currentWeaponSwitchTime;
		currentWeaponSwitchTime = Time.time;
	}

	public string GetItemsCollectedString()
	{
		int crates1 = 0;
		int crates2 = 0;
		int crates3 = 0;

		ItemDataManager itemDataManager = GameApp.Instance.ItemDataManager;
		for ( int i = 0; i < collectables.Count; ++i )
		{
			CollectableItem item = collectables[ i ];
			// Crates are counted by the item data's id, not by the collectable's own fields.
			ItemData data = itemDataManager.GetItem( item.itemId );

			if ( data.itemId == "Crate_Common" )
			{
				crates1++;
			}
			else if ( data.itemId == "Crate_Uncommon" )
			{
				crates2++;
			}
			else if ( data.itemId == "Crate_Rare" )
			{
				crates3++;
			}
		}

		// Each count is zero-padded to at least four digits, as in "SC:0120 HC:0003 XP:0450
		// CC:0002 UC:0000 RC:0001"; larger values print in full.
		return
			"SC:" + string.Format( "{0:0000}", collectedSC ) +
			" HC:" + string.Format( "{0:0000}", collectedHC ) +
			" XP:" + string.Format( "{0:0000}", collectedXP ) +
			" CC:" + string.Format( "{0:0000}", crates1 ) +
			" UC:" + string.Format( "{0:0000}", crates2 ) +
			" RC:" + string.Format( "{0:0000}", crates3 );
	}
}
