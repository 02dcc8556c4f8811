// Stand-in for UnityEngine.Renderer, MeshRenderer and SkinnedMeshRenderer: keep their materials, mesh and bones; draw nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		// Prefab fields: enabled, m_Materials (the shared materials), useLightProbes.
		public bool enabled = true;
		public bool useLightProbes;
		Material[] m_Materials = new Material[0];

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0)
					m_Materials = new Material[1];
				m_Materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		// Reading material or materials gives this renderer its own copy of each shared material,
		// made once, as Unity does; the copy is named "<name> (Instance)".
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0 || m_Materials[0] == null)
					return null;
				m_Materials[0] = Own(m_Materials[0]);
				return m_Materials[0];
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_Materials.Length; i++)
					if (m_Materials[i] != null)
						m_Materials[i] = Own(m_Materials[i]);
				return (Material[])m_Materials.Clone();
			}
			set { sharedMaterials = value; }
		}

		Material Own(Material shared)
		{
			if (ReferenceEquals(shared.instanceOwner, this))
				return shared;
			Material copy = new Material(shared);
			copy.name = shared.name + " (Instance)";
			copy.instanceOwner = this;
			return copy;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		// Prefab fields: m_Mesh, m_Bones, updateWhenOffscreen.
		public bool updateWhenOffscreen;
		Mesh m_Mesh;
		Transform[] m_Bones = new Transform[0];

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
		public Transform[] bones
		{
			get { return (Transform[])m_Bones.Clone(); }
			set { m_Bones = value == null ? new Transform[0] : (Transform[])value.Clone(); }
		}
	}
}
