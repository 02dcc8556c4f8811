/*
 * Pushes its object as a camera target with the given type while enabled and removes it when
 * disabled, so the camera reverts to the previous target; both need a live manager with a main
 * camera.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Camera/GameplayCameraTarget")]
public class GameplayCameraTarget : MonoBehaviour
{
	public GameplayCameraManager.GameplayCameraType cameraType;
	public bool snapToTarget;
	
	private void OnEnable()
	{
		if(SingletonMonoBehavior<GameplayCameraManager>.Instance != null && 
		   SingletonMonoBehavior<GameplayCameraManager>.Instance.MainCamera != null)
		{
			SingletonMonoBehavior<GameplayCameraManager>.Instance.PushCameraTarget(this.gameObject, cameraType, snapToTarget);
		}
	}
	
	private void OnDisable()
	{
		if(SingletonMonoBehavior<GameplayCameraManager>.InstanceExists && 
		   SingletonMonoBehavior<GameplayCameraManager>.Instance.MainCamera != null)
		{
			SingletonMonoBehavior<GameplayCameraManager>.Instance.RemoveCameraTarget(this.gameObject, snapToTarget);
		}
	}
}
