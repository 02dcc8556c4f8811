// Stand-in for NGUI 2.x NGUITools: the helpers the game calls, to add widgets, set layers and find components up the hierarchy.
using UnityEngine;

public static class NGUITools
{
	/// <summary>
	/// Adds a child object named after T (without "UI") holding a new T, drawn above the parent's
	/// widgets (depth one more than the deepest), at the parent's origin, scale (100, 100, 1), on the parent's layer.
	/// </summary>
	public static T AddWidget<T>(GameObject go) where T : UIWidget
	{
		int depth = -1;
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>())
			depth = Mathf.Max(depth, w.depth);

		GameObject child = new GameObject();
		Transform t = child.transform;
		t.parent = go.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = new Vector3(100f, 100f, 1f);
		child.layer = go.layer;
		string name = typeof(T).Name;
		child.name = name.StartsWith("UI") ? name.Substring(2) : name;

		T widget = child.AddComponent<T>();
		widget.depth = depth + 1;
		return widget;
	}

	/// <summary>Puts the object and all its descendants on the layer.</summary>
	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; i++)
			SetLayer(t.GetChild(i).gameObject, layer);
	}

	/// <summary>The first T on the object or, failing that, on the nearest parent that has one.</summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null)
			return null;
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T comp = t.gameObject.GetComponent<T>();
			if (comp != null)
				return comp;
		}
		return null;
	}
}
