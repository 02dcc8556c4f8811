using UnityEngine;


//-----------------------------------------------------------------
// WrapupV2Menu
//-----------------------------------------------------------------
[AddComponentMenu("")]
/// <summary>
/// handles rendering and menu logic for the menu showing xp gains, loot and statistics
/// after completing a mission
/// </summary>
public class WrapupV2Menu : ShellMenu
{
	//-----------------------------------------------------------------
	// Constants & Enums
	//-----------------------------------------------------------------
	private static readonly float CounterTimePerUnit = 0.10f;
	private static readonly float CounterTimeMax = 1.5f;

	private static readonly string DescriptionSuffix = "_LootDesc";

	private static readonly string DefenseDescriptionSuffix = "_Bonus";

	//-----------------------------------------------------------------
	// public data 
	//-----------------------------------------------------------------

	/// <summary>
	/// reference to the tooltip manager managed by the parent menu
	/// </summary>
	public PopupsQueueManager popupManager;
	
	public ParticleSystem titleEffect;					// effect to play on the "bad ass" title after loot has been collected

	public UIPanel titlePanel;							// reference to panel for disabling it upon counting all loot

	public UIXTable lootList;							// reference to loot table

	public GameObject lootItemPrefab;					// prefab reference to loot object to instantiate in UI

	public TimedCounter killCounter;					// reference to label counter for player kills
	public ParticleSystem killEffect;					// particle for kills
	public AudioObject killSound;						// sound effect for kills

	public TimedCounter xplodiumCounter;				// reference to label counter for xplodium earned
	public ParticleSystem xplodiumEffect;				// particle for xplodium collected
	public AudioObject xplodiumSound;					// sound effect for xplodium

	public TimedCounter experienceCounter;				// reference to label counter for xp earned	
	public ParticleSystem experienceEffect;				// particle for xp collected
	public AudioObject experienceSound;					// sound effect for xp

	public ParticleSystem levelUpEffect;				// effect played when experience gain causes a level up
	public AudioObject levelUpSound;					// sound played when experience gain causes a level up

	public TimedCounter matchBeginCounter;
	public ControlStateController disconnectButton;
	public ControlStateController matchCountDown;
	public ControlStateController continueButton;
	
	// arcade mode
	public TimedCounter pointsCounter;
	public ParticleSystem pointsStartEffect;
	public ParticleSystem pointsEndEffect;
	public GameObject lootPanel;
	public GameObject leaderboardPanel;
	public LeaderboardTable leaderboardTable;
	public GameObject youWinPanel;
	public GameObject pointsPanel;
	public ControlStateController addFriend;
	public UILabel aliasLabel;

	public bool dismissRequested;	

	//-----------------------------------------------------------------
	// private / protected data
	//-----------------------------------------------------------------
	/// <summary>
	/// experience earned from the last mission of the planet
	/// </summary>
	private int experienceEarned;

	/// <summary>
	/// player's current experience amount before the mission was over
	/// </summary>
	private int experienceCurrent;

	/// <summary>
	/// player's current level
	/// </summary>
	private int playerLevel;

	/// <summary>
	/// level used to determine if we should show a level up popup from level up counter done
	/// </summary>
	private int playerLevelForLevelUp;
	
	/// <summary>
	/// store the wrapup items planet stores on mission complete
	/// </summary>
	private WrapupItem[] wrapupLootItems = null;

	private Multiplayer multiplayer;
	private MultiplayerPacketManager multiplayerPacketManager;
	private bool disconnectVisible = false;

	private int realTargetSC = 0; 	// not to be set - used for loot popups, which will be shown + added to xp as player looks at the screen
	private int realTargetXP = 0; 	// same as above

	private bool initialXPCountdownDone;

	private ProfileManager profileManager = null;

	private string modeString = "CAMPAIGN_WRAPUP";

	//-----------------------------------------------------------------
	// public methods 
	//-----------------------------------------------------------------
	
	/// <summary>
	/// called when this component is instantiated in the scene the first time
	/// </summary>
	void Awake()
	{
		multiplayer = SingletonMonoBehavior<Multiplayer>.Instance;
		multiplayerPacketManager = SingletonMonoBehavior<MultiplayerPacketManager>.Instance;
		profileManager = GameApp.Instance.ProfileManager;
	}
	
