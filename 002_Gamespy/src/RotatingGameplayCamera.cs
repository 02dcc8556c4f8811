using UnityEngine;

[AddComponentMenu("Scripts/Camera/RotatingGameplayCamera")]
public class RotatingGameplayCamera : StandardGameplayCamera
{
	public AnimationCurve rotationSensitivity;
	/// <summary>
	/// If speed rises by more than this in one frame, the position blend restarts from 0.
	/// </summary>
	public float speedBoundaryForPositionInterp;
	
	protected float rotationInterp;
	protected float lastAngle;
	protected float lastDelta;
	protected float lastSpeed;
	
	protected Vector3 targetPositionPrev;
	
	#region Properties
	
	public override GameObject LookAtTarget 
	{
		get
		{
			return targetObject;
		}
		
		set
		{
			targetObject = value;
			
			if(targetObject != null)
			{
				// Resetting the previous position stops a target switch from looking like a jump
				// in speed.
				targetPositionPrev = targetObject.transform.position;
			}
		}
	}
	
	public virtual Vector3 LookDirection
	{
		get
		{
			return targetObject != null ? targetObject.transform.forward : initialForward;
		}
	}
	
	#endregion
	#region Overrides
	
	public override void Initialize()
	{
		if(!initialized)
		{
			if(camera == null)
			{
				GameDebug.LogWarning("no camera attached to " + name);
			}
			
			//Cache roll rotation
			rollRotation = Quaternion.AngleAxis(roll, Vector3.right);
			pitchRotation = Quaternion.identity;

			distanceCurrent = distance;
			distanceInterp = 1.0f;
			initialDistance = distance;

			initialCullingFarScale = cullingFarScale;
			initialCullingFOVScale = cullingFOVScale;

			initialProjectorSize = projector != null ? projector.ProjectorSize : 0.0f;

			//Default 
			snapToTarget = true;
			
			initialized = true;
		}
	}
	
	public override void UpdateLookAtPosition()
	{
		if(targetObject != null)
		{
			//Get target movement direction
			Vector3 movement = targetObject.transform.position - targetPositionPrev;
			movement.y = 0;
			
			// Horizontal speed in units per second; a zero frame time gives 0 instead of dividing
			// by zero.
			float speed = movement.magnitude * (timeDelta > 0.0f ? 1.0f / timeDelta : 0.0f);
			
			//If the speed of the object changed quickly, set the position interpolation to 0 to modulate it from a "check" standpoint
			if((speed - lastSpeed) > speedBoundaryForPositionInterp)
			{
				positionInterp = 0.0f;
			}
			
			lastSpeed = speed;
			
			UpdateDistanceInterp();

			//Get angle between world forward vector and look direction
			Vector3 lookDir = LookDirection;
			
			//flatten to 2d
			lookDir.y = 0.0f;
			float angle = Vector3.Angle(Vector3.forward, lookDir);
			
			if(lookDir.x < 0)
			{
				// Vector3.Angle gives 0 to 180, so this maps the left side to 180 to 360 for a
				// full heading.
				angle = 360.0f - angle;
			}
			
			//Check difference in angle to see how rapidly it's changing. Target has to face closely to its forward direction for this to occur. 
			float deltaAngle = Mathf.Abs(Mathf.DeltaAngle(pitch, angle));

			if(!snapToTarget)
			{
				//Have to rotate towards the target angle.
				pitch = Mathf.MoveTowardsAngle(pitch, deltaAngle > 170 ? lastAngle : angle, rotationSensitivity.Evaluate(deltaAngle));
			}
			else
			{
				pitch = angle;
			}
			
			pitchRotation = Quaternion.AngleAxis(pitch, Vector3.up);
			
			//Keep track of angle and angle delta as we move around the character to determine if the camera should be using it
			if(deltaAngle <= 170.0f || lastDelta < 10.0f)
			{
				lastAngle = angle;
				lastDelta = deltaAngle;
			}
						
			//Set position with the data from this 
			UpdatePosition();

			//Update the fovCurrent and distanceCurrent interp values
			UpdatePositionInterp();

			// Stored after the update so the next frame measures this frame's movement.
			targetPositionPrev = targetObject.transform.position;
		}
		
		CachedFrustumPlanes();
	}
	
	#endregion
}
