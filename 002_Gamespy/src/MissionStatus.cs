/*
 * Holds mission progress for every game mode: for each planet, the highest unlocked and the
 * highest completed mission index (-1 for none), plus one bit set per mastery tier with one bit
 * per mission. GetMissionStatus turns this into a Status by checking the mastery bits first and
 * then comparing the mission index with the two counters. SetMissionCompleted and UnlockMission
 * only raise the counters, and mastery bits are only set. LoadStatus and SaveStatus move the same
 * data to and from a user's attribute collection, under names built from the mode short name that
 * PlanetDataManager supplies, the planet index and the tier.
 */
using System.Collections;
using UnityEngine;

public class MissionStatus
{
    /// <summary>
    /// Bit count of every mastery BitArray and the upper bound for mission indices in ValidMission
    /// and UnlockMission.
    /// </summary>
    public static readonly int MaxSupportedMissions                 = 32;

    // Mastery tier bit arrays starts right after the default status
    public static readonly int MasteryBase                          = (int)Status.Locked + 3; 
    /// <summary>
    /// Count (6) minus 3 gives three tiers, matching Mastered1 to Mastered3.
    /// </summary>
    public static readonly int MasteryCount                         = (int)Status.Count - MasteryBase; 


    private static readonly string ATTR_MISSION_STATUS_COUNT        = "MissionStatusCount";
    private static readonly string ATTR_MISSION_UNLOCKED            = "MissionsUnlocked";
    private static readonly string ATTR_MISSION_COMPLETE            = "MissionsComplete";
    private static readonly string ATTR_MISSION_MASTERY             = "MissionsMastery";

    private StatusData[] statusData;


    public enum Status
    {
        Locked,
        Unlocked,
        Completed,
        Mastered1,
        Mastered2,
        Mastered3,
        Count,
    }


    public class StatusData
    {        
        /// <summary>
        /// Highest unlocked mission index per planet; -1 means none, so even mission 0 stays locked
        /// until UnlockMission raises the value.
        /// </summary>
        public int[] numMissionsUnlocked;
        /// <summary>
        /// Highest completed mission index per planet, -1 for none; every index up to it reads as
        /// completed.
        /// </summary>
        public int[] numMissionsComplete;
        
        /// <summary>
        /// Indexed [planet, tier]; bit m is set when mission m has reached that tier.
        /// </summary>
        public BitArray[,] missionMasteryFlags;


        //
        // Init()
        //
        public void Init()
        {
            numMissionsUnlocked = new int[PlanetDataManager.NumPlanetMax];
            numMissionsComplete = new int[PlanetDataManager.NumPlanetMax];
            missionMasteryFlags = new BitArray[PlanetDataManager.NumPlanetMax, MissionStatus.MasteryCount];
            for (int iPlanet = 0; iPlanet < PlanetDataManager.NumPlanetMax; ++iPlanet)
            {
                // -1 marks no progress; GetNumMissionsCompleted and both farthest-progress methods
                // test for this value.
                numMissionsUnlocked[iPlanet] = -1;
                numMissionsComplete[iPlanet] = -1;
                for (int iMastery = 0; iMastery < MissionStatus.MasteryCount; ++iMastery)
                {
                    missionMasteryFlags[iPlanet, iMastery] = new BitArray(MissionStatus.MaxSupportedMissions);
                }
            }
        }

        //
        // Reset()
        //
        public void Reset()
        {
            for (int iPlanet = 0; iPlanet < PlanetDataManager.NumPlanetMax; ++iPlanet)
            {
                numMissionsUnlocked[iPlanet] = -1;
                numMissionsComplete[iPlanet] = -1;
                for (int iMastery = 0; iMastery < MissionStatus.MasteryCount; ++iMastery)
                {
                    // Clears the bit sets in place instead of reallocating them, so it relies on
                    // the arrays that Init created.
                    missionMasteryFlags[iPlanet, iMastery].SetAll(false);
                }
            }        
        }
    } // StatusData        
    

