/*
 * Shows a level-upgrade panel with the price and power for a target item and level. Set picks the
 * target level, either the one given or one above the item's level, and then calls UpdateItem. For
 * an upgradable item UpdateItem fills the labels and brings the panel in; for an item that can't
 * be upgraded it dismisses the panel with animation; with no target it dismisses the panel at
 * once.
 */
using UnityEngine;

[AddComponentMenu("Scripts/UI/UpgradeItemPanel")]
public class UpgradeItemPanel : MonoBehaviour
{
	public ControlStateController upgradePanel;
	public UILabel upgradePowerLabel;
	public UILabel upgradePriceLabel;
	public CurrencyLabel priceLabel;
	
	public InventoryItem target;
	/// <summary>
	/// Only Set assigns this, so a target placed directly in the public field is priced at level 0
	/// until Set is called.
	/// </summary>
	private int targetLevel;
	
	private ProfileManager profileManager;
	
	public InventoryItem UpgradeItem
	{
		get { return this.target; }
	}
	
	public int TargetLevel
	{
		get { return this.targetLevel; }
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
		if(this.upgradePanel != null)
		{
			// Starting from the dismissed state on enable lets the UpdateItem that follows bring
			// the panel in from there.
			this.upgradePanel.DismissImmediate();
		}
		
		this.UpdateItem();
	}
	
	public void UpdateItem()
	{
		if(this.upgradePanel != null && this.target != null)
		{
			ItemData item = this.target.ItemData;
			
			if(item != null)
			{
				if(this.target.Upgradable())
				{
					GameCurrency upgradePrice = this.target.GetUpgradePrice(this.targetLevel);
					if(this.upgradePriceLabel != null)
					{
						this.upgradePriceLabel.text = upgradePrice.ToString();
					}
					
					if(this.priceLabel != null)
					{
						this.priceLabel.Set(upgradePrice);
					}
					
					if(this.upgradePowerLabel != null)
					{
						// The float power value is passed to ToString without truncation.
						this.upgradePowerLabel.text = item.GetStatValue("Power", this.targetLevel).ToString();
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
		if(this.upgradePanel != null && this.target == null)
		{
			this.upgradePanel.DismissImmediate();
		}
	}
	
	public void Set(InventoryItem item)
	{
		this.target = item;
		
		if(item != null)
		{
			this.targetLevel = item.level + 1;
		}
		else
		{
			// A null item gives target level 0, and UpdateItem then dismisses the panel
			// immediately.
			this.targetLevel = 0;
		}
		
		this.UpdateItem();
	}
	
	public void Set(InventoryItem item, int targetLevel)
	{
		this.target = item;
		
		this.targetLevel = targetLevel;
		
		this.UpdateItem();
	}
	
	private void BringIn()
	{
		if(this.upgradePanel.Dismissed())
		{
			this.upgradePanel.BringIn();
		}
	}
	
	private void Dismiss()
	{	
		if(!this.upgradePanel.Dismissed())
		{
			this.upgradePanel.Dismiss();
		}
	}
}
