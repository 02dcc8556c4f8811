/*
 * Registers this terrain with the shared EnvironmentManager during Awake.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Environment/EnvironmentTerrain")]
public class EnvironmentTerrain : MonoBehaviour {

	private void Awake() {

		SingletonClass <EnvironmentManager>.Instance.RegisterTerrain(this);
	}
}
