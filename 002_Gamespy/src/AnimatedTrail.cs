/*
 * Scrolls the main texture of a LineRenderer's material at a set rate per second. Start caches the
 * material, or disables the component when there is no LineRenderer. Update adds velocity times
 * frame time to the offset and applies it. OnDestroy passes the material to the loader to destroy.
 */
using UnityEngine;

[AddComponentMenu("Scripts/VFX/AnimatedTrail")]
public class AnimatedTrail : MonoBehaviour
{
    public Vector2 velocity;

    public LineRenderer lineRenderer;

    private Vector2 uv;

    private Material material;

    // Use this for initialization
    void Start()
    {
        uv.Set(0, 0);
        lineRenderer = GetComponent<LineRenderer>();
        if (lineRenderer == null)
        {
            enabled = false;
            return;
        }

        material = lineRenderer.material;
    }

	void Update()
    {
        if (lineRenderer)
        {
            uv.x += velocity.x * Time.deltaTime;
            // Whole-unit steps keep each component within -1..1, e.g. 1.3 becomes 0.3.
            while (uv.x > 1.0f)
                uv.x--;
            while (uv.x < -1.0f)
                uv.x++;

		    uv.y += velocity.y * Time.deltaTime;
            while (uv.y > 1.0f)
                uv.y--;
            while (uv.y < -1.0f)
                uv.y++;

		    material.SetTextureOffset("_MainTex", uv);
        }
	}

    // Destroy instanced resources
    void OnDestroy()
    {
        // Destroy the instanced material
        if (material != null)
            Loader.Instance.DestroyObject(material);
    }
}
