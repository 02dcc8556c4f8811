/*
 * Picks one of three quality tiers once, when the singleton is built, from the platform and from
 * Unity or Android quality settings, then adapts game objects to that tier. ProcessLOD keeps one
 * model and destroys the others, ProcessMaterial and ProcessTexture swap in the tier's materials
 * or textures, and ProcessParticleMesh remaps particle mesh UVs. At LOW_RES it can also reload
 * material textures through Loader and strip light probes from actors. The switchedTexture flag
 * links SwitchTexture to UnloadUnusedAssets, which can be told to free memory only after a swap.
 */
using System.Collections;
using UnityEngine;

public class QualityManager : SingletonClass<QualityManager>
{
	//Game quality.
	public enum Quality
	{
		LOW_RES,
		MEDIUM_RES,
		HIGH_RES
	}

	//Quality data.
	private Quality quality;
	/// <summary>
	/// True only at LOW_RES; only the four-argument Process reads it.
	/// </summary>
	private bool disableLightProbes;

	//To decide if unused asset must be unloaded (cost of performance).
	private bool switchedTexture;

	//Constructors.
	public QualityManager()
	{
		// Default tier, kept by iPhone, the editors and unlisted platforms. Windows and OSX
		// players take HIGH_RES only above Unity quality level 3: level 4 gives HIGH_RES, level 3
		// gives MEDIUM_RES.
		quality = Quality.MEDIUM_RES;

		if( Application.platform == RuntimePlatform.IPhonePlayer )
		{
			//Nothing to do.
		}
		else if( Application.platform == RuntimePlatform.Android )
		{
			// With chord enabled the tier is forced to HIGH_RES and Unity's level named
			// "Fantastic" is applied with expensive changes; IndexOf gives -1 when no level has
			// that name.
			if( GameApp.Instance.IsChordEnabled() )
			{
				quality = Quality.HIGH_RES;
				
				int new_q = System.Array.IndexOf( QualitySettings.names,"Fantastic" );
				Debug.Log("################quality="+new_q);
				
				QualitySettings.SetQualityLevel(new_q, true );
			}
			else
			{
				AndroidQuality androidQuality = AndroidQualitySettings.Quality;
				// HIGH_NEON also maps to MEDIUM_RES, and AndroidQuality values not listed here
				// keep the MEDIUM_RES default.
				switch(androidQuality)
				{
					case AndroidQuality.LOW:
					case AndroidQuality.LOW_NEON:
					{
						quality = Quality.LOW_RES;
					} break;
					case AndroidQuality.MEDIUM_X4:
					case AndroidQuality.MEDIUM_NEON_X4:
					{
						quality = Quality.MEDIUM_RES;
					} break;
					case AndroidQuality.HIGH_NEON:
					{
						quality = Quality.MEDIUM_RES;
					} break;
				}
			}
		}
		else if( Application.platform == RuntimePlatform.WindowsPlayer ||
			Application.platform == RuntimePlatform.OSXPlayer )
		{
			//Getting value from Unity player quality.
			quality = QualitySettings.GetQualityLevel () > 3 ? Quality.HIGH_RES : Quality.MEDIUM_RES;
		}
		else if( Application.platform == RuntimePlatform.WindowsEditor || 
				 Application.platform == RuntimePlatform.OSXEditor )
		{
			quality = Quality.MEDIUM_RES;
		}

		//Disabled light probes.
		disableLightProbes = quality == Quality.LOW_RES ? true : false;
	}
	public Quality GetQuality()
	{
		return quality;
	}

	//Do all processes needed to the object by the quality.
	public void Process( GameObject go )
	{
		//Processes all scripts.
		Component[] scripts = go.GetComponentsInChildren(typeof(QualityChooser), true);
		// The true argument includes inactive children, so disabled QualityChooser objects are
		// processed too.
		foreach( Component script in scripts )
			((QualityChooser)script).Process();
	}
	/// <summary>
	/// Runs the LOD, material and particle mesh steps in that order; textures are not handled here.
	/// </summary>
	public void Process( GameObject go, LODObject obj, LODMaterial[] mat, LODParticleMesh[] mesh )
	{
		ProcessLOD( obj );
		ProcessMaterial( mat );
		ProcessParticleMesh( mesh );

		//Remove light probes component if needed.
		if( disableLightProbes )
		{
			// Only an Actor on go itself counts; skinned renderers under a root without one keep
			// light probes.
			if( go.GetComponent<Actor>() )
			{
				Component[] renderers = 
					go.GetComponentsInChildren( typeof(SkinnedMeshRenderer), true );
				foreach( Component renderer in renderers )
					((SkinnedMeshRenderer)renderer).useLightProbes = false;
			}
		}
	}

