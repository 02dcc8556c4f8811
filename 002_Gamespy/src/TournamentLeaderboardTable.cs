/*
 * Rebuilds a one-column tournament leaderboard from parallel arrays of remote profiles and scores,
 * in rank order. A null profile entry stands for the local player, who is drawn with local data in
 * yellow. The score array must be at least as long as the profile array.
 */
using UnityEngine;

public class TournamentLeaderboardTable : MonoBehaviour
{
	public GameObject 	leaderboardItemPrefab;
	public UIXTable 	tableInstance;
	public UILabel      errorMessage;
	
	private void Start()
	{
	}
	
	public void Init(int planet, int mission, RemoteProfile[] profile, long[] score)
	{
        tableInstance.Clear();
        tableInstance.AddColumn();
		
		if(errorMessage != null)
			errorMessage.enabled = false;
		
		int localRow = 0;
		int localNetwork = GameApp.Instance.GServeManager.GetGameCenterNetworkId();
		LocalProfile local = GameApp.Instance.ProfileManager.PlayerProfile;
		for (int index = 0;index < profile.Length;++index)
		{
			int rank = index + 1;
			// The local player's row is passed a null Game Center id, so it never gets an add
			// button.
			if (profile[index] == null)
			{
				AddEntry(rank.ToString(),
				         local.GetProfilePic(),
				         local.BroCharacter,
				         LeaderboardUtilities.GetBestAlias(),
				         LeaderboardUtilities.FormatScore(score[index]),
				         Color.yellow,
				         true,
				         null);
				// If more than one entry is null, the last one is selected.
				localRow = rank - 1;
			}
			else
			{
				string fbID = null;
				// Only players who are not already friends get a Game Center id and therefore an
				// add button.
				if (!profile[index].IsFriendOfLocalUser())
				{
					fbID = profile[index].GetIDForSocialNetwork(localNetwork);
				}
				AddEntry(rank.ToString(),
				         null,
				         profile[index].BroCharacter,
				         profile[index].GetAlias(),
				         LeaderboardUtilities.FormatScore(score[index]),
				         Color.green,
				         true,
				         fbID);
			}
		}
		int rows = tableInstance.GetRowCount(0);
		// With fewer than three rows RowMin is 2 and scrolling is off; for example, 5 rows give
		// RowMin 1 with vertical scroll, and 3 rows give RowMin 1 without scroll.
		tableInstance.RowMin = (rows < 3 ? 2 : 1); // Fixes Y bounce
		tableInstance.RowMax = 2;
		tableInstance.scrollY = (rows > 3);
		// Selects the local player's row, or row 0 when no local entry exists.
		tableInstance.SetSelection(0, localRow);
	}
	
	private void Update()
	{
	}
	
	private void AddEntry(string rank, Texture2D profilePic, BroCharacterType broCharacterType, string name, string score, Color color, bool stripe, string gameCenterId)
	{
		GameObject instance = (GameObject)Instantiate(leaderboardItemPrefab);
        tableInstance.AddItem(instance, 0, false);
		TournamentLeaderboardItem item = instance.GetComponent<TournamentLeaderboardItem>();
		if(item != null)
		{
			item.Init(rank, profilePic, broCharacterType, name, score, color, stripe, gameCenterId);			
		}
	}
}
