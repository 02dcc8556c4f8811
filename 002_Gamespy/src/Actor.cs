/*
 * Actor is the shared runtime for every damageable character, layered on Entity: health, damage
 * intake, knockback, stun, invincibility, hit flashing, facing and movement. Each frame Update
 * ticks the timers, lets UpdateMovement build a position delta, and applies it either directly
 * with a terrain height sample or through UpdateNavAgent, which also drives off-mesh link jumps
 * via HandleOffMeshLink and ExecuteOffMeshLink. Hits flow from OnDamageSimpleCollision into
 * HandleDamage, which runs critical hit, defense, shield, knockback, health, stun and multiplayer
 * packets in that order. Init must run before SpawnEntity, which resets all per-life state, and
 * actors can be parented to other actors, which hides them and removes them from the entity list.
 */
using UnityEngine;

#region Actor
/// <summary>
/// Actor- base class for all enemies and the player character
/// </summary>
public class Actor : Entity
{
    /// <summary>
    /// Subtracted from knockBackSpeed each second in Update, so a knockback starting at 20 units
    /// per second fades out in 0.25 seconds.
    /// </summary>
    protected static readonly float KnockBackDeceleration = 80.0f;

	/// <summary>
	/// Values start at 6 so these indices follow on from the base class's exposed variables;
	/// GetVariableName and GetVariableIndex forward anything outside 6 to 13 to the base, and
	/// VariableCount evaluates to 14.
	/// </summary>
	protected enum ActorStateVariables
	{
		OnOffMeshLink = 6,
		
		DamageReceived,
		DeathTypeGib,
        KnockBack,
        KnockBackVelocity,
        Stunned,
        HasParent,
        Respawned,
		VariableCount
	}

    /// <summary>
    /// Matched against GameEvent.eventType in OnGameEvent to kill enemies only, or every actor.
    /// </summary>
    public const int EventId_KillAllEnemies = 2033048419;
    public const int EventId_KillAllActors = 634092609;

    // multiplayer ID for spawning enemies
    public int multiplayerHashId;
    // damage collider
    public SimpleColliderBehavior damageCollider;
    // XP and soft currency values
    public float XP;
    public float softCurrency;
	/// <summary>
	/// Score points (High Score Stat)
	/// </summary>
	public float score;
    // max angular speed if NavAgent is used
    public float speedMaxAngular = 5.0f;
    // hit effect timer and color
    protected float flashTimer;	
	/// <summary>
	/// Seconds of stun remaining; Stunned is true while this is positive, and the invincibility
	/// countdown is frozen until it reaches zero.
	/// </summary>
	protected float stunTimer;
	public Color flashColor = Color.red;
    /// <summary>
    /// Length in seconds of the red flicker started by a non-lethal hit.
    /// </summary>
    public float flashTime = 2.0f;
    /// <summary>
    /// Half the flicker period: with 0.05 the colour or visibility toggles every 0.05 s, so a 2 s
    /// flash toggles about 40 times.
    /// </summary>
    public float flashFlickerRate = 0.05f;
    // ptr to critical hit effect
    public ParticleSystem criticalHitEffect;
    // the maximum value of player stat modifiers
    public EntityStatModifiers maxStatValues;

    // arrays of objects attached to player object that deal damage
    protected MeleeAttackBehavior[] meleeDamageBehaviors;
    /// <summary>
    /// These three arrays are filled once in Awake from child objects and are later used by
    /// SetDamageOwner and ApplyStatModifier.
    /// </summary>
    protected BulletFireBehavior[] bulletDamageBehaviors;
    protected SplashDamageBehavior[] splashDamageBehaviors;

    // invincibility timer
    public float invincibilityDuration;
    /// <summary>
    /// Set to invincibilityDuration by a hit that stuns or knocks back; UpdateInvincibilityTimer
    /// counts it down only while the actor is not stunned.
    /// </summary>
    protected float invincibilityTimer;
    /// <summary>
    /// Explicit invincibility flag, independent of the timer; SpawnEntity clears it.
    /// </summary>
    protected bool invincible;

    // actor health
    public int multiplayerIndex = -1;
    /// <summary>
    /// The Health and HealthNormalized setters clamp this to 0..healthMax, but HandleDamage(float)
    /// writes the field directly and only clamps at zero.
    /// </summary>
    protected float health;
    public float healthMax = 100;
    
    // damage last dealt by player weapon
    protected DamagePayload damageReceived;

    /// <summary>
    /// Current heading, turned toward facing at speedMaxAngular per second in UpdateMovement and
    /// used for the transform rotation.
    /// </summary>
    protected Vector3 facingActual;

    // player navigation
    public NavMeshAgent agent;

    // Off mesh link processing
    protected bool handlingOffMeshLink;
    /// <summary>
    /// Set when a manual link is refused for size; the next HandleOffMeshLink snaps the actor to
    /// offMeshLinkEnd and re-enables the agent.
    /// </summary>
    protected bool ignoringOffMeshLink;
    protected Vector3 offMeshLinkStart, offMeshLinkEnd;
    /// <summary>
    /// Seconds the current link traversal takes, computed by ExecuteOffMeshLink from distance and
    /// speed; offMeshLinkTimer counts up toward it.
    /// </summary>
    protected float offMeshLinkDuration;
    protected float offMeshLinkTimer;
    public delegate void OnOffMeshLinkComplete(Actor actorOwner);
    protected OffMeshLinkBehavior offMeshLinkBehavior;
    /// <summary>
    /// Compared as an integer with a link's allowableActorSize; a larger category than the link
    /// allows means the link is refused.
    /// </summary>
    public OffMeshLinkBehavior.OffMeshLinkSizeCatgeory offMeshLinkSizeCatgeory = OffMeshLinkBehavior.OffMeshLinkSizeCatgeory.Small;
    /// <summary>
    /// Called once with this actor when a traversal finishes, then left in place until the next
    /// ExecuteOffMeshLink replaces it.
    /// </summary>
    protected OnOffMeshLinkComplete offMeshLinkComplete;

    /// <summary>
    /// SpawnEntity uses this to choose the flyable or walkable navmesh mask; any type other than
    /// NavMeshFlyZone also resets yOffset to zero.
    /// </summary>
    protected EnvironmentManager.TerrainType walkableTerrainType;

    /// <summary>
    /// Computed in Init from the object's layer being Enemy or Boss; it controls kill-all events,
    /// debug invincibility and which multiplayer packet is sent.
    /// </summary>
    protected bool isEnemy;
    /// <summary>
    /// While set, UpdateMovement ignores direction and Update skips the terrain height sample.
    /// </summary>
    protected bool isInTurret;

    // parent
    protected Actor parent;
    /// <summary>
    /// The transform parent held before ParentToActor, restored by RemoveParent.
    /// </summary>
    protected UnityEngine.Transform prevParentTransform;

	// effects
	protected bool onFire;

    /// <summary>
    /// True when RespawnActor ran and the spawn count is above one; exposed to the state machine as
    /// Respawned.
    /// </summary>
    protected bool respawned;

    // when removing an entity, destroy it when it is complete
    protected bool pendingDestroy;

    /// <summary>
    /// Unit vector that UpdateMovement multiplies by knockBackSpeed while a knockback is decaying.
    /// </summary>
    protected Vector3 knockBackDirection;

    // knockback speed
    protected float knockBackSpeed;
    // knockback scale factor
    public float knockBackDamping = 1.0f;

