// Stand-in for NGUI 2.x UIAnchor: pins an object to a side of the screen each Update; with nothing drawn it keeps the object where it is.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	/// <summary>Received (ControlStateController sends "Update" to refresh an anchor); places nothing.</summary>
	void Update() { }
}
