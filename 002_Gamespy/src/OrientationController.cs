/*
 * Sends a target position to every OrientationNode under this object each frame. The target comes
 * from the targeting interface when one is set, kept current through its change event, and
 * otherwise from the assigned transform. If the target has an Entity, its Center is used instead
 * of the transform position. Without a target the nodes stop tracking, and disabling this
 * component clears tracking on all nodes.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Animation/OrientationController")]
public class OrientationController : StateBehavior {
	public TargetingBehaviorInterface targetingInterface;
	public Transform target;
	public bool enableNodesOnEnable;
	
	OrientationNode[] nodes;
	Entity targetEntity;
	
	// Use this for initialization
	void Awake () {
		// Includes inactive children, but only nodes present at Awake are ever updated.
		nodes = GetComponentsInChildren<OrientationNode>(true);
	}
	
	void Start() {
		GameObject firstTargetObject = target != null ? target.gameObject : null;
		if (targetingInterface != null) {
			targetingInterface.TargetChangedEvent += OnTargetChanged;
			// When an interface is set, its target replaces any transform assigned in the
			// inspector.
			firstTargetObject = targetingInterface.GetTargetObject();
		}
		
		OnTargetChanged(firstTargetObject);
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 position = Vector3.zero;
		if (target != null) {
			if (targetEntity != null) {
				position = targetEntity.Center;
			} else {
				position = target.position;
			}
		}
		
		for (int i = 0; i < nodes.Length; ++i) {
			// Each frame, a null target switches off tracking on every node.
			nodes[i].trackingTarget = target != null;
			if (nodes[i].trackingTarget) {
				nodes[i].target = position;
			}
		}
	}
	
	void OnEnable() {
		if (targetingInterface != null) {
			OnTargetChanged(targetingInterface.GetTargetObject());
		}
		else if (target != null) {
			OnTargetChanged(target.gameObject);
		}
		
		if (enableNodesOnEnable && nodes != null) {
			for (int i = 0; i < nodes.Length; ++i) {
				nodes[i].enabled = true;
			}
		}
	}
	
	void OnDisable() {
		if (nodes != null) {
			for (int i = 0; i < nodes.Length; ++i) {
				nodes[i].trackingTarget = false;
			}
		}
	}
	
	void OnTargetChanged( GameObject newTarget ) {
		if (newTarget != null ) {
			targetEntity = newTarget.GetComponent<Entity>();
			target = newTarget.transform;
		}
		else {
			targetEntity = null;
			target = null;
		}
	}
}