    //
    // constructor
    //
    public MissionStatus()
    {
        // One StatusData per PlanetGameMode value, indexed by casting the mode to int.
        statusData = new StatusData[(int)PlanetGameMode.Count];
        for (int i = 0; i < statusData.Length; ++i)
        {
            statusData[i] = new StatusData();
            statusData[i].Init();
        }
    }

    //
    // ResetStatus()
    //
    public void ResetStatus()
    {
        foreach (StatusData statusData in statusData)
        {
            statusData.Reset();
        }
    }

    //
    // GetMissionStatus()
    //
    public Status GetMissionStatus(int planet, int mission, PlanetGameMode gameMode)
    {
        // In debug builds every mission reports Unlocked, whatever the stored data says.
        if (Debug.isDebugBuild)
        {
            return Status.Unlocked;
        }

        Status finalStatus = Status.Locked;        
        if (ValidMission(planet, mission, gameMode))
        {
            StatusData status = statusData[(int)gameMode];
            // The lowest tier is checked first, and SetMissionMastered also sets every higher
            // tier, so a mission mastered at tier 0 reports Mastered1 even though tiers 1 and 2
            // are set as well.
            for (int i = 0; i < MasteryCount; ++i)
            {
                if (status.missionMasteryFlags[planet, i].Get(mission))
                {
                    finalStatus = (Status)(MasteryBase + i);
                    break;
                }
            }
            if (finalStatus == Status.Locked)
            {
                // Example: unlocked 2 and completed 0 give mission 0 Completed, mission 1 Unlocked
                // and mission 3 Locked.
                if (status.numMissionsUnlocked[planet] < mission)
                {
                    finalStatus = Status.Locked;
                }
                else if (status.numMissionsComplete[planet] >= mission)
                {
                    finalStatus = Status.Completed;
                }
                else
                {
                    finalStatus = Status.Unlocked;
                }
            }
        }
        return finalStatus;
    }

    //
    // SetMissionCompleted()
    //
    public void SetMissionCompleted(int planet, int mission, PlanetGameMode gameMode)
    {
        if (ValidMission(planet, mission, gameMode))
        {
            // Only moves forward: completing mission 1 after mission 3 leaves the counter at 3.
            if (statusData[(int)gameMode].numMissionsComplete[planet] < mission)
            {
                statusData[(int)gameMode].numMissionsComplete[planet] = mission;
            }
        }
    }

    //
    // SetMissionMastered()
    //
    public void SetMissionMastered(int planet, int mission, PlanetGameMode gameMode, int masteryTier)
    {
        if (ValidMission(planet, mission, gameMode) && 
            masteryTier > -1 && masteryTier < MasteryCount)
        {            
            // Marks the given tier and each tier above it; example: tier 1 sets the mission's bit
            // in tiers 1 and 2.
            for (int i = masteryTier; i < MasteryCount; ++i)
            {
                statusData[(int)gameMode].missionMasteryFlags[planet, i].Set(mission, true);
            }
        }
    }

    //
    // GetMissionMastered()
    //
    public bool GetMissionMastered(int planet, int mission, PlanetGameMode gameMode, int masteryTier)
    {
        if (ValidMission(planet, mission, gameMode) && 
            masteryTier > -1 && masteryTier < MasteryCount)    
        {
            return statusData[(int)gameMode].missionMasteryFlags[planet, masteryTier].Get(mission);                
        }
        return false;
    }

