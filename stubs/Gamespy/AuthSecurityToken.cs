// Stands in for the GameSpy SDK's security token: what a signed-in account hands to the other
// services (cloud storage, matchmaking, NAT negotiation, game sessions) to say who is asking.
namespace Gamespy.Auth
{
	public class AuthSecurityToken
	{
		internal AuthSecurityToken(string gameName, int profileId, string uniqueNick)
		{
			GameName = gameName;
			ProfileId = profileId;
			UniqueNick = uniqueNick;
		}

		internal string GameName { get; private set; }
		internal int ProfileId { get; private set; }
		internal string UniqueNick { get; private set; }
	}
}
