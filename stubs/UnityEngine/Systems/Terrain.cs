// Stand-in for UnityEngine.Terrain and TerrainData, flat at the terrain's own height.
namespace UnityEngine
{
	// No heightmap is loaded, so the surface faces straight up everywhere.
	public sealed class Terrain : Behaviour
	{
		public TerrainData terrainData = new TerrainData();

		public static Terrain activeTerrain
		{
			get
			{
				foreach (GameObject go in Engine.SceneObjects())
					if (go.activeInHierarchy)
						foreach (Terrain t in go.GetComponents<Terrain>())
							if (t.enabled)
								return t;
				return null;
			}
		}

		public float SampleHeight(Vector3 worldPosition) { return transform.position.y; }
	}

	public sealed class TerrainData : Object
	{
		public Vector3 size = new Vector3(2000f, 600f, 2000f);

		public Vector3 GetInterpolatedNormal(float x, float y) { return Vector3.up; }
	}
}
