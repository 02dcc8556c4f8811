using UnityEngine;

/// <summary>
/// Player level table. Level indices are 0-based and every query returns a sentinel when no data
/// has loaded.
/// </summary>
public class LevelData
	:	SingletonClass< LevelData >
{
    private int countXP;
    private int[] totalXP;
    private int[] HP;
    private GameCurrency[] bonusCurrency;
    private string[] rank;

    #region Queries
    
    public int GetLevelCount()
    {
        return countXP;
    }

    public int GetHPForLevel(int level)
    {
        if (countXP>0 && level < countXP && level>=0)
        {
            return HP[level];
        }
        else
        {
            return -1;
        }
    }

    public void LoadXP()
    {
        SingletonMonoBehavior<Loader>.Instance.LoadText("xp", Loader.BundleType.Data, LoadedXP);
    }

    void LoadedXP(TextAsset fileContents, object notUsed)
    {
        if (fileContents != null && !string.IsNullOrEmpty(fileContents.text))
        {
            // The file is one comma list split into four equal blocks: thresholds, HP, rank ids,
            // bonus amounts. With 12 entries there are 3 levels, using entries 0-2, 3-5, 6-8 and
            // 9-11. Any remainder beyond a multiple of four is ignored.
            string[] entries = fileContents.text.Split(","[0]);
            countXP = entries.Length/4;
            totalXP = new int[countXP];
            HP = new int[countXP];
            bonusCurrency = new GameCurrency[countXP];
            rank = new string[countXP];
            for (int i=0; i<countXP; ++i)
            {
                int val = int.MaxValue;
                // TryParse writes 0 to val on failure, so a bad entry becomes 0, not int.MaxValue.
                if (!int.TryParse(entries[i], out val))
                {
                    //No error handling here.
                }
                totalXP[i] = val;

                int points = int.MaxValue;
                if (!int.TryParse(entries[i+countXP], out points))
                {
                    //No error handling here.
                }
                HP[i] = points;

                rank[i] = entries[i + countXP*2];

                int bonus = 0;
                if (!int.TryParse(entries[i + countXP * 3], out bonus))
                {
                    //No error handling here.
                }
                // The bonus goes into the second GameCurrency field and the first is always 0.
                bonusCurrency[i] = new GameCurrency(0, bonus);
            }
        }
    }

    /// Gets the xp to next level, return max int value if at max level (can not level any further).
    public int GetXPToNextLevel(int level, int xp)
    {
        if (countXP > 0 && level < countXP - 1)
        {
            // With thresholds {0,100,250}, level 1 and xp 180, this returns 70. The result can be
            // negative if xp already passed the next threshold.
            return (totalXP[level + 1] - xp);
        }
        else
        {
            return int.MaxValue;
        }
    }

    /// Gets the total xp required to go from the specified level to the next one (all from the start of the level).
    /// Return max value when at max level. 
    public int GetTotalLevelXP(int level)
    {
        if (countXP > 0 && level < countXP - 1)
        {
            return (totalXP[level + 1] - totalXP[level]);
        }
        else
        {
            return int.MaxValue;
        }
    }
   
    ///Returns level threshold for given level.
    public int GetLevelXP(int level)
    {
        if (countXP > 0 && level<countXP)
        {
            return totalXP[level];
        }
        else
        {
            return int.MaxValue;
        }
    }

    ///Return level for given xp, or last level if xp is above max level
    public int GetLevelForXP(int xp)
    {
        int i=0;
        // An xp equal to a threshold counts as the level before it. With {0,100,250}, xp 100 gives
        // level 0, 101 gives level 1, and anything above 250 gives level 2, the last.
        for (; i<countXP; ++i)
        {
            if (xp<=totalXP[i])
            {
                break;
            }
        }

        // Clamped so xp at or below the first threshold, or an empty table, yields level 0.
        return Mathf.Max(0, i-1);
    }

    ///Returns any bonus granted from this level. Return value of a default struct if no data is available
    public GameCurrency GetCurrencyBonus(int level)
    {
        if (countXP > 0 && level < countXP)
        {
            return bonusCurrency[level];
        }
        else
        {
            return new GameCurrency();
        }
    }

    //Returns the rank id for the given level
    public string GetRankId(int level) {
        if (countXP > 0 && level < countXP) {
            return rank[level];
        } else {
            return string.Empty;
        }
    }

    #endregion

}
