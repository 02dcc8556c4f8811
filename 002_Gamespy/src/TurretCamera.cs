/*
 * Moves the camera between an idle and a firing anchor while a turret is used. OnTurretEnter snaps
 * to the idle anchor and FOV, StartShooting and StopShooting swap the desired anchor and FOV, and
 * LateUpdate moves toward them at fixed speeds. Once OnTurretExit clears camLocation the camera
 * stops moving, but frustum planes are still recomputed every frame. Both anchors must be set
 * before they are used.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Camera/TurretCamera")]
public class TurretCamera : GameplayCamera
{
	private float camDesiredFOV = 0;
	private Transform camLocation;
	private Transform camDesiredLocation;
	private Transform camLocationIdle;
	private Transform camLocationFiring;
	
	public float zoomSpeed = 1;
	public float rotSpeed = 90;
	public float fovSpeed = 300;
	public float idleFOV = 130;
	public float shootingFOV = 60;

	public override Camera CameraComponent
	{
		get { return camera; }
	}

	public override Quaternion RollRotation
	{
		get { return Quaternion.identity; }
	}

	public override Quaternion PitchRotation
	{
		get { return Quaternion.identity; }
	}

	public override Vector3 LookAtVector
	{
		get { return Vector3.zero; }
	}

	public override Vector3 Position
	{
		get { return Vector3.zero; }
	}

	public override Plane[] FrustumPlanes
	{
		get { return frustumPlanes; }
	}

	public Transform CamLocationIdle
	{
		get { return camLocationIdle; }
		set { camLocationIdle = value; }
	}

	public Transform CamLocationFiring
	{
		get { return camLocationFiring; }
		set { camLocationFiring = value; }
	}

	void LateUpdate()
	{
		if (camLocation != null)
		{
			float distToDesiredLocation = zoomSpeed * Time.deltaTime;
			float rotAmount = rotSpeed * Time.deltaTime;

			Vector3 currEuler = camLocation.eulerAngles;
			Vector3 desEuler = camDesiredLocation.eulerAngles;
			// Only the x angle eases, at rotSpeed degrees per second; y and z come from the anchor
			// at once. Example: 90 with a 0.02 frame allows 1.8 degrees.
			desEuler.x = Mathf.MoveTowardsAngle(currEuler.x, desEuler.x, rotAmount);
			camLocation.eulerAngles = desEuler;

			camLocation.position = Vector3.MoveTowards(camLocation.position, camDesiredLocation.position, distToDesiredLocation);

			Vector3 iposition = camLocation.position;
			// The rotation is applied to a zero vector, so iposition stays equal to
			// camLocation.position.
			Vector3 irpos = camLocation.rotation * (iposition - camLocation.position);
			iposition.x = camLocation.position.x - irpos.x;
			iposition.z = camLocation.position.z - irpos.z;

			transform.eulerAngles = camLocation.eulerAngles;
			transform.position = iposition;

			float distToDesiredFOV = fovSpeed * Time.deltaTime;
			// Example: at 300 per second, moving from 130 to 60 takes about 0.23 seconds.
			camera.fov = Mathf.MoveTowards(camera.fov, camDesiredFOV, distToDesiredFOV);
		}
		frustumPlanes = GeometryUtility.CalculateFrustumPlanes(camera);
	}

	public override void Initialize()
	{
	}

	public void OnTurretEnter()
	{
		camDesiredLocation = camLocationIdle;
		// camLocation is this camera's own transform, so LateUpdate moves the camera itself toward
		// the anchor.
		camLocation = transform;

		camLocation.position = camDesiredLocation.position;
		camLocation.rotation = camDesiredLocation.rotation;

		camera.fov = idleFOV;
		camDesiredFOV = idleFOV;
	}

	public void OnTurretExit()
	{
		camLocation = null;
	}

	public void StartShooting()
	{
		camDesiredLocation = camLocationFiring;
		camDesiredFOV = shootingFOV;
	}

	public void StopShooting()
	{
		camDesiredLocation = camLocationIdle;
		camDesiredFOV = idleFOV;
	}
}
