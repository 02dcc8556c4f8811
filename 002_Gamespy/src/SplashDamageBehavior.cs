/*
 * Deals area damage around a node, either as one hit or every frame for a set duration while the
 * radius grows. OnEnable, Start and StartAttacking arm damageTimer; Update counts it down and
 * calls the instance ApplyDamage. That method copies the inherited damageInfo into a reused
 * payload, scales the radius and per-frame damage, plays the attack sound once per cycle, and
 * passes everything to the static ApplyDamage. The static method scans every entity from
 * EntityManager, filters by layer, health, distance and cone, and gives each hit a falloff-scaled
 * payload. CreateSplashDamage uses the same scan for one-off explosions that need no component.
 */
using UnityEngine;
 
 [AddComponentMenu("Scripts/Combat/SplashDamageBehavior")]
 public class SplashDamageBehavior : AttackBehaviorInterface {
     /// <summary>
     /// Final radius; with a duration it is reached as the timer runs out, starting from
     /// radiusStart.
     /// </summary>
     [HideInInspector]
     public float radius = 0;
     /// <summary>
     /// Full angle in degrees around the attack direction; values at or below 0, or at or above
     /// 360, turn the cone test off.
     /// </summary>
     [HideInInspector]
     public float damageCone = 360;
     [HideInInspector]
     public float radiusStart = 0;
     [HideInInspector]
     public bool drawCollisionSphere = false;
     /// <summary>
     /// Seconds the attack lasts; 0 makes StartAttacking deal a single hit instead of arming the
     /// timer.
     /// </summary>
     [HideInInspector]
     public float duration = 0;
     /// <summary>
     /// Point the damage is centred on and aimed from; falls back to this transform when unset.
     /// </summary>
     [HideInInspector]
     public Transform node;
     /// <summary>
     /// Sampled at the ratio dist / (radius*radius) to scale damage, knockback and hit height; when
     /// it has no keys, every hit gets full strength.
     /// </summary>
     public AnimationCurve damageFallOff;
     /// <summary>
     /// Bitmask of layers whose entities can be hurt.
     /// </summary>
     public LayerMask layerObject;
     public bool attackOnEnable = true;
     public GameObject entityEffect;
     public MultiAudioObject attackAudio;
 
     /// <summary>
     /// True only while a timed attack counts down; a single hit with duration 0 never sets it.
     /// </summary>
     public override bool Attacking {
         get {
             return damageTimer > 0;
         }
     }
 
     /// <summary>
     /// Seconds left in the current attack; 0 means idle.
     /// </summary>
     protected float damageTimer;
 
     /// <summary>
     /// Set once the attack sound has played so it plays once per attack cycle; cleared by
     /// StopAttacking and AttackImmediate.
     /// </summary>
     protected bool sfxPlayed;
     /// <summary>
     /// Reused payload that every damage pass overwrites; it is created in Awake so it exists
     /// before OnEnable can trigger a hit.
     /// </summary>
     protected DamagePayload damage;
 
     void Awake()
     {
         damage = new DamagePayload();
     }
 
     void Start()
     {
         // Unity calls OnEnable before Start, so this overwrites the timer armed there; with
         // attackOnEnable the attack restarts at the full duration.
         damageTimer = attackOnEnable ? duration : 0;
         if (node == null) {
             node = transform;
         }
         // ApplyDamage retries this lookup if the owner is still null.
         FindOwner();
         if (attackAudio != null) {
             SingletonMonoBehavior <AudioPlayer>.Instance.RegisterAudioClip (ref attackAudio);
         }
     }
 
     void OnEnable()
     {
         // Clearing the timer first lets StartAttacking pass its in-progress guard when the object
         // is re-enabled.
         damageTimer = 0;
         if (node == null) {
             node = transform;
         }
         if (attackOnEnable)
         {
             StartAttacking();
         }
 
         sfxPlayed = false;
     }
 
     void OnDisable()
     {
         StopAttacking();
     }
 
     void Update()
     {
         if (damageTimer > 0)
         {
             // The decrement comes before the damage pass, so the radius lerp in ApplyDamage
             // already includes this frame's progress.
             damageTimer -= Time.deltaTime;
             // Timed attacks use node's current position and forward, so they follow the node; any
             // direction passed to StartAttacking is not used here.
             ApplyDamage(node.position, node.forward);
 
             if (damageTimer <= 0)
             {
                 StopAttacking();
                 return;
             }
         }
         // A negative timer, for example after StartAttacking with a negative duration, is cleared
         // here.
         if(damageTimer < 0)
         {
             StopAttacking();
         }
     }
     public override void StartAttacking() {
         StartAttacking(node, node.forward);
     }
     public override void StartAttacking(Vector3 direction) {
         StartAttacking(node, direction);
     }
 
     public override void StartAttacking(Transform origin, Vector3 direction) {
 
         if (damageTimer > 0)
         {
             // Don't start another attack cycle while one is already in progress
             return;
         }
 
         // A caller-supplied origin replaces node only while node is still unset or the default
         // transform.
         if (origin != null){
             if (node == null || node == transform){ // If node has already been assigned to some object then don't reassign it.
                 node = origin;
             }
         }
 
         if (duration == 0) // Special case of a single hit
         {
             // The hit is applied at origin's position, so origin must be non-null here; direction
             // is used only for this single hit.
             ApplyDamage(origin.position, direction);
         } else {
             damageTimer = duration;
         }
     }
     public override void StopAttacking() {
         sfxPlayed = false;
         damageTimer = 0;
     }
 
     // Make the splash damage deal its damage immediately
     public virtual void AttackImmediate() {
         ApplyDamage(node.position, node.forward);
         sfxPlayed = false;
     }
     protected virtual void ApplyDamage(Vector3 position, Vector3 direction) {
 
         // Without damageInfo from the base class there is no sound and no damage.
         if (damageInfo == null)
         {
             return;
         }
         // The reused payload is refilled from damageInfo before its hitPoints are scaled below.
         damage.Assign (damageInfo);
 
         float explosionRadius = radius;
         if (duration > 0)
         {
             // Example: radiusStart 1, radius 5, duration 2 and timer 1.5 give t = 0.25 and a
             // radius of 2.
             explosionRadius = Mathf.Lerp(radiusStart, radius, 1.0f - (damageTimer / duration));
         }
 
         // Example: hitPoints 10 at a 0.02 s frame gives 0.2 per frame, about 10 per second of the
         // attack.
         damage.hitPoints = duration > 0 ? damageInfo.hitPoints * Time.deltaTime : damageInfo.hitPoints;  // Apply certain amount of damage based on the entire duration
         if (!sfxPlayed && attackAudio != null) {
             sfxPlayed = true;
             SingletonMonoBehavior <AudioPlayer>.Instance.PlayAudioClip(ref attackAudio);
         }
 
         // The owner lookup is retried on each pass until an owner is found.
         if (owner == null)
         {
             FindOwner();
         }
 
         ApplyDamage(position, direction, explosionRadius, damageCone, damage, layerObject, owner, damageFallOff, entityEffect);
     }
 
     protected static void ApplyDamage(Vector3 loc, Vector3 dir, float rad, float cone, DamagePayload damage, LayerMask layers, Actor owner, AnimationCurve fallOff, GameObject vfx)
     {
         ComponentManager <Entity> entityManager = EntityManager.Instance.Entities;
         Entity currEntity = null;
 
         // The base hit points and knockback are kept in locals because damage is overwritten for
         // each entity hit and must be rescaled from the unscaled values.
         float hitPoints = damage.hitPoints;
         float knockBackVelocity = damage.knockBackVelocity;
         // The range is squared so it can be compared with squared distances without a square
         // root.
         float sqrRange = rad * rad;
         Vector3 dirTo = Vector3.zero;
         Vector3 pos = Vector3.zero;
         float dist = 0;
 
         // Every registered entity is tested; there is no spatial lookup.
         for (int i = 0; i < entityManager.ComponentCount; i++)
         {
             currEntity = entityManager[i];
 
             // Make sure it's part of the layer before comparing
             if (((layers.value >> currEntity.gameObject.layer) & 1) > 0)
             {
                 if (currEntity.Health <= 0) // Dead
                 {
                     continue;
                 }
 
                 pos = currEntity.Center;
                 dirTo = pos - loc; // Direction to the entity center from the explosion center
 
                 // Twice the entity radius is subtracted from the squared centre distance.
                 // Example: distance 3 and Radius 0.5 give 9 - 1 = 8, which is within rad 3 (9).
                 dist = dirTo.sqrMagnitude - (currEntity.Radius * 2);
 
                 if (dist <= sqrRange) // Close enough to the center of the explode zone to get hurt.
                 {
                     if (cone > 0.0f && cone < 360.0f) // Make the attack only hit things that are within a certain angle of the attack direction
                     {
                         // Vector3.Angle returns 0 to 180 degrees, so only exactly 180 is shifted
                         // to -180. The test keeps hits with |angle| < cone/2; for example, cone
                         // 90 hits within 45 degrees either side.
                         float angle = Vector3.Angle(dirTo.normalized, dir);
                         if (angle >= 180) {
                             angle -= 360;
                         }
                         if (angle <= -(cone/2.0f) || angle >= (cone/2.0f)) // Not hit
                         {
                             continue;
                         }
                     }
                     // The curve input is 0 at the centre and 1 at the edge, and below 0 when the
                     // radius term exceeds the squared distance; for example, 8/9 gives about
                     // 0.89.
                     float percentileDist = (fallOff!=null && fallOff.length>0)? fallOff.Evaluate(dist / sqrRange) : 1.0f;
                     
                     float tempHitPoints = hitPoints * percentileDist;
                     damage.hitPoints = tempHitPoints; // Falloff from 1.0 near the center to 0.0 at the fringes
                     damage.location = loc;
                     // Example: a factor of 0.5 with loc.y 0 and pos.y 2 puts the hit at y 1.
                     damage.location.y += (pos.y - damage.location.y) * percentileDist; // Adjusting the ground height with "Lerp".
                     damage.knockBackVelocity = knockBackVelocity * percentileDist;
                     // The same payload object goes to every entity and is updated just before
                     // each call.
                     currEntity.HandleDamage(damage, owner);
                     if (vfx != null) {
                         currEntity.PlayEffect(vfx.transform, currEntity.transform, currEntity.transform.position, currEntity.transform.forward);
                     }
                 }
             }
         }
     }
 
     public override void FindOwner()
    {
        // An owner that is already known is kept; otherwise the lookup tries an Actor on this
        // object, then the Owner of a BulletFireBehavior, then the Owner of a Bullet.
        if (owner)
        {
            return;
        }
        owner = GetComponent<Actor>();
        if (owner == null)
        {
            BulletFireBehavior bullet = GetComponent<BulletFireBehavior>();
            if (bullet)
            {
                owner = bullet.Owner;
            }
            else
            {
                Bullet b = GetComponent<Bullet>();
                if (b)
                {
                    owner = b.Owner;
                }
            }
        }
    }
 
     public static void CreateSplashDamage(Vector3 position, float hitPoints, bool canGib, float knockBackVelocity, LayerMask layerObject, float radius, ShieldRingLayerType barrierType, Actor owner)
     {
         // A fresh payload means no component is needed. The hit covers all directions (cone 360)
         // and has no falloff curve, so every target in range takes full damage and knockback, and
         // no effect is played.
         DamagePayload damage = new DamagePayload();
         damage.hitPoints = hitPoints;
         damage.canGib = canGib;
         damage.knockBackVelocity = knockBackVelocity;
         damage.shieldRingType = barrierType;
         ApplyDamage(position, Vector3.forward, radius, 360, damage, layerObject, owner, null, null);
     }
 }