    //
    // GetFarthestProgress()
    //
    public string GetFarthestProgress()
    {
        StatusData status = statusData[(int)PlanetGameMode.Campaign];
        int maxPlanetComplete = -1;
        int maxMissionComplete = -1;
        // Keeps the last planet that has any completion, which is the highest planet index,
        // together with its completed mission index.
        for (int iPlanet = 0; iPlanet < status.numMissionsComplete.Length; ++iPlanet)
        {
            if (status.numMissionsComplete[iPlanet] != -1)
            {
                maxMissionComplete = status.numMissionsComplete[iPlanet];
                maxPlanetComplete = iPlanet;
            }
        }
        // Both parts are 1-based and padded to four digits; example: planet index 2 with mission 4
        // completed gives "p:0003 r: N/A m:0005", and no progress gives " N/A" in both places.
        string strPlanetComp = (maxPlanetComplete != -1) ? string.Format("{0:0000}", (maxPlanetComplete + 1)) : " N/A"; 
        string strMissionComp = (maxPlanetComplete != -1) ? string.Format("{0:0000}", (maxMissionComplete + 1)) : " N/A"; 
        string notificationText = "p:" + strPlanetComp + " r: N/A m:" + strMissionComp;

        return notificationText;
    }

    //
    // GetNumMissionsCompleted()
    //
    public int GetNumMissionsCompleted(PlanetGameMode gameMode)
    {
        StatusData status = statusData[(int)gameMode];
        int numMissionsComplete = 0;
        for (int i = 0; i < status.numMissionsComplete.Length; ++i)
        {
            // A stored index n means missions 0..n are done, so it counts n + 1; example: planets
            // at 2 and 0 with the rest at -1 give 3 + 1 = 4.
            numMissionsComplete += (status.numMissionsComplete[i] != -1) ? (status.numMissionsComplete[i] + 1) : 0;
        }
        return numMissionsComplete;
    }

    //
    // GetNumMissionsCompleted()
    //
    public int GetNumMissionsCompleted(int planet, PlanetGameMode gameMode)
    {
        StatusData status = statusData[(int)gameMode];
        if (planet >= 0 && planet < status.numMissionsComplete.Length)
        {
            return (status.numMissionsComplete[planet] != -1) ? (status.numMissionsComplete[planet] + 1) : 0;
        }
        return 0;
    }

    //
    // UnlockMission()
    //
    public void UnlockMission(int planet, int mission, PlanetGameMode gameMode)
    {
        // Raises the counter only when the new index is higher, so unlocking mission 2 after
        // mission 4 keeps 4.
        if (planet < statusData[(int)gameMode].numMissionsUnlocked.Length &&
            mission < MaxSupportedMissions &&
            statusData[(int)gameMode].numMissionsUnlocked[planet] < mission)
        {
            statusData[(int)gameMode].numMissionsUnlocked[planet] = mission;
        }
    }

    //
    // ValidMission()
    //
    private bool ValidMission(int planet, int mission, PlanetGameMode gameMode)
    {
        // Requires a mode from Campaign up to Count, a planet from 0 to below NumPlanetMax and a
        // mission from 0 to below MaxSupportedMissions.
        return ((int)gameMode >= (int)PlanetGameMode.Campaign && (int)gameMode < (int)PlanetGameMode.Count && 
                planet > -1 && planet < PlanetDataManager.NumPlanetMax && 
                mission > -1 && mission < MaxSupportedMissions);
    }

    //
    // EncodeMasteryInString()
    //
    private string EncodeMasteryInString(int planet, PlanetGameMode gameMode, int masteryTier)
    {
        // Builds a 32-character string in which position i is '1' when mission i holds this tier;
        // DecodeMasteryString reads the same layout back.
        char[] numString = new char[MaxSupportedMissions]; 
        if (planet > -1 && planet < PlanetDataManager.NumPlanetMax &&
            masteryTier > -1 && masteryTier < MasteryCount)
        {
            BitArray masteryFlags = statusData[(int)gameMode].missionMasteryFlags[planet, masteryTier];
            for (int i = 0; i < numString.Length && i < masteryFlags.Count; ++i)
            {
                numString[i] = masteryFlags.Get(i) ? '1' : '0';
            }
        }
        return new string(numString);
    }