	//Do all needed processes to each type of object.
	public void ProcessLOD( LODObject obj )
	{
		//Checking nulls.
		if( obj != null )
		{
			//Destroying useless objects.
			switch( quality )
			{
				// Fills the wanted slot from the other tiers, then destroys those unless they are
				// the same object. Example at LOW_RES with only objectMediumRes set: objectLowRes
				// takes the medium object, which is then not destroyed, and the null high slot is
				// skipped by DestroyObject. With all three null nothing happens.
				case Quality.LOW_RES:
				{
					if( obj.objectLowRes == null )
						obj.objectLowRes = obj.objectMediumRes;
					if( obj.objectLowRes == null )
						obj.objectLowRes = obj.objectHighRes;
					if( obj.objectLowRes != null )
					{
						if( obj.objectLowRes != obj.objectMediumRes )
							DestroyObject( obj.objectMediumRes );
						if( obj.objectLowRes != obj.objectHighRes )
							DestroyObject( obj.objectHighRes );
					}
				} break;
				
				// Medium falls back to low first, then high.
				case Quality.MEDIUM_RES:
				{
					if( obj.objectMediumRes == null )
						obj.objectMediumRes = obj.objectLowRes;
					if( obj.objectMediumRes == null )
						obj.objectMediumRes = obj.objectHighRes;
					if( obj.objectMediumRes != null )
					{
						if( obj.objectMediumRes != obj.objectLowRes )
							DestroyObject( obj.objectLowRes );
						if( obj.objectMediumRes != obj.objectHighRes )
							DestroyObject( obj.objectHighRes );
					}
				} break;
				
				case Quality.HIGH_RES:
				{
					// High falls back to medium before low.
					if( obj.objectHighRes == null )
						obj.objectHighRes = obj.objectMediumRes;
					if( obj.objectHighRes == null )
						obj.objectHighRes = obj.objectLowRes;
					if( obj.objectHighRes != null )
					{
						if( obj.objectHighRes != obj.objectLowRes )
							DestroyObject( obj.objectLowRes );
						if( obj.objectHighRes != obj.objectMediumRes )
							DestroyObject( obj.objectMediumRes );
					}
				} break;
			}
		}
	}
	/// <summary>
	/// Each entry with an obj gets a new array sized by materialMediumRes, so materialLowRes and
	/// materialHighRes must be at least that long or the indexing throws. The array goes to both
	/// renderer types when present.
	/// </summary>
	public void ProcessMaterial( LODMaterial[] mat )
	{
		//Checking nulls.
		if( mat != null )
		{
			//Each structure.
			foreach( LODMaterial lodMat in mat )
			{
				//Changing material list.
				if( lodMat.obj )
				{	
					//Create new material list.
					Material[] materialsOnQuality = new Material[lodMat.materialMediumRes.Length];
	
					//Copying material's pointers.
					for( int a = 0; a < lodMat.materialMediumRes.Length; a++ )
					{
						switch( quality )
						{
							case Quality.LOW_RES:
								materialsOnQuality[a] = lodMat.materialLowRes[a]; break;
							case Quality.MEDIUM_RES:
								materialsOnQuality[a] = lodMat.materialMediumRes[a]; break;
							case Quality.HIGH_RES:
								materialsOnQuality[a] = lodMat.materialHighRes[a]; break;
						}
					}
					
					//Replacing on mesh.
					MeshRenderer renderer = lodMat.obj.GetComponent<MeshRenderer>();
					if( renderer )
						renderer.materials = materialsOnQuality;
					SkinnedMeshRenderer skinRenderer = lodMat.obj.GetComponent<SkinnedMeshRenderer>();
					if( skinRenderer )
						skinRenderer.materials = materialsOnQuality;
				}
			}
		}
	}
	/// <summary>
	/// No null checks here: tex and each entry's mat must be set.
	/// </summary>
	public void ProcessTexture( LODTexture[] tex )
	{
		//Replacing texture.
		for( int a = 0; a < tex.Length; a++ )
		{
			switch( quality )
			{
				case Quality.LOW_RES:
					tex[a].mat.mainTexture = tex[a].textureLowRes; break;
				case Quality.MEDIUM_RES:
					tex[a].mat.mainTexture = tex[a].textureMediumRes; break;
				case Quality.HIGH_RES:
					tex[a].mat.mainTexture = tex[a].textureHighRes; break;
			}
		}
	}
	public void ProcessParticleMesh( LODParticleMesh[] particleMesh )
	{
		//Replacing particle mesh (if missing mesh then will crash).
		if( particleMesh != null )
		{
			for( int a = 0; a < particleMesh.Length; a++ )
			{
				ParticleSystemRenderer renderer = particleMesh[a].particle.GetComponent<ParticleSystemRenderer>();
				if( renderer )
				{
					//Checking existence first.
					if( renderer.mesh != null )
					{
						// The renderer's mesh is copied first, so the UV change affects only this
						// renderer's copy.
						Mesh newMesh = (Mesh)GameObject.Instantiate(renderer.mesh);
						Vector2[] uvs = new Vector2[newMesh.uv.Length];
						int uvLength = uvs.Length;
						for( int j = 0; j < uvLength; j++ )
						{
							uvs[j] = newMesh.uv[j];
							// Maps each UV into a sub-rectangle as u·UVWidth + UVX: with UVWidth
							// 0.25 and UVX 0.5, u 0 becomes 0.5 and u 1 becomes 0.75; v uses
							// UVHeight and UVY the same way.
							uvs[j].x = uvs[j].x * particleMesh[a].UVWidth + particleMesh[a].UVX;
							uvs[j].y = uvs[j].y * particleMesh[a].UVHeight + particleMesh[a].UVY;
						}
						newMesh.uv = uvs;
						renderer.mesh = newMesh;
					}
				}
			}
		}
	}

