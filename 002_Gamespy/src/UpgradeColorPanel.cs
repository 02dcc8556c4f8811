/*
 * Shows or hides the price panel for an item's color upgrade, based on player data. UpdateItem
 * brings the panel in with the barrier price when the upgrade is unlocked, and that price is
 * zeroed until a color upgrade is recorded. When the upgrade is locked it dismisses the panel, and
 * a null target dismisses it at once.
 */
using UnityEngine;


[AddComponentMenu("")]
public class UpgradeColorPanel : MonoBehaviour
{
	public ControlStateController control;
	public CurrencyLabel priceLabel;
	
	public InventoryItem target;
	
	private ProfileManager profileManager;
	
	public InventoryItem TargetItem
	{
		get { return this.target; }
	}
	
	private void Awake()
	{
		this.profileManager = GameApp.Instance.ProfileManager;
	}
	
	// Use this for initialization
	private void Start()
	{
		this.UpdateItem();
	}
	
	private void OnEnable()
	{
		if(this.control != null)
		{
			// Snapping the control to dismissed first means that, on re-enable, UpdateItem's
			// BringIn always animates in from the dismissed state.
			this.control.DismissImmediate();
		}
		
		this.UpdateItem();
	}

	
	public void UpdateItem()
	{
		if(this.control != null && this.target != null)
		{
			ItemData item = this.target.ItemData;
			
			if(item != null)
			{
				if(this.profileManager.PlayerProfile.PlayerData.UpgradeUnlocked)
				{
					
					GameCurrency colorPrice =  item.GetBarrierPrice();
						
					if(!profileManager.PlayerProfile.PlayerData.UpgradeColorDone)
					{
						colorPrice.Soft = 0;
						colorPrice.Hard = 0;
					}
					
						
					if(this.priceLabel != null)
					{
						this.priceLabel.Set(colorPrice);
					}
					
					this.BringIn();
				
				}
				else
				{
					this.Dismiss();
				}
				
				
			}
		}
		
		//Dismiss Panel if InventoryItem is undefined
		if(this.control != null && this.target == null)
		{
			this.control.DismissImmediate();
		}
	}
	
	public void Set(InventoryItem item)
	{
		this.target = item;
		
		this.UpdateItem();
	}
	
	private void BringIn()
	{
		// Checks the state first so that a panel already in, or already out, is not told to move
		// again.
		if(this.control.Dismissed())
		{
			this.control.BringIn();
		}
	}
	
	private void Dismiss()
	{	
		if(!this.control.Dismissed())
		{
			this.control.Dismiss();
		}
	}
}