    /// <summary>
    /// Optional modifier source; Speed, defense, knockback damping and link speed all ask it for an
    /// additive adjustment.
    /// </summary>
    public PerformanceModificationAggregator performanceMods;

    // entity renderer
    protected RendererManager rendererManager;

    /// <summary>
    /// enemy shield
    /// </summary>
	public ShieldRing shieldRing;

    /// <summary>
    /// True while stunTimer is positive.
    /// </summary>
    public bool Stunned
    {
        get {
            return stunTimer > 0.0f;
        }
    }
	/// <summary>
	/// The explicit flag always protects; the timer protects only when the actor is not stunned, so
	/// with 0.5 s of invincibility left and 0.2 s of stun left the actor can still be hit.
	/// </summary>
	public bool Invincible
	{
        get {
            return invincible || (!Stunned && invincibilityTimer > 0.0f);
        }
		set {
            invincible = value;
        }
	}
    public DamagePayload DamagePayload
    {
        get { return damageReceived; }
    }
	public ShieldRing ShieldRing
	{
		get { return shieldRing; }
	}
    /// <summary>
    /// A parented actor reports its parent's centre; otherwise the centre of damage collider 0 is
    /// used, falling back to the transform position.
    /// </summary>
    public override Vector3 Center
    {
        get
        {
            if (parent != null)
                return parent.Center;
            return (damageCollider)? damageCollider.GetColliderCenter(0) : gameObject.transform.position;
        }
    }
    /// <summary>
    /// Without a parent this is the agent radius scaled by the larger horizontal lossy scale;
    /// radius 0.5 with scale (2, 1, 3) gives 1.5, and no agent gives zero.
    /// </summary>
    public override float Radius
    {
        get
        {
            if (parent != null)
                return parent.Radius;
            if (agent != null)
                return agent.radius * Mathf.Max(transform.lossyScale.x, transform.lossyScale.z);
            return 0.0f;
        }
    }
    public override float Health
    {
        get { return health; }
        // Clamps into 0..healthMax, so setting 150 with healthMax 100 stores 100 and a negative
        // value stores 0.
        set { health = Mathf.Max(0, Mathf.Min(value, healthMax)); }
    }

    public override float HealthNormalized
    {
        get { return health / healthMax; }
        // Scales by healthMax before clamping: 0.5 with healthMax 200 stores 100, and 1.5 stores
        // 200.
        set { health = Mathf.Max(0, Mathf.Min(value * healthMax, healthMax)); }
    }
    public virtual bool IsPlayer { get { return false; } }
    public virtual bool IsEnemy { get { return isEnemy; } }

    /// <summary>
    /// Always reports destructible; the setter deliberately stores nothing.
    /// </summary>
    public override bool Destructable
    {
        get
        {
            return true;
        }
        set
        {
        }
    }
    public override Vector3 FacingActual
    {
        get { return facingActual; }
        // Writing sets both the target and the current heading, so the actor faces the new
        // direction at once without turning through UpdateMovement.
        set { facing = value; facingActual = value; }
    }
    public override int ExposedVariablesCount
    {
        get
        {
            return (int)ActorStateVariables.VariableCount;
        }
    }
    public bool IsDead
    {
        // Also true between Init and SpawnEntity, since Init sets health to zero.
        get { return health <= 0; }
    }
    public bool HasNavAgent
    {
        // Uses Unity's object-to-bool conversion, which is false for a missing or destroyed agent
        // component.
        get { return (bool)agent ? true : false; }
    }
    /// <summary>
    /// When an override returns false, UpdateNavAgent places the transform itself and the agent
    /// only plans paths.
    /// </summary>
    public virtual bool NavAgentUpdatesPosition
    {
        get { return true; }
    }
    public EnvironmentManager.TerrainType WalkableTerrainType
    {
        get { return walkableTerrainType; }
        set { walkableTerrainType = value; }
    }
    public int WalkableLayer
    {
        // Returns -1, every bit set, when there is no agent; the setter is ignored in that case.
        get { return (agent != null)? agent.walkableMask : -1; }
        set 
        { 
            if (agent != null)
                agent.walkableMask = value;
        }
    }
    public bool HandlingOffMeshLink
    {
        get { return handlingOffMeshLink; }
    }
    public Vector3 OffMeshLinkStartPosition
    {
        get
        {
            // These two report the zero vector whenever no traversal is in progress, so callers
            // must check HandlingOffMeshLink first.
            return handlingOffMeshLink? offMeshLinkStart : Vector3.zero;
        }
    }
    public Vector3 OffMeshLinkEndPosition
    {
        get
        {
            return handlingOffMeshLink ? offMeshLinkEnd : Vector3.zero;
        }
    }
	public PerformanceModificationAggregator PerformanceMods
	{
		get { return performanceMods; }
	}
    public override float Speed
    {
        get
        {
            // The modifier's result is added to the base speed, so base 4 with a modifier of 1
            // reads 5, and the result may exceed speedMax.
            if (performanceMods != null)
                return speed + performanceMods.GetModifiedPerformanceValue(PerformanceModification.PerformanceModificationCategory.Speed, speed);
            return speed;
        }
        // Caps at speedMax with no lower bound.
        set { speed = Mathf.Min(value, speedMax); }
    }
    public Actor Parent
    {
        get { return parent; }
    }

    /// <summary>
    /// Finds optional sibling components when fields were left unassigned, builds the renderer
    /// manager, caches damage behaviours from children, and pre-creates a pool of five critical-hit
    /// effects.
    /// </summary>
    public virtual void Awake()
    {
        if (shieldRing == null)
            shieldRing = GetComponent<ShieldRing>();
        if (shieldRing != null)
        {
            shieldRing.Init();
        }

        if (performanceMods == null)
            performanceMods = GetComponent<PerformanceModificationAggregator>();

        if (agent == null)
            agent = GetComponent<NavMeshAgent>();

        rendererManager = new RendererManager();
        rendererManager.UpdateOffSceenSkinnedMeshes = false;

        CacheRenderers();

		// cache array of attached objects that play damage
		meleeDamageBehaviors = GetComponentsInChildren<MeleeAttackBehavior>();
		bulletDamageBehaviors = GetComponentsInChildren<BulletFireBehavior>();
		splashDamageBehaviors = GetComponentsInChildren<SplashDamageBehavior>();

        if (criticalHitEffect != null)
        {
            ParticlePoolManager.CreatePfxPool(criticalHitEffect, 5, false);
        }
    }
    /// <summary>
    /// Resets visual state and creates the damage payload; an instanced actor that is not yet
    /// spawned spawns itself at its current position, and its shield ring is spawned too.
    /// </summary>
    void Start()
    {
        Destructable = true;
		onFire = false;
        SetColor(Color.white);
        flashTimer = 0;

        // Until this runs, damageReceived is null and HandleDamage ignores every hit.
        damageReceived = new DamagePayload();

	    if( instanced )
        {
            if (!spawned)
            {
                SpawnEntity(transform.position);
            }
            if (shieldRing != null)
            {
                shieldRing.SpawnEntity();
            }
        }

        knockBackSpeed = 0.0f;
    }
    /// <summary>
    /// An instanced actor or one flagged by DestroyEntity is destroyed outright; any other actor
    /// only drops its pending damage and is removed from the game.
    /// </summary>
    void OnDisable()
    {
        if (pendingDestroy || instanced)
        {
            DestroyActor();
        }
        else
        {
            // clear any pending damage
            if (damageReceived != null)
                damageReceived.Reset();
            RemoveEntity();
        }
    }

