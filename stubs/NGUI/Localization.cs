// Stand-in for NGUI 2.x Localization: the scene's one dictionary of localized texts, read from "key = value" lines; Get gives the key back when it has no text for it.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Localization : MonoBehaviour
{
	static Localization mInst;

	/// <summary>The Localization in the scene; one on a new "_Localization" object that survives scene loads when there is none.</summary>
	public static Localization instance
	{
		get
		{
			if (mInst == null)
			{
				mInst = UnityEngine.Object.FindObjectOfType(typeof(Localization)) as Localization;
				if (mInst == null)
				{
					GameObject go = new GameObject("_Localization");
					DontDestroyOnLoad(go);
					mInst = go.AddComponent<Localization>();
				}
			}
			return mInst;
		}
	}

	/// <summary>The language to load at Start (a Resources text asset of that name).</summary>
	public string startingLanguage;

	Dictionary<string, string> mDictionary = new Dictionary<string, string>();
	string mLanguage;

	/// <summary>
	/// The loaded language: when none is, the one saved in PlayerPrefs ("Language") or else
	/// startingLanguage is loaded from Resources. Setting a language that no text asset holds
	/// empties the dictionary.
	/// </summary>
	public string currentLanguage
	{
		get
		{
			if (string.IsNullOrEmpty(mLanguage))
			{
				currentLanguage = PlayerPrefs.GetString("Language");
				if (string.IsNullOrEmpty(mLanguage))
					currentLanguage = startingLanguage;
			}
			return mLanguage;
		}
		set
		{
			if (mLanguage == value)
				return;
			startingLanguage = value;
			if (!string.IsNullOrEmpty(value))
			{
				TextAsset txt = Resources.Load(value, typeof(TextAsset)) as TextAsset;
				if (txt != null)
				{
					Load(txt);
					return;
				}
			}
			mDictionary.Clear();
			PlayerPrefs.DeleteKey("Language");
		}
	}

	void Awake()
	{
		if (mInst == null)
		{
			mInst = this;
			DontDestroyOnLoad(gameObject);
		}
		else
			Destroy(gameObject);
	}

	void Start()
	{
		if (!string.IsNullOrEmpty(startingLanguage))
			currentLanguage = startingLanguage;
	}

	void OnEnable()
	{
		if (mInst == null)
			mInst = this;
	}

	void OnDestroy()
	{
		if (mInst == this)
			mInst = null;
	}

	/// <summary>
	/// Replaces the dictionary with the asset's "key = value" lines (both sides trimmed, "\n" in a
	/// value made a line break; blank lines, lines starting with "//" and lines without "=" skipped),
	/// makes the asset's name the current language (startingLanguage when the asset has no name),
	/// and sends OnLocalize(this) to every object in the scene.
	/// </summary>
	public void Load(TextAsset asset)
	{
		mLanguage = string.IsNullOrEmpty(asset.name) ? startingLanguage : asset.name;
		PlayerPrefs.SetString("Language", mLanguage);
		Dictionary<string, string> dict = new Dictionary<string, string>();
		foreach (string raw in asset.text.Split('\n'))
		{
			string line = raw.Trim();
			if (line.Length == 0 || line.StartsWith("//"))
				continue;
			string[] split = line.Split(new[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (split.Length == 2)
				dict[split[0].Trim()] = split[1].Trim().Replace("\\n", "\n");
		}
		mDictionary = dict;
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
		{
			GameObject go = (GameObject)o;
			if (go.transform.parent == null)
				go.BroadcastMessage("OnLocalize", this, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>The text loaded for the key, or the key itself when there is none.</summary>
	public string Get(string key)
	{
		string val;
		return key != null && mDictionary.TryGetValue(key, out val) ? val : key;
	}
}
