/*
 * In campaign play when loading to gameplay, shows a mastery warning as the mission duration nears
 * each mastery tier's time, and a fail marker once that time is reached. Awake reads the tier
 * times from PlanetDataManager and creates both markers hidden under position; in any other case
 * the component removes itself. Update compares the whole part of MissionDuration with the value
 * stored on the previous frame, so each threshold fires only on the frame it is crossed. When the
 * mission completes or every tier has been passed, the audio stops and the markers and this
 * component are destroyed.
 */
using UnityEngine;

[AddComponentMenu("Scripts/HUD/TimerIndicator")]
public class TimerIndicator : MonoBehaviour {
	public GameObject						timerMasteryPrefab;			///< Mastery time remaining
	public GameObject						timerFailPrefab;			///< Player Fails Mastery
	public Material							timerMaterial;				///< Timer material
	public Texture[]						timerTexture;				///< Timer background texture
	public Transform						position;
	public MultiAudioObject					audio;
	
	GameplayManager							gameplayManager;
	GameObject								timerMasteryInstance;
	GameObject								timerFailInstance;
	int										numMasteryTiers;
	int[]									masteryTime;
	int										currentTiers;
	float									prevTime;
	
	
	void Awake()
	{
		if ((SingletonClass<GameSettings>.Instance.GameMode == PlanetGameMode.Campaign)
			&& (SingletonClass<GameSettings>.Instance.LoadingToGameplay) )
		{
			gameplayManager = SingletonMonoBehavior<GameplayManager>.Instance;
			PlanetDataManager planetManager = SingletonClass<PlanetDataManager>.Instance;
			
			numMasteryTiers = planetManager.GetNumMissionMasteryTiers(SingletonClass<GameSettings>.Instance.Planet,
																  												SingletonClass<GameSettings>.Instance.Mission,
																  												PlanetGameMode.Campaign);
			
			masteryTime = new int[numMasteryTiers];
			for(int i=0; i<numMasteryTiers; i++)
			{
				masteryTime[i] = planetManager.GetMissionMasteryValue(SingletonClass<GameSettings>.Instance.Planet,
																	  							  SingletonClass<GameSettings>.Instance.Mission,
																	                              PlanetGameMode.Campaign, 
																	                              i);
			}

			currentTiers = 0;
			prevTime = 0f;
			
			// instantiate prefab
			timerMasteryInstance = Instantiate(timerMasteryPrefab) as GameObject;
			timerMasteryInstance.transform.parent = position;
			timerMasteryInstance.transform.localPosition = Vector3.zero;
			timerMasteryInstance.SetActiveRecursively(false);
			timerFailInstance = Instantiate(timerFailPrefab) as GameObject;
			timerFailInstance.transform.parent = position;
			timerFailInstance.transform.localPosition = Vector3.zero;
			timerFailInstance.SetActiveRecursively(false);
		}
		else
		{
			// Removes only this component; the game object stays.
			Destroy(this);
		}
	}

	
	void Start ()
	{
		if (AudioPlayer.Instance != null && audio != null)
		{
			AudioPlayer.Instance.RegisterAudioClip(ref audio);
		}
	}
	
	void Update ()
	{
		// With zero tiers nothing in Update runs, so this component is never destroyed here.
		if (currentTiers < numMasteryTiers)
		{
			int mins = (int) gameplayManager.MissionDuration;
		
			// With a tier time of 120, a previous value of 109 and a current value of 110 cross
			// the threshold once, setting that tier's texture and starting the audio.
			if ((prevTime < (masteryTime[currentTiers]-10))
					&& ((mins >= (masteryTime[currentTiers]-10)) ))
			{
				timerMaterial.mainTexture = timerTexture[currentTiers];

				timerMasteryInstance.SetActiveRecursively(true);
				if (AudioPlayer.Instance != null && audio != null)
				{
					AudioPlayer.Instance.PlayAudioClip(ref audio);
				}
			}
			else if ( (prevTime < masteryTime[currentTiers])
					&& ((mins >= masteryTime[currentTiers]))
					&& (timerMasteryInstance.active) )
			{
				// Reaching the tier time while the warning is showing swaps it for the fail marker
				// and stops the audio.
				timerMasteryInstance.SetActiveRecursively(false);
				timerFailInstance.SetActiveRecursively(true);
				if (AudioPlayer.Instance != null && audio != null)
				{
					AudioPlayer.Instance.StopAudioClip(ref audio);
				}
			}
			
			// The tier advances on the frame after its time was reached, but not while the fail
			// marker shows, which keeps the checks on that tier.
			if ( (prevTime >= masteryTime[currentTiers])
				&& (!timerFailInstance.active))
			{
				currentTiers++;
			}

			if (timerMasteryInstance.active)
			{
				// Keeps the visible marker facing straight down each frame.
				timerMasteryInstance.transform.rotation = Quaternion.LookRotation(Vector3.down);
			}
			else if (timerFailInstance.active)
			{
				timerFailInstance.transform.rotation = Quaternion.LookRotation(Vector3.down);
			}
			
			if (gameplayManager.MissionCompleted || currentTiers == numMasteryTiers)
			{
				if (AudioPlayer.Instance != null && audio != null)
				{
					AudioPlayer.Instance.StopAudioClip(ref audio, true);
				}
				Destroy(timerMasteryInstance);
				Destroy(timerFailInstance);
				Destroy(this);
			}
			
			// Stored after all checks so that the next frame compares against this frame's value.
			prevTime = mins;
		}
	}
}
