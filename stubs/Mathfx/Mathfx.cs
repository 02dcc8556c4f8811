// Stand-in for Mathfx, a third-party Unity math helper script: the point of a line nearest a point.
using UnityEngine;

public static class Mathfx
{
	/// <summary>The point on the line through lineStart and lineEnd that is nearest to point.</summary>
	public static Vector3 NearestPoint(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
	{
		Vector3 direction = (lineEnd - lineStart).normalized;
		return lineStart + direction * Vector3.Dot(point - lineStart, direction);
	}
}
