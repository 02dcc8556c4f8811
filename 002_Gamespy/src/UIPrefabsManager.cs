using UnityEngine;


/// <summary>
/// Used To Store UI Prefabs in One Common Place To be Easily Implemented 
/// </summary>
public class UIPrefabsManager : SingletonMonoBehavior<UIPrefabsManager>
{//class UIPrefabsManager

	[System.Serializable]
	public class PrefabInfo
	{//class PrefabInfo
		public string id;
		public GameObject prefab;
		public string prefabName;
	}//class PrefabInfo

	[System.Serializable]
	public class AtlasInfo
	{//class AtlasInfo
		public string id;
		public UIAtlas atlas;
	}//class AtlasInfo

	public PrefabInfo[] blackMarketItemPrefabs;
	public PrefabInfo[] blackMarketBigItemPrefabs;
	public PrefabInfo[] blackMarketItemPopupPrefabs;
	public AtlasInfo[] iconAtlases;
	
	/// <summary>
	/// Get A Specific Small Item Prefabfrom  blackMarketItemPrefabs list Based On Item Parse
	/// the list starts from the largest index and goes down.
	/// this way you can ensure that the more specific prefabs take priority over the generic ones
	/// </summary>
	/// <returns>Mathcing prefab object or the default one from list if match not found</returns>
	/// <param name="item"> Item To Search For </param>
	public GameObject GetBlackMarketSmallItemPrefab(ItemData item)
	{
		// Entries are checked from the last index down, so more specific ids belong at higher
		// indices and the generic one at index 0. Null entries are skipped. An empty array returns
		// null, and a null item throws on the first non-null entry.
		for (int i = this.blackMarketItemPrefabs.Length - 1; i >= 0; i--) {
			PrefabInfo info = this.blackMarketItemPrefabs[i];
			if (info != null) {
				bool match = item.RelatesToCategory(info.id);
				// Index 0 is returned even without a category match, so it acts as the default.
				if (match || i == 0) {
						return info.prefab;
				}
			}
		}
		// Reached only when the array is empty or every entry checked, including index 0, is null.
		return null;
	}
	
	/// <summary>
	/// Get A Specific Big Item Prefabfrom  blackMarketBigItemPrefabs list Based On Item Parse
	/// the list starts from the largest index and goes down.
	/// this way you can ensure that the more specific prefabs take priority over the generic ones
	/// </summary>
	/// <returns>Mathcing prefab object or the default one from list if match not found</returns>
	/// <param name="item"> Item To Search For </param>
	public GameObject GetBlackMarketBigItemPrefab(ItemData item)
	{
		// Same priority and fallback order as the small item lookup.
		for (int i = this.blackMarketBigItemPrefabs.Length - 1; i >= 0; i--) {
			PrefabInfo info = this.blackMarketBigItemPrefabs[i];
			if (info != null) {
				bool match = item.RelatesToCategory(info.id);
				if (match || i == 0) {
						return info.prefab;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Get A Specific Popup Prefab from blackMarketItemPopupPrefabs list Based On Item Parse
	/// the list starts from the largest index and goes down.
	/// this way you can ensure that the more specific prefabs take priority over the generic ones
	/// </summary>
	/// <returns>Mathcing prefab object or the default one from list if match not found</returns>
	/// <param name="item"> Item To Search For </param>
	public GameObject GetBlackMarketItemPopupPrefab(ItemData item)
	{
		// Same priority and fallback order as the small item lookup.
		for (int i = this.blackMarketItemPopupPrefabs.Length - 1; i >= 0; i--) {
			PrefabInfo info = this.blackMarketItemPopupPrefabs[i];
			if (info != null) {
				bool match = item.RelatesToCategory(info.id);
				if (match || i == 0) {
						return info.prefab;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Get A Specific UIAtlas from iconAtlases Based On Item Parse
	/// the list starts from the largest index and goes down.
	/// this way you can ensure that the more specific atlases take priority over the generic ones
	/// </summary>
	/// <returns>Matching atlas or the default one from list if match not found</returns>
	/// <param name="item"> Item To Search For </param>
	public UIAtlas GetAtlasForItemIcon(ItemData item)
	{
		// Same order; index 0 is the default atlas.
		for (int i = this.iconAtlases.Length - 1; i >= 0; i--) {
			AtlasInfo info = this.iconAtlases[i];
			if (info != null) {
				bool match = item.RelatesToCategory(info.id);
				if (match || i == 0) {
						return info.atlas;
				}
			}
		}
		return null;
	}
	
}
