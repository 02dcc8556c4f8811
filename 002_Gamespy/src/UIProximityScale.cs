/*
 * Scales this object each frame by its distance to proximityObject, measured along one axis. At
 * zero distance it uses maxScale, and at minScaleDistance or beyond it uses minScale.
 */
using UnityEngine;

[AddComponentMenu("Scripts/UI/UIProximityScale")]
public class UIProximityScale : MonoBehaviour
{
	public enum ProximityAxis {X,Y};
	public ProximityAxis proximityAxis = ProximityAxis.Y;
	
	public Transform proximityObject;
	public Vector3 minScale;
	public Vector3 maxScale;
	public float minScaleDistance;
	
	Transform targetObject;
		
	void Start(){
		targetObject = gameObject.transform;
	}
	void Update () {
		if(proximityAxis == ProximityAxis.Y){
			float y = targetObject.position.y;
			float py = proximityObject.position.y;
			float d = Mathf.Abs(y - py);
			if(d > minScaleDistance){
				targetObject.transform.localScale = minScale;
			} else {
				// The scale moves in a straight line from maxScale down to minScale. Example: with
				// a minScale of 1, a maxScale of 2, a minScaleDistance of 10 and a distance of 5,
				// the result is 2 - 1 * 5 / 10 = 1.5.
				targetObject.transform.localScale = maxScale - (((maxScale - minScale) * d) / minScaleDistance);
			}
		} else {
			float x = targetObject.position.x;
			float px = proximityObject.position.x;
			float d = Mathf.Abs(x - px);
			if(d > minScaleDistance){
				targetObject.transform.localScale = minScale;
			} else {
				targetObject.transform.localScale = maxScale - (((maxScale - minScale) * d) / minScaleDistance);
			}
		}
	}
}
