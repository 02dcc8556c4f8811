/*
 * Turns an object toward a world point each frame, optionally limited to horizontal or vertical
 * turning. The desired direction is clamped per axis relative to the parent's forward vector. With
 * no target, the object returns to the forward direction recorded at Start, taken relative to the
 * parent. The result is written either to an Entity's Facing or to the transform's rotation,
 * rotating around a pivot point when an offset is set.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Animation/OrientationNode")]
public class OrientationNode : MonoBehaviour {
	public bool trackingTarget;
	public Vector3 target;
	public bool orientHorizontally;
	public bool orientVertically;
	
	public Vector3 pivotOffset;
	
	public float speedAngular;
	public Vector3 constraints;
	
	public Transform objectToOrient;
	public bool updateEntityFacing;
	
	
	Vector3 initialForward;
	Entity entityOwner;
	
	public bool Tracking {
		get {
			// Tracking also requires at least one orientation axis to be enabled.
			return trackingTarget && (orientHorizontally || orientVertically);	
		}
	}
	
	void Awake() {
		if (updateEntityFacing) {
			entityOwner = GetComponent<Entity>();
		}
	}
	
	// Use this for initialization
	void Start () {
		if (objectToOrient == null) {
			objectToOrient = transform;	
		}
		
		for (int i = 0; i < 3; ++i) {
			// A constraint of 0 means unconstrained; 100 is far above any possible difference
			// between unit-vector components, which is at most 2. Negative values are used as
			// magnitudes.
			if (constraints[i] == 0) {
				constraints[i] = 100;	
			}
				
			constraints[i] = Mathf.Abs(constraints[i]);
		}
		
		SetInitialForward();
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 forward = GetInitialForward();
		
		Vector3 toTarget = (Tracking ? (target - (objectToOrient.position + pivotOffset)).normalized : forward);
		
		if (objectToOrient.parent != null) {
			Vector3 parentForward = objectToOrient.parent.forward;
			float dot;
			
			for (int i = 0; i < 3; ++i) {
				// This is a component difference, not a dot product. For example, with parent
				// forward x = 0, target x = 0.8 and a constraint of 0.5, x is clamped to 0.5. The
				// result is not renormalized.
				dot = toTarget[i] - parentForward[i];
				if (Mathf.Abs(dot) > constraints[i]) {
					if (dot > 0) {
						toTarget[i] = parentForward[i] + constraints[i];
					}
					else {
						toTarget[i] = parentForward[i] - constraints[i];
					}
				}
			}
		}
		
		Vector3 targetForward = forward;
		// MoveTowards limits how far the forward vector moves, so speedAngular is vector length
		// per second, not degrees.
		float step = speedAngular * Time.deltaTime;
		
		if (orientHorizontally && orientVertically) {
			targetForward = Vector3.MoveTowards(objectToOrient.forward, toTarget, step);
		}
		else {
			if (orientHorizontally) {
				targetForward = GetHorizontalTargetVector(toTarget, forward);
			}
			
			if (orientVertically) {
				targetForward = GetVerticalTargetVector(toTarget, forward);
			}
			
			targetForward = Vector3.MoveTowards(objectToOrient.forward, targetForward, step);
		}
		
		if (entityOwner != null) {
			entityOwner.Facing = targetForward;
		}
		else {
			Quaternion rotation = Quaternion.LookRotation(targetForward);
			
			if (pivotOffset.sqrMagnitude == 0) {
				objectToOrient.rotation = rotation;
			}
			else {
				objectToOrient.rotation = Quaternion.identity;
				objectToOrient.localPosition = Vector3.zero;
				Vector3 axis = Vector3.zero;
				float angle = 0;
				
				rotation.ToAngleAxis(out angle, out axis);
				
				objectToOrient.RotateAround(objectToOrient.position + pivotOffset, axis, angle);
			}
		}
	}
	
	public void SetInitialForward() {
		// Stores the offset from the parent's forward so the rest direction follows the parent as
		// it turns; GetInitialForward adds the parent's forward back.
		initialForward = (objectToOrient.parent != null) ? objectToOrient.forward - objectToOrient.parent.forward : objectToOrient.forward;
	}
	
	Vector3 GetInitialForward() {
		return (objectToOrient.parent != null) ? objectToOrient.parent.forward + initialForward : initialForward;
	}
	
	Vector3 GetHorizontalTargetVector(Vector3 toTarget, Vector3 forward) {
		// On this path orientVertically is false, so y is flattened to 0.
		toTarget.y = orientVertically ? forward.y : 0;
		
		return toTarget;
	}
	
	Vector3 GetVerticalTargetVector(Vector3 toTarget, Vector3 forward) {
		toTarget.x = forward.x;
		toTarget.z = forward.z;
		
		return toTarget;
		
	}
}
