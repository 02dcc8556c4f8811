// Stand-in for UnityEngine.GUIStyle, GUIStyleState, GUISkin and GUIContent, kept but never drawn.
using System;

namespace UnityEngine
{
	[Serializable]
	public sealed class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	[Serializable]
	public sealed class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public TextAnchor alignment = TextAnchor.UpperLeft;
		public int fontSize;
		public float fixedWidth;
	}

	/// <summary>
	/// This stub keeps only five styles; Unity's GUISkin also has button, textField and others.
	/// </summary>
	public sealed class GUISkin : Object
	{
		public GUIStyle box = new GUIStyle();
		public GUIStyle label = new GUIStyle();
		public GUIStyle toggle = new GUIStyle();
		public GUIStyle verticalScrollbar = new GUIStyle();
		public GUIStyle verticalScrollbarThumb = new GUIStyle();
	}

	[Serializable]
	public class GUIContent
	{
		public string text;
		public string tooltip;

		public GUIContent() : this("", "") { }
		public GUIContent(string text) : this(text, "") { }
		public GUIContent(string text, string tooltip)
		{
			this.text = text;
			this.tooltip = tooltip;
		}
	}
}
