using UnityEngine;

[AddComponentMenu("Scripts/Environment/Pickup")]
public class Pickup : Entity {

	public delegate void OnPickupCollected(GameObject pickupOwner);
    public event OnPickupCollected CollectedEvent;

	protected enum PickupStateVariables {						// Pickup specific variables
		Collected		= EntityStateVariables.VariableCount,			// Has the player Picked this up as of yet?
		VariableCount	= Collected + 1		// This is the number of variables defined in this Enum's range.  Derived enums need to add their first element as this value.
	}
	public GameObject payload;									// This is the game object representing what to do after colliding
	public float heightOffset;									// This is the offset off of the ground to use when spawned
	public float lifeTime;
	public Color flashColor		= Color.green;
	public float flashTime		= 2.0f;
	public float flashFlickerRate = 0.05f;
	public ParticleSystem idleEffect;							// The particle effect to attach when moving (couldn't get this to work as a shader

	/// <summary>
	/// Collision is switched off at once, and the pickup is collected when the timer runs out.
	/// </summary>
	public bool interpolateToActor;								// By default, when a pickup is collected, it interpolates to the actor it it collides with.  This speeds up the responsiveness of the pickup.
	public float interpolateTime = 0.5f;
	public AudioObject collectionAudio;							// The audio played when the object is collected.

	[HideInInspector]
	public bool multiplayerExclusive = true;					// In multiplayer for all items but lives, they can only be collected by one player.  Lives will set this to false so that all players can collect 

	private SimpleColliderBehavior colliderBehaviour;	// Use this for collisions
	private int layerPlayer;

	private float lifeTimer;
	private float flashTimer;
	private bool collected;

	private Multiplayer multiplayer;

	// Renderer and Colors
	protected RendererManager rendererManager;

	// Interpolation stuff for moving the pickup to the actor
	private Actor interpolateActor;
	private Vector3 interpolateStartPos;
	private float interpolateTimer;

	//-------------------------------------------------------------------------
	// Accessors
	//-------------------------------------------------------------------------
	public bool Collected {
		get { return collected; }
		set { collected = value; }
	}
	public float LifeTimeTimer {
		get { return lifeTimer; }
		set { lifeTimer = value; }
	}
	public override int ExposedVariablesCount { get { return (int)PickupStateVariables.VariableCount; } }



	//-------------------------------------------------------------------------
	// Awake
	//-------------------------------------------------------------------------
	private void Awake() {

		colliderBehaviour = GetComponent<SimpleColliderBehavior>();

		rendererManager = new RendererManager();
		rendererManager.AddRendererObject(this.gameObject, true);
		rendererManager.SetVisibility(true);

		multiplayer = SingletonMonoBehavior<Multiplayer>.Instance;

		if (multiplayer.IsReady()) {
			// Id comes from the object name, so every peer must use the same name for the ids to
			// match.
			multiplayerId		= StringUtils.StableHashCode(this.name);
			multiplayerChannel	= 4;
		}
	}


	//-------------------------------------------------------------------------
	// Start
	//-------------------------------------------------------------------------
	private void Start() {

		layerPlayer			= LayerMask.NameToLayer("Player");
		lifeTimer			= 0.0f;
		flashTimer			= 0.0f;
		interpolateTimer	= 0.0f;

		if (colliderBehaviour == null) {

		}
		else {

			colliderBehaviour.CollisionEvent += new SimpleColliderBehavior.OnCollision(this.OnSimpleCollision);
		}
		
		if(SingletonMonoBehavior<AudioPlayer>.Instance != null) {
			SingletonMonoBehavior<AudioPlayer>.Instance.RegisterAudioClip(ref collectionAudio);
		}
	}


	//-------------------------------------------------------------------------
	// OnDisable
	//-------------------------------------------------------------------------
	private void OnDisable() {
		OnCollectionOrExpiration();
	}


