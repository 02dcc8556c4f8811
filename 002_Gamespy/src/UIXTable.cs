/*
 * A scrollable grid of UI items, laid out as columns of rows, that the user can drag horizontally
 * between columns and vertically within the selected column. Each column is a pair of GameObjects:
 * a "scale" object placed at spacingX times the column index under one shared pivot, and a child
 * "pivot" that holds the item objects at spacingY times the row index. Selecting a cell springs
 * the shared pivot and the column pivot so that the cell sits at the reference point. OnPress and
 * OnDrag turn touch input into a scroll mode and, on release, snap to the nearest cell.
 * UpdateItemState activates columns, rows and colliders by their offset from the selection, and
 * LateUpdate keeps the scroll bars and arrows in step every frame.
 */
using UnityEngine;

using System.Collections.Generic;
using System;
using System.Linq;
 
[AddComponentMenu("Scripts/UI/UIXTable")]
public class UIXTable : MonoBehaviour
{
	/// <summary>
	/// Static, so one value is shared by every table. It is compared with differences between
	/// ScreenToWorldPoint results, so it is in world units, not pixels.
	/// </summary>
	public static float touchThreshold =40f;
	
	/// <summary>
	/// A drag stays in None until it passes touchThreshold on one axis. It then keeps that axis
	/// until release.
	/// </summary>
	enum ScrollMode
	{
		None,
		Horizontal,
		Vertical
	}

    /// <summary>
    /// Standard toggles each cached Collider directly. SendMessages broadcasts "EnableColliders" to
    /// the item's hierarchy instead.
    /// </summary>
    public enum ColliderManagementType
    {
        Standard,
        SendMessages
    }

    /// <summary>
    /// The reference point for the layout. Start puts the shared pivot at its world position, and
    /// the proximity scale components measure against it. It falls back to this object's transform.
    /// </summary>
    public Transform center;
    public bool scaleSelectedItem = true;
	/// <summary>
	/// Distances between neighbouring columns and rows in local units. Column i sits at x =
	/// spacingX * i and row i at y = spacingY * i.
	/// </summary>
	public int spacingX;
	public int spacingY;
	
	public UIScrollBar scrollBarX;
	public UIScrollBar scrollBarY;
	
	public ControlStateController leftScrollArrow;
	public ControlStateController rightScrollArrow;

	public bool scrollX = true;
	public bool scrollY = true;

    /// <summary>
    /// Selection limits; -1 turns a limit off. Min values are the lowest index SetSelection allows.
    /// Max values are counted back from the end, so the highest column allowed is columns.Count -
    /// ColumnMax, and rows work the same way.
    /// </summary>
    public int ColumnMin = -1;
    public int ColumnMax = -1;
    public int RowMin = -1;
    public int RowMax = -1;

	/// <summary>
	/// Scales the drag speed into a look-ahead distance. On release, the snap picks the cell
	/// nearest to where the content would have coasted, not where it stopped.
	/// </summary>
	public float speedCoeff = 0.1f;
	
	public delegate void OnSelectionChange();
	public event OnSelectionChange SelectionChangeEvent;
	
	/// <summary>
	/// Offsets from the selection whose objects stay active. For columns, 0 is the selected column.
	/// For rows, 1 is the selected row. A null or empty array leaves every object active.
	/// </summary>
	public int[] visibleColumns;
	public int[] visibleRows;

    /// <summary>
    /// Offsets, measured like visibleColumns and visibleRows, whose items keep their colliders
    /// enabled. AddItem and InsertItem cache colliders only while this array is non-empty.
    /// </summary>
    public int[] activeColliderColumns;
    public int[] activeColliderRows;
    public ColliderManagementType colliderManagementType = ColliderManagementType.Standard;
	
    /// <summary>
    /// Column order here is the display order. Index i is placed at spacingX * i by RepositionAll.
    /// </summary>
    private List<TableColumn> columns = new List<TableColumn>();

    /// <summary>
    /// Parent of every column's scale object, created by Start. pivotX is its local x when created.
    /// Subtracting spacingX * selectedCol from pivotX brings the selected column onto center.
    /// </summary>
    private Transform pivot;
	private float pivotX;
	
	/// <summary>
	/// Index into columns. Each column remembers its own selected row in TableColumn.selection.
	/// </summary>
	private int selectedCol;
	/// <summary>
	/// World positions of the press and the latest drag sample. Their difference decides the scroll
	/// mode.
	/// </summary>
	private Vector2 firstTouch;
	private Vector2 lastTouch;
	private ScrollMode scrollMode = ScrollMode.None;
	
	/// <summary>
	/// Smoothed drag velocity in world units per fixed time step. OnPress resets it, and the
	/// release snap uses it.
	/// </summary>
	private float speedX;
	private float speedY;
	private float realTimeDelta;
	
