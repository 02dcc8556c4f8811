using UnityEngine;

/// <summary>
/// The payload of a pickup that gives the player currency, XP or an item. What the local player
/// collects is kept with the mission progress and handed out at the wrap-up.
/// </summary>
[AddComponentMenu("Scripts/Environment/Collectable")]
public class Collectable : MonoBehaviour
{
	public ValueType valueType;
	/// <summary>
	/// The item given, for the Item value type.
	/// </summary>
	public string itemId = string.Empty;
	public int quantity = 1;

	/// <summary>
	/// Only the local player's collecting counts, directly or driving a vehicle; other players
	/// keep their own.
	/// </summary>
	public void OnCollect(Actor actor)
	{
		Vehicle vehicle = actor as Vehicle;
		Actor collector = (vehicle != null) ? vehicle.Operator : actor;
		if (collector == null || !collector.IsPlayer)
		{
			return;
		}

		CollectableItem item = new CollectableItem();
		item.valueType = valueType;
		item.itemId = itemId;
		item.hiddenItemId = itemId;
		item.quantity = quantity;
		GameApp.Instance.ProfileManager.PlayerProfile.MissionProgress.CacheItem(item);
	}
}
