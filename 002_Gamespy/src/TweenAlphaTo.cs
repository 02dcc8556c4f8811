using System;
using UnityEngine;

/// <summary>
/// Fades a whole menu: tweens the alpha of every widget on this object and under it, each scaled
/// from its own alpha, so partly transparent widgets keep their look relative to the rest.
/// Call ReInitChildren after adding or removing widgets.
/// </summary>
[AddComponentMenu("Scripts/UI/TweenAlphaTo")]
public class TweenAlphaTo : UITweener
{
	public float from = 1f;
	public float to = 1f;

	private UIWidget[] widgets;
	private float[] baseAlphas;

	void Awake()
	{
		ReInitChildren();
	}

	/// <summary>
	/// Collects the widgets again, inactive ones included. A widget already known keeps the alpha
	/// taken before any fade; a new one takes its current alpha as its own.
	/// </summary>
	public void ReInitChildren()
	{
		UIWidget[] found = GetComponentsInChildren<UIWidget>(true);
		float[] alphas = new float[found.Length];
		for (int i = 0; i < found.Length; i++)
		{
			int known = widgets != null ? Array.IndexOf(widgets, found[i]) : -1;
			alphas[i] = known >= 0 ? baseAlphas[known] : found[i].alpha;
		}
		widgets = found;
		baseAlphas = alphas;
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (widgets == null)
			ReInitChildren();
		float alpha = Mathf.Lerp(from, to, factor);
		for (int i = 0; i < widgets.Length; i++)
		{
			if (widgets[i] != null)
				widgets[i].alpha = baseAlphas[i] * alpha;
		}
	}
}
