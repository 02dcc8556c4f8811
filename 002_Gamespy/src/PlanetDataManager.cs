/*
 * Loads the per-planet mission definition text for each game mode through the Loader, parses it
 * into one PlanetData table per mode, and answers lookups about planets, missions, mastery tiers
 * and barrier colors. LoadPlanetData requests 20 text assets per mode, and each PlanetData counts
 * its own pending loads. The last OnLoadComplete of a mode calls OnPlanetDataLoadComplete, which
 * sets Initialized and raises PlanetDataChangedEvent only once no mode has loads left. Reset
 * cancels pending loads and clears the tables so that LoadPlanetData can run again. The naming
 * helpers turn 0-based planet and mission indices into 1-based numbers with a mode prefix.
 */
using System;
using System.Collections.Generic;

using XDocument = System.Xml.XmlDocument;
using XElement = System.Xml.XmlElement;
using XAttribute = System.Xml.XmlAttribute;

using TextAsset = UnityEngine.TextAsset;

public class PlanetDataManager : SingletonClass<PlanetDataManager>
{
    public delegate void OnPlanetDataChanged(PlanetDataManager data);
    public event OnPlanetDataChanged PlanetDataChangedEvent;

    /// <summary>
    /// Both limits size the PlanetData tables, and LoadPlanetData requests exactly NumPlanetMax
    /// assets per mode.
    /// </summary>
    public static readonly int NumPlanetMax = 20;
    public static readonly int NumMissionMax = 20;

   
    /// <summary>
    /// Parsed data for one game mode, filled planet by planet as assets arrive; each asset is a
    /// list of mission records separated by ';', and each record is a comma-separated list of
    /// fields at the Prop_ positions.
    /// </summary>
    public class PlanetData
    {
        // List of properties available
        private static readonly int Prop_Name   = 0;    // Name of the mission.
        private static readonly int Prop_Scene  = 1;    // Name of the level (scene) that needs to be loaded.
        private static readonly int Prop_Image  = 2;    // Name of the image used for the planet (same for all missions in a given planet).
        private static readonly int Prop_Unlock = 3;    // Set to "Unlocked" to have this mission available at the start.
        private static readonly int Prop_Barrier= 4;    // Bit mask used to flag which barrier colors are present in this mission.
        private static readonly int Prop_Power = 5;     // Recommended power value picupt for the planet differently from mission.
        private static readonly int Prop_Mastery= 6;    // common separated list of mastery tier kill percentage, points.

        public PlanetDataManager owner;
        public int loadCount;           // Used to keep track of how many files are still loading.

        /// <summary>
        /// One more than the highest planet index whose asset had text; planets below that index
        /// may still be empty.
        /// </summary>
        public int numPlanets;
        public int[] numMissions;
        public string[,] sceneName;
        /// <summary>
        /// Mastery thresholds parsed from each planet's mission records; masteryBonuses holds the
        /// matching points at the same tier index.
        /// </summary>
        public int[,][] masteryValues;
        public int[,][] masteryBonuses;
        public int[,] barrierFlags;

        /// <summary>
        /// Number of missions open from the start, a 1-based count taken from the last record
        /// marked Unlocked.
        /// </summary>
        public int[] numMissionsUnlocked;

        public string[] planetThumbnails;
        public int[] recommendedPower;

        //
        // constructor
        //
        public PlanetData()
        {
        }

        //
        // Init()
        //
        public void Init(PlanetDataManager manager)
        {
            // Reset nulls the arrays first, then each table is allocated fresh at its full
            // NumPlanetMax by NumMissionMax size.
            Reset();

            owner = manager;
            numMissions = new int[NumPlanetMax];
            sceneName = new string[NumPlanetMax, NumMissionMax];
            masteryValues = new int[NumPlanetMax, NumMissionMax][];
            masteryBonuses = new int[NumPlanetMax, NumMissionMax][];
            barrierFlags = new int[NumPlanetMax, NumMissionMax];
            numMissionsUnlocked = new int[NumPlanetMax];
            planetThumbnails = new string[NumPlanetMax];
            recommendedPower = new int[NumPlanetMax];
        }

