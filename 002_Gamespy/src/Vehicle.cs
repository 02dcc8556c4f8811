/*
 * Vehicle is an Actor that another actor can board and drive. When a Player touches the entry
 * collider, ActorCollide starts or, in multiplayer gameplay, a pickup packet is sent instead.
 * ActorCollide sends the operator along an off-mesh link to entryPoint, and
 * OnActorOperatorEntryComplete then parents the operator, takes its layer and decides whether the
 * vehicle is driven locally or is remote. Each frame UpdateMovement eases the velocity toward its
 * target and tilts the body, and LateUpdate measures the actual speed and drains health on timed
 * vehicles. OnHealthDepleted ejects the operator. Vehicle state is exposed through indices that
 * continue after the Actor variables.
 */
using System.Xml.Serialization;
using System;
using UnityEngine;

public class Vehicle : Actor
{
	/// <summary>
	/// Values 0 to 3 are real actions, InvalidAction (-1) means none, and ActionCount (4) sizes
	/// auxActionTriggers.
	/// </summary>
	public enum AuxiliaryAction
	{
		InvalidAction = -1,
		AuxiliaryAction0,
		AuxiliaryAction1,
		AuxiliaryAction2,
		AuxiliaryAction3,
		ActionCount
	}

	/// <summary>
	/// Binds one input event to an auxiliary action; when it fires, coolDown and exclusive are
	/// handed back to OnInputEvent, which passes them to StickInput.
	/// </summary>
	[Serializable]
	public class AuxiliaryActionTrigger
	{
		public StickInput.InputEvent inputEvent;
		public AuxiliaryAction auxAction = AuxiliaryAction.InvalidAction;
		public float coolDown = 0.0f;
		public float exclusive = 0.0f;
	}
	
	public float acceleration;
	public float deceleration;
	public float speedPitch = 0;
	/// <summary>
	/// The loops in AuxiliaryActionSupported and ActivateAuxiliaryAction read every element, so
	/// each slot must hold a trigger.
	/// </summary>
	public AuxiliaryActionTrigger[] auxActionTriggers = new AuxiliaryActionTrigger[(int)AuxiliaryAction.ActionCount];
	/// <summary>
	/// Set through SetActiveAction, reported as the AuxiliaryAction state variable, and reset to
	/// InvalidAction at the end of every LateUpdate, so it reads as set only until then.
	/// </summary>
	protected AuxiliaryAction activeAction = AuxiliaryAction.InvalidAction;

	public DamagePayload movementDamage;
	public SimpleColliderBehavior entryCollider;
	public Transform entryPoint;
	public bool orientOperatorToFacing = false;
	public AudioClip musicClip = null;

	/// <summary>
	/// Holds the music that was playing before RegisterWithHUD swapped in musicClip;
	/// UnRegisterWithHUD plays it again and clears it.
	/// </summary>
	private AudioClip prevMusicClip = null;

	/// <summary>
	/// Captured in Start; boarding copies the operator's layer onto the vehicle, and RemoveEntity
	/// puts this one back.
	/// </summary>
	protected int originalLayer;
	/// <summary>
	/// The speed tilt, eased each frame in UpdateMovement and reset to identity on spawn.
	/// </summary>
	protected Quaternion pitchRotation;
	protected float speedAngular;
	/// <summary>
	/// Smoothed velocity that UpdateMovement moves toward the target velocity; LateUpdate may
	/// overwrite it with the measured position delta.
	/// </summary>
	protected Vector3 movement;
	protected DamagePayload movementDamageActual;

	/// <summary>
	/// Only the upper bound is clamped; the setter caps values above speedMaxAngular and accepts
	/// anything below it.
	/// </summary>
	public override float SpeedAngular
	{
		get { return speedAngular; }
		set { speedAngular = Mathf.Min(value, speedMaxAngular); }
	}

	/// <summary>
	/// Expressed as a fraction of speedMaxAngular, for example with a maximum of 180, a
	/// speedAngular of 90 reads 0.5, and setting 0.5 stores 90.
	/// </summary>
	public override float SpeedAngularNormalized
	{
		get { return speedAngular / speedMaxAngular; }
		set { SpeedAngular = value * speedMaxAngular; }
	}

	/// <summary>
	/// Numbering starts at the base count, so vehicle indices never collide with Actor ones: with a
	/// base count of N these are N, N+1, N+2 and VariableCount is N+3.
	/// </summary>
	protected enum VehicleStateVariables
	{
		HasOperatorActor = ActorStateVariables.VariableCount,
		OperatorOnboard,
		AuxiliaryAction,
		VariableCount
	}

	protected Actor actorOperator;
	protected GunManager gunManager;

