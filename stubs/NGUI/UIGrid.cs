// Stand-in for NGUI 2.x UIGrid: lays its active children out on one line of fixed-size cells, in order or (sorted) by name.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool sorted = false;

	void Start() { Reposition(); }

	/// <summary>Horizontal: x steps right by cellWidth; vertical: y steps down by cellHeight; z is kept.</summary>
	public void Reposition()
	{
		List<Transform> children = UITable.Children(transform, sorted);
		for (int i = 0; i < children.Count; i++)
		{
			float z = children[i].localPosition.z;
			children[i].localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * i, 0f, z)
				: new Vector3(0f, -cellHeight * i, z);
		}
	}
}
