// Stand-in for UnityEngine.QualitySettings, with Unity's six default quality levels.
namespace UnityEngine
{
	// The level the game picks is kept, clamped to the list.
	public static class QualitySettings
	{
		const int DefaultLevel = 3;
		static readonly string[] levelNames = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		static int level = DefaultLevel;

		public static string[] names { get { return (string[])levelNames.Clone(); } }

		public static int GetQualityLevel() { return level; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			level = index < 0 ? 0 : index >= levelNames.Length ? levelNames.Length - 1 : index;
		}

		internal static void ResetState() { level = DefaultLevel; }
	}
}
