/*
 * Holds inspector-set shield tables: per-enemy health factors looked up by name and a damage
 * multiplier grid that Awake rebuilds.
 */
using UnityEngine;

public class ShieldRingSettings : MonoBehaviour {


    [System.Serializable]
    public class ShieldType
    {
        public float[] damageMultiplier;
    }

    [System.Serializable]
    public class ShieldHealthLookup
    {
        public string enemyName;
        public float healthFactor;
    }

    public ShieldType[] shieldType;

    public ShieldHealthLookup[] shieldHealthLookup;

    void Awake()
    {
        int numShieldTypes = 5;
        // Builds four rows of five zeroed multipliers, replacing any serialized rows.
        shieldType = new ShieldType[numShieldTypes - 1]; // we don't need a row for the "random" type
        for (int i = 0; i < numShieldTypes - 1; i++)
        {
            shieldType[i] = new ShieldType();
            shieldType[i].damageMultiplier = new float[numShieldTypes];
        }
    }

    public float GetShieldHealthFactor(string enemyName)
    {
        // The first entry whose name matches wins; no match leaves the factor at 1.
        for (int i = 0; i < shieldHealthLookup.Length; i++)
        {
            if (shieldHealthLookup[i].enemyName.Equals(enemyName))
            {
                return shieldHealthLookup[i].healthFactor;
            }
        }
        return 1f; // don't change it
    }
}