	/// <summary>
	/// True when a non-Player operator boards during multiplayer gameplay; then the nav agent moves
	/// the vehicle instead of UpdateMovement.
	/// </summary>
	private Multiplayer multiplayer;
	private bool remote;

	/// <summary>
	/// Speed performance modification recomputed at the start of each UpdateMovement; a nonzero
	/// value makes even a remote vehicle drive itself.
	/// </summary>
	private float currentSpeedMod;
	/// <summary>
	/// The agent drives the transform only for a remote vehicle with no speed modification; a local
	/// vehicle, or one with a modifier active, returns false.
	/// </summary>
	public override bool NavAgentUpdatesPosition
	{
		get { return remote && currentSpeedMod == 0; }
	}

	public FollowTargetMovementController followTargetMovementController;

	/// <summary>
	/// When above zero and the vehicle is occupied, LateUpdate drains health linearly over this
	/// many seconds using lifetimeTimer, which SpawnEntity resets.
	/// </summary>
	public float lifetimeDuration;
	private float lifetimeTimer;

	public override int ExposedVariablesCount
	{
		get { return (int)VehicleStateVariables.VariableCount; }
	}
	
	public DamagePayload MovementDamageActual
	{
		get { return movementDamageActual; }
	}

	public Actor Operator
	{
		get { return actorOperator; }
	}

	/// <summary>
	/// With a nonzero speed modification or during an off-mesh link the getter ignores the stored
	/// speed: speedMax 10 and modification 5 give 15, which can exceed speedMax, while the setter
	/// still caps at speedMax.
	/// </summary>
	public override float Speed
	{
		get
		{
			if(performanceMods)
			{
				float speedMod = performanceMods.GetModifiedPerformanceValue(PerformanceModification.PerformanceModificationCategory.Speed, speed);
				if(speedMod != 0 || handlingOffMeshLink)
				{
					return speedMax + speedMod;
				}
			}

			return speed;
		}
		set
		{
			speed = Mathf.Min(value, speedMax);
		}
	}

	public GunManager GunManager
	{
		get { return gunManager; }
	}

	// MonoBehaviour methods
	public override void Awake()
	{
		base.Awake();

		followTargetMovementController = GetComponent<FollowTargetMovementController>();
		multiplayer = SingletonMonoBehavior<Multiplayer>.Instance;
		if(multiplayer.IsReady())
		{
			// The id comes from the object name, so two vehicles sharing a name share an id, the
			// same on every peer.
			multiplayerId = StringUtils.StableHashCode(name);
			// The vehicle stays on the Entity channel until boarded; OnActorOperatorEntryComplete
			// switches it to Player and OnHealthDepleted switches it back.
			multiplayerChannel = (uint)PacketManager.MultiplayerChannel.Entity;
		}
	}
	
	private void Start()
	{
		Destructable = true;
		onFire = false;
		SetColor(Color.white);
		
		flashTimer = 0;
		
		damageReceived = new DamagePayload();
		movementDamageActual = new DamagePayload();
		// A working copy lets OnDamageSimpleCollision scale hit points and knockback per impact
		// while movementDamage keeps the configured base values.
		movementDamageActual.Assign(movementDamage);
		
		// An instanced vehicle that has not spawned yet spawns here at its current position.
		if(instanced && !spawned)
		{
			SpawnEntity(transform.position);
		}

		// Enable the shield collider.
		if(shieldRing)
		{
			SetShieldColliderActive(true);
		}
		
		originalLayer = gameObject.layer;
		knockBackSpeed = 0;
	}

