/*
 * Keeps every SimpleColliderBehavior in lists by kind and drives them each frame. UpdateColliders
 * syncs each collider's active state, rebuilds the shapes of moving ones, then runs collision
 * tests, in that order. VisibilityCheckForColliders checks only a slice of the culled colliders
 * every tenth of a second, and RayCastAgainstColliders finds the nearest hit among active
 * colliders.
 */
using UnityEngine;

public class SimpleColliderManager : SingletonClass<SimpleColliderManager> {
	private static readonly float VisibilityUpdateTime = 0.1f;
	private static readonly int VisibilityGroupCount = 200;
	
	/// <summary>
	/// Capacities handed to Allocate; colliderMax covers both kinds, 1500 + 200 = 1700.
	/// </summary>
	private static readonly int colliderStaticMax = 1500;
	private static readonly int colliderDynamicMax = 200;
	private static readonly int colliderMax = colliderStaticMax + colliderDynamicMax;
	
	private int visibilityGroup;
	private float visibilityUpdateTimer;
	
	private ComponentManager<SimpleColliderBehavior> collidersAll = new ComponentManager<SimpleColliderBehavior>();
	private ComponentManager<SimpleColliderBehavior> collidersStatic = new ComponentManager<SimpleColliderBehavior>();
	private ComponentManager<SimpleColliderBehavior> collidersDynamic = new ComponentManager<SimpleColliderBehavior>();
	
	private ComponentManager<SimpleColliderBehavior> colliderVisibilityList = new ComponentManager<SimpleColliderBehavior>();
	
	public SimpleColliderManager() 
	{ 	
		collidersAll.Allocate(colliderMax); 
		collidersStatic.Allocate(colliderStaticMax); 
		collidersDynamic.Allocate(colliderDynamicMax);
		colliderVisibilityList.Allocate(colliderMax); 
	}
	
	public override void Dispose()
	{
		base.Dispose();
		
		// Clearing each collider's Manager keeps its later OnDestroy and OnEnable from reaching
		// this disposed manager.
		for (int i = 0, iEnd = collidersAll.ComponentCount; i < iEnd; ++i)
		{
			collidersAll.componentPool[i].Manager = null;
		}
		collidersAll.Clear();
		collidersStatic.Clear();
		collidersDynamic.Clear();
		colliderVisibilityList.Clear();
	}
	
	public ComponentManager<SimpleColliderBehavior> AddCollider(SimpleColliderBehavior collider)
	{
		// The visibility list is kept across disable and enable, so the contains check stops a
		// re-enabled collider being added twice.
		if (collider.cullWhenOffScreen && !colliderVisibilityList.ContainsComponent(collider))
		{
			colliderVisibilityList.AddComponent(collider);
		}
		collidersAll.AddComponent(collider);
		// The returned list is what the collider tests against: a static one only tests moving
		// colliders, so two static colliders are never tested against each other.
		if (collider.isStatic)
		{
			collidersStatic.AddComponent(collider);
			return collidersDynamic;
		}
		else
		{
			collidersDynamic.AddComponent(collider);
			return collider.testAgainstDynamicObjectsOnly ? collidersDynamic : collidersAll;
		}
	}
	public void RemoveCollider(SimpleColliderBehavior collider, bool onDestroy)
	{
		if (collider.cullWhenOffScreen && onDestroy)
		{
			colliderVisibilityList.RemoveComponent(collider);
		}
		collidersAll.RemoveComponent(collider);
		if (collider.isStatic)
		{
			collidersStatic.RemoveComponent(collider);
		}
		else
		{
			collidersDynamic.RemoveComponent(collider);
		}
	}
	
	public bool RayCastAgainstColliders(Ray ray, float length, bool staticOnly, LayerMask layerMask, ref GameObject closestHit, ref Vector3 closestHitLocation)
	{
		float val = float.PositiveInfinity;
		float closestHitValue = val;
		ComponentManager<SimpleColliderBehavior> collidersToTest = staticOnly ? collidersStatic : collidersAll;
		int count = collidersToTest.ComponentCount;
		SimpleColliderBehavior collider = null;
		Vector3 maxDistance = ray.origin + ray.direction * length;
		Vector3 nearestPoint = Vector3.zero;
		Vector3 bDist = Vector3.zero;
		for (int i = 0; i < count; i++)
		{
			collider = collidersToTest.componentPool[i];
			// Coarse check first: the bounds are treated as a sphere whose radius is the extents
			// length, and only colliders whose centre lies within that of the point
			// Mathfx.NearestPoint gives for the ray segment run the exact TestAgainstRay.
			if ((collider.Active) && ((1 << collider.gameObject.layer) & layerMask) > 0)
			{
				// do an SImple CollideBox test first
				nearestPoint = Mathfx.NearestPoint(ray.origin, maxDistance, collider.BoundsFull.center);
				bDist = (nearestPoint - collider.BoundsFull.center);
				// if the distance between box center and nearest point is less than the extends of a sphere around the box
				if (bDist.magnitude <= collider.BoundsFull.extents.magnitude)
				{
					if (collider.TestAgainstRay(ray, length, ref val))
					{
						// Hits at distance 0 are ignored; closestHit and closestHitLocation are
						// left untouched when nothing is hit.
						if (val > 0.0f && val < closestHitValue)
						{
							closestHitValue = val;
							closestHit = collider.gameObject;
							closestHitLocation = ray.origin + (ray.direction * closestHitValue);
						}
					}
				}
			}
		}
		return closestHitValue < float.PositiveInfinity;
	}

	public void UpdateColliders()
	{
		// All active states and bounds are synced before any test, so each collider tests against
		// neighbours already updated this frame.
		for (int i = 0; i < collidersAll.ComponentCount; i++)
		{
			collidersAll.componentPool[i].UpdateActiveState();
		}
		
		for (int i = 0; i < collidersDynamic.ComponentCount; i++)
		{
			collidersDynamic.componentPool[i].UpdateCollisionObjects();
		}
		
		for (int i = 0; i < collidersAll.ComponentCount; i++)
		{
			collidersAll.componentPool[i].TestCollision();
		}
	}
	
	public void VisibilityCheckForColliders()
	{
		if (GameplayManager.Instance.MainCamera != null && GameplayManager.Instance.MainCamera.FrustumPlanes != null)
		{
			visibilityUpdateTimer -= Time.deltaTime;
			
			if (visibilityUpdateTimer <= 0.0f)
			{
				visibilityUpdateTimer = VisibilityUpdateTime;
				// Culled colliders are split into count / 200 + 1 interleaved groups and one group
				// is checked per tick. E.g. 450 colliders give 3 groups, indices 0,3,6…, 1,4,7…
				// and 2,5,8…, so each is checked every 0.3 seconds; an empty list gives one group.
				int visibilityGroupCount = colliderVisibilityList.ComponentCount / VisibilityGroupCount + 1;
				visibilityGroup = (visibilityGroup + 1) % visibilityGroupCount;
				
				Plane[] frustum = GameplayManager.Instance.MainCamera.FrustumPlanes;
				for (int i = visibilityGroup; i < colliderVisibilityList.ComponentCount; i += visibilityGroupCount)
				{
					colliderVisibilityList.componentPool[i].UpdateVisibility(frustum);
				}
			}
		}
	}
}
