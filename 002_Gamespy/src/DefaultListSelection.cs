/*
 * Records which list indices are selected in a BitSet according to the chosen ListSelectionMode,
 * along with the anchor and lead indices of the latest interval call. Add, Set and Remove store
 * anchor and lead first and then change bits; in multiple-interval mode they reorder the pair so
 * the BitSet gets the lower index first. Listeners are kept in a list in registration order.
 */
using System;
using System.Collections.Generic;

public class DefaultListSelection : ListSelection
{
	private ListSelectionMode selectionMode;
	private BitSet bitSet;
	private int anchorIndex;
	private int leadIndex;

	private List<ListSelectionListener> listeners;
	
	public DefaultListSelection(ListSelectionMode selectionMode)
	{
		this.selectionMode = selectionMode;
		this.bitSet = new BitSet();
		// -1 means no anchor or lead has been set yet; ClearSelection does not reset these values.
		this.anchorIndex = -1;
		this.leadIndex = -1;
		
		this.listeners = new List<ListSelectionListener>();
	}

	public void AddListSelectionListener(ListSelectionListener l)
	{
        listeners.Add(l);
	}
	
	public void AddSelectionInterval(int index0, int index1)
	{
		anchorIndex = index0;
		leadIndex = index1;

		switch(selectionMode)
		{
		case ListSelectionMode.MultipleIntervalSelection:
			// Reversed pairs are swapped, so (5, 2) marks the same range as (2, 5) while anchor
			// stays 5 and lead 2.
			if(index0 <= index1)
			{
				bitSet.Set(index0, index1);
			}
			else
			{
				bitSet.Set(index1, index0);
			}
			break;
		case ListSelectionMode.SingleIntervalSelection:
			throw new NotImplementedException();
		case ListSelectionMode.SingleSelection:
			// In single mode this delegates, and SetSelectionInterval keeps only index1, so adding
			// (2, 5) leaves just 5 selected and clears any earlier selection.
			SetSelectionInterval(index0, index1);
			break;
		}
	}
	
	public void ClearSelection()
	{
		bitSet.Clear();
	}
	
	public int GetAnchorSelectionIndex()
	{
		return anchorIndex;
	}
	
	public int GetLeadSelectionIndex()
	{
		return leadIndex;
	}
	
	public int GetMaxSelectionIndex()
	{
		throw new NotImplementedException();
	}
	
	public int GetMinSelectionIndex()
	{
		throw new NotImplementedException();
	}
	
	public ListSelectionMode GetSelectionMode()
	{
		return selectionMode;
	}

	public void InsertIndexInterval(int index, int length, bool before)
	{
		throw new NotImplementedException();
	}
	
	public bool IsSelectedIndex(int index)
	{
		return bitSet.Get(index);
	}
	
	public bool IsSelectionEmpty()
	{
		return bitSet.IsEmpty;
	}

	public void RemoveIndexInterval(int index0, int index1)
	{
		throw new NotImplementedException();
	}
	
	public void RemoveListSelectionListener(ListSelectionListener l)
	{
		listeners.Remove(l);
	}
	
	public void RemoveSelectionInterval(int index0, int index1)
	{
		anchorIndex = index0;
		leadIndex = index1;
		
		switch(selectionMode)
		{
		case ListSelectionMode.MultipleIntervalSelection:
			if(index0 <= index1)
			{
				// The false argument clears the bits in the range instead of setting them, leaving
				// selections outside it untouched.
				bitSet.Set(index0, index1, false);
			}
			else
			{
				bitSet.Set(index1, index0, false);
			}
			break;
		case ListSelectionMode.SingleIntervalSelection:
			throw new NotImplementedException();
		case ListSelectionMode.SingleSelection:
			throw new NotImplementedException();
		}
	}
	
	public void SetAnchorSelectionIndex(int index)
	{
		anchorIndex = index;
	}
	
	public void SetLeadSelectionIndex(int index)
	{
		leadIndex = index;
	}
	
	public void SetSelectionInterval(int index0, int index1)
	{
		anchorIndex = index0;
		leadIndex = index1;
		
		switch(selectionMode)
		{
		case ListSelectionMode.MultipleIntervalSelection:
			if(index0 <= index1)
			{
				bitSet.Set(index0, index1, true);
			}
			else
			{
				bitSet.Set(index1, index0, true);
			}
			break;
		case ListSelectionMode.SingleIntervalSelection:
			throw new NotImplementedException();
		case ListSelectionMode.SingleSelection:
            // Clearing first keeps at most one selected index; the lead, index1, is the one kept.
            bitSet.Clear();
			bitSet.Set(index1);
			break;
		}
	}
	
	public void SetSelectionMode(ListSelectionMode selectionMode)
	{
		throw new NotImplementedException();
	}
}
