/*
 * Registers a pool for the effect on Awake with the chosen size and growth setting. Each time the
 * component is enabled, it spawns the effect at spawnLocation, or at this object if none is set.
 */
using UnityEngine;

[AddComponentMenu("Scripts/VFX/ParticleSystemSpawnPooled")]
public class ParticleSystemSpawnPooled : StateBehavior
{
    public ParticleSystem effect;
    public Transform spawnLocation;

    public bool allowPoolGrowth;
    public int desiredPoolSize = 3;

    void Awake()
    {
        ParticlePoolManager.CreatePfxPool( effect, desiredPoolSize, allowPoolGrowth );
    }

    void OnEnable()
    {
        SingletonMonoBehavior<ParticlePoolManager>.Instance.SpawnPfx( effect, (spawnLocation != null) ? spawnLocation.position : transform.position );
    }
}
