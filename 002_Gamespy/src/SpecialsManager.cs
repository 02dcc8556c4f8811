using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The black market's specials: a set drawn from the specials list, sold at their special price
/// and order until the set runs out and another is drawn; and the beginners pack, on offer for a
/// while from a new profile's start until bought. The state is kept in the player data.
/// </summary>
[AddComponentMenu("Scripts/ItemData/SpecialsManager")]
public class SpecialsManager : MonoBehaviour
{
	[Serializable]
	public class Special
	{
		public string itemId;

		/// <summary>
		/// The price while on special; a zero price keeps the item's own.
		/// </summary>
		public GameCurrency price;
		public int order;

		/// <summary>
		/// The first featured special of a set is shown big in the menus.
		/// </summary>
		public bool featured;
	}

	public Special[] specials;

	/// <summary>
	/// How many specials a set holds; 0 or more than the list puts the whole list on special.
	/// </summary>
	public int specialsCount;
	public int specialsDurationSeconds = 86400;
	public int beginnersPackDurationSeconds;

	public bool beginnersPackViewed;

	private List<string> currentItems = new List<string>();
	private string featuredItem;
	private long specialsEndTime;
	private long beginnersPackStartTime;
	private bool beginnersPackAwarded;

	static readonly string ATTR_SPECIALS_END_TIME			= "SpecialsEndTime";
	static readonly string ATTR_SPECIAL_ITEM_COUNT			= "SpecialItemCount";
	static readonly string ATTR_SPECIAL_ITEM				= "SpecialItem";
	static readonly string ATTR_SPECIAL_FEATURED_ITEM		= "SpecialFeaturedItem";
	static readonly string ATTR_BEGINNERS_PACK_START_TIME	= "BeginnersPackStartTime";
	static readonly string ATTR_BEGINNERS_PACK_AWARDED		= "BeginnersPackAwarded";
	static readonly string ATTR_BEGINNERS_PACK_VIEWED		= "BeginnersPackViewed";

	public List<string> CurrentItems
	{
		get { return currentItems; }
	}

	/// <summary>
	/// The item id of the featured special, or null.
	/// </summary>
	public string FeaturedItem
	{
		get { return featuredItem; }
	}

	public bool SpecialsAvailable
	{
		get { return currentItems.Count > 0 && TimeRemaining() > 0; }
	}

	public bool beginnersPackAvailable
	{
		get { return !beginnersPackAwarded && GetBeginnersPackRemainingSec() > 0; }
	}

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Seconds left of the current set.
	/// </summary>
	public int TimeRemaining()
	{
		return (int)Math.Max(0, specialsEndTime - Now());
	}

	public string GetTimeRemaining()
	{
		return GetTimeString(TimeRemaining());
	}

	/// <summary>
	/// "hh:mm:ss", e.g. 3725 gives "01:02:05".
	/// </summary>
	public string GetTimeString(int seconds)
	{
		seconds = Mathf.Max(0, seconds);
		return string.Format("{0:00}:{1:00}:{2:00}", seconds / 3600, (seconds / 60) % 60, seconds % 60);
	}

	public int GetBeginnersPackRemainingSec()
	{
		return (int)Math.Max(0, beginnersPackStartTime + beginnersPackDurationSeconds - Now());
	}

	public void AwardBeginnersPack()
	{
		beginnersPackAwarded = true;
	}

	/// <summary>
	/// Keeps a set that is still running; otherwise draws a new one and starts its time. The set's
	/// prices and order are then laid over the items.
	/// </summary>
	public void InitSpecialItems()
	{
		if (!SpecialsAvailable)
		{
			currentItems.Clear();
			featuredItem = null;

			List<Special> pool = new List<Special>();
			if (specials != null)
			{
				foreach (Special special in specials)
				{
					if (special != null && !string.IsNullOrEmpty(special.itemId))
					{
						pool.Add(special);
					}
				}
			}

			int count = (specialsCount <= 0 || specialsCount > pool.Count) ? pool.Count : specialsCount;
			for (int i = 0; i < count; ++i)
			{
				int pick = UnityEngine.Random.Range(0, pool.Count);
				Special special = pool[pick];
				pool.RemoveAt(pick);

				currentItems.Add(special.itemId);
				if (featuredItem == null && special.featured)
				{
					featuredItem = special.itemId;
				}
			}

			specialsEndTime = Now() + specialsDurationSeconds;
		}

		ApplyOverrides();
	}

