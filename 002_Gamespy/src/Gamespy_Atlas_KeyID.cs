/// <summary>
/// The ids of the stats keys the game reports to a GameSpy game session (see
/// GamespyLeaderBoardReporter). Ids 0 and 1 are reserved and are never reported.
/// </summary>
public enum Gamespy_Atlas_KeyID
{
	INVALID = -1,
	DONT_USE_0 = 0,
	DONT_USE_1 = 1,
	UNIQUE_NICK = 2,
	CHARACTER_ID = 3,
}
