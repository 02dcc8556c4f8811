using UnityEngine;

[AddComponentMenu("Scripts/Camera/FocalPointGameplayCamera")]
//Camera that looks at focal point instead of forward direction and moves based on speed of target to help camera look ahead
public class FocalPointGameplayCamera : RotatingGameplayCamera
{
	public TargetingBehaviorInterface focalPointTargetingInterface;
	
	//Focal point is the direction of the camera. Attach to a gameobject that's forward direction is what the camera will keep in view when it rotates
	public GameObject focalPoint;
	
	private Entity focalPointEntity;

	public override Vector3 LookDirection
	{
		get 
		{ 
			//Have to subtract position here
			if(focalPointEntity != null)
			{
				// An Entity on the focal object is aimed at its Center instead of its transform
				// position.
				return focalPointEntity.Center - transform.position; 
			}
			
			if(focalPoint != null)
			{
				return focalPoint.transform.position - transform.position; 
			}
			
			// With no focal point, the camera falls back to the target's forward direction.
			return base.LookDirection; 
		}
	}

	public override void Initialize()
	{
		if(!initialized)
		{
			base.Initialize();
			
			GameObject focalObject = focalPoint;

			if(focalPointTargetingInterface != null)
			{
				// Keeps the focal point following the targeting interface, and it overrides the
				// inspector-assigned focal point.
				focalPointTargetingInterface.TargetChangedEvent += OnFocalPointChanged;
				focalObject = focalPointTargetingInterface.GetTargetObject();
			}
			
			OnFocalPointChanged(focalObject);
		}
	}

	private void OnFocalPointChanged(GameObject newTarget)
	{
		focalPoint = newTarget;
		// Destroyed Unity objects compare equal to null, so a destroyed target clears the Entity
		// too.
		focalPointEntity = focalPoint != null ? newTarget.GetComponent<Entity>() : null;
	}
}
