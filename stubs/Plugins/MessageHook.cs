// Stand-in for the maker's multiplayer message hook: the packets that a transport receives are
// passed to the handler the game set.
public static class MessageHook
{
	public delegate void MessageHandler(byte[] message);

	static MessageHandler handler;

	public static void SetMessageHandler(MessageHandler messageHandler)
	{
		handler = messageHandler;
	}

	public static void ReceiveMessage(byte[] message)
	{
		MessageHandler current = handler;
		if (current != null)
			current(message);
	}
}
