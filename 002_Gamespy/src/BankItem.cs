/*
 * Fills one bank tile from an in-app purchase item: name, icon, bonus text, currency amount and
 * the price appended to the buy button's label. Set must run before Start, because Start calls
 * UpdateItem once and UpdateItem does nothing while target is null. Along the way it records the
 * tile's displayed amount in GameApp.iapValues, which the store confirmation in BankPopup reads
 * back.
 */
using UnityEngine;

[AddComponentMenu("Scripts/UI/BankItem")]
public class BankItem : MonoBehaviour 
{
	//-----------------------------------------------------------------------------
	public UILabel      itemNameLabel;
	public UISprite		itemIcon;
	public UIAtlas		unknownItemsAtlas;
	public ItemDataIAP	target = null;
	public UILabel		IAPBonusLabel = null;
	
	private NewBadge newBadgeScript;

	//-----------------------------------------------------------------------------
	private ProfileManager profileManager = null;
	
	//-----------------------------------------------------------------------------
	private void Awake()
	{
		profileManager = GameApp.Instance.ProfileManager;
	}
	
	//---------------------------------------------------------------------
	private void Start()
	{	
	    UpdateItem();
	}
	
	//-----------------------------------------------------------------------------
	public void UpdateItem()
	{
		if(target != null)
		{
			itemNameLabel.text = target.itemName;
	
			// Icons always come from the unknown-items atlas, whatever the item.
			itemIcon.atlas = unknownItemsAtlas;
			itemIcon.spriteName = target.itemIconName;
			itemIcon.MakePixelPerfect();
			
			
			// don't want to display regular stuff here if this is my super weird subscription and I'm not 
			// supposed to be subscribed, 'cause that sounds misleading, so just skip this. Other predicate
			// down there should handle displaying the subscription as desired if the user isn't subscribed
			if(target.localizedIAPBonusText != null && IAPBonusLabel != null
			   && (target.itemId.Contains(".sub.") || !GWalletHelper.IsSubscriptionRecommendationAvailable()))
			{
				// Subscriptions show a fixed bonus key instead of the item's own bonus text.
				if(target.itemId.Contains(".sub.")) {
				    IAPBonusLabel.text = Localization.instance.Get("Bank_Bonus_SUB");	
				} else {
				    IAPBonusLabel.text = Localization.instance.Get(target.localizedIAPBonusText);	
				}
	
				IAPBonusLabel.enabled = true;
			}
			else if(IAPBonusLabel != null)
			{
				IAPBonusLabel.enabled = false;	
			}

            if (target.itemId.Contains(".sub."))
            {
				// A subscription is shown as its hard amount plus half again; with Hard 100 the
				// formatted value is "100 + 50".
				itemNameLabel.text = string.Format(Localization.instance.Get("Currency_HC"), target.BuyPrice.Hard + " + " + (target.BuyPrice.Hard / 2));
            } 
            else if(target.itemId.Contains("com.zenmetor.gb2.hc_"))
			{
				// Ids with the hard-currency product prefix (ending in hc_) show the hard amount
				// and ids with the soft prefix (sc_) the soft amount; any other id keeps the item
				// name set above.
				itemNameLabel.text = string.Format(Localization.instance.Get("Currency_HC"), target.BuyPrice.Hard);
			}
			else if(target.itemId.Contains("com.zenmetor.gb2.sc_"))
			{
				itemNameLabel.text = string.Format(Localization.instance.Get("Currency_SC"), target.BuyPrice.Soft);
			}

            UILabel priceLabel;
            // The price label is found by name, as a UILabel child called Buy Label under a child
            // called Button, and the price is appended to its current text after a space.
            GameObject button = GameApp.FindChildObject(gameObject, "Button");
            priceLabel = (UILabel) GameApp.FindChildComponent(button, "Buy Label", "UILabel");

            // The displayed amount is cached under the converted id only the first time that id is
            // seen, so later label changes do not replace it.
            string newItemId = GameApp.UnResumeIapId(target.itemId);
            if (GameApp.iapValues.ContainsKey(newItemId) == false)
            {
                GameApp.iapValues.Add(newItemId, itemNameLabel.text);
                Debug.Log("dbg, iapValues adding " + newItemId + " with label " + itemNameLabel.text);
            }

            // Price lookup falls back in order: live store prices, then default store prices, then
            // the price of the id that subIapActual maps this item's name to; if none applies only
            // a log line is written.
            if (GameApp.iapPrices.ContainsKey(newItemId))
            {
                priceLabel.text += " " + GameApp.iapPrices[newItemId];
            }
            else if (GameApp.Instance.defaultTStoreIAPPrices.ContainsKey(newItemId))
            {
                priceLabel.text += " " + GameApp.Instance.defaultTStoreIAPPrices[newItemId];
            }
            else if (GameApp.Instance.ItemDataManager.subIapActual.ContainsKey(target.itemName))
            {
                Debug.Log("dbg, querying iap price " + GameApp.Instance.ItemDataManager.subIapActual[target.itemName]);
                priceLabel.text += " " + GameApp.iapPrices[GameApp.Instance.ItemDataManager.subIapActual[target.itemName]];
            }
            else
            {
                Debug.Log("dbg, label doesn't exist for " + target.itemName);
            }
		}	
	}
	
	//-----------------------------------------------------------------------------
	public void Set(ItemData item)
	{
		// The as cast leaves target null for any item that is not an ItemDataIAP, so such a tile
		// stays blank.
		target = item as ItemDataIAP;
	}
	
	//-----------------------------------------------------------------------------
	public ItemDataIAP GetItem()
	{
		return target;
	}
}
