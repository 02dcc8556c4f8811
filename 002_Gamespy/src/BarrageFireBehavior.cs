/*
 * Fires a timed barrage of projectiles around the player when asked to attack. StartAttacking
 * begins a barrage only if none is running. Update then calls UpdateBarrage each frame, which
 * spawns a bullet whenever a random interval has elapsed, until a random barrage duration runs
 * out. Each bullet starts in a square area offset from the player's center and is aimed either at
 * the player or at a nearby navmesh point, and its shadow, when it has one, is placed at that aim
 * point. FireBullet spawns and configures a single bullet and is also called by BarrageManager.
 */
using System;
using UnityEngine;

/// <summary>
/// Battery of projectile behavior
/// </summary>
[AddComponentMenu("Scripts/Combat/BarrageFireBehavior")]
public class BarrageFireBehavior : AttackBehaviorInterface
{
	#region members
	public MultiAudioObject fireAudio;		// audio to play when projectile is dispensed
	
	// projectile to load into the emitter behavior
	public EntitySpawnManager bulletManager;
	public float bulletSpeed = -1.0f;
	
	public float barrageDurationMin;
	public float barrageDurationMax;
	
	public float spawnAreaSize;
	public Vector3 spawnAreaOffset;
	public float targetAreaSize;
	
	public float targetPlayerProbability;
	
	public float bulletFrequencyMin;
	public float bulletFrequencyMax;
	
	public float bulletScaleMin;
	public float bulletScaleMax;
	
	private Vector3 spawnOffset;
	private float timer;
	private float bulletTimer;
	private bool barrageOn;
	#endregion
	
	#region methods
	// Use this for initialization
	void Start()
	{
		if(SingletonMonoBehavior<AudioPlayer>.Instance != null)
		{
			SingletonMonoBehavior<AudioPlayer>.Instance.RegisterAudioClip(ref fireAudio);
		}
	}
	
	void Awake()
	{
		barrageOn = false;
	}
	
	/// <summary>
	/// A barrage already in progress is not restarted, so repeated calls have no effect until it
	/// ends.
	/// </summary>
	public override void StartAttacking()
	{
		if(!barrageOn)
		{
			StartBarrage();
		}
	}
	
	/// <summary>
	/// Does nothing, so a running barrage keeps going until its own timer runs out.
	/// </summary>
	public override void StopAttacking()
	{
	}
	
	void Update()
	{
		if(barrageOn)
		{
			UpdateBarrage();
		}
	}
	
	private void StartBarrage()
	{
		barrageOn = true;
		timer = UnityEngine.Random.Range(barrageDurationMin, barrageDurationMax);
		bulletTimer = 0.0f;
		// The offset is picked once per barrage, so every bullet of a barrage shares the same area
		// center: x and z are uniform within half of spawnAreaOffset to each side and y is fixed.
		// Example: spawnAreaOffset (10, 20, 4) gives x in [-5, 5], y 20 and z in [-2, 2].
		spawnOffset.x = UnityEngine.Random.Range(-spawnAreaOffset.x/2.0f, spawnAreaOffset.x/2.0f);
		spawnOffset.y = spawnAreaOffset.y;
		spawnOffset.z = UnityEngine.Random.Range(-spawnAreaOffset.z/2.0f, spawnAreaOffset.z/2.0f);
	}
	
