using UnityEngine;

public class LinkObjectPosition : MonoBehaviour {

	public Transform objectToLink;

	private Transform cachedTransform;
	// Use this for initialization
	void Start () {
		cachedTransform = transform;
	}
	
	// Update is called once per frame
	void Update () {
		// Copies this object's world position onto objectToLink every frame. Rotation and scale
		// are left alone.
		objectToLink.transform.position = cachedTransform.position;
	}
}
