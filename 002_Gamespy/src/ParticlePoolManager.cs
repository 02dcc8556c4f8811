using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps ready copies of particle effects, so an effect can be played where needed without making
/// a new object. A mission makes one with InitSingletonInstance while it loads.
/// </summary>
[AddComponentMenu("")]
public class ParticlePoolManager : SingletonMonoBehavior<ParticlePoolManager>
{
	public static readonly string ObjectName = "ParticlePoolManager";

	protected class PfxPool
	{
		public List<ParticleSystem> instances = new List<ParticleSystem>();
		public bool allowGrowth;
		public int nextIndex;
	}

	protected Dictionary<ParticleSystem, PfxPool> pools = new Dictionary<ParticleSystem, PfxPool>();

	public static GameObject InitSingletonInstance()
	{
		GameObject managerObject = new GameObject(ObjectName);
		managerObject.AddComponent<ParticlePoolManager>();
		return managerObject;
	}

	/// <summary>
	/// Makes sure effect has at least size copies. Does nothing while no manager exists, as while
	/// a scene unloads; SpawnPfx then makes a pool when first asked.
	/// </summary>
	public static void CreatePfxPool(ParticleSystem effect, int size, bool allowGrowth)
	{
		ParticlePoolManager manager = SingletonMonoBehavior<ParticlePoolManager>.Instance;
		if (manager != null && effect != null)
		{
			PfxPool pool = manager.GetPool(effect);
			pool.allowGrowth |= allowGrowth;
			while (pool.instances.Count < size)
			{
				manager.AddInstance(effect, pool);
			}
		}
	}

	/// <summary>
	/// Plays a free copy of effect at position. With every copy busy the pool grows if it may;
	/// otherwise the copy used longest ago starts over.
	/// </summary>
	public ParticleSystem SpawnPfx(ParticleSystem effect, Vector3 position)
	{
		if (effect == null)
		{
			return null;
		}

		PfxPool pool = GetPool(effect);
		ParticleSystem instance = null;
		for (int i = 0; i < pool.instances.Count && instance == null; ++i)
		{
			if (pool.instances[i] != null && !pool.instances[i].isPlaying)
			{
				instance = pool.instances[i];
			}
		}

		if (instance == null)
		{
			if (pool.allowGrowth || pool.instances.Count == 0)
			{
				instance = AddInstance(effect, pool);
			}
			else
			{
				instance = pool.instances[pool.nextIndex % pool.instances.Count];
				pool.nextIndex++;
			}
		}

		instance.gameObject.active = true;
		instance.transform.position = position;
		instance.Clear(true);
		instance.Play(true);
		return instance;
	}

	private PfxPool GetPool(ParticleSystem effect)
	{
		PfxPool pool;
		if (!pools.TryGetValue(effect, out pool))
		{
			pool = new PfxPool();
			pools.Add(effect, pool);
		}
		return pool;
	}

	private ParticleSystem AddInstance(ParticleSystem effect, PfxPool pool)
	{
		ParticleSystem instance = (ParticleSystem)Instantiate(effect);
		instance.transform.parent = transform;
		instance.Stop(true);
		pool.instances.Add(instance);
		return instance;
	}
}
