/*
 * Fills the attachment panel for one gun. The equipped attachments' names go into the label slots,
 * left to right, and unused slots are blanked. The gun's own name and icon are shown as well.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("")]
public class ArmoryAttachmentsPanel : MonoBehaviour
{
	public UILabel[] attachmentLabels;

	public GameObject attachButton;

	public GameObject removeButton;

	public UILabel nameLabel;

	public UISprite iconSprite;

	private InventoryItem target;

	public void Init(InventoryItem mainItem, ItemData itemToAttach)
	{
		target = mainItem;
		List<InventoryItem> equippedAttachments = mainItem.GetEquippedAttachments();
		// Stops at whichever runs out first, attachments or labels, so extra attachments are not
		// shown.
		for (int i = 0; i < equippedAttachments.Count && i < attachmentLabels.Length; i++)
		{
			ItemData itemData = equippedAttachments[i].ItemData;
			attachmentLabels[i].text = itemData.itemName;
		}
		// Positive when there are spare labels. For example, 3 labels and 1 attachment blank
		// labels 1 and 2, so names from a previous gun do not linger.
		int num = attachmentLabels.Length - equippedAttachments.Count;
		if (num > 0)
		{
			for (int j = equippedAttachments.Count; j < attachmentLabels.Length; j++)
			{
				attachmentLabels[j].text = string.Empty;
			}
		}
		ItemData itemData2 = mainItem.ItemData;
		nameLabel.text = itemData2.itemName;
		// The icon is optional; without one, the method ends after the name.
		if (!(iconSprite != null))
		{
			return;
		}
		// Falls back to the "unknown" sprite when there is no atlas or it has no sprite by the
		// item's icon name. MakePixelPerfect then resizes the sprite to its native size.
		if (iconSprite.atlas != null && iconSprite.atlas.GetSprite(itemData2.itemIconName) != null)
		{
			iconSprite.spriteName = itemData2.itemIconName;
		}
		else
		{
			iconSprite.spriteName = "unknown";
		}
		iconSprite.MakePixelPerfect();
	}
}