	/// <summary>
	/// Clears every special's price and order from its item, lays the current set's over theirs,
	/// then lets the catalogue re-sort.
	/// </summary>
	public void ApplyOverrides()
	{
		ItemDataManager itemDataManager = GameApp.Instance != null ? GameApp.Instance.ItemDataManager : null;
		if (itemDataManager == null || specials == null)
		{
			return;
		}

		foreach (Special special in specials)
		{
			ItemData item = special != null ? itemDataManager.GetItem(special.itemId) : null;
			if (item != null)
			{
				item.ResetOverride();
			}
		}

		foreach (Special special in specials)
		{
			ItemData item = special != null ? itemDataManager.GetItem(special.itemId) : null;
			if (item != null && currentItems.Contains(special.itemId))
			{
				bool hasPrice = special.price != null && (special.price.Soft > 0 || special.price.Hard > 0);
				item.SetOverride(hasPrice ? new GameCurrency(special.price.Soft, special.price.Hard) : null, special.order);
			}
		}

		itemDataManager.OnOverridesApplied();
	}

	/// <summary>
	/// A new profile: no set drawn, and the beginners pack on offer from now.
	/// </summary>
	public void Reset()
	{
		currentItems.Clear();
		featuredItem = null;
		specialsEndTime = 0;
		beginnersPackStartTime = Now();
		beginnersPackAwarded = false;
		beginnersPackViewed = false;
		ApplyOverrides();
	}

	public WELBELIXAttribute.ErrorCode LoadProfile(WELBELIXUser user)
	{
		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;
		string collection = GServeUtil.COLLECTION_PLAYER_DATA;

		specialsEndTime = GServeUtil.GetIntegerAttributeValue(user, ATTR_SPECIALS_END_TIME, collection, 0, ref error);
		int count = (int)GServeUtil.GetIntegerAttributeValue(user, ATTR_SPECIAL_ITEM_COUNT, collection, 0, ref error);
		currentItems.Clear();
		for (int i = 0; error == WELBELIXAttribute.ErrorCode.None && i < count; ++i)
		{
			currentItems.Add(GServeUtil.GetStringAttributeValue(user, ATTR_SPECIAL_ITEM + "_" + i, collection, string.Empty, ref error));
		}
		featuredItem = GServeUtil.GetStringAttributeValue(user, ATTR_SPECIAL_FEATURED_ITEM, collection, string.Empty, ref error);
		if (featuredItem == string.Empty)
		{
			featuredItem = null;
		}

		// A profile saved before the beginners pack existed starts its offer now.
		beginnersPackStartTime = GServeUtil.GetIntegerAttributeValue(user, ATTR_BEGINNERS_PACK_START_TIME, collection, 0, ref error);
		if (beginnersPackStartTime == 0)
		{
			beginnersPackStartTime = Now();
		}
		beginnersPackAwarded = GServeUtil.GetBoolAttributeValue(user, ATTR_BEGINNERS_PACK_AWARDED, collection, false, ref error);
		beginnersPackViewed = GServeUtil.GetBoolAttributeValue(user, ATTR_BEGINNERS_PACK_VIEWED, collection, false, ref error);

		ApplyOverrides();
		return error;
	}

	public WELBELIXAttribute.ErrorCode SaveProfile(WELBELIXUser user)
	{
		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;
		string collection = GServeUtil.COLLECTION_PLAYER_DATA;

		GServeUtil.SetIntegerAttributeValue(user, ATTR_SPECIALS_END_TIME, specialsEndTime, collection, ref error);
		GServeUtil.SetIntegerAttributeValue(user, ATTR_SPECIAL_ITEM_COUNT, currentItems.Count, collection, ref error);
		for (int i = 0; error == WELBELIXAttribute.ErrorCode.None && i < currentItems.Count; ++i)
		{
			GServeUtil.SetStringAttributeValue(user, ATTR_SPECIAL_ITEM + "_" + i, currentItems[i], collection, ref error);
		}
		GServeUtil.SetStringAttributeValue(user, ATTR_SPECIAL_FEATURED_ITEM, featuredItem != null ? featuredItem : string.Empty, collection, ref error);

		GServeUtil.SetIntegerAttributeValue(user, ATTR_BEGINNERS_PACK_START_TIME, beginnersPackStartTime, collection, ref error);
		GServeUtil.SetBoolAttributeValue(user, ATTR_BEGINNERS_PACK_AWARDED, beginnersPackAwarded, collection, ref error);
		GServeUtil.SetBoolAttributeValue(user, ATTR_BEGINNERS_PACK_VIEWED, beginnersPackViewed, collection, ref error);
		return error;
	}

	private static long Now()
	{
		return GServeUtil.GetNetworkCurrentTimeSeconds();
	}
}