	/// <summary>
	/// Order matters: shield collider, flash timer, stun or invincibility timer, knockback decay,
	/// then movement, so a knockback that ends this frame no longer moves the actor.
	/// </summary>
	public virtual void Update()
	{
        const bool disableShield = true;

	    if (isPaused)
	        return;

        // Passes true exactly when a shield ring exists and reports its shield active, which
        // enables collider object 1 and disables object 0.
        SetShieldColliderActive((shieldRing != null) && (shieldRing.IsShieldActive() == disableShield));

        UpdateHitTimer();

        // Stun counts down first; the invincibility timer only advances on frames without stun.
        if (Stunned)
        {
            stunTimer -= Time.deltaTime;
            if (stunTimer <= 0.0f)
            {
                stunTimer = 0.0f;
            }
        }
        else
        {
            UpdateInvincibilityTimer();
        }
	    // Linear decay: a knockback of 20 falls to 18.4 after a 0.02 s frame at a deceleration of
	    // 80.
	    if (knockBackSpeed > 0f)
	    {
	        knockBackSpeed -= KnockBackDeceleration*Time.deltaTime;
            if (knockBackSpeed < 0f)
            {
                knockBackSpeed = 0f;
            }
	    }

	    Vector3 positionDelta = UpdateMovement();

        // With an agent the delta goes to UpdateNavAgent; otherwise the transform moves directly
        // and snaps to the sampled ground height unless in a turret.
        if (agent)
        {
            UpdateNavAgent(positionDelta);
        }
        else
        {
            // update the player's position
            Vector3 position = transform.position + positionDelta;

            if (!isInTurret)
            {
                EnvironmentManager.Instance.GetSampledHeight(position, ref position.y);
            }

            transform.position = position;
        }

        // Cleared every frame, so lastEventType only reflects an event received since the last
        // Update.
        lastEventType = -1;
	}
    /// <summary>
    /// Derives the actual speed from the frame's movement: a PositionDelta of 0.1 over a 0.02 s
    /// frame gives 5. The Max keeps the factor at least 1 for frames longer than a second, and a
    /// zero deltaTime leaves speedActual unchanged.
    /// </summary>
    void LateUpdate()
    {
        // store actual speed this frame
        if (transform.position == position0)
        {
            if (Time.deltaTime > 0.0f)
            {
                speedActual = 0.0f;
            }
        }
        else
        {
            if (Time.deltaTime > 0.0f)
            {
                speedActual = PositionDelta.magnitude * Mathf.Max(1.0f, 1.0f / Time.deltaTime);
            }
        }
        // position0 is this frame's final position; it is compared next frame and also serves as
        // the start point of off-mesh link traversals.
        position0 = transform.position;
    }
    #region parameters
    /// <summary>
    /// Indices 6 to 13 return the enum member's name, for example 9 gives "KnockBack"; all other
    /// indices are resolved by the base class.
    /// </summary>
    public override string GetVariableName(int index)
    {
		if (index >= (int)ActorStateVariables.OnOffMeshLink && index < (int)ActorStateVariables.VariableCount)
		{
			return ((ActorStateVariables)index).ToString();
		}
		else
		{
			return base.GetVariableName(index);
		}
    }
	/// <summary>
	/// Linear search over this class's names by exact, case-sensitive string comparison before
	/// falling back to the base.
	/// </summary>
	public override int GetVariableIndex(string variableName)
	{
		for (int i = (int)ActorStateVariables.OnOffMeshLink; i < (int)ActorStateVariables.VariableCount; ++i)
		{
			if( ((ActorStateVariables)i).ToString() == variableName )
				return i;
		}

		return base.GetVariableIndex(variableName);
	}
	/// <summary>
	/// Every Actor variable reports float as its type, even though most are read back as 0 or 1
	/// through the int overload.
	/// </summary>
	public override System.Type GetVariableType(int index)
	{
        switch ((ActorStateVariables)index)
		{
		case ActorStateVariables.OnOffMeshLink:
		case ActorStateVariables.DamageReceived:
		case ActorStateVariables.DeathTypeGib:
        case ActorStateVariables.KnockBack:
        case ActorStateVariables.KnockBackVelocity:
        case ActorStateVariables.Stunned:
        case ActorStateVariables.HasParent:
        case ActorStateVariables.Respawned:
			return typeof(float);
		default:
			return base.GetVariableType(index);
		}
	}
    /// <summary>
    /// Only KnockBackVelocity has a float value here, the current decaying knockback speed; every
    /// other index is passed to the base.
    /// </summary>
    public override bool GetNumericVariableValue(int index, out float numericValue)
    {
        numericValue = 0.0f;
        switch ((ActorStateVariables)index)
        {
        case ActorStateVariables.KnockBackVelocity:
            numericValue = knockBackSpeed;
            return true;

        default:
            return base.GetNumericVariableValue(index, out numericValue);
        }
    }
    /// <summary>
    /// Each Actor variable is exposed as a 0 or 1 flag; DamageReceived and DeathTypeGib read the
    /// payload from the most recent hit.
    /// </summary>
    public override bool GetNumericVariableValue(int index, out int numericValue)
    {
        numericValue = 0;
        switch ((ActorStateVariables)index)
        {
		case ActorStateVariables.OnOffMeshLink:
			numericValue = handlingOffMeshLink? 1 : 0;
			return true;

        case ActorStateVariables.DamageReceived:
            numericValue = damageReceived.hitPoints > 0 ? 1 : 0;
            return true;

        case ActorStateVariables.DeathTypeGib:
            numericValue = damageReceived.canGib ? 1 : 0;
            return true;

        case ActorStateVariables.KnockBack:
            numericValue = knockBackSpeed > 0f ? 1 : 0;
            return true;

        case ActorStateVariables.Stunned:
            numericValue = Stunned ? 1 : 0;
            return true;

        case ActorStateVariables.HasParent:
            numericValue = (parent != null)? 1 : 0;
            return true;

        case ActorStateVariables.Respawned:
            numericValue = respawned ? 1 : 0;
            return true;

        default:
            return base.GetNumericVariableValue(index, out numericValue);
        }
    }
    #endregion 

