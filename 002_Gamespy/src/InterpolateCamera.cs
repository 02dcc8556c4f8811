/*
 * Blends a temporary camera from one camera's position, rotation, field of view and clip planes to
 * another's, then hands the view to the end camera. Awake captures both cameras' values, creates
 * the temporary camera and silences the originals. Update waits out the delay, advances time,
 * eases the fraction and lerps every value. At the end it re-enables the end camera and
 * deactivates this object.
 */
using UnityEngine;

public class InterpolateCamera : MonoBehaviour 
{	
	public enum TransitionType
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut
	}
	
	public TransitionType transitionType = TransitionType.EaseInOut;

	public Camera startCamera;
	public Camera endCamera;
	/// <summary>
	/// Seconds for the blend; zero or less jumps straight to the end camera on the first Update
	/// after the delay.
	/// </summary>
	public float duration;
	public float startDelay;
	
	private GameObject transitionCameraObject;
	private Camera transitionCamera;
	
	private Vector3 initialPosition;
	private Vector3 finalPosition;
	
	private Quaternion initialRotation;
	private Quaternion finalRotation;
	
	private float initialFOV;
	private float finalFOV;

	private float initialNearClipPlane;
	private float finalNearClipPlane;
	
	private float initialFarClipPlane;
	private float finalFarClipPlane;
	
	private float time;

	private void Start () 
	{
	}

	private void Awake()
	{
		if(!startCamera)
		{
			// An unset camera falls back to the gameplay manager's main camera, so with both unset
			// the blend runs from that camera to itself.
			startCamera = SingletonMonoBehavior<GameplayManager>.Instance.MainCamera.CameraComponent;
		}
		if(!startCamera)
		{
			GameDebug.LogWarning("No camera to interpolate");
			return;
		}
		
		if(!endCamera)
		{
			endCamera = SingletonMonoBehavior<GameplayManager>.Instance.MainCamera.CameraComponent;
		}
		if(!endCamera)
		{
			GameDebug.LogWarning("No camera to interpolate to");
			return;
		}
		
		initialPosition = startCamera.transform.position;
		finalPosition = endCamera.transform.position;
		
		initialRotation = startCamera.transform.rotation;
		finalRotation = endCamera.transform.rotation;
	
		initialFOV = startCamera.fieldOfView;
		finalFOV = endCamera.fieldOfView;

		initialNearClipPlane = startCamera.nearClipPlane;
		finalNearClipPlane = endCamera.nearClipPlane;
		
		initialFarClipPlane = startCamera.farClipPlane;
		finalFarClipPlane = endCamera.farClipPlane;
	
		transitionCameraObject = new GameObject();
		transitionCamera = transitionCameraObject.AddComponent<Camera>();
		transitionCamera.transform.position = initialPosition;
		transitionCamera.transform.rotation = initialRotation;
		transitionCamera.fieldOfView = initialFOV;
		transitionCameraObject.AddComponent<AudioListener>();
		
		// Turning off both cameras' GUI layers and audio listeners leaves the temporary camera's
		// listener as the only one of the three in use during the blend.
		SetLayers(startCamera, false);
		SetLayers(endCamera, false);

		startCamera.enabled = false;
		endCamera.enabled = false;

		time = 0;
	}
	
	private void Update ()
	{
		if(!startCamera || !endCamera)
		{
			return;
		}

		if(startDelay > 0.0f)
		{
			startDelay -= Time.deltaTime;
			return;
		}

		float t = 1.0f;
		if(duration > 0.0f || transitionCamera)
		{
			time += Time.deltaTime;
			// For example, duration 2 with 0.5 seconds elapsed gives t = 0.25 before easing.
			t = duration > 0.0f ? time / duration : 1.0f;
			
			if(t > 1.0f)
			{
				t = 1.0f;
				// Zeroing duration, with the temporary camera destroyed below, stops later Updates,
				// so the handover below runs once.
				duration = 0;
			}

			switch(transitionType)
			{
			case TransitionType.EaseIn:
				// At t = 0.5 this gives about 0.29: slow start, fast finish.
				t = 1.0f - Mathf.Cos(t * Mathf.PI / 2.0f);
				break;
				
			case TransitionType.EaseOut:
				// Equals sin(t·π/2); at t = 0.5 it gives about 0.71: fast start, slow finish.
				t = -Mathf.Cos(Mathf.PI/2 + t * Mathf.PI / 2.0f);
				break;
				
			case TransitionType.EaseInOut:
				// At t = 0.25 this gives about 0.15 and at t = 0.5 it gives 0.5: slow at both
				// ends.
				t = (1.0f - Mathf.Cos(t * Mathf.PI)) / 2;
				break;
			}
			
			transitionCamera.transform.position = Vector3.Lerp(initialPosition, finalPosition, t);
			transitionCamera.transform.rotation = Quaternion.Lerp(initialRotation, finalRotation, t);
			transitionCamera.fieldOfView = Mathf.Lerp(initialFOV, finalFOV, t);
			
			transitionCamera.nearClipPlane = Mathf.Lerp(initialNearClipPlane, finalNearClipPlane, t);
			transitionCamera.farClipPlane = Mathf.Lerp(initialFarClipPlane, finalFarClipPlane, t);
			
			if(t == 1.0f)
			{
				SetLayers(endCamera, true);
				endCamera.enabled = true;

				SetLayers(transitionCamera, false);
				transitionCamera.enabled = false;
				
				// Only the Camera component is destroyed; the SetActive below then stops Update on
				// this object.
				UnityEngine.Object.Destroy(transitionCamera);
				
				gameObject.SetActive(false);
			}
		}
	}
	
	private void SetLayers(Camera camera, bool enabled)
	{
		GUILayer guiLayer = camera.GetComponent<GUILayer>();
		if(guiLayer)
		{
			guiLayer.enabled = enabled;
		}
		
		AudioListener audioListenerComponent = camera.GetComponent<AudioListener>();
		if(audioListenerComponent)
		{
			audioListenerComponent.enabled = enabled;
		}
	}
}
