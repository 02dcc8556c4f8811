// Stand-in for UnityEngine.Mesh and MeshFilter: keep the mesh data that is set; draw nothing.
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector2[] m_UV = new Vector2[0];
		// The mesh filter whose own copy this is (see MeshFilter.mesh).
		internal MeshFilter instanceOwner;

		// Arrays go in and out as copies, as in Unity.
		public Vector2[] uv
		{
			get { return (Vector2[])m_UV.Clone(); }
			set { m_UV = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}

		internal override Object CloneAsset()
		{
			Mesh copy = (Mesh)base.CloneAsset();
			copy.instanceOwner = null;
			return copy;
		}
	}

	public sealed class MeshFilter : Component
	{
		// Prefab field: m_Mesh (the shared mesh).
		Mesh m_Mesh;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

		// Reading mesh gives this filter its own copy of the shared mesh, made once, as Unity does.
		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null)
				{
					m_Mesh = new Mesh();
					m_Mesh.instanceOwner = this;
				}
				else if (!ReferenceEquals(m_Mesh.instanceOwner, this))
				{
					Mesh copy = (Mesh)m_Mesh.CloneAsset();
					copy.name = m_Mesh.name + " Instance";
					copy.instanceOwner = this;
					m_Mesh = copy;
				}
				return m_Mesh;
			}
			set { m_Mesh = value; }
		}
	}
}
