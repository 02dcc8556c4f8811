using UnityEngine;

/// <summary>
/// Carries the list that changed and the index range passed in. No check is made that firstIndex
/// does not exceed lastIndex.
/// </summary>
public class ListSelectionEvent
{
    private ListSelection source;
    private int firstIndex;
    private int lastIndex;

    public ListSelectionEvent(ListSelection source, int firstIndex, int lastIndex)
    {
        this.source = source;
        this.firstIndex = firstIndex;
        this.lastIndex = lastIndex;
    }

    public ListSelection Source
    {
        get { return source; }
    }

    /// Points to index of first retrieved element.
    public int FirstIndex
    {
        get { return firstIndex; }
    }

    /// Points to the index of the last index that was retrieved.
    public int LastIndex
    {
        get { return lastIndex; }
    }
}
