// Stand-in for UnityEngine.GUILayout and GUILayoutOption, answered as GUI's controls are.
namespace UnityEngine
{
	// A button is pressed only through GUI.Press; the layout options only carry their size.
	public static class GUILayout
	{
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.TakePress(text); }

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return GUI.BeginScroll(scrollPosition); }
		public static void EndScrollView() { GUI.EndScroll(); }

		public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.Type.fixedWidth, width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Type.fixedHeight, height); }
	}

	public sealed class GUILayoutOption
	{
		internal enum Type { fixedWidth, fixedHeight }

		internal readonly Type type;
		internal readonly float value;

		internal GUILayoutOption(Type type, float value)
		{
			this.type = type;
			this.value = value;
		}
	}
}
