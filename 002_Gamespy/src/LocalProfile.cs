/*
 * Holds the signed-in player's own profile and loads or saves each part of it through the local
 * user object. Each multi-step load or save stops at the first error code that is not None. Items
 * come in through AddItem, which decides from the inventory and the viewed flags whether an item
 * is new, adds armor and collection stat bonuses, and raises NewItemEvent and NewCollectionEvent.
 * AddXP can jump several levels in one call, grants health and currency, logs analytics and raises
 * LevelUpEvent. MissionProgress returns whichever of two mission-progress managers the Switch
 * methods last selected.
 */
using belretia.GServe.Core;
using lorvatec.GServe.Constant;
using lorvatec.GServe.Core;


using UnityEngine;


using System;
using System.Collections.Generic;

/// <summary>
/// Extends Profile, whose Inventory, Level, collected stats and base load/save this class builds
/// on.
/// </summary>
public class LocalProfile : Profile
{
	private PlayerData				playerData;
	private MissionStatus			missionStatus;
	private PlayerStatisticsManager playerStatistics;

	/// <summary>
	/// Always refers to either localMissionProgress or arcadeMissionProgress; it is set to the
	/// local one by the constructor and by SetupNewProfile.
	/// </summary>
	private MissionProgressManager activeMissionProgress;
	private MissionProgressManager localMissionProgress;
	private MissionProgressManager arcadeMissionProgress;

	private WELBELIXLocalUser			localUser;
	private	BroListManager			broListManager;
	private ProfileManager			profileManager;
	
	private ItemDataManager			itemDataManager;

	private Texture2D				profilePic;

	public LocalProfile(WELBELIXLocalUser localUser, BroListManager broListManager, ProfileManager profileManager)
	{
		this.localUser			  = localUser;		
		this.broListManager		  = broListManager;
		this.profileManager		  = profileManager;
		itemDataManager			  = GameApp.Instance.ItemDataManager;
		
		playerData				  = new PlayerData();
		missionStatus			  = new MissionStatus();
		playerStatistics		  = new PlayerStatisticsManager();
		
		// The two managers differ only in the last flag, which is true for the local manager and
		// false for the arcade one.
		localMissionProgress	  = new MissionProgressManager(broListManager, profileManager, true);
		arcadeMissionProgress	  = new MissionProgressManager(broListManager, profileManager, false);

		activeMissionProgress	  = localMissionProgress;
	}

	public event Action<ItemData, bool> NewItemEvent;
	public event Action<CollectionData> NewCollectionEvent;
	public event Action<int> LevelUpEvent;

	public PlayerData PlayerData { get { return playerData; } }

	/// <summary>
	/// Returns the Arcade-mode highscore for the planet and mission, or 0 when no statistics
	/// manager exists.
	/// </summary>
	public long EndlessModeScore(int planet, int mission) {
		if (playerStatistics != null)
			return playerStatistics.GetMissionHighscore(planet, mission, PlanetGameMode.Arcade);

		return 0;
	}

	public MissionStatus MissionStatusInfo { get { return missionStatus; } }
	public PlayerStatisticsManager PlayerStatistics { get { return playerStatistics; } }
	public MissionProgressManager MissionProgress { get { return activeMissionProgress; } }
	
	public bool LocalMissionProgressIsActive { get { return activeMissionProgress == localMissionProgress; } }
	public bool ArcadeMissionProgressIsActive { get { return activeMissionProgress == arcadeMissionProgress; } }
	
	/// <summary>
	/// Looks only at the summary collection: a null collection or one with zero attributes counts
	/// as no stored data.
	/// </summary>
	public override bool GServeDataExists()
	{
		WELBELIXAttribute.ErrorCode ec = WELBELIXAttribute.ErrorCode.None;
		WELBELIXAttributeCollection attribs = GServeUtil.GetCollection(localUser, GServeUtil.COLLECTION_SUMMARY, ref ec);
    	if(attribs == null || attribs.GetAttributeCount() == 0)
		{ return false; }
    	
		return true;
	}
	
	/// <summary>
	/// Order is base profile, then player data, then statistics, and each step runs only while the
	/// previous one returned None. Limit-exceeded and expired codes from the base load are returned
	/// straight away.
	/// </summary>
	public WELBELIXAttribute.ErrorCode LoadProfile()
	{
		WELBELIXAttribute.ErrorCode ec = LoadProfile(localUser);
		if(ec == WELBELIXAttribute.ErrorCode.WELBELIX_ERR_LIMIT_EXCEEDED) return ec;
		if(ec == WELBELIXAttribute.ErrorCode.WELBELIX_ERR_EXPIRED) return ec;
		
		if(ec == WELBELIXAttribute.ErrorCode.None)
			ec = playerData.LoadProfile(localUser);

		if(ec == WELBELIXAttribute.ErrorCode.None)
		 	ec = playerStatistics.LoadProfile(localUser);

		return ec;
	}
	