	/// <summary>
	/// Creates the shared pivot only once, so AddColumn and InsertColumn can call this early.
	/// Unity's own later call then creates nothing new.
	/// </summary>
	void Start()
	{
        if (center == null)
        {
            center = transform;
        }
	    if (pivot == null)
		{
            GameObject p = new GameObject("Columns");
            pivot = p.transform;
			pivot.parent = transform;
			pivot.position = center.position;
			pivot.localScale = new Vector3(1,1,1);
			pivot.localEulerAngles = new Vector3(0,0,0);
			// Recorded after parenting, so this is the local x that corresponds to column 0 being
			// selected.
			pivotX = pivot.localPosition.x;
		}
        if (leftScrollArrow != null)
        {
            leftScrollArrow.DismissImmediate();
        }
        if (rightScrollArrow != null)
        {
            rightScrollArrow.DismissImmediate();
        }
	}

    /// <summary>
    /// Runs after the springs and drags of the frame, so the scroll bars read final positions.
    /// </summary>
    void LateUpdate()
    {
        UpdateScrollBars();
    }

	public int GetColumnsCount()
	{
		return columns.Count;
	}
	
	/// <summary>
	/// Stores the caller's array reference, not a copy, so later edits to that array take effect on
	/// the next UpdateItemState.
	/// </summary>
	public void SetVisibleColumns(ref int[] columns)
	{
		visibleColumns = columns;	
	}