	private void LateUpdate()
	{
		if(transform.position == position0)
		{
			if(Time.deltaTime > 0)
			{
				speedActual = 0;
			}
		}
		else if(Time.deltaTime > 0)
		{
			// Converts the frame's displacement to a per-second speed, for example 0.2 units in
			// 0.02 seconds gives 0.2 × 50 = 10; for frames longer than one second the multiplier
			// stays 1.
			speedActual = PositionDelta.magnitude * Mathf.Max(1.0f, 1.0f / Time.deltaTime);
		}

		// Correct for NavAgent updating position out of sync physics.
		float speedMod = performanceMods.GetModifiedPerformanceValue(PerformanceModification.PerformanceModificationCategory.Speed, speed);
		// Only under plain control (no speed modification, knockback or link): if the vehicle
		// moved less than half the expected distance, for example 0.05 against 10 × 0.02 = 0.2
		// (ratio 0.25), movement takes the measured delta.
		if(speedMod == 0 && knockBackSpeed == 0 && !handlingOffMeshLink)
		{
			Vector3 moveDelta = movement * Time.deltaTime;
			float speedDiff = Mathf.Abs(PositionDelta.magnitude) / Mathf.Abs(moveDelta.magnitude);
			if(speedDiff < 0.5f)
			{
				movement = PositionDelta;
			}
		}
		
		position0 = transform.position;
		// Clearing here limits a triggered auxiliary action to being reported until this point of
		// the frame.
		activeAction = AuxiliaryAction.InvalidAction;

		// If this vehicle is on a timer, it's just a remnant from a power-up and should not live long.
		if(lifetimeDuration > 0 && actorOperator != null)
		{
			lifetimeTimer += Time.deltaTime;
			if(lifetimeTimer > lifetimeDuration)
			{
				// Clamping keeps the elapsed fraction at most 1, so the remaining hit points
				// computed below never go negative.
				lifetimeTimer = lifetimeDuration;
			}

			if(!remote)
			{
				// For example duration 10, elapsed 4 and healthMax 100 leave 60 hit points; at
				// health 70 this deals 10. The HandleDamage override zeroes payload hit points on
				// timed vehicles, so their health drops through this drain rather than through
				// payload damage.
				float remainingHitPoints = (1.0f - lifetimeTimer / lifetimeDuration) * healthMax;
				if(remainingHitPoints < health)
				{
					HandleDamage(health - remainingHitPoints);
				}
			}

			float remainingLife = lifetimeDuration - lifetimeTimer;
			// Flashing starts in the last flashTime seconds and the flicker interval shrinks from
			// 0.1 toward 0.05: with flashTime 3 and 1.5 seconds left it is 0.1 − 0.05 × 0.5 =
			// 0.075.
			if(remainingLife < flashTime)
			{
				if(flashTimer <= 0)
				{
					flashTimer = flashTime;
				}

				float maxFlashRate = 0.1f;
				float minFlashRate = 0.05f;
				flashFlickerRate = maxFlashRate - (maxFlashRate - minFlashRate) * (1.0f - remainingLife / flashTime);
			}
		}
	}

	// IStateManagedInterface methods
	public override string GetVariableName(int index)
	{
		// Vehicle indices are named after their enum members; any other index goes to the base
		// class.
		if(index >= (int)VehicleStateVariables.HasOperatorActor && index < (int)VehicleStateVariables.VariableCount)
		{
			return ((VehicleStateVariables)index).ToString();
		}

		return base.GetVariableName(index);
	}

	public override int GetVariableIndex(string variableName)
	{
		// Linear search over the vehicle names such as "OperatorOnboard", falling back to the base
		// lookup when none match.
		for(int i = (int)VehicleStateVariables.HasOperatorActor; i < (int)VehicleStateVariables.VariableCount; ++i)
		{
			if(((VehicleStateVariables)i).ToString() == variableName)
			{
				return i;
			}
		}

		return base.GetVariableIndex(variableName);
	}

	public override Type GetVariableType(int index)
	{
		switch((VehicleStateVariables)index)
		{
		case VehicleStateVariables.HasOperatorActor :
		case VehicleStateVariables.OperatorOnboard:
		case VehicleStateVariables.AuxiliaryAction:
			return typeof(int);
		}

		return base.GetVariableType(index);
	}
	
	/// <summary>
	/// None of the vehicle variables is float-typed, so this overload only forwards to the base
	/// class.
	/// </summary>
	public override bool GetNumericVariableValue(int index, out float numericValue)
	{
		numericValue = 0.0f;
		
		return base.GetNumericVariableValue(index, out numericValue);
	}
	
	public override bool GetNumericVariableValue(int index, out int numericValue)
	{
		numericValue = 0;
		switch((VehicleStateVariables)index)
		{
		case VehicleStateVariables.HasOperatorActor:
			numericValue = (actorOperator != null) ? 1 : 0;
			return true;

		case VehicleStateVariables.OperatorOnboard:
			// ActorCollide sets the operator before it walks to the entry point, so during that
			// walk HasOperatorActor reads 1 and OperatorOnboard reads 0.
			numericValue = (actorOperator != null && !actorOperator.HandlingOffMeshLink) ? 1 : 0;
			return true;

		case VehicleStateVariables.AuxiliaryAction:
			numericValue = (int)activeAction;
			return true;
		}
		return base.GetNumericVariableValue(index, out numericValue);
	}

	// Actor methods

	public override void Init()
	{
		// The guard stops a second call from subscribing OnEntrySimpleCollision twice; the entry
		// collider starts inactive.
		if(initialized)
		{
			return;
		}

		base.Init();
		gunManager = GetComponent<GunManager>();

		if(entryCollider != null)
		{
			entryCollider.CollisionEvent += OnEntrySimpleCollision;
			entryCollider.Active = false;
		}
	}

