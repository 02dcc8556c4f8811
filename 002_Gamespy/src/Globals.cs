/// <summary>
/// Helpers shared across the app.
/// </summary>
public static class Globals
{
	/// <summary>
	/// Writes a line to the game's Debug log.
	/// </summary>
	public static void Print(string message)
	{
		Debug.Log(message);
	}
}
