using UnityEngine;

/// <summary>
/// Collision object. This version incorporates prior and current frame calculated information.
/// </summary>
public abstract class SimpleCollisionObject
{
	/// <summary>
	/// Base collider storing this and last frame's centers so tests can sweep motion across one
	/// frame.
	/// </summary>
	public int 			tag;
	public Transform 	parent;
	public Vector3		offset;
	
	public bool	display = true;
	public bool active 	= true;
	protected Vector3 center;
	protected Vector3 center0;
	
	protected bool rayCastHit;

	protected SimpleCollisionObject(){}

	/// <summary>
	/// Gets or sets the center position.
	/// </summary>
	/// <value>The center position.</value>
	public Vector3 Center
	{
		get
		{
			return center;
		}
		set
		{
			center = value;
		}
	}
	
	/// <summary>
	/// Gets the center position in the previous frame.
	/// </summary>
	/// <value>The center position in the last frame.</value>
	public Vector3 CenterLast
	{
		get
		{
			return center0;
		}
	}

	/// <summary>
	/// Gets the center position delta between the previous and current frames.
	/// </summary>
	/// <value>The center position delta.</value>
	public Vector3 CenterDelta
	{
		get
		{
			return center - center0;
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="SimpleCollisionObject"/> has been hit by
	/// a ray.
	/// </summary>
	/// <value><c>true</c> if ray cast hit; otherwise, <c>false</c>.</value>
	public bool RayCastHit
	{
		get
		{
			return rayCastHit;
		}
		set
		{
			rayCastHit = value;
		}
	}

	/// <summary>
	/// Gets the point in world space. Factors in parenting.
	/// </summary>
	/// <returns>The point in world space.</returns>
	/// <param name="point">Point.</param>
	/// <param name="owner">Owner.</param>
	public Vector3 GetPointInWorldSpace(Vector3 point, GameObject owner)
	{
		// parent, when set, replaces the owner's transform for all placement.
		if (parent != null)
		{
			return parent.localToWorldMatrix.MultiplyPoint(point);
		}
		else
		{
			return owner.transform.localToWorldMatrix.MultiplyPoint(point);
		}
	}
	
	/// <summary>
	/// Gets the center position in world space. Factors in parenting.
	/// </summary>
	/// <returns>The center position.</returns>
	/// <param name="owner">Owner.</param>
	public Vector3 GetCenter(GameObject owner)
	{
		if (parent != null)
		{
			return parent.localToWorldMatrix.MultiplyPoint(offset);
		}
		else
		{
			return owner.transform.localToWorldMatrix.MultiplyPoint(offset);
		}
	}

	/// <summary>
	/// Initialize this collider object.
	/// </summary>
	public virtual void Init(){}

	/// <summary>
	/// Senses the transform of the owner in order to update center positions and other
	/// transform based infomation for collision calculations.
	/// </summary>
	/// <param name="owner">Owner.</param>
	public virtual void Update(GameObject owner)
	{
		// Order matters: the old center must be saved before the new one is read, or CenterLast
		// would equal Center.
		center0 = center;
		center  = GetCenter(owner);
	}
}
