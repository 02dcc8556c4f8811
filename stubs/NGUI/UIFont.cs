// Stand-in for NGUI 2.x UIFont: a font with an optional replacement; measures text at a fixed advance per character, having no glyphs.
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public class UIFont : MonoBehaviour
{
	public enum SymbolStyle { None, Uncolored, Colored }

	/// <summary>Width of every character, in font-size units.</summary>
	public const float CharacterWidth = 0.5f;

	[SerializeField] UIFont mReplacement;

	/// <summary>The font that stands in for this one (a localized font); never the font itself.</summary>
	public UIFont replacement
	{
		get { return mReplacement; }
		set
		{
			UIFont rep = value;
			if (rep == this)
				rep = null;
			mReplacement = rep;
		}
	}

	/// <summary>
	/// Width of the longest line and the number of lines, in font-size units, as NGUI 2.x measures
	/// them; with encoding on, [rrggbb] and [-] colour codes take no room.
	/// </summary>
	public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbolStyle)
	{
		if (mReplacement != null)
			return mReplacement.CalculatePrintedSize(text, encoding, symbolStyle);
		if (string.IsNullOrEmpty(text))
			return Vector2.zero;
		if (encoding)
			text = Regex.Replace(text, @"\[[0-9a-fA-F]{6}\]|\[-\]", "");
		string[] lines = text.Split('\n');
		int longest = 0;
		foreach (string line in lines)
			longest = Math.Max(longest, line.Length);
		return new Vector2(longest * CharacterWidth, lines.Length);
	}
}
