// Stand-in for UnityEngine.Rigidbody, which keeps the motion it is given without moving.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float drag;
		public float angularDrag = 0.05f;
		public float mass = 1f;
		public bool isKinematic;
		public bool useGravity = true;
	}
}
