using UnityEngine;

/// <summary>
/// Broadcast an entity event to entities on the given layers
/// </summary>
[AddComponentMenu("Scripts/Utility/BroadcastGameEvent")]
public class BroadcastGameEvent : StateBehavior
{
	
	//-----------------------------------------------------------------
	// Member Data
	//-----------------------------------------------------------------
	/// <summary>
	/// Hashed value of the event string that can be sent to entities
	/// </summary>
	public int eventTypeId;
	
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
			// eventTypeId must already be the hashed id, because it is not hashed here.
			SingletonClass<EntityManager>.Instance.BroadcastEvent(eventTypeId, entityMask);
		}
		
		// only call this once
		enabled = false;
	}
}
