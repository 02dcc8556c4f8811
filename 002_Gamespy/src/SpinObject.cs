/*
 * Spins the object about its back axis at 120 degrees per second.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Utility/SpinObject")]
public class SpinObject : MonoBehaviour {
  void Update() {
    transform.Rotate(Vector3.back, Time.deltaTime *120);
  }
}
