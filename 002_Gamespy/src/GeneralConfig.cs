/// <summary>
/// Settings the app applies on start.
/// </summary>
public static class GeneralConfig
{
	/// <summary>
	/// Screen.sleepTimeout value: -1 keeps the screen on while the game runs.
	/// </summary>
	public static readonly int ScreenSleepTimeout = -1;
}
