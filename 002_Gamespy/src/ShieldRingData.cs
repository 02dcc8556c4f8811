/*
 * Static shield tuning values: one damage multiplier for non-matching hits and five-entry tables
 * indexed by a ShieldRingLayerType value.
 */
using UnityEngine;

class ShieldRingData {
    // Temporary Values
    public static readonly float NonmatchingDamageMultiplier = 0.5f;
    public static readonly float[] MatchingDamageMultiplier = new float[] { 1.0f, 1.0f, 1.0f, 1.0f, 1.0f };
    public static readonly float[] MaxHitPointMultiplier = new float[] { 1.0f, 1.0f, 1.0f, 1.0f, 1.0f };
}
