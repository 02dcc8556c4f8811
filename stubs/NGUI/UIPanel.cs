// Stand-in for NGUI 2.x UIPanel: the component that batches the widgets under it; here only found or added, never drawn.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	/// <summary>
	/// The panel on the transform or its nearest parent. Missing, and asked to, NGUI 2.x adds one to
	/// the topmost parent, but only when the transform has a parent: a root gets none.
	/// </summary>
	public static UIPanel Find(Transform trans, bool createIfMissing)
	{
		Transform origin = trans;
		UIPanel panel = null;
		while (panel == null && trans != null)
		{
			panel = trans.GetComponent<UIPanel>();
			if (panel != null || trans.parent == null)
				break;
			trans = trans.parent;
		}
		if (createIfMissing && panel == null && trans != origin)
		{
			panel = trans.gameObject.AddComponent<UIPanel>();
			NGUITools.SetLayer(panel.gameObject, panel.gameObject.layer);
		}
		return panel;
	}
}
