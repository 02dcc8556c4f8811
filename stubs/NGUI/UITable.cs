// Stand-in for NGUI 2.x UITable: lays its active children out in a column, one fixed-height row each, in order or (sorted) by name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UITable : MonoBehaviour
{
	/// <summary>Height of a row: NGUI sizes rows by their widgets, which have no size here.</summary>
	public const float RowHeight = 100f;

	public bool sorted = false;

	void Start() { Reposition(); }

	/// <summary>Puts the children one under another from y = 0 down, keeping their x and z.</summary>
	public void Reposition()
	{
		List<Transform> children = Children(transform, sorted);
		for (int i = 0; i < children.Count; i++)
		{
			Vector3 pos = children[i].localPosition;
			children[i].localPosition = new Vector3(pos.x, -RowHeight * i, pos.z);
		}
	}

	/// <summary>The active children, in order or by name (ordinal), as NGUI's tables and grids take them.</summary>
	internal static List<Transform> Children(Transform parent, bool sorted)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child && child.gameObject.activeSelf)
				list.Add(child);
		}
		return sorted ? list.OrderBy(t => t.name, StringComparer.Ordinal).ToList() : list;
	}
}
