/*
 * Fills one inventory item box from its ItemData target, which is set through Set or the
 * inspector, and from the player's inventory. UpdateItem builds the whole display: the name, the
 * count and icon (owned items use the icon's own atlas, unowned ones a locked placeholder), the
 * equipped label, a power value for guns and attachments, and the rarity indicators. Start runs it
 * once. Callers that change the target afterwards must call UpdateItem again, because Set only
 * stores the target.
 */
using UnityEngine;
using System;

/// <summary>
/// This script must be attached to the item box in Inventory tab
/// </summary>
[AddComponentMenu("Scripts/UI/ShopItem")]
public class ShopItem : MonoBehaviour
{
    public UILabel itemNameLabel;
    public UISprite itemIcon;
    public Transform itemModelTransform;
    public UILabel itemCountLabel;
    public UILabel equippedLabel;

    public GameObject commonIndicator;
    public GameObject uncommonIndicator;
    public GameObject rareIndicator;

    public UILabel powerLabel;

    public UIAtlas unknownItemsAtlas;
    /// <summary>
    /// Taken from itemIcon in Awake, before UpdateItem can swap the icon to unknownItemsAtlas, so
    /// owned items can be switched back to it later.
    /// </summary>
    private UIAtlas itemsAtlas;

    public ItemData target;
    private GameObject itemModelInstance;

    private NewBadge newBadgeScript;
	
	private	ProfileManager				profileManager;
	
	
	
	//************AWAKE*************
	// Initialize object
	void Awake ()
	{
		profileManager = GameApp.Instance.ProfileManager;
		// The icon's own atlas, which an owned item's icon is looked up in.
		itemsAtlas = itemIcon.atlas;
	}

    // Use this for initialization
    void Start()
    {
        newBadgeScript = GetComponent<NewBadge>();
        // Runs after Awake, so profileManager and itemsAtlas are already set when the first
        // display is built.
        UpdateItem();
    }

    /// <summary>
    /// Does nothing while target is null. Every field it shows is recomputed from target and the
    /// inventory, so any earlier SetCount value is replaced.
    /// </summary>
    public void UpdateItem()
    {
        if (target != null)
        {
            itemNameLabel.text = target.itemName;
            if (newBadgeScript != null)
            {
                newBadgeScript.itemId = target.itemId;
            }

            InventoryManager invManager = profileManager.PlayerProfile.Inventory;
            int itemCount = invManager.GetItemCount(target.itemId);

            // Owned items show their own icon, from the icon's own atlas, and count. Unowned items
            // switch to the locked atlas and get a per-category placeholder.
            if (itemCount > 0)
            {
                itemCountLabel.text = itemCount.ToString();
                itemIcon.atlas = itemsAtlas;
                if (itemIcon.atlas != null && itemIcon.atlas.GetSprite(target.itemIconName) != null)
                {
                    itemIcon.spriteName = target.itemIconName;
                    itemIcon.MakePixelPerfect();
                    // MakePixelPerfect sizes the icon to its sprite, and this enlarges that by
                    // half; for example, a 64-pixel sprite ends up 96 units wide.
                    itemIcon.transform.localScale = itemIcon.transform.localScale * 1.5f;
                }
                else
                {
                    // An owned item whose sprite is missing from the atlas shows the "unknown"
                    // sprite and keeps its current scale.
                    itemIcon.spriteName = "unknown";
                }
            }
            else
            {
                itemCountLabel.text = string.Empty;
                itemIcon.atlas = unknownItemsAtlas;

                // The first matching category wins, so an item that is both GUNS and ATTACHMENTS
                // gets the gun placeholder. Only items in none of these categories try their own
                // sprite in the locked atlas.
                if (target.RelatesToCategory("GUNS"))
                {
                    itemIcon.spriteName = "Gun_Locked";
                }
                else if (target.RelatesToCategory("HEAD"))
                {
                    itemIcon.spriteName = "Armor_Helmet_Locked";
                }
                else if (target.RelatesToCategory("LEGS"))
                {
                    itemIcon.spriteName = "Armor_Pants_Locked";
                }
                else if (target.RelatesToCategory("TORSO"))
                {
                    itemIcon.spriteName = "Armor_Chest_Locked";
                }
                else if (target.RelatesToCategory("ATTACHMENTS"))
                {
                    itemIcon.spriteName = "Attachement_Locked";
                }
                else if (itemIcon.atlas != null && itemIcon.atlas.GetSprite(target.itemIconName) != null)
                {
                    itemIcon.spriteName = target.itemIconName;
                }
                else
                {
                    itemIcon.spriteName = "unknown";
                }

                itemIcon.MakePixelPerfect();
                itemIcon.transform.localScale = itemIcon.transform.localScale * 1.5f;
            }

            InventoryItem item = invManager.GetItem(target.itemId);
            // The label is shown when the item is equipped to anything and hidden otherwise,
            // including when it is not in the inventory.
            if (item != null && item.IsEquippedToAnything)
            {
                equippedLabel.enabled = true;
            }
            else
            {
                equippedLabel.enabled = false;
            }

            if (target.RelatesToCategory("GUNS") || target.RelatesToCategory("ATTACHMENTS"))
            {
                // A new number is picked on every UpdateItem call. The integer Range excludes its
                // upper bound, so the value lies between 10 and 99.
                powerLabel.text = UnityEngine.Random.Range(10, 100).ToString();
            }
            else
            {
                powerLabel.text = string.Empty;
            }
            
            // Each of the three rarity checks is independent, so an item in several rarity
            // categories lights several indicators.
            if (target.RelatesToCategory("COMMON"))
            {
                commonIndicator.SetActiveRecursively(true);
            }
            else
            {
                commonIndicator.SetActiveRecursively(false);
            }

            if (target.RelatesToCategory("UNCOMMON"))
            {
                uncommonIndicator.SetActiveRecursively(true);
            }
            else
            {
                uncommonIndicator.SetActiveRecursively(false);
            }

            if (target.RelatesToCategory("RARE"))
            {
                rareIndicator.SetActiveRecursively(true);
            }
            else
            {
                rareIndicator.SetActiveRecursively(false);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void Set(ItemData item)
    {
        target = item;
    }

    /// <summary>
    /// Writes the label directly without checking the inventory; the next UpdateItem overwrites it
    /// with the real count.
    /// </summary>
    public void SetCount(int count)
    {
        itemCountLabel.text = count.ToString();
    }

    public ItemData GetItem()
    {
        return target;
    }
}
