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
	/// Turns on the debug menu and the cheats and shortcuts for testers.
	/// </summary>
	public static readonly bool CheatsEnabled = false;

	/// <summary>
	/// The version of the content built into the app, which downloaded bundles must reach.
	/// </summary>
	public static readonly int BuildNumber = 1;
}
