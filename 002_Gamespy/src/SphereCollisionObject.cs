using System;
using UnityEngine;

/// <summary>
/// Sphere simple collision object.
/// </summary>
[Serializable]
public class SphereCollisionObject : SimpleCollisionObject
{
	public float 		radius;

	protected float 	radiusScaled;
	
	public SphereCollisionObject(){}

	/// <summary>
	/// Gets the scaled radius.
	/// </summary>
	/// <value>The scaled radius.</value>
	public float Radius
	{
		get
		{
			return radiusScaled;
		}
	}
	
	/// <summary>
	/// Gets the radius scaled by the parent's transform.localScale. Will 
	/// use the owner's trasform.localScale parent reference is null.
	/// </summary>
	/// <returns>The scaled radius.</returns>
	/// <param name="owner">Owner.</param>
	public virtual float GetRadius(GameObject owner)
	{
		Vector3 scale;
		if (parent != null) 
		{
			scale = parent.localScale;
		}
		else
		{
			scale = owner.transform.localScale;
		}
		
		// Uses the mean of the three scale axes, so non-uniform scale gives an averaged sphere:
		// radius 1 with scale (1,2,3) gives 2.
		return radius * ((scale.x+scale.y+scale.z)/3.0f);
	}

	public override void Update (GameObject owner)
	{
		base.Update (owner);
		// Radius must be refreshed each frame after the center because the tests read the cached
		// radiusScaled.
		radiusScaled = GetRadius(owner);
	}
}
