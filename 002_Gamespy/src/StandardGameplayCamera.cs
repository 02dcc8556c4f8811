/*
 * Places a camera at a set distance from a target, turned by fixed roll and pitch rotations, and
 * eases both zoom distance and position. UpdateLookAtPosition counts down the temporary zoom
 * timers and rescales culling and projector size to the distance. With a target, it then eases the
 * distance, computes the raw position and smooths it, in that order, before caching frustum
 * planes. Initialize must run once to capture the baseline that zooms and rescaling return to.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Camera/StandardGameplayCamera")]
public class StandardGameplayCamera : GameplayCamera
{
	public float distance = 0;
	public float roll = 0;
	public float pitch = 0;
	public float lookAtOffset = 1;
	/// <summary>
	/// Time span over which position is smoothed after the direction turns by more than 80 degrees;
	/// also the cap on positionInterp.
	/// </summary>
	public float suddenMotionInterpTime = 1;
	
	protected Quaternion rollRotation;
	protected Quaternion pitchRotation;
	protected Vector3 lookAt;
	protected float positionInterp;
	protected Vector3 targetPosition;
	protected Vector3 movementDirection;
	protected float distanceCurrent = 0;
	protected float distanceInterp;
	/// <summary>
	/// Time a distance change takes; TemporaryZoom sets it to its duration and it returns to 1 when
	/// the speed timer expires.
	/// </summary>
	protected float durationInterp = 1;
	protected bool snapToTarget = false;
	protected float temporaryZoomDistanceTimer;
	protected float temporaryZoomSpeedTimer;
	
	protected float initialDistance;
	protected float initialCullingFarScale;
	protected float initialCullingFOVScale;
	protected float initialProjectorSize;
	
	public override Camera CameraComponent
	{
		get { return camera; }
	}
	
	public override Quaternion RollRotation
	{
		get { return rollRotation; }
	}
	
	public override Quaternion PitchRotation
	{
		get { return pitchRotation; }
	}
	
	public override Vector3 LookAtVector
	{
		get { return lookAt; }
	}
	
	public override Vector3 Position
	{
		get { return targetPosition; }
	}

	public override bool SnapToTarget
	{
		get { return snapToTarget; }
		set
		{
			snapToTarget = value;
			if (snapToTarget)
			{
				// Also sets the base camera's transitionInterp to 1 when enabling.
				transitionInterp = 1;
			}
		}
	}

	public override void Initialize()
	{
		if (!initialized)
		{
			rollRotation = Quaternion.AngleAxis(roll, Vector3.right);
			pitchRotation = Quaternion.AngleAxis(pitch, Vector3.up);
			distanceCurrent = distance;
			distanceInterp = 1;
			initialDistance = distance;
			initialCullingFarScale = cullingFarScale;
			initialCullingFOVScale = cullingFOVScale;
			// With no projector the baseline is 0.
			initialProjectorSize = (projector != null ? projector.ProjectorSize : 0);
			snapToTarget = true;
			
			initialized = true;
		}
	}

	/// <summary>
	/// Restores the baseline distance at once, without easing, but only while a zoom hold is
	/// active; the speed timer and durationInterp are left unchanged.
	/// </summary>
	protected override void OnCameraDisabled()
	{
		if (temporaryZoomDistanceTimer > 0)
		{
			distance = initialDistance;
			distanceCurrent = distance;
			temporaryZoomDistanceTimer = 0;
		}
	}

	/// <summary>
	/// Example: 8.5, 1.5, 7 gives a hold timer of 5.5 and a speed timer of 7. The camera eases to
	/// 8.5 over 1.5, returns to the baseline at 5.5 with the same 1.5 speed, and durationInterp
	/// resets to 1 at 7.
	/// </summary>
	public void TemporaryZoom(float distance, float zoomDuration, float zoomTotalTime)
	{
		temporaryZoomDistanceTimer = zoomTotalTime - zoomDuration;
		temporaryZoomSpeedTimer = zoomTotalTime;
		this.distance = distance;
		durationInterp = zoomDuration;
		distanceInterp = 1;
	}

	public void CancelTemporaryZoom()
	{
		if (temporaryZoomDistanceTimer > 0)
		{
			// Both timers drop by the same amount, so the hold ends on the next update but the
			// return keeps the zoom's easing time. Example: 3 and 4.5 become 0.001 and 1.501.
			float diff = temporaryZoomDistanceTimer - 0.001f;
			temporaryZoomDistanceTimer -= diff;
			temporaryZoomSpeedTimer -= diff;
			distanceInterp = 1;
		}
	}

	public override void UpdateLookAtPosition()
	{
		if (temporaryZoomDistanceTimer > 0)
		{
			temporaryZoomDistanceTimer -= timeDelta;
			if (temporaryZoomDistanceTimer <= 0)
			{
				distance = initialDistance;
				temporaryZoomDistanceTimer = 0;
			}
		}
		if (temporaryZoomSpeedTimer > 0)
		{
			temporaryZoomSpeedTimer -= timeDelta;
			if (temporaryZoomSpeedTimer <= 0)
			{
				durationInterp = 1;
				temporaryZoomSpeedTimer = 0;
			}
		}
		if (distance != distanceCurrent)
		{
			// Uses distanceCurrent from before this frame's easing. Example: baseline 10, current
			// 5 halves far culling, FOV culling and projector size; current 20 doubles far
			// culling, but Min keeps the FOV scale at its baseline.
			float normalizedDistance = (initialDistance != 0) ? distanceCurrent / initialDistance : 1;
			cullingFarScale = initialCullingFarScale * normalizedDistance;
			cullingFOVScale = initialCullingFOVScale * Mathf.Min(1, normalizedDistance);
			if (projector != null)
			{
				projector.ProjectorSize = initialProjectorSize * normalizedDistance;
			}
		}
		if (targetObject != null)
		{
			UpdateDistanceInterp();
			UpdatePosition();
			UpdatePositionInterp();
		}
		CachedFrustumPlanes();
	}

	/// <summary>
	/// Turns a vertical offset of distanceCurrent by roll, then pitch; lookAt is the negated offset
	/// pointing at the target. Example: distance 10 with no rotation places the camera 10 above the
	/// target, with lookAt (0, -10, 0).
	/// </summary>
	protected virtual void UpdatePosition()
	{
		Vector3 rawLookAt = targetObject.transform.position;
		rawLookAt.y += distanceCurrent;
		lookAt = rawLookAt - targetObject.transform.position;
		lookAt = rollRotation * lookAt;
		lookAt = pitchRotation * lookAt;
		rawLookAt = lookAt;
		lookAt = -lookAt;

		rawLookAt.x *= lookAtOffset;
		rawLookAt.z *= lookAtOffset;
		targetPosition = targetObject.transform.position + rawLookAt;
	}
	
	protected virtual void UpdateDistanceInterp()
	{
		// A new target distance restarts easing only after the previous one has finished.
		if (distanceCurrent != distance && distanceInterp == 1)
		{
			distanceInterp = 0;
		}
		if (distanceInterp < 1)
		{
			// Snapping pushes the value past 1 so the distance jumps straight to its target.
			if (snapToTarget)
			{
				distanceInterp = 1;
			}
			distanceInterp += timeDelta / durationInterp;
			if (distanceInterp >= 1)
			{
				distanceInterp = 1;
				distanceCurrent = distance;
			}
			else
			{
				// The start value moves each frame, so each step eases from the last result rather
				// than from the original distance.
				distanceCurrent = Mathf.SmoothStep(distanceCurrent, distance, distanceInterp);
			}
		}
	}
	
	protected virtual void UpdatePositionInterp()
	{
		Vector3 newMovementDirection = (targetPosition - transform.position).normalized;
		// A turn over 80 degrees restarts smoothing. Example: with a span of 1 and a 0.1 frame,
		// the next position lies 10% of the slerp from the current position toward the raw target.
		if (Vector3.Angle(movementDirection, newMovementDirection) > 80)
		{
			positionInterp = 0;
		}
		movementDirection = newMovementDirection;
		// Snapping sets the counter to its cap, so the raw target is used without smoothing.
		if(snapToTarget) positionInterp = suddenMotionInterpTime;
		if (targetPosition == transform.position)
		{
			positionInterp = 0;
		}
		else if (positionInterp != suddenMotionInterpTime)
		{
			positionInterp += timeDelta;
			if (positionInterp > suddenMotionInterpTime)
			{
				positionInterp = suddenMotionInterpTime;
			}
			targetPosition = Vector3.Slerp(transform.position, targetPosition, positionInterp/suddenMotionInterpTime);
		}
	}
}