	/// <summary>
	/// Resets per-life state on each spawn: movement, tilt, the damage copy, the lifetime timer,
	/// the indicator icon and active guns.
	/// </summary>
	public override Entity SpawnEntity(Vector3 location)
	{
		Entity ent = base.SpawnEntity(location);
		
		movement = Vector3.zero;
		pitchRotation = Quaternion.identity;
		
		// The copy is created in Start, so a spawn that happens before Start skips this step.
		if(movementDamageActual != null)
		{
			movementDamageActual.Assign(movementDamage);
		}

		OffscreenObjectIndicator indicator = GetComponent<OffscreenObjectIndicator>();
		if(indicator != null)
		{
			indicator.enabled = true;
			indicator.SetActiveIcon((int)OffscreenObjectIndicator.IndicatorIcon.Vehicle);
		}

		lifetimeTimer = 0;

		if(gunManager != null)
		{
			gunManager.SetGunsActive(true);
		}

		return ent;
	}

	public override Entity SpawnEntity(Vector3 location, Vector3 direction)
	{
		Entity ent = SpawnEntity(location);

		// Setting both facings and the rotation at once makes the vehicle appear already turned
		// instead of rotating from its old facing.
		facingActual = facing = direction;
		transform.rotation = Quaternion.LookRotation(facingActual);

		return ent;
	}

	public override void RemoveEntity()
	{
		// The HUD is released while the operator is still known, and the layer taken from the
		// operator during boarding is undone.
		UnRegisterWithHUD();
		actorOperator = null;

		gameObject.layer = originalLayer;
		if(damageCollider != null)
		{
			damageCollider.objectLayer = gameObject.layer;
		}

		OffscreenObjectIndicator indicator = GetComponent<OffscreenObjectIndicator>();
		if(indicator != null)
		{
			indicator.enabled = false;
		}

		base.RemoveEntity();
	}

	public override void DestroyEntity()
	{
		UnRegisterWithHUD();
		actorOperator = null;

		EnemyHealthBar healthBar = GetComponent<EnemyHealthBar>();
		if(healthBar != null)
		{
			healthBar.enabled = false;
		}

		OffscreenObjectIndicator indicator = GetComponent<OffscreenObjectIndicator>();
		if(indicator != null)
		{
			indicator.enabled = false;
		}

		base.DestroyEntity();
	}

	protected override void CacheRenderers()
	{
		// Stop gun manager to avoid caching gun position if used before the actor is active.
		if(gunManager != null)
		{
			gunManager.SetGunsActive(false);
		}

		base.CacheRenderers();
		
		if(gunManager != null)
		{
			gunManager.SetGunsActive(true);
		}
	}

	public override void SetVisibility(bool vis)
	{
		if(gunManager != null)
		{
			gunManager.SetGunVisibility(vis);
		}

		base.SetVisibility(vis);
	}
	
	/// <summary>
	/// Tints the current gun's "_Color" too, so the gun changes color along with the body.
	/// </summary>
	protected override void SetColor(Color color)
	{
		if(gunManager != null && gunManager.CurrentGun != null)
		{
			gunManager.CurrentGun.RendererMgr.SetMaterialColorProperty("_Color", color);
		}

		base.SetColor(color);
	}

	public override void SetLayer(int layer)
	{
		if(gunManager != null && gunManager.CurrentGun != null)
		{
			gunManager.CurrentGun.RendererMgr.SetMeshRendererLayer(layer);
		}
		
		base.SetLayer(layer);
	}

	public override void RegisterWithHUD()
	{
		// Requires a spawned vehicle and a HUD; it subscribes OnInputEvent, pushes a rotating
		// camera target and, if musicClip is set, swaps the music after saving the current clip.
		if(spawned && SingletonMonoBehavior<HUDController>.Instance)
		{
			SingletonMonoBehavior<HUDController>.Instance.RegisterActor(this, Color.green, "Stopwatch_Timer");
			SingletonMonoBehavior<HUDController>.Instance.NormalControls.AddInputEventListener(OnInputEvent);
			
			if(SingletonMonoBehavior<GameplayCameraManager>.InstanceExists)
			{
				SingletonMonoBehavior<GameplayCameraManager>.Instance.PushCameraTarget(gameObject, GameplayCameraManager.GameplayCameraType.Rotating, false);
			}
			
			if(musicClip != null)
			{
				prevMusicClip = SingletonMonoBehavior<AudioPlayer>.Instance.GetMusicClip();
				SingletonMonoBehavior<AudioPlayer>.Instance.PlayMusicClip(musicClip);
			}
		}
	}
	
