/*
 * Runs the credits scene. Start offsets the text back by half the scroll distance, waits for the
 * loading screen, then starts the looping waypoint animation and the music. Update waits
 * startDelay seconds, enables the spawners and lerps the text over scrollDuration, repeating
 * endlessly. The back key and the pause callbacks drive a pause menu through its
 * ControlStateController and Time.timeScale.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("")]
public class Credits : MonoBehaviour
{
	public PixelPerfectCamera pixelPerfectUICamera;
	public UILabel textObject;
	public Vector3 scrollDistance;
	public float scrollDuration = 30.0f;
	public float startDelay = 2.0f;
	public GameObject wayPointObject;
	public string wayPointAnimName;
	public float wayPointAnimPlaybackSpeed = 1.0f;
	public GameObject spawnerRootObject;
	public AudioClip musicTrack;
	
	public float sfxVolume;
	public GameObject pauseMenuObject;
	private ControlStateController pauseMenuControl;
	private Vector3 textStartPos;
	private Vector3 textFinalPos;
	private bool started = false;
	private float delayTime = 0;
	private float scrollTime = 0;
	
	private void Awake()
	{
		// Spawners are initialised while still active, then kept inactive until the start delay
		// has passed.
		spawnerRootObject.BroadcastMessage("Init", SendMessageOptions.DontRequireReceiver);
		spawnerRootObject.active = false;
		wayPointObject.active = false;
		
		SingletonMonoBehavior<AudioPlayer>.Instance.SFXVolume = sfxVolume;
	}
	
	private IEnumerator Start()
	{
		// The distance grows as world units per pixel drop: 0.5 gives a factor of 1.5, and 1
		// leaves it unchanged.
		float invPixelSize = 1.0f + (1.0f - pixelPerfectUICamera.worldUnitsPerPixel);
		
		Vector3 halfDist = scrollDistance * invPixelSize * 0.5f;
		textStartPos = textObject.transform.position - halfDist;
		textFinalPos = textObject.transform.position + halfDist;
		// Adds the label's scaled height to the end point's z, so taller text travels further.
		textFinalPos.z += textObject.relativeSize.y * textObject.transform.lossyScale.y;
		textObject.transform.position = textStartPos;

		pauseMenuControl = pauseMenuObject.GetComponent<ControlStateController>();
		pauseMenuControl.DismissImmediate();
		
		yield return StartCoroutine(SingletonClass<GameSettings>.Instance.WaitForLoadingScreen());

		wayPointObject.active = true;
		
		Animation wayPointAnim = wayPointObject.GetComponent<Animation>();
		wayPointAnim.Play(wayPointAnimName);
		AnimationState animState = wayPointAnim[wayPointAnimName];
		if (animState != null)
		{
			animState.wrapMode = WrapMode.Loop;
			animState.speed = wayPointAnimPlaybackSpeed;
		}
		
		SingletonMonoBehavior<AudioPlayer>.Instance.PlayMusicClip(musicTrack);
		
		started = true;
	}
	
	private void Update()
	{
		if (GameApp.IsBackKeyPressed())
		{
			// The controller stays enabled while its menu is shown and disables itself in
			// LateUpdate once it reaches Inactive, so enabled works as the shown flag.
			if (pauseMenuControl.enabled)
			{
				pauseMenuControl.Dismiss();
				Time.timeScale = 1;
			}
			else
			{
				pauseMenuControl.BringIn();
			}
		}
		
		if (started)
		{
			if (delayTime < startDelay)
			{
				delayTime += Time.deltaTime;
				if (delayTime >= startDelay)
				{
					spawnerRootObject.active = true;
				}
			}
			else
			{
				scrollTime += Time.deltaTime;
				if (scrollTime > scrollDuration)
				{
					// Past the end, both timers reset: the text jumps back to the start and waits
					// startDelay again before scrolling, while the spawners stay active.
					scrollTime = delayTime = 0;
				}
				
				float delta = scrollTime / scrollDuration;
				textObject.transform.position = Vector3.Lerp(textStartPos, textFinalPos, delta);
			}
		}
	}
	
	private void OnDestroy()
	{
		if (SingletonMonoBehavior<AudioPlayer>.InstanceExists)
		{
			// Awake changed the shared SFX volume, so it is set back to full when this object is
			// destroyed.
			SingletonMonoBehavior<AudioPlayer>.Instance.SFXVolume = 1.0f;
		}
	}
	
	private void PauseActivate()
	{
		if (started)
		{
			pauseMenuControl.BringIn();
			// A zero time scale freezes the scroll, because Update advances by Time.deltaTime.
			Time.timeScale = 0;
		}
	}
	
	private void PauseContinuePressed()
	{
		pauseMenuControl.Dismiss();
		Time.timeScale = 1;
	}
	
	private void PauseQuitPressed()
	{
		pauseMenuControl.Dismiss();
		Time.timeScale = 1;
		
		SingletonClass<GameSettings>.Instance.LoadMenuScene("Menu_V2_Scene");
	}
}
