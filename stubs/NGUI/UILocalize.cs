// Stand-in for NGUI 2.x UILocalize: on Start and OnEnable sets its label's text (or its sprite's name) to the localized text of its key.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
	/// <summary>The key to look up; when empty, the label's first text, or else the object's name.</summary>
	public string key;

	string mLanguage;
	bool mStarted = false;

	/// <summary>Sent by Localization when it loads a language: localizes again when the language changed.</summary>
	void OnLocalize(Localization loc)
	{
		if (mLanguage != loc.currentLanguage)
			Localize();
	}

	void OnEnable()
	{
		if (mStarted && Localization.instance != null)
			Localize();
	}

	void Start()
	{
		mStarted = true;
		if (Localization.instance != null)
			Localize();
	}

	void Localize()
	{
		Localization loc = Localization.instance;
		UIWidget w = GetComponent<UIWidget>();
		UILabel lbl = w as UILabel;
		UISprite sp = w as UISprite;
		if (string.IsNullOrEmpty(mLanguage) && string.IsNullOrEmpty(key) && lbl != null)
			key = lbl.text;
		string val = string.IsNullOrEmpty(key) ? loc.Get(name) : loc.Get(key);
		if (lbl != null)
			lbl.text = val;
		else if (sp != null)
		{
			sp.spriteName = val;
			sp.MakePixelPerfect();
		}
		mLanguage = loc.currentLanguage;
	}
}
