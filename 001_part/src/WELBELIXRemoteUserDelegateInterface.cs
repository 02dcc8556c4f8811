/// <summary>
/// Receiver of a remote user's notifications: the user ones and the friend's presence changes.
/// </summary>
public interface WELBELIXRemoteUserDelegateInterface : WELBELIXUserDelegateInterface
{
	void ReceiveNotifyFriendChangedPresenceStatus(WELBELIXRemoteUser srcUser);
}