	//Functions to switch between optimized and full textures if needed.
	public void SwitchToOptimizedOrFullTextures( GameObject go, string folder )
	{
		// Only LOW_RES acts: while loading into gameplay it loads low-res textures, otherwise it
		// restores full ones.
		if( quality == Quality.LOW_RES )
		{
			if( SingletonClass<GameSettings>.Instance.LoadingToGameplay )
				SwitchToOptimizedTextures( go, folder );
			else
				SwitchToFullTextures( go, folder );
		}
	}
	public void SwitchToOptimizedTextures( GameObject go, string folder )
	{
		// Passes the current tier, so only LOW_RES uses the LowRes path; any other tier loads the
		// same path as SwitchToFullTextures.
		SwitchTextures( go, quality, folder );
	}
	public void SwitchToFullTextures( GameObject go, string folder )
	{
		SwitchTextures( go, Quality.HIGH_RES, folder );
	}
	private void SwitchTextures( GameObject go, Quality switchQuality, string folder )
	{
		if( go != null )
		{
			// Edits sharedMaterials, so a swapped texture reaches every renderer using those
			// materials; inactive children are not searched.
			MeshRenderer[] renderers = go.GetComponentsInChildren<MeshRenderer>();
			for( int a = 0; a < renderers.Length; a++ )
				for( int b = 0; b < renderers[a].sharedMaterials.Length; b++ )
					SwitchTexture( renderers[a].sharedMaterials[b], switchQuality, folder );
			SkinnedMeshRenderer[] skinRenderers = go.GetComponentsInChildren<SkinnedMeshRenderer>();
			for( int a = 0; a < skinRenderers.Length; a++ )
				for( int b = 0; b < skinRenderers[a].sharedMaterials.Length; b++ )
					SwitchTexture( skinRenderers[a].sharedMaterials[b], switchQuality, folder );
		}
	}
	public void SwitchTexture( Material material, Quality switchQuality, string folder )
	{
		//Creating new texture.
		Texture2D texture = null;
		string path = string.Empty;
		// A null folder makes subFolder null, which concatenation treats as empty: folder
		// "Enemies" with texture "Skin" gives "Texture/LowRes/Enemies/Skin", no folder gives
		// "Texture/LowRes/Skin".
		string subFolder = folder != null ? folder + "/" : null;
		// Materials without a main texture are skipped; the path uses the current texture's name,
		// so low and full versions must share names.
		if( material.mainTexture == null )
			return;

		//Path.
		if( switchQuality == Quality.LOW_RES )
		{
			path = "Texture/" + "LowRes/" +  subFolder + material.mainTexture.name;
			texture = SingletonMonoBehavior<Loader>.Instance.LoadObject(path) as Texture2D;
		}
		else
		{
			path = "Texture/" + subFolder + material.mainTexture.name;
			texture = SingletonMonoBehavior<Loader>.Instance.LoadObject(path) as Texture2D;
		}
		
		//Replaces.
		if( texture != null )
		{
			material.mainTexture = texture;
			switchedTexture = true;
		}
	}

	//Unloads all unused assets.
	public IEnumerator UnloadUnusedAssets( bool onlyOnSwitched )
	{
		// Runs when a texture was swapped since the last unload, or always when onlyOnSwitched is
		// false; as a coroutine it yields each frame until Unity finishes, then clears the flag.
		if( switchedTexture || !onlyOnSwitched )
		{
			System.GC.Collect();
			AsyncOperation unloadOp = Resources.UnloadUnusedAssets();
			while( !unloadOp.isDone )
				yield return null;
			switchedTexture = false;
		}
	}

	//Internal processes.
	private void DestroyObject( GameObject go )
	{
		// Unity's bool check also skips destroyed objects; true allows destroying assets, not only
		// scene instances.
		if( go )
			Object.DestroyImmediate( go, true );
	}
}
