/*
 * Keeps one player's progress state (XP, soft currency, tutorial and first-time flags, current
 * weapon, kills, spending totals and viewed items) and moves it to and from a WELBELIXUser's
 * attributes in the player-data collection. LoadProfile and SaveProfile walk the fields in a fixed
 * order and pass one error code by reference through every call. After the fields, they hand the
 * user to the rate-game, specials and achievement managers in that order, each only while no error
 * has been seen. Soft currency is held in currency and mirrored into GWalletHelper on each add or
 * remove. Hard-currency changes go only through the wallet, and GetHardCurrency reads the wallet
 * balance. Currency changes feed analytics tier events, the spending total and an achievement.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerData
{
	//use these for merging the data offline
	private const string ATTR_UPGRADE_UNLOCKED = "UpgradeUnlocked";
	private const string ATTR_UPGRADE_COLOR_DONE = "UpgradeColorDone";
	private const string ATTR_EQUIP_MOD_DONE = "EquipModDone";
	private const string ATTR_TUTORIAL_COMPLETE_MOD = "TutorialComplete_Mod";
	private const string ATTR_TUTORIAL_COMPLETE_SWITCH_WEAPON = "TutorialComplete_SwitchWeapon";
	private const string ATTR_TUTORIAL_COMPLETE_FREE_CRATE = "TutorialComplete_FreeCrate";
	private const string ATTR_TUTORIAL_COMPLETE_MISSION_BRIEFING_BROTHERHOOD = "TutorialComplete_MissioBriefingBrotherhood";
	private const string ATTR_TUTORIAL_COMPLETE_BROTHERHOOD_HIRE = "TutorialComplete_BrotherhoodHire";
	private const string ATTR_TUTORIAL_COMPLETE_NEXT_MISSION = "TutorialComplete_NextMission";
	private const string ATTR_COLLECTIONS_NEW = "CollectionsNew";
	private const string ATTR_ENDLESS_NEW = "EndlessNew";
	private const string ATTR_CURRENT_WEAPON = "CurrentWeapon";

	private int xp = 0;
	
    /// <summary>
    /// Holds the soft balance used by the currency methods; its Hard part is not touched by
    /// AddHardCurrency or RemoveCurrency, which act on the wallet, and is only set by LoadProfile
    /// and written by SaveProfile.
    /// </summary>
    private GameCurrencySecure currency;
    /// <summary>
    /// Item ids the player has seen; SetItemViewed keeps them unique, and the list order is the
    /// numbering SaveProfile writes and LoadProfile reads back.
    /// </summary>
    private List<string> viewedItems;

    private bool upgradeUnlocked = false;
    private bool upgradeColorDone = false;
    private bool equipModDone = false;
	private bool tutorialCompleteMod = false;
	private bool tutorialCompleteSwitchWeapon = false;
	private bool tutorialCompleteFreeCrate = false;
	private bool tutorialCompleteMissionBriefingBrotherhood = false;
	private bool tutorialCompleteBrotherhoodHire = false;
	private bool tutorialCompleteNextMission = false;
	/// <summary>
	/// Starts true, unlike the other flags, and LoadProfile passes true as its fallback too.
	/// </summary>
	private bool collectionsNew = true;

	/// <summary>
	/// A fresh instance starts this at false, but LoadProfile passes true as its fallback.
	/// </summary>
	private bool endlessNew = false;
	private int currentWeapon = 0;//use int not uint due to unity messing up on serialization

    public PlayerData()
    {
        // currencySpent is declared further down with the statistics fields, but it must be
        // created here because LoadProfile and RemoveCurrency write into it without a null check.
        currency = new GameCurrencySecure();
		currencySpent = new GameCurrency();
		viewedItems = new List<string>();
    }

    /// <summary>
    /// Builds a separate object from the local soft balance and the wallet's hard balance, so
    /// changes to the copy do not reach this player's state.
    /// </summary>
    public GameCurrencySecure CurrencyClone
    {
        get
        {
            GameCurrencySecure clone = new GameCurrencySecure();
            clone.Soft = GetSoftCurrency();
            clone.Hard = GetHardCurrency();
            return clone;
        }
    }
    
    public bool UpgradeUnlocked
    {
        get { return upgradeUnlocked; }
        set { upgradeUnlocked = value; }
    }

    public bool UpgradeColorDone
    {
        get { return upgradeColorDone; }
        set { upgradeColorDone = value; }
    }

    public bool EquipModDone
    {
        get { return equipModDone; }
        set { equipModDone = value; }
    }


	public bool TutorialCompleteMod
	{
		get { return tutorialCompleteMod; }
		set { tutorialCompleteMod = value; }
	}

	public bool TutorialCompleteSwitchWeapon
	{
		get { return tutorialCompleteSwitchWeapon; }
		set { tutorialCompleteSwitchWeapon = value; }
	}

	public bool TutorialCompleteFreeCrate
	{
		get { return tutorialCompleteFreeCrate; }
		set { tutorialCompleteFreeCrate = value; }
	}

	public bool TutorialCompleteMissionBriefingBrotherhood
	{
		get { return tutorialCompleteMissionBriefingBrotherhood; }
		set { tutorialCompleteMissionBriefingBrotherhood = value; }
	}

	public bool TutorialCompleteBrotherhoodHire
	{
		get { return tutorialCompleteBrotherhoodHire; }
		set { tutorialCompleteBrotherhoodHire = value; }
	}

	public bool TutorialCompleteNextMission
	{
		get { return tutorialCompleteNextMission; }
		set { tutorialCompleteNextMission = value; }
	}

	public bool CollectionsNew
	{
		get { return collectionsNew; }		
		set { collectionsNew = value; }
	}

	public bool EndlessNew
	{
		get { return endlessNew; }		
		set { endlessNew = value; }
	}

	public int CurrentWeapon
	{
		get { return currentWeapon; }
		set { currentWeapon = value; }		
	}

	public int XP
	{
		get { return xp; }
		set{ xp = value; }
	}

	//player statistics
	int kills = 0;
	/// <summary>
	/// Running total of amounts passed to RemoveCurrency, added only when the soft part is nonzero;
	/// it drives the spending achievement and is saved as SoftCurrencySpent and HardCurrencySpent.
	/// </summary>
	GameCurrency currencySpent;

	public int Kills
	{
		get { return kills; }		
		set { kills = value; }
	}

    /// <summary>
    /// Attribute keys; ATTR_VIEWED_ITEM is a prefix, so each entry is stored as ViewedItem_0,
    /// ViewedItem_1 and so on, with ATTR_VIEWED_ITEM_COUNT holding how many were written.
    /// </summary>
    private static readonly string ATTR_XP = "Xp";
    private static readonly string ATTR_SOFT_CURRENCY = "SoftCurrency";
    private static readonly string ATTR_HARD_CURRENCY = "HardCurrency";
    
    private static readonly string ATTR_VIEWED_ITEM_COUNT = "ViewedItemCount";
    private static readonly string ATTR_VIEWED_ITEM = "ViewedItem";
    
    private static readonly string ATTR_DEVICE_NAME = "DeviceName";
    private static readonly string ATTR_DEVICE_MODEL = "DeviceModel";

	private static readonly string ATTR_KILLS = "Kills";
	private static readonly string ATTR_SOFT_CURRENCY_SPENT = "SoftCurrencySpent";
	private static readonly string ATTR_HARD_CURRENCY_SPENT = "HardCurrencySpent";
	
	/// <summary>
	/// Reads each field with a fallback value, passing the same error variable to every read; only
	/// the viewed-item loop and the three manager loads check it, so they are skipped once any
	/// earlier read has reported an error.
	/// </summary>
	public WELBELIXAttribute.ErrorCode LoadProfile(WELBELIXUser user)
    {
		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;
        
		xp = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_XP, GServeUtil.COLLECTION_PLAYER_DATA, 0, ref error);
		currency.Soft = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_SOFT_CURRENCY, GServeUtil.COLLECTION_PLAYER_DATA, 0, ref error);
		currency.Hard = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_HARD_CURRENCY, GServeUtil.COLLECTION_PLAYER_DATA, 0, ref error);
		if (currency.Hard > 0) // move gserve crystals to local currency
		{
			// The server value is assigned to LocalHardCurrency, not added to it; e.g. a stored 25
			// sets the local value to 25, and the attribute is then written back as 0 so a later
			// load finds nothing to move.
			GWalletHelper.LocalHardCurrency = currency.Hard;
			currency.Hard = 0;
			// A separate error variable keeps a failed write of the zero from failing the whole
			// load.
			WELBELIXAttribute.ErrorCode zeroHardCurrencyerror = WELBELIXAttribute.ErrorCode.None;
			GServeUtil.SetIntegerAttributeValue(user, ATTR_HARD_CURRENCY, currency.Hard, GServeUtil.COLLECTION_PLAYER_DATA, ref zeroHardCurrencyerror); // make sure this gets seved, but don't handle errors since we can't do much
		}
		
		upgradeUnlocked = GServeUtil.GetBoolAttributeValue(user, ATTR_UPGRADE_UNLOCKED, GServeUtil.COLLECTION_PLAYER_DATA, false, ref error);
		upgradeColorDone = GServeUtil.GetBoolAttributeValue(user, ATTR_UPGRADE_COLOR_DONE, GServeUtil.COLLECTION_PLAYER_DATA, false, ref error);
		equipModDone = GServeUtil.GetBoolAttributeValue(user, ATTR_EQUIP_MOD_DONE, GServeUtil.COLLECTION_PLAYER_DATA, false, ref error);
		tutorialCompleteMod = GServeUtil.GetBoolAttributeValue(user, ATTR_TUTORIAL_COMPLETE_MOD, GServeUtil.COLLECTION_PLAYER_DATA, false, ref error);
		tutorialCompleteSwitchWeapon = GServeUtil.GetBoolAttributeValue(user, ATTR_TUTORIAL_COMPLETE_SWITCH_WEAPON, GServeUtil.COLLECTION_PLAYER_DATA, false, ref error);
		tutorialCompleteFreeCrate = GServeUtil.GetBoolAttributeValue(user, ATTR_TUTORIAL_COMPLETE_FREE_CRATE, GServeUtil.COLLECTION_PLAYER_DATA, false, ref error);
		tutorialCompleteMissionBriefingBrotherhood = GServeUtil.GetBoolAttributeValue(user, ATTR_TUTORIAL_COMPLETE_MISSION_BRIEFING_BROTHERHOOD, GServeUtil.COLLECTION_PLAYER_DATA, false, ref error);
		tutorialCompleteBrotherhoodHire = GServeUtil.GetBoolAttributeValue(user, ATTR_TUTORIAL_COMPLETE_BROTHERHOOD_HIRE, GServeUtil.COLLECTION_PLAYER_DATA, false, ref error);
		tutorialCompleteNextMission = GServeUtil.GetBoolAttributeValue(user, ATTR_TUTORIAL_COMPLETE_NEXT_MISSION, GServeUtil.COLLECTION_PLAYER_DATA, false, ref error);
		// CollectionsNew and EndlessNew fall back to true; the other flags fall back to false.
		collectionsNew = GServeUtil.GetBoolAttributeValue(user, ATTR_COLLECTIONS_NEW, GServeUtil.COLLECTION_PLAYER_DATA, true, ref error);
		endlessNew = GServeUtil.GetBoolAttributeValue(user, ATTR_ENDLESS_NEW, GServeUtil.COLLECTION_PLAYER_DATA, true, ref error);
		currentWeapon = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_CURRENT_WEAPON, GServeUtil.COLLECTION_PLAYER_DATA, 0, ref error);
		kills = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_KILLS, GServeUtil.COLLECTION_PLAYER_DATA, 0, ref error);
		currencySpent.Soft = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_SOFT_CURRENCY_SPENT, GServeUtil.COLLECTION_PLAYER_DATA, 0, ref error);
		currencySpent.Hard = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_HARD_CURRENCY_SPENT, GServeUtil.COLLECTION_PLAYER_DATA, 0, ref error);
		
		int count = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_VIEWED_ITEM_COUNT, GServeUtil.COLLECTION_PLAYER_DATA, 0, ref error);
		// Cleared first so a reload replaces the list instead of appending to it; the loop stops
		// at the first failed read, keeping only the entries read before it.
		viewedItems.Clear();
		for (int i = 0; error == WELBELIXAttribute.ErrorCode.None && i < count; i++)
		{
			viewedItems.Add(GServeUtil.GetStringAttributeValue(user, ATTR_VIEWED_ITEM + "_" + i, GServeUtil.COLLECTION_PLAYER_DATA, string.Empty, ref error));
		}
		
		// Managers load in the order rate-game, specials, achievements, and the first one to
		// return an error stops the rest.
		if (error == WELBELIXAttribute.ErrorCode.None)
		{
			error = GameApp.Instance.RateGameManager.LoadProfile(user);
		}

		if (error == WELBELIXAttribute.ErrorCode.None)
		{
			error = GameApp.Instance.SpecialsManager.LoadProfile(user);
		}

		if (error == WELBELIXAttribute.ErrorCode.None)
		{
			error = GameApp.Instance.AchievementManager.LoadProfile(user);
		}
		
        return error;        
    }
    
    /// <summary>
    /// Writes the same keys LoadProfile reads, then the viewed items and the three managers in the
    /// same order as loading; unlike loading, each field write still runs after an error, and only
    /// the viewed-item loop and the managers check it.
    /// </summary>
    public WELBELIXAttribute.ErrorCode SaveProfile(WELBELIXUser user)
    {
		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

		GServeUtil.SetIntegerAttributeValue(user, ATTR_XP, xp, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
				
		GServeUtil.SetIntegerAttributeValue(user, ATTR_SOFT_CURRENCY, currency.Soft, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		// Writes currency.Hard, which is 0 after a load that moved a positive value into the
		// wallet.
		GServeUtil.SetIntegerAttributeValue(user, ATTR_HARD_CURRENCY, currency.Hard, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		
		GServeUtil.SetBoolAttributeValue(user, ATTR_UPGRADE_UNLOCKED, upgradeUnlocked, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		GServeUtil.SetBoolAttributeValue(user, ATTR_UPGRADE_COLOR_DONE, upgradeColorDone, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		GServeUtil.SetBoolAttributeValue(user, ATTR_EQUIP_MOD_DONE, equipModDone, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		GServeUtil.SetBoolAttributeValue(user, ATTR_TUTORIAL_COMPLETE_MOD, tutorialCompleteMod, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		GServeUtil.SetBoolAttributeValue(user, ATTR_TUTORIAL_COMPLETE_SWITCH_WEAPON, tutorialCompleteSwitchWeapon, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		GServeUtil.SetBoolAttributeValue(user, ATTR_TUTORIAL_COMPLETE_FREE_CRATE, tutorialCompleteFreeCrate, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		GServeUtil.SetBoolAttributeValue(user, ATTR_TUTORIAL_COMPLETE_MISSION_BRIEFING_BROTHERHOOD, tutorialCompleteMissionBriefingBrotherhood, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		GServeUtil.SetBoolAttributeValue(user, ATTR_TUTORIAL_COMPLETE_BROTHERHOOD_HIRE, tutorialCompleteBrotherhoodHire, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		GServeUtil.SetBoolAttributeValue(user, ATTR_TUTORIAL_COMPLETE_NEXT_MISSION, tutorialCompleteNextMission, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		GServeUtil.SetBoolAttributeValue(user, ATTR_COLLECTIONS_NEW, collectionsNew, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		GServeUtil.SetBoolAttributeValue(user, ATTR_ENDLESS_NEW, endlessNew, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		GServeUtil.SetIntegerAttributeValue(user, ATTR_KILLS, kills, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		GServeUtil.SetIntegerAttributeValue(user, ATTR_SOFT_CURRENCY_SPENT, currencySpent.Soft, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		GServeUtil.SetIntegerAttributeValue(user, ATTR_HARD_CURRENCY_SPENT, currencySpent.Hard, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		GServeUtil.SetIntegerAttributeValue(user, ATTR_CURRENT_WEAPON, currentWeapon, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		
		// The count is written before the entries because LoadProfile reads it first to know how
		// many numbered keys to fetch; e.g. three items are saved as ViewedItem_0 to ViewedItem_2
		// with a count of 3.
		GServeUtil.SetIntegerAttributeValue(user, ATTR_VIEWED_ITEM_COUNT, viewedItems.Count, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		for (int i = 0; error == WELBELIXAttribute.ErrorCode.None && i < viewedItems.Count; i++)
		{
			GServeUtil.SetStringAttributeValue(user, ATTR_VIEWED_ITEM + "_" + i, viewedItems[i], GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		}
		
		if (error == WELBELIXAttribute.ErrorCode.None)
		{
			error = GameApp.Instance.RateGameManager.SaveProfile(user);
		}

		if (error == WELBELIXAttribute.ErrorCode.None)
		{
			error = GameApp.Instance.SpecialsManager.SaveProfile(user);
		}

		if (error == WELBELIXAttribute.ErrorCode.None)
		{
			error = GameApp.Instance.AchievementManager.SaveProfile(user);
		}
		
		return error;
    }

	/// <summary>
	/// Returns ErrorCode.None without reading; stored device name and model are read through the
	/// static LoadDeviceNameAttr and LoadDeviceModelAttr.
	/// </summary>
	public WELBELIXAttribute.ErrorCode LoadDeviceNameAndModel(WELBELIXUser user)
    {
		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

		return error;        
    }
    
    /// <summary>
    /// Writes the running device's SystemInfo name and model into the player-data collection; the
    /// error from the first write is passed on into the second.
    /// </summary>
    public WELBELIXAttribute.ErrorCode SaveDeviceNameAndModel(WELBELIXUser user)
    {
		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;
        
		if (error == WELBELIXAttribute.ErrorCode.None)
		{
			string deviceName = SystemInfo.deviceName;
			GServeUtil.SetStringAttributeValue(user, ATTR_DEVICE_NAME, deviceName, GServeUtil.COLLECTION_PLAYER_DATA, ref error);				
			string deviceModel = SystemInfo.deviceModel;
			GServeUtil.SetStringAttributeValue(user, ATTR_DEVICE_MODEL, deviceModel, GServeUtil.COLLECTION_PLAYER_DATA, ref error);
		}

		return error;
    }
	
	public void SetupNewProfile()
	{
		// NOTE: must do this here to account for player resetting profile.
		// Give 100 money if the player does not have any due to the tutorial mission being made piratically impossible
		if (GetSoftCurrency() == 0)
		{
			// note this will give 100 additional currency to people who have already started, but not finished the tutorial
			AddSoftCurrency(100, "PlayerData SetupNewProfile");
		}
		// The 10 hard currency is granted on every call, while the soft top-up depends on a zero
		// balance.
		AddHardCurrency(10, GWalletTransaction.CREDIT_NEW_PLAYER_CURRENCY, "PlayerData SetupNewProfile");
	}
	
	/// <summary>
	/// Changes the local soft balance by value, with negative values spending, then mirrors the
	/// change into the wallet as a credit, or as a debit of the absolute amount.
	/// </summary>
	public void AddSoftCurrency(int value, string desc)
	{
		// keep track of player's tier before this reward was given
		Vector2[] currencyLevel = new Vector2[] {
			new Vector2(100000000, 100000000),
			new Vector2(100000, 100000),
			new Vector2(10000, 10000),
			new Vector2(      0, 1000)
		};
		// With these levels, balances 1 to 1000 are tier 1 and each further 1000 up to 10000 adds
		// a tier, then each 10000 up to 100000; e.g. 900 is tier 1 and 1100 is tier 2.
		int previousTier = CalcTier(currency.Soft, currencyLevel);
		
		currency.Soft += value;
		
		if (value < 0)
		{
			GWalletHelper.SubtractSoftCurrency(-value, GWalletTransaction.DEBIT_SC.ToString(), desc);
		}
		else
		{
			GWalletHelper.AddSoftCurrency(value, GWalletTransaction.CREDIT_SC.ToString(), desc);
		}

		// keep track of player's tier after this reward was given
		int currentTier = CalcTier(currency.Soft, currencyLevel);
		// The event is logged only when a positive amount moves the balance into a different tier,
		// so spending never logs one.
		if (currentTier != previousTier && value > 0)
		{
			AnalyticsWrapper.LogEvent("Player_SoftCurrency", 
										currency.Soft.ToString(), 
										GameApp.Instance.ProfileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), 
										currentTier.ToString(), 
										string.Empty, 
										GameApp.Instance.ProfileManager.PlayerProfile.Level.ToString());
			GameApp.Instance.PostFlurryEvent("Player_SoftCurrency tier: " + currentTier);
		}
	}
	
	public int GetSoftCurrency()
	{
		return currency.Soft;
	}
	
	/// <summary>
	/// Sends the change only to the wallet: positive values are credited under the given
	/// transaction type, negative ones are debited as an in-app-purchase debit of the absolute
	/// amount.
	/// </summary>
	public void AddHardCurrency(int value, GWalletTransaction type, string desc)
	{
		// keep track of player's tier before this reward was given
		Vector2[] currencyLevel = new Vector2[] {
			new Vector2(10000, 10000),
			new Vector2(1000, 1000),
			new Vector2(500, 100),
			new Vector2(0, 50)
		};
		// With these levels, 1 to 50 is tier 1 and each further 50 up to 500 adds a tier, then
		// each 100 up to 1000 and each 1000 up to 10000; e.g. 700 is tier 12.
		int previousTier = CalcTier(currency.Hard, currencyLevel);
		
		if (value < 0)
		{
			GWalletHelper.SubtractCurrency(-value, GWalletTransaction.DEBIT_IN_APP_PURCHASE.ToString(), desc);
		}
		else
		{
			GWalletHelper.AddCurrency(value, type.ToString(), desc);
		}
		
		// keep track of player's tier after this reward was given
		int currentTier = CalcTier(currency.Hard, currencyLevel);
		if (currentTier != previousTier && value > 0)
		{
			AnalyticsWrapper.LogEvent("Player_HardCurrency", 
										currency.Hard.ToString(), 
										GameApp.Instance.ProfileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), 
										currentTier.ToString(), 
										string.Empty, 
										GameApp.Instance.ProfileManager.PlayerProfile.Level.ToString());
			GameApp.Instance.PostFlurryEvent("Player_HardCurrency tier: " + currentTier);
		}
	}
	
	// level is an array of Vector2's {level_limit, per_level_increment}
	// NOTE: it is assumed that the levels are sorted from highest to lowest
	private int CalcTier(int value, Vector2[] level)
	{
		// Zero returns tier 0 at once; negative values also give 0 because no limit is exceeded.
		if (value == 0)
		{
			return 0;
		}

		int current = value;
		int tier = 0;
		for (int i = 0; i < level.Length; i++)
		{
			// Each level counts the part of the value above its limit in steps of its increment,
			// with the first partial step counted as one, then clamps current to that limit so
			// lower levels count only their own band. For example, 25000 with the soft levels
			// gives 15000 above 10000, so (14999/10000)+1 = 2, then 10000 above 0, so
			// (9999/1000)+1 = 10, for a total of 12. Increments must be nonzero, and the levels
			// must run from highest to lowest.
			int tierDelta = current - (int)level[i].x;
			if (tierDelta > 0)
			{
				tierDelta--;
				int tierIncrement = tierDelta / (int)level[i].y;
				tier += tierIncrement + 1;
				current = (int)level[i].x;
			}
		}
		return tier;
	}
	
	public int GetHardCurrency()
	{
		// Reads the wallet balance rather than currency.Hard, so affordability checks and
		// CurrencyClone see the wallet's value.
		return GWalletHelper.GetBalance();
	}
	
	/// <summary>
	/// Both parts are always passed on, so a zero part still goes through the credit path with an
	/// amount of 0.
	/// </summary>
	public void AddCurrency(GameCurrency value, GWalletTransaction type, string desc)
	{
		AddSoftCurrency(value.Soft, desc);
		AddHardCurrency(value.Hard, type, desc);
	}
	
	// remove value from currency
	public void RemoveCurrency(GameCurrency value, string desc)
	{
		// Only the soft part is kept locally; the hard part goes straight to the wallet. A
		// negative part reverses direction and is credited back, e.g. Soft -50 credits 50 to the
		// wallet.
		currency.Soft -= value.Soft;

		if (value.Soft < 0)
		{
			GWalletHelper.AddSoftCurrency(-value.Soft, GWalletTransaction.CREDIT_SC.ToString(), desc);
		}
		else
		{
			GWalletHelper.SubtractSoftCurrency(value.Soft, GWalletTransaction.DEBIT_SC.ToString(), desc);
		}

		if (value.Hard < 0)
		{
			GWalletHelper.AddCurrency(-value.Hard, GWalletTransaction.CREDIT_IN_GAME_AWARD.ToString(), desc);
		}
		else
		{
			GWalletHelper.SubtractCurrency(value.Hard, GWalletTransaction.DEBIT_IN_APP_PURCHASE.ToString(), desc);
		}
		// Spending is recorded only when the soft part is nonzero. The percentage is total soft
		// spent over 10000, times 100, capped at 100; e.g. 2500 spent reports 25 and 12000 reports
		// 100.
		if (value.Soft != 0)
		{
			currencySpent.Add(value);
			
			float percent = Mathf.Min(((float)currencySpent.Soft / 10000.0f) * 100.0f, 100.0f);
			GameApp.Instance.AchievementManager.ReportAchievement("GB2_ACHIEVE_100K_XPL_SPENT", percent);			
		}
	}
	
	// returns true if the player has enough money to purchase itemId
	public bool IsEnoughMoney(string itemId)
	{
		// An unknown item id counts as unaffordable.
		ItemData item = GameApp.Instance.ItemDataManager.GetItem(itemId);
		if (item == null)
		{
			return false;
		}
		
		return this.IsEnoughMoney(item.BuyPrice);
	}
	
	// returns true if the player has enough money to purchase price
	public bool IsEnoughMoney(GameCurrency price)
	{
		// A zero or negative part needs no funds; soft is checked against the local balance and
		// hard against the wallet, e.g. a price of 0 soft and 5 hard with 3 in the wallet returns
		// false.
		return (price.Soft <= 0 || GetSoftCurrency() >= price.Soft)
			&& (price.Hard <= 0 || GetHardCurrency() >= price.Hard);
	}
	
	public bool IsItemViewed(string itemId)
	{
		return viewedItems.Contains(itemId);
	}
	
	public void SetItemViewed(string itemId)
	{
		// Contains keeps the list free of duplicates, scanning it item by item.
		if (!viewedItems.Contains(itemId))
		{
			viewedItems.Add(itemId);
		}
	}
	
	/// <summary>
	/// Returns the stored value as text, or "-" when user is null or the read reports an error; the
	/// three methods below follow the same pattern for soft currency, device name and device model.
	/// </summary>
	public static string LoadWarbuckAttr(WELBELIXUser user)
	{
		string stats = "-";
		
		if (user != null)
		{
			WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

			int val = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_HARD_CURRENCY, GServeUtil.COLLECTION_PLAYER_DATA, 0, ref error);
			if (error == WELBELIXAttribute.ErrorCode.None)
			{
				stats = val.ToString();
			}
		}
		
		return stats;
	}
	
	public static string LoadXplodiumAttr(WELBELIXUser user)
	{
		string stats = "-";
		
		if (user != null)
		{
			WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

			int val = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_SOFT_CURRENCY, GServeUtil.COLLECTION_PLAYER_DATA, 0, ref error);
			if (error == WELBELIXAttribute.ErrorCode.None)
			{
				stats = val.ToString();
			}
		}
		
		return stats;
	}
		
	public static string LoadDeviceNameAttr(WELBELIXUser user)
	{
		string stats = "-";
		
		if (user != null)
		{
			WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

			string val = GServeUtil.GetStringAttributeValue(user, ATTR_DEVICE_NAME, GServeUtil.COLLECTION_PLAYER_DATA, string.Empty, ref error);
			if (error == WELBELIXAttribute.ErrorCode.None)
			{
				stats = val;
			}
		}
		
		return stats;
	}
		
	public static string LoadDeviceModelAttr(WELBELIXUser user)
	{
		string stats = "-";
		
		if (user != null)
		{
			WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;
			
			string val = GServeUtil.GetStringAttributeValue(user, ATTR_DEVICE_MODEL, GServeUtil.COLLECTION_PLAYER_DATA, string.Empty, ref error);
			if (error == WELBELIXAttribute.ErrorCode.None)
			{
				stats = val;
			}
		}

		return stats;
	}

}
