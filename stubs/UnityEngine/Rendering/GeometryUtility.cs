// Stand-in for UnityEngine.GeometryUtility: a camera's frustum planes and the box-against-planes test, with real math.
using System;

namespace UnityEngine
{
	public static class GeometryUtility
	{
		// Left, right, bottom, top, near and far, in Unity's order, each facing into the frustum.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			float aspect = camera.aspect;
			Vector3[] normals = new Vector3[6];
			Vector3[] points = new Vector3[6];
			if (camera.orthographic)
			{
				float hh = camera.orthographicSize, hw = hh * aspect;
				normals[0] = new Vector3(1f, 0f, 0f);
				points[0] = new Vector3(-hw, 0f, 0f);
				normals[1] = new Vector3(-1f, 0f, 0f);
				points[1] = new Vector3(hw, 0f, 0f);
				normals[2] = new Vector3(0f, 1f, 0f);
				points[2] = new Vector3(0f, -hh, 0f);
				normals[3] = new Vector3(0f, -1f, 0f);
				points[3] = new Vector3(0f, hh, 0f);
			}
			else
			{
				float tanV = (float)Math.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad), tanH = tanV * aspect;
				normals[0] = new Vector3(1f, 0f, tanH);
				normals[1] = new Vector3(-1f, 0f, tanH);
				normals[2] = new Vector3(0f, 1f, tanV);
				normals[3] = new Vector3(0f, -1f, tanV);
			}
			normals[4] = new Vector3(0f, 0f, 1f);
			points[4] = new Vector3(0f, 0f, camera.nearClipPlane);
			normals[5] = new Vector3(0f, 0f, -1f);
			points[5] = new Vector3(0f, 0f, camera.farClipPlane);

			Quaternion rotation = camera.transform.rotation;
			Plane[] planes = new Plane[6];
			for (int i = 0; i < 6; i++)
			{
				Vector3 n = (rotation * normals[i]).normalized;
				planes[i] = new Plane(n, -Vector3.Dot(n, camera.ToWorldSpace(points[i])));
			}
			return planes;
		}

		// False only when the box lies wholly behind one of the planes.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 c = bounds.center, e = bounds.extents;
			foreach (Plane p in planes)
			{
				Vector3 n = p.normal;
				float reach = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
				if (Vector3.Dot(n, c) + p.distance + reach < 0f)
					return false;
			}
			return true;
		}
	}
}
