// Stand-in for UnityEngine.Input and Touch, with no touch screen, keyboard, mouse or sensor.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}

	// Nothing is touched or held; a key release that a host or a test queues with Input.QueueKeyUp
	// (the Android back key comes as KeyCode.Escape) is seen during the next frame.
	public static class Input
	{
		// The key and the frame (Time.frameCount) during which its release is seen.
		static readonly Dictionary<KeyCode, int> keyUps = new Dictionary<KeyCode, int>();

		// Queues the release of a key: GetKeyUp answers true for it during the next frame only.
		public static void QueueKeyUp(KeyCode key) { keyUps[key] = Time.frameCount; }

		public static bool GetKeyUp(KeyCode key) { return keyUps.TryGetValue(key, out int frame) && frame == Time.frameCount; }
		public static bool GetKey(KeyCode key) { return false; }
		public static bool anyKey { get { return false; } }

		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static float GetAxis(string axisName) { return 0f; }

		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }

		public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Unknown; } }

		internal static void ResetState() { keyUps.Clear(); }
	}
}