    #region Update
    /// <summary>
    /// Knockback takes priority and ignores direction; otherwise only a living, unstunned actor
    /// walks along direction on the XZ plane and turns toward facing, so dead or stunned actors
    /// return a zero delta.
    /// </summary>
    protected virtual Vector3 UpdateMovement()
    {
        Vector3 positionDelta = Vector3.zero;
        if (knockBackSpeed > 0f)
        {
            // apply knockback
            positionDelta = knockBackDirection * (knockBackSpeed * Time.deltaTime);
        }
        else if (health > 0 && !Stunned)
        {
            if (Speed != 0 && !isInTurret)
            {
                float movement = Speed * Time.deltaTime;

                positionDelta.x = (direction.x * movement);
                positionDelta.z = (direction.z * movement);
            }

            // update rotation if needed
            facingActual = Vector3.RotateTowards(facingActual, facing, speedMaxAngular * Time.deltaTime, 1f);
            // LookRotation needs a non-zero vector, so rotation is skipped while facingActual is
            // zero.
            if (facingActual.magnitude > 0f)
            {
                transform.rotation = Quaternion.LookRotation(facingActual);
            }
        }
        return positionDelta;
    }
    /// <summary>
    /// Off-mesh link handling runs first; while a link is traversed the agent and the movement
    /// delta are both ignored for the frame.
    /// </summary>
    protected virtual void UpdateNavAgent(Vector3 move)
    {
        // process off mesh links, if any
        HandleOffMeshLink();

        if (!handlingOffMeshLink)
        {
            // A dead, spawned actor keeps its agent enabled only while a knockback is still moving
            // it.
            if (spawned && IsDead)
            {
                agent.enabled = (knockBackSpeed > 0f);
            }

            bool agentEnabled = agent.enabled;
            if (agentEnabled)
            {
                agent.updatePosition = NavAgentUpdatesPosition;
                agent.speed = Speed;

                // The agent's base offset follows yOffset so a hovering actor keeps its height.
                if (agent.baseOffset != this.yOffset)
                    agent.baseOffset = this.yOffset;
            }

            // When the agent drives the position, the delta is pushed only during knockback,
            // because normal walking is handled by the agent's own path following.
            if (NavAgentUpdatesPosition)
            {
                // this is needed to ensure when traveling down slopes, the navagent doesn't start levitating
                if (agentEnabled && knockBackSpeed > 0f)
                    agent.Move(move);
            }
            else
            {
                // The transform is placed by hand here: nextPosition is the unconstrained step and
                // destination is a point ahead along direction, scaled by SpeedNormalized, for the
                // agent to steer toward.
                NavMeshHit navHit;
                Vector3 nextPosition = transform.position + move,
                    destination = transform.position + direction * SpeedNormalized;

                // When the step crosses a navmesh boundary, scale is 0.1 divided by the overshoot
                // past the hit point, or 1 if the overshoot is under 0.1. A step of 1 that hits
                // the edge at 0.5 gives scale 0.2, and the nearest edge to that point becomes the
                // new position.
                if (NavMesh.Raycast(transform.position, nextPosition, out navHit, agent.walkableMask))
                {
                    float dist0 = (navHit.position - transform.position).magnitude;
                    float dist1 = (move).magnitude;

                    float scale = Mathf.Min(0.1f, dist1 - dist0) / (dist1 - dist0);

                    Vector3 position = transform.position + (move * scale);

                    if (!NavMesh.FindClosestEdge(position, out navHit, agent.walkableMask))
                    {
                    }

                    nextPosition = navHit.position;

                    EnvironmentManager.Instance.GetSampledHeight(destination, EnvironmentManager.TerrainType.SimpleCollision, ref destination.y);
                }

                // Only an unparented actor sets an agent destination and resolves its height; a
                // parented actor gets the raw position.
                if (parent == null)
                {
                    if (agentEnabled)
                    {
                        agent.destination = destination;
                    }
                    // The height comes from the navmesh within at least one unit of vertical
                    // search, or from the terrain height sample when no navmesh point is found.
                    if (NavMesh.SamplePosition(nextPosition, out navHit, Mathf.Max(1f, Mathf.Abs(move.y) + 0.1f), agent.walkableMask))
                    {
                        nextPosition.y = navHit.position.y;
                    }
                    else
                    {
                        EnvironmentManager.Instance.GetSampledHeight(nextPosition, EnvironmentManager.TerrainType.SimpleCollision, ref nextPosition.y);
                    }
                }
                transform.position = nextPosition;
            }
        }
    }
    /// <summary>
    /// Snaps a point to the nearest navmesh position within 10 units on the agent's walkable mask,
    /// returning the point unchanged when none is found; it requires an agent.
    /// </summary>
    private Vector3 PositionOnNavMesh(Vector3 location)
    {
        NavMeshHit navHit;

        if (NavMesh.SamplePosition(location, out navHit, 10.0f, agent.walkableMask))
        {
            return navHit.position;
        }
        return location;
    }
    /// <summary>
    /// The flicker phase is whether the timer modulo twice flashFlickerRate lies in the upper half;
    /// the colour only changes when the phase flips. With a rate of 0.05, a timer of 1.97 gives
    /// 0.07, which is above 0.05, so the flash colour shows. The colour returns to white when the
    /// timer expires.
    /// </summary>
    private void UpdateHitTimer()
    {
        if (flashTimer > 0)
        {
            float beforeTimer = flashTimer;

            flashTimer -= Time.deltaTime;

            if (flashTimer > 0)
            {
                bool prevHit = (beforeTimer % (flashFlickerRate * 2)) > flashFlickerRate;
                bool hit = (flashTimer % (flashFlickerRate * 2)) > flashFlickerRate;

                if (prevHit != hit)
                    SetColor(hit ? flashColor : Color.white);
            }
            else
            {
                SetColor(Color.white);
                flashTimer = 0;
            }
        }
    }
	/// <summary>
	/// Uses the same phase test as UpdateHitTimer but toggles renderer visibility instead, and
	/// always ends visible.
	/// </summary>
	private void UpdateInvincibilityTimer()
	{
        if (invincibilityTimer > 0)
        {
            float beforeTimer = invincibilityTimer;
            
            invincibilityTimer -= Time.deltaTime;

            if (invincibilityTimer > 0)
            {
                bool prevHit = (beforeTimer % (flashFlickerRate * 2)) > flashFlickerRate;
                bool hit = (invincibilityTimer % (flashFlickerRate * 2)) > flashFlickerRate;

                if (prevHit != hit)
                    SetVisibility(hit);
            }
            else
            {
                invincibilityTimer = 0;

                SetVisibility(true);
            }
        }
	}

