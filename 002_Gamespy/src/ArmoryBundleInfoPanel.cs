/*
 * Shows a bundle's contents as a repositioned table of WrapupItem rows. Rows are added one at a
 * time through AddItem and are all destroyed when the panel is disabled.
 */
using UnityEngine;

[AddComponentMenu("")]
public class ArmoryBundleInfoPanel : MonoBehaviour
{
	public UITable table;

	public GameObject wrapupItemPrefab;

	public void AddItem(ItemData item)
	{
		// Each row is parented under the table and the table is repositioned after every add, so
		// rows stay laid out.
		GameObject gameObject = Object.Instantiate(wrapupItemPrefab) as GameObject;
		gameObject.GetComponent<WrapupItem>().Set(item, null, null);
		gameObject.transform.parent = table.gameObject.transform;
		table.Reposition();
	}

	private void Start()
	{
	}

	private void OnDisable()
	{
		// Object.Destroy takes effect at the end of the frame, so the child count and indexes stay
		// stable while this loop runs.
		for (int i = 0; i < table.transform.GetChildCount(); i++)
		{
			Object.Destroy(table.transform.GetChild(i).gameObject);
		}
	}
}
