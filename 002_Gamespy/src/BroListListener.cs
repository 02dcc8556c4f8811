/// <summary>
/// Told by the BroListManager whenever its list of bros is rebuilt or cleared.
/// </summary>
public interface BroListListener
{
	void ListChanged(BroListEvent e);
}