    /// <summary>
    /// Runs in one of three modes each frame: finishing a refused link, advancing an active
    /// traversal, or detecting a new link the agent has reached.
    /// </summary>
    protected void HandleOffMeshLink()
    {
        // Refused link: offMeshLinkEnd was set to the pre-link position, so the actor is returned
        // there and the agent, disabled on refusal, is turned back on.
        if (ignoringOffMeshLink)
        {
            transform.position = offMeshLinkEnd;
            agent.transform.position = offMeshLinkEnd;

            agent.enabled = true;

            ignoringOffMeshLink = false;
        }
        else
		if (handlingOffMeshLink)
        {
            offMeshLinkTimer += Time.deltaTime;

            // Progress runs from 0 to 1 as the timer reaches offMeshLinkDuration.
            float lerp = offMeshLinkTimer / offMeshLinkDuration;

            if (lerp >= 1.0f)
            {
                // On arrival the actor is snapped to the navmesh, the arc height is removed from
                // the stored previous position, and the agent either resumes its path or is sent
                // to the link end.
                transform.position = PositionOnNavMesh(offMeshLinkEnd); 

				position0.y -= yOffset;

                if (agent.enabled)
                {
                    agent.CompleteOffMeshLink();

					if (NavAgentUpdatesPosition && agent.hasPath)
						agent.Resume();
					else
						agent.SetDestination(offMeshLinkEnd);
                }
                yOffset = 0;
                
                handlingOffMeshLink = false;

                if (offMeshLinkComplete != null)
                {
                    offMeshLinkComplete(this);
                }
                if (offMeshLinkBehavior)
                {
                    offMeshLinkBehavior.CompleteTransition(offMeshLinkEnd);
                }
                offMeshLinkBehavior = null;
            }
            else
            {
                // The height above the straight line comes from the link's transitionCurve when it
                // has keys; otherwise it is a sine arc peaking at lerp 0.5. A 3 unit drop peaks 3
                // units up, and a level link still arcs 1 unit.
                Vector3 position = Vector3.Lerp(offMeshLinkStart, offMeshLinkEnd, lerp);

                if (offMeshLinkBehavior && offMeshLinkBehavior.transitionCurve.length > 0)
                {
                    yOffset = offMeshLinkBehavior.transitionCurve.Evaluate(lerp);
                }
                else
                {
                    yOffset = Mathf.Max(1, Mathf.Abs(offMeshLinkEnd.y - offMeshLinkStart.y)) * Mathf.Sin(Mathf.PI * lerp);
                }

                position.y += yOffset;
                
                transform.position = position;
            }
        }
        else
        {
            // check to see if we've triggered an off-link mesh
            if (agent.enabled && agent.isOnOffMeshLink)
            {
                bool isValid = true;

				// Default speed scaling for links without a behaviour; a positive fixedSpeed from
				// a behaviour overrides it in ExecuteOffMeshLink.
				float speedMultiplier = 1.2f;
				float fixedSpeed = 0.0f;

                // A manual link takes its behaviour from a component on the link object, cached in
                // offMeshLinkBehavior; too large an actor completes the link at once, disables the
                // agent and the link's usage, and is sent back next frame.
                if (agent.currentOffMeshLinkData.linkType == UnityEngine.OffMeshLinkType.LinkTypeManual)
                {
                    // check if link behavior for type of actor
                    if (offMeshLinkBehavior == null)
                    {
                        OffMeshLink offMeshLink = agent.currentOffMeshLinkData.offMeshLink;
                        if (offMeshLink != null)
                        {
							offMeshLinkBehavior = offMeshLink.GetComponent<OffMeshLinkBehavior>();
						}
                    }
                    if (offMeshLinkBehavior != null)
                    {
						speedMultiplier = offMeshLinkBehavior.transitionSpeedMultiplier;
						fixedSpeed = offMeshLinkBehavior.transitionSpeed;

						// check if allowable by actor size
						if ((int)offMeshLinkSizeCatgeory > (int)offMeshLinkBehavior.allowableActorSize)
						{
							// ignore offMeshLink, can't accomdate size
							isValid = false;
							offMeshLinkEnd = position0;

							agent.CompleteOffMeshLink();
							agent.enabled = false;
							offMeshLinkBehavior.DisableUsage();

							ignoringOffMeshLink = true;
						}
					}
                }
                else if (agent.currentOffMeshLinkData.linkType != UnityEngine.OffMeshLinkType.LinkTypeDropDown &&
				agent.currentOffMeshLinkData.linkType != UnityEngine.OffMeshLinkType.LinkTypeJumpAcross)
                    isValid = false;

                if (isValid)
                {
					ExecuteOffMeshLink(agent.currentOffMeshLinkData.endPos, fixedSpeed, speedMultiplier, null);
                }
            }
        }
    }
	/// <summary>
	/// Starts a traversal from the previous frame's position. Duration is distance over the fixed
	/// speed when one is given, else distance over speedMax times the multiplier: 6 units at
	/// speedMax 5 and multiplier 1.2 take 1 s, and a speed modifier of 0.3 raises the multiplier to
	/// 1.5 for 0.8 s. Only positive modifiers are added, and nothing happens without an agent.
	/// </summary>
	public virtual void ExecuteOffMeshLink(Vector3 destination, float speedFixed, float speedMultiplier, OnOffMeshLinkComplete completeDel)
	{
		if (agent != null)
		{
			offMeshLinkStart = position0;
			offMeshLinkEnd = destination;

			transform.position = offMeshLinkStart;

			if (NavAgentUpdatesPosition)
			    agent.Stop(true);

			if (offMeshLinkBehavior)
			{
				offMeshLinkBehavior.ExecuteTransition(offMeshLinkEnd);
			}

			facing = (offMeshLinkEnd - offMeshLinkStart);
			facing.y = 0;
						
			float distance = (offMeshLinkStart - offMeshLinkEnd).magnitude;

			if (speedFixed > 0)
			{
				offMeshLinkDuration = distance / speedFixed;
			}
			else
			{
                if (performanceMods != null)
                {
                    float speedMod = performanceMods.GetModifiedPerformanceValue(PerformanceModification.PerformanceModificationCategory.Speed, speedMultiplier);
                    if (speedMod > 0.0f)
                        speedMultiplier += speedMod;
                }
				offMeshLinkDuration = distance / (speedMax * speedMultiplier);
			}

			offMeshLinkComplete = completeDel;
			offMeshLinkTimer = 0;
			handlingOffMeshLink = true;
		}
	}
	/// <summary>
	/// Ignored without an enabled agent, during another traversal, or when the actor is too large
	/// for the link; the agent is sent toward the destination only when it drives the position.
	/// </summary>
	public void TriggerManualOffMeshLink(OffMeshLinkBehavior linkBehavior, Vector3 destination)
	{
		if (agent && agent.enabled && !handlingOffMeshLink)
		{
			if ((int)offMeshLinkSizeCatgeory > (int)linkBehavior.allowableActorSize)
				return;

            if (NavAgentUpdatesPosition)
			    agent.SetDestination(destination);

			offMeshLinkBehavior = linkBehavior;

			ExecuteOffMeshLink(destination, linkBehavior.transitionSpeed, linkBehavior.transitionSpeedMultiplier, null);
		}
	}
    /// <summary>
    /// Only objects carrying a Bullet deal damage here; the bullet's payload gets the contact point
    /// and bullet direction before HandleDamage, and its effect is attached once, since onFire is
    /// only cleared in Start.
    /// </summary>
    public virtual void OnDamageSimpleCollision(SimpleCollision.CollisionInfo info)
    {
		Bullet bullet = info.gameObject.GetComponent<Bullet>();
		if (bullet != null)
		{
			bullet.damageInfo.location = info.location;
            bullet.damageInfo.direction = bullet.Direction;
			HandleDamage(bullet.damageInfo, bullet.Owner);

			bullet.OnImpact();

			// Apply Effect (objects that have this look like they are on FIRE)
			if(bullet.entityEffect != null && !onFire)
			{
				PlayEffect(bullet.entityEffect.transform, transform, transform.position, transform.forward);
				onFire = true;
			}
		}
    }

