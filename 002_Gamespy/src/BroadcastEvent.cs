using UnityEngine;


/// <summary>
/// Broadcast an entity event to entities on the given layers
/// </summary>
[AddComponentMenu("Scripts/Utility/BroadcastEvent")]
public class BroadcastEvent : StateBehavior
{
	//-----------------------------------------------------------------
	// Member Data
	//-----------------------------------------------------------------
	/// <summary>
	/// name/key of the entity event to send
	/// </summary>
	public string eventToBroadcast;
	
	/// <summary>
	/// mask representing the layers we want to broadcast the event to
	/// </summary>
	public LayerMask entityMask;

	//-----------------------------------------------------------------
	// Unity Mono
	//-----------------------------------------------------------------
	
	void Update()
	{
		// broadcast the event on update since we should have all entities created by now
		if (SingletonClass<EntityManager>.Instance != null)
		{
			// The event key is the string's GetHashCode, so receivers must hash the same name the
			// same way.
			SingletonClass<EntityManager>.Instance.BroadcastEvent(eventToBroadcast.GetHashCode(), entityMask);
		}

		// only call this once
		enabled = false;
	}
}
