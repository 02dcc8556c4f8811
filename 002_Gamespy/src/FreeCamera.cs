/*
 * Runs a free-flying camera on its own object. Each frame it turns mouse movement (Windows and the
 * macOS editor) or the first touch (iPhone and Android) into yaw and pitch held in headingAngle.
 * It writes them to the local Euler angles and moves along the transform's forward or right axis.
 * Turn and move amounts are scaled by Time.deltaTime, so the speed fields are per second.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Camera/FreeCamera")]
public class FreeCamera : MonoBehaviour 
{
	public bool colliderRayCastTesting = false;

	/// <summary>
	/// x holds yaw and y holds pitch, in degrees; they are written back as Euler (y, x, 0), so roll
	/// is always zero.
	/// </summary>
	protected Vector2 headingAngle;
	/// <summary>
	/// Last touch position in screen pixels, used to turn the current touch into a per-frame
	/// offset.
	/// </summary>
	protected Vector2 inputPosition;

	public float movementSpeed = 5.0f;
	public float angluarSpeed = 360.0f;

	private void Start () 
	{
	}
	
	private void Update () 
	{
		// Time-based multipliers.
		float moveSpeed = movementSpeed * Time.deltaTime;
		// Caps how far each heading angle may turn in one frame: at 360 degrees per second and 60
		// fps, at most 6 degrees.
		float rotateSpeed = angluarSpeed * Time.deltaTime;

		// Editor controls.
		Vector3 translation = Vector3.zero;

		// Movement controls.
		if (Application.platform == RuntimePlatform.WindowsPlayer || 
		    Application.platform == RuntimePlatform.WindowsEditor ||
		    Application.platform == RuntimePlatform.OSXEditor)
		{
			// Calculate mouse delta.
			translation.x = Input.GetAxis("Mouse X") * 10.0f;
			translation.y = Input.GetAxis("Mouse Y") * 10.0f;

			// Update.
			headingAngle.x = Mathf.MoveTowardsAngle(headingAngle.x, headingAngle.x + translation.x, rotateSpeed);
			// A delta larger than rotateSpeed is cut to rotateSpeed for that frame. Mouse Y is
			// subtracted because a positive Euler x angle tilts the view down.
			headingAngle.y = Mathf.MoveTowardsAngle(headingAngle.y, headingAngle.y - translation.y, rotateSpeed);

			// Write to transform.
			transform.localEulerAngles = new Vector3(headingAngle.y, headingAngle.x, 0);
				
			if(Input.GetKey(KeyCode.W) || Input.GetMouseButton(0))
			{
				transform.position += (transform.forward * moveSpeed);
			}

			if(Input.GetKey(KeyCode.S) || Input.GetMouseButton(1))
			{
				transform.position -= (transform.forward * moveSpeed);
			}
			
			if(Input.GetKey(KeyCode.A))
			{
				transform.position -= (transform.right * moveSpeed);
			}
			
			if(Input.GetKey(KeyCode.D))
			{
				transform.position += (transform.right * moveSpeed);
			}
			
			if(colliderRayCastTesting)
			{
				Ray testRay = new Ray(transform.position, transform.forward);
				GameObject hitObject = null;
				Vector3 nullVect = Vector3.zero;
				SingletonClass<SimpleColliderManager>.Instance.RayCastAgainstColliders(testRay, 1.0f, false, int.MaxValue, ref hitObject, ref nullVect);
			}
		}
		// Iphone Controls
		else if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
		{
			// Touch input processing.
			if(Input.touchCount > 0)
			{
				// Get first input vector.
				Touch touchInfo = Input.GetTouch(0);
				
				// Translate vector into an offset.
				translation = touchInfo.position - inputPosition;
				
				// Assign new position.
				inputPosition = touchInfo.position;
				
				// Update.
				headingAngle.x = Mathf.MoveTowardsAngle(headingAngle.x, headingAngle.x + translation.x, rotateSpeed);
				// When a touch begins, inputPosition still holds an earlier touch (zero at start),
				// so the offset can be large, but the turn stays capped at rotateSpeed.
				headingAngle.y = Mathf.MoveTowardsAngle(headingAngle.y, headingAngle.y - translation.y, rotateSpeed);
				
				// Write to transform.
				transform.localEulerAngles = new Vector3(headingAngle.y, headingAngle.x, 0);
			}
			
			// Three or more fingers move backward and exactly two move forward, while the first
			// touch still steers.
			if(Input.touchCount > 2)
			{
				transform.position -= (transform.forward * moveSpeed);
			}
			else if(Input.touchCount > 1)
			{
				transform.position += (transform.forward * moveSpeed);
			}
		}
	}
	
	private void OnDrawGizmos()
	{
		if(colliderRayCastTesting)
		{
			Ray testRay = new Ray(transform.position, transform.forward);
			
			Gizmos.color = Color.green;
			
			// DrawRay draws the ray's unit direction, so the green line matches the 1-unit ray
			// cast in Update.
			Gizmos.DrawRay(testRay);
		}
	}
}
