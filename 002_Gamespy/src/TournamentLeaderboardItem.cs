/*
 * A leaderboard row that extends LeaderboardItem with an add-friend button. Init destroys the
 * button when no Game Center id is given. Pressing the button opens the friend-request controller
 * for that id and then reloads Game Center friends.
 */
using UnityEngine;

public class TournamentLeaderboardItem : LeaderboardItem
{
	public GameObject 	addButton;
	
	private string gameCenterId;
	
	public void Init(string rank, Texture2D profilePic, BroCharacterType broCharacterType, string name, string score, Color32 color, bool stripe, string gameCenterId)
    {
		Init(rank, profilePic, broCharacterType, name, score, color, stripe);
		
		this.gameCenterId = gameCenterId;
		if(addButton != null && gameCenterId == null)
		{
			Destroy(addButton);
		}
    }
	
	private void AddButtonPressed()
	{
		string[] addList = new string[1];
		addList[0] = gameCenterId;
		GameCenterMultiplayerBinding.showFriendRequestController(null, addList);
		GameApp.Instance.ReloadGameCenterFriends(20f, 3);
	}
}