        //
        // Reset()
        //
        public void Reset()
        {
            numPlanets = 0;
            numMissions = null;
            sceneName = null;
            masteryValues = null;
            masteryBonuses = null;
            numMissionsUnlocked = null;
            planetThumbnails = null;
        }

        //
        // OnLoadComplete()
        //
        public void OnLoadComplete(TextAsset loadedText, object assetInfo)
        {
            // The 0-based planet index that LoadPlanetData passed as load context.
            int planet = (int)assetInfo;
            // An empty or missing asset leaves the planet's entries unset but still counts down
            // loadCount below.
            if (loadedText != null && loadedText.text.Length > 0)
            {
                string textStr = new string(loadedText.text.ToCharArray());
                // numPlanets only grows, so loads that arrive out of order still end at the
                // highest filled index + 1.
                if (numPlanets < (planet+1))
                {
                    numPlanets = (planet+1);
                }
                char[] charSeparators = new char[] {' ', '\r', '\n'};
                textStr = textStr.Trim(charSeparators);  // Remove empty rows
                // Empty entries from doubled or trailing ';' are dropped before missions are
                // counted.
                string[] loadedValues = textStr.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
                numMissions[planet] = loadedValues.Length;
                // Records past NumMissionMax are ignored.
                if (numMissions[planet] > NumMissionMax) numMissions[planet] = NumMissionMax;
                for (int i = 0; i < numMissions[planet]; ++i)
                {
                    loadedValues[i] = loadedValues[i].Trim(charSeparators);  // Remove empty rows
                    // Fields are split without trimming; only the mastery fields are trimmed
                    // before parsing.
                    string[] valueProps = loadedValues[i].Split(",".ToCharArray());

                    if (valueProps.Length > Prop_Scene)
                    {
                        sceneName[planet, i] = valueProps[Prop_Scene];
                    }

                    if (valueProps.Length > Prop_Image)
                    {
                        if (i == 0)
                        { // Planet image use the given on the first mission of the planet.
                            planetThumbnails[planet] = valueProps[Prop_Image];
                        }
                    }

                    if (valueProps.Length > Prop_Unlock && valueProps[Prop_Unlock].Contains("Unlocked"))
                    {
                        // Example: records 0 and 1 marked Unlocked give 2; a later record marked
                        // Unlocked overwrites this with its own i + 1.
                        numMissionsUnlocked[planet] = i + 1;
                    }

                    if (valueProps.Length > Prop_Barrier)
                    {
                        int barrierVal = 0;
                        // A field that does not parse leaves 0, so no barrier bits are set.
                        int.TryParse(valueProps[Prop_Barrier], out barrierVal);
                        barrierFlags[planet, i] = barrierVal;
                    }

                    // Only the first record of a planet sets its recommended power.
                    if (valueProps.Length > Prop_Power && i == 0)
                    {
                        int recPower = 0;
                        int.TryParse(valueProps[Prop_Power], out recPower);
                        recommendedPower[planet] = recPower;
                    }

                    if (valueProps.Length > Prop_Mastery)
                    {
                        // Mastery fields hold all thresholds first, then all points; example:
                        // trailing fields 50,80,100,200 give 4 values and 2 tiers, thresholds
                        // [50,80] and points [100,200]; an odd last value is ignored.
                        int valueCount = valueProps.Length - Prop_Mastery;
                        int tierCount = (valueCount / 2);
                        int[] valuePercent = new int[tierCount];
                        int[] valuePoints = new int[tierCount];
                        for (int prop = 0, kill = tierCount; prop < tierCount && kill < valueCount; ++prop, ++kill)
                        {
                            // Entries that fail to parse become -1, which CanMissionBeMastered
                            // treats as no tier.
                            if (!int.TryParse(valueProps[prop + Prop_Mastery].Trim(), out valuePercent[prop]))
                            {
                                valuePercent[prop] = -1;
                            }
                            if (!int.TryParse(valueProps[kill + Prop_Mastery].Trim(), out valuePoints[prop]))
                            {
                                valuePoints[prop] = -1;
                            }
                        }
                        masteryValues[planet, i] = valuePercent;
                        masteryBonuses[planet, i] = valuePoints;
                    }
                    else
                    {
                        // Records without mastery fields get empty arrays rather than null.
                        masteryValues[planet, i] = new int[0];
                        masteryBonuses[planet, i] = new int[0];
                    }
                }
            }
            // Decremented on every callback, so the owner is told when the last pending planet of
            // this mode returns, whether or not it had data.
            loadCount--;
            if (loadCount == 0)
            {
                owner.OnPlanetDataLoadComplete();
            }
        } // OnLoadComplete
    } // class PlanetData


