/// <summary>
/// Warnings from the game's logic, sent to the game's Debug log.
/// </summary>
public static class GameDebug
{
	public static void LogWarning(object message)
	{
		Debug.LogWarning(message);
	}
}
