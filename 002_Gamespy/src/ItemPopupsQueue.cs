/*
 * Keeps running totals of rewards that have been registered but not yet dismissed: currency, XP,
 * defense, level-ups and the DEF, SPD and HPB stats. Screens subtract these totals from profile
 * values to show the numbers from before the rewards. Every Add method has a Remove twin that
 * subtracts the same amounts, so callers must pair them with the same arguments, as LevelUpPopup
 * does between Init and ClosePressed. The component publishes itself as Instance in Awake, and
 * Clear resets all totals and the queue.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class ItemPopupsQueue : MonoBehaviour {
	/// <summary>
	/// Set in Awake to the last awakened component and null until then, which is why callers check
	/// Instance for null.
	/// </summary>
	static private ItemPopupsQueue instance;
	public static ItemPopupsQueue Instance {
		get { return instance; }
	}
	
	private Queue<ShowItem> itemsQueue = new Queue<ShowItem>();
	private GameCurrency queuedCurrency = new GameCurrency();
	private int queuedXP = 0;
	private float queuedDef = 0;
	private int queuedLevelUps = 0;
	
	public GameCurrency QueuedCurrency { get { return queuedCurrency; } }
	public int QueuedXP { get { return queuedXP; } }
	public float QueuedDef { get { return queuedDef; } }
	public int QueuedLevelUps { get { return queuedLevelUps; } }
	
	private Dictionary<string,float> queuedStats = new Dictionary<string, float>();
	
	private bool itemPopupsDisabled = false;
	private bool collectionPopupsDisabled = false;

	public PopupsQueueManager popupsManager;
	private ProfileManager profileManager;
	private bool itemActive = false;

	void Awake() {
		instance = this;
		profileManager = GameApp.Instance.ProfileManager;
		// DEF, SPD and HPB are seeded at zero because the item, collection and level-up methods
		// index them directly, and QueuedStat throws KeyNotFoundException for a missing key.
		queuedStats.Add( "DEF" ,0.0f );
		queuedStats.Add( "SPD" ,0.0f );
		queuedStats.Add( "HPB" ,0.0f );
	}
	
	public void Clear() {
		itemsQueue.Clear();
		queuedCurrency.Soft = 0;
		queuedCurrency.Hard = 0;
		queuedXP = 0;
		queuedDef = 0;
		queuedLevelUps = 0;
		// Clearing the dictionary also drops any extra stats added through AddToQueuedStats, so
		// the three fixed keys are re-seeded afterwards.
		queuedStats.Clear();
		queuedStats.Add( "DEF" ,0.0f );
		queuedStats.Add( "SPD" ,0.0f );
		queuedStats.Add( "HPB" ,0.0f );
	}
	
    public void AddToQueuedStuff(ItemData item) {
        // DEF is counted in both queuedDef and the stats table, so QueuedDef and QueuedStat("DEF")
        // both track it.
        queuedDef += item.GetStatValue("DEF");
        queuedStats["DEF"] += item.GetStatValue("DEF");
        queuedStats["SPD"] += item.GetStatValue("SPD");
        queuedStats["HPB"] += item.GetStatValue("HPB");

        // For XP and SC items, element 4 of categories holds the amount. It is parsed as a float
        // and truncated, so "12.7" adds 12, and a value that cannot be parsed adds nothing.
        if ( item.RelatesToCategory( "XP" ) && item.categories.Length > 4 ) {
            float floatValue = 0.0f;
            if ( float.TryParse( item.categories[ 4 ], out floatValue ) ) queuedXP += (int)floatValue;
        }

        if ( item.RelatesToCategory( "SC" ) && item.categories.Length > 4 ) {
            float floatValue = 0.0f;
            if ( float.TryParse( item.categories[ 4 ], out floatValue ) ) queuedCurrency.Soft += (int)floatValue;
        }
    }

    public void AddToQueuedStuff(CollectionData collection) {
        queuedDef += collection.GetStatValue("DEF");
        queuedStats["DEF"] += collection.GetStatValue("DEF");
        queuedStats["SPD"] += collection.GetStatValue("SPD");
        queuedStats["HPB"] += collection.GetStatValue("HPB");
    }

    public void RemoveFromQueuedStuff(ItemData item) {
        queuedDef -= item.GetStatValue("DEF");
        queuedStats["DEF"] -= item.GetStatValue("DEF");
        queuedStats["SPD"] -= item.GetStatValue("SPD");
        queuedStats["HPB"] -= item.GetStatValue("HPB");

        if ( item.RelatesToCategory( "XP" ) && item.categories.Length > 4 ) {
            float floatValue = 0.0f;
            if ( float.TryParse( item.categories[ 4 ], out floatValue ) ) queuedXP -= (int)floatValue;
        }

        if ( item.RelatesToCategory( "SC" ) && item.categories.Length > 4) {
            float floatValue = 0.0f;
            if ( float.TryParse( item.categories[ 4 ], out floatValue ) ) queuedCurrency.Soft -= (int)floatValue;
        }
    }

    public void RemoveFromQueuedStuff(CollectionData collection) {
        queuedDef -= collection.GetStatValue("DEF");
        queuedStats["DEF"] -= collection.GetStatValue("DEF");
        queuedStats["SPD"] -= collection.GetStatValue("SPD");
        queuedStats["HPB"] -= collection.GetStatValue("HPB");
    }
	
	/// <summary>
	/// An unknown stat is created with the given value, so a later remove can find it.
	/// </summary>
	public void AddToQueuedStats( string statName, float statValue ) {
		if( ! queuedStats.ContainsKey( statName ) ) {
			queuedStats.Add( statName, statValue );
		}
		else {
			queuedStats[ statName ] += statValue;
		}
	}
	
	/// <summary>
	/// Removing from a stat that was never added is ignored rather than creating a negative entry.
	/// </summary>
	public void RemoveFromQueuedStats( string statName, float statValue ) {
		if( queuedStats.ContainsKey( statName ) ) {
			queuedStats[ statName ] -= statValue;
		}
	}
	
	public float QueuedStat( string stat ) {
		return queuedStats[ stat ];
	}
	
	public void AddToQueuedCurrency( GameCurrency currency ) {
		queuedCurrency += currency;
	}
	
	public void RemoveFromQueuedCurrency( GameCurrency currency ) {
		queuedCurrency -= currency;
	}
	
	/// <summary>
	/// Adds the level difference and the HP gained between the two levels. For example, levels 3 to
	/// 4 with HP 100 and 110 add 1 level-up and 10 HPB. The HP part is skipped when LevelData has
	/// no instance.
	/// </summary>
	public void AddToQueuedLevelUps( int levelBefore, int levelAfter ) {
		queuedLevelUps += levelAfter - levelBefore;

		LevelData levelData = LevelData.Instance;
		if( levelData != null ) {
			float hpBefore = LevelData.Instance.GetHPForLevel( levelBefore );
			float hpAfter = LevelData.Instance.GetHPForLevel( levelAfter );
			queuedStats[ "HPB" ] += hpAfter - hpBefore;
		}
	}
	
	public void RemoveFromQueuedLevelUps( int levelBefore, int levelAfter ) {
		queuedLevelUps -= levelAfter - levelBefore;

		LevelData levelData = LevelData.Instance;
		if( levelData != null ) {
			float hpBefore = LevelData.Instance.GetHPForLevel( levelBefore );
			float hpAfter = LevelData.Instance.GetHPForLevel( levelAfter );
			queuedStats[ "HPB" ] -= hpAfter - hpBefore;
		}
	}
	
	private class ShowItem {
		public ItemData item;
		public CollectionData collection;
		public bool statBonus;
	}
}
