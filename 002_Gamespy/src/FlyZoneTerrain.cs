/*
 * Registers with the EnvironmentManager on Awake and carries public minimum and maximum height
 * offsets.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Environment/FlyZoneTerrain")]
public class FlyZoneTerrain : MonoBehaviour {

	public float heightOffsetMin;
	public float heightOffsetMax;

	void Awake() {

		SingletonClass<EnvironmentManager>.Instance.RegisterTerrain(this);
	}
}