	public override void UnRegisterWithHUD()
	{
		// Also requires an active mission; it reverses RegisterWithHUD, restoring music only when
		// a clip was saved.
		if(spawned && GameplayManager.MissionActive && SingletonMonoBehavior<HUDController>.Instance != null)
		{
			SingletonMonoBehavior<HUDController>.Instance.NormalControls.RemoveInputEventListener(OnInputEvent);

			if(prevMusicClip != null)
			{
				SingletonMonoBehavior<AudioPlayer>.Instance.PlayMusicClip(prevMusicClip);
				prevMusicClip = null;
			}

			if(SingletonMonoBehavior<GameplayCameraManager>.InstanceExists)
			{
				SingletonMonoBehavior<GameplayCameraManager>.Instance.RemoveCameraTarget(gameObject, false);
			}
		}
	}

	/// <summary>
	/// Returns this frame's horizontal displacement; y is never set. Translation needs the vehicle
	/// alive and not in a turret, while the facing and tilt update whenever it is alive.
	/// </summary>
	protected override Vector3 UpdateMovement()
	{
		Vector3 move = Vector3.zero;
		currentSpeedMod = 0;

		if(health > 0)
		{
			if(!isInTurret)
			{
				if(performanceMods)
				{
					currentSpeedMod = performanceMods.GetModifiedPerformanceValue(PerformanceModification.PerformanceModificationCategory.Speed, speed);
				}
				
				agent.updatePosition = NavAgentUpdatesPosition;

				// A remote vehicle with no modifier leaves move at zero because the nav agent
				// moves it.
				if(!remote || currentSpeedMod != 0)
				{
					// A speed boost or off-mesh link overrides steering: direction comes from the
					// facing or the link vector and speed becomes speedMax plus the modifier.
					if(currentSpeedMod != 0 || handlingOffMeshLink)
					{
						if(!handlingOffMeshLink)
						{
							direction = facingActual.normalized;
						}
						else
						{
							direction = (offMeshLinkEnd - offMeshLinkStart).normalized;
							if(offMeshLinkBehavior != null)
							{
								facing = direction;
								facing.y = 0;
							}
						}
						
						direction.y = 0;
						speed = speedMax + currentSpeedMod;
					}
					
					Vector3 velocity = direction * speed;
					
					// The acceleration is raised to a power that grows past speedMax: acceleration
					// 20 at target 15 with speedMax 10 gives 20^1.5 ≈ 89.4. Deceleration uses the
					// actual speed ratio clamped to 1..5, so 4 at 30/10 gives 4^3 = 64.
					float baseAccel = 0;
					if(speedActual < speed)
					{
						baseAccel = Mathf.Pow(acceleration, Mathf.Max(1, speed / speedMax));
					}
					else
					{
						baseAccel = Mathf.Pow(deceleration, Mathf.Max(1, Mathf.Min(5.0f, speedActual / speedMax)));
					}
					
					// Velocity changes by at most baseAccel × deltaTime per frame, for example
					// 89.4 × 0.02 ≈ 1.79.
					movement = Vector3.MoveTowards(movement, velocity, baseAccel * Time.deltaTime);

					// Don't allow knockback to dampen controlled movement too much.
					float controlDampened = knockBackSpeed * Time.deltaTime * 0.5f;

					// Knockback adds at half rate: knockBackSpeed 10 and deltaTime 0.02 give 0.1
					// per unit of knockback direction.
					move.x = movement.x * Time.deltaTime + knockBackDirection.x * controlDampened;
					move.z = movement.z * Time.deltaTime + knockBackDirection.z * controlDampened;
				}
			}
			
			// Rotate to follow direction.
			float turnSpeed = !handlingOffMeshLink ? speedAngular : speedMaxAngular;
			facingActual = Vector3.RotateTowards(facingActual, facing, turnSpeed * Time.deltaTime, 1);
			if(facingActual.sqrMagnitude > 0)
			{
				// Rotates direction 90 degrees in the horizontal plane, (x, z) to (−z, x), giving
				// the sideways axis for the forward tilt of speedPitch × min(1, SpeedNormalized)
				// degrees.
				Vector3 pitchAxis = direction;
				pitchAxis.x = -direction.z;
				pitchAxis.z = direction.x;
				
				float pitchAmount = speedPitch * Mathf.Min(1.0f, SpeedNormalized);
				
				// Make this pitch effect cap a little hard or it looks silly.
				float maxAngle = 10;
				float angle = Mathf.Abs(Vector3.Angle(Vector3.zero, pitchAxis));
				float angleTime = angle / maxAngle * Time.deltaTime;
				if(angleTime > 1)
				{
					angleTime = 1;
				}
				
				pitchRotation = Quaternion.Slerp(pitchRotation, Quaternion.AngleAxis(pitchAmount, pitchAxis), angleTime);
				// The tilt multiplies in front of the facing rotation, so it turns about the
				// world-space pitch axis after facing is applied.
				transform.rotation = pitchRotation * Quaternion.LookRotation(facingActual);
			}
		}

		return move;
	}

