/*
 * Animates a label, and optionally a slider, from a start value to a target value over a set time.
 * InitCounter sets the values and the format string and resets the timer. Each Update that is not
 * paused and not finished interpolates current linearly, moves the slider toward current /
 * progressBarTarget, and rewrites the label. On the frame time runs out it snaps to the target,
 * calls the done delegate and plays the completion sound. InitCounter must run before the first
 * UpdateText, since the label format comes from it.
 */
using UnityEngine;

[AddComponentMenu("Scripts/UI/TimedCounter")]
public class TimedCounter : MonoBehaviour 
{
	public UILabel counterText;
	public UISlider counterProgressBar;

	public delegate void OnTimedCounterDone(TimedCounter counter);

	public AudioObject completionSfx;

	private string counterFormat;
	private int current;
	private int start;
	private int target;
	private int progressBarTarget;
	private float counterTime;
	private float counterTimer;
	private bool paused;

	private OnTimedCounterDone doneDelegate;

	private static readonly string NumberToken = "{0}";
	
	public int CurrentValue
	{
		get{return current;}
	}

	public int TargetValue
	{
		get{return target;}
	}

	public int RemainingValue
	{
		get{return target-current;}
	}

	public bool Done
	{
		// Also true when current equals target, for example after InitCounter with equal start and
		// target, before any Update has run.
		get{return (counterTimer >= counterTime)	||
					(current == target);}
	}

	public bool Paused
	{
		get{return paused;}
		set{paused = value;}
	}

	public int ProgressBarTarget
	{
		get{return progressBarTarget;}
		// A zero target leaves the slider untouched, avoiding a division by zero.
		set
		{ 
			progressBarTarget = value;
			if(counterProgressBar != null && progressBarTarget != 0)
			{
				counterProgressBar.sliderValue = 
					(float)current/(float)progressBarTarget;
			}
		}
	}

	private void Start()
	{
		counterText.text = string.Empty;

		if(AudioPlayer.Instance != null)
		{
			AudioPlayer.Instance.RegisterAudioClip(ref completionSfx);
		}
	}

	// Update is called once per frame
	private void Update () 
	{
		// Paused stops the timer from advancing, so the remaining time resumes where it left off.
		if(counterTimer < counterTime && !paused)
		{
			// increment the counter
			counterTimer += Time.deltaTime;
			float percentComplete = counterTimer / counterTime;
			// The value is truncated toward zero; for example, start 0, target 100, time 2 and 0.5
			// seconds elapsed give 0 + (int)(100 * 0.25) = 25.
			current = start + (int)((target-start)*percentComplete);
			// update progress bar
			if(counterProgressBar != null && progressBarTarget != 0)
			{
				counterProgressBar.sliderValue = 
					(float)current/(float)progressBarTarget;
			}

			// check if we are done
			if(counterTimer >= counterTime)
			{
				// Snaps to the exact target, because the timer can overshoot and truncation can
				// undershoot. The done delegate and the completion sound fire only on this frame.
				current = target;
				if(doneDelegate != null)
				{
					doneDelegate(this);
				}

				// play completion audio
				if(AudioPlayer.Instance != null)
				{
					AudioPlayer.Instance.PlayAudioClip(ref completionSfx);
				}
			}

			// update the ui
			UpdateText();
		}
	}

	public void InitCounter(int startValue, int targetValue, float time, 
							string format, OnTimedCounterDone done)
	{
		current = startValue;
		start = startValue;
		target = targetValue;
		// Zero or negative times, and equal start and target, become 0.01 seconds, so the counter
		// finishes on the first Update and still calls the done delegate.
		counterTime = time > 0.0f && start != target ? time : 0.01f;
		counterTimer = 0.0f;
		counterFormat = format;
		// The slider defaults to measuring progress against the target; setting ProgressBarTarget
		// afterwards can change that scale.
		progressBarTarget = target;
		doneDelegate = done;
		paused = false;
		if(counterProgressBar != null)
		{
			counterProgressBar.sliderValue = 0f;
		}
		UpdateText();
	}

	/// <summary>
	/// Does not clear the format or the label text, and leaves the slider where it is.
	/// </summary>
	public void Reset()
	{
		current = 0;
		start = 0;
		target = 0;
		counterTime = 0.0f;
		counterTimer = 0.0f;
		progressBarTarget = 0;
		doneDelegate = null;
		paused = false;
	}

	/// <summary>
	/// The format must hold a {0} placeholder for the current value; a format without one shows
	/// fixed text.
	/// </summary>
	private void UpdateText()
	{
		string newText = counterFormat;
		// update current value
		newText = string.Format(newText, current);
		// update the text
		counterText.text = newText;
	}
}
