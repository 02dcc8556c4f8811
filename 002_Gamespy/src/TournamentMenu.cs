using UnityEngine;

/// <summary>
/// The tournament screen; after a tournament mission it stands in for the wrap-up and posts the
/// mission's score to the player's bracket.
/// </summary>
[AddComponentMenu("")]
public class TournamentMenu : ShellMenu
{
	public UILabel scoreLabel;

	/// <summary>
	/// Shows the score of the mission just played and submits it to the bracket the player joined,
	/// if any.
	/// </summary>
	public void WrapUp(MissionProgressManager progress)
	{
		long score = progress.ScoreManager.MissionScore;
		if (scoreLabel != null)
		{
			scoreLabel.text = LeaderboardUtilities.FormatScore(score);
		}

		WELBELIXTournamentBracket bracket = GameApp.Instance.ProfileManager.tournamentBracket;
		if (bracket != null)
		{
			bracket.SubmitScoreToServer(score);
		}
	}
}
