// Stand-in for NGUI 2.x UICamera: the camera that turns touches into OnPress/OnClick/OnDrag events; with no device it holds only the last touch, which a host or a test sets when it sends those events.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	/// <summary>The camera of the touch being handled; null until one is set.</summary>
	public static Camera currentCamera;
	/// <summary>Screen position of the last touch.</summary>
	public static Vector2 lastTouchPosition = Vector2.zero;
}