	/// <summary>
	/// Saves in the same order as LoadProfile and stops at the first code that is not None.
	/// </summary>
	public WELBELIXAttribute.ErrorCode SaveProfile()
	{
		WELBELIXAttribute.ErrorCode ec = SaveProfile(localUser);
		if(ec == WELBELIXAttribute.ErrorCode.None)
			ec = playerData.SaveProfile(localUser);

		if(ec == WELBELIXAttribute.ErrorCode.None)
			ec = playerStatistics.SaveProfile(localUser);
		
		return ec;
	}
	
	public WELBELIXAttribute.ErrorCode LoadDeviceNameAndModel()
	{
		WELBELIXAttribute.ErrorCode ec = WELBELIXAttribute.ErrorCode.None;
		
		if(ec == WELBELIXAttribute.ErrorCode.None)
			ec = playerData.LoadDeviceNameAndModel(localUser);
		
		return ec;
	}
	
	public WELBELIXAttribute.ErrorCode SaveDeviceNameAndModel()
	{
		WELBELIXAttribute.ErrorCode ec = WELBELIXAttribute.ErrorCode.None;
		
		if(ec == WELBELIXAttribute.ErrorCode.None)
			ec = playerData.SaveDeviceNameAndModel(localUser);
		
		return ec;
	}

	/// <summary>
	/// Loads only the local mission progress; the arcade manager is not loaded here.
	/// </summary>
	public WELBELIXAttribute.ErrorCode LoadMissionProgress()
	{
		WELBELIXAttribute.ErrorCode ec = WELBELIXAttribute.ErrorCode.None;
		
		if(ec == WELBELIXAttribute.ErrorCode.None)
        	ec = localMissionProgress.LoadMissionProgress(localUser);
		
		return ec;
	}
	
	public WELBELIXAttribute.ErrorCode SaveMissionProgress()
	{
		WELBELIXAttribute.ErrorCode ec = WELBELIXAttribute.ErrorCode.None;
		
		// Saves only while local progress is active, so with arcade progress selected this returns
		// None and writes nothing.
		if (ec == WELBELIXAttribute.ErrorCode.None && LocalMissionProgressIsActive)
		{
			ec = localMissionProgress.SaveMissionProgress(localUser);
		}
		
		return ec;
	}
	
	public WELBELIXAttribute.ErrorCode LoadMissionStatus()
	{
		WELBELIXAttribute.ErrorCode ec = WELBELIXAttribute.ErrorCode.None;
		
		if(ec == WELBELIXAttribute.ErrorCode.None)
        	ec = missionStatus.LoadStatus(localUser);
		
		return ec;
	}
	
	public WELBELIXAttribute.ErrorCode SaveMissionStatus()
	{
		WELBELIXAttribute.ErrorCode ec = WELBELIXAttribute.ErrorCode.None;
		
		if(ec == WELBELIXAttribute.ErrorCode.None)
        	ec = missionStatus.SaveStatus(localUser);
		
		return ec;
	}

	public WELBELIXAttribute.ErrorCode LoadBrotherhoodStatus()
	{
		WELBELIXAttribute.ErrorCode ec = WELBELIXAttribute.ErrorCode.None;
		
		if(ec == WELBELIXAttribute.ErrorCode.None)
        	ec = broListManager.LoadBrotherhoodStatus(localUser);
		
		return ec;
	}
	
	public WELBELIXAttribute.ErrorCode SaveBrotherhoodStatus()
	{
		WELBELIXAttribute.ErrorCode ec = WELBELIXAttribute.ErrorCode.None;
		
		if(ec == WELBELIXAttribute.ErrorCode.None)
        	ec = broListManager.SaveBrotherhoodStatus(localUser);
		
		return ec;
	}

	/// <summary>
	/// Specials belong to the app-wide SpecialsManager, not to this profile, but are stored under
	/// the same local user.
	/// </summary>
	public WELBELIXAttribute.ErrorCode LoadSpecials()
	{
		WELBELIXAttribute.ErrorCode ec = WELBELIXAttribute.ErrorCode.None;

		if(ec == WELBELIXAttribute.ErrorCode.None)
			ec = GameApp.Instance.SpecialsManager.LoadProfile(localUser);
		
		return ec;
	}

