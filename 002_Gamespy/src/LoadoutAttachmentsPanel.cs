/*
 * Displays the attachments equipped on one weapon and lets the player pick the active attachment
 * slot. Set stores the weapon and slot, then refreshes. UpdateItem fills each slot's icon, name,
 * power and sell value from the weapon's equipped items. Attachment buttons reach
 * AttachmentPressed with their slot index, which swaps the main and small controls between the old
 * and new slot. The per-slot arrays are indexed in parallel by slot number.
 */
using UnityEngine;

[AddComponentMenu("Scripts/UI/LoadoutAttachmentsPanel")]
public class LoadoutAttachmentsPanel : MonoBehaviour
{
	public UILabel[] itemNameLabel;
	public UISprite[] itemIconSprite;
	public UISprite[] frameSprite;
	public UISprite[] backgroundSprite;
	public CurrencyLabel[] valueLabel;
	public UILabel[] powerLabel;
	public GameObject[] attachmentSubpanels;
	public UISprite[] attachmentIconSprites;
	public UISprite[] attachmentFrameSprites;
	public UIButtonMessageWithParam[] attachmentButtons;
	public ControlStateController[] mainAttachmentControls;
	public ControlStateController[] smallAttachmentControls;
	public ControlStateController unequipButton;
	
	public InventoryItem targetWeapon;
	
	/// <summary>
	/// Index of the active slot; it also indexes mainAttachmentControls and
	/// smallAttachmentControls.
	/// </summary>
	private int chosenAttachment;
	
	private NewBadge newBadgeScript;
	
	public int ActiveAttachement
	{
		get { return chosenAttachment; }
	}
	
	void Start()
	{
		newBadgeScript = GetComponent<NewBadge>();
		
		// Each button's userParam carries its slot index, which AttachmentPressed unboxes back to
		// an int.
		for( int a = 0; a < attachmentButtons.Length; a++ )
		{
			UIButtonMessageWithParam attachmentButton = attachmentButtons[a];
			attachmentButton.userParam = a;
		}
		
		UpdateItem();
	}
	
	public void UpdateItem()
	{
		if( targetWeapon != null )
		{
			// itemNameLabel, itemIconSprite, frameSprite, valueLabel and powerLabel are read at
			// every index below mainAttachmentControls.Length, so each must be at least that long.
			for( int a = 0; a < mainAttachmentControls.Length; a++ )
			{
				InventoryItem item = targetWeapon.GetEquippedItemAtIndex(a);
				if( item != null )
				{
					if( powerLabel[a] != null )
					{
						powerLabel[a].text = item.GetStatValue("Power").ToString();
					}
	
					if( valueLabel[a] != null )
					{
						// Set value of item label.
						GameCurrency itemValue = item.GetSellPrice();
						valueLabel[a].Set(itemValue);
					}
					
					ItemData itemData = item.ItemData;
					if( itemData != null )
					{
						// Falls back to the "unknown" sprite when the atlas lacks the item's icon.
						if( itemIconSprite[a].atlas != null && itemIconSprite[a].atlas.GetSprite(itemData.itemIconName) != null )
						{
							itemIconSprite[a].spriteName = itemData.itemIconName;
							itemIconSprite[a].MakePixelPerfect();
						}
						else
						{
							itemIconSprite[a].spriteName = "unknown";
						}
				
						if( itemNameLabel[a] != null )
						{
							if( Localization.instance != null )
							{
								itemNameLabel[a].text = Localization.instance.Get(itemData.itemName);
							}
							else
							{
								itemNameLabel[a].text = itemData.itemName;
							}
						}
					}
				}
				else
				{
					// An empty slot shows the locked icon, a blank name and power, a default
					// GameCurrency value and the owned frame.
					if( itemIconSprite[a] != null )
					{
						itemIconSprite[a].spriteName = "Gun_Locked";
					}
					
					if( itemNameLabel[a] != null )
					{
						itemNameLabel[a].text = string.Empty;
					}
					
					if( valueLabel[a] != null )
					{
						valueLabel[a].Set( new GameCurrency() );
					}
					
					if( frameSprite[a] != null )
					{
						frameSprite[a].spriteName = "Item_Frame_Owned";
					}
					if (powerLabel[a] != null)
					{
						powerLabel[a].text = string.Empty;
					}

				}
			}
			
			
			if( attachmentIconSprites != null )
			{
				for( int a = 0; a < attachmentIconSprites.Length; a++ )
				{
					if( attachmentIconSprites[a] == null )
						continue;
				
					InventoryItem attachment = targetWeapon.GetEquippedItemAtIndex(a);
					
					if( attachment != null )
					{
						attachmentIconSprites[a].spriteName = attachment.ItemData.itemIconName;
						attachmentIconSprites[a].MakePixelPerfect();
						// Equipped attachment icons are set to half the scale MakePixelPerfect
						// leaves; empty slots keep the pixel-perfect size.
						Vector3 scaleVal = attachmentIconSprites[a].transform.localScale;
						attachmentIconSprites[a].transform.localScale = scaleVal * 0.5f;
					}
					else
					{
						attachmentIconSprites[a].spriteName = "Attach_Icon_Empty";
						attachmentIconSprites[a].MakePixelPerfect();
					}
				}
			}
			
			// The unequip button appears only when the active slot holds an item.
			if( targetWeapon.GetEquippedItemAtIndex( chosenAttachment ) != null )
			{
				unequipButton.BringIn();
			}
			else
			{
				unequipButton.DismissImmediate();
			}
		}
	}
	
	public void Set(InventoryItem item, int activeAttach)
	{
		targetWeapon = item;
		chosenAttachment = activeAttach;
		UpdateItem();
		// With a weapon, only the active slot's main control is brought in and every small control
		// is hidden at once. With null, all controls and the unequip button are hidden
		// immediately.
		if(item != null)
		{
			for( int a = 0; a < smallAttachmentControls.Length; a++ )
			{
				smallAttachmentControls[a].DismissImmediate();	
			}
			
			for( int a = 0; a < mainAttachmentControls.Length; a++ )
			{
				if( a == activeAttach )
				{
					mainAttachmentControls[a].BringIn();
				}
				else
				{
					mainAttachmentControls[a].Dismiss();
				}
			}
			
			int m = (int)targetWeapon.GetStatValue("SLT");
		}
		else
		{
			for( int a = 0; a < smallAttachmentControls.Length; a++ )
			{
				smallAttachmentControls[a].DismissImmediate();	
			}
			
			for( int a = 0; a < mainAttachmentControls.Length; a++ )
			{
				mainAttachmentControls[a].DismissImmediate();	
			}	
			
			unequipButton.DismissImmediate();
		}
	}
	
	public InventoryItem GetItem()
	{
		return targetWeapon;
	}
	
	private void AttachmentPressed(object index)
	{
		int i = (int)index;
		
		// Pressing a new slot swaps the visuals. With slot 0 active and slot 2 pressed, small[2]
		// is dismissed and small[0] brought in, while main[2] comes in and main[0] leaves.
		// Pressing the active slot only refreshes.
		if( chosenAttachment != i )
		{
			smallAttachmentControls[i].Dismiss();
			smallAttachmentControls[chosenAttachment].BringIn();
			
			mainAttachmentControls[i].BringIn();
			mainAttachmentControls[chosenAttachment].Dismiss();
		}
		
		chosenAttachment = (int)index;
		
		UpdateItem();
	}
	
	
}
