/*
 * A prop that takes damage from bullets and vehicle impacts, flashes while hit, and can be
 * destroyed with an optional pooled particle effect. Start hooks the collider's collision event.
 * For destructable props it also registers with the entity manager and builds the renderer manager
 * used for color flashing. OnSimpleCollision routes hits to HandleDamage, which lowers health,
 * restarts the flash timer and hands attached attack behaviors to the attacker when health runs
 * out. Update drives the flash each frame, and disabling the object runs OnDeath. A DamageReceived
 * script variable is exposed directly after the base entity variables.
 */
using UnityEngine;
using System;

[AddComponentMenu("Scripts/Environment/InteractiveProp")]
public class InteractiveProp : Prop {

	public Color defaultColor	= Color.white;
	public Color flashColor		= Color.red;
	public bool destructable;
	public ParticleSystem destuctionEffect;		// Decides what particle effect to run when destroyed.

	/// <summary>
	/// Because health starts at zero, a prop that is never given health still passes OnDeath's
	/// health check, so disabling it spawns the destruction effect.
	/// </summary>
	public float health					= 0.0f;
	public float flashTime				= 1.0f;
	/// <summary>
	/// Half-period of the flash flicker: at 0.05 the color toggles every 0.05 s, one full cycle per
	/// 0.1 s.
	/// </summary>
	public float flashFlickerRate		= 0.05f;
	/// <summary>
	/// Seconds of flashing left; HandleDamage sets it to flashTime and UpdateHitTimer counts it
	/// down to zero.
	/// </summary>
	protected float hitTimer 			= 0.0f;
	
	protected AttackBehaviorInterface[]	attackBehaviors;	// The attached attack behaviors
	
	protected RendererManager rendererManager;				// The manager for all the attached render objects

	/// <summary>
	/// Holds the last payload copied in by HandleDamage; it is not reset between hits, so
	/// GetNumericVariableValue keeps reporting the latest hit.
	/// </summary>
	protected DamagePayload			damageReceived;
	protected SimpleColliderBehavior damageCollider;
	/// <summary>
	/// Half the horizontal diagonal of the collider bounds; it stays zero when there is no
	/// collider.
	/// </summary>
	protected float radius;

	protected enum InteractivePropStateVariables {							// These are the variables for the interactive prop that can be used in a MissionScriptEvent
		/// <summary>
		/// Continues numbering from the base count so derived and base indices never overlap.
		/// </summary>
		DamageReceived	= Prop.EntityStateVariables.VariableCount,				// Did this thing just get damaged?
		VariableCount	= DamageReceived + 1		// This is the number of variables defined in this Enum's range.  Derived enums need to add their first element as this value.
	}

	// Accessors
	public override float		Health				{ get { return health; } set { health = value; } }
	public override bool		Destructable		{ get { return destructable; } }
	/// <summary>
	/// Falls back to the transform position when no collider was found in Start.
	/// </summary>
	public override Vector3		Center				{ get { return (damageCollider != null) ? damageCollider.GetColliderCenter(0) : gameObject.transform.position; } }
	public override float		Radius				{ get { return radius; } }
	public override int			ExposedVariablesCount	{ get { return (int)InteractivePropStateVariables.VariableCount; } }

	
	//-------------------------------------------------------------------------
	// Start
	//-------------------------------------------------------------------------
	void Start() {

		damageCollider = GetComponent<SimpleColliderBehavior>();
		if (damageCollider == null) {
			
		}
		else {
			damageCollider.CollisionEvent += new SimpleColliderBehavior.OnCollision(this.OnSimpleCollision);
			// Worked example: bounds size (4, 10, 3) has y zeroed to give (4, 0, 3), magnitude 5,
			// radius 2.5.
			Vector3 diff = damageCollider.BoundsFull.size;
			diff.y = 0.0f;
			radius = diff.magnitude / 2.0f;
		}
		// Created whether or not the prop is destructable, so the variable getters can always read
		// it.
		damageReceived = new DamagePayload();

		// Collected so that on death each behavior's Owner can be set to the attacker.
		attackBehaviors = GetComponentsInChildren<AttackBehaviorInterface>();

		// Only destructable props get an entity registration and a renderer manager; SetColor and
		// UpdateHitTimer check the same flag before touching rendererManager.
		if (destructable) {
			
			// If multiplayer, associate a name for this sprop
			if (SingletonMonoBehavior<Multiplayer>.Instance.IsReady()) {
				
				// Check if this sprop is saveable, and if so, set this up for multiplayer
				SaveableInteractiveProp saveable = GetComponent<SaveableInteractiveProp>();
				if (saveable) {
					// The saveable id becomes the id passed with health packets in HandleDamage.
					multiplayerId		= saveable.Id();
					multiplayerChannel	= 3;
				}
			}
			SingletonClass<EntityManager>.Instance.Entities.AddComponent(this);

			rendererManager = new RendererManager();
			if (destructable) {
				rendererManager.AddRendererObject(this.gameObject, true);
				rendererManager.SetVisibility(true);
			}

			// Sets the default color so the flash toggling starts from a known state.
			SetColor(defaultColor);
			hitTimer = 0.0f;
		}

		if (destuctionEffect != null) {
			// Pre-pools four instances of the effect for any prop that has one, destructable or
			// not.
			ParticlePoolManager.CreatePfxPool(destuctionEffect, 4, false);
		}
	}