	protected override void UpdateNavAgent(Vector3 move)
	{
		// A remote vehicle without a modifier only processes links and copies Speed onto the
		// agent, leaving the agent to steer it.
		if(remote && currentSpeedMod == 0)
		{
			HandleOffMeshLink();
			agent.speed = Speed;
		}
		else
		{
			base.UpdateNavAgent(move);
		}
	}
	
	/// <summary>
	/// The link starts from the position recorded at the last LateUpdate. Without a fixed speed the
	/// duration is the distance over speedMax × multiplier plus the modifier, floored at 0: 12
	/// units at 10 × 1 take 1.2 seconds with modifier −3 and 0.8 with +5.
	/// </summary>
	public override void ExecuteOffMeshLink(Vector3 destination, float speedFixed, float speedMultiplier, OnOffMeshLinkComplete completeDel)
	{
		if(agent != null)
		{
			offMeshLinkStart = position0;
			offMeshLinkEnd = destination;
			transform.position = offMeshLinkStart;

			if(offMeshLinkBehavior)
			{
				offMeshLinkBehavior.ExecuteTransition(offMeshLinkEnd);
			}

			float dist = (offMeshLinkStart - offMeshLinkEnd).magnitude;

			if(speedFixed > 0)
			{
				offMeshLinkDuration = dist / speedFixed;
			}
			else
			{
				float speedMod = 0;
				if(performanceMods != null)
				{
					speedMod = performanceMods.GetModifiedPerformanceValue(PerformanceModification.PerformanceModificationCategory.Speed, speed);
				}

				if(speedMod < 0)
				{
					speedMod = 0;
				}

				offMeshLinkDuration = dist / (speedMax * speedMultiplier + speedMod);
			}

			offMeshLinkComplete = completeDel;
			offMeshLinkTimer = 0;
			handlingOffMeshLink = true;
		}
	}

	public override void ApplyKnockBack(DamagePayload damageInfo)
	{
		base.ApplyKnockBack(damageInfo);

		// Ignore the vertical direction because it gives the vehicle a silly bounce.
		knockBackDirection.y = 0;
	}

	public override void OnDamageSimpleCollision(SimpleCollision.CollisionInfo info)
	{
		// Parts under a parent report the parent's object, so hits on child colliders resolve to
		// the owning entity.
		GameObject collisionObj = info.collisionObject.parent != null ? info.collisionObject.parent.gameObject : info.gameObject;
		
		Entity ent = collisionObj.GetComponent<Entity>();
		if(ent != null)
		{
			// Bullets take special consideration.
			Bullet bullet = ent as Bullet;
			if(bullet != null)
			{
				bullet.damageInfo.location = info.location;
				HandleDamage(bullet.damageInfo, bullet.Owner);
				bullet.OnImpact();
				
				// The onFire flag limits the bullet's entity effect to one instance per vehicle.
				if(bullet.entityEffect != null && !onFire)
				{
					PlayEffect(bullet.entityEffect.transform, transform, transform.position, transform.forward);
					onFire = true; // Flag the vehicle as on fire so we don't keep spawning the entity effect.
				}
			}
			else
			{
				Actor actor = ent as Actor;
				if(actor != null)
				{
					float speedNormalized = SpeedActualNormalized;	// Base the damage on our current movement.
					// Contact damage scales with actual speed and frame time, so it builds per
					// second of contact: 50 hit points at 0.8 normalized speed over 0.02 seconds
					// deal 0.8. Knockback scales by normalized speed clamped to 0.2..2, so a
					// stopped vehicle still pushes at 0.2 and the driver gets credit when present.
					movementDamageActual.hitPoints = movementDamage.hitPoints * speedNormalized * Time.deltaTime;
					// Some minimum deal damage and some control over how hard we hit other actors.
					speedNormalized = Mathf.Min(Mathf.Max(0.2f, SpeedActualNormalized), 2.0f);
					movementDamageActual.knockBackVelocity = movementDamage.knockBackVelocity * speedNormalized;
					movementDamageActual.location = info.location;
					actor.HandleDamage(movementDamageActual, (actorOperator != null) ? actorOperator : this);
				}
			}
		}
	}
	
	public void OnEntrySimpleCollision(SimpleCollision.CollisionInfo info)
	{
		// Only players board. In multiplayer gameplay a pickup packet is sent instead of boarding
		// directly, and the analytics events are logged in both cases.
		Player player = info.gameObject.GetComponent<Player>();
		if(player != null)
		{
			if(multiplayer.IsGameplay())
			{
				SingletonMonoBehavior<MultiplayerPacketManager>.Instance.SendPickupCollisionPacket(this, true);
			}
			else
			{
				ActorCollide(player);
			}

			AnalyticsWrapper.LogEvent("Game_PowerUp_Used", gameObject.name, string.Empty, SingletonClass<GameSettings>.Instance.GetProgressFlurryString(), SingletonClass<EntityManager>.Instance.Player.Health.ToString(), GameApp.Instance.ProfileManager.PlayerProfile.Level.ToString());
			GameApp.Instance.PostFlurryEvent("Game_PowerUp_Used");
		}
	}
	
