/// <summary>
/// Receiver of a user's notifications; WELBELIXUser.RegisterDelegateObject registers each method
/// under the user's pointer and the method's name.
/// </summary>
public interface WELBELIXUserDelegateInterface
{
	void ReceiveNotifySummaryDataLoadedFromServer(WELBELIXUser srcUser, WELBELIXServerObject.ErrorCode resultStatus);
	void ReceiveNotifyPublicDataLoadedFromServer(WELBELIXUser srcUser, WELBELIXServerObject.ErrorCode resultStatus);
	void ReceiveNotifyPrivateDataLoadedFromServer(WELBELIXUser srcUser, WELBELIXServerObject.ErrorCode resultStatus);
	void ReceiveNotifyTamperingDetected(WELBELIXUser srcUser, WELBELIXServerObject.ErrorCode resultStatus);
}
