using System;
using UnityEngine;

/// <summary>
/// Rectangular simple collision object. Defaults to axis aligned bounding box (AABB)
/// when checked internally; face checks are used when any active face check is set.
/// </summary>
[Serializable]
public class RectCollisionObject : SimpleCollisionObject
{
	/// <summary>
	/// Number faces used by internal calcultions. Values respresent its index.
	/// </summary>
	public static readonly int NumFaces = 6;

	/// <summary>
	/// The collidable faces.
	/// </summary>
	public bool[] activeFaceChecks = new bool[NumFaces];
	/// <summary>
	/// The collider faces.
	/// </summary>
	[HideInInspector]
	public PlaneCollisionObject[] rectFaces = new PlaneCollisionObject[NumFaces];

	/// <summary>
	/// The indexer.
	/// </summary>
	/// <value>The plane collider at the given index.</value>
	/// <param name="index">Index.</param>
	public PlaneCollisionObject this[int index]
	{
	   get
	   {
	      return rectFaces[index];
	   }
	}

	public Vector3 extent;
	public Vector3 angle;
	protected Vector3 extentScaled;
	protected Quaternion rotation;
    protected Quaternion rotationInverse;
    protected bool disableContainmentCheck = false;

	public RectCollisionObject(){}

	/// <summary>
	/// Gets the scaled extent.
	/// </summary>
	/// <value>The scaled extent.</value>
	public Vector3 Extent
	{
		get
		{
			return extentScaled;
		}
	}

	/// <summary>
	/// Gets the rotation to quaternion space.
	/// </summary>
	/// <value>The rotation.</value>
	public Quaternion Rotation
	{
		get
		{
			return rotation;
		}
	}

	/// <summary>
	/// Gets the inverse rotation from quaternion space.
	/// </summary>
	/// <value>The rotation inverse.</value>
	public Quaternion RotationInverse
	{
		get
		{
			return rotationInverse;
		}
	}

	/// <summary>
	/// Gets a value indicating whether face checks are enabled.
	/// </summary>
	/// <value><c>true</c> if face checks are enabled; otherwise, <c>false</c>.</value>
	public bool FaceChecksEnabled
	{
		get
		{
			// Returns disableContainmentCheck, which Init sets when any face check is on; it then
			// switches SphereOrientedRect to face sweeps.
			return disableContainmentCheck;
		}
	}

	/// <summary>
	/// Gets the minimum bound along an axis.
	/// </summary>
	/// <returns>The minimum bound along an axis.</returns>
	/// <param name="axis">Axis.</param>
	public float Min(int axis)
	{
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
	/// Axis aligned bounding box test.
	/// </summary>
	/// <returns><c>true</c>, if test was overlapped, <c>false</c> otherwise.</returns>
	/// <param name="rect">Rect.</param>
	public bool OverlapTest(RectCollisionObject rect)
	{
		// Compares center distance with half the summed extents, matching Min and Max per axis.
		Vector3 direction = rect.center - center;
		return 
			Mathf.Abs(direction.x) <= (extentScaled.x + rect.extentScaled.x)/2.0f &&
			Mathf.Abs(direction.y) <= (extentScaled.y + rect.extentScaled.y)/2.0f &&
			Mathf.Abs(direction.z) <= (extentScaled.z + rect.extentScaled.z)/2.0f;
	}

	/// <summary>
	/// Performs 3D transform on a given point. 
	/// </summary>
	/// <param name="point">Point.</param>
	public void TransformPoint(ref Vector3 point)
	{
		// Rotates about the box center by the inverse rotation, putting the point in the box's
		// axis-aligned frame.
		point = point - center;
		point = rotationInverse * point;
		point = point + center;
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
			return Vector3.Scale(extent, parent.transform.localScale);
		}
		else
		{
			return Vector3.Scale(extent, owner.transform.localScale);
		}
	}

	public override void Init ()
	{
		// A too-short array is replaced with all false, so face checks stay off.
		if (activeFaceChecks == null || activeFaceChecks.Length < NumFaces)
		{
			activeFaceChecks = new bool[NumFaces];
		}
		else
		{
			for (int i = 0;i < NumFaces;i++)
			{
				if (activeFaceChecks[i])
				{
					disableContainmentCheck = true;
					break;
				}
			}
		}
		
		if (rectFaces == null || rectFaces.Length < NumFaces)
		{
			rectFaces = new PlaneCollisionObject[NumFaces];
		}

		// Faces share the box's parent, so their world placement follows the same transform.
		for (int i = 0;i < NumFaces;i++)
		{
			if (rectFaces[i] == null)
			{
				rectFaces[i] = new PlaneCollisionObject();
			}
			rectFaces[i].Init();
			rectFaces[i].parent = parent;
		}

		// Faces 0 and 1 are top and bottom, 2 and 3 back and front along z, 4 and 5 left and right
		// along x; each angle turns the face's forward normal outward.
		rectFaces[0].offset = new Vector3(0, extent.y/2.0f, 0);
		rectFaces[0].extent = new Vector2(extent.x, extent.z);
		rectFaces[0].angle.x = -90;

		rectFaces[1].offset = new Vector3(0, -extent.y/2.0f, 0);
		rectFaces[1].extent = new Vector2(extent.x, extent.z);
		rectFaces[1].angle.x = 90;

		rectFaces[2].offset = new Vector3(0, 0, -extent.z/2.0f);
		rectFaces[2].extent = new Vector2(extent.x, extent.y);
		rectFaces[2].angle.y = 180;

		rectFaces[3].offset = new Vector3(0, 0, extent.z/2.0f);
		rectFaces[3].extent = new Vector2(extent.x, extent.y);

		rectFaces[4].offset = new Vector3(-extent.x/2.0f, 0, 0);
		rectFaces[4].extent = new Vector2(extent.z, extent.y);
		rectFaces[4].angle.y = -90;

		rectFaces[5].offset = new Vector3(extent.x/2.0f, 0, 0);
		rectFaces[5].extent = new Vector2(extent.z, extent.y);
		rectFaces[5].angle.y = 90;
	}
	
	public override void Update (GameObject owner)
	{
		base.Update (owner);
		rotation = GetRotation(owner);
		// Cached once per frame for TransformPoint and ray tests, which read rotationInverse
		// directly.
		rotationInverse = Quaternion.Inverse(rotation);
		extentScaled = GetExtent(owner);

		Vector3 transformed = Vector3.zero;
		Quaternion rotAngle = Quaternion.Euler(angle);
		for (int i = 0;i < NumFaces;i++)
		{
			// Face offsets come from the unscaled extent set in Init, so scale only reaches them
			// through GetPointInWorldSpace.
			transformed = rectFaces[i].offset + offset;
			transformed -= center;
			transformed = rotAngle * transformed;
			transformed += center;
			rectFaces[i].Center = GetPointInWorldSpace(transformed, owner);
			rectFaces[i].Extent = rectFaces[i].GetExtent(owner);
			rectFaces[i].UpdatePointsAndNormal(rotation * Quaternion.Euler(rectFaces[i].angle));
		}
	}
}
