/*
 * On its first Update it asks the main camera for a temporary zoom using the inspector values,
 * only if that camera is a StandardGameplayCamera and not a RotatingGameplayCamera. It then
 * deactivates its GameObject in either case, so it fires once per activation.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Camera/TemporaryCameraZoom")]
public class TemporaryCameraZoom : MonoBehaviour
{
	public float cameraZoomDistance = 8.5f;
	public float cameraZoomDuration = 1.5f;
	public float cameraZoomTotalTime = 7;

	void Start()
	{
	}

	void Update()
	{
		GameplayCamera gameplayCamera = SingletonMonoBehavior<GameplayCameraManager>.Instance.MainCamera;
		StandardGameplayCamera standardCamera = gameplayCamera as StandardGameplayCamera;
		RotatingGameplayCamera rotatingGameplayCamera = gameplayCamera as RotatingGameplayCamera;
		if (standardCamera != null && rotatingGameplayCamera == null)
		{
			standardCamera.TemporaryZoom(cameraZoomDistance, cameraZoomDuration, cameraZoomTotalTime);
		}
		gameObject.active = false;
	}
}
