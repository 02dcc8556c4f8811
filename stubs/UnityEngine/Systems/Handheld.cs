// Stand-in for UnityEngine.Handheld, which has no movie player here.
namespace UnityEngine
{
	public static class Handheld
	{
		// Logs the movie and answers false: nothing was played.
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			Debug.Log("PlayFullScreenMovie " + path + ": no movie player, skipped");
			return false;
		}
	}
}
