// Stand-in for NGUI 2.x UIInput: an input field's text, shown on its label (the label's first text while the field is empty); no keyboard.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public UILabel label;

	string mText = "";
	string mDefaultText = "";
	bool mDoInit = true;

	/// <summary>What was typed or set; the label shows it, or its default text when it is empty.</summary>
	public string text
	{
		get
		{
			Init();
			return mText;
		}
		set
		{
			Init();
			mText = value ?? "";
			if (label != null)
				label.text = mText.Length == 0 ? mDefaultText : mText;
		}
	}

	void Awake() { Init(); }

	void Init()
	{
		if (!mDoInit)
			return;
		mDoInit = false;
		if (label == null)
			label = GetComponentInChildren<UILabel>();
		if (label != null)
			mDefaultText = label.text;
	}
}
