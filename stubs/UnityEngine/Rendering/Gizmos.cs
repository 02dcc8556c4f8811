// Stand-in for UnityEngine.Gizmos: keeps the colour; draws nothing.
namespace UnityEngine
{
	/// <summary>
	/// Unity draws these shapes in the Scene view, but here each draw call returns at once.
	/// </summary>
	public static class Gizmos
	{
		public static Color color = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Ray r) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}
}
