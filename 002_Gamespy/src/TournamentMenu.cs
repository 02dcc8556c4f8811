using UnityEngine;

/// <summary>
/// The tournament screen: entered, it joins the player to a tournament they qualify for and shows
/// their bracket's standings, and its play button starts the tournament's mission; after that
/// mission it stands in for the wrap-up and posts the mission's score to the player's bracket.
/// </summary>
[AddComponentMenu("")]
public class TournamentMenu : ShellMenu
{
	public UILabel scoreLabel;
	public TournamentLeaderboardTable leaderboardTable;

	/// <summary>
	/// The tournament planet, whose mission every round plays.
	/// </summary>
	public int planet = 0;
	/// <summary>
	/// The tournament's mission: the planet's first.
	/// </summary>
	public int mission = 0;

	/// <summary>
	/// Entering the menu joins the player to the first round of the tournament they are in, or
	/// else of the first one they qualify for, keeps its bracket in the ProfileManager and shows
	/// its standings; nothing is joined before the player opens the menu.
	/// </summary>
	public override void OnEnter()
	{
		base.OnEnter();

		ProfileManager profileManager = GameApp.Instance.ProfileManager;
		WELBELIXTournamentManager manager = profileManager.tournamentManager;
		WELBELIXTournament tournament = null;
		if (manager != null && manager.GetNumCurrentTournaments() > 0)
		{
			tournament = manager.GetCurrentTournament(0);
		}
		else if (manager != null && manager.GetNumAvailableTournaments() > 0)
		{
			tournament = manager.GetAvailableTournament(0);
		}
		if (tournament == null || tournament.GetNumRounds() == 0)
		{
			return;
		}

		WELBELIXTournamentRound round = tournament.GetRound(0);
		if (!round.IsParticipating())
		{
			round.Join();
		}
		profileManager.tournamentBracket = round.GetMyBracket();
		ShowStandings(profileManager.tournamentBracket);
	}

	/// <summary>
	/// Plays the tournament's mission, through the mission briefing as a planet's missions do;
	/// only for a player in a bracket.
	/// </summary>
	private void PlayPressed()
	{
		if (GameApp.Instance.ProfileManager.tournamentBracket == null)
		{
			return;
		}
		parent.MissionRecommendationPressed(planet, mission, PlanetGameMode.Tournament);
	}

	/// <summary>
	/// The bracket's players by rank, the local player's row marked by a null profile.
	/// </summary>
	private void ShowStandings(WELBELIXTournamentBracket bracket)
	{
		if (bracket == null || leaderboardTable == null)
		{
			return;
		}

		int count = bracket.GetNumParticipants();
		RemoteProfile[] profiles = new RemoteProfile[count];
		long[] scores = new long[count];
		for (int rank = 1; rank <= count; ++rank)
		{
			WELBELIXRemoteUser remoteUser = bracket.GetParticipantByRank(rank) as WELBELIXRemoteUser;
			if (remoteUser != null)
			{
				profiles[rank - 1] = new RemoteProfile(remoteUser, null);
				profiles[rank - 1].DoLoad();
			}
			bracket.GetScoreByRank(rank, ref scores[rank - 1]);
		}
		leaderboardTable.Init(GameSettings.Instance.Planet, GameSettings.Instance.Mission, profiles, scores);
	}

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
			ShowStandings(bracket);
		}
	}
}