    /// <summary>
    /// damage handler: accepts damage payload and set the state of the actor
    /// </summary>
    public override void HandleDamage(DamagePayload damage, Actor owner)
    {
        // The pipeline runs critical hit, defense, shield, knockback, health loss, stun, base
        // handling, multiplayer packets, then flash and invincibility; each step reads hitPoints
        // as the earlier steps left it.
        if (Invincible)
            return;

        // check cheat codes
        if (IsEnemy == false && DebugMenu.invincible == true)
            return;

        // The incoming values are assigned into this actor's own damageReceived, which the
        // following steps modify and which the state variables later read.
        if (gameObject.active && damageReceived != null)
        {
            damageReceived.Assign(damage);
            // A critical hit turns the damage into splash on the Enemy layer around the actor and
            // removes the direct damage: 10 hit points with a critical multiplier of 2 splash for
            // 20, and this actor takes 0 directly.
            if (damageReceived.criticalHitProbability > 0.0f && UnityEngine.Random.value < damageReceived.criticalHitProbability)
            {
                float hitPoints = damageReceived.hitPoints * damageReceived.criticalHitDamage;
                SplashDamageBehavior.CreateSplashDamage(transform.position, hitPoints, true, damageReceived.criticalKnockBackVelocity, 1 << LayerMask.NameToLayer("Enemy"), damageReceived.criticalSplashRadius, damageReceived.shieldRingType, owner);
                damageReceived.hitPoints = 0.0f;

                if (criticalHitEffect)
                {
                    Vector3 criticalHitLocation = Center;
                    if (damageCollider != null)
                        criticalHitLocation.y += damageCollider.GetColliderHeight(0) / 2.0f;
					SingletonMonoBehavior<ParticlePoolManager>.Instance.SpawnPfx(criticalHitEffect, criticalHitLocation);
                }
            }
            // Nothing below runs for an actor already at zero health.
            if (health > 0.0f)
            {
                // factors for others when calculating damage - player performance modifier in this case
                if (performanceMods != null)
                {
                    float defenseValue = performanceMods.GetModifiedPerformanceValue(PerformanceModification.PerformanceModificationCategory.Defense, damageReceived.hitPoints);
                    // Defense is subtracted from the damage; if it absorbs all of it the stun is
                    // cancelled too.
                    if (defenseValue != 0.0f)
                    {
                        damageReceived.hitPoints -= defenseValue;
                        if (damageReceived.hitPoints <= 0.0f)
                        {
                            damageReceived.hitPoints = 0.0f;
                            damageReceived.stunDuration = 0.0f;
                        }
                    }
                }

                bool isMultiplayerGamePlay = SingletonMonoBehavior<Multiplayer>.Instance.IsGameplay();

                // check for a shield ring
                if (shieldRing != null && shieldRing.LayerCount > 0)
                {
                    // check for shield
                    float hitPoints = damageReceived.hitPoints;

                    // ApplyDamage returns the damage that gets through; if nothing changed the
                    // shield took no part and its collider is switched off, otherwise the stun is
                    // cancelled.
                    damageReceived.hitPoints = shieldRing.ApplyDamage(damageReceived.hitPoints, damageReceived.shieldRingType, damageReceived.location);
                    if (hitPoints == damageReceived.hitPoints)
                    {
						SetShieldColliderActive(false);
                    }
                    else
                    {
                        damageReceived.stunDuration = 0.0f;
                    }

                    // multiplayer send enemy damage/shield damage event to client
                    if (isMultiplayerGamePlay && isEnemy && hitPoints > 0.0f)
                    {
                        SingletonMonoBehavior<MultiplayerPacketManager>.Instance.SendEnemyShieldPacket(multiplayerId, hitPoints, damageReceived.shieldRingType, damageReceived.location);
                    }

                }

                // hit, check for knockback
                if (HasNavAgent)
                {
                    ApplyKnockBack(damageReceived);
                }

                if (damageReceived.hitPoints > 0.0f)
                    GameApp.Instance.ProfileManager.PlayerProfile.MissionProgress.ScoreManager.OnDamage(owner, this, damageReceived);

                // Returns true on the killing hit; the owner receives XP and soft currency
                // truncated to whole numbers before the score manager records the kill.
                if (HandleDamage(damageReceived.hitPoints))
                {
                    // killed, save owner to give score
                    if (owner != null)
                        owner.KilledActor(this, (int)XP, (int)softCurrency);

                    GameApp.Instance.ProfileManager.PlayerProfile.MissionProgress.ScoreManager.OnKill(owner, this);
                }


                // Runs after the health check, so a killing hit never stuns because ApplyStun
                // requires positive health.
                ApplyStun(damageReceived);

                // The base receives the caller's original payload, not the modified
                // damageReceived.
                base.HandleDamage(damage,owner);

                // multiplayer send enemy damage event to client
                if (isMultiplayerGamePlay)
                {
                    if (isEnemy)
                    {
                        SingletonMonoBehavior<MultiplayerPacketManager>.Instance.SendEnemyHealthPacket(multiplayerId, health, damageReceived.canGib, damageReceived.stunDuration, damageReceived.knockBackVelocity, damageReceived.location);
                    }
                    else if(damageReceived.knockBackVelocity > 0 || damageReceived.stunDuration > 0)
                    {
                        // multiplayer send player get hit
                        SingletonMonoBehavior<MultiplayerPacketManager>.Instance.SendPlayerKnockbackStunPacket(damageReceived.knockBackVelocity, damageReceived.location, damageReceived.stunDuration);
                    }
                }
            }
            // A surviving actor starts flashing unless already flashing, and gains invincibility
            // only from hits that stun or knock back.
            if (damageReceived.hitPoints > 0 && health > 0)
            {
                // hit, but not dead
                if( flashTimer == 0 )
                   flashTimer = flashTime;

                // apply invincibility
                if (damageReceived.stunDuration > 0 || damageReceived.knockBackVelocity > 0)
                {
                    invincibilityTimer = invincibilityDuration;
                }
            }
        } 
    }
    /// <summary>
    /// Apply knock back from enemy shots
    /// </summary>
    public virtual void ApplyKnockBack(DamagePayload damageInfo)
    {
        if (agent == null || agent.enabled)
        {
            float knockBackSpeed = damageInfo.knockBackVelocity * knockBackDamping;

            if (performanceMods != null)
            {
                float knockBackMod = performanceMods.GetModifiedPerformanceValue(PerformanceModification.PerformanceModificationCategory.KnockBackDamping, knockBackDamping);
                if (knockBackMod != 0.0f)
                {
                    knockBackSpeed = damageInfo.knockBackVelocity * (knockBackDamping - knockBackMod);
                }
            }

            if (knockBackSpeed >= this.knockBackSpeed)
            {
                if (shieldRing != null && shieldRing.IsShieldActive() && damageInfo.shieldRingType != ShieldRingLayerType.All)
                    return;

                this.knockBackSpeed = knockBackSpeed;

                // Without a hit direction the actor is pushed straight away from the hit location.
                if (damageInfo.direction == Vector3.zero)
                {
                    knockBackDirection = transform.position - damageInfo.location;
                }
                else
                {
                    knockBackDirection = damageInfo.direction;
                }
                knockBackDirection.Normalize();
            }
        }
    }
    /// <summary>
    /// apply stun to ai scripted actor
    /// </summary>
    public void ApplyStun(DamagePayload damageInfo)
    {
        if (health > 0)
        {

            if (shieldRing != null && shieldRing.IsShieldActive())
            {
                return;
            }

            stunTimer = damageInfo.stunDuration;            
        }
    }
    /// <summary>
    // Applies specified damage and enables the hit effect if enabled
    /// </summary>
    public bool HandleDamage(float damage, bool flash)
    {
        if(flash && flashTimer == 0)
            flashTimer = flashTime;

        return HandleDamage(damage);
    }
    /// <summary>
    // Applies specified damage
    /// </summary>
    public bool HandleDamage(float damage)
    {
        health -= damage;

        if (health > 0) {
            return false;
        }
        health = 0;
        
        OnHealthDepleted();

        PendingRemoveEntity();

        // final damage
        return true;
    }

	/// <summary>
	/// Stops emission on the effect's legacy emitter and on its direct children only; deeper
	/// descendants keep emitting.
	/// </summary>
	protected void DisableEffect(Transform effect)
	{
		if (effect)
		{
			ParticleEmitter emitter = effect.GetComponent<ParticleEmitter>();
			if (emitter)
				emitter.emit = false;

			for (int i = 0; i < effect.childCount; i++)
			{
				emitter = effect.GetChild(i).gameObject.GetComponent<ParticleEmitter>();
				if (emitter)
					emitter.emit = false;
			}
		}
	}

    #endregion
    
    #region actor control