	//-------------------------------------------------------------------------
	// Update
	//-------------------------------------------------------------------------
	private void Update() {

		// Do interpolation to actor if necessary
		if (interpolateToActor && interpolateTimer > 0.0f) {

			interpolateTimer -= Time.deltaTime;

			// See if were done
			if (interpolateTimer < 0.0f) {
				if (interpolateActor != null) {
					// Snaps to the actor before collecting if the actor still exists. Collect
					// itself copes with a null actor.
					transform.position = interpolateActor.transform.position;
				}
				Collect(interpolateActor);
				interpolateTimer = 0.0f;
			}

			// Interpolate!
			else if (interpolateActor != null) {

				// Determine progress
				float progress = 1.0f - interpolateTimer / interpolateTime;

				// Compute separation
				Vector3 sep = interpolateActor.transform.position - interpolateStartPos;

				// Use progress to influence direction
				sep *= (1.0f - progress * progress);

				// Update position
				transform.position = interpolateActor.transform.position - sep;
			}
		}

		// Do flash if necessary
		if (flashTimer > 0.0f) {
			float prev	= flashTimer;
			flashTimer	-= Time.deltaTime;
			if (flashTimer > 0.0f) {
				bool unoverlayed	= ((prev % (flashFlickerRate * 2.0f)) > flashFlickerRate);
				bool overlay		= ((flashTimer % (flashFlickerRate * 2.0f)) > flashFlickerRate);
				if (unoverlayed != overlay) {
					SetColor(overlay ? flashColor : Color.white);
				}
			}
			else {
				// Disabling the component fires OnDisable, which removes or destroys the pickup at
				// the end of the flash.
				enabled = false;
			}
		}
		else if (lifeTime != 0.0f) {
			lifeTimer += Time.deltaTime;
			if (lifeTimer >= lifeTime) {
				// A flashTime of 0 skips the warning flash and expires at once.
				if (flashTime != 0.0f) {
					flashTimer = flashTime;
					OffscreenObjectIndicator indicator = GetComponent<OffscreenObjectIndicator>();
					if (indicator) {
						indicator.StartFlashing (flashColor, flashTime, flashFlickerRate);
					}
				}
				else {
					enabled = false;
				}
			}
		}

		lastEventType	= -1;
	}


	//-------------------------------------------------------------------------
	// SpawnEntity
	//-------------------------------------------------------------------------
	public override Entity SpawnEntity(Vector3 location) {
		return SpawnEntity(location, Vector3.forward);
	}

	//-------------------------------------------------------------------------
	// SpawnEntity
	//-------------------------------------------------------------------------
	public override Entity SpawnEntity(Vector3 location, Vector3 direction) {

		// Reset the life timer
		lifeTimer			= 0.0f;
		flashTimer			= 0.0f;
		interpolateTimer	= 0.0f;
		
		// Add in the height offset
		location.y += heightOffset;
		
		if(idleEffect != null) idleEffect.Play(true);
		
		return base.SpawnEntity(location, direction);
	}
	
	//-------------------------------------------------------------------------
	// OnEntityDestroyed
	//-------------------------------------------------------------------------
	protected override void OnEntityDestroyed() {

		if (rendererManager != null) {
			rendererManager.Clear();
		}

		base.OnEntityDestroyed();
	}


	//-------------------------------------------------------------------------
	// OnSimpleCollision
	//-------------------------------------------------------------------------
	public void OnSimpleCollision(SimpleCollision.CollisionInfo info) {

		if (info.gameObject.layer == layerPlayer) {

			Actor actor = info.gameObject.GetComponent<Actor>();
			if (actor != null) {

				// We have to define these as explicit here: Players & Vehicles are the only actors to be collided with
				if(actor is Player || actor is Vehicle) {

					// When doing multiplayer, send a packet to representing the state change
					if (SingletonMonoBehavior<Multiplayer>.Instance.IsGameplay()) {
						if (multiplayerExclusive) {
							SingletonMonoBehavior<MultiplayerPacketManager>.Instance.SendPickupCollisionPacket(this, true);
							// Exclusive pickups stop here; they are collected only when the packet
							// reply arrives, not on local contact.
							return;
						}
						else {
							SingletonMonoBehavior<MultiplayerPacketManager>.Instance.SendPickupCollisionPacket(this, false);
						}
					}

					// Handle the collision
					ActorCollide(actor);
				}
			}
		}
	}


