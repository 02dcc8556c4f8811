/// <summary>
/// Told by a RemoteProfile whenever its hire status changes.
/// </summary>
public interface BroStatusListener
{
	void StatusChanged(BroStatusEvent e);
}
