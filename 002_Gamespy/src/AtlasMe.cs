/*
 * Lets one renderer join a shared atlas. On first use it records the renderer's material, main
 * texture and mesh UVs. SetAtlasMaterial then swaps in the atlas material and squeezes the UVs
 * into a given rect, and Reset maps them back with the full 0 to 1 rect. GetTexture performs that
 * first read, so it must run before SetAtlasMaterial, which does nothing until then.
 */
using UnityEngine;

public class AtlasMe : MonoBehaviour {

	public AtlasManager.AtlasType atlasType;
	
	private MeshRenderer meshRenderer;
	private SkinnedMeshRenderer skinnedMeshRenderer;
	private MeshFilter meshFilter;
	private Mesh mesh;
	private Mesh meshInitial;
	private Texture textureInitial;
	private int uvLength;
	private Vector2[] uvInitial;
	private Vector2[] uvNew;
	private Material materialInitial;
	
	private bool initialized = false;
	
	private bool copyMesh = true;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	private void Init()
	{
		if ( !initialized )
		{
			meshRenderer = GetComponent<MeshRenderer>();
			if ( meshRenderer )
			{
				materialInitial = meshRenderer.material;

				textureInitial = meshRenderer.material.mainTexture;
			}
			
			meshFilter = GetComponent<MeshFilter>();
			if ( meshFilter )
			{
				// Reading .mesh gives this object its own mesh copy, so UV edits don't reach other
				// users of the shared mesh.
				mesh = meshFilter.mesh;
			}
			
			skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
			if ( skinnedMeshRenderer )
			{
				materialInitial = skinnedMeshRenderer.material;

				textureInitial = skinnedMeshRenderer.material.mainTexture;
				if ( copyMesh )
				{
					// Skinned meshes are copied explicitly, and the original is kept so that Reset
					// can put it back.
					meshInitial = skinnedMeshRenderer.sharedMesh;
					mesh = Object.Instantiate(meshInitial) as Mesh;
					skinnedMeshRenderer.sharedMesh = mesh;
				}
				else
				{
					mesh = skinnedMeshRenderer.sharedMesh;
				}
			}
					
			if ( mesh )
			{
				uvLength = mesh.uv.Length;
				uvInitial = new Vector2[uvLength];
				uvNew = new Vector2[uvLength];
				for (int i=0;i<uvLength;i++)
				{
					uvInitial[i] = mesh.uv[i];
				}
			}
			
			initialized = true;
		}
	}
	
	public Texture GetTexture()
	{
		if ( !initialized )
		{
			Init();
		}
			
		return textureInitial;
	}
	
	public void SetAtlasMaterial(Material material,Rect uv)
	{
		if ( initialized && mesh )
		{
			if ( meshRenderer )
			{
				meshRenderer.material = material;
			}
			
			if ( skinnedMeshRenderer )
			{
				skinnedMeshRenderer.material = material;
				// With copyMesh off, a skinned renderer only swaps its material and keeps its UVs,
				// leaving the shared mesh untouched.
				if ( !copyMesh )
				{
					return;
				}
				// Reset puts the original mesh back; the copy carries the atlas UVs.
				skinnedMeshRenderer.sharedMesh = mesh;
			}
			
			for (int i=0;i<uvLength;i++)
			{
				// Maps each original UV into the rect. With rect x 0.5, y 0, width 0.25 and height
				// 0.5, the UV (1, 1) becomes (0.75, 0.5), and the rect (0, 0, 1, 1) gives back the
				// originals.
				uvNew[i].x = uvInitial[i].x * uv.width + uv.x;
				uvNew[i].y = uvInitial[i].y * uv.height + uv.y;
			}
			mesh.uv = uvNew;
		}
	}
	
	public void Reset()
	{
		SetAtlasMaterial(materialInitial,new Rect(0,0,1,1));
		if ( skinnedMeshRenderer && copyMesh )
		{
			skinnedMeshRenderer.sharedMesh = meshInitial;
		}
	}
}
