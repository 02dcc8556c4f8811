/*
 * Moves a localised label from its start toward targetOffset over animationTimeSec, fading it in
 * the last quarter, then deactivates its object; each enable restarts the animation.
 */
using UnityEngine;

[AddComponentMenu("Scripts/SpawnSequence/TextPopout")]
public class TextPopout : MonoBehaviour {
	
	private UILabel popoutLabel;
	private float invAnimationTimeSec;
	private float currentTimeSec;
	
	public string text = string.Empty;
	public float animationTimeSec = 1f;
	public Vector3 targetOffset = new Vector3(0, 400, 0);	// final resting place of the label
	
	private void Start()
	{
		Init();
	}
	
	public void Init()
	{
		gameObject.SetActiveRecursively(true);
		popoutLabel = GetComponentInChildren<UILabel>();
		if (popoutLabel != null)
		{
			popoutLabel.text = Localization.instance.Get(text);
		}
		// A zero duration falls back to a factor of 1, avoiding division by zero.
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

		// Position grows linearly with elapsed time; halfway through, the label sits at half of
		// targetOffset.
		transform.localPosition = targetOffset * currentTimeSec * invAnimationTimeSec;

		if (animationTimeSec > 0)
		{
			// Alpha stays 1 until the last quarter: with a 1 second duration, at 0.8 seconds it is
			// 4 × 0.2 = 0.8.
			popoutLabel.alpha = Mathf.Clamp(4f * ((animationTimeSec - currentTimeSec) / animationTimeSec), 0, 1f);
		}
		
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
