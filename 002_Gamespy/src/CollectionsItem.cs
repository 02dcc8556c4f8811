/*
 * Drives one cell of the collections grid. Set stores the item and popup manager, then UpdateItem
 * reads the player profile and shows either the real icon in the collected frame colour or a slot
 * placeholder in the unknown colour, plus a stat line and rank sprite. A null item turns the cell
 * into an invisible spacer. ItemPressed opens an info popup using the collected flag from the last
 * UpdateItem, so the cell reflects the profile only as of its last refresh.
 */
using UnityEngine;

[AddComponentMenu("Scripts/UI/CollectionsItem")]
public class CollectionsItem : MonoBehaviour
{
	public UISprite frameSprite;
	public UISprite iconSprite;
	public UILabel nameLabel;
	public UISprite ratingSprite;
	
	private ItemData targetItem;
	/// <summary>
	/// Cached by UpdateItem and read by ItemPressed; it stays false for spacer cells.
	/// </summary>
	private bool collected;
	private PopupsQueueManager popupsManager;
	private readonly Color32 unknownColor = new Color32(217, 0, 0, 255);
	private readonly Color32 collectedColor = new Color32(5, 225, 1, 255);
	
	public void UpdateItem()
	{
		ProfileManager profileManager = GameApp.Instance.ProfileManager;
		ItemDataManager itemDataManager = GameApp.Instance.ItemDataManager;

		collected = false;
		
		if (targetItem != null)
		{
			collected = profileManager.PlayerProfile.ItemEverCollected(targetItem);
			
			if (frameSprite != null)
				frameSprite.enabled = true;
			if (iconSprite != null)
				iconSprite.enabled = true;
			if (nameLabel != null)
				nameLabel.enabled = true;
			if (ratingSprite != null)
				ratingSprite.enabled = true;
		}
		else
		{
			if (frameSprite != null)
				frameSprite.enabled = false;
			if (iconSprite != null)
				iconSprite.enabled = false;
			if (nameLabel != null)
				nameLabel.enabled = false;
			if (ratingSprite != null)
				ratingSprite.enabled = false;
			// Spacer cells stop here, so the code below can use targetItem without checking it.
			return;
		}
		
		if (collected)
		{
			if (frameSprite != null)
				frameSprite.color = collectedColor;
			if (iconSprite != null)
			{
				iconSprite.atlas = SingletonMonoBehavior<UIPrefabsManager>.Instance.GetAtlasForItemIcon(targetItem);
				iconSprite.spriteName = targetItem.itemIconName;
                iconSprite.MakePixelPerfect();
				// Shrinks the icon to about two thirds of its native pixel size; for example, a
				// 96-pixel icon ends near 64.
				iconSprite.transform.localScale = iconSprite.transform.localScale * .667f;
			}
		}
		else
		{
			if (frameSprite != null)
				frameSprite.color = unknownColor;
			if (iconSprite != null)
			{
				iconSprite.atlas = SingletonMonoBehavior<UIPrefabsManager>.Instance.GetAtlasForItemIcon(targetItem);
				// An unknown item shows a silhouette for its slot; anything that is not torso,
				// legs or head falls back to the mod placeholder.
				if (targetItem.RelatesToCategory("TORSO"))
					iconSprite.spriteName = "Collection_Shirt";
				else if (targetItem.RelatesToCategory("LEGS"))
					iconSprite.spriteName = "Collection_Pants";
				else if (targetItem.RelatesToCategory("HEAD"))
					iconSprite.spriteName = "Collection_Helm";
				else
					iconSprite.spriteName = "Collection_Mod";
			
                iconSprite.MakePixelPerfect();
			}
		}
		
		if (nameLabel != null)
		{
			string statName = targetItem.MainStat;
		
			// The localisation key is built from the item's main stat name, and the stat's value
			// fills the first format slot.
			nameLabel.text = string.Format(Localization.instance.Get("Collections_" + statName), targetItem.GetStatValue(statName));
		}
		
		if (ratingSprite != null)
			ratingSprite.spriteName = itemDataManager.GetRankPictureName(targetItem);
	}
	
	public void Set(ItemData item, PopupsQueueManager popupsManager)
	{
		targetItem = item;
		this.popupsManager = popupsManager;
		
		UpdateItem();
	}
	
	public ItemData GetItem()
	{
		return targetItem;
	}
	
	public void ItemPressed()
	{
		if (popupsManager != null && targetItem != null)
			popupsManager.ShowInfoPopup(targetItem, !collected);
	}
}
