/*
 * Runs a particle system only while a box around the object is inside the main camera's view
 * frustum. Awake stops, clears and rewinds the system. Update tests the box each frame and plays
 * or stops the system as it enters or leaves view. OnDisable resets the system again.
 */
using UnityEngine;

[AddComponentMenu("Scripts/VFX/ParticleSystemBoundsCulled")]
public class ParticleSystemBoundsCulled : MonoBehaviour
{
    public Bounds cullingBounds;

    protected ParticleSystem system;
    protected GameplayManager manager;

    void Awake()
    {
        system = particleSystem;
        manager = GameplayManager.Instance;

        if (system != null)
        {
            system.Stop( true );
            system.Clear( true );
            system.time = 0.0f;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (system != null && manager != null && manager.MainCamera != null && manager.MainCamera.FrustumPlanes != null)
        {
            // Grab current bounds
            Bounds bounds = cullingBounds;
            // cullingBounds is relative to the object, so a center of (0,1,0) on an object at
            // (5,0,0) tests a box at (5,1,0). Rotation and scale are ignored.
            bounds.center += transform.position;

            if (GeometryUtility.TestPlanesAABB(manager.MainCamera.FrustumPlanes, bounds))
            {
                if (!system.isPlaying)
                {
                    system.Play( true );
                }
            }
            else
            {
                if (system.isPlaying)
                    system.Stop( true );
            }
        }
    }

    void OnDisable()
    {
        if (system != null)
        {
            system.Stop( true );
            system.Clear( true );
            system.time = 0.0f;
        }
    }

    void OnDrawGizmos()
    {
        if (!Application.isPlaying || (particleSystem != null && particleSystem.isPlaying))
        {
            Gizmos.color = new Color( 1.00f, 0.65f, 0.00f, 1.00f );
            Gizmos.DrawWireCube( transform.position + cullingBounds.center, cullingBounds.extents );
        }
    }
}
