/// <summary>
/// Receiver of the local user's notifications: logins and logouts on each social network, friend
/// list updates, and the conflicts between the local user and an account on the server.
/// </summary>
public interface WELBELIXLocalUserDelegateInterface
{
	void ReceiveNotifyUserLogin(WELBELIXLocalUser user, WELBELIXServerObject.ErrorCode socialNetworkResultCode, int snType);
	void ReceiveNotifyFriendListUpdated(WELBELIXLocalUser user, WELBELIXServerObject.ErrorCode socialNetworkResultCode, int snType);
	void ReceiveNotifyUserChanged(WELBELIXLocalUser user, WELBELIXRemoteUser newUser, int snType);
	void ReceiveNotifyLoggedOutOfNetwork(WELBELIXLocalUser user, WELBELIXServerObject.ErrorCode socialNetworkResultCode, int snType);
	void ReceiveNotifyLoggedOutOfAllNetworks(WELBELIXLocalUser user);
	void ReceiveNotifySessionConflict(WELBELIXLocalUser user, WELBELIXRemoteUser serverVersionUser, int snType);
	void ReceiveNotifyAvatarConflict(WELBELIXLocalUser user, WELBELIXRemoteUser alternateAvatarUser, int snType);
	void ReceiveNotifySessionInvalid(WELBELIXLocalUser user);
}
