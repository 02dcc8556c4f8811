/*
 * Runs a gun turret that the player actor can mount. A trigger collider records a player as the
 * candidate owner and shows an enter button. EnterTurret seats that owner, raises the ship and
 * swaps in the turret camera, and Update then drives a private TURRETSTATE machine each frame
 * while the turret is manned. Firing heats a 0-to-1 temperature that forces a cooldown at 1, and
 * bullets hitting the damage collider lower health and spawn damage effects at thresholds.
 * Leaving, or reaching zero health, ends in ExitTurretFinal, which restores the owner, cameras and
 * HUD.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Environment/TurretController")]
public class TurretController : Entity {
    /// <summary>
    /// Overwritten in Start by the BulletFireBehavior on this object. It is handed to the owner's
    /// input controller on entry and stopped on overheat or destruction.
    /// </summary>
    public BulletFireBehavior bulletBehavior;

    /// <summary>
    /// The seat: the owner is snapped to its position every manned frame and to its rotation on
    /// entry.
    /// </summary>
    public Transform brotherSeatPos;
    /// <summary>
    /// The target the ship lowers back to while exiting. When it is unset, exiting finishes at
    /// once.
    /// </summary>
    public Transform shipStartPos;
    /// <summary>
    /// The moving part: it rises by shipY on entry and copies the owner's rotation each manned
    /// frame.
    /// </summary>
    public Transform ship;
    
    /// <summary>
    /// Handed to the turret camera on entry as its idle and firing viewpoints.
    /// </summary>
    public Transform camLocationIdle;
    public Transform camLocationFiring;

    public int textWidth = 200;
    public int textHeight = 50;
    public int textMarginX = 30;
    public int textMarginY = 30;

    /// <summary>
    /// Height the ship rises above its position at entry. speedY is its travel speed in units per
    /// second, used both for rising and for lowering.
    /// </summary>
    public float shipY =1.1f;
    public float speedY = 0.1f;

    /// <summary>
    /// Starting health, and also the base for the percentages that HandleDamage compares against
    /// damagePercentages.
    /// </summary>
    public float healthMax = 100f;
    /// <summary>
    /// Health-percentage thresholds, matched index for index with damagePfx. If the two lengths
    /// differ, no damage effects are spawned. damageNodes gives the places each effect is cloned
    /// to.
    /// </summary>
    public int[] damagePercentages;
    public GameObject[] damagePfx;
    public Transform[] damageNodes;
    
    /// <summary>
    /// Seconds of continuous fire to heat currentTemp from 0 to 1, and seconds to cool it from 1
    /// back to 0.
    /// </summary>
    public float overheatTime = 10f;
    public float cooldownTime = 5f;
    public int ammoCount;

    public AudioObject fireAudio;
    public AudioObject equipAudio;
    public AudioObject stopFiringAudio;
    
    /// <summary>
    /// Heat in the range 0 to 1. It is raised while SHOOTING and lowered in READY and COOLDOWN.
    /// </summary>
    public float currentTemp;
    /// <summary>
    /// The trigger detects a nearby player and is turned off once the turret is manned.
    /// damageCollider reports bullet hits and is active only while the turret is manned.
    /// </summary>
    public SimpleColliderBehavior triggerCollider;
    public SimpleColliderBehavior damageCollider;
    protected Animation turretAnim;

    /// <summary>
    /// The setter discards assignments, so health changes only in Start and HandleDamage.
    /// </summary>
    public override float Health {
        get { return health; }
        set {}
    }
    public Camera TurretCamera {
        get {
            return turretCameraScript.CameraComponent;
        }
    }
    public bool IsManned {
        get { return isManned; }
        set { isManned = value; }
    }

    /// <summary>
    /// Main gameplay camera, fetched on entry. It is turned off while the turret camera is on and
    /// turned back on at exit.
    /// </summary>
    private GameplayCamera gameplayCamera;
    private TurretCamera turretCameraScript;
    
    private int layerPlayer;

    /// <summary>
    /// The player actor inside the trigger. It must be set before EnterTurret (when ship is set)
    /// and ExitTurretFinal run, since both dereference it. ownerStartPos is where the owner stood
    /// at entry and is restored on exit.
    /// </summary>
    private Actor owner;
    private Vector3 ownerStartPos;

    /// <summary>
    /// Ship target computed in EnterTurret; the ENTERING state ends once the ship reaches its y.
    /// </summary>
    private Vector3 shipFinalPos;
    private Vector3 shipPos;
    
    private Transform turretStart;
    private GameObject fireSfxClone;
    protected float health;
    private bool isManned;

    private TURRETSTATE state;
    public string ownerEnterStateName = "TurretEnter";
    public string ownerExitStateName = "TurretExit";

    /// <summary>
    /// Indices into the StateController, resolved from the names below in Start. The code treats -1
    /// as no state found and registers completion listeners only for other values.
    /// </summary>
    private int idleStateIndex = -1;
    private int enteringStateIndex = -1;
    private int readyStateIndex = -1;
    private int shootingStateIndex = -1;
    private int exitingStateIndex = -1;
    private int coolDownStateIndex = -1;
    private int destroyedStateIndex = -1;
    private int explodingStateIndex = -1;
    
    public string idleStateName;
    public string enteringStateName;
    public string readyStateName;
    public string shootingStateName;
    public string exitingStateName;
    public string coolDownStateName;
    public string explodingStateName;
    public string destroyedStateName;
    
    private StateController stateController = null;
    /// <summary>
    /// One clone per damage node, holding the current damage effect. It is allocated only when
    /// there is at least one node.
    /// </summary>
    private GameObject[] damagePfxClones;


    /// <summary>
    /// Private turret state, changed only by Update, entering, exiting, shooting and damage.
    /// </summary>
    enum TURRETSTATE {IDLE, ENTERING, READY, SHOOTING, EXITING, COOLDOWN, EXPLODING, DESTROYED}
    
    /// <summary>
    /// Caches components and the Player layer, hooks collider events, keeps the turret camera off,
    /// resolves state indices, starts idle, fills health and registers the three audio clips.
    /// </summary>
    void Start() {
        Init();
        SpawnEntity(transform.position);
        
        // Turret-specific variables.
        bulletBehavior = (BulletFireBehavior)gameObject.GetComponent(typeof(BulletFireBehavior));
        layerPlayer = LayerMask.NameToLayer("Player");
        owner = null;
        IsManned = false;

        if (triggerCollider != null) {
            // Trigger enter and exit pick or clear the owner; collision events deliver bullet
            // hits.
            triggerCollider.TriggerEnterEvent += OnSimpleCollisionEnter;
            triggerCollider.TriggerExitEvent += OnSimpleCollisionExit;
        }

        if (damageCollider != null)
        {
            damageCollider.CollisionEvent += OnSimpleCollision;
            // Kept off until someone mans the turret, so an empty turret takes no bullet damage.
            damageCollider.Active = false;
        }

        //get the turret camera
        GameObject tempTurretCamera = GameObject.Find("TurretCamera");
        // Looked up by object name. Without an object named TurretCamera, turretCameraScript stays
        // null and every camera switch below is skipped.
        if (tempTurretCamera != null)
        {
            turretCameraScript = tempTurretCamera.GetComponent(typeof(TurretCamera)) as TurretCamera;
        }
        
        if (turretCameraScript != null) {
            // Stays off until EnterTurret, so the gameplay camera keeps rendering.
            turretCameraScript.CameraComponent.enabled = false;
        }

        state = TURRETSTATE.IDLE;

        // Setup state machihe.
        stateController = GetComponent<StateController>();
        if (stateController != null) {
            idleStateIndex = stateController.GetStateIndex(idleStateName);
            
            enteringStateIndex = stateController.GetStateIndex(enteringStateName);
            if (enteringStateIndex != -1) {
                stateController.AddStateCompleteListener(enteringStateIndex, OnEnteringStateComplete);
            }

            readyStateIndex = stateController.GetStateIndex(readyStateName);

            shootingStateIndex = stateController.GetStateIndex(shootingStateName);
            if (shootingStateIndex != -1) {
                stateController.AddStateCompleteListener(shootingStateIndex, OnShootingStateComplete);
            }
            
            exitingStateIndex = stateController.GetStateIndex(exitingStateName);
            
            coolDownStateIndex = stateController.GetStateIndex(coolDownStateName);
            
            explodingStateIndex = stateController.GetStateIndex(explodingStateName);
            
            destroyedStateIndex = stateController.GetStateIndex(destroyedStateName);
        }
        
        state = TURRETSTATE.IDLE;
        
        if (stateController) {
            
                stateController.SetStateActive(idleStateIndex);
            
        }
		
		turretAnim = GetComponent<Animation>();

        health = healthMax;
        
        if (damageNodes.Length > 0) {
            damagePfxClones = new GameObject[damageNodes.Length];
        }

        // Each AudioObject is passed by ref, so the audio player can write back into the stored
        // field.
        SingletonMonoBehavior<AudioPlayer>.Instance.RegisterAudioClip(ref fireAudio);
        SingletonMonoBehavior<AudioPlayer>.Instance.RegisterAudioClip(ref equipAudio);
        SingletonMonoBehavior<AudioPlayer>.Instance.RegisterAudioClip(ref stopFiringAudio);
    }

    /// <summary>
    /// While manned, each frame pins the owner to the seat, turns the ship with the owner, keeps
    /// damage effects on their nodes and advances the state machine. Nothing runs when paused,
    /// unmanned or without an owner.
    /// </summary>
    void Update() {
        if (isPaused) {
            return;
        }

        if (IsManned) {
            if (owner == null) {
                return;
            }
            
            // Distance the ship may move this frame. For example, speedY 0.1 at 60 fps gives about
            // 0.0017 units per frame, so a shipY of 1.1 takes about 11 seconds.
            float step = speedY*Time.deltaTime; 
		
            // Re-applied every frame so the owner cannot drift away from the seat.
            owner.transform.position = brotherSeatPos.position;

            if (turretAnim.enabled) {
                ship.rotation = owner.transform.rotation;
            }else {
                ship.rotation = owner.transform.rotation;
            }
            UpdateDamagePfx();

            switch (state) {
                case TURRETSTATE.IDLE:
					turretAnim.Stop();
                break;
                case TURRETSTATE.ENTERING:
                
                	if (!turretAnim.IsPlaying("idle")) {
						turretAnim.Play("idle");
					}
					
					// MoveTowards lands exactly on shipFinalPos rather than overshooting, so the y
					// check below is reached.
					ship.position = Vector3.MoveTowards(ship.position, shipFinalPos, step); 
                
                    if (ship.position.y >= shipFinalPos.y) {
                        state = TURRETSTATE.READY;
                        if (stateController) {
                            stateController.SetStateActive(readyStateIndex);
                        }
                    }
                break;
                case TURRETSTATE.READY:
                    // Cools at 1/cooldownTime per second. With cooldownTime 5, a heat of 0.5 drops
                    // to 0 in 2.5 seconds.
                    currentTemp -= Time.deltaTime/cooldownTime;
                    if (currentTemp < 0) {
                        currentTemp = 0;
                    }
                break;
                case TURRETSTATE.SHOOTING:
                    // With overheatTime 10, heat rises by 0.1 per second, so from 0 the turret
                    // overheats after 10 seconds of fire.
                    currentTemp += Time.deltaTime/overheatTime;
                    if (currentTemp > 1.0f) {
                        currentTemp = 1.0f;
                        // StopShooting must run before the state becomes COOLDOWN. Once in
                        // COOLDOWN it returns early, and here it would otherwise leave the state
                        // at READY.
                        bulletBehavior.StopAttacking();
                        StopShooting();
                        state = TURRETSTATE.COOLDOWN;
                    }
                break;
                case TURRETSTATE.EXITING:
                    if (shipStartPos) {
                        // The exact y equality holds because MoveTowards lands on the target once
                        // it is within one step.
                        ship.position = Vector3.MoveTowards(ship.position, shipStartPos.position, step);
                        if (ship.position.y == shipStartPos.position.y) {
                            ExitTurretFinal();
                        }
                    } else {
                        ExitTurretFinal();
                    }
                break;
                case TURRETSTATE.COOLDOWN:
                    currentTemp -= Time.deltaTime/cooldownTime;
                    if (currentTemp < 0) {
                        currentTemp = 0;
                        // Unlike READY, reaching zero here also ends the cooldown, which allows
                        // shooting again.
                        state = TURRETSTATE.READY;
                    }
                break;
                case TURRETSTATE.EXPLODING:
                    
                break;
                case TURRETSTATE.DESTROYED:
                break;
            }
        }
    }

    /// <summary>
    /// Keeps each damage effect clone on its node as the turret moves. Clones and damageNodes share
    /// indices.
    /// </summary>
    private void UpdateDamagePfx() {
        if (damagePfxClones == null) {
            return;
        }
        for (int i=0; i<damagePfxClones.Length; ++i) {
            if (damagePfxClones[i] != null) {
                damagePfxClones[i].transform.position = damageNodes[i].position;
                damagePfxClones[i].transform.rotation = damageNodes[i].rotation;
            }
        }
    }
    
    /// <summary>
    /// Mounts the current owner and sets ENTERING and manned. When ship is set, it records the
    /// owner's and ship's start positions, seats and faces the owner, switches the owner's state
    /// and fire input to this turret and arms the damage collider. It then swaps cameras and HUD
    /// and plays the equip sound.
    /// </summary>
    public void EnterTurret() {

        state = TURRETSTATE.ENTERING;
        if (stateController) {
            
                stateController.SetStateActive(enteringStateIndex);
            
        }
	
        // Indicate that the turret is manned
        IsManned = true;

        if (ship){
            ownerStartPos = owner.transform.position;
		    shipPos = ship.position;
            // The target sits shipY above the current ship position. With the ship at y 2.0 and
            // shipY 1.1, ENTERING lifts it to y 3.1.
            shipFinalPos = new Vector3 (shipPos.x, shipPos.y + shipY, shipPos.z);

            Vector3 temp = shipPos;
            ship.position = temp;

            owner.EnterTurret(this);

            owner.transform.rotation = brotherSeatPos.transform.rotation;
            owner.transform.position = brotherSeatPos.position;

            // Facing follows the seat's forward direction after the rotation above.
            owner.Facing = owner.transform.TransformDirection(Vector3.forward);
            
            StateController ownerStateController = owner.GetComponent<StateController>();
            if (ownerStateController != null) {
                ownerStateController.SetStateActive(ownerEnterStateName);
            }
            
            StickInputTurretShootController inputTurretController = owner.GetComponent<StickInputTurretShootController>();
            if (inputTurretController != null) {
                // The owner's fire input now drives this turret's bullet behavior.
                inputTurretController.shootingInterace = bulletBehavior;
            }

            damageCollider.Active = true;
        }

        // Disable the main camera and activate the turret camera
        gameplayCamera = SingletonMonoBehavior<GameplayManager>.Instance.MainCamera;
        // Cameras are swapped only when both the turret camera and the gameplay camera exist.
        if ((turretCameraScript != null) && (gameplayCamera != null)) {
            turretCameraScript.CameraComponent.enabled = true;
            gameplayCamera.CameraComponent.enabled = false;
            if (turretCameraScript != null) {
                turretCameraScript.CamLocationIdle = camLocationIdle;
                turretCameraScript.CamLocationFiring = camLocationFiring;
                turretCameraScript.OnTurretEnter();
            }
        }
        // Activate turret HUD controls
        if (SingletonMonoBehavior<HUDController>.Instance) {
            SingletonMonoBehavior<HUDController>.Instance.ActivateTurretControls(this);
        }

        SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref equipAudio, transform.position);
        // Turned back on in ExitTurretFinal unless the turret is destroyed.
        triggerCollider.Active = false;
    }

    /// <summary>
    /// Starts leaving: Update lowers the ship in EXITING and calls ExitTurretFinal when it arrives.
    /// </summary>
    public void ExitTurret() {
        if (stateController) {
            
                stateController.SetStateActive(exitingStateIndex);
            
        }
        state = TURRETSTATE.EXITING;
    }

    /// <summary>
    /// Completes leaving. It runs after the ship lowers and also directly from HandleDamage on
    /// destruction. For a destroyed turret, the idle reset is skipped, the trigger stays inactive
    /// and no enter button is shown.
    /// </summary>
    private void ExitTurretFinal() {
        if (state != TURRETSTATE.DESTROYED) {
            if (stateController) {
                
                    stateController.SetStateActive(idleStateIndex);
                
            }
        
            state = TURRETSTATE.IDLE;
         
            triggerCollider.Active = true;
        }
        
        // Indicate that the turret is not manned anymore
        IsManned = false;

        // Set back the player actor's position.
        owner.transform.position = ownerStartPos;

        turretAnim.Stop();

        if ((turretCameraScript != null) && (gameplayCamera != null)) {
            turretCameraScript.CameraComponent.enabled = false;
            gameplayCamera.CameraComponent.enabled = true;
        }

        if (SingletonMonoBehavior<HUDController>.Instance) {
            SingletonMonoBehavior<HUDController>.Instance.ActivateNormalControls();
            if (state != TURRETSTATE.DESTROYED) {
                SingletonMonoBehavior<HUDController>.Instance.ShowEnterTurretButton(this);
            }
        }

        // Indexes damagePfxClones by damageNodes, relying on Start having allocated the array
        // whenever there are nodes.
        for (int i=0; i<damageNodes.Length; ++i) {
            if (damagePfxClones[i]) {
                Destroy(damagePfxClones[i]);
            }
        }

        owner.ExitTurret();

        StateController ownerStateController = owner.GetComponent<StateController>();
        if (ownerStateController != null) {
            ownerStateController.SetStateActive(ownerExitStateName);
        }

        damageCollider.Active = false;
    }

    /// <summary>
    /// The first player actor to enter the trigger becomes owner and is shown the enter button.
    /// Other players are ignored until that owner leaves.
    /// </summary>
    public void OnSimpleCollisionEnter(GameObject triggerObject) {
        if (triggerObject.layer == layerPlayer) {
            Actor actor = triggerObject.GetComponent<Actor>();
            if ((actor) && (actor.IsPlayer)) {
                if (owner == null) {
                    owner = actor;
                    if (SingletonMonoBehavior<HUDController>.Instance) {
                        SingletonMonoBehavior<HUDController>.Instance.ShowEnterTurretButton(this);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears the owner and hides the button only when the leaving player is the owner.
    /// </summary>
    public void OnSimpleCollisionExit(GameObject triggerObject) {
        if (triggerObject.layer == layerPlayer) {
            Actor actor = triggerObject.GetComponent<Actor>();
            if ((actor) && (actor.IsPlayer)) {
                if (owner == actor) {
                    owner = null;
                    if (SingletonMonoBehavior<HUDController>.Instance) {
                        SingletonMonoBehavior<HUDController>.Instance.HideEnterTurretButton();
                    }
                    IsManned = false; 
                }
            }
        }
    }

    /// <summary>
    /// Only objects with a Bullet component do damage. Each hit subtracts the bullet's hit points
    /// and resets the bullet.
    /// </summary>
    public void OnSimpleCollision(SimpleCollision.CollisionInfo info) {
        Bullet bullet = info.gameObject.GetComponent(typeof(Bullet)) as Bullet;
        if (bullet != null) {
            HandleDamage(bullet.damageInfo.hitPoints);
            bullet.Reset();
        }
    }

    public bool StartShooting() {
        // Shooting is refused while cooling down, entering, exiting or after the turret is destroyed.
        // The caller gets false.
        if (state == TURRETSTATE.COOLDOWN || state == TURRETSTATE.ENTERING || state == TURRETSTATE.EXITING || health<=0f) {
            return false;
        }

        if (turretCameraScript != null) {
            turretCameraScript.StartShooting();
        }
		
		// Played only if not already playing, so repeated calls do not restart the animation.
		if (!turretAnim.IsPlaying("shoot")) {
			turretAnim.Play("shoot");
		}

        SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref fireAudio, transform.position);

        if (stateController) {
            
                stateController.SetStateActive(shootingStateIndex);
            
        }
        // Update now heats the barrel until StopShooting runs or the turret overheats.
        state = TURRETSTATE.SHOOTING;
        return true;
    }

    /// <summary>
    /// Stops fire effects, plays the stop sound and returns to READY. It is ignored during
    /// COOLDOWN, where Update restores READY once heat reaches zero.
    /// </summary>
    public void StopShooting() {
        if (state == TURRETSTATE.COOLDOWN) {
            return;
        }

        if (turretCameraScript != null) {
            turretCameraScript.StopShooting();
        }

		if (!turretAnim.IsPlaying("idle")) {
			turretAnim.Play("idle");
		}

        // Only a looping fire sound needs an explicit stop.
        if (fireAudio.loop) {
            SingletonMonoBehavior<AudioPlayer>.Instance.StopAudioClip(ref fireAudio);
        }
        SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref stopFiringAudio, transform.position);
        // Making sure it's not destroyed in order to allow the use of the stopFiringAudio
        if (state != TURRETSTATE.DESTROYED && state != TURRETSTATE.ENTERING && state != TURRETSTATE.EXITING) {
            state = TURRETSTATE.READY;
        }
    }

    public void HandleDamage(float damage) {
        // no damage is taken when disabled
        if (gameObject.active) {
            
            // store old health
            float oldHealth = health;
            
            // take damage
            health -= damage;
            // The DESTROYED check lets the destruction steps run only once.
            if (health <= 0f && state != TURRETSTATE.DESTROYED) {
                // if the turret is destroyed be sure health is not negative
                health = 0;
                bulletBehavior.StopAttacking();
                if (stateController) {
                    
                        stateController.SetStateActive(explodingStateIndex);
                    
                }
                state = TURRETSTATE.DESTROYED;
                // ExitTurretFinal sees DESTROYED, so it skips the idle reset and leaves the
                // trigger inactive.
                ExitTurretFinal();
            } else {
                // show the next damage pfx level
                float healthPercentage = (health/healthMax)*100;
                float oldHealthPercentage = (oldHealth/healthMax)*100;
                
                if (damagePercentages.Length != damagePfx.Length) {
                    return;
                }
                for (int i=0; i<damagePercentages.Length; ++i) {
                    
                    if ((healthPercentage <= damagePercentages[i]) &&
                         (oldHealthPercentage > damagePercentages[i]) &&
                         (damagePfx[i] != null)) {
                        
                        for (int j=0; j<damageNodes.Length; ++j) {
                            Destroy(damagePfxClones[j]);
                            // The previous clone is destroyed first, so each node holds a single
                            // effect.
                            damagePfxClones[j] = (GameObject)(Instantiate(damagePfx[i]));
                            damagePfxClones[j].transform.position = damageNodes[j].position;
                            damagePfxClones[j].transform.rotation = damageNodes[j].rotation;
                            ParticleSystem[] particleSystems = damagePfxClones[j].GetComponentsInChildren<ParticleSystem>();
                            foreach (ParticleSystem pfx in particleSystems) {
                                if (!pfx.isPlaying) {
                                    pfx.Play();
                                    pfx.loop = true;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    void OnEnteringStateComplete() {
    }

    void OnShootingStateStart() {
    }

    void OnShootingStateComplete() {
    }
}
