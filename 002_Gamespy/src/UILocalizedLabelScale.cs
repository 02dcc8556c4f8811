/*
 * Shrinks this object's transform so that every label on it fits its line width. The check runs at
 * Start and again on each later enable, so a label whose new text is wider shrinks the object as
 * well.
 */
using UnityEngine;

[AddComponentMenu("Scripts/UI/UILocalizedLabelScale")]
public class UILocalizedLabelScale : MonoBehaviour {

	UILabel[] labelsToScale;
	private bool mStarted;
	
	void Awake ()
	{
		labelsToScale = gameObject.GetComponents<UILabel>();
    }
	
	void Start()
	{
		mStarted = true;
		
        if (Localization.instance != null) OnLocalize(Localization.instance);
    }
	
	void OnEnable ()
	{
		if (mStarted && Localization.instance != null)
		{
			OnLocalize(Localization.instance);
		}
	}
	
	void OnLocalize(Localization loc)
	{
		foreach (UILabel label in labelsToScale) {
			if (label.lineWidth != 0 && label.maxLineCount != 0 && label.font != null) {
				Vector2 size = label.font.CalculatePrintedSize(label.text, label.supportEncoding, label.symbolStyle);
				// The object's x scale is part of the test, and only too-wide text shrinks it, so
				// the scale never grows back. Example: a lineWidth of 100, a printed width of 50
				// and a scale of 4 give 200, so the ratio is 0.5 and the scale becomes 2.
				if (label.lineWidth < size.x * transform.localScale.x) {
					float localScale = label.lineWidth/(size.x * transform.localScale.x);
					transform.localScale = new Vector3(transform.localScale.x * localScale, 
						transform.localScale.y * localScale, transform.localScale.z);
				}
			}
		}
	}
}
