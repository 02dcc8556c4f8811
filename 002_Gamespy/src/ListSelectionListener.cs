/// <summary>
/// Told by a list selection whenever the selected indices change.
/// </summary>
public interface ListSelectionListener
{
	void ValueChanged(ListSelectionEvent e);
}
