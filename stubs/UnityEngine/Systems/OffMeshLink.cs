// Stand-in for UnityEngine.OffMeshLink and OffMeshLinkData, which keep their ends and switch.
namespace UnityEngine
{
	// With no navmesh data an agent's straight path never runs onto a link by itself.
	public sealed class OffMeshLink : Component
	{
		public bool activated = true;
		public Transform startTransform;
		public Transform endTransform;
		public bool biDirectional = true;
		public float costOverride = -1f;
	}

	public struct OffMeshLinkData
	{
		public bool valid;
		public bool activated;
		public OffMeshLinkType linkType;
		public Vector3 startPos;
		public Vector3 endPos;
		public OffMeshLink offMeshLink;
	}
}
