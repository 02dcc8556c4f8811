/// <summary>
/// Login state of GServeGameCenter: Game Center first, then gServe (waiting while gServe is not
/// available), then the friends.
/// </summary>
public enum GServeGameCenterState
{
	LoggedOut,
	LoggingInGameCenter,
	WaitingForGServeLogin,
	LoggingInGServe,
	RetrievingFriends,
	LoggedIn,
}
