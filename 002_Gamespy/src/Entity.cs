/*
 * Base behaviour for game objects that can be spawned into, and removed from, the shared
 * EntityManager registry. It carries movement state, pause tracking and a set of named numeric
 * variables read through StateBehavior. SpawnEntity places the object and calls OnSpawned, which
 * registers it; RemoveEntity and DestroyEntity raise RemovedEvent and unregister it, and Unity's
 * OnDestroy unregisters once more as a last step. EntityManager.BroadcastEvent feeds OnGameEvent,
 * which counts pause and resume events and remembers the last event type. Subclasses override the
 * virtual health, radius and variable members to extend these defaults.
 */
using UnityEngine;

[AddComponentMenu("")]
public abstract class Entity : StateBehavior 
{
	public delegate void OnEntityRemoved( GameObject entityOwner );
	public delegate void OnEntityRemovePending( GameObject entityOwner );
	public delegate void OnEntityHandleDamage( DamagePayload damageInfo );
	public delegate void OnEntityDeathComplete( GameObject entityOwner );
	
	
	/// <summary>
	/// Each event is raised only when it has at least one subscriber; handlers get the entity's
	/// GameObject, or the damage payload for HandleDamageEvent.
	/// </summary>
	public event OnEntityRemoved RemovedEvent = null;
	public event OnEntityRemovePending RemovePendingEvent = null;
	public event OnEntityHandleDamage HandleDamageEvent = null;
	public event OnEntityDeathComplete DeathCompleteEvent = null;
	

	public bool castShadow 		= false;

	protected bool initialized 	= false;
	protected bool spawned 		= false;
	/// <summary>
	/// Incremented by every OnSpawned call and not cleared by Reset, so it counts respawns over the
	/// entity's lifetime.
	/// </summary>
	protected int spawnCount 	= 0;
	public bool instanced 		= true;
	public int instancePoolMaximum = -1;

	public float speedMax 		= 0.0f;
	protected float speed 		= 0.0f;
	protected float speedActual = 0.0f;
	protected Vector3 facing;
	protected Vector3 direction;
	/// <summary>
	/// Position recorded at spawn; PositionDelta measures movement away from it.
	/// </summary>
	protected Vector3 position0;
	
	protected float yOffset = 0.0f;
	
	[HideInInspector]
	public float targetingWeight = 1.0f;
	
	
	[HideInInspector] public int multiplayerId 		= 0;
	[HideInInspector] public uint multiplayerChannel = 0;
	
	
	
	
	/// <summary>
	/// Nesting depth of pause events; isPaused stays true until as many resumes as pauses have
	/// arrived.
	/// </summary>
	int pausedCount = 0;
	protected bool	isPaused = false;
	
	/// <summary>
	/// The order fixes each variable's index: Speed is 0 through GameEventTypeId at 5, and
	/// VariableCount (6) is how many indices this class answers before deferring to the base class.
	/// </summary>
	protected enum EntityStateVariables
	{
		Speed,
		SpeedActual,
		YOffset,
		Paused,
		
		Health,
		GameEventTypeId,
		
		VariableCount
	}
	/// <summary>
	/// -1 means no game event has been seen since the last spawn through the single-argument
	/// SpawnEntity.
	/// </summary>
	protected int lastEventType = -1;

	public int SpawnCount
	{
		get { return spawnCount; }
	}

	public bool Spawned
	{
		get { return spawned; }
	}

	public virtual float Speed
	{
		get	{ return speed; }
		// Clamps only from above: a value over speedMax becomes speedMax, and negative values pass
		// through.
		set { speed = Mathf.Min( value, speedMax ); }
	}

	public float SpeedNormalized
	{
		// Float division, so with the default speedMax of 0 this yields NaN or infinity rather
		// than throwing.
		get	{ return speed / speedMax; }
		// Goes through Speed so the clamp still applies; 0.5 with speedMax 8 sets speed to 4.
		set { Speed = value*speedMax; }
	}

	public float SpeedActual
	{
		get	{ return speedActual; }
	}
	public float SpeedActualNormalized
	{
		get	{ return speedActual / speedMax; }
	}

	public virtual float SpeedAngular {
		get;
		set;
	}
	
	public virtual float SpeedAngularNormalized {
		get;
		set;
	}
	
	public Vector3 Facing
	{
		get { return facing; }
		set { facing = value; }
	}

	public Vector3 Direction
	{
		get { return direction; }
		set
		{
			direction = value;
			// Stores a unit vector; a zero vector stays zero because Normalize leaves very short
			// vectors at zero.
			direction.Normalize();
		}
	}

	public Vector3 PositionDelta
	{
		get { return transform.position - position0; }
	}
	
	public float YOffset {
		get { return yOffset; }
		set { yOffset = value; }
	}
	
	/// <summary>
	/// Base entities report zero health and ignore writes; subclasses that track health override
	/// this.
	/// </summary>
	public virtual float Health
	{
		get { return 0.0f; }
		set { }
	}
	
