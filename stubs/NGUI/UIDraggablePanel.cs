// Stand-in for NGUI 2.x UIDraggablePanel: a scrolled panel; with no clipping or dragging here, resetting puts the panel back where it started.
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
	Vector3 mStartPosition;
	bool mHasStart = false;

	void Awake() { Remember(); }

	void Remember()
	{
		if (mHasStart)
			return;
		mHasStart = true;
		mStartPosition = transform.localPosition;
	}

	/// <summary>Scrolls back to the start: the local position the panel had when it woke.</summary>
	public void ResetPosition()
	{
		Remember();
		transform.localPosition = mStartPosition;
	}
}
