// Stand-in for UnityEngine.Plane: the points p with Dot(normal, p) + distance == 0. The game only passes
// arrays of them (camera frustum planes) to GeometryUtility, which builds and reads them.
namespace UnityEngine
{
	public struct Plane
	{
		Vector3 m_Normal;
		float m_Distance;

		public Plane(Vector3 inNormal, float d)
		{
			m_Normal = inNormal.normalized;
			m_Distance = d;
		}

		public Vector3 normal { get { return m_Normal; } }
		public float distance { get { return m_Distance; } }
	}
}
