/*
 * Holds the values of one damage event so they travel between callers as a single object. Reset
 * and ResetBaseValues clear it for reuse, and Assign and AssignBaseValues copy values from another
 * payload into this instance in place, so anyone holding this reference sees the new values.
 */
using UnityEngine;


/// <summary>
/// Used to pass around damage information.
/// </summary>
[System.Serializable]
public class DamagePayload
{
    public float hitPoints;             // the amount of damage inflicted to the target 
    public ShieldRingLayerType      shieldRingType;    // the shield ring type 
    public bool canGib = false;
    public float knockBackVelocity = 0.0f;
    public float stunDuration = 0.0f;

    /// <summary>
    /// HideInInspector keeps location and direction out of the inspector while they stay public and
    /// serialized.
    /// </summary>
    [HideInInspector]
    public Vector3 location;            // The impact location of the damage (world space) 
    [HideInInspector]
    public Vector3 direction = Vector3.zero; // The direction of the damage

    //extras
    public float criticalHitProbability;     //Immediate invulnerable critical hit chance
    public float criticalHitDamage;          //Immediate critical hit damage multiplying factor
    public float criticalSplashRadius;       
    public float criticalKnockBackVelocity;

	
    //===============================================================
    public void Reset()
    {
        hitPoints = 0.0f;
        shieldRingType = ShieldRingLayerType.None;
        canGib = false;
        knockBackVelocity = 0.0f;
        stunDuration = 0.0f;

        criticalHitProbability = 0.0f;
        criticalHitDamage = 0.0f;

        location = Vector3.zero;
    }
	
    //===============================================================
	public void ResetBaseValues()
	{
		// Clears only the damage amount, the ring type and the two critical factors; canGib,
		// knockback, stun, splash radius, critical knockback, location and direction keep their
		// previous values.
		hitPoints = 0.0f;
		shieldRingType = ShieldRingLayerType.None;
		criticalHitProbability = 0.0f;
		criticalHitDamage = 0.0f;
	}
	
    //===============================================================
    public void Assign(DamagePayload damage)
    {
        // Copies every field, so the two payloads hold equal values without sharing a reference; a
        // null argument throws at this first access.
        this.hitPoints = damage.hitPoints;
        this.shieldRingType = damage.shieldRingType;
        this.canGib = damage.canGib;
        this.knockBackVelocity = damage.knockBackVelocity;
        this.stunDuration = damage.stunDuration;

        this.criticalHitProbability = damage.criticalHitProbability;
        this.criticalHitDamage = damage.criticalHitDamage;
		this.criticalSplashRadius = damage.criticalSplashRadius;
        this.criticalKnockBackVelocity = damage.criticalKnockBackVelocity;

        this.location = damage.location;
        this.direction = damage.direction;
    }
	
    //===============================================================
    public void AssignBaseValues(DamagePayload damage)
    {
        // Copies only the damage and critical values; canGib, knockback velocity, stun duration,
        // location and direction on this payload keep what they had.
        this.hitPoints = damage.hitPoints;
        this.shieldRingType = damage.shieldRingType;
        this.criticalHitProbability = damage.criticalHitProbability;
        this.criticalHitDamage = damage.criticalHitDamage;
		this.criticalSplashRadius = damage.criticalSplashRadius;
        this.criticalKnockBackVelocity = damage.criticalKnockBackVelocity;
    }
}
