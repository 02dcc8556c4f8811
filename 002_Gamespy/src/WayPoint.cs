/*
 * Marks a path point that is registered with the EntityManager only while enabled and drawn in the
 * editor as a yellow sphere with a black outline. Its Health of 1 or 0 makes it read as living or
 * not.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Environment/WayPoint")]
public class WayPoint : Entity
{
	public bool appearAsLiving = false;
	
	public override float Health
	{
	    get { return appearAsLiving ? 1.0f : 0.0f; }
		set {}
	}
	
	void OnEnable()
	{
		SingletonClass<EntityManager>.Instance.Entities.AddComponent(this);
	}
	
	void OnDisable()
	{
		SingletonClass<EntityManager>.Instance.Entities.RemoveComponent(this);
	}
	
	void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		
		Gizmos.DrawSphere(transform.position, 0.3f);
		
		Gizmos.color = Color.black;
		
		Gizmos.DrawWireSphere (transform.position, 0.3f);
	}
}
