/// <summary>
/// Login state of GServeAnonymous.
/// </summary>
public enum GServeAnonymousState
{
	LoggedOut,
	LoggingIn,
	LoggedIn,
}
