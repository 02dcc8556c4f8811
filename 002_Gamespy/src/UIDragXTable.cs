using UnityEngine;

[AddComponentMenu("Scripts/UI/Drag XTable")]
[ExecuteInEditMode]
public class UIDragXTable : MonoBehaviour {
	public UIXTable draggableTable;
	ForwardDragEvents forward;
	
	// Use this for initialization
	void Start () {
	    // The table is searched for only when none is set in the Inspector; either way its
	    // forward target is looked up.
	    if (draggableTable == null) {
			draggableTable = NGUITools.FindInParents<UIXTable>(this.gameObject);
		}
		if (draggableTable != null) {
		    forward = draggableTable.GetComponent<ForwardDragEvents>();
		}
	}
	
	void OnPress (bool pressed)
	{
		// Input passes on only while this component is enabled and its object is active.
		if (this.enabled && gameObject.active && draggableTable != null) {
            draggableTable.OnPress(pressed);
			if (forward != null) forward.OnPress(pressed);
        }
	}
	
	void OnDrag (Vector2 delta)
	{
		if (this.enabled && gameObject.active && draggableTable != null) {
            draggableTable.OnDrag(delta);
			if (forward != null) forward.OnDrag(delta);
        }
	}
}
