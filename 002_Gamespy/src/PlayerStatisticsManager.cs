/*
 * Tracks per-mission high scores, real-money spending, purchased currency and total active time,
 * and stores them in a WELBELIXUser's player-statistics collection. Scores live in a table keyed
 * by the mission name that PlanetDataManager builds from planet, mission and mode. Each entry is
 * saved as a numbered attribute holding that name, with the score attached as a highScore meta
 * value on the same attribute. SaveProfile first folds GameApp's pending game time into the
 * running total, firing a tracking action as each of the 15, 30 and 60 minute marks is crossed.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.MobileAppTracking;
using Zenmetor.RuntimeDataProtection;

public class PlayerStatisticsManager
{
	// gserver attrs
	private const string ATTR_MISSION_STATS_COUNT = "Mission_Stats_Count";
	private const string ATTR_MISSION_STATS = "Mission_Stats_";
	private const string ATTR_MONEY_SPENT = "Money_Spent";
	private const string ATTR_CURRENCY_PURCHASED_SOFT = "Currency_Purchased_Soft";
	private const string ATTR_CURRENCY_PURCHASED_HARD = "Currency_Purchased_Hard";
	private const string ATTR_TOTAL_ACTIVE_TIME = "TotalActiveTime";
	
	public class MissionStats
	{
		public Encrypted<int> points;

		public MissionStats()
		{}
		
		/// <summary>
		/// Reads the highScore meta value from the attribute LoadProfile fetched for this entry,
		/// with 0 as the fallback.
		/// </summary>
		public void Load(WELBELIXAttribute attr, ref WELBELIXAttribute.ErrorCode error)
		{
			this.points = (int)GServeUtil.GetIntegerMetaAttributeValue("highScore", attr, 0, ref error);
		}
		
		public void Save(WELBELIXAttribute attr, ref WELBELIXAttribute.ErrorCode error)
		{
			GServeUtil.SetIntegerMetaAttributeValue("highScore", this.points, attr, ref error);
		}
	}

	public PlayerStatisticsManager()
	{		
	}
	
	Dictionary<string, MissionStats> planetStatsTable = new Dictionary<string, MissionStats>(); // planet10/mission1
	
    int moneySpentCents = 0;
	float totalActiveTimeSec = 0;
	GameCurrency purchasedCurrency = new GameCurrency();

	/// <summary>
	/// Parallel arrays: crossing Times[i] seconds (15, 30 and 60 minutes) fires Events[i], and the
	/// loop indexes Events with Times' length, so both must stay in step.
	/// </summary>
	float[]		Times = new float[] {900f, 1800f, 3600f};
	string[]	Events = new string[] {"event_15", "event_30", "event_60"};

	public int MoneySpentCents
	{
		get {
			return this.moneySpentCents;
		}
	}

	public GameCurrency PurchasedCurrency
	{
		get {
			return this.purchasedCurrency;
		}
	}
	
	public int GetMissionHighscore(int planet, int mission, PlanetGameMode mode)
	{
		// Asking for a score also creates an entry for an unseen mission, which SaveProfile then
		// writes.
		MissionStats stats = this.GetMissionStats(planet, mission, mode);
		return stats.points;
	}
	
	public void ReportMissionPoints(int points, int planet, int mission, PlanetGameMode mode)
	{
		MissionStats stats = this.GetMissionStats(planet, mission, mode);
		// Keeps only the best score; equal or lower points leave the entry unchanged.
		if (points > stats.points)
		{
			stats.points = points;
		}
	}
	
	/// <summary>
	/// Looks the mission up by its generated name and adds a new entry on a miss, so callers never
	/// receive null.
	/// </summary>
	MissionStats GetMissionStats(int planet, int mission, PlanetGameMode mode)
	{
		MissionStats stats = null;
		string missionName = SingletonClass<PlanetDataManager>.Instance.GetMissionName(planet, mission, mode);
		
		this.planetStatsTable.TryGetValue(missionName, out stats);
		if (stats == null)
		{
			stats = new MissionStats();
			this.planetStatsTable.Add(missionName, stats);
		}
		
		return stats;
	}
	
	public void ReportIAPPurchased(int iapCostCents, GameCurrency currency)
	{
		// Both totals only accumulate; e.g. two purchases of 99 cents give 198.
		this.moneySpentCents += iapCostCents;
		this.purchasedCurrency.Add(currency);
	}
	
	void UpdateTotalActiveTime()
	{
		// Moves GameApp's pending seconds into the total and resets them to 0 so the same time is
		// not added twice. A mark fires only in the call that crosses it; e.g. going from 850 to
		// 950 fires event_15 once, and a later step from 950 to 1000 fires nothing.
		float	prevTime = totalActiveTimeSec;
		totalActiveTimeSec += GameApp.Instance.GameTimeSec;
		GameApp.Instance.GameTimeSec = 0;
		
		for (int i = 0; i < this.Times.Length; i++)
		{
			if (prevTime < Times[i] && totalActiveTimeSec >= Times[i])
			{
				MobileAppTracking.TrackAction(Events[i]);
			}
		}
	}

    public WELBELIXAttribute.ErrorCode LoadProfile(WELBELIXUser user)
    {
        WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

        // Cleared first so a reload replaces the table instead of merging into it.
        this.planetStatsTable.Clear();

        //number of mission stats recorded
        int count = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_MISSION_STATS_COUNT, GServeUtil.COLLECTION_PLAYER_STATISTICS, 0, ref error);

        // Entries with an empty name or a missing attribute are skipped, and the loop keeps going
        // after errors; two stored entries with the same name would make Dictionary.Add throw.
        for (int i = 0; i < count; i++)
        {
            //name of attribute
            string name = GServeUtil.GetStringAttributeValue(user, ATTR_MISSION_STATS + i.ToString(), GServeUtil.COLLECTION_PLAYER_STATISTICS, string.Empty, ref error);
            if (string.IsNullOrEmpty(name))
                continue;

            //point to attribute data
            WELBELIXAttribute attr = GServeUtil.GetAttribute(user, ATTR_MISSION_STATS + i.ToString(), GServeUtil.COLLECTION_PLAYER_STATISTICS, ref error);
            if (attr == null)
                continue;

            MissionStats stats = new MissionStats();
            stats.Load(attr, ref error);

            this.planetStatsTable.Add(name, stats);
        }

        this.moneySpentCents = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_MONEY_SPENT, GServeUtil.COLLECTION_PLAYER_STATISTICS, 0, ref error);

        this.purchasedCurrency = new GameCurrency();
        this.purchasedCurrency.Soft = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_CURRENCY_PURCHASED_SOFT, GServeUtil.COLLECTION_PLAYER_STATISTICS, 0, ref error);
        this.purchasedCurrency.Hard = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_CURRENCY_PURCHASED_HARD, GServeUtil.COLLECTION_PLAYER_STATISTICS, 0, ref error);

        this.totalActiveTimeSec = GServeUtil.GetFloatAttributeValue(user, ATTR_TOTAL_ACTIVE_TIME, GServeUtil.COLLECTION_PLAYER_STATISTICS, 0, ref error);

        return error;
    }
    
    public WELBELIXAttribute.ErrorCode SaveProfile(WELBELIXUser user)
    {
        WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

        //number of mission stats to save
        GServeUtil.SetIntegerAttributeValue(user, ATTR_MISSION_STATS_COUNT, this.planetStatsTable.Count, GServeUtil.COLLECTION_PLAYER_STATISTICS, ref error);

        //write each mission stat
        int cnt = 0;
        // Entries are renumbered from 0 in dictionary enumeration order, so the numbers need not
        // match those read at load. The name is written first, and the same attribute is fetched
        // afterwards so Save can attach highScore to it.
        foreach (KeyValuePair<string, MissionStats> kvp in this.planetStatsTable)
        {
            string name = kvp.Key;

            MissionStats stats = kvp.Value;

            //save the list of stat names
            GServeUtil.SetStringAttributeValue(user, ATTR_MISSION_STATS + cnt.ToString(), name, GServeUtil.COLLECTION_PLAYER_STATISTICS, ref error);

            WELBELIXAttribute attr = GServeUtil.GetAttribute(user, ATTR_MISSION_STATS + cnt.ToString(), GServeUtil.COLLECTION_PLAYER_STATISTICS, ref error);

            stats.Save(attr, ref error);

            cnt++;
        }

        GServeUtil.SetIntegerAttributeValue(user, ATTR_MONEY_SPENT, this.moneySpentCents, GServeUtil.COLLECTION_PLAYER_STATISTICS, ref error);

        GServeUtil.SetIntegerAttributeValue(user, ATTR_CURRENCY_PURCHASED_SOFT, this.purchasedCurrency.Soft, GServeUtil.COLLECTION_PLAYER_STATISTICS, ref error);
        GServeUtil.SetIntegerAttributeValue(user, ATTR_CURRENCY_PURCHASED_HARD, this.purchasedCurrency.Hard, GServeUtil.COLLECTION_PLAYER_STATISTICS, ref error);

		// Must run before the write so the saved total includes the time gathered since the last
		// save.
		this.UpdateTotalActiveTime();
        GServeUtil.SetFloatAttributeValue(user, ATTR_TOTAL_ACTIVE_TIME, this.totalActiveTimeSec, GServeUtil.COLLECTION_PLAYER_STATISTICS, ref error);

        return error;
    }
}