	public void ActorCollide(Actor actor)
	{
		if(actor != null)
		{
			Vehicle vehicleActor = actor as Vehicle;
			// Other vehicles, dead actors and an occupied vehicle are refused. actorOperator is
			// set right away, so a second actor is rejected while the first walks to entryPoint;
			// the completion callback finishes boarding.
			if(vehicleActor == null && !actor.IsDead && actorOperator == null)
			{
				actor.ExecuteOffMeshLink(entryPoint.position, 0, 1, OnActorOperatorEntryComplete);
				actorOperator = actor;
			}
		}
	}
	
	public override void HandleDamage(DamagePayload damage, Actor owner)
	{
		// Remote vehicles ignore damage. The payload is copied into damageReceived so the caller's
		// object is untouched, and timed vehicles keep knockback but lose the hit points.
		if(!remote)
		{
			// Prevent vehicle modification of the original damage payload.
			damageReceived.Assign(damage);

			// No continuous damage for these vehicles.
			if(lifetimeDuration > 0)
			{
				damageReceived.hitPoints = 0;
			}

			base.HandleDamage(damageReceived, owner);
		}
	}
	
	/// <summary>
	/// Finishes boarding once the operator reaches the entry point. A Player drives locally and
	/// registers the HUD, any other operator is remote in multiplayer gameplay, and outside
	/// multiplayer it stays local.
	/// </summary>
	protected void OnActorOperatorEntryComplete(Actor vehicleOperator)
	{
		// Direct parent to the vehicle.
		vehicleOperator.ParentToActor(this, false);
		
		SetDamageOwner(vehicleOperator);

		// Give the vehicle the same layer as the player and the damage collider.
		gameObject.layer = vehicleOperator.gameObject.layer;
		if(damageCollider != null)
		{
			damageCollider.objectLayer = gameObject.layer;
		}

		// Capture the player's facing direction before we reset it.
		if(orientOperatorToFacing)
		{
			vehicleOperator.Facing = facing;
		}

		// Determine if we are a remote player using this actor.
		bool isMultiplayer = multiplayer.IsGameplay();
		remote = false;
		currentSpeedMod = 0;

		Player player = vehicleOperator as Player;
		if(player != null)
		{
			RegisterWithHUD();
		}
		else if(isMultiplayer)
		{
			// Any non-player operator in a multiplayer game is treated as remote and has no influence over the vehicle's movement.
			remote = true;
		}

		StickInputMovementController move = gameObject.GetComponent<StickInputMovementController>();
		StickInputShootController shoot = gameObject.GetComponent<StickInputShootController>();

		if(move != null)
		{
			// Stick movement and shooting are disabled for a remote operator.
			move.nonPlayerDisable = remote;
		}
		if(shoot != null)
		{
			shoot.nonPlayerDisable = remote;
		}

		// Recomputed after remote and currentSpeedMod change, so the agent drives the transform
		// only for a remote vehicle.
		agent.updatePosition = NavAgentUpdatesPosition;
		
		if(followTargetMovementController != null)
		{
			followTargetMovementController.enabled = isMultiplayer && remote;
			followTargetMovementController.manuallySetTarget = true;
		}
		
		EnemyHealthBar healthBarCtrl = GetComponent<EnemyHealthBar>();
		if(healthBarCtrl != null)
		{
			healthBarCtrl.enabled = true;
			healthBarCtrl.SetToTimerBar();
		}

		if(vehicleOperator.PerformanceMods)
		{
			vehicleOperator.PerformanceMods.RemoveTemporaryModifications();
		}

		// In multiplayer the vehicle joins the Player channel under an id taken from its name,
		// remote guns become harmless, and the health bar shows the operator alias cut to 12
		// characters.
		if(isMultiplayer)
		{
			multiplayerId = StringUtils.StableHashCode(name);
			multiplayerHashId = multiplayerId;
			multiplayerChannel = (uint)PacketManager.MultiplayerChannel.Player;
			SingletonMonoBehavior<MultiplayerPacketManager>.Instance.EnterVehicle(this, vehicleOperator);

			// Ensure that the guns are updated to controlled properly.
			if(gunManager != null)
			{
				gunManager.SetHarmless(remote);
			}

			// Set the health bar name value to the player name.
			if(healthBarCtrl != null && remote)
			{
				healthBarCtrl.SetNameValue(StringUtils.Truncate(multiplayer.GetPlayerAlias(vehicleOperator.multiplayerIndex), 12));
			}

			OffscreenObjectIndicator indicator = GetComponent<OffscreenObjectIndicator>();
			if(indicator != null)
			{
				indicator.enabled = remote;
				if(remote)
				{
					AIPlayer aiPlayer = vehicleOperator as AIPlayer;
					if(aiPlayer != null)
					{
						int iconIndex = aiPlayer.BroCharacterType == BroCharacterType.Francis ? 
							(int)OffscreenObjectIndicator.IndicatorIcon.RemotePlayerFrancis :
							(int)OffscreenObjectIndicator.IndicatorIcon.RemotePlayer;

						indicator.SetActiveIcon(iconIndex);
					}
				}
			}
		}

		if(player != null)
		{
			AnalyticsWrapper.LogEvent(gameObject.name, "GAMEPLAY_TANK", string.Empty, string.Empty, SingletonClass<GameSettings>.Instance.GetProgressId(), 0);
		}
	}