	public WELBELIXAttribute.ErrorCode SaveSpecials()
	{
		WELBELIXAttribute.ErrorCode ec = WELBELIXAttribute.ErrorCode.None;
		
		if(ec == WELBELIXAttribute.ErrorCode.None)
			ec = GameApp.Instance.SpecialsManager.SaveProfile(localUser);
		
		return ec;
	}

	/// <summary>
	/// Runs the base reset first, then replaces the player data, mission status and both progress
	/// managers. The statistics manager is kept. It then gives the starter kit.
	/// </summary>
	public override void SetupNewProfile()
	{
		base.SetupNewProfile();

		playerData				= new PlayerData();
		missionStatus			= new MissionStatus();
		
		localMissionProgress	= new MissionProgressManager(broListManager, profileManager, true);
		arcadeMissionProgress	= new MissionProgressManager(broListManager, profileManager, false);
		
		activeMissionProgress	= localMissionProgress;

		// Add basic gun
		InventoryItem gun 		= Inventory.AddItem("GUN_rifle_005", 1);

		// Add starting armor
		InventoryItem head		= Inventory.AddItem("Armor_001_Head", 1);
		InventoryItem legs		= Inventory.AddItem("Armor_001_Legs", 1);
		InventoryItem torso		= Inventory.AddItem("Armor_001_Torso", 1);
		
		// The starter items go straight into Inventory and bypass this class's AddItem, so their
		// armor bonuses are added by hand here and no item events are raised.
		AwardArmorBonus(head.ItemData);
		AwardArmorBonus(legs.ItemData);
		AwardArmorBonus(torso.ItemData);
		
		// Clears the new flags so the starter items do not show as new. It also marks them viewed,
		// which makes ItemEverCollected treat them as collected.
		MarkAllViewed();

		// Equip all
		gun.EquipOntoPlayer("GUNS", 0);
		// Equips into slot 0 of each named slot group.
		head.EquipOntoPlayer("HEAD", 0);
		legs.EquipOntoPlayer("LEGS", 0);
		torso.EquipOntoPlayer("TORSO", 0);

		// Grant bonus	
		if (SingletonClass<LevelData>.Instance != null && SingletonClass<LevelData>.Instance.GetLevelCount() > 0)
			AddStat("HPB", SingletonClass<LevelData>.Instance.GetHPForLevel(0));
			
		// Credits 32 hard currency as the new-player grant.
		playerData.AddHardCurrency(32, GWalletTransaction.CREDIT_NEW_PLAYER_CURRENCY, "LocalProfile SetupNewProfile");
	}
	
	/// <summary>
	/// Serializes only the summary and loadout collections.
	/// </summary>
	public override string ProfileToJsonString()
	{
		string[] collections = { GServeUtil.COLLECTION_SUMMARY, GServeUtil.COLLECTION_LOADOUT };
		return localUser.GetUserAsString(collections, collections.Length);
	}

	public void SwitchToLocalMissionProgress()
	{
		activeMissionProgress = localMissionProgress;		
	}
	
	public void SwitchToArcadeMissionProgress()
	{
		activeMissionProgress = arcadeMissionProgress;		
	}

	/// <summary>
	/// Returns null for an id the item catalogue does not know, and the inventory is left
	/// untouched.
	/// </summary>
	public InventoryItem AddItem(string itemId, int count)
	{		
		ItemData itemData = itemDataManager.GetItem(itemId);
		if (itemData == null)
			return null;

		return AddItem(itemData, count);
	}

