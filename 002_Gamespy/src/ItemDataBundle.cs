using System;
using UnityEngine;

/// <summary>
/// A crate or pack: buying it gives one item from each random category, random pick and random
/// table, then the fixed foundItems (drawn by ProfileManager.GetBundleItems).
/// </summary>
[AddComponentMenu("Scripts/ItemData/ItemDataBundle")]
public class ItemDataBundle : ItemData
{
	/// <summary>
	/// A weighted list of items, one drawn.
	/// </summary>
	[Serializable]
	public class RandomItemTable
	{
		public RandomItemTableEntry[] items;

		/// <summary>
		/// Items above the player's level are left out of the draw.
		/// </summary>
		public bool lockByLevel;
	}

	[Serializable]
	public class RandomItemTableEntry
	{
		public string itemId;
		public float weight;
	}

	/// <summary>
	/// Categories that each give one item drawn evenly from the category.
	/// </summary>
	public string[] randomItemCategories;
	public RandomBundleItem[] randomItems;
	public RandomItemTable[] randomItemTables;
	public BundleItem[] foundItems;

	/// <summary>
	/// What the crate may hold, for its info panel: an icon and a localisation key an entry.
	/// </summary>
	public string[] entryIconNames;
	public string[] entryDescriptions;
}
