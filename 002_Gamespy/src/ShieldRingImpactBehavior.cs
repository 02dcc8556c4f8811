/*
 * Shows a tinted impact effect where a shield is struck. Init and OnEnable keep the impact effect
 * object hidden and its TextureAnimation disabled, fetching the animation from the effect when
 * none is assigned; OnDisable hides both but never fetches. Play reactivates this object and the
 * effect, sets the animation's _Color, puts the effect at the Entity's centre and turns it toward
 * the hit point. The Location property only stores a vector; Play uses its own argument.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Character/ShieldRingImpactBehavior")]
public class ShieldRingImpactBehavior : MonoBehaviour
{
    public Entity entity;
    public GameObject impactEffect;
    public TextureAnimation impactScript;
    private Vector3 location;
    public ShieldRingImpactBehavior()
    {
    }
    public Vector3 Location
    {
        get
        {
            return location;
        }
        set
        {
            location = value;
        }
    }
    public void Init()
    {
        if (entity == null) {
            entity = GetComponent<Entity>();
        }
        if (impactEffect != null) {
            if (impactScript == null) {
                impactScript = impactEffect.GetComponent<TextureAnimation>();
            }
            if (impactScript != null) {
                impactScript.enabled = false;
            }
            impactEffect.active = false;
        }
    }
    public void OnEnable()
    {
        if (impactEffect != null) {
            impactEffect.active = false;
            if (impactScript == null) {
                impactScript = impactEffect.GetComponent<TextureAnimation>();
            }
            if (impactScript != null) {
                impactScript.enabled = false;
            }
        }
    }
    public void OnDisable()
    {
        if (impactEffect != null) {
            impactEffect.active = false;
            if (impactScript != null) {
                impactScript.enabled = false;
            }
        }
    }
    public void Play(Vector3 location, Color color)
    {
        if (impactEffect != null) {
            // This object is reactivated first, so a hit still shows after the object was
            // deactivated.
            base.gameObject.active = true;
            if (entity == null) {
                entity = GetComponent<Entity>();
            }
            // With no Entity found, the effect sits at the hit point itself.
            Vector3 center = entity != null ? entity.Center : location;
            impactEffect.active = true;
            if (impactScript != null) {
                impactScript.enabled = true;
                impactScript.SetColor("_Color", color);
            }
            impactEffect.transform.position = center;
            // The effect's forward axis points from the centre toward the hit point.
            impactEffect.transform.LookAt(location);
        }
    }
}
