using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The mission's loot: pickups chosen from its loot tables by table, tier, rarity and group. It
/// keeps the pickups lying uncollected and saves them with the mission progress, so a resumed
/// mission puts them back.
/// </summary>
[AddComponentMenu("Scripts/Environment/LootManager")]
public class LootManager : SingletonMonoBehavior<LootManager>
{
	[System.Serializable]
	public class LootRarity
	{
		/// <summary>
		/// One pickup for each group.
		/// </summary>
		public Pickup[] groups = new Pickup[0];
	}

	[System.Serializable]
	public class LootTier
	{
		public LootRarity[] rarities = new LootRarity[0];
	}

	[System.Serializable]
	public class LootTable
	{
		public LootTier[] tiers = new LootTier[0];
	}

	/// <summary>
	/// A pickup out in the mission, with the indexes it was made from.
	/// </summary>
	protected class SpawnedLoot
	{
		public Pickup pickup;
		public int lootIndex;
		public int tierIndex;
		public int rarityIndex;
		public int groupIndex;
	}

	private static readonly string ATTR_LOOT_COUNT = "LootCount";
	private static readonly string ATTR_LOOT = "Loot";
	private static readonly string ATTR_LOOT_POSITION = "LootPosition";

	public LootTable[] lootTables = new LootTable[0];

	protected List<SpawnedLoot> spawnedLoot = new List<SpawnedLoot>();

	/// <summary>
	/// Makes the pickup of that table, tier, rarity and group at location. Returns null when no
	/// such pickup is set.
	/// </summary>
	public Pickup SpawnPickup(int lootIndex, int tierIndex, int rarityIndex, int groupIndex, Vector3 location)
	{
		Pickup template = GetTemplate(lootIndex, tierIndex, rarityIndex, groupIndex);
		if (template == null)
		{
			return null;
		}

		GameObject pickupObject = SingletonMonoBehavior<Loader>.Instance.InstantiateObject(template.gameObject) as GameObject;
		Pickup pickup = pickupObject.GetComponent<Pickup>();
		pickup.SpawnEntity(location, Vector3.forward);

		SpawnedLoot loot = new SpawnedLoot();
		loot.pickup = pickup;
		loot.lootIndex = lootIndex;
		loot.tierIndex = tierIndex;
		loot.rarityIndex = rarityIndex;
		loot.groupIndex = groupIndex;
		spawnedLoot.Add(loot);
		pickup.RemovedEvent += OnLootRemoved;

		return pickup;
	}

	public WELBELIXAttribute.ErrorCode SaveMissionProgress(WELBELIXUser user)
	{
		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

		spawnedLoot.RemoveAll(loot => loot.pickup == null);
		GServeUtil.SetIntegerAttributeValue(user, ATTR_LOOT_COUNT, spawnedLoot.Count, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error);
		for (int i = 0; error == WELBELIXAttribute.ErrorCode.None && i < spawnedLoot.Count; ++i)
		{
			SpawnedLoot loot = spawnedLoot[i];
			// The four indexes are kept as one string, "table,tier,rarity,group".
			string indexes = loot.lootIndex + "," + loot.tierIndex + "," + loot.rarityIndex + "," + loot.groupIndex;
			GServeUtil.SetStringAttributeValue(user, ATTR_LOOT + i, indexes, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error);
			GServeUtil.SetVector3AttributeValue(user, ATTR_LOOT_POSITION + i, loot.pickup.transform.position, GServeUtil.COLLECTION_MISSION_PROGRESS, ref error);
		}

		return error;
	}

	/// <summary>
	/// Puts back the pickups of the saved mission; an entry that no longer names a pickup is
	/// skipped.
	/// </summary>
	public WELBELIXAttribute.ErrorCode LoadMissionProgress(WELBELIXUser user)
	{
		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;

		long count = GServeUtil.GetIntegerAttributeValue(user, ATTR_LOOT_COUNT, GServeUtil.COLLECTION_MISSION_PROGRESS, 0, ref error);
		for (int i = 0; error == WELBELIXAttribute.ErrorCode.None && i < count; ++i)
		{
			string indexes = GServeUtil.GetStringAttributeValue(user, ATTR_LOOT + i, GServeUtil.COLLECTION_MISSION_PROGRESS, string.Empty, ref error);
			Vector3 position = GServeUtil.GetVector3AttributeValue(user, ATTR_LOOT_POSITION + i, GServeUtil.COLLECTION_MISSION_PROGRESS, Vector3.zero, ref error);
			string[] parts = indexes.Split(',');
			int lootIndex, tierIndex, rarityIndex, groupIndex;
			if (error == WELBELIXAttribute.ErrorCode.None && parts.Length == 4 &&
				int.TryParse(parts[0], out lootIndex) && int.TryParse(parts[1], out tierIndex) &&
				int.TryParse(parts[2], out rarityIndex) && int.TryParse(parts[3], out groupIndex))
			{
				SpawnPickup(lootIndex, tierIndex, rarityIndex, groupIndex, position);
			}
		}

		return error;
	}

	private Pickup GetTemplate(int lootIndex, int tierIndex, int rarityIndex, int groupIndex)
	{
		if (lootIndex < 0 || lootIndex >= lootTables.Length)
		{
			return null;
		}
		LootTier[] tiers = lootTables[lootIndex].tiers;
		if (tierIndex < 0 || tierIndex >= tiers.Length)
		{
			return null;
		}
		LootRarity[] rarities = tiers[tierIndex].rarities;
		if (rarityIndex < 0 || rarityIndex >= rarities.Length)
		{
			return null;
		}
		Pickup[] groups = rarities[rarityIndex].groups;
		return (groupIndex >= 0 && groupIndex < groups.Length) ? groups[groupIndex] : null;
	}

	private void OnLootRemoved(GameObject entityOwner)
	{
		spawnedLoot.RemoveAll(loot => loot.pickup == null || loot.pickup.gameObject == entityOwner);
	}
}
