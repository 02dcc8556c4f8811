/*
 * Drives a continuous beam weapon. While attacking, it casts a ray from node along the aim,
 * shortens the beam to the first hit and draws it with a line renderer and an impact effect. It
 * also damages the hit Entity each time StartAttacking is called. Every instance joins a shared
 * static list, and ray casts for all beams are spread round-robin across frames, with a shared cap
 * of three casts per frame that LateUpdate resets. StartAttacking stores the aim as an offset from
 * node.forward, so later casts and visuals follow node's rotation. Damage uses whatever hitEntity
 * the latest cast found.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Scripts/Combat/LaserDamageBehavior")]
public class LaserDamageBehavior : AttackBehaviorInterface {
	public static readonly float DefaultLaserLength = 20.0f;
	
	/// <summary>
	/// If true, OnEnable starts the beam at once along node's forward direction.
	/// </summary>
	public bool attackOnEnable = true;
	
	[HideInInspector]
    public Transform node;
    public LineRenderer lineRenderer;
    public GameObject impactEffect;
    public LayerMask collisionLayer;
	
    public float maxBeamLength = DefaultLaserLength;
	
	private Material lineMaterial;
	private Vector2 defaultTextureTiling;
	
	private GameObject impactEffectInstance;
	private LineRenderer lineRendererInstance;
	
	private Ray laser;
	/// <summary>
	/// Current beam length: maxBeamLength after a miss, otherwise the distance to the hit point
	/// minus 0.1.
	/// </summary>
	private float laserLength = DefaultLaserLength;
	
	private bool attacking;
	private bool hit;
	
	/// <summary>
	/// Aim offset captured by StartAttacking; node.forward + directionDelta gives the beam
	/// direction in later frames.
	/// </summary>
	private Vector3 directionDelta;
	private Entity hitEntity;
	
	/// <summary>
	/// Shared by all instances: rayCastIndex is where the round-robin scan resumes, and
	/// rayCastCount counts this frame's casts, including the immediate cast made by StartAttacking.
	/// </summary>
	private static readonly int MaxSimultaniousRayCast = 3;
	
	private static int rayCastIndex;
	private static int rayCastCount;
	private static List<LaserDamageBehavior> rayTestList = new List<LaserDamageBehavior>();
	
	void Awake() {
		rayTestList.Add(this);
	}
	
	// Use this for initialization
	void Start () {
		if(node == null) node = gameObject.transform;
		
		 // Instantiates private copies of the line and impact prefabs under this object, visible
		 // only if OnEnable has already started an attack.
		 if(lineRenderer != null) {
			
			GameObject loadedObject = SingletonMonoBehavior<Loader>.Instance.InstantiateObject(lineRenderer.gameObject) as GameObject;
			loadedObject.transform.parent = transform;
			
			lineRendererInstance = loadedObject.GetComponent<LineRenderer>();
			lineRendererInstance.useWorldSpace = true;
			lineRendererInstance.enabled = attacking;
			
			// Renderer.material returns a per-renderer copy, so tiling changes touch only this
			// beam; OnDestroy destroys that copy.
			lineMaterial = lineRendererInstance.material;
			
			if(lineMaterial != null) {
				defaultTextureTiling = lineMaterial.mainTextureScale;
			}
		}

        if (impactEffect != null) {
            impactEffectInstance = SingletonMonoBehavior<Loader>.Instance.InstantiateObject(impactEffect) as GameObject;
            impactEffectInstance.active = attacking;

            impactEffectInstance.transform.parent = transform;
        }
	}
	
	void OnEnable() {
		
		if(lineRendererInstance != null) {
			lineRendererInstance.enabled = false;
		}
		
		if(impactEffectInstance != null) {
			impactEffectInstance.active = false;
		}
		
		// On the first enable OnEnable runs before Start, so node must be set here for
		// StartAttacking to cast from it, while the visual instances are still null.
		if(node == null) node = gameObject.transform;
		
		if(attackOnEnable) {
			
			StartAttacking();
		}
	}
	
	void OnDisable() {
		
		StopAttacking();
	}
	
	void OnDestroy() {
		
		if(impactEffectInstance != null) 
        {
			SingletonMonoBehavior<Loader>.Instance.DestroyObject(impactEffectInstance);
		}
		if(lineMaterial != null) 
        {
			SingletonMonoBehavior<Loader>.Instance.DestroyObject(lineMaterial);
		}
		
		rayTestList.Remove(this);
	}
	
	// Update is called once per frame
	void Update () {
		
		// Every instance calls this, but once three casts have been made this frame the later
		// calls return at once.
		UpdateRayCasts();
		
		if(attacking) {

			UpdateVisuals();
		}
	}
	
	void LateUpdate() {
		
		rayCastCount = 0;
	}
	
	private void UpdateVisuals() {

        Vector3 end = node.position + (node.forward + directionDelta) * laserLength;

        if (lineRendererInstance != null) {
            lineRendererInstance.SetPosition(0, node.position);
            lineRendererInstance.SetPosition(1, end);
        }
        if (impactEffectInstance != null) {
            impactEffectInstance.transform.position = end;
		}
	}
	
	private void UpdateRayCasts() {
		
		if(rayCastCount >= MaxSimultaniousRayCast) {
			return;
		}
		
		// The list shrinks as instances are destroyed; for example, index 4 with three entries
		// wraps to 1.
		if(rayCastIndex >= rayTestList.Count) {
			rayCastIndex %= rayTestList.Count;
		}
		
		int startingIndex = rayCastIndex;
		
		// Visits each entry at most once per call, casting for attacking beams until the frame cap
		// is reached or the scan is back where it began; with no attacking beam it walks the whole
		// list and casts nothing.
		do {
			if(rayTestList[rayCastIndex].attacking) {
				
				Vector3 direction = rayTestList[rayCastIndex].node.forward + rayTestList[rayCastIndex].directionDelta;
				rayTestList[rayCastIndex].PerformRayCast(direction.normalized);
			}
			
			if(++rayCastIndex >= rayTestList.Count) {
				rayCastIndex %= rayTestList.Count;
			}
		}
		while(rayCastCount < MaxSimultaniousRayCast && startingIndex != rayCastIndex);
	}
	
	public override void StartAttacking() {
		StartAttacking(node, node.transform.forward); 
	}
	
	public override void StartAttacking(Vector3 direction) {
		StartAttacking(node, direction);
	}
	
    public override void StartAttacking(Transform origin, Vector3 direction) {
			
		if(origin != null) node = origin;
		
		if(lineRendererInstance != null) {
			lineRendererInstance.enabled = true;
		}
		
		if(impactEffectInstance != null) {
			impactEffectInstance.active = true;
		}
		
		// A fresh attack casts at once so laserLength and hitEntity are valid before the first
		// damage; an ongoing attack relies on the round-robin casts.
		if(!attacking) {
			PerformRayCast(direction);
		}
		
		directionDelta = direction - node.forward;
		
		if(!attacking) {
			UpdateVisuals();
		}
		
		// Runs on every StartAttacking call, so a caller repeating the call deals damage each time
		// against the latest cast's hitEntity.
		ApplyDamage();
		
		attacking = true; 
	}
	
	public override void StopAttacking() {
		if(lineRendererInstance != null) {
			lineRendererInstance.enabled = false;
		}
		
		if(impactEffectInstance != null) {
			impactEffectInstance.active = false;
		}
		
		hitEntity = null;
		hit = false;

		attacking = false;
	}
	
	public virtual void ApplyDamage() {
		
		if(hitEntity != null) {
			
            // The damage point is the beam end, which sits 0.1 short of the hit point.
            damageInfo.location = node.position + (node.forward + directionDelta) * laserLength;
            damageInfo.direction = damageInfo.location - node.position;
			
			hitEntity.HandleDamage(damageInfo, owner);
		}
	}
	
	private void PerformRayCast(Vector3 direction) {
		
		GameObject hitObject = null;
		Vector3 hitPoint = Vector3.zero;
		
		laser.origin = node.position;
		laser.direction = direction;
		
        if (SingletonClass<SimpleColliderManager>.Instance.RayCastAgainstColliders(laser, maxBeamLength, false, collisionLayer, ref hitObject, ref hitPoint)) {
			
			// Pulls the beam end 0.1 in front of the hit surface.
			laserLength = (hitPoint - laser.origin).magnitude - 0.1f;
			
			hitEntity = hitObject.GetComponent<Entity>();
			
			if(lineRendererInstance != null && lineMaterial != null) {
				// Scales horizontal tiling by the fraction of full length so the texture keeps its
				// density: tiling 4, maxBeamLength 20 and a hit at 10.1 give laserLength 10 and
				// tiling 2.
				Vector2 tiling = new Vector2(defaultTextureTiling.x, defaultTextureTiling.y);
				tiling.x = defaultTextureTiling.x * laserLength / maxBeamLength;
				lineMaterial.mainTextureScale = tiling;
			}
		}
		else {
			laserLength = maxBeamLength;
			hitEntity = null;
			
			if(lineRendererInstance != null && lineMaterial != null) {
				lineMaterial.mainTextureScale = defaultTextureTiling;
			}
		}
		
		hit = hitEntity != null;
		rayCastCount++;
	}
}