	//-------------------------------------------------------------------------
	// Update
	//-------------------------------------------------------------------------
	void Update() {

		if (destructable) {
			UpdateHitTimer();
		}

		lastEventType	= -1;
	}


	//-------------------------------------------------------------------------
	// OnDisable
	//-------------------------------------------------------------------------
	private void OnDisable() {

		// Disabling the object always destroys the entity, spawning the effect only if health is
		// depleted.
		OnDeath();
	}

		
	//-------------------------------------------------------------------------
	// OnSimpleCollision
	//-------------------------------------------------------------------------
	public override void OnSimpleCollision(SimpleCollision.CollisionInfo info) {


		// Colliders without an Entity component are ignored.
		Entity aTmpEnt		= info.gameObject.GetComponent<Entity>();

		if(aTmpEnt)
		{
			Bullet aTmpBullet	= aTmpEnt as Bullet;
			if(aTmpBullet)
			{
				// Bullet damage is credited to the bullet's owner; returning afterwards means a
				// bullet is never also treated as a vehicle.
				HandleDamage(aTmpBullet.damageInfo, aTmpBullet.Owner);
				aTmpBullet.OnImpact();
				return;
			}

			
			Vehicle aTmpVehicle = aTmpEnt as Vehicle;
			if(aTmpVehicle)
			{
				// Ramming vehicles deal their movement damage, credited to their operator.
				DamagePayload aTmpMovementDmg	= aTmpVehicle.MovementDamageActual;
				HandleDamage(aTmpMovementDmg, aTmpVehicle.Operator);
				return;
			}
		}
	}


	//-------------------------------------------------------------------------
	// HandleDamage
	//-------------------------------------------------------------------------
	public override void HandleDamage(DamagePayload damage, Actor owner) {
		// Inactive or indestructible props ignore damage entirely.
		if (gameObject.active && destructable) {
			damageReceived.Assign(damage);
			hitTimer = flashTime;
			// Example: health 10 hit for 4 leaves 6; a further hit for 7 gives -1, which enters
			// the death branch and is clamped to 0.
			health -= damageReceived.hitPoints;
			
			base.HandleDamage(damage, owner);

			if (health <= 0.0f) {
				// Each attached attack behavior takes the killer as its Owner before death
				// handling.
				if (attackBehaviors != null)
					for (int i = 0; i < attackBehaviors.Length; i++)
						attackBehaviors[i].Owner = owner;
				// Destroys the prop immediately only when ownerSM is null.
				if (ownerSM == null)
					OnDeath();
				// Clamping keeps reported health at zero rather than negative.
				health = 0.0f;
			}

			// In PvP, we want to tell everyone what the hitPoint state is
			if (SingletonMonoBehavior<Multiplayer>.Instance.IsGameplay()) {
				// Sent on every accepted hit during gameplay, not only when the prop dies.
				SingletonMonoBehavior<MultiplayerPacketManager>.Instance.SendPropHealthPacket(this.multiplayerId, health);
			}
		}
	}

	
	//-------------------------------------------------------------------------
	// OnEntityDestroyed
	//-------------------------------------------------------------------------
	protected override void OnEntityDestroyed() {

		// rendererManager is null for non-destructable props.
		if (rendererManager != null) {
			rendererManager.Clear();
		}

		base.OnEntityDestroyed();
	}


