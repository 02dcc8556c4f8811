using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Puts short texts on the HUD over spots of the battlefield, such as the XP won over a killed
/// enemy. Each text is a TextPopout from labelPrefab that rises and fades out; finished ones are
/// used again.
/// </summary>
[AddComponentMenu("Scripts/HUD/HoverInfoManager")]
public class HoverInfoManager : SingletonMonoBehavior<HoverInfoManager>
{
	/// <summary>
	/// A label with a TextPopout on its root.
	/// </summary>
	public GameObject labelPrefab;

	private List<TextPopout> labels = new List<TextPopout>();

	/// <summary>
	/// Shows text at a spot: a point of the world, seen through the gameplay camera, when
	/// worldPosition is set, otherwise a HUD position.
	/// </summary>
	public void SpawnLabelAt(Vector3 position, string text, bool worldPosition)
	{
		if (worldPosition)
		{
			GameplayCamera camera = SingletonMonoBehavior<GameplayManager>.Instance.MainCamera;
			if (camera == null || camera.CameraComponent == null)
			{
				return;
			}
			// Viewport to pixels, with the screen centre as the HUD's origin.
			Vector3 viewport = camera.CameraComponent.WorldToViewportPoint(position);
			position = new Vector3((viewport.x - 0.5f) * PixelPerfectCamera.width, (viewport.y - 0.5f) * PixelPerfectCamera.height, 0.0f);
		}

		TextPopout label = GetFreeLabel();
		// The popout moves its label from its parent's origin, so the parent marks the spot.
		label.transform.parent.position = position;
		label.text = text;
		label.Init();
	}

	private TextPopout GetFreeLabel()
	{
		foreach (TextPopout label in labels)
		{
			if (!label.gameObject.active)
			{
				return label;
			}
		}

		GameObject spot = new GameObject("HoverLabel");
		spot.layer = gameObject.layer;
		spot.transform.parent = transform;
		spot.transform.localScale = Vector3.one;
		GameObject go = (GameObject)Instantiate(labelPrefab);
		go.transform.parent = spot.transform;
		go.transform.localScale = labelPrefab.transform.localScale;
		TextPopout popout = go.GetComponent<TextPopout>();
		labels.Add(popout);
		return popout;
	}
}
