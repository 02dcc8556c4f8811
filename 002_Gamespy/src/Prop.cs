/*
 * Base prop entity that subscribes to its collider's collision event on Awake and tells any
 * colliding bullet to impact. Without a SimpleColliderBehavior the component disables itself.
 */
using UnityEngine;
using System;

[AddComponentMenu("Scripts/Environment/Prop")]
public class Prop : Entity {

	//-------------------------------------------------------------------------
	// Awake
	//-------------------------------------------------------------------------
	void Awake() {

		SimpleColliderBehavior aColBehavior = GetComponent<SimpleColliderBehavior>();

		if (aColBehavior == null) {
			enabled = false;
		} else {
			aColBehavior.CollisionEvent += new SimpleColliderBehavior.OnCollision(this.OnSimpleCollision);
		}
	}

	//-------------------------------------------------------------------------
	// OnSimpleCollision
	//-------------------------------------------------------------------------
	public virtual void OnSimpleCollision(SimpleCollision.CollisionInfo info) {
		GameObject obj = info.gameObject;

		// Only bullets react here; InteractiveProp overrides this method to apply damage before
		// the impact.
		Bullet aTmpBullet = obj.GetComponent<Bullet>();
		if(aTmpBullet)
			aTmpBullet.OnImpact();
	}
}
