using UnityEngine;

/// <summary>
/// A sprite whose atlas comes from an asset bundle through the Loader, for item icons that are
/// downloaded rather than built into the game's atlases. The bundle's asset is an atlas prefab
/// (a UIAtlas) holding a sprite named like the asset. The load may finish frames later; until
/// then the sprite shows nothing. The size is left as it is.
/// </summary>
[AddComponentMenu("Scripts/UI/UIAssetBundleSprite")]
public class UIAssetBundleSprite : UISprite
{
	private Loader.BundleDetails bundleDetails = null;
	private GameObject loadedAtlas = null;

	/// <summary>
	/// Shows the icon of the details (a copy is kept). The same details as the ones shown or
	/// loading change nothing; invalid ones clear the sprite.
	/// </summary>
	public void SetBundleDetails(Loader.BundleDetails details)
	{
		if (details == null || !details.IsValid())
		{
			Clear();
			return;
		}
		if (bundleDetails != null && bundleDetails.Equals(details))
			return;

		Clear();
		bundleDetails = new Loader.BundleDetails();
		bundleDetails.Assign(details);
		// Icons recur across lists, so the loader keeps the atlas prefab cached.
		Loader.Instance.LoadObject(bundleDetails, OnAtlasLoaded, true, bundleDetails);
	}

	/// <summary>
	/// Shows nothing: cancels a load still pending, drops the atlas and destroys the loaded copy.
	/// </summary>
	public void Clear()
	{
		if (bundleDetails != null)
			Loader.Instance.Cancel(OnAtlasLoaded);
		bundleDetails = null;
		atlas = null;
		spriteName = "";
		if (loadedAtlas != null)
		{
			Loader.Instance.DestroyObject(loadedAtlas);
			loadedAtlas = null;
		}
	}

	private void OnAtlasLoaded(GameObject instance, object assetInfo)
	{
		// The caller owns the instance. One this sprite no longer waits for (cleared, replaced by
		// other details, or the sprite destroyed) is thrown away, as is one with no atlas.
		UIAtlas loaded = instance != null ? instance.GetComponent<UIAtlas>() : null;
		if (this == null || !ReferenceEquals(assetInfo, bundleDetails) || loaded == null)
		{
			if (instance != null)
				Destroy(instance);
			return;
		}

		// Kept under the sprite so it goes when the sprite goes.
		instance.transform.parent = transform;
		loadedAtlas = instance;
		atlas = loaded;
		spriteName = bundleDetails.assetName;
	}
}
