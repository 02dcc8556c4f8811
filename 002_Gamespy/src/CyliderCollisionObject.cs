using System;
using UnityEngine;

/// <summary>
/// Cylider simple collision object.
/// </summary>
[Serializable]
public class CyliderCollisionObject : SphereCollisionObject
{
	public float height;
	
	protected float heightScaled;
	
	public CyliderCollisionObject(){}

	/// <summary>
	/// Gets the scaled height.
	/// </summary>
	/// <value>The scaled height.</value>
	public float Height
	{
		get
		{
			return heightScaled;
		}
	}
	
	/// <summary>
	/// Gets the radius scaled by the parent's transform.localScale. Will 
	/// use the owner's trasform.localScale parent reference is null.
	/// </summary>
	/// <returns>The scaled radius.</returns>
	/// <param name="owner">Owner.</param>
	public override float GetRadius(GameObject owner)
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
		
		// Only x and z scale the radius; y scale goes to the height instead.
		return radius * ((scale.x+scale.z)/2.0f);
	}

	/// <summary>
	/// Gets the scaled height by the parent's transform.localScale. Will 
	/// use the owner's trasform.localScale parent reference is null.
	/// </summary>
	/// <returns>The height.</returns>
	/// <param name="owner">Owner.</param>
	public float GetHeight(GameObject owner)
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
		
		// Height 2 with scale.y 0.5 gives a scaled height of 1.
		return height * scale.y;
	}
	
	public override void Update (GameObject owner)
	{
		base.Update (owner);
		heightScaled = GetHeight(owner);
	}
}
