using System;
using UnityEngine;

/// <summary>
/// Planar simple collision object.
/// </summary>
[Serializable]
public class PlaneCollisionObject : SimpleCollisionObject
{
	public Vector2 extent;
	public Vector3 angle;
	[HideInInspector]
	public Vector3[] cornerPoints;
	[HideInInspector]
	public Vector3 normal;
	
	protected Vector2 extentScaled;
	
	public PlaneCollisionObject(){}

	public static readonly int NumPoints = 4;

	/// <summary>
	/// Gets the scaled extent.
	/// </summary>
	/// <value>The scaled extent.</value>
	public Vector2 Extent
	{
		get
		{
			return extentScaled;
		}
		set
		{
			extentScaled = value;
		}
	}

	/// <summary>
	/// Gets the normal vector.
	/// </summary>
	/// <value>The normal to the plane.</value>
	public Vector3 Normal
	{
		get
		{
			return normal;
		}
	}

	/// <summary>
	/// Gets the minimum bound along an axis.
	/// </summary>
	/// <returns>The minimum bound along an axis.</returns>
	/// <param name="axis">Axis.</param>
	public float Min(int axis)
	{
		// Indexing a Vector2 with axis 2 throws, so only axes 0 and 1 are valid here.
		return center[axis]-extentScaled[axis]/2.0f;
	}
	
	/// <summary>
	/// Gets the maximum bound along an axis.
	/// </summary>
	/// <returns>The maximum bound along an axis.</returns>
	/// <param name="axis">Axis.</param>
	public float Max(int axis)
	{
		return center[axis]+extentScaled[axis]/2.0f;
	}
	
	/// <summary>
	/// Gets the rotation including angle offset. Factors in parenting.
	/// </summary>
	/// <returns>The rotation including angle offset.</returns>
	/// <param name="owner">Owner.</param>
	public Quaternion GetRotation(GameObject owner)
	{
		if (parent != null)
		{
			return parent.rotation * Quaternion.Euler(angle);
		}
		else
		{
			return owner.transform.rotation * Quaternion.Euler(angle);
		}
	}
	
	/// <summary>
	/// Gets the extent scaled by its parent. Factors in parenting.
	/// </summary>
	/// <returns>The extent scale by the parent's local scale.</returns>
	/// <param name="owner">Owner.</param>
	public Vector3 GetExtent(GameObject owner)
	{
		if (parent != null) 
		{
			// The Vector2 extent widens to a Vector3 with z = 0, so the scaled extent only uses x
			// and y.
			return Vector3.Scale(extent, parent.transform.localScale);
		}
		else
		{
			return Vector3.Scale(extent, owner.transform.localScale);
		}
	}

	/// <summary>
	/// Gets the normal vector using the given rotation. Factors in parenting.
	/// </summary>
	/// <returns>The normal given a rotation.</returns>
	/// <param name="owner">Owner.</param>
	public Vector3 GetNormal(GameObject owner)
	{
		Quaternion rotation = GetRotation(owner);
		
		// Uses forward, matching the normal stored by UpdatePointsAndNormal.
		return rotation * Vector3.forward;
	}

	/// <summary>
	/// Updates the corner points and normal given a rotation.
	/// </summary>
	/// <param name="rotation">Rotation.</param>
	public void UpdatePointsAndNormal(Quaternion rotation)
	{
		// Corners are laid out in the local XY plane at center.z, then rotated about the center,
		// so the normal is local forward.
		normal = rotation * Vector3.forward;

		cornerPoints[0].x = Min(0);
		cornerPoints[0].y = Min(1);
		cornerPoints[0].z = center.z;
		
		cornerPoints[1].x = Max(0);
		cornerPoints[1].y = Min(1);
		cornerPoints[1].z = center.z;
		
		cornerPoints[2].x = Max(0);
		cornerPoints[2].y = Max(1);
		cornerPoints[2].z = center.z;
		
		cornerPoints[3].x = Min(0);
		cornerPoints[3].y = Max(1);
		cornerPoints[3].z = center.z;

		// Corner order 0 to 3 winds around the rectangle, which the angle-sum tests rely on.
		for (int i = 0;i < cornerPoints.Length;i++)
		{
			cornerPoints[i] -= center;
			cornerPoints[i] = rotation * cornerPoints[i];
			cornerPoints[i] += center;
		}
	}

	public override void Init ()
	{
		// Must run before Update, since UpdatePointsAndNormal writes into cornerPoints without
		// allocating.
		if (cornerPoints == null || cornerPoints.Length < NumPoints)
		{
			cornerPoints = new Vector3[NumPoints];
		}
	}
	
	public override void Update (GameObject owner)
	{
		base.Update (owner);
		extentScaled = GetExtent(owner);
		UpdatePointsAndNormal(GetRotation(owner));
	}
}
