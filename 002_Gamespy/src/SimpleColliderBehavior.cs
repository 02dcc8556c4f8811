/*
 * Base component for a lightweight collision system run by SimpleColliderManager. Enabling
 * registers the collider and receives the list of colliders it must test against; disabling
 * unregisters it and sends exit notices to any triggers it was in. Each frame the manager calls
 * UpdateActiveState and later TestCollision, which compares this test's contacts with the last
 * test's to raise collision events and trigger enter and exit on trigger recipients. With
 * cullWhenOffScreen, camera visibility switches the component on and off; subclasses supply the
 * actual shapes and tests.
 */
using UnityEngine;
using System;

[AddComponentMenu("")]public abstract class SimpleColliderBehavior : StateBehavior 
{
	// Members
	[HideInInspector]
	public int objectLayer;
	public bool cullWhenOffScreen;
	public bool testAgainstEnvironment;
	public bool testAgainstObjects;
    public bool testAgainstDynamicObjectsOnly;
	public bool isTrigger;
	public bool isStatic;
	public LayerMask collisionLayerObject;
	public LayerMask collisionLayerEnvironment;

	/// <summary>
	/// Set by the manager on enable: its dynamic list for a static collider, its full or dynamic
	/// list for a moving one; null while disabled.
	/// </summary>
	protected ComponentManager<SimpleColliderBehavior> collidersToTest;
	
	/// <summary>
	/// Contacts from the last test and from the current one, each sized to
	/// SimpleCollision.simultaneousCollisionsMax and filled up to the matching count.
	/// </summary>
	protected SimpleCollision.CollisionInfo[] collisionListPrev;
	protected SimpleCollision.CollisionInfo[] collisionList;
	
	protected int collisionCountPrev;
	protected int collisionCount;
	
	/// <summary>
	/// Ray hits counted this frame and last frame; UpdateActiveState moves the current count to the
	/// previous one and zeroes it each frame.
	/// </summary>
	protected int rayCastHitCount;
	protected int rayCastHitCountPrev;
	
	protected bool triggerOnEnter;
	protected bool triggerOnExit;
	
	/// <summary>
	/// Mirrors enabled with a delay: UpdateActiveState copies enabled into it, and OnDisable clears
	/// it at once.
	/// </summary>
	protected bool activated;

	protected bool visible;
	
	protected Bounds bounds; // AABB, world coords; union of all bounds
	
	protected Vector3 lastActivePosition;
	
	protected SimpleColliderManager manager;

	// Events
	public delegate void OnCollision(SimpleCollision.CollisionInfo info);
	public event SimpleColliderBehavior.OnCollision CollisionEvent;
	public delegate void OnTriggerEnter(GameObject triggerObject);
	public event SimpleColliderBehavior.OnTriggerEnter TriggerEnterEvent;
	public delegate void OnTriggerExit(GameObject triggerObject);
	public event SimpleColliderBehavior.OnTriggerExit TriggerExitEvent;

	// Exposed State Variable Members
	protected enum SimpleColliderStateVariables
	{
		OnCollision,
		OnTriggerEnter,
		OnTriggerExit,
		NumActiveCollisions,
		OnRayCastHit,
		VariableCount
	}
	
	// Properties;
	public bool Active
	{
		// Reads activated, which lags enabled until the manager's next UpdateActiveState; setting
		// it changes enabled, so Unity runs OnEnable or OnDisable.
		get
		{
			return activated;
		}
		set
		{
			if (enabled != value)
			{
				enabled = value;
			}
		}
	}
	
	public bool Visible
	{
		get
		{
			return visible;
		}
		set
		{
			// With culling on, coming into view turns a disabled collider on and leaving view
			// turns an enabled one off; the visible flag updates either way.
			if (cullWhenOffScreen)
			{
				if (value && !visible && !enabled)
				{
					Active = true;
				}
				else if (!value && visible && enabled)
				{
					Active = false;
				}
			}
			
			visible = value;
		}
	}
	
	public Bounds BoundsFull
	{
		get
		{
			return bounds;
		}
	}
	
	public SimpleColliderManager Manager
	{
		get
		{
			return manager;
		}
		set
		{
			manager = value;
		}
	}

	public override int ExposedVariablesCount {
		get {
			return (int)SimpleColliderStateVariables.VariableCount;
		}
	}	
	
	// Methods
	void Awake()
	{
		// Contact slots are allocated once and reused, each recording this collider as its
		// detector. The manager is fetched here because OnEnable, which Unity runs after Awake,
		// registers with it.
		collisionListPrev = new SimpleCollision.CollisionInfo[SimpleCollision.simultaneousCollisionsMax];
		collisionList = new SimpleCollision.CollisionInfo[SimpleCollision.simultaneousCollisionsMax];
		for (int i = 0; i < collisionList.Length; i++)
		{
			collisionListPrev[i] = new SimpleCollision.CollisionInfo();
			collisionList[i] = new SimpleCollision.CollisionInfo();
			collisionListPrev[i].collisionDectector = this;
			collisionList[i].collisionDectector = this;
		}
		
		objectLayer = gameObject.layer;
		
		visible = true;
		
		lastActivePosition = transform.position;
		
		manager = SimpleColliderManager.Instance;
		InitCollisionObjects();
		UpdateCollisionObjects();
		UpdateFullBounds();
	}
	void Start()
	{
		// OnEnable skips rebuilding static colliders, so they are rebuilt here once more.
		if (isStatic)
		{
			UpdateCollisionObjects();
		}
	}
	void OnDestroy()
	{
		if (manager != null)
		{
			// Passing true also takes the collider off the visibility list, which a mere disable
			// keeps.
			manager.RemoveCollider(this, true);
		}
		collidersToTest = null;
	}
	void OnEnable()
	{
		if (!isStatic)
		{
			UpdateCollisionObjects();
		}
		// A null manager, as after the manager's Dispose, leaves the collider with no list to test
		// against.
		collidersToTest = manager != null ? manager.AddCollider(this) : null;
	}
	void OnDisable()
	{
		// Each trigger this collider touched at the last test gets an exit notice, since no later
		// test will run to notice the contact ending.
		for (int i = 0; i < collisionCountPrev; i++)
		{
			collisionListPrev[i].active = false;
			if (collisionListPrev[i].colliderRecipient != null && collisionListPrev[i].colliderRecipient.isTrigger)
			{
				collisionListPrev[i].colliderRecipient.OnTriggerCollisionExit(this);
			}
			collisionListPrev[i].Reset();
		}
		
		activated = false;
		
		// Removed from the test lists but kept on the visibility list, so a culled collider can be
		// switched back on when it comes into view.
		if (manager != null)
		{
			manager.RemoveCollider(this, false);
		}
		collidersToTest = null;
	
		collisionCount = collisionCountPrev = 0;
		rayCastHitCount = rayCastHitCountPrev = 0;
		triggerOnEnter = triggerOnExit = false;
		
		lastActivePosition = transform.position;
	}
	
	// Update/Visibility API
	public void UpdateActiveState()
	{
		if (activated != enabled)
		{
			activated = enabled;
			// A static collider moved while inactive rebuilds its shapes and re-centres its bounds
			// when its state changes.
			if (isStatic && lastActivePosition != transform.position)
			{
				UpdateCollisionObjects();
				UpdateCollisionObjects();
				bounds.center = transform.position;
			}
			lastActivePosition = transform.position;
		}
		
		// Per-frame flags are reset here, before TestCollision, so the state machine sees only
		// this frame's enter, exit and hits.
		triggerOnEnter = triggerOnExit = false;
		rayCastHitCountPrev = rayCastHitCount;
		rayCastHitCount = 0;
		
		// Moving colliders keep their bounds centred on the transform each frame.
		if (!isStatic)
		{
			bounds.center = transform.position;
		}
	}
	
	public bool UpdateVisibility(Plane[] cameraFrustumPlanes)
	{
		// Skipped while an enable or disable still waits for UpdateActiveState, so the state is
		// not flipped again before the manager has synced it.
		if (activated == enabled && cullWhenOffScreen)
		{
			Visible = GeometryUtility.TestPlanesAABB(cameraFrustumPlanes, bounds);
		}
		return Visible;
	}
	
	public abstract void UpdateCollisionObjects();
	public abstract void UpdateFullBounds();

	// Other API
	public abstract Vector3 GetColliderCenter(int index);
	public abstract float GetColliderHeight(int index);

	// Accessors
	public static bool LayerTest(int layerMask, int layer)
	{
		// Bit test, e.g. layer 3 checks the mask bit of value 8.
		return ((layerMask & (1 << layer)) > 0);
	}
	
	// State Machine Variable Access Methods
	public override string GetVariableName(int index)
	{
		// Indices outside this class's variables go to the base class.
		if (index < 0 || index >= (int)SimpleColliderStateVariables.VariableCount)
		{
			return base.GetVariableName(index);
		}
		
		return ( ( SimpleColliderStateVariables )index ).ToString();
	}
	
	public override int GetVariableIndex(string variableName)
	{
		for (int i = 0; i < (int)SimpleColliderStateVariables.VariableCount; i++)
		{
			if (variableName == ( ( SimpleColliderStateVariables )i ).ToString())
			{
				return i;
			}
		}
		return base.GetVariableIndex(variableName);
	}
	
	public override Type GetVariableType(int index)
	{
		switch (( SimpleColliderStateVariables )index)
		{
		case SimpleColliderStateVariables.OnCollision:
		case SimpleColliderStateVariables.OnTriggerEnter:
		case SimpleColliderStateVariables.OnTriggerExit:
		case SimpleColliderStateVariables.NumActiveCollisions:
		case SimpleColliderStateVariables.OnRayCastHit:
			return typeof(int);
		default:
			
			return base.GetVariableType(index);
		}
	}
	
	public override bool GetNumericVariableValue(int index, out float numericValue)
	{
		numericValue = 0.0f;
		SimpleColliderStateVariables var = ( SimpleColliderStateVariables )index;
		return base.GetNumericVariableValue(index, out numericValue);
	}
	
	public override bool GetNumericVariableValue(int index, out int numericValue)
	{
		numericValue = 0;
		switch (( SimpleColliderStateVariables )index)
		{
		case SimpleColliderStateVariables.OnCollision:
			numericValue = collisionCount > 0 ? 1 : 0;
			return true;			
		case SimpleColliderStateVariables.OnTriggerEnter:
			numericValue = triggerOnEnter ? 1 : 0;
			return true;			
		case SimpleColliderStateVariables.OnTriggerExit:
			numericValue = triggerOnExit ? 1 : 0;
			return true;			
		case SimpleColliderStateVariables.NumActiveCollisions:
			numericValue = collisionCount;
			return true;			
		// Reports last frame's ray hits, since the current count is zeroed at the start of each
		// frame.
		case SimpleColliderStateVariables.OnRayCastHit:
			numericValue = rayCastHitCountPrev > 0 ? 1 : 0;
			return true;			
		default:
			return base.GetNumericVariableValue(index, out numericValue);
		}
	}
	
	//used be the SimpleColliderManager only to reduce overhead
	public void TestCollision()
	{
		// Triggers never test; they only receive enter and exit from colliders that hit them.
		if (isTrigger)
		{
			return;
		}
		
		collisionCount = 0;
		if (testAgainstEnvironment)
		{
			TestEnvironmentCollision();
		}
		if (testAgainstObjects && collidersToTest != null && collisionCount < SimpleCollision.simultaneousCollisionsMax)
		{
			TestObjectCollision();
		}

		// A previous contact found again stays active and its new copy loses justOccurred, so
		// enter is not sent twice; a previous contact with a trigger that is no longer found gets
		// an exit.
		for( int i = 0; i < collisionCountPrev; i++ )
		{
			collisionListPrev[i].active = false;
			
			for (int j = 0; j < collisionCount; j++ )
			{
				if ( collisionListPrev[i].Equal( collisionList[j] ) )
				{
					collisionListPrev[i].active = true;
					collisionList[j].justOccurred = false;
				}
			}
			
			if (!collisionListPrev[i].active && collisionListPrev[i].colliderRecipient != null && collisionListPrev[i].colliderRecipient.isTrigger)
			{
				collisionListPrev[i].colliderRecipient.OnTriggerCollisionExit(this);
			}
			collisionListPrev[i].Reset();
		}
		
		for( int i = 0; i < collisionCount; i++ )
		{
			if (CollisionEvent != null)
			{
				CollisionEvent(collisionList[i]);
			}
			if (collisionList[i].justOccurred && collisionList[i].colliderRecipient != null && collisionList[i].colliderRecipient.isTrigger)
			{
				collisionList[i].colliderRecipient.OnTriggerCollisionEnter(this);
			}
			// Current contacts become the previous list for the next test and their slots are
			// reset for reuse.
			collisionListPrev[i].Assign(collisionList[i]);
			collisionList[i].Reset();
		}
		
		collisionCountPrev = collisionCount;
	}

	public void OnTriggerCollisionEnter(SimpleColliderBehavior collider)
	{
		triggerOnEnter = true;
		// The flag for the state machine is set even while inactive, but the event only fires
		// while Active.
		if (TriggerEnterEvent != null && Active)
		{
			TriggerEnterEvent(collider.gameObject);
		}
	}
	public void OnTriggerCollisionExit(SimpleColliderBehavior collider)
	{
		triggerOnExit = true;
		if (TriggerExitEvent != null && Active)
		{
			TriggerExitEvent(collider.gameObject);
		}
	}
	
	//to be overridden in derived colliders
	public virtual void InitCollisionObjects()
	{
	}
	public virtual bool TestAgainstRay(Ray ray, float length, ref float distance)
	{
		return false;
	}
	public virtual bool TestAgainstCollisionObject(SphereCollisionObject sphereObj, ref SimpleCollision.CollisionInfo info)
	{
		return false;
	}
	public virtual bool TestAgainstCollisionObject(CyliderCollisionObject cylinderObj, ref SimpleCollision.CollisionInfo info)
	{
		return false;
	}
	public virtual bool TestAgainstCollisionObject(PlaneCollisionObject planeObj, ref SimpleCollision.CollisionInfo info)
	{
		return false;
	}
	public virtual bool TestAgainstCollisionObject(RectCollisionObject rectangleObj, ref SimpleCollision.CollisionInfo info)
	{
		return false;
	}
	
	protected abstract bool TestEnvironmentCollision();
	protected abstract bool TestObjectCollision();
	public abstract void SetColliderObjectActive(int index, bool val);
	public abstract int GetColliderObjectsCount();

	protected void DrawBoundsGizmo()
	{
	}
}
