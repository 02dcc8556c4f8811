/*
 * Scrolls one material's texture offset at a constant rate while the object is visible. Start
 * picks the material at materialIndex and turns the component off. OnBecameVisible and
 * OnBecameInvisible then switch it on and off, so LateUpdate only scrolls while the object is on
 * screen.
 */
using UnityEngine;

[AddComponentMenu("Scripts/VFX/AnimatedUV")]
public class AnimatedUV : MonoBehaviour
{
    public Vector2 uvAnimationRate = new Vector2(0f, 0f);
    public string textureName = "_MainTex";
    public int materialIndex = 0;

    private Vector2 uvOffset = Vector2.zero;
    private Material material = null;

    void Awake()
    {
        if (renderer == null)
            enabled = false;
    }

    // Use this for initialization
    void Start()
    {
        material = renderer.materials[materialIndex];
        enabled = false;
    }

    void OnBecameVisible()
    {
        enabled = true;
    }

    void OnBecameInvisible()
    {
        enabled = false;
    }

    void LateUpdate()
    {
        // The offset keeps growing without wrapping, and it still advances while the renderer
        // itself is switched off.
        uvOffset += (uvAnimationRate * Time.deltaTime);
        if (renderer.enabled)
        {
            material.SetTextureOffset(textureName, uvOffset);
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