	//-------------------------------------------------------------------------
	// OnDeath
	//-------------------------------------------------------------------------
	private void OnDeath() {

		// The effect plays only when health is depleted; a disable with health left just removes
		// the entity.
		if (health <= 0.0f) {
			
			if (destuctionEffect != null && SingletonMonoBehavior<ParticlePoolManager>.Instance != null) {
				SingletonMonoBehavior<ParticlePoolManager>.Instance.SpawnPfx(destuctionEffect, this.transform.position);
			}
		}

		// Runs whether or not the effect was spawned.
		DestroyEntity();
	}


	//-------------------------------------------------------------------------
	// SetColor
	//-------------------------------------------------------------------------
	protected void SetColor(Color color) {
		// Required because rendererManager exists only for destructable props.
		if (destructable) {
			rendererManager.SetMaterialColorProperty("_Color", color);
		}
	}

	
	//-------------------------------------------------------------------------
	// UpdateHitTimer
	//-------------------------------------------------------------------------
	private void UpdateHitTimer() {

		if (destructable) {
			if (hitTimer > 0.0f) {
				float prev	= hitTimer;
				hitTimer	-= Time.deltaTime;
				if (hitTimer > 0.0f) { 
					// Example with rate 0.05 (period 0.1): prev 0.97 gives phase 0.07, on; the new
					// timer 0.954 gives 0.054, still on, so nothing changes. The next frame, 0.938
					// gives 0.038, off, so the color is set back to default. The color is only
					// written when a half-period boundary is crossed.
					bool unoverlayed	= ((prev % (flashFlickerRate * 2.0f)) > flashFlickerRate);
					bool overlay		= ((hitTimer % (flashFlickerRate * 2.0f)) > flashFlickerRate);
					if (unoverlayed != overlay) {
						SetColor(overlay ? flashColor : defaultColor);
					}
				}
				else {
					// When the timer expires, this restores the default color and clamps the timer
					// so the flash block is skipped until the next hit.
					SetColor(defaultColor);
					hitTimer = 0.0f;
				}
			}
		}
	}

	
	//-------------------------------------------------------------------------
	// OnDrawGizmos
	//-------------------------------------------------------------------------
	private void OnDrawGizmos() {
		// Draws a zero-radius sphere until Start has measured the collider.
		Gizmos.DrawWireSphere(transform.position, Radius);
	}



	//-------------------------------------------------------------------------
	// GetVariableName
	//-------------------------------------------------------------------------
	public override string GetVariableName(int index) {

		// Indices in the derived range map to enum names, for example the base count gives
		// "DamageReceived"; all other indices go to the base.
		if (index >= (int)EntityStateVariables.VariableCount && index < ExposedVariablesCount)			return ((InteractivePropStateVariables)index).ToString();
		return base.GetVariableName(index);
	}

	//-------------------------------------------------------------------------
	// GetVariableIndex
	//-------------------------------------------------------------------------
	public override int	GetVariableIndex(string variableName) {

		// Linear scan over the derived range; names not found fall through to the base lookup.
		for (int i = (int)EntityStateVariables.VariableCount; i < ExposedVariablesCount; i++) {
			if (((InteractivePropStateVariables)i).ToString() == variableName)			return i;
		}
		return base.GetVariableIndex(variableName);
	}

	//-------------------------------------------------------------------------
	// GetVariableType
	//-------------------------------------------------------------------------
	public override System.Type GetVariableType(int index) {
		
		switch ((InteractivePropStateVariables)index) {
		// DamageReceived is reported as an int flag.
		case InteractivePropStateVariables.DamageReceived:				return typeof(int);
		}
		return base.GetVariableType(index);
	}

	//-------------------------------------------------------------------------
	// GetNumericVariableValue
	//-------------------------------------------------------------------------
	public override bool GetNumericVariableValue(int index, out int numericValue) {
		numericValue = 0;
		switch ((InteractivePropStateVariables)index) {
		case InteractivePropStateVariables.DamageReceived:
			// 1 if the most recent hit carried positive hit points, otherwise 0.
			numericValue = (damageReceived.hitPoints > 0.0f) ? 1 : 0;
			return true;
		}
		return base.GetNumericVariableValue(index, out numericValue);
	}
}
