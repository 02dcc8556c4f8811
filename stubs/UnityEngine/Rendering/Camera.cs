// Stand-in for UnityEngine.Camera: keeps its settings; projects points with real math from its transform and the screen size; draws nothing.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		// Prefab fields: m_FieldOfView, m_Aspect (0: the screen's), nearClipPlane, farClipPlane,
		// orthographic, orthographicSize, cullingMask. It covers the whole screen.
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public int cullingMask = -1;
		float m_FieldOfView = 60f;
		float m_Aspect;

		// The first enabled camera tagged "MainCamera" in the scene.
		public static Camera main
		{
			get
			{
				foreach (Object o in FindObjectsOfType(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (c.enabled && c.CompareTag("MainCamera"))
						return c;
				}
				return null;
			}
		}

		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
		public float fov { get { return m_FieldOfView; } set { m_FieldOfView = value; } }

		// Width over height of the camera's pixels, unless a value has been set.
		public float aspect
		{
			get
			{
				if (m_Aspect > 0f)
					return m_Aspect;
				int h = pixelHeight;
				return h > 0 ? pixelWidth / (float)h : 1f;
			}
			set { m_Aspect = value; }
		}

		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }

		// Nothing is rendered; true when the texture is a cubemap, as Unity needs it.
		public bool RenderToCubemap(RenderTexture cubemap, int faceMask) { return cubemap != null && cubemap.isCubemap; }

		// Camera space: the transform's position and rotation without its scale, looking along +z.
		internal Vector3 ToCameraSpace(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }
		internal Vector3 ToWorldSpace(Vector3 local) { return transform.position + transform.rotation * local; }

		// Half the height of the view at one unit of depth (perspective) or in all (orthographic).
		internal float HalfHeight(float depth)
		{
			return orthographic ? orthographicSize : depth * (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 v = ToCameraSpace(position);
			float hh = HalfHeight(v.z);
			float hw = hh * aspect;
			if (hh == 0f || hw == 0f)
				return new Vector3(0f, 0f, v.z);
			return new Vector3(0.5f + v.x / (2f * hw), 0.5f + v.y / (2f * hh), v.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float hh = HalfHeight(position.z);
			float hw = hh * aspect;
			return ToWorldSpace(new Vector3((position.x - 0.5f) * 2f * hw, (position.y - 0.5f) * 2f * hh, position.z));
		}

		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreen(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewport(position)); }

		// A ray from the near plane through the screen point: away from the camera's position in
		// perspective, along the camera's forward when orthographic.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 viewport = ScreenToViewport(position);
			viewport.z = nearClipPlane;
			Vector3 origin = ViewportToWorldPoint(viewport);
			Vector3 direction = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
			return new Ray(origin, direction);
		}

		Vector3 ViewportToScreen(Vector3 v) { return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }

		Vector3 ScreenToViewport(Vector3 s)
		{
			int w = pixelWidth, h = pixelHeight;
			return new Vector3(w > 0 ? s.x / w : 0f, h > 0 ? s.y / h : 0f, s.z);
		}
	}

	public sealed class GUILayer : Behaviour
	{
	}
}
