/// <summary>
/// A GameSpy friend, or a player asking to be one: the profile id and nick, the e-mail when it is
/// known, and the id of the Pending_Approval record that links the two players.
/// </summary>
public class Gamespy_Friend
{
	/// <summary>
	/// False while the request waits for this player's answer.
	/// </summary>
	public bool approved;
	public string email;
	public int profileId;
	public string uniqueNick;
	public int recordId;

	public Gamespy_Friend(bool approved, string email, int profileId, string uniqueNick, int recordId)
	{
		this.approved = approved;
		this.email = email;
		this.profileId = profileId;
		this.uniqueNick = uniqueNick;
		this.recordId = recordId;
	}
}