	public virtual float HealthNormalized
	{
		get { return 0.0f; }
		set { }
	}
	
	public virtual Vector3 FacingActual
	{
		get { return facing;}
		set{ facing = value;}
	}

	public virtual Vector3 Center
	{
		get { return gameObject.transform.position; }
	}
	
	public virtual float Radius
	{
		get
		{
			return 0.0f;
		}
	}
	
	public virtual bool Destructable {
		get {
			return false;
		}
		set {}
	}

	/// <summary>
	/// Override to adjust the number of inherited variables by the specific entity.
	/// </summary>
	public override int ExposedVariablesCount
	{
		get
		{
			return (int) EntityStateVariables.VariableCount;
		}
	}

	private void OnDestroy()
	{
		OnEntityDestroyed();
	}

	/// <summary>
	/// Indices 0 to 5 map to enum names; higher ones go to the base class, so subclasses can number
	/// their own variables after VariableCount.
	/// </summary>
	public override string GetVariableName( int index )
	{
		if( index >= 0 && index < (int)EntityStateVariables.VariableCount )
		{
			return ((EntityStateVariables)index).ToString();
		}
		
		return base.GetVariableName( index );
	}

	public override int GetVariableIndex( string variableName )
	{
		// Linear search over the enum names with an exact, case-sensitive match; an unmatched name
		// is passed to the base.
		for( int i = 0; i < (int)EntityStateVariables.VariableCount; ++i )
		{
			if( ((EntityStateVariables)i).ToString() == variableName )
			{
				return i;
			}
		}
		
		return base.GetVariableIndex( variableName );
	}

	public override System.Type GetVariableType( int index )
	{
		// Only Paused and GameEventTypeId are reported as int here; every other index, including
		// Speed and Health, takes whatever type the base class returns.
		switch( (EntityStateVariables)index )
		{
		case EntityStateVariables.Paused:
		case EntityStateVariables.GameEventTypeId:
			return typeof(int);
		
		default: break;
		}
		
		return base.GetVariableType( index );
	}
	
	public override bool GetNumericVariableValue( int index, out float numericValue )
	{
		numericValue = 0.0f;
		
		// Paused and GameEventTypeId are not handled in this float overload and fall to the base;
		// they are read through the int overload.
		switch( (EntityStateVariables)index )
		{
		case EntityStateVariables.Speed:
			numericValue = Speed;
			return true;
		case EntityStateVariables.SpeedActual:
			numericValue = SpeedActual;
			return true;
		case EntityStateVariables.YOffset:
			numericValue = YOffset;
			return true;
		case EntityStateVariables.Health:
			numericValue = Health;
			return true;
		
		default: break;
		}
		
		
		return base.GetNumericVariableValue( index, out numericValue );
	}
	
	public override bool GetNumericVariableValue( int index, out int numericValue )
	{
		numericValue = 0;
		
		switch( (EntityStateVariables)index )
		{
		case EntityStateVariables.Paused:
			numericValue = isPaused ? 1 : 0;
			return true;
		case EntityStateVariables.GameEventTypeId:
			numericValue = lastEventType;
			return true;
		
		default: break;
		}
		
		return base.GetNumericVariableValue( index, out numericValue );
	}

	public virtual void Init()
	{
		initialized = true;
	}

	/// <summary>
	/// Clears only the initialized flag; spawned and spawnCount are left as they are.
	/// </summary>
	public virtual void Reset()
	{
		initialized = false;
	}

	public virtual void StopMovement()
	{
		Speed = 0.0f;
	}

	public virtual Entity SpawnEntity( Vector3 location )
	{
		// Records the spawn point and clears the last event type before registering.
		transform.position = location;
		position0 = transform.position;
		
		lastEventType = -1;
		
		OnSpawned();

		return this;
	}

	public virtual Entity SpawnEntity( Vector3 location, Vector3 direction )
	{
		SetPosition( location );
		// Stored as given, without the normalization the Direction setter applies, and
		// lastEventType is left as it was.
		this.direction = direction;

		OnSpawned();

		return this;
	}


	protected void SetPosition( Vector3 location )
	{
		transform.position = location;
		position0 = transform.position;
	}
	
	protected virtual void OnSpawned()
	{
		spawned = true;
		++spawnCount;
		
		// Adding this entity to EntityManager's list is what makes it receive BroadcastEvent and
		// get masks from SetMaskOnActiveActors.
		SingletonClass<EntityManager>.Instance.Entities.AddComponent( this as Entity );
	}
	
	protected virtual void PendingRemoveEntity()
	{
		if( RemovePendingEvent != null )
			RemovePendingEvent( gameObject );
	}
	
	protected virtual void OnDeathComplete()
	{
		if( DeathCompleteEvent != null )
			DeathCompleteEvent( gameObject );
	}
	
	public virtual void RemoveEntity()
	{
		// RemovedEvent fires while the entity is still registered, before OnRemoved unregisters
		// it; a call on an unspawned entity raises nothing and unregisters nothing.
		if( spawned )
		{
			if( RemovedEvent != null )
				RemovedEvent( gameObject );
		}
		
		OnRemoved();
	}

