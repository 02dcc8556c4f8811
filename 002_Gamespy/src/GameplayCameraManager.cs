/*
 * Holds one gameplay camera per camera type and shows only the camera of the active type. Objects
 * push themselves with a camera type. The newest entry in the target list decides which camera is
 * active and which object it is handed. Removing the newest entry falls back to the one below it.
 * Awake builds the camera array and the list, so pushes before it are ignored and MainCamera
 * returns null.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Scripts/Camera/GameplayCameraManager")]
public class GameplayCameraManager : SingletonMonoBehavior<GameplayCameraManager>
{
	public class CameraTarget
	{
		public GameplayCameraType type;
		public GameObject target;

		public CameraTarget(GameObject targetObject, GameplayCameraType cameraType)
		{
			target = targetObject;
			type = cameraType;
		}
	}

	/// <summary>
	/// The camera array is sized by Invalid, so each type's numeric value is its slot index; new
	/// types must go before Invalid.
	/// </summary>
	public enum GameplayCameraType
	{
		Standard,
		Rotating,
		FocalPoint,
		
		//have to use this if don't know what you're looking for
		Invalid
	}

	public StandardGameplayCamera standard;
	public RotatingGameplayCamera rotating;
	public FocalPointGameplayCamera focalPoint;

	protected GameplayCamera[] cameras;
	/// <summary>
	/// Starts as Standard, the first enum value, until a target switches it.
	/// </summary>
	protected GameplayCameraType activeCamera;

	protected List<CameraTarget> targetList;
	
	#region Properties
	
	public GameplayCamera MainCamera
	{
		get
		{
			return activeCamera < GameplayCameraType.Invalid && cameras != null ? cameras[(int)activeCamera] : null;
		}
	}
	
	public GameplayCameraType MainCameraType
	{
		get
		{
			return activeCamera;
		}
	}
	
	public GameObject MainCameraTarget
	{
		get
		{
			return MainCamera != null ? MainCamera.LookAtTarget : null;
		}
	}
	
	#endregion
	#region Unity Functions
	
	private void Awake()
	{
		cameras = new GameplayCamera[(int)GameplayCameraType.Invalid];
		cameras[(int)GameplayCameraType.Standard] = standard;
		cameras[(int)GameplayCameraType.Rotating] = rotating;
		cameras[(int)GameplayCameraType.FocalPoint] = focalPoint;

		//set missing cameras to existing just in case
		for(int i = 0; i < (int)GameplayCameraType.Invalid; ++i)
		{
			// Empty slots borrow the first assigned camera. For example, with only rotating set,
			// the Standard and FocalPoint slots also hold it. With no camera assigned, the loop
			// stops at the first slot.
			if(cameras[i] == null)
			{
				for(int j = 0; j < (int)GameplayCameraType.Invalid; ++j)
				{
					if(cameras[j] != null)
					{
						cameras[i] = cameras[j];
						break;
					}
				}
				
				//no cameras on this singleton
				if(cameras[i] == null)
				{
					break;
				}
			}

			if(cameras[i] != null)
			{
				cameras[i].Initialize();

				if(i != (int)activeCamera && cameras[i] != cameras[(int)activeCamera])
				{
					// A shared camera that also fills the active slot stays visible.
					cameras[i].gameObject.SetActive(false);
				}
			}
		}


		//Stack of camera targets that have been pushed to this manager.
		targetList = new List<CameraTarget>();
	}
	
	#endregion
	#region External
	
	//Used by initialization scripts to add bounds volumes for camera constraint.
	public void AddCameraBoundsVolume(Bounds bounds, Vector2 baseScale, GameplayCameraType cameraType)
	{
		if(cameras[(int)cameraType] != null)
		{
			cameras[(int)cameraType].AddCameraBoundsVolume(bounds, baseScale);
		}
	}

	private void SetCameraType(GameplayCameraType cameraType, GameObject newTarget, bool snapToTarget)
	{
		//Set next cameras defaults
		if(cameraType < GameplayCameraType.Invalid)
		{
			GameplayCamera newCamera = cameras[(int)cameraType];
			if(newCamera != null)
			{
				newCamera.SnapToTarget = snapToTarget;
				newCamera.gameObject.SetActive(true);
				// OnCameraChange receives the previous camera because activeCamera is only updated
				// afterwards.
				newCamera.OnCameraChange(cameras[(int)activeCamera], newTarget, false);

				// The old camera is hidden only when it is a different object; a camera shared by
				// both slots stays on.
				if(cameraType != activeCamera && cameras[(int)activeCamera] != newCamera)
				{
					cameras[(int)activeCamera].gameObject.SetActive(false);
				}
				
				activeCamera = cameraType;
			}
		}
	}

	private void SetActiveCameraTarget(GameObject target)
	{
		if(MainCamera != null)
		{
			MainCamera.LookAtTarget = target;
		}
	}

	public void PushCameraTarget(GameObject newTarget, GameplayCameraType cameraType, bool snapToTarget)
	{
		// Entries are never merged: pushing the same object twice adds two entries.
		if(targetList != null && newTarget != null && cameraType != GameplayCameraType.Invalid)
		{
			CameraTarget camTarget = new CameraTarget(newTarget, cameraType);
			
			//Add camera target to list
			targetList.Add(camTarget);
			
			SetCameraType(cameraType, newTarget, snapToTarget);
		}
	}

	public void RemoveCameraTarget(GameObject targetToRemove, bool snapToTarget)
	{
		if(targetList != null && targetToRemove != null)
		{
			//Retrieve the current target type
			CameraTarget curTarget = targetList.Count > 0 ? targetList[targetList.Count - 1] : null;

			//Find targetToRemove in the list
			for(int i = 0; i < targetList.Count; ++i)
			{
				if(targetList[i].target == targetToRemove)
				{
					targetList.Remove(targetList[i]);
					// Every entry for the object is removed; stepping back rechecks the index that
					// the next entry has shifted into.
					i--;
				}
			}

			CameraTarget newTarget = targetList.Count > 0 ? targetList[targetList.Count - 1] : null;

			//if the target changed, set the new cameras type
			if(newTarget != curTarget && newTarget != null)
			{
				// The camera changes only when the top entry changed. Removing a buried entry
				// leaves the camera alone, and emptying the list keeps the last camera and target.
				SetCameraType(newTarget.type, newTarget != null ? newTarget.target : null, snapToTarget);
			}
		}
	}
	
	public void ShakeCamera(float intensity, float duration, bool easyInAndOut)
	{
		if(MainCamera != null)
		{
			MainCamera.ShakeCamera(intensity, duration, easyInAndOut);
		}
	}
	#endregion
}
