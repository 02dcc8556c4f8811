/*
 * While enabled, fills a table with one column per collectable the player's mission progress
 * holds. Each column shows that collectable's item data through a WrapupItem. The table is cleared
 * again on disable, so every enable rebuilds the table from scratch.
 */
using UnityEngine;

public class CollectableItemsList : MonoBehaviour 
{
	public UIXTable table;

	public GameObject collectableItemPrefab;
	
	void OnEnable()
	{
		if(table == null)
			table = GetComponent<UIXTable>();
			
		if(table == null)
			return;
			
		table.Clear();
		MissionProgressManager _missionProgress = GameApp.Instance.ProfileManager.PlayerProfile.MissionProgress;
		if(_missionProgress.collectables.Count > 0)
		{
			foreach(CollectableItem item in _missionProgress.collectables)
			{
				ItemData data = GameApp.Instance.ItemDataManager.GetItem(item.itemId);
				
				var wepObj = Instantiate(collectableItemPrefab) as GameObject;
				var wepItem = wepObj.GetComponent<WrapupItem>();
				wepItem.Set(data, null, null);
				
				// Every collectable gets a new column, so entries lay out side by side.
				var index = table.AddColumn();
				table.AddItem(wepObj, index, null);
			}
		}
	}
	
	void OnDisable()
	{
		if(table != null)
			table.Clear();
	}
}