    /// <summary>
    /// The second argument is true only when the quality level is above zero; shadow-casting actors
    /// also move their mesh renderers to the object's layer.
    /// </summary>
    protected virtual void CacheRenderers()
    {
        rendererManager.AddRendererObject(gameObject,((int)QualityManager.Instance.GetQuality() > 0), false);
        if (castShadow)
            rendererManager.SetMeshRendererLayer(gameObject.layer);
    }
    public virtual void SetVisibility(bool vis)
    {
		if (rendererManager != null)
            rendererManager.SetVisibility(vis);
    }
    /// <summary>
    /// Writes the "_Color" material property through the renderer manager; it does nothing before
    /// Awake creates the manager.
    /// </summary>
    protected virtual void SetColor(Color color)
    {
        if (rendererManager != null)
            rendererManager.SetMaterialColorProperty("_Color", color);
    }

    public virtual void SetLayer(int layer)
    {
		if (rendererManager != null)
			rendererManager.SetMeshRendererLayer(layer);
	}
	/// <summary>
	/// Runs once per instance. Health is zero until SpawnEntity restores it, and agent rotation is
	/// turned off because UpdateMovement rotates the transform itself.
	/// </summary>
	public override void Init()
	{
        if (initialized)
            return;

        speed = 0;
        health = 0;
        facing = transform.TransformDirection(Vector3.forward);
        facingActual = facing;

		isEnemy = (gameObject.layer == LayerMask.NameToLayer("Enemy")) || (gameObject.layer == LayerMask.NameToLayer("Boss"));

        if (damageCollider != null)
        {
            // Subscribes damage collisions once, which the initialized guard above protects from
            // duplicate subscriptions.
            damageCollider.CollisionEvent += OnDamageSimpleCollision;
        }
        if (ownerSM != null)
            ownerSM.AddStateCompleteListener("Death", OnDeathCompleteListener);

        if (agent != null)
        {
            agent.angularSpeed = speedMaxAngular;
            agent.updateRotation = false;
        }

        SetColor(Color.white);
        flashTimer = 0;

		base.Init();
	}
    /// <summary>
    /// Clears the hit flash before the base reset.
    /// </summary>
    public override void Reset()
    {
        SetColor(Color.white);
        flashTimer = 0;

        base.Reset();
    }
    #endregion

    #region Entity
    /// <summary>
    /// Clears knockback as well, and resets the agent's path unless it is in the middle of an
    /// off-mesh link.
    /// </summary>
    public override void StopMovement()
	{
        base.StopMovement();
        knockBackSpeed = 0.0f;
		if ((agent != null) && (agent.enabled) && (agent.hasPath) && (!agent.isOnOffMeshLink))
		{
			agent.ResetPath();
			agent.velocity = Vector3.zero;
		}
	}

    /// <summary>
    /// Init runs first because it sets isEnemy, which selects the walkable mask. The spawn point is
    /// snapped to the navmesh and raised by yOffset, then health returns to healthMax and every
    /// timer, flag and link state is cleared.
    /// </summary>
    public override Entity SpawnEntity(Vector3 location)
    {
        Init();
        WalkableLayer = ((walkableTerrainType == EnvironmentManager.TerrainType.NavMeshFlyZone) ?
            EnvironmentManager.Instance.GetFlyable() : EnvironmentManager.Instance.GetWalkable(isEnemy));

        if (walkableTerrainType != EnvironmentManager.TerrainType.NavMeshFlyZone)
        {
            this.yOffset = 0;
        }

        if (HasNavAgent)
        {
            location = PositionOnNavMesh(location);
            agent.updatePosition = NavAgentUpdatesPosition;
            agent.updateRotation = false; 
        }
        location.y += yOffset;

        Entity prev = base.SpawnEntity(location);

        speed = 0;
        health = healthMax;

        SetColor(Color.white);
		SetVisibility(true);
        flashTimer = 0;

        invincibilityTimer = 0;
        stunTimer = 0;
        invincible = false;
        handlingOffMeshLink = false;
        knockBackSpeed = 0.0f;
        respawned = false;

        return prev;
    }
    /// <summary>
    /// Applies the requested direction immediately to both target and current heading.
    /// </summary>
    public override Entity SpawnEntity(Vector3 location, Vector3 direction)
    {
        Entity prev = SpawnEntity(location);
        facing = direction;
        facingActual = facing;
        knockBackSpeed = 0.0f;
        return prev;
    }
    /// <summary>
    /// Respawns in place; respawned is true only when the spawn count is above one after this
    /// spawn.
    /// </summary>
    public virtual Entity RespawnActor()
    {
        Entity prev = SpawnEntity(transform.position);
        respawned = (spawnCount > 1);
        return prev;
    }
    /// <summary>
    /// A living enemy removed during multiplayer gameplay sends a zero-health packet so clients see
    /// it die; health is zeroed and any parent link dropped before the base removal.
    /// </summary>
    public override void RemoveEntity()
    {
		if (isEnemy && health > 0 && SingletonMonoBehavior<Multiplayer>.Instance.IsGameplay())
        {
            // kill the enemy
            SingletonMonoBehavior<MultiplayerPacketManager>.Instance.SendEnemyHealthPacket(multiplayerId, 0, false, 0, 0, Vector3.zero);
        }

        health = 0;
        RemoveParent();
        base.RemoveEntity();
    }
    /// <summary>
    /// An inactive or disabled actor is destroyed at once; an active one is only flagged, and
    /// OnDisable destroys it when it is next disabled.
    /// </summary>
    public override void DestroyEntity()
    {
        if (gameObject.active == false)
        {
            DestroyActor();
        }
        else if (enabled == false)
        {
            DestroyActor();
        }
        else
        {
            pendingDestroy = true;
        }
    }

    /// <summary>
    /// Releases renderer references before the base destruction handling.
    /// </summary>
    protected override void OnEntityDestroyed()
    {
        if (rendererManager != null)
            rendererManager.Clear();

        base.OnEntityDestroyed();
    }

    public virtual void RegisterWithHUD()
    {
        if( HUDController.Instance != null )
            HUDController.Instance.RegisterActor(this);
    }
    public virtual void UnRegisterWithHUD()
    {
    }

    public void EnterTurret(TurretController turret)
    {
        isInTurret = true;
    }
    public void ExitTurret()
    {
        isInTurret = false;
    }

    /// <summary>
    /// An actor that died mid-jump is moved to the link's end before death completes.
    /// </summary>
    protected virtual void OnDeathCompleteListener()
    {
        if (handlingOffMeshLink)
            transform.position = offMeshLinkEnd;
        OnDeathComplete();
    }


    /// <summary>
    /// Credit from a non-enemy is forwarded to the player entity when there is one; enemies discard
    /// it.
    /// </summary>
    public virtual void KilledActor(Actor actor, int XP, int SC)
    {
        if (IsEnemy == false && EntityManager.Instance.Player != null)
        {
            EntityManager.Instance.Player.KilledActor(actor, XP, SC);
        }
    }
    #endregion

    #region child actor control

    /// <summary>
    /// Detaches from any parent first so the parent's RemovedEvent no longer refers to this actor.
    /// </summary>
    protected virtual void DestroyActor()
    {
        if( parent != null )
            RemoveParent();
        base.DestroyEntity();
    }

