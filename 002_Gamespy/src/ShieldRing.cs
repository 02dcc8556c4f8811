using UnityEngine;

/// <summary>
/// The shield layers around an enemy. Layer 0 is the outermost and takes a hit first; what a
/// layer does not absorb passes to the next, and what no layer absorbs reaches the actor.
/// </summary>
[AddComponentMenu("Scripts/Character/ShieldRing")]
public class ShieldRing : MonoBehaviour
{
	/// <summary>
	/// The layers as authored; every spawn starts again from copies of these.
	/// </summary>
	public ShieldRingLayer[] layers = new ShieldRingLayer[0];
	/// <summary>
	/// Hit points of one layer before its own multiplier.
	/// </summary>
	public float layerHitPoints = 100.0f;

	protected ShieldRingLayer[] activeLayers = new ShieldRingLayer[0];
	protected ShieldRingImpactBehavior impactBehavior;

	public int LayerCount
	{
		get { return activeLayers.Length; }
	}

	public void Init()
	{
		impactBehavior = GetComponentInChildren<ShieldRingImpactBehavior>();
		if (impactBehavior != null)
		{
			impactBehavior.Init();
		}
	}

	/// <summary>
	/// Raises the authored layers again at full strength.
	/// </summary>
	public void SpawnEntity()
	{
		activeLayers = new ShieldRingLayer[layers.Length];
		for (int i = 0; i < layers.Length; ++i)
		{
			activeLayers[i] = new ShieldRingLayer(layers[i]);
			activeLayers[i].SetMaxHitPoints(layerHitPoints);
		}
	}

	/// <summary>
	/// Raises a single layer of layerType, as a spawned minion takes the colour of the shot that
	/// spawned it. The mission's settings scale its hit points for this enemy by name.
	/// </summary>
	public void SpawnEntity(ShieldRingLayerType layerType, ShieldRingSettings settings)
	{
		ShieldRingLayer layer = new ShieldRingLayer(layerType);
		float healthFactor = (settings != null) ? settings.GetShieldHealthFactor(gameObject.name) : 1.0f;
		layer.SetMaxHitPoints(layerHitPoints * healthFactor);
		activeLayers = new ShieldRingLayer[] { layer };
	}

	public bool IsShieldActive()
	{
		for (int i = 0; i < activeLayers.Length; ++i)
		{
			if (activeLayers[i].HitPoints > 0.0f)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the hit points that got through every layer. A depleted layer stays in the ring
	/// at 0, so layer indexes do not move.
	/// </summary>
	public float ApplyDamage(float hitPoints, ShieldRingLayerType damageType, Vector3 location)
	{
		for (int i = 0; i < activeLayers.Length && hitPoints > 0.0f; ++i)
		{
			ShieldRingLayer layer = activeLayers[i];
			if (layer.HitPoints > 0.0f)
			{
				hitPoints = layer.ApplyDamage(hitPoints, damageType);
				if (impactBehavior != null)
				{
					impactBehavior.Play(location, layer.ShieldColor);
				}
			}
		}
		return hitPoints;
	}

	public float GetLayerHitPointsNormalized(int layer)
	{
		return (layer >= 0 && layer < activeLayers.Length) ? activeLayers[layer].GetLayerHitPointsNormalized() : 0.0f;
	}
}
