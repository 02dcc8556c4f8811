/*
 * Shows one specials offer for an ItemData target. Set stores the item and its owning
 * SpecialsPopup, then calls UpdateItem. UpdateItem draws the icon from unknownItemsAtlas, sets the
 * name and badge, and works out whether the item counts as owned. It uses that to switch between
 * the owned label and the buy button, and it sets the price and currency icons. InfoPressed sends
 * the item back to the popup. Optional UI references are null-checked, but badge, itemNameLabel,
 * hc_Icon and sc_Icon are used without checks.
 */
using System;
using UnityEngine;

[AddComponentMenu("Scripts/UI/SpecialItem")]
public class SpecialItem : MonoBehaviour
{
    public UILabel itemNameLabel;
    public UILabel priceLabel;
    public UILabel badge;
    public UILabel ownedLabel;
    public UISprite itemIcon;
    public UIAtlas unknownItemsAtlas;
    public ItemData target;
    public UILabel itemNameAltLabel;
    public UISprite rankBadgeSprite;

    public GameObject hc_Icon;
    public GameObject sc_Icon;
    public GameObject buyButton;

    private SpecialsPopup parent;
    private ProfileManager profileManager;
    private ItemDataManager itemDataManager;

    private void Awake()
    {
        profileManager = GameApp.Instance.ProfileManager;
        itemDataManager = GameApp.Instance.ItemDataManager;
    }

    /// <summary>
    /// When hideOwnedForAttachments is true, owned attachments are shown as buyable, since
    /// attachments are not treated as one-off purchases here. SpecialsPopup passes true while
    /// building the list and false after a purchase, which lets a just-bought attachment show as
    /// owned.
    /// </summary>
    public void UpdateItem(bool hideOwnedForAttachments)
    {
        if (target != null)
        {
            if (itemIcon != null)
            {
                // Every icon comes from unknownItemsAtlas, whether or not the item is owned.
                itemIcon.atlas = unknownItemsAtlas;
                itemIcon.spriteName = target.itemIconName;
                itemIcon.MakePixelPerfect();
            }

            SetLabelText();
            bool owned = profileManager.PlayerProfile.Inventory.Contains(target.itemId) ? true : false;
            ItemData item = itemDataManager.GetItem(target.itemId);
            // Looks up the item's category through ItemDataManager by id rather than reading it
            // from target.
            if (item != null && item.RelatesToCategory("ATTACHMENTS") && hideOwnedForAttachments)
            {
                owned = false;
            }
            // The buy button is toggled only when an owned label exists; without one it keeps its
            // current state.
            if (ownedLabel != null)
            {
                ownedLabel.enabled = owned;
                if (buyButton != null)
                {
                    buyButton.SetActiveRecursively(!owned);
                }
            }

            // For owned items the price label and currency icons keep their previous contents.
            // Otherwise, exactly one of the hard-currency and soft-currency icons is shown when
            // the price is Hard or Soft, and neither for other currency types.
            if (priceLabel != null && !owned)
            {
                GameCurrency currency = target.BuyPrice;
                priceLabel.text = currency.ToString(false);
                hc_Icon.SetActiveRecursively(currency.GetType() == GameCurrencyType.Hard);
                sc_Icon.SetActiveRecursively(currency.GetType() == GameCurrencyType.Soft);
            }

            if (rankBadgeSprite != null)
            {
                rankBadgeSprite.spriteName = itemDataManager.GetRankPictureName(target);
            }
        }
    }

    public void Set(ItemData item, SpecialsPopup parent)
    {
        target = item;
        this.parent = parent;
        UpdateItem(true);
    }

    public ItemData GetItem()
    {
        return target;
    }

    /// <summary>
    /// A non-empty BadgeStringId is shown as the badge text exactly as stored. The alternate name
    /// label is hidden only when there is no badge, and left as it is otherwise.
    /// </summary>
    public void SetLabelText()
    {
        if (!String.IsNullOrEmpty(target.BadgeStringId))
        {
            badge.text = target.BadgeStringId;
            badge.color = Color.white;
            badge.enabled = true;
            itemNameLabel.text = target.itemName;
        }
        else
        {
            badge.enabled = false;
            itemNameLabel.text = target.itemName;

            if (itemNameAltLabel != null)
            {
                itemNameAltLabel.enabled = false;
            }
        }
    }

    /// <summary>
    /// Does nothing when Set was never called, because parent is only assigned there.
    /// </summary>
    public void InfoPressed()
    {
        if(parent != null)
        {
            parent.InfoPressed(this);
        }
    }
}
