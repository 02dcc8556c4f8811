using System;
using UnityEngine;

[AddComponentMenu("Scripts/VFX/ParticleSystemOneShot")]
public class ParticleSystemOneShot : MonoBehaviour
{
    [NonSerialized]
    private bool gameObjectActive;

    // Use this for initialization
    void Start()
    {
        if (particleSystem == null)
        {
            enabled = false;
            return;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Start playing when first becomes active
        if (gameObjectActive != gameObject.active && gameObject.active) 
        {
            // Plays when the object is activated; on a later frame, once playback has ended, the
            // whole object is destroyed.
            particleSystem.Play();
        }
        // Destroy on completion
        else if (gameObject.active && !particleSystem.isPlaying)
        {
            Loader.Instance.DestroyObject(gameObject);
            return;
        }

        if (gameObject)
        {
            gameObjectActive = gameObject.active;
        }
    }

    void OnDisable()
    {
        // Reset so a reactivation plays the effect again.
        gameObjectActive = false;
    }
}
