// Stand-in for NGUI 2.x UISlider: keeps a value from 0 to 1, read back in steps when numberOfSteps is over 1; draws nothing.
using UnityEngine;

public class UISlider : MonoBehaviour
{
	/// <summary>0 or 1 for a smooth slider; otherwise the number of values it snaps to, 0 and 1 included.</summary>
	public int numberOfSteps = 0;
	[SerializeField] float rawValue = 1f;

	/// <summary>Clamped to 0..1 (below 0.001 is 0); read back snapped to the nearest step.</summary>
	public float sliderValue
	{
		get
		{
			float val = rawValue;
			if (numberOfSteps > 1)
				val = Mathf.Round(val * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return val;
		}
		set
		{
			float val = Mathf.Clamp01(value);
			rawValue = val < 0.001f ? 0f : val;
		}
	}
}