    //
    // DecodeMasteryString()
    //
    private void DecodeMasteryString(int planet, PlanetGameMode gameMode, int masteryTier, string data)
    {
        if (planet > -1 && planet < PlanetDataManager.NumPlanetMax &&
            masteryTier > -1 && masteryTier < MasteryCount)
        {
            BitArray masteryFlags = statusData[(int)gameMode].missionMasteryFlags[planet, masteryTier];
            // Only positions present in the string are written, so an empty string, the load
            // default, leaves the bits unchanged.
            for (int i = 0; i < data.Length && i < masteryFlags.Count; ++i)
            {
                masteryFlags.Set(i, data[i] == '1');
            }
        }
    }    

    /// <summary>
    /// The error code passes by ref through every GServeUtil call, and both loops stop at the first
    /// planet or mode that ends with an error, which then returns that code.
    /// </summary>
    public WELBELIXAttribute.ErrorCode LoadStatus(WELBELIXUser user)
    {
        WELBELIXAttribute.ErrorCode errorCode = WELBELIXAttribute.ErrorCode.None;
        string collection = GServeUtil.COLLECTION_MISSION_STATUS;
        
        for (int i = 0; i < statusData.Length; ++i)
        {
            StatusData status = statusData[i];
            string modeName = SingletonClass<PlanetDataManager>.Instance.GetGameModeShortName((PlanetGameMode)i);
            string attributeNameDef = ATTR_MISSION_STATUS_COUNT + ((modeName.Length > 0) ? "_" + modeName : string.Empty);
            // The planet count is read from the count attribute without a mode suffix, defaulting
            // to 0, so with no saved data no planet is loaded and the current values stay.
            int numberPlanets = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_MISSION_STATUS_COUNT, collection, 0, ref errorCode);
            // limit number of planets to number of planets in planet data
            if(numberPlanets > PlanetDataManager.NumPlanetMax)
            {
                // Clamped so that stored data for more planets cannot index past the per-planet
                // arrays.
                numberPlanets = PlanetDataManager.NumPlanetMax;
            }
            // Go through valid planets (Load)
            for (int iPlanet = 0; errorCode == WELBELIXAttribute.ErrorCode.None && iPlanet < numberPlanets; ++iPlanet)
            {
                // Names follow base + "_" + mode short name (left out when it is empty) + "_" +
                // planet; example: MissionsUnlocked_Arcade_3, or MissionsUnlocked_3 for a mode
                // with no short name.
                attributeNameDef = ATTR_MISSION_UNLOCKED + ((modeName.Length > 0) ? "_" + modeName : string.Empty) + "_" + iPlanet;
                // Missing values default to -1, the same as no progress.
                status.numMissionsUnlocked[iPlanet] = (int)GServeUtil.GetIntegerAttributeValue(user, attributeNameDef, collection, -1, ref errorCode);
                attributeNameDef = ATTR_MISSION_COMPLETE + ((modeName.Length > 0) ? "_" + modeName : string.Empty) + "_" + iPlanet;
                status.numMissionsComplete[iPlanet] = (int)GServeUtil.GetIntegerAttributeValue(user, attributeNameDef, collection, -1, ref errorCode);
                for (int iTier = 0; iTier < MasteryCount; ++iTier)
                {
                    // Mastery attributes add a tier suffix, for example
                    // MissionsMastery_Arcade_3_Tier1, and hold the bit string from
                    // EncodeMasteryInString.
                    attributeNameDef = ATTR_MISSION_MASTERY + ((modeName.Length > 0) ? "_" + modeName : string.Empty) + "_" + iPlanet + "_Tier" + iTier;
                    DecodeMasteryString(iPlanet, (PlanetGameMode)i, iTier, 
                        GServeUtil.GetStringAttributeValue(user, attributeNameDef, collection, string.Empty, ref errorCode));
                }
                if (errorCode != WELBELIXAttribute.ErrorCode.None)
                {
                    break;
                }
            }
            if (errorCode != WELBELIXAttribute.ErrorCode.None)
            {
                break;
            }
        }
        return errorCode;
    }

    public WELBELIXAttribute.ErrorCode SaveStatus(WELBELIXUser user)
    {
        WELBELIXAttribute.ErrorCode errorCode = WELBELIXAttribute.ErrorCode.None;
        
        string collection = GServeUtil.COLLECTION_MISSION_STATUS;
        
        for (int i = 0; i < statusData.Length; ++i)
        {
            StatusData status = statusData[i];
            string modeName = SingletonClass<PlanetDataManager>.Instance.GetGameModeShortName((PlanetGameMode)i);
            string attribNameDef = ATTR_MISSION_STATUS_COUNT;
            // For each mode, writes the array length (NumPlanetMax) under the unsuffixed count
            // name, which LoadStatus reads back as the planet count.
            GServeUtil.SetIntegerAttributeValue(user, attribNameDef, status.numMissionsComplete.Length, collection, ref errorCode);
            // Walks every planet slot, including slots with no progress, writing the same names
            // that LoadStatus reads.
            for (int iPlanet = 0; errorCode == WELBELIXAttribute.ErrorCode.None && iPlanet < status.numMissionsComplete.Length; ++iPlanet)
            {
                attribNameDef = ATTR_MISSION_UNLOCKED + ((modeName.Length > 0) ? "_" + modeName : string.Empty) + "_" + iPlanet;
                GServeUtil.SetIntegerAttributeValue(user, attribNameDef, status.numMissionsUnlocked[iPlanet], collection, ref errorCode);
                attribNameDef = ATTR_MISSION_COMPLETE + ((modeName.Length > 0) ? "_" + modeName : string.Empty) + "_" + iPlanet;
                GServeUtil.SetIntegerAttributeValue(user, attribNameDef, status.numMissionsComplete[iPlanet], collection, ref errorCode);
                for (int iTier = 0; iTier < MasteryCount; ++iTier)
                {
                    attribNameDef = ATTR_MISSION_MASTERY + ((modeName.Length > 0) ? "_" + modeName : string.Empty) + "_" + iPlanet + "_Tier" + iTier;
                    GServeUtil.SetStringAttributeValue(user, attribNameDef, EncodeMasteryInString(iPlanet, (PlanetGameMode)i, iTier), collection, ref errorCode);
                }
                if (errorCode != WELBELIXAttribute.ErrorCode.None)
                {
                    break;
                }
            }
            if (errorCode != WELBELIXAttribute.ErrorCode.None)
            {
                break;
            }
        }

        return errorCode;
    }

    public void UnlockAll()
    {
        // Sets each planet's unlocked index to 32, above any valid mission index, so every mission
        // in these modes compares as unlocked; completion and mastery stay as they were.
        for (int i = (int)PlanetGameMode.Campaign; i < (int)PlanetGameMode.Count; ++i)
        {
            StatusData status = statusData[i];
            for (int iPlanet = 0; iPlanet < status.numMissionsComplete.Length; ++iPlanet)
            {
                status.numMissionsUnlocked[iPlanet] = MissionStatus.MaxSupportedMissions;
            }
        }
    }

    public int GetFarthestProgressId()
    {
        int maxPlanetComplete = -1;
        int maxMissionComplete = -1;

        StatusData status = statusData[(int)PlanetGameMode.Campaign];

        // Max Planet
        for (int iPlanet = 0; iPlanet < status.numMissionsComplete.Length; ++iPlanet)
        {
            if (status.numMissionsComplete[iPlanet] != -1)
            {
                maxMissionComplete = status.numMissionsComplete[iPlanet];
                maxPlanetComplete = iPlanet;
            }
        }

        // Packs progress as planet * 5 + mission; example: planet 2 with mission 4 completed gives
        // 14, and no campaign progress gives -5 - 1 = -6.
        return maxPlanetComplete * 5 + maxMissionComplete;
    }
} // MissionStatus
