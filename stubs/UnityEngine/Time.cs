// Stand-in for UnityEngine.Time: a fixed step of game time a frame (Engine.FrameTime), scaled by
// timeScale; realtimeSinceStartup advances by the same step unscaled, so runs repeat exactly.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get { return Engine.FrameTime * timeScale; } }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float unscaledDeltaTime { get { return Engine.FrameTime; } }
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad { get { return time; } }
		public static int frameCount { get; private set; }

		internal static void Advance(float step)
		{
			time += step * timeScale;
			realtimeSinceStartup += step;
			frameCount++;
		}

		internal static void ResetClock()
		{
			time = 0f;
			realtimeSinceStartup = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}
}
