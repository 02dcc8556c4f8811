/*
 * Shows a completion popout that moves toward targetOffset and fades over animationTimeSec, then
 * deactivates itself. In arcade and tournament modes it shows a round number counted by this
 * component. Otherwise it shows the current wave out of the total, counted from sequence entries
 * whose target names start with "Wave", along with the mission duration as minutes and seconds.
 * The duration text is refreshed every frame while the popout is visible.
 */
using UnityEngine;

[AddComponentMenu("Scripts/SpawnSequence/WaveTextPopout")]
public class WaveTextPopout : MonoBehaviour {
	
	public UILabel popoutLabel;
	public UILabel timeLabel;
	public UILabel timeValue;
	private float invAnimationTimeSec;
	private float currentTimeSec;
	private bool endless;
	private int endlessRound;
	private string textFormat;
	
	public float animationTimeSec = 1f;
	public Vector3 targetOffset = new Vector3(0, 400, 0);	// final resting place of the label
	
	private void Awake()
	{
		endless = SingletonClass<GameSettings>.Instance.GameMode == PlanetGameMode.Arcade
					|| SingletonClass<GameSettings>.Instance.GameMode == PlanetGameMode.Tournament;
		
		// The localised text serves as a format string that Init fills in.
		textFormat = Localization.instance.Get(endless ? "ROUND COMPLETE!" : "WAVE COMPLETE!");
	}
	
	public void Init()
	{
		gameObject.SetActiveRecursively(true);
		if (popoutLabel != null)
		{
			if (endless)
			{
				// The first popout formats round 0, and each call to Init then advances the
				// counter.
				popoutLabel.text = string.Format(textFormat, endlessRound);
				endlessRound++;
			}
			else
			{
				SpawnSequenceManager sequenceMan = SingletonMonoBehavior<GameplayManager>.Instance.MissionSequence;
				if (sequenceMan != null)
				{
					int curIndex = sequenceMan.GetCurrentActiveIndex();
					
					int currentWave = 0;
					int numWaves = 0;
					// Counts wave entries at or before the active index: with waves at indices 1,
					// 3 and 5 and curIndex 3, the label shows 2 of 3.
					for (int i = 0; i < sequenceMan.spawnObjectsData.Length; ++i)
					{
						if (sequenceMan.spawnObjectsData[i].target.name.StartsWith("Wave"))
						{
							if (i <= curIndex)
							{
								currentWave++;
							}
							numWaves++;
						}
					}
					
					popoutLabel.text = string.Format(textFormat, currentWave, numWaves);
					if (timeLabel != null)
					{
						timeLabel.text = Localization.instance.Get("Mastered_Time");
					}
					if (timeValue != null)
					{
						int seconds = (int)SingletonMonoBehavior<GameplayManager>.Instance.MissionDuration;
						// Shown as minutes and seconds; 125 becomes 02:05.
						timeValue.text = string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
					}
				}
			}
		}
		if (animationTimeSec != 0)
		{
			invAnimationTimeSec = 1f / animationTimeSec;
		}
		else
		{
			invAnimationTimeSec = 1f;
		}
		currentTimeSec = 0f;
	}
	
	// Update is called once per frame
	private void Update()
	{
		currentTimeSec += Time.deltaTime;

		transform.localPosition = targetOffset * currentTimeSec * invAnimationTimeSec;

		if (animationTimeSec > 0)
		{
			// Alpha is 1 until the last quarter of the animation and is shared by all three
			// labels.
			float alpha = Mathf.Clamp(4f * ((animationTimeSec - currentTimeSec) / animationTimeSec), 0, 1f);
			popoutLabel.alpha = alpha;
			if (timeLabel != null)
			{
				timeLabel.alpha = alpha;
			}
			if (timeValue != null)
			{
				timeValue.alpha = alpha;
			}
		}
		if (timeValue != null)
		{
			int seconds = (int)SingletonMonoBehavior<GameplayManager>.Instance.MissionDuration;
			timeValue.text = string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
		}

		// The object is hidden once the animation time has elapsed; enabling it again calls Init
		// and restarts the popout.
		if (currentTimeSec >= animationTimeSec)
		{
			OnAnimateEnd();
		}
	}
	
	private void OnEnable()
	{
		currentTimeSec = 0f;
		Init();
	}
	
	private void OnAnimateEnd()
	{
		currentTimeSec = 0f;
		gameObject.SetActiveRecursively(false);
	}
}
