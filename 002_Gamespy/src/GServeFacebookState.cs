/// <summary>
/// Login state of GServeFacebook; after a login it retrieves the friends, then is LoggedIn.
/// </summary>
public enum GServeFacebookState
{
	LoggedOut,
	LoggingIn,
	RetrievingFriends,
	LoggedIn,
}