	/// <summary>
	/// called right before this component is unloaded from the scene
	/// </summary>
	void OnDestroy()
	{
		CleanUpLoot();
	}
	
	/// <summary>
	/// Sets up every counter from the finished mission. xpCurrent already includes this mission's
	/// XP, so the counter starts from the XP before it. Counters start paused, and OnEnterComplete
	/// starts the chain.
	/// </summary>
	public void Init( MissionProgressManager progress, int xpCurrent, int levelCurrent )
	{
		dismissRequested = false;
		parent.DisableLevelPopups();
		
		// load collectables 
		if (wrapupLootItems == null && progress.collectables != null && progress.collectables.Count > 0)
		{
			ItemDataManager dataManager = GameApp.Instance.ItemDataManager;
			wrapupLootItems = new WrapupItem[progress.collectables.Count];
			for (int i = 0; i < progress.collectables.Count; ++i)
			{
				CollectableItem collectableItem = progress.collectables[i];
				ItemData item = dataManager.GetItem(collectableItem.itemId);

				GameObject go = SingletonMonoBehavior<Loader>.Instance.InstantiateObject(lootItemPrefab) as GameObject;
				
				// Removes the prefab's own panels so the item draws inside the loot table's panel.
				UIPanel[] panels = go.GetComponentsInChildren<UIPanel>();
				foreach(UIPanel panel in panels)
				{
					GameObject.Destroy(panel);
				}

				go.transform.parent = lootList.gameObject.transform;
				wrapupLootItems[i] = go.GetComponent<WrapupItem>();
				wrapupLootItems[i].Set(item, collectableItem, OnLootItemCollected);

				int columnIndex = lootList.AddColumn();
				lootList.AddItem(go, columnIndex, wrapupLootItems[i]);
			}
			lootList.gameObject.SetActiveRecursively(true);
			lootList.SetSelection(0, 0);			
		}

		// "planet" is the number of completed campaign missions. A value of 1 marks the first
		// wrapup, which gets the onboarding events.
		int planet = GameApp.Instance.ProfileManager.PlayerProfile.MissionStatusInfo.GetNumMissionsCompleted(PlanetGameMode.Campaign);
		if (planet == 1)
		{
			string items = profileManager.PlayerProfile.MissionProgress.GetItemsCollectedString();
			AnalyticsWrapper.LogEvent("Onboard_2.0_MissionWrap_Screen",items,string.Empty,string.Empty,profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress().ToString(),GameApp.Instance.ProfileManager.PlayerProfile.Level.ToString());
			GameApp.Instance.PostFlurryEvent("Onboard_2.0_MissionWrap_Screen");
			AnalyticsWrapper.LogEvent("020_MissionWrap_Screen","TUTORIAL_STEP_COMPLETED", string.Empty,string.Empty, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(),0);
		}

		if (GameSettings.Instance.GameMode == PlanetGameMode.Arcade)
		{
			SingletonMonoBehavior<PlayHavenHandler>.Instance.ShowPlacement("arcade_complete", false);
		}
		else
		{
			SingletonMonoBehavior<PlayHavenHandler>.Instance.ShowPlacement("mission_complete", false);			
		}

		// Kills are counted first, and finishing them starts the XP counter. Xplodium has no done
		// callback because it is started from OnExperienceCounterDone.
		killCounter.InitCounter(0, progress.CollectedKills, CalculateCounterTime(progress.CollectedKills), "{0}", OnKillCounterDone);
		xplodiumCounter.InitCounter(0, progress.CollectedSC, CalculateCounterTime(progress.CollectedSC), "{0}", null);
		// Update restarts the xplodium counter whenever its target differs from realTargetSC minus
		// the currency still queued as popups.
		realTargetSC = progress.CollectedSC;
		
		// achievements
		if (GameSettings.Instance.GameMode == PlanetGameMode.Arcade && progress.CollectedSC >= 1000)
		{
			GameApp.Instance.AchievementManager.ReportAchievement("GB2_ACHIEVE_1K_XPL_ARCADE", 100.0f);
		}

		experienceCounter.Reset();

		// make sure xp doesn't go over the maximum
		int maxLevelXP = SingletonClass<LevelData>.Instance.GetLevelXP(SingletonClass<LevelData>.Instance.GetLevelCount() - 1);
		if(xpCurrent + progress.TotalMissionXP > maxLevelXP)
		{
			progress.TotalMissionXP = maxLevelXP - xpCurrent;
		}

		// set experience earned, and capped by max level xp
		experienceEarned = progress.TotalMissionXP;
		experienceCurrent = xpCurrent;
		
		// adjust XP and level for this mission...
		int currentXp = experienceCurrent - progress.TotalMissionXP;
		playerLevel = playerLevelForLevelUp = SingletonClass<LevelData>.Instance.GetLevelForXP(currentXp);
		int adjustedXP = currentXp - SingletonClass<LevelData>.Instance.GetLevelXP(playerLevel);
		SetupExperienceCounter(adjustedXP);
			
		// register any level-ups the player laid claim to duing this menu's visibility (these will show when the shellmenu is dismissed)
		if(ItemPopupsQueue.Instance != null)
		{
			// Queues a popup for every level from the pre-mission level up to the profile level.
			// Each one is removed again when the counter reaches it, so none is shown twice.
			ItemPopupsQueue.Instance.AddToQueuedLevelUps(playerLevelForLevelUp, profileManager.PlayerProfile.Level);
		}
		
		parent.menuInfoBar.RefreshExperience(currentXp);
		parent.menuInfoBar.RefreshCurrency();
		
		// freeze all counters
		SetPauseOnCounters(true);

		// register the sounds to be used
		if (SingletonMonoBehavior<AudioPlayer>.Instance != null)
		{
			if (killSound != null)
			{
				SingletonMonoBehavior<AudioPlayer>.Instance.RegisterAudioClip(ref killSound);
			}

			if (xplodiumSound != null)
			{
				SingletonMonoBehavior<AudioPlayer>.Instance.RegisterAudioClip(ref xplodiumSound);
			}
			
			if (experienceSound != null)
			{
				SingletonMonoBehavior<AudioPlayer>.Instance.RegisterAudioClip(ref experienceSound);
			}

			if (levelUpSound != null)
			{
				SingletonMonoBehavior<AudioPlayer>.Instance.RegisterAudioClip(ref levelUpSound);
			}
		}
		
		disconnectButton.DismissImmediate();
		matchCountDown.DismissImmediate();
		if (addFriend != null)
		{
			addFriend.DismissImmediate();
		}

		if (multiplayer.IsGameplay())
		{
			int numPlayers = multiplayer.GetNumberPlayers();
			// Index 0 is skipped, so this loop only looks at the other players.
			for (int i = 1; i < numPlayers; ++i)
			{
				string alias = multiplayer.GetPlayerAlias(i);
				int kills = multiplayerPacketManager.GetStatKills(i);
				int experience = multiplayerPacketManager.GetStatExperience(i);
				int xplodium = multiplayerPacketManager.GetStatXplodium(i);
			}
			
			// multiplayer wrapup data
			if (multiplayerPacketManager.Mission < SingletonClass<PlanetDataManager>.Instance.GetNumMissions(multiplayerPacketManager.Planet, PlanetGameMode.Arcade) - 1)
			{
				disconnectButton.BringInImmediate();
				disconnectVisible = true;
			}
		}
		
		if (GameSettings.Instance.GameMode == PlanetGameMode.Arcade)
		{
			lootPanel.SetActiveRecursively(false);
			youWinPanel.SetActiveRecursively(false);
			leaderboardTable.Init(GameSettings.Instance.LastPlanet, GameSettings.Instance.LastMission);
			pointsCounter.InitCounter(0, progress.ScoreManager.MissionScore, CalculateCounterTime(progress.ScoreManager.MissionScore), "{0}", OnPointsCounterDone);					

			// setup add for next person best score placement
			string[] aliases = multiplayer.LastNonFriendPlayerAlias;
			if (aliases != null && aliases.Length > 0 && addFriend != null && aliasLabel != null && SingletonMonoBehavior<Multiplayer>.Instance.multiplayerType != Multiplayer.MultiplayerType.SamsungMagnet)
			{
				string displayString = StringUtils.Truncate(aliases[0], 12);
				UITexture texture = LeaderboardUtilities.SetAliasTexture(aliasLabel.cachedTransform.parent.gameObject, displayString, Color.green, "Unlit/Transparent Colored"); 				
				// Scales the alias texture to fit 165 pixels, but never above 0.9. A 330 pixel
				// wide texture gets 0.5.
				float scale = 165f / (float) texture.mainTexture.width;
				if (scale>0.9f) scale = 0.9f;
				if (!LeaderboardUtilities.ReplaceLabel(aliasLabel, texture, scale))
				{
                    aliasLabel.text = displayString;
				}
				addFriend.BringIn();
			}
		}
		else
		{
			leaderboardPanel.SetActiveRecursively(false);
			pointsPanel.SetActiveRecursively(false);
		}

		string payerTag = profileManager.PlayerProfile.IsPayer() ? "PAYERS" : "NONPAYERS";
		modeString = "CAMPAIGN_WRAPUP";
		if (GameSettings.Instance.GameMode == PlanetGameMode.Arcade)
		{
			modeString = "ARCADE_WRAPUP";
		}
		AnalyticsWrapper.LogEvent("WRAPUP", "SOURCE_ALL",  "SC", modeString, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), progress.CollectedSC);
		AnalyticsWrapper.LogEvent("WRAPUP", "SOURCE",  "SC_" + payerTag, modeString, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), progress.CollectedSC);
		
		if (!profileManager.PlayerProfile.PlayerData.UpgradeUnlocked)
		{
			if (GameSettings.Instance.GameMode == PlanetGameMode.Campaign)
			{
				// Planet 0 is the tutorial, so upgrades unlock only after it in campaign mode, and
				// always in arcade.
				if (GameSettings.Instance.LastPlanet > 0) // belongs in tutorial (first mission)
				{
					profileManager.PlayerProfile.PlayerData.UpgradeUnlocked = true;
				}
			}
			else if (GameSettings.Instance.GameMode == PlanetGameMode.Arcade)
			{
				profileManager.PlayerProfile.PlayerData.UpgradeUnlocked = true;
			}
		}
	}
	
	void Update()
	{
		if (multiplayer.IsGameplay())
		{
			// The remote player's countdown press starts the local countdown only if no countdown
			// is running yet. The flag is always consumed.
			if (multiplayerPacketManager.MissionCountdownPressed)
			{
				if (matchBeginCounter.Done)
				{
					StartNextMissionCountdown();
				}
				multiplayerPacketManager.MissionCountdownPressed = false;
			}
		} else if (multiplayer.State == Multiplayer.MultiplayerState.LOST_CONNECTION && disconnectVisible)
		{
			OnDisconnectPressed();
		}
		// Dismiss the menu if requested
		if (dismissRequested)
		{
			// The popup manager may be unassigned, and then the menu is treated as having no queue
			// to wait for.
			bool queueIsEmpty = true;
			
			// Wait until all of the level ups are skipped
			if(popupManager != null)
			{
				queueIsEmpty = popupManager.IsEmpty();
			}

			// Don't dismiss until all the level-up popups are cleared out
			if(queueIsEmpty)
			{
				DoDismissMenu();
			}
		}
		
		// update more stuff with xplodium if loot appears late
		int realXplodium = realTargetSC;
		if(ItemPopupsQueue.Instance != null)
		{
			realXplodium -= ItemPopupsQueue.Instance.QueuedCurrency.Soft;
		}
		if(xplodiumCounter.TargetValue != realXplodium && !dismissRequested)
		{
			xplodiumCounter.InitCounter(xplodiumCounter.CurrentValue, realXplodium, CalculateCounterTime(realXplodium - xplodiumCounter.CurrentValue), "{0}", null);
			ActivateXplodiumCounter();
		}
		
		// update more stuff with xp if loot appears late
		int realXP = realTargetXP;
		if(ItemPopupsQueue.Instance != null)
		{
			realXP -= ItemPopupsQueue.Instance.QueuedXP;
		}
		// realTargetXP only grows through loot collection. Any XP not covered by queued popups is
		// added to the counter, and experienceEarned == -1 means the earlier XP was used up.
		if(realXP != 0 && !dismissRequested)
		{
			// reset all the XP stuff
			experienceEarned = (experienceEarned == -1) ? realXP : experienceEarned + realXP;
			experienceCurrent += realXP;
			realTargetXP = 0;
			SetupExperienceCounter(experienceCounter.CurrentValue);
		}
		
		// Leave wrapup menu on back key if no pending popups are queued
		if(GameApp.IsBackKeyPressed(null) && popupManager.IsEmpty())
		{
			OnMenuDismiss();
		}
	}
	
	public override void OnEnter()
	{
		base.OnEnter();

		// Stops the info bar refreshing on its own while the counters animate it. OnMenuDismiss
		// turns this back on.
		parent.menuInfoBar.UpdateInfoBar = false;
	}

	//-----------------------------------------------------------------
	// private / protected functions 
	//-----------------------------------------------------------------

	private float CalculateCounterTime(float delta)
	{
		// Counting takes 0.1 s per unit and at most 1.5 s. For example 8 kills take 0.8 s and 40
		// kills take 1.5 s.
		return Mathf.Min(delta * CounterTimePerUnit, CounterTimeMax);		
	}

	private void SetPauseOnCounters(bool paused)
	{
		killCounter.Paused = paused;
		xplodiumCounter.Paused = paused;
		experienceCounter.Paused = paused;			
		pointsCounter.Paused = paused;
	}
	
	/// <summary>
	/// Arcade counts points first, then kills. Campaign starts with kills.
	/// </summary>
	private void OnEnterComplete()
	{
		if (GameSettings.Instance.GameMode == PlanetGameMode.Arcade)
		{
			ActivatePointsCounter();
		}
		else
		{
			ActivateKillerCounter();
		}
	}

	private void ActivatePointsCounter()
	{
		pointsCounter.Paused = false;
		if (pointsStartEffect != null)
		{
			pointsStartEffect.Play();				
		}
	}

	private void OnPointsCounterDone(TimedCounter counter)
	{
		ActivateKillerCounter();
		if (pointsEndEffect != null)
		{
			pointsEndEffect.Play();				
		}
	}

	private void OnLevelUpDone()
	{
		// resume XP counter
		experienceCounter.Paused = false;
	}

	private void OnKillCounterDone(TimedCounter myCounter)
	{
		ActivateExperienceCounter();
	}

	private void ActivateKillerCounter()
	{
		killCounter.Paused = false;
		if (!killCounter.Done)
		{
			killEffect.Play();
			if (killSound != null)
			{
				SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref killSound);
			}
		}
	}
	
	private void ActivateXplodiumCounter()
	{
		xplodiumCounter.Paused = false;
		if (!xplodiumCounter.Done)
		{
			xplodiumEffect.Play();
			if (xplodiumSound != null)
			{
				SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref xplodiumSound);
			}
		}
	}
	
	private void ActivateExperienceCounter()
	{
		experienceCounter.Paused = false;
		if (!experienceCounter.Done)
		{
			experienceEffect.Play();
			if (experienceSound != null)
			{
				SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref experienceSound);
			}
		}
	}
	
	private void OnExperienceCounterDone(TimedCounter counter)
	{
		// While more XP remains, the bar shows one point past the end of the finished level, which
		// puts it into the next level.
		parent.menuInfoBar.RefreshExperience((experienceEarned > 0) ? experienceCurrent - experienceEarned + 1 : experienceCurrent);
		
		// if we leveled up, then reset the counter
		if (SetupExperienceCounter(0))
		{
			// play the level up effect and sound
			levelUpEffect.Play(true);
			if (levelUpSound != null && SingletonMonoBehavior<AudioPlayer>.Instance != null)
			{
				SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref levelUpSound);
			}
			
			// only queue up level up popups if the screen is active!
			if(!dismissRequested)
			{
				// remove the current pending leveled-up popup from the queue to avoid dupe...(since it's gonna be walked up anyways!)
				if(ItemPopupsQueue.Instance != null)
				{
					// The popup for this level is shown straight away, so its queued copy is
					// dropped.
					ItemPopupsQueue.Instance.RemoveFromQueuedLevelUps(playerLevelForLevelUp, playerLevelForLevelUp + 1);
				}
				
				// keep track of show level ups in sequence
				playerLevelForLevelUp++;
				
				popupManager.ShowLevelUpPopup(playerLevelForLevelUp, OnLevelUpDone);
				
				// pause the counter until the level up popup has been dismissed
				experienceCounter.Paused = true;
			}
		}
		else
		{
			// everything is done, show the loot
			initialXPCountdownDone = true;
			ActivateXplodiumCounter();
		}
	}

	/// <summary>
	/// starts the counter again, adds additional experience earned if levels up
	/// </summary>
	private bool SetupExperienceCounter(int baseExperience)
	{
		if (experienceEarned < 0) //set when earned xp is all finished
		{
			return false;
		}

		// display gained xp for this level		
		int from = baseExperience;
		int to = from + experienceEarned;
		
		// check to see if we leveled up
		int levelMax = SingletonClass<LevelData>.Instance.GetTotalLevelXP(playerLevel);
		if (levelMax < to)
		{
			// still some xp to be gained, level up!
			experienceEarned = to - levelMax;
			to = levelMax;
			playerLevel++;
		}
		else
		{
			// we should done is we didn't level up
			experienceEarned = -1;
		}

		// Now we've done all the setup for the counter...
		experienceCounter.InitCounter(from, to, CalculateCounterTime(to - from), "{0}/" + levelMax, OnExperienceCounterDone);
		experienceCounter.ProgressBarTarget = levelMax;
		return true;
	}

	/// <summary>
	/// Awards every loot item the player did not tap, then saves once. Items already consumed were
	/// removed from the table but stay in this array.
	/// </summary>
	private void CleanUpLoot()
	{
		// reset the loot table
		if (wrapupLootItems != null)
		{
			// go through each item and award it if it hasn't been yet
			// these items aren't awarded at the end of the mission, but here (since we need to make sure they earned it)
			// if they hit back, or exit they wont get the award, which we ultimately don't want.
			for (int i = 0; i < wrapupLootItems.Length; i++)
			{
				if (wrapupLootItems[i] != null)
				{
					ItemData item = wrapupLootItems[i].GetCollectableItemData();
					if (item != null)
					{
						int exp = 0;
						GameCurrency currency = null;
						// CollectableAwarded either applies the item's XP or currency rewards, or
						// returns false so the item goes into the inventory.
						if (!profileManager.PlayerProfile.CollectableAwarded(item, out exp, out currency))
						{
							// we didn't get awarded the item yet, so add it to the inventory
							profileManager.PlayerProfile.AddItem(item, 1);
						}
						else
						{
							// log analytics for currency
							string payerTag = ((profileManager.PlayerProfile.IsPayer())?"PAYERS":"NONPAYERS");
							if (currency.Hard > 0)
							{
								AnalyticsWrapper.LogEvent(item.itemName, "SOURCE_ALL",  "HC", modeString, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), currency.Hard);
								AnalyticsWrapper.LogEvent(item.itemName, "SOURCE",  "HC_" + payerTag, modeString, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), currency.Hard);								
							}
							
							if (currency.Soft > 0)
							{
								AnalyticsWrapper.LogEvent(item.itemName, "SOURCE_ALL",  "SC", modeString, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), currency.Soft);								
								AnalyticsWrapper.LogEvent(item.itemName, "SOURCE",  "SC_" + payerTag, modeString, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), currency.Soft);								
							}
						}


					}
				}
			}
			
			profileManager.SaveProfile();
		}
		
		wrapupLootItems = null;
	}

	private void OnLootItemCollected(WrapupItem lootItem)
	{
		ItemData itemData = lootItem != null ? lootItem.GetCollectableItemData() : null;
		
		if (itemData != null)
		{					
			ConsumeLootItem(lootItem, true);
		}
	}

	/// <summary>
	/// Loot grants either an inventory item, soft currency, XP or hard currency, in that order of
	/// checks. Soft currency and XP only change the counters when updateCounters is set.
	/// </summary>
	private void ConsumeLootItem(WrapupItem wrapupItem, bool updateCounters)
	{
		ItemData itemData = wrapupItem.GetCollectableItemData();
		if (itemData != null)
		{
			// add the item to player inventory
			if (profileManager.PlayerProfile.ArmorBonusAvailable(itemData))
			{
				wrapupItem.DefenseBonus = true;
			}
			
			int exp = 0;
			GameCurrency currency = null;
			
			int currLevel = profileManager.PlayerProfile.Level;
			if (!profileManager.PlayerProfile.CollectableAwarded(itemData, out exp, out currency))
			{
				// we didn't get awarded the item yet, so add it to the inventory
				profileManager.PlayerProfile.AddItem(itemData, 1);
			}
			else if (currency.Soft > 0)
			{
				if (updateCounters)
				{
					// The new target builds on the counter's target, so several loot items add up.
					realTargetSC = xplodiumCounter.TargetValue + currency.Soft;
					
					// achievements
					if (GameSettings.Instance.GameMode == PlanetGameMode.Arcade && realTargetSC >= 1000)
					{
						GameApp.Instance.AchievementManager.ReportAchievement("GB2_ACHIEVE_1K_XPL_ARCADE", 100.0f);
					}
				}
				
				// log analytics for currency
				string payerTag = ((profileManager.PlayerProfile.IsPayer())?"PAYERS":"NONPAYERS");
				AnalyticsWrapper.LogEvent(itemData.itemName, "SOURCE_ALL",  "SC", modeString, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), currency.Soft);
				AnalyticsWrapper.LogEvent(itemData.itemName, "SOURCE",  "SC_" + payerTag, modeString, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), currency.Soft);
			}
			else if (exp > 0)
			{
				if (updateCounters)
				{
					// accumulate realTargetXP here in case more loot appears after the counter has gone the first time...
					realTargetXP += exp;
					
					// Awarding XP may level up the profile. The new levels are queued as popups.
					int newLevel = profileManager.PlayerProfile.Level;
					if(newLevel != currLevel)
					{
						// leveled up!
						if(ItemPopupsQueue.Instance != null)
						{
							ItemPopupsQueue.Instance.AddToQueuedLevelUps(currLevel, profileManager.PlayerProfile.Level);
						}
					}
				}
			}
			else if (currency.Hard > 0)
			{
				// log analytics for currency
				string payerTag = ((profileManager.PlayerProfile.IsPayer())?"PAYERS":"NONPAYERS");
				AnalyticsWrapper.LogEvent(itemData.itemName, "SOURCE_ALL",  "HC", modeString, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), currency.Hard);
				AnalyticsWrapper.LogEvent(itemData.itemName, "SOURCE",  "HC_" + payerTag, modeString, profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), currency.Hard);
			}

			// save out the player profile
			profileManager.SaveProfile();
		}

		// don't need it anymore, no more duplicate collectables
		int columnIndex = 0;
		int rowIndex = 0;
		if (lootList.Find(wrapupItem, ref columnIndex, ref rowIndex))
		{
			lootList.RemoveItem(columnIndex, rowIndex);
			lootList.RemoveColumn(columnIndex);
		}
	}
	
	/// <summary>
	/// Pauses the counters and shows every outstanding level-up at once. The actual leave happens
	/// in Update once the popup queue is empty.
	/// </summary>
	private void OnMenuDismiss()
	{
		dismissRequested = true;
		
		// pause the counters if they are still left to count
		experienceCounter.Paused = true;

		xplodiumCounter.Paused = true;
		
		if(ItemPopupsQueue.Instance != null)
		{
			ItemPopupsQueue.Instance.RemoveFromQueuedLevelUps(playerLevelForLevelUp, profileManager.PlayerProfile.Level);
		}
		
		// if we're coming back to this menu but have enough xp to level up
		// we'll show all them level up popups and reset the counters to the right level
		while(playerLevelForLevelUp < profileManager.PlayerProfile.Level)
		{
			popupManager.ShowLevelUpPopup(playerLevelForLevelUp + 1, null);
			playerLevelForLevelUp++;
		}
		parent.EnableLevelPopups();
		CleanUpLoot();		
		
		parent.menuInfoBar.UpdateInfoBar = true;
		
		multiplayer.ClearLastPlayer();
	}
	
	private void DoDismissMenu()
	{
		dismissRequested = false;
		
		if (multiplayer.IsGameplay())
		{
			// multiplayer wrapup data
			if (multiplayerPacketManager.Mission < SingletonClass<PlanetDataManager>.Instance.GetNumMissions(multiplayerPacketManager.Planet, PlanetGameMode.Arcade) - 1)
			{
				multiplayerPacketManager.SendMissionCountdownPacket();
				StartNextMissionCountdown();
				return; // wait for next mission countdown accept
			}
			else
			{
				SingletonMonoBehavior<Multiplayer>.Instance.DisconnectMultiplayerMatch(true);
			}
		}

		parent.ArmoryV2Pressed();
		parent.ShowMoneyPanel();

		GameApp.Instance.RateGameManager.OnWrapupDismissed(popupManager);
	}

	/// <summary>
	/// Runs from the button or automatically when the connection is lost. A running countdown is
	/// cancelled and Continue comes back.
	/// </summary>
	private void OnDisconnectPressed()
	{
		multiplayer.DisconnectMultiplayerMatch(false);
		ToggleDisconnectButton(false);
		
		// disconnected during the match continue countdown, so bring it back in
		if (!matchBeginCounter.Done)
		{
			matchBeginCounter.Reset();
			ToggleMatchCountdownTimer(false);
			if (continueButton.State == ControlStateController.ControlState.Inactive || continueButton.State == ControlStateController.ControlState.Dismiss)
			{
				continueButton.BringIn();
			}
		}
	}

	private void ToggleDisconnectButton(bool visible)
	{
		disconnectVisible = visible;
		if (disconnectVisible)
		{
			disconnectButton.BringIn();				
		}
		else
		{
			disconnectButton.Dismiss();
		}
	}

	private void ToggleMatchCountdownTimer(bool visible)
	{
		if (visible)
		{
			if (matchCountDown.State == ControlStateController.ControlState.Inactive || matchCountDown.State == ControlStateController.ControlState.Dismiss)
			{
				matchCountDown.BringIn();
			}
		}
		else
		{
			if (matchCountDown.State == ControlStateController.ControlState.Active || matchCountDown.State == ControlStateController.ControlState.BringIn)
			{
				matchCountDown.Dismiss();
			}
		}
	}

	private void SetupMatchCountdownTimer(float time)
	{
		// Counts down from the whole seconds of time to 0 over time seconds, then starts the next
		// mission.
		matchBeginCounter.InitCounter((int)time, 0, time, "{0}", StartNextMission);
	}

	public void StartNextMissionCountdown()
	{
		// setup counter and bring it in
		continueButton.Dismiss();
		SetupMatchCountdownTimer(10.0f);
		ToggleMatchCountdownTimer(true);
		// ok locked in, start the match when the counter gets to 0
	}

	private void StartNextMission(TimedCounter counter)
	{
		if (multiplayer.IsGameplay())
		{
			CleanUpLoot(); // added here in case player doesnt hit ok in wrapup
			parent.SetupState(ShellManager.InitialMenu.MultiplayerNextMission);
		}
	}

	// this stuff is for calling friend adds (like previous 'I Was Defeated By' functionality...
	private void AddFriendPressed()
	{
		string[] aliases = multiplayer.LastNonFriendPlayerAlias;
		
		// Only sends an invite when there is exactly one alias, although Init shows the button for
		// any non-empty list.
		if(aliases != null && aliases.Length == 1)
		{
			GameApp.Instance.GServeManager.InviteGameSpyUser(aliases[0]);
			
			if(addFriend != null)
			{
				addFriend.Dismiss();
			}
		}
	}
}