	//-------------------------------------------------------------------------
	// ActorCollide
	//-------------------------------------------------------------------------
	public void ActorCollide(Actor actor) {

		if (actor != null) {

			// Run a timer to interpolate to the actor - this gives a better response but also allows it to be collided with multiple players
			if (interpolateToActor) {
				interpolateActor		= actor;
				interpolateStartPos		= transform.position;
				interpolateTimer		= interpolateTime;

				// We do this to turn off the collisions on this item
				if (colliderBehaviour) { colliderBehaviour.Active = false; }
			}

			// Otherwise, collect now
			else {
				Collect(actor);
			}
		}
	}


	//-------------------------------------------------------------------------
	// Collect
	//-------------------------------------------------------------------------
	private void Collect(Actor actor) {
		
		// The payload decides the effect; Collectable and PowerUp both get OnCollect if both are
		// present.
		if (payload != null && actor != null) {
			
			Collectable pickup	= payload.GetComponent<Collectable>();
			if (pickup) {
				pickup.OnCollect(actor);
			}
			
			PowerUp powerup		= payload.GetComponent<PowerUp>();
			if (powerup) {
				powerup.OnCollect(actor);
			}
		}

		if (colliderBehaviour) { colliderBehaviour.Active = false; }
		// Sets the Collected state variable that mission scripts can read.
		collected	= true;

        if (CollectedEvent != null)
        {
            CollectedEvent(gameObject);
        }

		if(idleEffect != null) idleEffect.Stop(true);
		
		if(SingletonMonoBehavior<AudioPlayer>.Instance != null) {
			SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref collectionAudio);
		}

		// If this is a "packaged" pickup (ie a payload was passed in) then the
		// payload handles removing the pickup, otherwise, disable them here.
		if (ownerSM == null) {
			// Standalone pickups disable themselves, which through OnDisable removes them.
			// State-machine-owned pickups are left for their owner to remove.
			enabled = false;
		}
	}


	//-------------------------------------------------------------------------
	// SetColor
	//-------------------------------------------------------------------------
	public void SetColor(Color color) {
		
		rendererManager.SetMaterialColorProperty("_Color", color);
	}


	//-------------------------------------------------------------------------
	// SetLayer
	//-------------------------------------------------------------------------
	public void SetLayer(int layer) {

		if (rendererManager != null) {
			rendererManager.SetMeshRendererLayer(layer);
		}
	}


	//-------------------------------------------------------------------------
	// OnCollectionOrExpiration
	//-------------------------------------------------------------------------
	protected void OnCollectionOrExpiration() {
		
		// If this is an instance from a StateMachine, then DestroyEntity will kill the thing
		if (instanced) {
			DestroyEntity();
		}

		// Otherwise, just disable the thing
		else {
			RemoveEntity();
		}
	}


	//-------------------------------------------------------------------------
	// GetVariableName
	//-------------------------------------------------------------------------
	public override string GetVariableName(int index) {

		if (index >= (int)EntityStateVariables.VariableCount && index < ExposedVariablesCount)			return ((PickupStateVariables)index).ToString();
		return base.GetVariableName(index);
	}

	//-------------------------------------------------------------------------
	// GetVariableIndex
	//-------------------------------------------------------------------------
	public override int	GetVariableIndex(string variableName) {

		for (int i = (int)EntityStateVariables.VariableCount; i < ExposedVariablesCount; i++) {
			if (((PickupStateVariables)i).ToString() == variableName)					return i;
		}
		return base.GetVariableIndex(variableName);
	}

	//-------------------------------------------------------------------------
	// GetVariableType
	//-------------------------------------------------------------------------
	public override System.Type GetVariableType(int index) {
		
		switch ((PickupStateVariables)index) {
		case PickupStateVariables.Collected:					return typeof(int);
		}
		return base.GetVariableType(index);
	}

	//-------------------------------------------------------------------------
	// GetNumericVariableValue
	//-------------------------------------------------------------------------
	public override bool GetNumericVariableValue(int index, out int numericValue) {
		numericValue = 0;
		switch ((PickupStateVariables)index) {
		case PickupStateVariables.Collected:
			// Exposed as an int of 0 or 1, since the variable type is reported as int.
			numericValue = (collected) ? 1 : 0;
			return true;
		}
		return base.GetNumericVariableValue(index, out numericValue);
	}
}