	private void UpdateBarrage()
	{
		// bulletTimer starts at zero, so the first bullet fires on the barrage's first update.
		bulletTimer -= Time.deltaTime;
		if(bulletTimer <= 0.0f)
		{
			bulletTimer = UnityEngine.Random.Range(bulletFrequencyMin, bulletFrequencyMax);
			
			Vector3 spawnPosition;
			spawnPosition.x = SingletonClass<EntityManager>.Instance.Player.Center.x + spawnOffset.x + UnityEngine.Random.Range(-spawnAreaSize/2.0f, spawnAreaSize/2.0f);
			spawnPosition.y = SingletonClass<EntityManager>.Instance.Player.Center.y + spawnOffset.y;
			spawnPosition.z = SingletonClass<EntityManager>.Instance.Player.Center.z + spawnOffset.z + UnityEngine.Random.Range(-spawnAreaSize/2.0f, spawnAreaSize/2.0f);
			
			// position keeps the spawn point while spawnPosition is reused as the aim point; the
			// direction passed on is aim minus spawn and is not normalized.
			Vector3 position = spawnPosition;
			
			float bulletScale = UnityEngine.Random.Range(bulletScaleMin, bulletScaleMax);
			Vector3 normal = Vector3.zero;
			// With probability targetPlayerProbability the bullet aims at the player's center.
			// Otherwise it aims at the nearest walkable navmesh point within 10 units of the spawn
			// point, or, if none is found, at the spawn point lowered to the player's height.
			if(UnityEngine.Random.value <= targetPlayerProbability)
			{
				spawnPosition = SingletonClass<EntityManager>.Instance.Player.Center;
			}
			else
			{
				NavMeshHit hit;	
				NavMesh.SamplePosition(spawnPosition, out hit,10.0f, SingletonClass<EnvironmentManager>.Instance.WalkableMask);
				if(hit.hit)
				{
					spawnPosition = hit.position;
					normal = hit.normal;
				}
				else
				{
					spawnPosition.y = SingletonClass<EntityManager>.Instance.Player.Center.y;
				}
			}
			
			Vector3 dir = (spawnPosition - position);
			Bullet bullet = FireBullet(position, dir, bulletScale);
			
			if(bullet)
			{
				MeteorShadow meteorShadow = bullet.GetComponent<MeteorShadow>();
				if(meteorShadow)
				{
					meteorShadow.VerifyInit();
					GameObject shad = meteorShadow.GetShadow;
					if(shad == null)
						return;

					shad.transform.position = spawnPosition;
					shad.transform.rotation = Quaternion.LookRotation(Vector3.left, normal);
					
					meteorShadow.StaticPos = spawnPosition;
					meteorShadow.StaticRot = shad.transform.rotation;
				}
			}
		}
		
		// update timer
		timer -= Time.deltaTime;
		if(timer <= 0.0f)
		{
			barrageOn = false;
		}
	}
	
	public Bullet FireBullet(Vector3 position, Vector3 direction, float scale)
	{
		Bullet bullet = (Bullet) bulletManager.SpawnEntity(position, direction);
		if(bullet)
		{
			// A scale of zero or less leaves the spawned bullet's scale as it is.
			if(scale > 0.0f)
			{
				Vector3 newScale = new Vector3(scale, scale, scale);
				bullet.transform.localScale = newScale;
			}
			
			// set owner ptr
			bullet.Owner = owner;
			
			// copy shield type (to handle dodge)
			bullet.damageInfo.shieldRingType = damageInfo.shieldRingType;
			
			// fudge in damage if on settings
			if(damageInfo.hitPoints > 0f)
			{
				if(bullet.splashDamage)
				{
					bullet.splashDamage.damageInfo.hitPoints = damageInfo.hitPoints;
				}
				else
				{
					bullet.damageInfo.hitPoints = damageInfo.hitPoints;
				}
			}
			
			// Speed is overridden only when positive; the default of -1 keeps the bullet's own
			// speed.
			if(bulletSpeed > 0)
			{
				bullet.speedMax = bulletSpeed;
				bullet.Speed = bulletSpeed;
			}
			
			SplashDamageBehavior splashDamage = bullet.GetComponent<SplashDamageBehavior>();
			if(splashDamage)
			{
				splashDamage.Owner = owner;
				splashDamage.damageInfo.shieldRingType = damageInfo.shieldRingType;
			}
		}
		
		// The fire sound plays even when spawning returned no bullet.
		if(SingletonMonoBehavior<AudioPlayer>.Instance != null)
		{
			SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref fireAudio);
		}
		
		return (bullet);
	}
	
	
	#endregion
}
