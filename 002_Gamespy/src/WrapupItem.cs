/*
 * Displays one item entry and forwards clicks to a receiver. Set stores the item data, its
 * collectable and the callback, and clears the defense bonus. Start then fills in the name only in
 * debug builds and sets the icon only when the atlas holds that sprite, so Set must run before
 * Start.
 */
using UnityEngine;

[AddComponentMenu("Scripts/UI/WrapupItem")]
public class WrapupItem : MonoBehaviour
{
	public UILabel itemNameLabel;
	public UISprite itemIcon;
	
	private ItemData target;
	private CollectableItem originalCollectable;
	
	private bool defenseBonus;
	
	private OnWrapupItemSelected receiver;
	
	public bool DefenseBonus
	{
		get {return this.defenseBonus;}
		set {this.defenseBonus = value;}
	}
	
	// Use this for initialization
	private void Start()
	{
		if(this.target != null)
		{
			this.itemNameLabel.text = (Debug.isDebugBuild) ? this.target.itemName : string.Empty; 
			
			if(this.itemIcon.atlas != null && this.itemIcon.atlas.GetSprite(this.target.itemIconName) != null)
			{
				this.itemIcon.spriteName = this.target.itemIconName;
				this.itemIcon.MakePixelPerfect();
			}
		}
	}
	
	public void Set(ItemData item, CollectableItem collectable, OnWrapupItemSelected selectedReceiver)
	{
		this.target = item;
		this.defenseBonus = false;
		this.originalCollectable = collectable;
		
		this.receiver = selectedReceiver;
	}
	
	public ItemData GetItem()
	{
		return this.target;
	}
	
	public CollectableItem GetOriginalCollectable()
	{
		return this.originalCollectable;
	}
	
	public ItemData GetCollectableItemData()
	{
		if(this.originalCollectable == null)
		{
			return null;
		}
		
		// Looks up the item stored in the collectable by its hiddenItemId; returns null when no
		// collectable was set.
		return GameApp.Instance.ItemDataManager.GetItem(this.originalCollectable.hiddenItemId);
	}
	
	public void OnClick()
	{
		if(this.receiver != null)
		{
			// Passes this instance so the receiver knows which entry was clicked; without a
			// receiver, nothing happens.
			this.receiver(this);
		}
	}

	
	public delegate void OnWrapupItemSelected(WrapupItem item);
}
