using System;

/// <summary>
/// One random pick of a bundle: a weighted main category, then, among the items of that category,
/// a weighted secondary category (such as a rarity) that narrows the items drawn from.
/// </summary>
[Serializable]
public class RandomBundleItem
{
	[Serializable]
	public class PotentialCategory
	{
		public string category;
		public float weight;
	}

	[Serializable]
	public class PrimaryCategory
	{
		public PotentialCategory mainCategory;
		public PotentialCategory[] secondaryCategories;

		/// <summary>
		/// Only items unlocked at the player's level are drawn.
		/// </summary>
		public bool lockByLevel;
	}

	public PrimaryCategory[] primaryCategories;
}
