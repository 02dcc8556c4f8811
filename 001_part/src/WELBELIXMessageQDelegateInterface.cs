/// <summary>
/// Receiver of a message queue's notifications: messages arrived, and outgoing acknowledgements
/// sent.
/// </summary>
public interface WELBELIXMessageQDelegateInterface
{
	void ReceiveNotifyMessagesReceived(WELBELIXMessageQueue msgQ, int numMessages);
	void ReceiveNotifyOutgoingMessagesSent(WELBELIXMessageQueue msgQ, int numMessages);
}
