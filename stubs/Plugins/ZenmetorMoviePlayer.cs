// Stand-in for the maker's movie player plug-in: there is no movie to play, so none is ever playing.
public static class ZenmetorMoviePlayer
{
	public static bool IsPlaying()
	{
		return false;
	}
}