	protected virtual void OnRemoved()
	{
		if( spawned )
			SingletonClass<EntityManager>.Instance.Entities.RemoveComponent( this as Entity );

		spawned = false;
	}

	/// <summary>
	/// Sends the removed event, unregisters the entity and destroys its gameObject.
	/// </summary>
	public virtual void DestroyEntity()
	{
		if( spawned )
		{
			// Clearing spawned first means a RemovedEvent handler that calls RemoveEntity neither
			// raises the event again nor unregisters again through OnRemoved.
			spawned = false;
			
			if( RemovedEvent != null )
				RemovedEvent( gameObject );
		}

		// Unregisters whether or not the entity was spawned; Object.Destroy takes effect later in
		// the frame, and OnDestroy then calls OnEntityDestroyed, which removes it once more.
		SingletonClass<EntityManager>.Instance.Entities.RemoveComponent( this );
		
		Object.Destroy( gameObject );
	}
	
	protected virtual void OnEntityDestroyed()
	{
		SingletonClass<EntityManager>.Instance.Entities.RemoveComponent( this );
	}

	public virtual void OnGameEvent( GameEvent e )
	{
		switch( e.eventType )
		{
		// Example: two pauses give a count of 2; one resume leaves 1 and the entity still paused,
		// and the second resume unpauses it.
		case -1461970200:	// Game paused.
			++pausedCount;
			if( pausedCount > 0 )
				isPaused = true;
			break;
			
		case 1435993567:	// Game resumed.
			--pausedCount;
			if( pausedCount <= 0 )
			{
				// Clamping to 0 stops an extra resume from leaving a negative count that would
				// cancel out the next pause.
				pausedCount = 0;
				isPaused = false;
			}
			break;
			
		default:
			break;
		}
		
		// Recorded for every event type, handled or not, and exposed as GameEventTypeId.
		lastEventType = e.eventType;
	}

	// Handle damage.
	public virtual void HandleDamage( DamagePayload damage, Actor owner )
	{
		// The base handling only forwards the payload to HandleDamageEvent subscribers.
		SendHandleDamageEvent( damage );
	}
	
	public void SendHandleDamageEvent( DamagePayload damage )
	{
		if( HandleDamageEvent != null )
			HandleDamageEvent( damage );
	}

	public virtual void PlayEffect( Transform effect, Transform parent, Vector3 position, Vector3 orientation )
	{
		if( effect )
		{
			// Creates a copy of the effect under parent, placed at position and turned to look
			// along orientation.
			Transform spawnedEffect = (Transform) Instantiate( effect );
			spawnedEffect.parent = parent;
			spawnedEffect.position = position;
			spawnedEffect.rotation = Quaternion.LookRotation( orientation );

			// Legacy particle components on the root and its direct children are set to emit and
			// to destroy themselves when done; grandchildren are not visited.
			ParticleEmitter pe = spawnedEffect.GetComponent<ParticleEmitter>();
			ParticleAnimator pa = spawnedEffect.GetComponent<ParticleAnimator>();
			if( pe )
				pe.emit = true;
			if( pa )
				pa.autodestruct = true;
			
			for( int i = 0 ; i < spawnedEffect.childCount; ++i )
			{
				GameObject child = spawnedEffect.GetChild( i ).gameObject;
				
				pe = child.GetComponent<ParticleEmitter>();
				pa = child.GetComponent<ParticleAnimator>();
				if( pe )
					pe.emit = true;
				if( pa )
					pa.autodestruct = true;
			}
		}
	}


	public bool IsInFront( Vector3 position, float radius, float distanceThreshold )
	{
		// All measurement is flattened onto the XZ plane, so height differences are ignored.
		Vector3 delta = position - transform.position;
		delta.y = 0.0f;
		float distance = delta.magnitude;

		// A threshold of exactly -1 turns off the distance limit.
		if( distanceThreshold == -1.0f ||
			distance < distanceThreshold )
		{
			Vector3 myDir = Direction;
			myDir.y = 0.0f;
			float myDist = myDir.magnitude;
			
			// A zero distance or a zero horizontal direction returns false instead of dividing by
			// zero.
			if( distance != 0.0f && myDist != 0.0f )
			{
				float dot = delta.x*myDir.x + delta.z*myDir.z;
				
				// theta is the angle between the facing and the target; under 90 degrees the
				// target is in the front half-plane, and opp is its perpendicular distance from
				// the facing line. Example: delta (3,0,4) and direction (0,0,1) give distance 5,
				// dot 4, theta about 36.9 degrees and opp 3, so radius 3.5 returns true and radius
				// 2 returns false.
				float theta = Mathf.Acos( dot / (distance*myDist) );
				float degrees = theta*Mathf.Rad2Deg;
				
				if( degrees < 90.0f )
				{
					float opp = distance * Mathf.Sin( theta );

					if( opp < radius )
					{
						return true;
					}
				}
			}
		}
		
		return false;
	}
}
