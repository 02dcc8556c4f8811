/// <summary>
/// The settings this build of the app was made with.
/// </summary>
public static class AppConfigData
{
	/// <summary>
	/// A stage build talks to the stage servers and bundle folders instead of the live ones.
	/// </summary>
	public static readonly bool Stage = false;

	/// <summary>
	/// Turns on the debug menu and the cheats and shortcuts for testers: the setting
	/// GAME_CHEATS_ENABLED set to true; off by default.
	/// </summary>
	public static readonly bool CheatsEnabled = System.Environment.GetEnvironmentVariable("GAME_CHEATS_ENABLED") == "true";

	/// <summary>
	/// The version of the content built into the app, which downloaded bundles must reach.
	/// </summary>
	public static readonly int BuildNumber = 1;
}
