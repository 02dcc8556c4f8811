// Stand-in for UnityEngine.Collider and its shapes, which keep their state without physics.
namespace UnityEngine
{
	// No physics runs here (the game collides through its own SimpleCollider scripts), so a
	// collider only keeps its switch and its shape.
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;
	}

	public class MeshCollider : Collider
	{
		public bool convex;
	}
}
