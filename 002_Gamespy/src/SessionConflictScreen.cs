/*
 * Fills two label groups, one from the local user and one from the remote user, with each user's
 * level, warbucks, xplodium, device model and last-played values.
 */
using UnityEngine;

public class SessionConflictScreen : MonoBehaviour {

	public SessionConflictLabelGroup localPlayer;
	public SessionConflictLabelGroup remotePlayer;

	// Use this for initialization
	public void Init (WELBELIXUser localUser, WELBELIXUser remoteUser) {
		InitLableGroupFromUser(localPlayer, localUser);
		InitLableGroupFromUser(remotePlayer, remoteUser);
	}

	/// <summary>
	/// Both groups and all five of their labels must be assigned before Init runs, or these
	/// assignments fail.
	/// </summary>
	private static void InitLableGroupFromUser( SessionConflictLabelGroup labelGroup, WELBELIXUser user ) {
		labelGroup.playerLevelLabel.text = Profile.LoadLevelAttr(user);
		labelGroup.warbucksLabel.text = PlayerData.LoadWarbuckAttr(user);
		labelGroup.xplodiumLabel.text = PlayerData.LoadXplodiumAttr(user);
		labelGroup.deviceNameLabel.text = PlayerData.LoadDeviceModelAttr(user);
		labelGroup.lastPlayedLabel.text = Profile.LoadLastPlayedAttr(user);
	}
	
}
