/*
 * Requests a text asset from the Loader singleton on Awake; the callback turns its text into
 * objects through AssetOverrides.ProcessSceneData and, when startDisabled is set, deactivates the
 * first object and its entire hierarchy.
 */
using UnityEngine;

public class CreateAssetFromText : MonoBehaviour
{
	public Loader.BundleDetails bundleDetails;
	public bool startDisabled;

	private void Awake()
	{
		SingletonMonoBehavior<Loader>.Instance.LoadText(bundleDetails, new Loader.DownloadTextCompleteDelegate(LoadComplete));
	}

	private void LoadComplete(TextAsset loadedText, object assetInfo)
	{
		if (loadedText == null || string.IsNullOrEmpty(loadedText.text))
		{
			return;
		}

		string sceneText = new string(loadedText.text.ToCharArray());
		GameObject[] createdObjects = AssetOverrides.ProcessSceneData(sceneText);
		if (createdObjects != null && createdObjects.Length > 0 && startDisabled)
		{
			Disable(createdObjects[0]);
		}
	}

	private void Disable(GameObject go)
	{
		if (go == null)
		{
			return;
		}

		// Depth-first: every descendant is deactivated before its parent.
		for (int i = 0; i < go.transform.childCount; i++)
		{
			Transform child = go.transform.GetChild(i);
			Disable(child.gameObject);
		}
		go.active = false;
	}
}
