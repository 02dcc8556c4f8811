// Stand-in for UnityEngine.GUI, the immediate-mode GUI, which draws nothing here.
using System.Collections.Generic;

namespace UnityEngine
{
	// A button answers true once for each press of its label that a host or a test queued with
	// GUI.Press, a toggle flips, and a toolbar or grid answers the index of the label pressed; a
	// press LABEL=TEXT is typed into the first text field drawn after the label LABEL, which answers
	// TEXT; every other control hands back the value it was given.
	public static class GUI
	{
		static readonly List<string> presses = new List<string>();
		static GUISkin currentSkin;
		static GUISkin defaultSkin;
		static int scrollDepth;
		static string typing;

		public static bool enabled = true;

		public static GUISkin skin
		{
			get
			{
				if (currentSkin != null)
					return currentSkin;
				if (defaultSkin == null)
					defaultSkin = new GUISkin { name = "GameSkin" };
				return defaultSkin;
			}
			set { currentSkin = value; }
		}

		// Queues a press of the control with this label; the first enabled control drawn with it takes the press.
		public static void Press(string text) { presses.Add(text ?? ""); }

		// Takes back a queued press of this label that no control has taken; false if none was left.
		public static bool TakeBack(string text) { return presses.Remove(text ?? ""); }

		// Takes the first queued press if it is of this label, labels compared without surrounding
		// whitespace: presses are taken in the order they were queued.
		internal static bool TakePress(string text)
		{
			if (!enabled || presses.Count == 0 || presses[0].Trim() != (text ?? "").Trim())
				return false;
			presses.RemoveAt(0);
			return true;
		}

		public static void Label(Rect position, string text) { typing = (text ?? "").Trim() + "="; }
		public static void Label(Rect position, string text, GUIStyle style) { Label(position, text); }
		public static void Label(Rect position, Texture image) { }
		public static void Box(Rect position, string text) { }

		public static bool Button(Rect position, string text) { return TakePress(text); }
		public static bool Button(Rect position, GUIContent content) { return TakePress(content == null ? "" : content.text); }

		public static bool Toggle(Rect position, bool value, string text) { return TakePress(text) ? !value : value; }

		public static string TextField(Rect position, string text) { return TextField(position, text, -1); }
		public static string TextField(Rect position, string text, int maxLength) { return Limit(Typed() ?? text, maxLength); }
		public static string TextArea(Rect position, string text, int maxLength) { return Limit(Typed() ?? text, maxLength); }

		// The text of the first queued press LABEL=TEXT, taken, when the last label drawn was LABEL.
		static string Typed()
		{
			string label = typing;
			typing = null;
			if (!enabled || label == null || presses.Count == 0 || !presses[0].StartsWith(label))
				return null;
			string text = presses[0].Substring(label.Length);
			presses.RemoveAt(0);
			return text;
		}

		// A text control cuts its text to maxLength when one is given, as Unity's does.
		static string Limit(string text, int maxLength)
		{
			text = text ?? "";
			return maxLength >= 0 && text.Length > maxLength ? text.Substring(0, maxLength) : text;
		}

		public static int Toolbar(Rect position, int selected, string[] texts) { return Select(selected, texts); }
		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) { return Select(selected, texts); }

		// The index of the label pressed, or the one selected before.
		static int Select(int selected, string[] texts)
		{
			for (int i = 0; i < texts.Length; i++)
				if (TakePress(texts[i]))
					return i;
			return selected;
		}

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return BeginScroll(scrollPosition); }
		public static void EndScrollView() { EndScroll(); }

		internal static Vector2 BeginScroll(Vector2 scrollPosition)
		{
			scrollDepth++;
			return scrollPosition;
		}

		internal static void EndScroll()
		{
			if (scrollDepth == 0)
			{
				Debug.LogError("EndScrollView called without a matching BeginScrollView");
				return;
			}
			scrollDepth--;
		}

		// Called by the frame loop after OnGUI: checks that scroll views were closed and resets the per-frame state.
		internal static void EndFrame()
		{
			if (scrollDepth != 0)
			{
				Debug.LogError("GUI Error: You are pushing more GUIClips than you are popping. Make sure they are balanced");
				scrollDepth = 0;
			}
			enabled = true;
			currentSkin = null;
			typing = null;
		}

		// Forgets queued presses and the skin, as a new start of the player.
		internal static void ResetState()
		{
			presses.Clear();
			typing = null;
			scrollDepth = 0;
			enabled = true;
			currentSkin = null;
			defaultSkin = null;
		}
	}
}