    /// <summary>
    /// ParentToActor- parent child actors on this actor, turn visibility off and out of buffer
    /// </summary>
    public virtual void ParentToActor(Actor newParent, bool visibility)
    {
        if (parent != null)
        {
            // parent removal
            RemoveParent();
        }
        if (newParent != null)
        {
            // switch to new parent
            parent = newParent;
            parent.RemovedEvent += OnParentRemoved;

            if (transform.parent != null)
                prevParentTransform = transform.parent;

            transform.parent = parent.gameObject.transform;
            
            SetColor(Color.white);
            flashTimer = 0;
            stunTimer = 0;
            invincibilityTimer = 0;

            SetVisibility(false);

            SingletonClass<EntityManager>.Instance.Entities.RemoveComponent(this);
        }
    }
    /// <summary>
    /// Matches the RemovedEvent handler signature; the parent being removed detaches this child.
    /// </summary>
    protected void OnParentRemoved(GameObject entityOwner)
    {
        RemoveParent();
    }
    /// <summary>
    /// Restores the old transform parent only if the actor is still under the parent actor, then
    /// unsubscribes, shows the actor, snaps an agent-driven actor onto the navmesh and returns it
    /// to the entity list.
    /// </summary>
    public virtual void RemoveParent()
    {
        if (parent != null)
        {
            // restore unparented actor to render buffer
            if (transform.parent == parent.gameObject.transform)
            {
               transform.parent = prevParentTransform;
            }
            prevParentTransform = null;

            if (parent != null)
            {
                parent.RemovedEvent -= OnParentRemoved;
            }
            parent = null;

            SetVisibility(true);
            if (HasNavAgent)
            {
                SetPosition(PositionOnNavMesh(transform.position));
            }

            SingletonClass<EntityManager>.Instance.Entities.AddComponent(this);
        }
    }

    #endregion

    /// <summary>
    /// Makes every cached splash, melee and bullet behaviour attribute its damage to the given
    /// owner.
    /// </summary>
    public void SetDamageOwner(Actor owner)
    {
		foreach(SplashDamageBehavior splasher in splashDamageBehaviors)
		{
			splasher.Owner = owner;
        }
		foreach(MeleeAttackBehavior melee in meleeDamageBehaviors)
        {
			melee.Owner = owner;
		}
		foreach(BulletFireBehavior bullet in bulletDamageBehaviors)
        {
			bullet.Owner = owner;
        }
    }

    /// <summary>
    /// Kill events apply float.MaxValue damage, which always drives health to zero; other events go
    /// to the base, and the event type is recorded until the next Update clears it.
    /// </summary>
    public override void OnGameEvent(GameEvent e)
    {
        switch (e.eventType)
        {
        case EventId_KillAllEnemies:
            if( isEnemy )
            HandleDamage(float.MaxValue);
            break;
        case EventId_KillAllActors:
            HandleDamage(float.MaxValue);
            break;
        default:
            base.OnGameEvent(e);
            break;
        }
        lastEventType = e.eventType;
    }

    /// <summary>
    /// Each stat is a fractional increase applied to the current value, capped when the matching
    /// maximum is positive: XP 100 with stat.xp 0.5 becomes 150. Score is raised twice in sequence,
    /// by points and then by score, so 100 with 0.1 and 0.2 becomes 132. healthMax changes without
    /// touching current health, and repeated calls compound.
    /// </summary>
    public void ApplyStatModifier(EntityStatModifiers stat)
    {
        // experience points
        float val = XP * stat.xp;
        XP += val;
        if (maxStatValues.xp > 0.0f && XP > maxStatValues.xp)
            XP = maxStatValues.xp;

        // soft currency
        val = softCurrency * stat.sc;
        softCurrency += val;
        if (maxStatValues.sc > 0.0f && softCurrency > maxStatValues.sc)
            softCurrency = maxStatValues.sc;

		// score
		val = score * stat.points;
		score += val;
		if (maxStatValues.points > 0.0f && score > maxStatValues.points)
			score = maxStatValues.points;

        // health
        healthMax += healthMax * stat.health;
        
        if (maxStatValues.health > 0.0f && healthMax > maxStatValues.health)
            healthMax = maxStatValues.health;

        // speed
        speedMax += speedMax * stat.speed;
        if (maxStatValues.speed > 0.0f && speedMax > maxStatValues.speed)
            speedMax = maxStatValues.speed;

        // score
        score += score * stat.score;
        if (maxStatValues.score > 0.0f && score > maxStatValues.score)
            score = maxStatValues.score;

        // splash damage
		foreach(SplashDamageBehavior splasher in splashDamageBehaviors)
        {
			splasher.damageInfo.hitPoints += splasher.damageInfo.hitPoints * stat.splashDamage;
			if (maxStatValues.splashDamage > 0.0f && splasher.damageInfo.hitPoints > maxStatValues.splashDamage)
            {
				splasher.damageInfo.hitPoints = maxStatValues.splashDamage;
            }
        }
        // melee
		foreach(MeleeAttackBehavior melee in meleeDamageBehaviors)
        {
			melee.damageInfo.hitPoints += melee.damageInfo.hitPoints * stat.meleeDamage;
			if (maxStatValues.meleeDamage > 0.0f && melee.damageInfo.hitPoints > maxStatValues.meleeDamage)
            {
				melee.damageInfo.hitPoints = maxStatValues.meleeDamage;
            }
        }
        // bullet
		foreach(BulletFireBehavior bullet in bulletDamageBehaviors)
        {
			bullet.damageInfo.hitPoints += bullet.damageInfo.hitPoints * stat.bulletDamage;
			if (maxStatValues.bulletDamage > 0.0f && bullet.damageInfo.hitPoints > maxStatValues.bulletDamage)
            {
				bullet.damageInfo.hitPoints = maxStatValues.bulletDamage;
            }
        }

        // Knockback damping is kept within 0..1 regardless of the modifier's sign.
        knockBackDamping += knockBackDamping * stat.knockBackDamping;
        if (knockBackDamping < 0.0f)
        {
            knockBackDamping = 0.0f;
        }
        if (knockBackDamping > 1.0f)
        {
            knockBackDamping = 1.0f;
        }
	
    }

    /// <summary>
    /// Hook called every time HandleDamage(float) leaves health at zero.
    /// </summary>
    protected virtual void OnHealthDepleted()
    {

    }
    
    /// <summary>
    /// Enables collider object 1 when val is true and object 0 otherwise; a dead actor's colliders
    /// are left as they are.
    /// </summary>
    protected void SetShieldColliderActive(bool val)
    {
        if (damageCollider != null && health > 0.0f)
        {
            damageCollider.SetColliderObjectActive(0, !val);
            damageCollider.SetColliderObjectActive(1, val);
        }
    }

	/// <summary>
	/// Both state helpers do nothing when there is no state machine; GetState returns null when
	/// there is no machine or no active state.
	/// </summary>
	public void SwitchState(string stateName)
	{
		if (ownerSM != null)
			ownerSM.SetStateActive(stateName);
	}
	public string GetState()
	{
		if (ownerSM != null && ownerSM.ActiveState != null)
			return ownerSM.ActiveState.stateName;
		return null;
	}

    /// <summary>
    /// Editor view of navigation: a red sphere at the agent's destination and lines joining the
    /// corners of its current path.
    /// </summary>
    void OnDrawGizmos()
    {
        if (HasNavAgent)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(agent.destination, 0.25f);

            if( agent.path.corners.Length > 0 )
            {
                Vector3 start = agent.path.corners[0];
                for (int i = 1; i < agent.path.corners.Length; ++i)
                {
                    Gizmos.DrawLine(start,agent.path.corners[i]);
                    start = agent.path.corners[i];
                }
            }
        }
    }
}
#endregion // Actor
