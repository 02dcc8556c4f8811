/*
 * Merges the textures of the scene's enabled AtlasMe objects into one packed texture per atlas
 * type and points each object at the shared material and its rect. A tap or click toggles between
 * this atlased state and the originals. BuildAtlas and ResetAtlas both search the scene at call
 * time, so objects added later are picked up on the next toggle.
 */
using UnityEngine;

public class AtlasManager : MonoBehaviour {
	
	/// <summary>
	/// The values run from 0 to 3 and index the material and texture arrays, which, like
	/// numAtlasTypes, are sized 4. A new type needs all three updated, plus the material
	/// assignments in BuildAtlas.
	/// </summary>
	public enum AtlasType
	{
		DIFFUSE = 0,
		ADDITIVE,
		ALPHA_BLENDED,
		UNLIT};
	
	public Material diffuseAtlasMaterial;
	public Material additiveAtlasMaterial;
	public Material alphaBlendedAtlasMaterial;
	public Material unlitAtlasMaterial;
	
	private int numAtlasTypes = 4;
	private Material[] atlasMaterial = new Material[4];
	private Texture2D[] atlasTexture = new Texture2D[4];
	
	private bool atlasted = false;
	
	public int debugCloneCount;
	
	// Use this for initialization
	void Awake () {
		// Clones each enabled AtlasMe object debugCloneCount times. Because this runs in Awake,
		// the clones exist before any atlas is built and are packed too.
		if ( debugCloneCount > 0 )
		{
			AtlasMe[] atlasMeList = (AtlasMe[])FindObjectsOfType(typeof(AtlasMe));
			for (int i=0;i<atlasMeList.Length;i++)
			{
				if ( atlasMeList[i].enabled )
				{
					for (int j=0;j<debugCloneCount;j++)
					{
						Object.Instantiate(atlasMeList[i].gameObject.transform);
					}
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		UpdateInput();
	}
	
	public void BuildAtlas()
	{
		atlasMaterial[(int)AtlasType.DIFFUSE] = diffuseAtlasMaterial;
		atlasMaterial[(int)AtlasType.ADDITIVE] = additiveAtlasMaterial;
		atlasMaterial[(int)AtlasType.ALPHA_BLENDED] = alphaBlendedAtlasMaterial;
		atlasMaterial[(int)AtlasType.UNLIT] = unlitAtlasMaterial;
		
		AtlasMe[] atlasMeList = (AtlasMe[])FindObjectsOfType(typeof(AtlasMe));
		int numSources = atlasMeList.Length;
		
		for (int j=0;j<numAtlasTypes;j++)
		{
			// PackTextures with padding 0 resizes this 512 starting texture to fit. It returns one
			// rect per input, in input order, in 0 to 1 texture coordinates.
			atlasTexture[j] = new Texture2D(512,512);
			
			int numItemsPerAtlas = 0;
			for (int i=0;i<numSources;i++)
			{
				if ( atlasMeList[i].enabled && atlasMeList[i].atlasType == (AtlasType)j && atlasMeList[i].GetTexture() != null )
					numItemsPerAtlas++;
			}
			
			if ( numItemsPerAtlas > 0 )
			{
				int index = 0;
				Texture2D[] texture = new Texture2D[numItemsPerAtlas];
				for (int i=0;i<numSources;i++)
				{
					if ( atlasMeList[i].enabled && atlasMeList[i].atlasType == (AtlasType)j )
					{
						// The cast below requires each source texture to be a Texture2D; any other
						// texture type throws InvalidCastException.
						Texture texture2D = atlasMeList[i].GetTexture();
						if (texture2D != null) {
							// Sources without a texture are left out of the count, the packing
							// and the rect assignment alike, so the rects line up with the sources.
							texture[index] = (Texture2D)texture2D;
							index++;
						}
					}
				}
				Rect[] texturePositions = atlasTexture[j].PackTextures(texture,0);
				// Each type that has sources needs its material assigned in the Inspector;
				// otherwise this line throws.
				atlasMaterial[j].mainTexture = atlasTexture[j];
				
				int rectIndex = 0;
				for (int i=0;i<numSources;i++)
				{
					if ( atlasMeList[i].enabled && atlasMeList[i].atlasType == (AtlasType)j && atlasMeList[i].GetTexture() != null )
					{
						atlasMeList[i].SetAtlasMaterial(atlasMaterial[j],texturePositions[rectIndex]);
						rectIndex++;
					}
				}
			}
		}
		
		atlasted = true;
	}
	
	public void ResetAtlas()
	{
		AtlasMe[] atlasMeList = (AtlasMe[])FindObjectsOfType(typeof(AtlasMe));
		int numSources = atlasMeList.Length;
		
		for (int i=0;i<numSources;i++)
		{
			atlasMeList[i].Reset();
		}
		
		atlasted = false;
	}
	
	private void UpdateInput()
	{
		bool touchDown = false;
		Vector2 touchPosition = new Vector2(0,0);
		
		// update touch or mouse position
		if (Application.platform == RuntimePlatform.IPhonePlayer) {	
			// On iPhone only the first touch, in the frame it begins, counts; elsewhere a left
			// mouse button press does.
			if (Input.touchCount > 0) {
				Touch touch = Input.GetTouch(0);
				touchDown = touch.phase == TouchPhase.Began;
				touchPosition = touch.position;
			}

		} else {
			touchDown = Input.GetMouseButtonDown(0);
			if (touchDown)
				touchPosition = Input.mousePosition;
		}
		
		if ( touchDown )
		{
			// The x scale marks the state: 25 after a build, 20 after a reset.
			Vector3 scale = transform.localScale;
			if ( atlasted )
			{
				ResetAtlas();
				scale.x = 20.0f;
			}
			else
			{
				BuildAtlas();
				scale.x = 25.0f;
			}
			transform.localScale = scale;
		}
	}
}