    /// <summary>
    /// Two passes over the columns. The first activates or deactivates whole columns by their
    /// offset from selectedCol and then filters their rows. The second enables or disables
    /// colliders. Each pass is skipped when its offset array is null or empty.
    /// </summary>
    public void UpdateItemState()
    {
        if (visibleColumns != null && visibleColumns.Length > 0)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                TableColumn col = columns[i];
                // Example: with selectedCol 3, column 2 has offset -1 and column 3 has offset 0.
                // visibleColumns {-1,0,1} therefore keeps columns 2 to 4 active.
                int relativeIndex = i - selectedCol;
                bool visible = Array.Exists(visibleColumns, (index) => { return index == relativeIndex; });
                if (visible)
                {
                    if (!col.pivot.active)
                    {
                        col.pivot.SetActiveRecursively(true);
                    }
                    UpdateVisibleRows(col);
                }
                else
                {
                    if (col.pivot.active)
                    {
                        col.pivot.SetActiveRecursively(false);
                    }
                }
            }
        }
        if (activeColliderColumns != null && activeColliderColumns.Length > 0)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                TableColumn col = columns[i];
                int relativeIndex = i - selectedCol;
                bool activeCollider = Array.Exists(activeColliderColumns, (index) => { return index == relativeIndex; });
                // When row offsets are also given, they alone decide which rows keep colliders.
                // The column offset computed above only matters when no row offsets are given.
                if (activeColliderRows != null && activeColliderRows.Length > 0)
                {
                    UpdateActiveColliderRows(col);
                }
                else
                {
                    for (int j = 0; j < col.rows.Count; j++)
                    {
                        SetCollidersActive(col.rows[j], activeCollider);
                    }
                }

            }

        }
    }

    /// <summary>
    /// Deactivates rows whose offset is not listed, using the same offset rule as
    /// UpdateActiveColliderRows.
    /// </summary>
    private void UpdateVisibleRows(TableColumn column)
    {
        if (visibleRows != null && visibleRows.Length > 0)
        {
            for (int i = 0; i < column.rows.Count; i++)
            {
                GameObject row = column.rows[i].entryTransform.gameObject;
                // The +1 makes the selected row offset 1. Example: with selection 3, row 2 has
                // offset 0 and row 4 has offset 2, so visibleRows {0,1,2} shows the selected row
                // and one row on each side.
                int relativeIndex = i - column.selection + 1;
                bool visible = Array.Exists(visibleRows, (index) => { return index == relativeIndex; });
                if (visible)
                {
                    if (!row.active)
                    {
                        row.SetActiveRecursively(true);
                    }
                }
                else
                {
                    if (row.active)
                    {
                        row.SetActiveRecursively(false);
                    }
                }
            }
        }
    }

    private void UpdateActiveColliderRows(TableColumn column)
    {
        if (activeColliderRows != null && activeColliderRows.Length > 0)
        {
            for (int i = 0; i < column.rows.Count; i++)
            {
                int relativeIndex = i - column.selection + 1;
                bool activeCollider = Array.Exists(activeColliderRows, (index) => { return index == relativeIndex; });
                if (activeCollider)
                {
                    SetCollidersActive(column.rows[i], true);
                }
                else
                {
                    SetCollidersActive(column.rows[i], false);
                }
            }
        }
    }

    /// <summary>
    /// Enables or disables the colliders of a row if their state changes,
    /// either directly or by message, depending on the collider management type.
    /// </summary>
    /// <param name="row">the row</param>
    /// <param name="collidersActve">whether the colliders should be active</param>
    private void SetCollidersActive(TableRow row, bool collidersActve)
    {
        // The cached flag skips rows already in the wanted state, so repeated calls from
        // UpdateItemState don't touch the colliders again.
        if (row.collidersActive != collidersActve)
        {
            row.collidersActive = collidersActve;
            if (colliderManagementType == ColliderManagementType.Standard)
            {
                Collider[] colliders = row.entryColliders;
                if (colliders != null && colliders.Length > 0)
                {
                    for (int j = 0; j < colliders.Length; j++)
                    {
                        if (colliders[j] != null)
                        {
                            colliders[j].enabled = collidersActve;
                        }
                    }
                }
            }
            else
            {
                // DontRequireReceiver lets items without an EnableColliders handler ignore the
                // message without an error.
                row.entryTransform.BroadcastMessage("EnableColliders", collidersActve, SendMessageOptions.DontRequireReceiver);
            }
            
        }
    }

    /// <summary>
    /// Returns the ID of the selected row in the selected column.
    /// </summary>
	public object GetSelectedItemId()
	{
		if (selectedCol >= 0 && selectedCol < columns.Count &&
				columns[selectedCol].selection >= 0 &&
				columns[selectedCol].selection < columns[selectedCol].rows.Count)
        {
			return columns[selectedCol].rows[columns[selectedCol].selection].entryId;
        }
		
		return null;
	}

    /// <summary>
    /// Returns the ID of the row in <paramref name="column"/>.
    /// </summary>
    /// <param name="column">the index of the column</param>
    /// <param name="row">the index of the row</param>
	public object GetItemId(int column, int row)
	{
		if (column >= 0 && column < columns.Count &&
		    row >= 0 && row < columns[column].rows.Count)
        {
			return columns[column].rows[row].entryId;
        }
		return null;
	}

    /// <summary>
    /// Returns the number of rows in <paramref name="column"/>.
    /// </summary>
    /// <param name="column">the index of the column</param>
	public int GetRowCount( int column )
	{
		if ( column >= 0 && column < columns.Count )
			return columns[column].rows.Count;
		return 0;
	}

    /// <summary>
    /// Returns the object for the element with ID <paramref name="itemId"/>.
    /// </summary>
    /// <param name="itemId">the ID of the element</param>
	public GameObject GetItemInstance(object itemId)
	{
		int col = 0;
		int row = 0;
		if (Find(itemId, ref col, ref row))
        {
			return columns[col].rows[row].entryTransform.gameObject;
        }
		return null;
	}

    public GameObject GetItemInstance(int col, int row)
    {
        if (col < GetColumnsCount() && row < GetRowCount(col))
        {
            return columns[col].rows[row].entryTransform.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Replaces the ID <paramref name="itemId"/> of an element with <paramref name="replacementId"/>.
    /// </summary>
    /// <param name="itemId">the ID to replace</param>
    /// <param name="replacementId">the new ID</param>
	public void ReplaceItemId(object itemId, object replacementId)
	{
		int col = 0;
		int row = 0;
		if (Find (itemId, ref col, ref row))
		{
			columns[col].rows[row].entryId = replacementId;
		}
	}
	
	/// <summary>
	/// Scans columns from left to right and rows from top to bottom, and returns the first entry
	/// whose entryId Equals itemId. col and row are written only when a match is found.
	/// </summary>
	public bool Find(object itemId, ref int col, ref int row)
	{
		for(int i = 0; i < columns.Count; i++)
		{
			TableColumn c = columns[i];
			for (int j = 0; j < c.rows.Count; j++)
			{
				if (c.rows[j].entryId.Equals(itemId))
				{
					col = i;
					row = j;
					return true;
				}
			}
		}
        return false;
	}
	
	/// <summary>
	/// Clamps the requested column and row to the min/max limits and the actual counts, moves
	/// everything into place, and raises SelectionChangeEvent on every call, even if nothing
	/// changed.
	/// </summary>
	public void SetSelection(int column, int selection)
	{
        if (ColumnMin > -1 && column < ColumnMin)
        {
            column = ColumnMin;
        }
        // Example: with 6 columns and ColumnMax 2, any column above 4 becomes 4. Mathf.Max keeps
        // the result at 0 or above when ColumnMax exceeds the count.
        if (ColumnMax > ColumnMin && column > columns.Count - ColumnMax)
        {
            column = Mathf.Max(0, columns.Count - ColumnMax);
        }
		// An index still out of range after clamping falls back to 0. With no columns, the block
		// below is skipped.
		selectedCol = column >= 0 && column < columns.Count ? column : 0;
		if (selectedCol < columns.Count)
		{
			TableColumn col = columns[selectedCol];
            if (RowMin != -1 && selection < RowMin)
            {
                selection = RowMin;
            }
            // Example: with 5 rows and RowMax 2, a selection of 4 becomes 3. The following checks
            // then keep the selection inside 0 to Count-1, and an empty column gets 0.
            if (RowMax > RowMin && selection > col.rows.Count - RowMax)
            {
                selection = Mathf.Max(0, col.rows.Count - RowMax);
            }
            if (selection >= col.rows.Count)
            {
                selection = col.rows.Count - 1;
            }
            if(selection < 0)
            {
                selection = 0;
            }
			col.selection = selection;
		}
		
		// Repositioning runs before the event, so handlers see the activation and collider state
		// already updated.
		RepositionAll();
		
		if (SelectionChangeEvent!=null)
			SelectionChangeEvent();
	}
	
	public void GetSelection(ref int column, ref int selection)
	{
		column = selectedCol;
		if (selectedCol >= 0 && selectedCol < columns.Count)
		{
			selection = columns[selectedCol].selection;
		}
	}
	
	public int GetSelectedColumn()
	{
		return selectedCol;
	}
	
	public void RemoveSelectedItem()
	{
		RemoveItem(selectedCol, columns[selectedCol].selection);
	}
	
	public void RemoveItem(object itemId)
	{
		int col = 0;
		int row = 0;
		if(Find(itemId, ref col, ref row))
        {
			RemoveItem(col,row);
        }
	}
	
	/// <summary>
	/// An out-of-range row is ignored, but the layout is still repositioned and the event still
	/// raised.
	/// </summary>
	public void RemoveItem(int col, int row)
	{
		if (col >= columns.Count)
			return;

		TableColumn tableColumn = columns[col];
		if (tableColumn.rows.Count > row)
		{
			Destroy (tableColumn.rows[row].entryTransform.gameObject);
			tableColumn.rows.RemoveAt(row);
			// Keeps the selection on an existing row. Example: with 3 rows and selection 2,
			// removing row 2 leaves 2 rows and selection 1. Removing the last row gives selection
			// 0.
			if (tableColumn.selection >= tableColumn.rows.Count)
			{
				tableColumn.selection = tableColumn.rows.Count - 1;
                if (tableColumn.selection < 0)
                {
                    tableColumn.selection = 0;
                }
			}
		}
		
		RepositionAll();

		if (SelectionChangeEvent != null)
			SelectionChangeEvent();
	}
	
	public void RemoveColumn(int col)
	{
        // Destroys the column's objects before dropping the list entry. If the selected index now
        // points past the end, the selection moves to the last column, or to 0 when none are left.
        RemoveColumn(columns[col]);
        columns.RemoveAt(col);
		if (selectedCol >= columns.Count)
		{
			SetSelection(columns.Count - 1, 0);
		}
        RepositionAll();
	}
	
	/// <summary>
	/// Only the column objects are destroyed. The item objects are moved under the table and are
	/// no longer tracked by it.
	/// </summary>
	public void RemoveColumnKeepItems(int col)
	{
        // Unlike RemoveColumn, this doesn't call RepositionAll unless SetSelection runs. The
        // remaining columns keep their old x positions until the next repositioning.
        RemoveColumnKeepItems(columns[col]);
		columns.RemoveAt(col);
		if (selectedCol >= columns.Count)
		{
			SetSelection(columns.Count - 1, 0);
		}
	}
	
	/// <summary>
	/// Rebuilds the whole layout from the indices. It refreshes item states, places every column
	/// and row at its spacing, and then shifts the shared pivot and the selected column's pivot so
	/// the selected cell is centred. It does nothing when there are no columns.
	/// </summary>
	protected void RepositionAll()
	{
		if (columns.Count == 0)
			return;

        UpdateItemState();

        // Reposition columns
        for (int i = 0; i < columns.Count; i++)
        {
            // A spring component only moves an active object. Inactive ones are placed directly,
            // so they are already in place when they are activated.
            if (columns[i].scale.active)
            {
                SpringPosition sp = SpringPosition.Begin (columns[i].scale, new Vector3(spacingX * i, 0, 0), 13f);
                sp.ignoreTimeScale = true;
            }
            else
            {
                columns[i].scale.transform.localPosition = new Vector3(spacingX * i, 0, 0);
            }
        }

        // Spring position it to the exact location in an instant
        Vector3 pos = pivot.localPosition;
        // Example: with pivotX 0, spacingX 100 and selectedCol 2, the pivot goes to x = -200.
        // Column 2, at x = 200, then lands on center.
        pos.x = pivotX - spacingX * selectedCol;
        if (pivot.gameObject.active)
        {
            SpringPosition.Begin(pivot.gameObject, pos, 13f);
        }
        else
        {
            pivot.transform.localPosition = pos;
        }

        // Reposition rows
        foreach (TableColumn c in columns)
        {
            for (int i = 0; i < c.rows.Count; i++)
            {
                Transform t = c.rows[i].entryTransform;
                if (t.gameObject.active)
                {
                    SpringPosition sp = SpringPosition.Begin(t.gameObject, new Vector3(0, spacingY * i, 0), 13f);
                    sp.ignoreTimeScale = true;
                }
                else
                {
                    t.localPosition = new Vector3(0, spacingY * i, 0);
                }
            }
        }
		TableColumn col = columns[selectedCol];
		
		// Spring position it to the exact location in an instant
		pos = col.pivot.transform.localPosition;
		// Only the selected column's pivot is shifted vertically. Example: with spacingY -80 and
		// selection 3, the pivot goes to y = 240, cancelling row 3's y of -240.
		pos.y = -spacingY * col.selection;

        SpringPosition.Begin(col.pivot, pos, 13f);
    }
	
	/// <summary>
	/// Appends an empty column at the right, placed at spacingX times its index, and returns that
	/// index. It doesn't reposition other objects or raise an event.
	/// </summary>
	public int AddColumn()
	{
        if (pivot == null)
        {
            Start();
        }

        // Constructing a TableColumn creates its scale and pivot GameObjects in the scene right
        // away, so every TableColumn made here is a live pair of objects.
        TableColumn col = new TableColumn();
        columns.Add(col);

        col.rows = new List<TableRow>();

        // position
        col.scale.name = "Column " + (columns.Count - 1) + " Scale";
        col.scale.transform.parent = pivot;
        col.scale.transform.localPosition = new Vector3(spacingX * (columns.Count - 1), 0, 0);
        col.scale.transform.localScale = new Vector3(1, 1, 1);
        col.scale.transform.localEulerAngles = new Vector3(0, 0, 0);
        // The column's scale object gets a proximity scale on the X axis, tied to center, with 0.5
        // to 1.0 limits and a 200 distance.
        if (scaleSelectedItem)
        {
            UIProximityScale pScale = col.scale.AddComponent<UIProximityScale>();
            pScale.minScale = new Vector3(0.5f, 0.5f, 0.5f);
            pScale.maxScale = new Vector3(1.0f, 1.0f, 1.0f);
            pScale.minScaleDistance = 200f;
            pScale.proximityAxis = UIProximityScale.ProximityAxis.X;
            pScale.proximityObject = center;
        }

        col.pivot.name = "Column " + (columns.Count - 1);
        col.pivot.transform.parent = col.scale.transform;
        col.pivot.transform.localPosition = new Vector3(0, 0, 0);
        col.pivot.transform.localScale = new Vector3(1, 1, 1);
        col.pivot.transform.localEulerAngles = new Vector3(0, 0, 0);

        return columns.Count - 1;
	}
	
	/// <summary>
	/// Inserts the column's list entry at the given index, or appends it when the index is past the
	/// end. The new objects are placed at the last slot's x, and the names use the requested index.
	/// Correct positions come only from a later RepositionAll, for example through SetSelection or
	/// InsertItem.
	/// </summary>
	public void InsertColumn(int column)
	{
        if (pivot == null)
        {
            Start();
        }

		TableColumn newColumn = new TableColumn();
		if (column >= columns.Count)
		{
			columns.Add(newColumn);
		}
		else
		{
			columns.Insert(column, newColumn);
		}
		
		newColumn.rows = new List<TableRow>();

        // position
		newColumn.scale.name = "Column " + column + " Scale";
        newColumn.scale.transform.parent = pivot;
        newColumn.scale.transform.localPosition = new Vector3(spacingX * (columns.Count - 1), 0, 0);
        newColumn.scale.transform.localScale = new Vector3(1, 1, 1);
        newColumn.scale.transform.localEulerAngles = new Vector3(0, 0, 0);
        if (scaleSelectedItem)
        {
            UIProximityScale pScale = newColumn.scale.AddComponent<UIProximityScale>();
            pScale.minScale = new Vector3(0.5f, 0.5f, 0.5f);
            pScale.maxScale = new Vector3(1.0f, 1.0f, 1.0f);
            pScale.minScaleDistance = 200f;
            pScale.proximityAxis = UIProximityScale.ProximityAxis.X;
            pScale.proximityObject = center;
        }

        newColumn.pivot.name = "Column " + column;
        newColumn.pivot.transform.parent = newColumn.scale.transform;
        newColumn.pivot.transform.localPosition = new Vector3(0, 0, 0);
        newColumn.pivot.transform.localScale = new Vector3(1, 1, 1);
        newColumn.pivot.transform.localEulerAngles = new Vector3(0, 0, 0);
	}
	
	/// <summary>
	/// Appends an item at the bottom of a column. It re-parents the item under the column pivot and
	/// returns its row index, or -1 for a bad column. It doesn't call RepositionAll or raise
	/// SelectionChangeEvent.
	/// </summary>
	public int AddItem(GameObject itemInstance, int column, object itemId)
	{
		if (column < 0 || column >= columns.Count)
			return -1;

		TableColumn col = columns[column];
		
		// position
		TableRow row = new TableRow();
		col.rows.Add(row);
		
		// data/behavior
		row.entryTransform = itemInstance.transform;
		row.entryId = itemId;
        // Marked active because new items keep whatever collider state they arrived with. The
        // first UpdateItemState that wants them off then really switches them.
        row.collidersActive = true;

        // Load colliders if necessary for managing access to items.
        if (activeColliderColumns != null && activeColliderColumns.Length > 0)
        {
            row.entryColliders = itemInstance.GetComponentsInChildren<Collider>();
        }

        itemInstance.transform.parent = col.pivot.transform;
        // Placed at the new last index, which is Count-1 after the Add above.
        itemInstance.transform.localPosition = new Vector3(0, spacingY * (col.rows.Count - 1), 0);
        itemInstance.transform.localScale = new Vector3(1, 1, 1);
        itemInstance.transform.localEulerAngles = new Vector3(0, 0, 0);
		if (scaleSelectedItem)
		{
			UIProximityScale pScale = itemInstance.AddComponent<UIProximityScale>();
			pScale.minScale = new Vector3(0.5f, 0.5f, 0.5f);
			pScale.maxScale = new Vector3(1.0f, 1.0f, 1.0f);
			pScale.minScaleDistance = 200f;
            pScale.proximityAxis = UIProximityScale.ProximityAxis.Y;
			pScale.proximityObject = center;
		}
		
		return col.rows.Count - 1;
	}
	
	/// <summary>
	/// Like AddItem but at a given index: negative indices become 0 and indices past the end
	/// append. It then repositions everything and raises the event, and returns the row index used.
	/// </summary>
	public int InsertItem(GameObject itemInstance, int column, int row, object itemId)
	{
		if (column < 0 || column >= columns.Count)
			return -1;
		if (row < 0)
		{
			row = 0;
		}
		
		TableColumn col = columns[column];
		
		// position
		TableRow newRow = new TableRow();
		
		// data/behavior
		newRow.entryTransform = itemInstance.transform;
		newRow.entryId = itemId;
        newRow.collidersActive = true;

        // Inserting shifts every later row's index up by one. Their positions and the column's
        // stored selection index are only reconciled by the RepositionAll below.
        if (row >= col.rows.Count)
		{
			col.rows.Add(newRow);
		}
		else
		{
			col.rows.Insert(row, newRow);
		}

        // Load colliders if necessary for managing access to items.
        if (activeColliderColumns != null && activeColliderColumns.Length > 0)
        {
            newRow.entryColliders = itemInstance.GetComponentsInChildren<Collider>();
        }

        itemInstance.transform.parent = col.pivot.transform;
		// Uses the clamped row. When the item was appended beyond the end, RepositionAll moves it
		// to its real index.
		itemInstance.transform.localPosition = new Vector3(0, spacingY * row, 0);
        itemInstance.transform.localScale = new Vector3(1, 1, 1);
        itemInstance.transform.localEulerAngles = new Vector3(0, 0, 0);
		if (scaleSelectedItem)
		{
			UIProximityScale pScale = itemInstance.AddComponent<UIProximityScale>();
			pScale.minScale = new Vector3(0.5f, 0.5f, 0.5f);
			pScale.maxScale = new Vector3(1.0f, 1.0f, 1.0f);
			pScale.minScaleDistance = 200f;
            pScale.proximityAxis = UIProximityScale.ProximityAxis.Y;
			pScale.proximityObject = center;
		}

		RepositionAll();

		if (SelectionChangeEvent!=null)
			SelectionChangeEvent();
		
		return row;
	}
	
	/// <summary>
	/// On press, it records the touch and clears the speed. On release, it snaps to the cell
	/// nearest the content's projected position in the locked scroll mode. It raises
	/// SelectionChangeEvent once more when the column or row index changed, and always resets the
	/// mode to None.
	/// </summary>
	public void OnPress(bool pressed)
	{
        if (pressed)
		{
			speedX = speedY = 0;
            firstTouch = lastTouch = UICamera.currentCamera.ScreenToWorldPoint(UICamera.lastTouchPosition);
        }
        else
		{
			bool selectionChanged = false;
            if (scrollMode == ScrollMode.Horizontal && scrollX)
			{
                if (columns.Count == 0)
				{
					return;
				}

				int selection = 0;
				float minDist = float.MaxValue;
				int index = 0;
				foreach (TableColumn c in columns)
				{
					// Distance from center of each column after the coasting look-ahead. Example:
					// with spacingX 100, pivotX 0, pivot x -130, speedX -400 and speedCoeff 0.1,
					// column 1 scores |100-130-40| = 70 and column 2 scores |200-130-40| = 30, so
					// column 2 wins.
					float scaleX = Mathf.Abs(c.scale.transform.localPosition.x + pivot.localPosition.x - pivotX + speedX * speedCoeff);
					if (scaleX < minDist)
					{
						selection = index;
						minDist = scaleX;
					}
					++index;
				}
				int oldSelectedCol = selectedCol;
				// Keeps the row already selected in the old column. SetSelection clamps it to the
				// new column's rows.
				SetSelection(selection, columns[selectedCol].selection);
				if (selectedCol != oldSelectedCol)	
					selectionChanged = true;
				

				// Spring position it to the exact location in an instant
				Vector3 pos = pivot.localPosition;
				// Re-targets the pivot from the chosen column's actual x, with ignoreTimeScale set
				// so it still moves while the game is paused.
				pos.x = pivotX - columns[selectedCol].scale.transform.localPosition.x;
				SpringPosition sp = SpringPosition.Begin(pivot.gameObject, pos, 13f);
				sp.ignoreTimeScale = true;
            }
            else if (scrollMode == ScrollMode.Vertical && scrollY)
			{
				if (columns.Count == 0 || columns[selectedCol].rows.Count == 0)
				{
					return;
				}
				
				TableColumn col = columns[selectedCol];
				int selection = 0;
				float minDist = float.MaxValue;
				for(int i = 0; i < col.rows.Count; ++i)
				{
                    TableRow row = col.rows[i];
					// Same nearest-to-center test on the y axis, using the selected column's pivot
					// offset and the vertical look-ahead.
					float scaleY = Mathf.Abs(row.entryTransform.localPosition.y + col.pivot.transform.localPosition.y + speedY * speedCoeff);
					if (scaleY < minDist)
					{
						selection = i;
						minDist = scaleY;
					}
				}
				int oldSelection = col.selection;
				SetSelection(selectedCol, selection);
				if (col.selection != oldSelection)	
					selectionChanged = true;

				// Spring position it to the exact location in an instant
				Vector3 pos = col.pivot.transform.localPosition;
				// col.selection is read after SetSelection, so an index moved by RowMin or RowMax
				// is the one centred.
				pos.y = -col.rows[col.selection].entryTransform.localPosition.y;
				SpringPosition sp = SpringPosition.Begin(col.pivot, pos, 13f);
				sp.ignoreTimeScale = true;
            }

			if (selectionChanged)
			{
                UpdateItemState();
				if (SelectionChangeEvent != null)
				{
					SelectionChangeEvent();
				}
			}
        }
        scrollMode = ScrollMode.None;
    }
	
	/// <summary>
	/// Moves the shared pivot or the selected column's pivot by each world-space drag step. It
	/// updates the speed estimate and, while no mode is set, picks one from the total distance
	/// since the press.
	/// </summary>
	public void OnDrag(Vector2 delta)
    {
        if(columns.Count == 0)
		{
			return;
		}
		
		Vector2 worldPos = UICamera.currentCamera.ScreenToWorldPoint(UICamera.lastTouchPosition);
		Vector2 drag = worldPos - lastTouch;
		lastTouch = worldPos;
		
		// A 0.5 lerp averages the old speed with the newest sample, which damps jitter between
		// drag events.
		speedX = Mathf.Lerp(speedX, drag.x/Time.fixedDeltaTime, 0.5f);
		speedY = Mathf.Lerp(speedY, drag.y/Time.fixedDeltaTime, 0.5f);
		switch (scrollMode)
		{
			case ScrollMode.None:
				// Horizontal is tested first, so a drag past the threshold on both axes scrolls
				// horizontally.
				float dx = Mathf.Abs(lastTouch.x-firstTouch.x);
				float dy = Mathf.Abs(lastTouch.y-firstTouch.y);
				if (dx > touchThreshold)
					scrollMode = ScrollMode.Horizontal;
				else if (dy > touchThreshold)
					scrollMode = ScrollMode.Vertical;
				break;
				
			case ScrollMode.Horizontal:
				if(scrollX)
				{
					Vector3 pos = pivot.localPosition;
					pos.x += drag.x;
					pivot.localPosition = pos;
					
					// The spring is disabled so that a spring still running from an earlier snap
					// doesn't pull against the finger. The next SpringPosition.Begin call sets a
					// new target.
					SpringPosition sp = pivot.gameObject.GetComponent<SpringPosition>();
					if (sp != null)
					{
						sp.enabled = false;
					}
				}
                break;

			case ScrollMode.Vertical:
				if(scrollY)
				{
					Transform t = columns[selectedCol].pivot.transform;
					Vector3 pos = t.localPosition;
					pos.y += drag.y;
					t.localPosition = pos;
					
					SpringPosition sp = columns[selectedCol].pivot.GetComponent<SpringPosition>();
					if (sp != null)
					{
						sp.enabled = false;
					}
				}	
				break;
		}
	}
	
	/// <summary>
	/// Destroys every column's objects and items, empties the list, and puts the shared pivot back
	/// on center. Only the column and its objects are gone; scroll limits and offset arrays are
	/// kept.
	/// </summary>
	public void Clear()
	{
		foreach(TableColumn col in columns)
		{
			RemoveColumn(col);
		}
		columns.Clear();
		selectedCol = 0;
		if (pivot != null && center != null)
		{
            pivot.position = center.position;
		}
	}
	
	/// <summary>
	/// Destroys the column's item objects and then its own two GameObjects. The caller removes the
	/// TableColumn from columns.
	/// </summary>
	protected void RemoveColumn(TableColumn col)
	{
        foreach (TableRow row in col.rows)
        {
            if (row != null && row.entryTransform != null)
            {
                Destroy(row.entryTransform.gameObject);
            }
        }
        col.rows.Clear();
        Destroy(col.pivot);
        Destroy(col.scale);
    }
		
	/// <summary>
	/// Detaches the items by re-parenting them to the table, then destroys only the column's two
	/// GameObjects.
	/// </summary>
	protected void RemoveColumnKeepItems(TableColumn col)
	{
        // The items are children of the column's pivot: they move to the table before it goes.
        foreach (TableRow row in col.rows)
        {
            if (row != null && row.entryTransform != null)
            {
                row.entryTransform.parent = transform;
            }
        }
        col.rows.Clear();
        Destroy(col.pivot);
        Destroy(col.scale);
	}

	/// <summary>
	/// Works out scroll bar sizes and positions from the current pivot offsets. It shows or hides
	/// the bars when there is only one reachable column or row, and the arrows at the ends of the
	/// allowed column range.
	/// </summary>
	protected void UpdateScrollBars()
    {
        if (scrollBarX != null)
        {
            int displayableColumns = columns.Count;
            if (ColumnMin > -1 && ColumnMax > ColumnMin)
            {
                // Example: with 5 columns, ColumnMin 1 and ColumnMax 2, the count of reachable
                // columns is 5 - 2 - 1 + 1 = 3, so barSize is 1/3.
                displayableColumns = Mathf.Max(0, displayableColumns - ColumnMax - ColumnMin + 1);
            }
            bool sbVisible = scrollX && (columns.Count > 1) && (displayableColumns > 1);
            if (scrollBarX.gameObject.active != sbVisible)
            {
                scrollBarX.gameObject.SetActiveRecursively(sbVisible);
            }
            if (sbVisible)
            {
                scrollBarX.barSize = ((float)1) / (displayableColumns);
                // Distance the pivot has moved from its starting x, less the columns skipped by
                // ColumnMin. Example: with pivotX 0, spacingX 100 and 5 columns, pivot x -200
                // gives 200/400 = 0.5.
                float sVal = Mathf.Abs( pivot.localPosition.x ) - Mathf.Abs(pivotX);
                if (ColumnMin > -1)
                {
                    sVal -= spacingX * ColumnMin;
                }
                scrollBarX.scrollValue = sVal / (spacingX * (displayableColumns - 1));
            }
        }
        if (scrollBarY != null && columns.Count > 0)
        {
            TableColumn tc = columns[selectedCol];
            int displayableRows = tc.rows.Count;
            if ( RowMin > -1 && RowMax > RowMin )
            {
                displayableRows = Mathf.Max(0, displayableRows - RowMax - RowMin + 1);
            }
            bool sbVisible = scrollY && (tc.rows.Count > 1) && (displayableRows > 1);
            if (scrollBarY.gameObject.active != sbVisible)
            {
                scrollBarY.gameObject.SetActiveRecursively(sbVisible);
            }
            if (sbVisible)
            {
                scrollBarY.barSize = ((float)1) / (displayableRows);
                // The column pivot's y grows as -spacingY * selection. Example: with spacingY
                // -100, 5 rows and selection 2, y is 200 and the value is 200/400 = 0.5.
                float sVal = tc.pivot.transform.localPosition.y;

                if (RowMin > -1)
                {
                    sVal -= -spacingY * RowMin;
                }

                scrollBarY.scrollValue = sVal / (-spacingY * (displayableRows - 1));
            }
        }
        // The left arrow shows while a column to the left of the selection can still be selected,
        // that is, when selectedCol is above ColumnMin, or above 0 when there is no minimum.
        if (leftScrollArrow != null)
        {
            int minIndexAvailable = 0;
            if (ColumnMin >= 0)
            {
                minIndexAvailable = ColumnMin;
            }
            
            if (selectedCol > minIndexAvailable)
            {
                if (leftScrollArrow.Dismissed())
                {
                    leftScrollArrow.BringIn();
                }
            }
            else
            {
                if (!leftScrollArrow.Dismissed())
                {
                    leftScrollArrow.Dismiss();
                }
            }
        }
        if (rightScrollArrow != null)
        {
            // The right limit is Count - ColumnMax. With a negative ColumnMax the limit is Count,
            // so the arrow shows for every in-range column. With ColumnMax 1 and 5 columns it
            // hides at column 4.
            int maxIndexAvailable = columns.Count;
            if (ColumnMax >= 0)
            {
                maxIndexAvailable = columns.Count - ColumnMax;
            }
            if (selectedCol < maxIndexAvailable)
            {
                if (rightScrollArrow.Dismissed())
                {
                    rightScrollArrow.BringIn();
                }
            }
            else
            {
                if (!rightScrollArrow.Dismissed())
                {
                    rightScrollArrow.Dismiss();
                }
            }
        }
	}
	
	/// <summary>
	/// One cell. entryId is the caller's key for Find and the ID methods. The collider array is
	/// filled only when collider management was configured when the item was added.
	/// </summary>
	public class TableRow
    {
        public Transform entryTransform;
        public object entryId;
        public Collider[] entryColliders;
        public bool collidersActive;
    }

    /// <summary>
    /// One column. selection is the row index it remembers while other columns are selected. scale
    /// carries the horizontal position, and pivot is its child that moves vertically and parents
    /// the items.
    /// </summary>
    public class TableColumn
    {
        public List<TableRow> rows;
        public int selection;
        public GameObject scale = new GameObject();
        public GameObject pivot = new GameObject();
    }
}
