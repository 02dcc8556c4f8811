/*
 * Multiplies each listed system's start size by the object's world X scale, once on Start.
 */
using UnityEngine;

[AddComponentMenu("Scripts/VFX/ParticleSystemScale")]
public class ParticleSystemScale : MonoBehaviour
{
	public ParticleSystem[] particleSystems;
	
	public void Start()
	{
		if (particleSystems != null)
			foreach (ParticleSystem ps in particleSystems)
				ps.startSize *= transform.lossyScale.x;
	}
}