	/// <summary>
	/// A first-time item gets its armor bonus, sets the CollectionsNew flag and looks up its
	/// collection. The item is then added and NewItemEvent fires with true when it was not owned
	/// before.
	/// </summary>
	public InventoryItem AddItem(ItemData item, int count)
	{	
		if (item == null)
			return null;

		// Stays null for items collected before, so a collection bonus is checked only on the
		// arrival of a newly collected item and cannot be granted twice that way.
		CollectionData	collection	= null;
		bool			alreadyOwned= true;
		
		// First time?
		if (!ItemEverCollected(item))
		{
			AwardArmorBonus(item);
			PlayerData.CollectionsNew = true;
			alreadyOwned = false;
			collection = itemDataManager.GetCollection(item.CollectionId);
		}

		// Do add & update bonus		
		InventoryItem inventoryItem = Inventory.AddItem(item.itemId, count);
		
		// Notify
		if (NewItemEvent != null)
			NewItemEvent(inventoryItem.ItemData, !alreadyOwned);
					
		// Collection complete?
		if (collection != null && CollectionComplete(collection))
		{
			// Runs once, when the last missing item of the set arrives.
			AwardCollectionBonus(collection);
		
			// Notify
			if (NewCollectionEvent != null)
				NewCollectionEvent(collection);
		}

		// For armor, reports the percentage of the item's collection collected so far.
		if(inventoryItem.RelatesToCategory("ARMOR")) {
			GameApp.Instance.AchievementManager.ReportAchievement("GB2_ACHIEVE_1MATCHING_ARMOR", GetCollectionPercentComplete(item.CollectionId));
		}
		
		
		return inventoryItem;
	}

	/// <summary>
	/// Needs at least five categories with COLLECTABLES among them, and reads the amount from the
	/// fifth one. XP wins over SC, and SC wins over HC. The amount is truncated, so "12.9" gives
	/// 12. For example, "250" with XP adds 250 experience and returns currency (0, 0). When the
	/// parse fails, the method returns false, yet NewItemEvent has already fired.
	/// </summary>
	public bool CollectableAwarded(ItemData item, out int experience, out GameCurrency currency)
	{
		bool collected = false;
		int soft = 0;
		int hard = 0;
		experience = 0;
		
		if (item != null &&	item.categories.Length > 4 && item.RelatesToCategory("COLLECTABLES"))
		{
			// Fires before the amount is parsed, with the new flag always set to true.
			if (NewItemEvent != null)
				NewItemEvent(item, true);

			float amount = 0f;
			if(float.TryParse(item.categories[4], out amount))
			{
				if (item.RelatesToCategory("XP"))
				{
					experience = (int)amount;
					AddXP(experience);
					collected = true;
				}
				else if(item.RelatesToCategory("SC"))
				{
					soft = (int)amount;
					PlayerData.AddSoftCurrency(soft, "CollectableAwarded: " + item.itemId);
					collected = true;
				}
				else if(item.RelatesToCategory("HC"))
				{
					hard = (int)amount;
					PlayerData.AddHardCurrency(hard, GWalletTransaction.CREDIT_IN_GAME_AWARD, "CollectableAwarded: " + item.itemId);
					collected = true;
				}
			}
		}
	
		currency = new GameCurrency(soft, hard);
		return collected;
	}

	/// <summary>
	/// Uses the persistent viewed flag in PlayerData, while the int overload below uses the
	/// inventory item's isNew flag.
	/// </summary>
	public bool IsItemNew(string itemId)
	{
		if (!PlayerData.IsItemViewed(itemId))
			return true;

		return false;
	}

	/// <summary>
	/// Clears both the inventory item's isNew flag and the persistent viewed flag.
	/// </summary>
	public void OnItemViewed(int inventoryId)
	{
		InventoryItem item = Inventory.GetItem(inventoryId);
		if(item != null)
		{
			item.isNew = false;
			OnItemViewed(item.ItemId);
		}
	}
	
	public void MarkAllViewed()
	{
		foreach(InventoryItem item in Inventory.items)
		{
			if(item != null)
			{
				item.isNew = false;
				OnItemViewed(item.ItemId);
			}
		}
	}

	public bool IsItemNew(int inventoryId)
	{
		InventoryItem item = Inventory.GetItem(inventoryId);
		if (item != null)
			return item.isNew;
		
		return false;
	}
	
	public void OnItemViewed(string itemId)
	{
		PlayerData.SetItemViewed(itemId);
	}

