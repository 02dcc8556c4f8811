/*
 * Passes its LOD texture list to the QualityManager singleton once, on Awake or on request, then
 * removes itself.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Utility/TextureChooser")]
public class TextureChooser : MonoBehaviour {
	public LODTexture[] tex;
	public bool processOnAwake = false;
	
	private void Awake()
	{
		if(processOnAwake)
			ProcessTexture();
	}
	
	public void ProcessTexture()
	{
		SingletonClass<QualityManager>.Instance.ProcessTexture(tex);
		// Passing true also permits destroying the component when it is an asset.
		DestroyImmediate(this,true);
	}
}
