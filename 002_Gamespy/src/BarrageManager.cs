/*
 * Launches barrages on its own schedule: it waits a random interval between frequencyMin and
 * frequencyMax, runs a barrage for a random duration, then waits again. During a barrage it moves
 * its own transform to each spawn point and fires through the BarrageFireBehavior on the same
 * object. Bullets aim at the player or at a nearby navmesh point, and the bullet's shadow is laid
 * at that point. The timer field serves both phases, counting down either the wait or the barrage
 * depending on barrageOn.
 */
using System;
using UnityEngine;

/// <summary>
/// Battery of projectile behavior
/// </summary>
[AddComponentMenu("Scripts/Combat/BarrageManager")]
public class BarrageManager : MonoBehaviour
{
	#region members
	public float frequencyMin;
	
	public float frequencyMax;
	
	public float barrageDurationMin;
	public float barrageDurationMax;
	
	public float spawnAreaSize;
	public Vector3 spawnAreaOffset;
	public float targetAreaSize;
	
	public float targetPlayerProbability;
	
	public float bulletFrequencyMin;
	public float bulletFrequencyMax;
	
	// scale to adjust bullet main mesh (may want to make specific)
	public float bulletScaleMin;
	public float bulletScaleMax;
	
	private Vector3 spawnOffset;
	private float timer;
	private float bulletTimer;
	private bool barrageOn;
	
	private BarrageFireBehavior fireBehavior;
	#endregion
	
	#region methods
	// Use this for initialization
	public void Awake()
	{
		barrageOn = false;
		// The first barrage waits its own random interval, starting from Awake.
		timer = UnityEngine.Random.Range(frequencyMin, frequencyMax);
		
		fireBehavior = GetComponent<BarrageFireBehavior>();
	}
	
	public void OnEnable()
	{
	}
	
	public void Update()
	{
		if(!barrageOn)
		{
			// update timer
			timer -= Time.deltaTime;
			if(timer <= 0.0f)
			{
				timer = 0.0f;
				StartBarrage();
			}
		}
		else
		{
			UpdateBarrage();
		}
	}
	
	private void StartBarrage()
	{
		barrageOn = true;
		timer = UnityEngine.Random.Range(barrageDurationMin, barrageDurationMax);
		bulletTimer = 0.0f;
		
		spawnOffset.x = UnityEngine.Random.Range(-spawnAreaOffset.x/2.0f, spawnAreaOffset.x/2.0f);
		spawnOffset.y = spawnAreaOffset.y;
		spawnOffset.z = UnityEngine.Random.Range(-spawnAreaOffset.z/2.0f, spawnAreaOffset.z/2.0f);
	}
	
	private void UpdateBarrage()
	{
		// update timer
		bulletTimer -= Time.deltaTime;
		if(bulletTimer <= 0.0f)
		{
			bulletTimer = UnityEngine.Random.Range(bulletFrequencyMin, bulletFrequencyMax);
			
			// The fire behaviour is looked up again if it was missing at Awake; with none found,
			// no bullet fires but the barrage timer still runs down.
			if(fireBehavior == null)
			{
				fireBehavior = GetComponent<BarrageFireBehavior>();
			}
			
			if(fireBehavior)
			{
				Vector3 position;
				position.x = SingletonClass<EntityManager>.Instance.Player.Center.x + spawnOffset.x + UnityEngine.Random.Range(-spawnAreaSize/2.0f, spawnAreaSize/2.0f);
				position.y = SingletonClass<EntityManager>.Instance.Player.Center.y + spawnOffset.y;
				position.z = SingletonClass<EntityManager>.Instance.Player.Center.z + spawnOffset.z + UnityEngine.Random.Range(-spawnAreaSize/2.0f, spawnAreaSize/2.0f);
				
				// The object is moved to the spawn point and FireBullet is given this transform's
				// position, so bullets start here.
				transform.position = position;
				
				float bulletScale = UnityEngine.Random.Range(bulletScaleMin, bulletScaleMax);
				
				Vector3 spawnPosition = position;

				Vector3 normal = Vector3.zero;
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
				
				Vector3 dir = (spawnPosition - transform.position);
				Bullet bullet = fireBehavior.FireBullet(transform.position, dir, bulletScale);
				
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
						// Shadows get a fixed scale of 3 on each axis, whatever the bullet's own
						// scale.
						Vector3 scale = new Vector3(3f, 3f, 3f);
						
						shad.transform.localScale = scale;
						shad.transform.rotation = Quaternion.LookRotation(Vector3.left, normal);
						
						meteorShadow.StaticPos = spawnPosition;
						meteorShadow.StaticRot = shad.transform.rotation;
					}
				}
			}
			
			
		}
		
		// update timer
		timer -= Time.deltaTime;
		if(timer <= 0.0f)
		{
			barrageOn = false;
			// Ending a barrage picks a fresh wait, so barrages repeat for as long as this
			// component updates.
			timer = UnityEngine.Random.Range(frequencyMin, frequencyMax);
		}
	}
	
	#endregion
}
