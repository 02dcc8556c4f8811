/*
 * Fills a yes/no popup with an item's localized name, description, price and optional badge, then
 * registers only a yes handler, passing the item along as the handler data.
 */
using UnityEngine;

public class BrotherhoodHirePopup : YesNoPopup
{
	public UILabel itemNameLabel;
	public UILabel itemDescriptionLabel;
	public CurrencyLabel priceLabel;
	public GameObject buyButton;
	public GameObject messageButton;

	public GameObject badgeRoot;
	public UILabel badgeLabel;
	
	private ItemData receivedItemData;
	public string itemId;
	public Transform tutorialArrowPos;
	
#region MonoBehaviour
	void Awake()
	{
		control = GetComponent<ControlStateController>();
	}
#endregion MonoBehaviour
		
	public void Init(ItemData item, OnYesPressed yesEvent)
	{
		if(itemNameLabel != null)
			itemNameLabel.text = Localization.instance.Get(item.itemName);
		if(itemDescriptionLabel != null)
			itemDescriptionLabel.text = Localization.instance.Get(item.localizedDescription);
		if(priceLabel != null)
			priceLabel.Set(item.BuyPrice);

		if(badgeRoot != null)
		{
			string badgeLabelId = item.BadgeStringId;
			// An item with no badge string id loses the whole badge object rather than showing an
			// empty label.
			if(string.IsNullOrEmpty(badgeLabelId))
			{
				Destroy(badgeRoot);
			}
			else
			{
				if(badgeLabel != null)
				{
					badgeLabel.text = Localization.instance.Get(badgeLabelId);
				}
			}
		}
		
		// This popup has no message action, so its button is always removed.
		if(messageButton != null)
			Destroy(messageButton);
		
		AssignPressDelegates(yesEvent, null, item);
	}
	
	private void MessagePressed()
	{
	}
}
