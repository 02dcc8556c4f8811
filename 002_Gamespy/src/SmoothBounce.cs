/*
 * Bobs the object up and down around the position captured in Awake, keeping x and z fixed.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Utility/SmoothBounce")]
public class SmoothBounce:MonoBehaviour {
    public Vector3 originalPosition;
  
  private void Awake()
  {
    originalPosition = transform.position;  
  }
  
  	// Update is called once per frame
	void Update () {
		// The offset swings between -0.2 and +0.2 units, one cycle about every 1.57 seconds.
		transform.position = new Vector3(originalPosition.x, originalPosition.y + Mathf.Sin(Time.time*4.0f)*0.2f, originalPosition.z);
	}
}
