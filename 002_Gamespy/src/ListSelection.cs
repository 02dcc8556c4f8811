/// <summary>
/// The selection state of a list, shared by the list and its rows: which indices are selected,
/// the anchor and lead of the last change, and the listeners told of changes.
/// </summary>
public interface ListSelection
{
	void AddListSelectionListener(ListSelectionListener l);
	void AddSelectionInterval(int index0, int index1);
	void ClearSelection();
	int GetAnchorSelectionIndex();
	int GetLeadSelectionIndex();
	int GetMaxSelectionIndex();
	int GetMinSelectionIndex();
	ListSelectionMode GetSelectionMode();
	void InsertIndexInterval(int index, int length, bool before);
	bool IsSelectedIndex(int index);
	bool IsSelectionEmpty();
	void RemoveIndexInterval(int index0, int index1);
	void RemoveListSelectionListener(ListSelectionListener l);
	void RemoveSelectionInterval(int index0, int index1);
	void SetAnchorSelectionIndex(int index);
	void SetLeadSelectionIndex(int index);
	void SetSelectionInterval(int index0, int index1);
	void SetSelectionMode(ListSelectionMode selectionMode);
}
