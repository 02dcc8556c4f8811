using UnityEngine;

/// <summary>
/// A projectile from a bullet pool: flies along its direction at its speed and carries the damage
/// it deals. Whatever it hits deals with the damage and calls OnImpact, which ends its flight.
/// </summary>
[AddComponentMenu("Scripts/Combat/Bullet")]
public class Bullet : Entity
{
	public DamagePayload damageInfo;
	/// <summary>
	/// Played on an actor the bullet hits, such as fire.
	/// </summary>
	public GameObject entityEffect;
	/// <summary>
	/// Goes off where the bullet hits; it then carries the bullet's damage instead.
	/// </summary>
	public SplashDamageBehavior splashDamage;
	/// <summary>
	/// Seconds the bullet flies before it is removed without hitting anything.
	/// </summary>
	public float lifeTime = 2.0f;

	protected Actor owner;
	protected float lifeTimer;
	/// <summary>
	/// The damage the bullet was made with, restored on every spawn, because firers change the
	/// pooled bullet's damage per shot.
	/// </summary>
	protected DamagePayload damageDefault;

	public Actor Owner
	{
		get { return owner; }
		set { owner = value; }
	}

	public override void Init()
	{
		if (damageInfo == null)
		{
			damageInfo = new DamagePayload();
		}
		if (damageDefault == null)
		{
			damageDefault = new DamagePayload();
			damageDefault.Assign(damageInfo);
		}

		base.Init();
	}

	public override Entity SpawnEntity(Vector3 location)
	{
		return SpawnEntity(location, transform.forward);
	}

	public override Entity SpawnEntity(Vector3 location, Vector3 direction)
	{
		Init();
		damageInfo.Assign(damageDefault);
		lifeTimer = lifeTime;
		speed = speedMax;

		Entity entity = base.SpawnEntity(location, direction);
		Direction = direction;
		if (this.direction != Vector3.zero)
		{
			transform.rotation = Quaternion.LookRotation(this.direction);
		}
		return entity;
	}

	void Update()
	{
		if (!spawned || isPaused)
		{
			return;
		}

		transform.position += direction * (Speed * Time.deltaTime);

		lifeTimer -= Time.deltaTime;
		if (lifeTimer <= 0.0f)
		{
			EndFlight();
		}
	}

	/// <summary>
	/// Copies the firer's damage onto this shot, onto the splash when the bullet explodes.
	/// </summary>
	public void ConfigureDamageInfo(DamagePayload damage)
	{
		Init();
		if (splashDamage != null)
		{
			splashDamage.damageInfo.AssignBaseValues(damage);
		}
		else
		{
			damageInfo.AssignBaseValues(damage);
		}
	}

	public void SetDamage(float hitPoints)
	{
		Init();
		damageInfo.hitPoints = hitPoints;
		if (splashDamage != null)
		{
			splashDamage.damageInfo.hitPoints = hitPoints;
		}
	}

	/// <summary>
	/// Sets off the splash, if any, and ends the flight. A bullet that is no longer flying ignores
	/// further impacts, so one bullet hits once.
	/// </summary>
	public void OnImpact()
	{
		if (!spawned)
		{
			return;
		}

		if (splashDamage != null)
		{
			splashDamage.Owner = owner;
			splashDamage.AttackImmediate();
		}

		EndFlight();
	}

	/// <summary>
	/// Ends the flight without an impact, as a turret does with a bullet it has taken.
	/// </summary>
	public override void Reset()
	{
		EndFlight();
		base.Reset();
	}

	/// <summary>
	/// A pooled bullet goes back to its pool; one placed on its own is destroyed.
	/// </summary>
	protected void EndFlight()
	{
		if (!spawned)
		{
			return;
		}

		if (instanced)
		{
			DestroyEntity();
		}
		else
		{
			RemoveEntity();
		}
	}
}
