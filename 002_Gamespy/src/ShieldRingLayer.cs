/*
 * Models one shield layer that soaks up damage before it reaches what it protects. Its type picks
 * a color and, for every type but Custom, multipliers copied from ShieldRingData by Init; Custom
 * keeps the multipliers and color set on the instance. SetMaxHitPoints fills the layer, and
 * ApplyDamage drains it and returns the part of the incoming damage it did not absorb.
 */
using UnityEngine;

public enum ShieldRingLayerType
{
    Random,
    Fire,
    ElectroMagnetic,
    Gravity,
    Custom,
    All,
    // The names a gun's shieldColor and the menus use for the same values.
    None = Random,
    Blue = Fire,
    Red = ElectroMagnetic,
    Purple = Gravity,
    White = Custom
}

[System.Serializable]
public class ShieldRingLayer {
    public ShieldRingLayerType _LayerType;

    private float _HitPoints;

    public float HitPoints
    {
        get { return _HitPoints; }
    }

    private float _MaxHitPoints;

    public float _DamageMultiplierMatching = 1.0f;
    public float _DamageMultiplierNonMatching = 0.5f;
    public float _HitPointMultiplier = 1.0f;
    public Color _CustomColor = Color.white;


    /// <summary>
    /// Indexed by enum value from Random to Custom; ShieldColor never reads the Custom slot,
    /// returning _CustomColor instead.
    /// </summary>
    public static readonly Color[] ShieldRingLayerTypeColor = new Color[] { Color.white, new Color(0.0f, 0.5019608f, 1.0f, 1.0f), 
        new Color(1.0f, 0.0f, 0.0f, 1.0f), new Color(0.9019608f, 0.375f, 1.0f, 1.0f), Color.white };

    public ShieldRingLayerType LayerType
    {
        get { return _LayerType; }
    }

    public Color ShieldColor
    {
        get
        {
            return  _LayerType != ShieldRingLayerType.Custom ? ShieldRingLayerTypeColor[(int)_LayerType] : _CustomColor;
        }
    }

    public ShieldRingLayer() {
    }

    public ShieldRingLayer(ShieldRingLayerType layerType) {
      
        _LayerType = layerType;
        // A Random type is swapped here for a concrete one drawn by Random.Range, so Init indexes
        // the tables with that type; layers built with the parameterless constructor keep their
        // serialized type.
        if (_LayerType == ShieldRingLayerType.Random)
        {
            _LayerType = (ShieldRingLayerType)Random.Range((int)ShieldRingLayerType.Fire, (int)ShieldRingLayerType.Gravity);
        }

        Init();
    }

    /// <summary>
    /// Copies a layer including its current and maximum hit points; non-Custom multipliers are
    /// taken again from the tables rather than from the source.
    /// </summary>
    public ShieldRingLayer(ShieldRingLayer sourceLayer) {
        _LayerType = sourceLayer._LayerType;
        _CustomColor = sourceLayer._CustomColor;
       
        if (_LayerType != ShieldRingLayerType.Custom) {
            Init();
        }
        else
        {
            _DamageMultiplierMatching = sourceLayer._DamageMultiplierMatching;
            _DamageMultiplierNonMatching = sourceLayer._DamageMultiplierNonMatching;
            _HitPointMultiplier = sourceLayer._HitPointMultiplier;
        }

        _HitPoints = sourceLayer._HitPoints;
        _MaxHitPoints = sourceLayer._MaxHitPoints;
    }

    public void Init()
    {
        if (_LayerType != ShieldRingLayerType.Custom)
        {
            _DamageMultiplierMatching = ShieldRingData.MaxHitPointMultiplier[(int)_LayerType];
            _DamageMultiplierNonMatching = ShieldRingData.NonmatchingDamageMultiplier;
            _HitPointMultiplier = ShieldRingData.MaxHitPointMultiplier[(int)_LayerType];
        }
    }

    public float GetLayerHitPointsNormalized() {
        // A layer whose maximum was never set reports 0 instead of dividing by zero.
        if (_MaxHitPoints != 0.0f)
            return _HitPoints / _MaxHitPoints;
        return 0.0f;
    }

    public void SetMaxHitPoints(float baseHitPoints, float multiplier)
    {
        // Both current and maximum are set, so the layer starts full; e.g. base 200 and multiplier
        // 1.5 give 300 of 300.
        _HitPoints = _MaxHitPoints = multiplier * baseHitPoints;
    }

    public void SetMaxHitPoints(float baseHitPoints)
    {
        _HitPoints = _MaxHitPoints = _HitPointMultiplier * baseHitPoints;
    }

    public float ApplyDamage(float damagePoints, ShieldRingLayerType damageType)
    {

        float damageApplied;
        // A Random layer or damage of type All counts as matching. Example: with 30 hit points
        // left, non-matching multiplier 0.5 scales 100 damage to 50, only 30 is absorbed, and 70
        // is returned as the unabsorbed remainder of the unscaled damage.
        if (_LayerType == ShieldRingLayerType.Random || _LayerType == damageType || damageType == ShieldRingLayerType.All)
        {
            float matchingDamage = _DamageMultiplierMatching * damagePoints;
            damageApplied = Mathf.Min(_HitPoints, matchingDamage);
        }
        else
        {
            float nonMatchingDamage = _DamageMultiplierNonMatching * damagePoints;
            damageApplied = Mathf.Min(_HitPoints, nonMatchingDamage);
        }

        _HitPoints -= damageApplied;

        return damagePoints - damageApplied;
    }
    public float ApplyDamage(float damagePoints)
    {

        // Type-free version with no multiplier: 100 damage against 30 hit points absorbs 30 and
        // returns 70.
        float damageApplied = Mathf.Min(_HitPoints, damagePoints);
        _HitPoints -= damageApplied;

        return damagePoints - damageApplied;
    }
}
