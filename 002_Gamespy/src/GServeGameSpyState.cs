/// <summary>
/// Login state of GServeGameSpy: GameSpy first, then gServe (waiting while gServe is not available),
/// then the friends.
/// </summary>
public enum GServeGameSpyState
{
	LoggedOut,
	LoggingInGameSpy,
	WaitingForGServeLogin,
	LoggingInGServe,
	RetrievingFriends,
	LoggedIn,
}
