/*
 * Fills the item info panel with an item's name, icon and price text. A null item leaves the
 * labels as they were.
 */
using UnityEngine;

[AddComponentMenu("")]
public class ArmoryItemInfoPanel : MonoBehaviour
{
	public UILabel priceLabel;

	public UILabel nameLabel;

	public UISprite iconSprite;

	public void Init(ItemData item)
	{
		if (item != null)
		{
			nameLabel.text = item.itemName;
			// Uses the "unknown" sprite when the atlas is missing or lacks the item's icon.
			if (iconSprite.atlas != null && iconSprite.atlas.GetSprite(item.itemIconName) != null)
			{
				iconSprite.spriteName = item.itemIconName;
			}
			else
			{
				iconSprite.spriteName = "unknown";
			}
			// IAPS items show "BUY" instead of a numeric price.
			if (item.RelatesToCategory("IAPS"))
			{
				priceLabel.text = "BUY";
			}
			else
			{
				priceLabel.text = item.buyPrice.ToString();
			}
		}
	}
}
