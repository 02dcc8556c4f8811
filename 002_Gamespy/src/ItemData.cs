using System;
using UnityEngine;

/// <summary>
/// One catalogue entry (gun, armour piece, attachment, crate, collectable, IAP...), a component on
/// an item prefab listed by the ItemDataManager. Prices, stats and categories are set in the
/// inspector; the specials can lay a price and an order over them until ResetOverride.
/// </summary>
[AddComponentMenu("Scripts/ItemData/ItemData")]
public class ItemData : MonoBehaviour
{
	/// <summary>
	/// The values of one stat, one entry a level; level 0 is the item as bought.
	/// </summary>
	[Serializable]
	public class LevelData
	{
		public string fieldName;
		public float[] fieldValue;
	}

	public string itemId;
	public string itemName;
	public string localizedDescription;
	public string itemIconName;
	public string badgeStringId;

	/// <summary>
	/// The first category is the kind of item (GUNS, ARMOR, ATTACHMENTS, COLLECTABLES, IAPS...),
	/// the second its type; the others are tags such as rarity or colour.
	/// </summary>
	public string[] categories;

	/// <summary>
	/// Items loaded from a bundle are only taken into the catalogue with this set.
	/// </summary>
	public bool includeInDataManager = true;
	public int order;
	public int unlockLevel;
	public string mainStat;

	/// <summary>
	/// The export id of the CollectionData this item belongs to; empty for none.
	/// </summary>
	public string collectionExportId;

	public GameCurrency buyPrice;
	public GameCurrency sellPrice;

	/// <summary>
	/// The sell price at each level; levels past the end sell for sellPrice.
	/// </summary>
	public GameCurrency[] levelSellPrices;

	/// <summary>
	/// The price of reaching each level; entry 0 is unused.
	/// </summary>
	public GameCurrency[] upgradePrices;
	public GameCurrency barrierPrice;

	public LevelData[] levelData;

	public Loader.BundleDetails itemDetails;
	public Loader.BundleDetails iconBundleDetails;
	public Loader.BundleDetails bigIconBundleDetails;

	[NonSerialized]
	private int collectionId;
	[NonSerialized]
	private GameCurrency priceOverride;
	[NonSerialized]
	private bool orderOverridden;
	[NonSerialized]
	private int orderOverride;

	/// <summary>
	/// The price to pay: the override while one is set, the inspector price otherwise.
	/// </summary>
	public GameCurrency BuyPrice
	{
		get { return priceOverride != null ? priceOverride : buyPrice; }
		set { buyPrice = value; }
	}

	public int Order
	{
		get { return orderOverridden ? orderOverride : order; }
	}

	public int UnlockLevel
	{
		get { return unlockLevel; }
	}

	public string MainStat
	{
		get { return mainStat; }
	}

	public string BadgeStringId
	{
		get { return badgeStringId; }
	}

	/// <summary>
	/// Hashed from collectionExportId as CollectionData does, so both sides give the same id; 0 for
	/// no collection.
	/// </summary>
	public int CollectionId
	{
		get
		{
			if (collectionId == 0 && !string.IsNullOrEmpty(collectionExportId))
			{
				collectionId = collectionExportId.GetHashCode();
			}
			return collectionId;
		}
	}

	public bool RelatesToCategory(string categoryId)
	{
		if (categories == null)
		{
			return false;
		}

		for (int i = 0; i < categories.Length; i++)
		{
			if (categories[i] == categoryId)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The stat's value at the level, clamped to the last level given; 0 when the item has no such
	/// stat.
	/// </summary>
	public float GetStatValue(string statName, int level = 0)
	{
		LevelData data = FindLevelData(statName);
		if (data == null || data.fieldValue == null || data.fieldValue.Length == 0)
		{
			return 0f;
		}
		return data.fieldValue[Math.Max(0, Math.Min(level, data.fieldValue.Length - 1))];
	}

	public int GetLevelsCount(string statName)
	{
		LevelData data = FindLevelData(statName);
		return (data != null && data.fieldValue != null) ? data.fieldValue.Length : 0;
	}

	/// <summary>
	/// The price of going from level-1 to level; a copy, free when no price is given.
	/// </summary>
	public GameCurrency GetUpgradePrice(int level)
	{
		if (upgradePrices != null && level >= 0 && level < upgradePrices.Length && upgradePrices[level] != null)
		{
			return Copy(upgradePrices[level]);
		}
		return new GameCurrency();
	}

	/// <summary>
	/// A copy, so callers may change it.
	/// </summary>
	public GameCurrency GetSellPrice(int level)
	{
		if (levelSellPrices != null && level >= 0 && level < levelSellPrices.Length && levelSellPrices[level] != null)
		{
			return Copy(levelSellPrices[level]);
		}
		return Copy(sellPrice);
	}

	/// <summary>
	/// The price of a shield colour change; a copy, so callers may change it.
	/// </summary>
	public GameCurrency GetBarrierPrice()
	{
		return Copy(barrierPrice);
	}

	/// <summary>
	/// Lays a price (null keeps the inspector price) and an order over the item until ResetOverride.
	/// </summary>
	public void SetOverride(GameCurrency price, int newOrder)
	{
		priceOverride = price;
		orderOverridden = true;
		orderOverride = newOrder;
	}

	public void ResetOverride()
	{
		priceOverride = null;
		orderOverridden = false;
		orderOverride = 0;
	}

	private LevelData FindLevelData(string statName)
	{
		if (levelData == null)
		{
			return null;
		}

		for (int i = 0; i < levelData.Length; i++)
		{
			if (levelData[i] != null && levelData[i].fieldName == statName)
			{
				return levelData[i];
			}
		}
		return null;
	}

	private static GameCurrency Copy(GameCurrency price)
	{
		return price != null ? new GameCurrency(price.soft, price.hard) : new GameCurrency();
	}
}
