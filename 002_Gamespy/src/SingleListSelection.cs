/*
 * Keeps at most one selected list index, with -1 meaning nothing is selected, and notifies
 * registered listeners when it changes. Setting or adding an interval selects only its second
 * index. Removing an interval clears the selection if the index falls inside the range. Each
 * change fires an event whose first and last index are the one affected index, so moving from 3 to
 * 5 sends (3,3) and then (5,5).
 */
using System.Collections.Generic;

public class SingleListSelection : ListSelection
{
	/// <summary>
	/// -1 means no selection; the anchor, lead, min and max getters all return this single value.
	/// </summary>
	private int selectedIndex;
	private List<ListSelectionListener> listeners;

	public SingleListSelection()
	{
		selectedIndex = -1;
		listeners = new List<ListSelectionListener>();
	}

	#region ListSelection implementation

	public void AddListSelectionListener (ListSelectionListener l)
	{
		listeners.Add(l);
	}

	/// <summary>
	/// Adding acts as replacing, since only one index can be selected at a time.
	/// </summary>
	public void AddSelectionInterval (int index0, int index1)
	{
		SetSelectionInterval(index0, index1);
	}

	public void ClearSelection ()
	{
		if (selectedIndex != -1)
		{
			int oldIndex = selectedIndex;
			selectedIndex = -1;
			FireValueChanged(oldIndex, oldIndex);
		}
	}

	public int GetAnchorSelectionIndex ()
	{
		return selectedIndex;
	}

	public int GetLeadSelectionIndex ()
	{
		return selectedIndex;
	}

	public int GetMaxSelectionIndex ()
	{
		return selectedIndex;
	}

	public int GetMinSelectionIndex ()
	{
		return selectedIndex;
	}

	public ListSelectionMode GetSelectionMode ()
	{
		return ListSelectionMode.SingleSelection;
	}

	public void InsertIndexInterval (int index, int length, bool before)
	{
	}

	public bool IsSelectedIndex (int index)
	{
		return selectedIndex == index;
	}

	public bool IsSelectionEmpty ()
	{
		return selectedIndex == -1;
	}

	public void RemoveIndexInterval (int index0, int index1)
	{
	}

	public void RemoveListSelectionListener (ListSelectionListener l)
	{
		listeners.Remove(l);
	}

	public void RemoveSelectionInterval (int index0, int index1)
	{
		if (selectedIndex != -1)
		{
			int oldIndex = selectedIndex;
			// The bounds may come in either order, so (7,2) clears a selection of 4 just as (2,7)
			// does.
			if (index0 <= index1)
			{
				if (index0 <= selectedIndex && selectedIndex <= index1)
				{
					selectedIndex = -1;
				}
			}
			else
			{
				if (index1 <= selectedIndex && selectedIndex <= index0)
				{
					selectedIndex = -1;
				}
			}
			
			if (oldIndex != selectedIndex)
			{
				FireValueChanged(oldIndex, oldIndex);
			}
		}
	}

	public void SetAnchorSelectionIndex (int index)
	{
	}

	public void SetLeadSelectionIndex (int index)
	{
	}

	public void SetSelectionInterval (int index0, int index1)
	{
		
		// index0 is ignored. Passing -1 clears the selection and fires an event only for the old
		// index.
		if (index1 != selectedIndex)
		{
			int oldIndex = selectedIndex;
			selectedIndex = index1;
			if (oldIndex != -1)
			{
				FireValueChanged(oldIndex, oldIndex);
			}
			if (selectedIndex != -1)
			{
				FireValueChanged(selectedIndex, selectedIndex);
			}
		}
	}

	public void SetSelectionMode (ListSelectionMode selectionMode)
	{
	}

	#endregion

	void FireValueChanged(int firstIndex, int lastIndex)
	{
		ListSelectionEvent evnt = new ListSelectionEvent(this, firstIndex, lastIndex);
		foreach (ListSelectionListener listener in listeners)
		{
			listener.ValueChanged(evnt);
		}
	}
}
