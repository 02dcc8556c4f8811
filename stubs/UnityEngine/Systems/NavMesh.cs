// Stand-in for UnityEngine.NavMesh and its results, on an endless flat mesh with no data baked.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

	public struct NavMeshHit
	{
		public Vector3 position;
		public Vector3 normal;
		public float distance;
		public int mask;
		public bool hit;
	}

	public sealed class NavMeshPath
	{
		internal Vector3[] cornerList = new Vector3[0];

		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
		public Vector3[] corners { get { return (Vector3[])cornerList.Clone(); } }

		public void ClearCorners()
		{
			cornerList = new Vector3[0];
			status = NavMeshPathStatus.PathInvalid;
		}

		internal void SetStraight(Vector3 from, Vector3 to)
		{
			cornerList = new[] { from, to };
			status = NavMeshPathStatus.PathComplete;
		}
	}

	// The mesh has no edges and no obstacles: every point of an allowed layer is on it and every path
	// is the straight line between its ends.
	public static class NavMesh
	{
		static readonly List<string> layerNames = new List<string> { "Default", "Not Walkable", "Jump" };

		// The layer a point of the endless mesh lies on: the lowest layer the mask allows.
		static int LayerBit(int mask) { return mask & -mask; }

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int allowedMask)
		{
			hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up };
			if (allowedMask == 0 || maxDistance < 0f)
			{
				hit.distance = float.PositiveInfinity;
				return false;
			}
			hit.mask = LayerBit(allowedMask);
			hit.hit = true;
			return true;
		}

		public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int passableMask)
		{
			hit = new NavMeshHit { normal = Vector3.zero };
			if (passableMask == 0)
			{
				// The start is off every passable layer: the ray is blocked where it begins.
				hit.position = sourcePosition;
				hit.hit = true;
				return true;
			}
			hit.position = targetPosition;
			hit.distance = (targetPosition - sourcePosition).magnitude;
			hit.mask = LayerBit(passableMask);
			return false;
		}

		public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int passableMask)
		{
			// An endless plane has no edge.
			hit = new NavMeshHit { position = sourcePosition, normal = Vector3.zero, distance = float.PositiveInfinity };
			return false;
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int passableMask, NavMeshPath path)
		{
			if (path == null)
				throw new ArgumentNullException(nameof(path));
			if (passableMask == 0)
			{
				path.ClearCorners();
				return false;
			}
			path.SetStraight(sourcePosition, targetPosition);
			return true;
		}

		// Unity's three built-in layers, then each other name gets the next free index, -1 past 31.
		public static int GetNavMeshLayerFromName(string layerName)
		{
			int index = layerNames.IndexOf(layerName);
			if (index >= 0)
				return index;
			if (layerNames.Count >= 32)
				return -1;
			layerNames.Add(layerName);
			return layerNames.Count - 1;
		}
	}
}
