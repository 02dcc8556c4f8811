/// <summary>
/// Receiver of the notifications every server object sends when a write to or a read from the
/// server has finished.
/// </summary>
public interface WELBELIXServerObjectDelegateInterface
{
	void ReceiveNotifyObjectFinishedSendToServer(WELBELIXServerObject srcObject);
	void ReceiveNotifyObjectFinishedGetFromServer(WELBELIXServerObject srcObject);
}
