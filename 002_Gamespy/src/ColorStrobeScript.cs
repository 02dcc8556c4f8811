/*
 * Pulses the material's _Color between Color1 and Color2 along a sine wave. The material is cached
 * in Awake and released to the loader on destroy.
 */
using UnityEngine;

[AddComponentMenu("Scripts/VFX/ColorStrobeScript")]
public class ColorStrobeScript : MonoBehaviour
{
    private Material material;

    public float Period = 1f;

    public Color Color1 = Color.white;

    public Color Color2 = Color.red;

    // Use this for initialization
    void Awake()
    {
        if (renderer == null)
        {
            enabled = false;
            return;
        }

        material = renderer.material;
    }

    // Update is called once per frame
    void Update()
    {
        Color outColor = Color1;

        if (Period > 0.0f)
        {
            // Maps the sine from -1..1 to 0..1. One full cycle takes 2π times Period seconds,
            // about 6.28 s for Period 1. A Period of zero or less holds Color1.
            float t = Mathf.Sin(Time.time / Period) * 0.5f + 0.5f;
            outColor = Color.Lerp(Color1, Color2, t);
        }

        material.SetColor("_Color", outColor);
    }

    // Destroy instanced resources
    void OnDestroy()
    {
        // Destroy the instanced material
        if (material != null)
            Loader.Instance.DestroyObject(material);
    }
}
