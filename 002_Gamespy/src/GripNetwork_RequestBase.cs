/*
 * Cancels a request by immediately destroying the GameObject it sits on.
 */
using UnityEngine;

public class GripNetwork_RequestBase : MonoBehaviour {

	public void Cancel()
	{
		GameObject.DestroyImmediate(gameObject);
	}
}
