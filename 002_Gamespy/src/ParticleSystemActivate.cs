/*
 * Plays the first particle system under the object each time the object becomes active, and can
 * deactivate the object once that system stops. Update compares the active flag with the previous
 * frame's to catch the change. OnDisable clears the particles, rewinds the time and resets that
 * flag, so the next activation plays again.
 */
using System;
using UnityEngine;

[AddComponentMenu("Scripts/VFX/ParticleSystemActivate")]
public class ParticleSystemActivate : MonoBehaviour
{
    public bool deactivateOnFinish;

    [NonSerialized]
    private bool gameObjectActive;

    private ParticleSystem cachedParticleSystem;

    // Use this for initialization
    void Start()
    {
        cachedParticleSystem = GetComponentInChildren<ParticleSystem>();
        if (cachedParticleSystem == null)
        {
            enabled = false;
            return;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Start playing when first becomes active
        if (gameObjectActive != gameObject.active && gameObject.active && cachedParticleSystem != null) 
        {
            cachedParticleSystem.Play();
        }

        // Deactivate on completion
        if (deactivateOnFinish && cachedParticleSystem != null && !cachedParticleSystem.isPlaying)
        {
            gameObject.active = false;
        }

        gameObjectActive = gameObject.active;
    }

    void OnDisable()
    {
        if (cachedParticleSystem != null)
        {
            cachedParticleSystem.Clear();
            cachedParticleSystem.time = 0.0f;
        }
        gameObjectActive = false;
    }
}
