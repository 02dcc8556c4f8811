/*
 * Builds a one-column friends leaderboard for an endless-mode planet and mission by merging the
 * local player's stored score into the ordered friend list. It can also fill the table from Game
 * Center scores delivered through callbacks. Each row is a LeaderboardItem prefab added by
 * AddEntry, with alternating stripes and the local player drawn in green. After filling, the table
 * is sized and the local player's row is selected.
 */
using UnityEngine;
using System.Collections.Generic;

public class LeaderboardTable : MonoBehaviour {
	public GameObject leaderboardItemPrefab;
	public GameObject socialItemPrefab;

	public UIXTable tableInstance;
	public UILabel errorMessage;


	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	/// <summary>
	/// Clears and rebuilds the table. Friends with a score of 0 are skipped.
	/// </summary>
	public void Init(int planet, int mission)
	{
		tableInstance.Clear();
		tableInstance.AddColumn();
		
		if( errorMessage != null ) {
			errorMessage.enabled = false;
		}
		
		// c is the 1-based rank of the next row. localEntryIndex is the 0-based row of the local
		// player, used for the final selection.
		int c = 1;
		ProfileManager profileManager = GameApp.Instance.ProfileManager;
		LocalProfile localProfile = profileManager.PlayerProfile;
		long localScore = localProfile.EndlessModeScore( planet, mission);
		bool isStripe = true;
		bool higherThanFriend = false;
		int localEntryIndex = 0;
		GServeManager gserveManager = GameApp.Instance.GServeManager;
        // Ranks are shown only when logged in through Facebook or Game Center. Otherwise every
        // rank is empty and a social prompt row is appended after the scores.
        bool facebookOrGameCenter = gserveManager.IsLoggedInWithFacebook() || gserveManager.IsLoggedInWithGameCenter();
        string rankString = facebookOrGameCenter ? c.ToString() : string.Empty;
		
		BroListManager broListManager = GameApp.Instance.BroListManager;
		broListManager.OrderFriends(planet, mission);
		foreach (RemoteProfile profile in broListManager.GetOrderedFriendList)
		{
			long score = profile.EndlessModeScore(planet, mission);
			if (score > 0)
			{
				// The player is inserted once, just before the first friend they strictly beat, so
				// a tie places the player after the friend. Example: friends at 500 and 300 and a
				// local 400 give rank 1 friend, rank 2 player (row 1), rank 3 friend.
				if (!higherThanFriend && (localScore > score))
				{
				    rankString = facebookOrGameCenter ? c.ToString() : string.Empty;
					AddEntry(rankString, localProfile.GetProfilePic(), localProfile.BroCharacter, LeaderboardUtilities.GetBestAlias(), LeaderboardUtilities.FormatScore(localScore), Color.green, isStripe);
					localEntryIndex = c - 1;
					c++;
					isStripe = !isStripe;
					higherThanFriend = true;
				}
				
				rankString = facebookOrGameCenter ? c.ToString() : string.Empty;
				AddEntry(rankString, profile.GetProfilePic(), profile.BroCharacter, profile.GetAlias(), LeaderboardUtilities.FormatScore(score), Color.white, isStripe);
				c++;
				isStripe = !isStripe;
			}
		}

		// A player who beats no friend goes last.
		if (!higherThanFriend)
		{
		    rankString = facebookOrGameCenter ? c.ToString() : string.Empty;
			AddEntry(rankString, localProfile.GetProfilePic(), localProfile.BroCharacter, LeaderboardUtilities.GetBestAlias(), LeaderboardUtilities.FormatScore(localScore), Color.green, isStripe);
			localEntryIndex = c - 1;
		}
		
		if( ! facebookOrGameCenter )
        {
			AddSocialEntry();
		}
		
		int count = tableInstance.GetRowCount(0);
		// Fewer than 3 rows sets a minimum of 2 visible rows, and vertical scrolling turns on only
		// beyond 3 rows.
		tableInstance.RowMin = (count < 3 ) ? 2 : 1;
		tableInstance.RowMax = 2;
		tableInstance.scrollY = ( count > 3 );
		tableInstance.SetSelection( 0, localEntryIndex );

	}
	
	void Update ()
	{
		
	}
	
	void AddEntry(string rank, Texture2D profilePic, BroCharacterType broCharacterType, string name, string score, Color color, bool stripe)
	{
		GameObject entryInstance = (GameObject)Instantiate(leaderboardItemPrefab);
		
		tableInstance.AddItem(entryInstance, 0, false);
		
		LeaderboardItem item = entryInstance.GetComponent<LeaderboardItem>();
		if (item != null)
		{
			item.Init(rank, profilePic, broCharacterType, name, score, color, stripe);
		}
	}
	
	void AddSocialEntry() {
		GameObject entryInstance = (GameObject)Instantiate( socialItemPrefab );
		tableInstance.AddItem( entryInstance, 0, false );
	}
	
	void GameCenterScoresLoaded (List<GameCenterScore> scores) {
		// Both handlers are detached first, so each request is answered once whether it succeeds
		// or fails.
		GameCenterManager.scoresLoaded -= GameCenterScoresLoaded;
		GameCenterManager.retrieveScoresFailed -= GameCenterScoresFailed;
		if (scores == null) {
			return; // if it was nil it will be reported to GameCenterManager.retrieveScoresFailed
		}
		
		bool isStripe = true;
		int localIndex = 0;
		for (int i = 0; i < scores.Count; i++)
		{
		    GameCenterScore gcScore = scores[i];
			// Friend rows take their picture and character from the friend whose alias matches the
			// Game Center alias. Any non-friend score is drawn as the local player in green.
			if (gcScore.isFriend)
			{
				BroCharacterType gcBroCharacter = BroCharacterType.None;
				Texture2D gcProfilePic = null;
				foreach (RemoteProfile profile in GameApp.Instance.BroListManager.GetOrderedFriendList)
				{
					if (profile.GetAlias().Equals(gcScore.alias))
					{
						gcBroCharacter = profile.BroCharacter;
						gcProfilePic = profile.GetProfilePic();
						break;
					}
				}
				AddEntry(gcScore.rank.ToString(), gcProfilePic, gcBroCharacter, gcScore.alias, LeaderboardUtilities.FormatScore(gcScore.value), Color.white, isStripe);
			}
			else
			{
			    ProfileManager profileManager = GameApp.Instance.ProfileManager;
				LocalProfile localProfile = profileManager.PlayerProfile;
				AddEntry(gcScore.rank.ToString(), localProfile.GetProfilePic(), localProfile.BroCharacter, gcScore.alias, LeaderboardUtilities.FormatScore(gcScore.value), Color.green, isStripe);
				if (i > 0)
				{
					localIndex = i - 1;
				}
			}
			
			isStripe = !isStripe;
		}
		
		int count = tableInstance.GetRowCount(0);
		tableInstance.RowMin = (count < 3 ) ? 2 : 1;
		tableInstance.RowMax = 2;
		tableInstance.scrollY = ( count > 3 );
		tableInstance.SetSelection( 0, localIndex );
	}
	
	void GameCenterScoresFailed (string error) {
		GameCenterManager.scoresLoaded -= GameCenterScoresLoaded;
		GameCenterManager.retrieveScoresFailed -= GameCenterScoresFailed;
		
		if( errorMessage != null ) {
			errorMessage.enabled = true;
			errorMessage.text = Localization.instance.Get( "Wrapup_GameCenter_Error" );
		}
	}
	
} // Class:LeaderboardTable