	/// <summary>
	/// Ejects the operator. In multiplayer gameplay it sends an exit packet and returns to the
	/// Entity channel, then clears remote, releases the follow controller and recomputes agent
	/// control.
	/// </summary>
	protected override void OnHealthDepleted()
	{
		if(actorOperator != null)
		{
			if(multiplayer.IsGameplay())
			{
				SingletonMonoBehavior<MultiplayerPacketManager>.Instance.ExitVehicle(actorOperator);

				multiplayerId = StringUtils.StableHashCode(name);
				multiplayerChannel = (uint)PacketManager.MultiplayerChannel.Entity;
			}

			if(orientOperatorToFacing)
			{
				actorOperator.Facing = facing;
			}

			actorOperator.RemoveParent();
			actorOperator = null;
			remote = false;

			if(followTargetMovementController != null)
			{
				followTargetMovementController.enabled = false;
				followTargetMovementController.manuallySetTarget = false;
			}

			agent.updatePosition = NavAgentUpdatesPosition;
		}
	}

	public void OnInputEvent(StickInput.InputEvent eventType, bool isPressed, StickInput input)
	{
		switch(eventType)
		{
		case StickInput.InputEvent.ShootButton0 :
		case StickInput.InputEvent.ShootButton1 :
		case StickInput.InputEvent.ShootButton2 :
		case StickInput.InputEvent.ShootButton3 :
			// Acts on button release; the index passed to SetPrimaryButtonCoolDown is the event's
			// enum value minus 3, and the cooldown is used for both of its arguments.
			if(!isPressed)
			{
				int shootButton = (int)eventType - 3;
				float coolDown = 0;
				float exclusive = 0;
				if(ActivateAuxiliaryAction(eventType, out coolDown, out exclusive))
				{
					input.SetPrimaryButtonCoolDown(shootButton, coolDown, coolDown);
					input.SetButtonExclusive(exclusive);
				}
			}
			break;
		}
	}

	/// <summary>
	/// True when some trigger binds this event to a valid action.
	/// </summary>
	public bool AuxiliaryActionSupported(StickInput.InputEvent eventType)
	{
		AuxiliaryActionTrigger trigger = null;
		for(int i = 0; i < auxActionTriggers.Length; ++i)
		{
			trigger = auxActionTriggers[i];
			if(trigger.inputEvent == eventType && trigger.auxAction != AuxiliaryAction.InvalidAction)
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// The first matching trigger wins. In multiplayer gameplay the action is broadcast before it
	/// is set locally, and with no match both outputs are 0 and it returns false.
	/// </summary>
	public bool ActivateAuxiliaryAction(StickInput.InputEvent eventType, out float coolDown, out float exclusive)
	{
		AuxiliaryActionTrigger trigger = null;
		for(int i = 0; i < auxActionTriggers.Length; ++i)
		{
			trigger = auxActionTriggers[i];
			if(trigger.inputEvent == eventType && trigger.auxAction != AuxiliaryAction.InvalidAction)
			{
				if(SingletonMonoBehavior<Multiplayer>.Instance.IsGameplay())
				{
					SingletonMonoBehavior<MultiplayerPacketManager>.Instance.SendVehicleActiveActionPacket((int)trigger.auxAction);
				}

				SetActiveAction(trigger.auxAction);
				coolDown = trigger.coolDown;
				exclusive = trigger.exclusive;
				return true;
			}
		}

		coolDown = 0;
		exclusive = 0;
		return false;
	}

	/// <summary>
	/// Sends no packet; ActivateAuxiliaryAction sends one before calling this.
	/// </summary>
	public void SetActiveAction(AuxiliaryAction action)
	{
		activeAction = action;
	}
}