	/// <summary>
	/// Checks only owned items, through their isNew flags.
	/// </summary>
	public bool IsInventoryCategoryNew(string category)
	{
		// For each item in the category
		List<InventoryItem> items = Inventory.GetCategoryItems(category, null);
		foreach (InventoryItem i in items)
		{
			if (i.isNew)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Checks the catalogue items for the player's level and counts one as new when it is neither
	/// owned nor viewed.
	/// </summary>
	public bool IsCategoryNew(string category)
	{
		// For each item in the category
		List<ItemData> items = itemDataManager.GetCategoryItems(category, Level);
		foreach (ItemData item in items)
		{
			if (!Inventory.Contains(item.itemId) && !PlayerData.IsItemViewed(item.itemId))
				return true;
		}

		return false;
	}
	
	/// <summary>
	/// Applies only to armor that is neither owned nor viewed.
	/// </summary>
	public bool ArmorBonusAvailable(ItemData itemData)
	{
		bool bonus = false;
		if (itemData.RelatesToCategory("ARMOR") && !Inventory.Contains(itemData.itemId) && IsItemNew(itemData.itemId))
		{
 			bonus = true;
		}
		
		return bonus;
	}

	/// <summary>
	/// Each call adds to the collected totals again. AddItem calls it only for a first-time item;
	/// SetupNewProfile calls it once per starter piece.
	/// </summary>
	public void AwardArmorBonus(ItemData item)
	{
		collectedDefense += item.GetStatValue("DEF", 0);
		collectedHealth += item.GetStatValue("HPB", 0);
		collectedSpeed += item.GetStatValue("SPD", 0);
	}

	public void AwardCollectionBonus(CollectionData collection)
	{
		collectedDefense += collection.GetStatValue("DEF");
		collectedHealth += collection.GetStatValue("HPB");
		collectedSpeed += collection.GetStatValue("SPD");
	}
	
	/// <summary>
	/// A setId of 0 means no collection and gives 0. With 2 of 4 items collected, the result is 2 /
	/// 4 * 100 = 50.
	/// </summary>
	private float GetCollectionPercentComplete(int setId)
	{
		// Null check
		if (setId == 0)
			return 0f;

		CollectionData collection = itemDataManager.GetCollection(setId);
		if (collection == null || collection.items.Count == 0)
			return 0f;

		int count = 0;
		for (int i = 0; i < collection.items.Count; ++i) {
			if (ItemEverCollected(collection.items[i])) {
				count++;
			}
		}

		return ((float)count / (float)collection.items.Count * 100f);
	}
	
	/// <summary>
	/// An item that was only viewed and never owned also counts as collected.
	/// </summary>
	public bool ItemEverCollected(ItemData itemData)
	{
		if (Inventory.Contains(itemData.itemId))
			return true;

		if (!IsItemNew(itemData.itemId))
			return true;

		return false;
	}

	public bool CollectionComplete(CollectionData collection)
	{
		for (int i = 0; i < collection.items.Count; ++i)
		{
			if (!ItemEverCollected(collection.items[i]))
				return false;
		}

		return true;
	}

	/// <summary>
	/// At the top level (Level &gt;= count - 1) nothing changes and the method returns false. The
	/// loop moves up while the next level's XP threshold is at or below the new XP, and stops at
	/// count - 2. Example: Level 2, thresholds 100, 250 and 400 for levels 3, 4 and 5, and new XP
	/// of 260: it passes 3 and 4 and breaks at 5, so the level becomes 4. XP is then capped at the
	/// threshold of the level after the final one.
	/// </summary>
	public bool AddXP(int value)
	{
		LevelData levelData = SingletonClass<LevelData>.Instance;
		if (levelData == null)
			return false;

		int levelCount = (int)levelData.GetLevelCount();
		if (Level >= levelCount - 1)
			return false;

		// Set xp
		int oldXp = PlayerData.XP;
		int newXp = oldXp + value;		
		PlayerData.XP = newXp;

		// Change level?
		bool leveledUp = false;
		if (levelCount > 0)
		{
			// Check if additional levels were gained
			int levelToBe;
			for (levelToBe = Level; levelToBe + 2 < levelCount; ++levelToBe)
			{
				if (levelData.GetLevelXP(levelToBe + 1) - newXp > 0)
					break;
			}

			// Also set level if amount denoted it should be changed
			if (levelToBe > Level)
			{	
				// Adds the HP difference between the old and new levels, so skipped levels still
				// give their full health.
				AddStat("HPB", levelData.GetHPForLevel(levelToBe) - levelData.GetHPForLevel((int)Level));

				// Only the bonus of the final level is granted, not those of the levels in
				// between.
				GameCurrency currencyBonus = levelData.GetCurrencyBonus(levelToBe);
				playerData.AddCurrency(currencyBonus, GWalletTransaction.CREDIT_IN_GAME_AWARD, "level: " + Level + "->" + levelToBe);

				// Level changes after the currency credit, so the credit message still shows the
				// old level.
				Level = levelToBe;
				leveledUp = true;
				
				if (LevelUpEvent != null)
					LevelUpEvent(levelToBe);

				// Player is payer ?
				string PlayerStatusAnalytic = profileManager.PlayerProfile.IsPayer() ? "PAYERS" : "NONPAYERS";
				// Log the level up analytic
				AnalyticsWrapper.LogEvent("LEVELUP", "LEVELUP", levelToBe.ToString(), string.Empty,
					MissionStatusInfo.GetFarthestProgressId(),
					0);

				// Each currency type is logged twice, once for all players and once split by payer
				// status.
				if(currencyBonus.Hard > 0)
				{
					// Log the type of currency we leveled up with all players
					AnalyticsWrapper.LogEvent("LEVELUP", "SOURCE_ALL", "HC", "LEVELUP",
						MissionStatusInfo.GetFarthestProgressId(), 
						currencyBonus.Hard);
					// Log the type of currency we leveled up by player status
					AnalyticsWrapper.LogEvent("LEVELUP", "SOURCE", "HC_"+PlayerStatusAnalytic, "LEVELUP",
						MissionStatusInfo.GetFarthestProgressId(), 
						currencyBonus.Hard);
				}

				if(currencyBonus.Soft > 0)
				{
					// Log the type of currency we leveled up with all players
					AnalyticsWrapper.LogEvent("LEVELUP", "SOURCE_ALL", "SC", "LEVELUP",
						MissionStatusInfo.GetFarthestProgressId(), 
						currencyBonus.Soft);
					// Log the type of currency we leveled up by player status
					AnalyticsWrapper.LogEvent("LEVELUP", "SOURCE", "SC_"+PlayerStatusAnalytic, "LEVELUP",
						MissionStatusInfo.GetFarthestProgressId(), 
						currencyBonus.Soft);
				}
			}
		}

		// Cap XP ?
		if (levelData.GetLevelXP(Level+1) < PlayerData.XP)
			PlayerData.XP = levelData.GetLevelXP(Level+1);

		return leveledUp;
	}

	/// <summary>
	/// Returns int.MaxValue when there is no level data.
	/// </summary>
	public int GetXPToNextLevel()
	{
		LevelData levelData = SingletonClass<LevelData>.Instance;
		if (levelData == null)
			return int.MaxValue;

		return levelData.GetXPToNextLevel(Level, (int)PlayerData.XP);
	}

	/// <summary>
	/// Returns the lowest unlock level above the current level among the category's items. If there
	/// is none, it returns the last level index, count - 1.
	/// </summary>
	public int GetNextNewItemLevel(string category)
	{	
		int minLevel = SingletonClass<LevelData>.Instance.GetLevelCount() - 1;
		List<ItemData> items = itemDataManager.GetCategoryItems(category);
		foreach (ItemData itemData in items)
		{
			if (itemData.UnlockLevel > Level && itemData.UnlockLevel < minLevel)
				minLevel = itemData.UnlockLevel;
		}

		return minLevel;
	}

	#region Profile Pic
	
	/// <summary>
	/// Fetches the picture once for the active social login and caches it. With neither login, it
	/// returns the cached picture or null.
	/// </summary>
	public override Texture2D GetProfilePic()
	{
		if(localUser != null)
		{
			GServeManager gserveManager = GameApp.Instance.GServeManager;
			if(gserveManager.IsLoggedInWithFacebook())
			{
				if(profilePic == null)
				{
					int networkId = GameApp.Instance.GServeManager.GetFacebookNetworkId();
					string id = localUser.GetIDForSocialNetwork(networkId);
					profilePic = GameApp.Instance.GServeManager.GetFacebookProfilePic(id);
				}
			}
			else if(gserveManager.IsLoggedInWithGameCenter())
			{
				if(profilePic == null)
				{
					int networkId = GameApp.Instance.GServeManager.GetGameCenterNetworkId();
					string id = localUser.GetIDForSocialNetwork(networkId);
					profilePic = GameApp.Instance.GServeManager.GetGameCenterProfilePic(id);
				}					
			}
		}
		
		return profilePic;
	}
	
	#endregion	

	#region Debug

	/// <summary>
	/// Shows the level counted from 1.
	/// </summary>
	public string GetStatsString()
	{
		return string.Format("SC:{0:00000} HC:{1:00000} HP:{2:00000} LVL:{3:00000}", 
								 PlayerData.CurrencyClone.Soft,
								 PlayerData.CurrencyClone.Hard,
								 GetCollectedStat("HPB"),
								(int)Level + 1);
	}
	
	#endregion
    
    // Needed for Analytics
    public bool IsPayer()
    {
        // A player counts as a payer only above 100 cents spent, so exactly 100 is not enough.
        return playerStatistics.MoneySpentCents > 100;
    }
}