    private PlanetData[] planetData;
    private bool initialized = false;

    
    /// <summary>
    /// True when no PlanetData has pending loads, which includes the time before any load was
    /// requested.
    /// </summary>
    public bool LoadComplete
    {
        get
        {
            if (planetData != null)
            {
                foreach (PlanetData pData in planetData)
                {
                    if (pData.loadCount > 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }

    public bool Initialized
    {
        get { return initialized; }
    }


    //
    // constructor
    //
    public PlanetDataManager()
    {
        planetData = new PlanetData[(int)PlanetGameMode.Count];
        for (int i = 0; i < planetData.Length; ++i)
        {
            planetData[i] = new PlanetData();
        }
    }

    //
    // Reset()
    //
    public void Reset()
    {
        initialized = false;
        foreach (PlanetData pData in planetData)
        {
            if (pData.loadCount > 0)
            {
                // Cancels this mode's outstanding callbacks so that late assets cannot write into
                // the tables after Reset.
                SingletonMonoBehavior<Loader>.Instance.Cancel(pData.OnLoadComplete);
                pData.loadCount = 0;
            }
            pData.Reset();
        }
    }

    //
    // LoadPlanetData()
    //
    public void LoadPlanetData()
    {
        // Skips when data is already initialized or a load is still running; call Reset first to
        // reload.
        if ((initialized || !LoadComplete))
        {
            return;
        }

        Loader.BundleDetails details = new Loader.BundleDetails();
        details.bundleType = Loader.BundleType.Data;
        for (int i = 0; i < planetData.Length; ++i)
        {
            PlanetData data = planetData[i];
            data.Init(this);
            // Load the local planet(mission) data.
            string prefix = GetGameModeShortName((PlanetGameMode)i);
            for (int planet = 1; planet <= NumPlanetMax; ++planet)
            {
                // Asset names are the lowercased prefix + "_planet" + n for modes with a short
                // name, otherwise "planet" + n, with n from 1 to 20; example: arcade_planet3.
                if (prefix.Length > 0) 
                    details.assetName = prefix.ToLower() + "_planet" + planet;
                else
                    details.assetName = "planet" + planet;
                // The 0-based planet index goes along as the callback context, which
                // OnLoadComplete casts back.
                SingletonMonoBehavior<Loader>.Instance.LoadText(details, data.OnLoadComplete, planet - 1);
                data.loadCount++;
            }
        }
    }

    public void OnPlanetDataLoadComplete()
    {
        // Each mode calls this when its own count reaches zero; Initialized becomes true, and the
        // event fires to any subscribers, only on the call made once every mode is done.
        initialized = LoadComplete;
        if (initialized && PlanetDataChangedEvent != null)
        {
            PlanetDataChangedEvent(this);
        }
    }

    //
    // GetNumPlanets()
    //
    public int GetNumPlanets(PlanetGameMode gameMode)
    {
        return planetData[(int)gameMode].numPlanets;
    }

    //
    // GetPlanetName()
    //
    public string GetPlanetName(int planetIndex, PlanetGameMode gameMode)
    {
        string prefix = GetGameModeShortName(gameMode);
        // Example: index 2 in Arcade gives Arcade_Planet_3, and a mode with no short name gives
        // Planet_3.
        return (prefix.Length > 0 ? prefix + "_" : string.Empty) + "Planet_" + (planetIndex + 1);
    }

    //
    // GetMissionName()
    //
    public string GetMissionName(int planetIndex, int missionIndex, PlanetGameMode gameMode)
    {
        string prefix = GetGameModeShortName(gameMode);
        return (prefix.Length > 0 ? prefix + "_" : string.Empty) + "Planet_" + (planetIndex + 1) + "_Mission_" + (missionIndex + 1);
    }

    //
    // GetGameModeShortName()
    //
    public string GetGameModeShortName(PlanetGameMode gameMode)
    {
        // Every other mode, Campaign included, has no short name, which drops the prefix wherever
        // it is used.
        switch (gameMode)
        {
            case PlanetGameMode.Arcade: return "Arcade";
            case PlanetGameMode.Tournament: return "Tournament";
        }
        return string.Empty;
    }

    //
    // GetMissionFileName()
    //
    public string GetMissionFileName(int planetIndex, int missionIndex, PlanetGameMode gameMode)
    {
        string prefix = GetGameModeShortName(gameMode);
        // Example: planet 0, mission 1 in Tournament gives Tournament_planet1_mission2; here the
        // prefix keeps its capital letter.
        return (prefix.Length > 0 ? prefix + "_planet" : "planet") + (planetIndex + 1) + "_mission" + (missionIndex + 1);
    }

    //
    // GetMissionPoolFileName()
    //
    public string GetMissionPoolFileName(int planetIndex, int missionIndex, PlanetGameMode gameMode)
    {
        string prefix = GetGameModeShortName(gameMode);
        // Example: planet 1, mission 0 in Arcade gives pools_Arcade_planet2_m1.
        return (prefix.Length > 0 ? "pools_" + prefix + "_planet" : "pools_planet") + (planetIndex + 1) + "_m" + (missionIndex + 1);
    }

    //
    // GetMissionLootFileName()
    //
    public string GetMissionLootFileName(int planetIndex, int missionIndex, int revolutionIndex, PlanetGameMode gameMode)
    {
        string prefix = GetGameModeShortName(gameMode);
        string missionstr = (prefix.Length > 0 ? prefix + "_p" : "p") + (planetIndex + 1);
        // Example: planet 1, mission 0, revolution 2 with no short name gives loot_p2_m1_r3.
        string fileName = "loot_" + missionstr + "_m" + (missionIndex + 1) + "_r" + (revolutionIndex + 1);

        return fileName;
    }

    //
    // GetPlanetIconName()
    //
    public string GetPlanetIconName(int planetIndex, PlanetGameMode gameMode)
    {
        return planetData[(int)gameMode].planetThumbnails[planetIndex];
    }

    //
    // GetNumMissions()
    //
    public int GetNumMissions(int planetIndex, PlanetGameMode gameMode)
    {
        // Returns 0 before loading or after Reset, when the table is null.
        return (planetData[(int)gameMode].numMissions != null) ? planetData[(int)gameMode].numMissions[planetIndex] : 0;
    }

    //
    // GetSceneName()
    //
    public string GetSceneName(int planetIndex, int missionIndex, PlanetGameMode gameMode)
    {
        string sceneNameStr = null;
        // Returns null when the table is not loaded, an index is out of range, or no record set a
        // scene.
        if (planetData[(int)gameMode].sceneName != null &&
            planetIndex >= 0 && planetIndex < planetData[(int)gameMode].sceneName.GetLength(0) && 
            missionIndex >= 0 && missionIndex < planetData[(int)gameMode].sceneName.GetLength(0))
        {
            sceneNameStr = planetData[(int)gameMode].sceneName[planetIndex, missionIndex];
        }
        return sceneNameStr;
    }

    //
    // GetNumMissionsUnlocked()
    //
    public int GetNumMissionsUnlocked(int planetIndex, PlanetGameMode gameMode)
    {
        return (planetData[(int)gameMode].numMissionsUnlocked != null) ? planetData[(int)gameMode].numMissionsUnlocked[planetIndex] : 0;
    }

    //
    // IsMissionUnlocked()
    //
    public bool IsMissionUnlocked(int planetIndex, int missionIndex, PlanetGameMode gameMode)
    {
        // Mission indices below the unlocked count are open; example: a count of 3 opens indices 0
        // to 2, and a count of 0 opens none.
        return (planetData[(int)gameMode].numMissionsUnlocked != null && (planetData[(int)gameMode].numMissionsUnlocked[planetIndex] - 1) >= missionIndex);        
    }

    //
    // GetMissionMasteryValue()
    //
    public int GetMissionMasteryValue(int planetIndex, int missionIndex, PlanetGameMode gameMode, int tier)
    {
        int[] masteryTiers = planetData[(int)gameMode].masteryValues[planetIndex, missionIndex];
        // Returns -1 when the tier lies beyond the mission's parsed tiers, and also for entries
        // that failed to parse.
        return (masteryTiers != null && tier < masteryTiers.Length) ? masteryTiers[tier] : -1;
    }

    //
    // GetMissionMasteryBonus()
    //
    public int GetMissionMasteryBonus(int planetIndex, int missionIndex, PlanetGameMode gameMode, int tier)
    {
        int[] masteryTiers = planetData[(int)gameMode].masteryBonuses[planetIndex, missionIndex];
        return (masteryTiers != null && tier < masteryTiers.Length) ? masteryTiers[tier] : -1;
    }

    //
    // GetNumMissionMasteryTiers()
    //
    public int GetNumMissionMasteryTiers(int planetIndex, int missionIndex, PlanetGameMode gameMode)
    {
        int[] masteryTiers = planetData[(int)gameMode].masteryValues[planetIndex, missionIndex];
        return (masteryTiers != null) ? masteryTiers.Length : 0;
    }

    //
    // CanMissionBeMastered()
    //
    public bool CanMissionBeMastered(int planetIndex, int missionIndex, PlanetGameMode gameMode)
    {
        int[] masteryTiers = planetData[(int)gameMode].masteryValues[planetIndex, missionIndex];
        // True when any tier parsed to a number; an empty tier array gives false.
        for (int i = 0; i < masteryTiers.Length; ++i)
        {
            if (masteryTiers[i] != -1)
            {
                return true;
            }
        }
        return false;
    }

    //
    // GetLowestMasteryTierForValue()
    //
    public int GetLowestMasteryTierForValue(int planetIndex, int missionIndex, PlanetGameMode gameMode, float masteryValue)
    {
        int numTiers = GetNumMissionMasteryTiers(planetIndex, missionIndex, gameMode);
        int correctTier = -1;
        // Scans from the top tier down and keeps the last hit, so it returns the lowest tier whose
        // threshold is at least the value (the +1 makes the test inclusive for whole numbers);
        // example: thresholds [50,80,100] with value 60 give 1, and a value above every threshold
        // gives -1.
        for (int i = numTiers - 1; i > -1; --i)
        {
            float tierValue = GetMissionMasteryValue(planetIndex, missionIndex, gameMode, i) + 1;
            if (masteryValue < tierValue)
            {
                correctTier = i;
            }
        }
        return correctTier;
    }

    //
    // GetHighestMasteryTierForValue()
    //
    public int GetHighestMasteryTierForValue(int planetIndex, int missionIndex, PlanetGameMode gameMode, float masteryValue)
    {
        int numTiers = GetNumMissionMasteryTiers(planetIndex, missionIndex, gameMode);
        int correctTier = -1;
        // Uses the same downward scan with a strict greater-than test, so it returns the lowest
        // tier whose threshold is below the value; example: thresholds [50,80,100] with value 90
        // give 0, and a value of 50 or less gives -1.
        for (int i = numTiers - 1; i > -1; --i)
        {
            float tierValue = GetMissionMasteryValue(planetIndex, missionIndex, gameMode, i);
            if (masteryValue > tierValue)
            {
                correctTier = i;
            }
        }
        return correctTier;
    }

    //
    // IsBarrierColorPresent()
    //
    public bool IsBarrierColorPresent(ShieldRingLayerType shieldColor, int planetIndex, int missionIndex, PlanetGameMode gameMode)
    {
        int colorFlag = planetData[(int)gameMode].barrierFlags[planetIndex, missionIndex];
        // Tests the bit at the shield color's enum value; example: flags 5 have bits 0 and 2 set,
        // so the colors with values 0 and 2 are present.
        return ((colorFlag & (1 << (int)shieldColor)) == 0) ? false : true;
    }

    //
    // GetRecommendedPower()
    //
    public int GetRecommendedPower(int planetIndex, PlanetGameMode gameMode)
    {
        // Set only from each planet's first record; it stays 0 when that field was absent or
        // failed to parse.
        return planetData[(int)gameMode].recommendedPower[planetIndex];
    }
} // PlanetDataManager
