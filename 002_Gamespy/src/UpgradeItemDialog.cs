/*
 * Runs the dialog that raises an item to a target level in exchange for currency. Init stores the
 * item, the target level and two callbacks, brings the control in and rewinds the fanfare and
 * pre-upgrade tweens. It then fills the titles, the trade-in values, the price and the before and
 * after power, tinted with the shield color. UpgradePowerPressed charges the player, sets the new
 * level, saves, fires the upgrade callback and analytics, and swaps the option colliders for the
 * final collider. ContinuePressed closes the dialog and then runs the continue callback.
 */
using UnityEngine;


[AddComponentMenu("")]
public class UpgradeItemDialog : MonoBehaviour
{
	public delegate void OnItemUpgraded();
	
	protected event OnItemUpgraded itemUpgraded;
	/// <summary>
	/// Called by ContinuePressed after the dialog has been cleared; Init adds to it and
	/// CancelPressed sets it to null.
	/// </summary>
	protected System.Action upgradeContinueCallback;
	
	public UISprite iconSprite;
	
	public UILabel upgradeTitleLabel;
	public UILabel upgradeDoneTitleLabel;
	
	public CurrencyLabel priceFromLabel;
	public CurrencyLabel priceToLabel;
	
	public CurrencyLabel	optionPrice1;
	public UILabel			powerBeforeLabel;
	public UILabel			powerAfterLabel;
	public UISprite colorBeforeSprite;
	public UISprite colorAfterSprite;
	
	public UILabel powerFinalLabel;
	public UISprite colorFinalSprite;
	
	public ControlStateController control;
	public int fanfareTweenGroup;
	public Transform fanfareParticlesTransform;
	private bool beforeUpgradeTweenStarted = false;
	public int beforeUpgradeTweenGroup = -1;
	
	public Collider[] optionColliders;
	public Collider finalCollider;
	
	public GameObject tradeInValueRoot;
	
	private ShellManager shellManager = null;
	
	private ProfileManager profileManager = null;
	private InventoryItem targetInventoryItem = null;
	/// <summary>
	/// The level the item will have after purchase; Init sets it and UpgradePowerPressed writes it
	/// onto the item.
	/// </summary>
	private int targetLevel;
	/// <summary>
	/// Price captured in Init. HandleAnalytics logs this value, while UpgradePowerPressed computes
	/// its own copy for the actual charge.
	/// </summary>
	private GameCurrency upgradePrice;
	
#region MonoBehaviour functions
	private UITweener[] tweens;
	
	
	private void Awake()
	{
		this.tweens = GetComponentsInChildren<UITweener>();
		
		//disable the fanfare and the particles
		for(int i = 0; i < this.tweens.Length; ++i)
		{
			UITweener tween = this.tweens[i];
			// Same rewind as in Init: each fanfare and pre-upgrade tween is put at its start and
			// disabled until its group is started.
			if(tween.tweenGroup == fanfareTweenGroup || tween.tweenGroup == beforeUpgradeTweenGroup)
			{
				tween.Play(false);
				tween.Reset();
				tween.Sample(0f, true);
				tween.enabled = false;
			}
		}
	}
	
	private void Update()
	{
	    // The pre-upgrade group starts on the first frame the control reports Active after Init
	    // cleared the flag.
	    if(this.control.State == ControlStateController.ControlState.Active && this.beforeUpgradeTweenStarted == false)
	    {
	        this.StartTweenGroup(this.beforeUpgradeTweenGroup);
	        
	        this.beforeUpgradeTweenStarted = true;
	    }
	}
	
	public void CancelPressed()
	{	
	    if(this.control != null)
	    {
	        this.control.Dismiss();
	    }
	    
		// Clearing the item turns UpgradePowerPressed into a no-op until the next Init.
		this.targetInventoryItem = null;
		this.DisableTweenGroup(this.fanfareTweenGroup);
		this.DisableTweenGroup(this.beforeUpgradeTweenGroup);
	    
	    this.itemUpgraded = null;
		this.upgradeContinueCallback = null;
	}
#endregion
	
	
#region Upgrade functions
	//level is the item.level + 1
	public void Init(InventoryItem item, OnItemUpgraded upgradedCallback, System.Action upgradeContinueCallback, ShellManager shellManager)
	{
		if(item != null)
		{
			// The default target is one level above the current one; for example, an item at level
			// 4 gets target 5.
			this.Init (item, item.level + 1, upgradedCallback, upgradeContinueCallback, shellManager);
		}
	}
	
	
	/// <summary>
	/// Returns without changing anything when the item is null, cannot be upgraded or has no
	/// ItemData, so the dialog keeps any earlier target.
	/// </summary>
	public void Init(InventoryItem item, int targetLevel, OnItemUpgraded upgradedCallback, System.Action upgradeContinueCallback, ShellManager shellManager)
	{
		if(item == null)
		{
			return;
		}
		
		if(!item.Upgradable())
		{
			return;
		}
		
		ItemData targetItemData = item.ItemData;
		if(targetItemData == null)
		{
			return;
		}
		
		this.shellManager = shellManager;
		
		// generally speaking you can assume that you are the only callback, unless the dialog didn't shut down from the 
		// last upgrade correctly
		this.targetLevel = targetLevel;
		
		this.itemUpgraded += upgradedCallback;
		
		this.upgradeContinueCallback += upgradeContinueCallback;
		
		this.profileManager = GameApp.Instance.ProfileManager;
		
		if(this.control != null)
	    {
	        this.control.BringIn();
	    }
	    
	    //disable the fanfare and the particles
		for(int i = 0; i < this.tweens.Length; ++i)
		{
			UITweener tween = this.tweens[i];
			if(tween.tweenGroup == fanfareTweenGroup || tween.tweenGroup == beforeUpgradeTweenGroup)
			{
				tween.Play(false);
				tween.Reset();
				tween.Sample(0f, true);
				tween.enabled = false;
			}
		}
	    
	    this.beforeUpgradeTweenStarted = false;
	    
		
		this.targetInventoryItem = item;
		
		if(this.upgradeTitleLabel != null)
		{
			// The title number is targetLevel + 1: an item at level 2 being upgraded to 3 gets the
			// title formatted with 4.
			string titleString = string.Format(Localization.instance.Get("Upgrade_Title"), this.targetLevel + 1);
			this.upgradeTitleLabel.text = titleString;
		}
		
		if(this.upgradeDoneTitleLabel != null)
		{
			string titleString = string.Format(Localization.instance.Get("Upgrade_Done_Title"), this.targetLevel + 1);
			this.upgradeDoneTitleLabel.text = titleString;
		}
		
	
		GameCurrency startSellValue = item.GetSellPrice();
		
		// Trade-in values are shown only when the sell price is neither Soft nor Invalid. The from
		// label then gets the current sell price and the to label gets the sell price at the
		// target level.
		if( startSellValue.GetType() == GameCurrencyType.Soft || 
			startSellValue.GetType() == GameCurrencyType.Invalid )
		{
			// hide tradeinValue
			if(tradeInValueRoot != null)
			{
				tradeInValueRoot.SetActiveRecursively(false);
			}
		}
		else
		{
			// show tradeinvalue
			if(tradeInValueRoot != null)
			{
				tradeInValueRoot.SetActiveRecursively(true);
			}
			
			if(this.priceFromLabel != null)
			{
				this.priceFromLabel.Set(startSellValue);
			}
			
			if(this.priceToLabel != null)
			{
				GameCurrency upgradeSellPrice = targetItemData.GetSellPrice(this.targetLevel);
				
				this.priceToLabel.Set(upgradeSellPrice);
			}
			
		}
		
		
		
		this.upgradePrice = this.targetInventoryItem.GetUpgradePrice(this.targetLevel);
		
		if(this.optionPrice1 != null)
		{
			this.optionPrice1.Set(this.upgradePrice);
		}
		
		
		// if you just want to set sprite names, you can null out the atlas, and it'll pull from the 
		// original atlas associated with the sprite
		if(this.iconSprite != null)
		{
			this.iconSprite.spriteName = targetItemData.itemIconName;
			this.iconSprite.MakePixelPerfect();
		}
		
		if(this.powerBeforeLabel != null)
		{
			
			// Power is cast to int for display, so 12.9 shows as 12. All power labels and color
			// sprites below take the item's shield color but keep their own alpha.
			powerBeforeLabel.text = ((int)item.GetStatValue("Power")).ToString();
			
			this.SetWidgetColorPreserveAlpha(powerBeforeLabel, item.GetShieldColor());
		}
		
		if(this.powerAfterLabel != null)
		{
			
			powerAfterLabel.text = ((int)targetItemData.GetStatValue("Power", this.targetLevel)).ToString();
			
			this.SetWidgetColorPreserveAlpha(powerAfterLabel, item.GetShieldColor());
		}
		
		
		if(this.powerFinalLabel != null)
		{
			
			powerFinalLabel.text = ((int)targetItemData.GetStatValue("Power", this.targetLevel)).ToString();
			
			this.SetWidgetColorPreserveAlpha(powerFinalLabel, item.GetShieldColor());
		}
		
		
		if(this.colorBeforeSprite != null)
		{
			this.SetWidgetColorPreserveAlpha(colorBeforeSprite, item.GetShieldColor());
		}
		
		if(this.colorAfterSprite != null)
		{
			this.SetWidgetColorPreserveAlpha(colorAfterSprite, item.GetShieldColor());
		}
		
		if(this.colorFinalSprite != null)
		{
			this.SetWidgetColorPreserveAlpha(colorFinalSprite, item.GetShieldColor());
		}
		
		// The options become clickable, and the final collider stays off until a purchase
		// succeeds.
		for(int i = 0; i < this.optionColliders.Length; ++i)
		{
			this.optionColliders[i].enabled = true;
		}
		
		if(this.finalCollider != null)
		{
			this.finalCollider.enabled = false;
		}
	}
	
	
	public void UpgradePowerPressed()
	{
		if(this.targetInventoryItem != null)
		{
			// Moves the fanfare particles to the price option before the funds are checked.
			this.fanfareParticlesTransform.parent = this.optionPrice1.transform;
	        this.fanfareParticlesTransform.localPosition = Vector3.zero;
	        
			// The price is worked out again here from the current item and targetLevel instead of
			// reusing upgradePrice.
			GameCurrency upgradePrice = this.targetInventoryItem.GetUpgradePrice(this.targetLevel);
			PlayerData playerData = this.profileManager.PlayerProfile.PlayerData;
			if(playerData.IsEnoughMoney(upgradePrice))
			{
				// The old level is read before the assignment so that the removal reason reads,
				// for item id X going from level 2 to 3, "X level 2->3".
				int lastUpgradedLevel = this.targetInventoryItem.level;
				this.targetInventoryItem.level = this.targetLevel;
				playerData.RemoveCurrency(upgradePrice, this.targetInventoryItem.ItemId + " level " + lastUpgradedLevel + "->" + this.targetInventoryItem.level);
				
				// The save comes after both the level change and the charge, so both are written
				// in the same save.
				this.profileManager.SaveProfile();
				
				if(this.itemUpgraded != null)
				{
					this.itemUpgraded();
				}
				
				this.HandleAnalytics();
				
				// Switching the option colliders off and the final collider on blocks a second
				// purchase from this dialog.
				for(int i = 0; i < this.optionColliders.Length; ++i)
				{
					this.optionColliders[i].enabled = false;
				}
				
				if(this.finalCollider != null)
				{
					this.finalCollider.enabled = true;
				}
				
				this.StartTweenGroup(this.fanfareTweenGroup);
            	this.DisableTweenGroup(this.beforeUpgradeTweenGroup);
				
			}
			else
			{
				
				// When funds are short, nothing is charged or changed; instead a yes/no popup
				// opens with BankPressed as its yes handler.
				this.shellManager.popupManager.ShowYesNoPopup( Localization.instance.Get("Low_Funds"), 
					new YesNoPopup.OnYesPressed(BankPressed)
					);
			}
		}
	}
	
	public void ContinuePressed()
	{
		// The callback is copied first because CancelPressed sets the field to null. It then runs
		// after the dialog has been dismissed and cleared.
		System.Action callback = this.upgradeContinueCallback;
		this.CancelPressed();
		
		if(callback != null)
		{
			callback();
		}
	}
	
	private void BankPressed(object notUsed)
	{
	    this.shellManager.BankPressed();
		
		// Sets "Armory" as BankPopup's origin right after asking the shell to open the bank.
		BankPopup.whereWeCameFrom = "Armory";
	}
	
	private void HandleAnalytics()
	{
		if(targetInventoryItem != null)
		{
			var isPayer = this.profileManager.PlayerProfile.IsPayer() ? "PAYERS" : "NONPAYERS";
			// The upgradePrice.Hard value decides which currency is logged: hard currency logs
			// source Upgrade and soft logs BlackMarket. Amounts are negated as sinks, so Hard 5 is
			// logged as -5.
			if(this.upgradePrice.Hard > 0)
			{
				AnalyticsWrapper.LogEvent(this.targetLevel.ToString(), "ITEM_UPGRADED", ItemDataManager.GetItemTypeId(this.targetInventoryItem.ItemData) + "_HC", 
					this.targetInventoryItem.ItemData.itemName, this.profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId());
				AnalyticsWrapper.LogEvent(this.targetInventoryItem.ItemData.itemName, "SINK_ALL", "HC", "Upgrade", this.profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -this.upgradePrice.Hard);
				AnalyticsWrapper.LogEvent(this.targetInventoryItem.ItemData.itemName, "SINK", "HC_" + isPayer, "Upgrade", this.profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -this.upgradePrice.Hard);

			}
			else
			{
				AnalyticsWrapper.LogEvent(this.targetLevel.ToString(), "ITEM_UPGRADED", ItemDataManager.GetItemTypeId(this.targetInventoryItem.ItemData) + "_SC", 
					this.targetInventoryItem.ItemData.itemName, this.profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId());
				AnalyticsWrapper.LogEvent(this.targetInventoryItem.ItemData.itemName, "SINK_ALL", "SC", "BlackMarket", this.profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -this.upgradePrice.Soft);
				AnalyticsWrapper.LogEvent(this.targetInventoryItem.ItemData.itemName, "SINK", "SC_" + isPayer, "BlackMarket", this.profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -this.upgradePrice.Soft);
			}
			
			AnalyticsWrapper.LogEvent("Item_Upgrade", 
										targetInventoryItem.ItemData.itemName, 
										this.targetLevel, 
										"Power", 
										profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), 
										profileManager.PlayerProfile.Level.ToString());
			GameApp.Instance.PostFlurryEvent("Item_Upgrade");
			// Reached only after a successful purchase, where it reports the gun upgrade
			// achievement.
			GameApp.Instance.AchievementManager.ReportAchievement("GB2_ACHIEVE_GUN_UPGRADE", 100f);
		}

    }
	
	/// <summary>
	/// Calling Play(true) and then Reset restarts each tween in the group from its start.
	/// </summary>
	public void StartTweenGroup(int tweenGroup)
	{
		for(int i = 0; i < this.tweens.Length; ++i)
		{
			if(this.tweens[i].tweenGroup == tweenGroup)
			{
				this.tweens[i].Play(true);
				this.tweens[i].Reset();
			}
		}
	}
	
	public void DisableTweenGroup(int tweenGroup)
	{
		for(int i = 0; i < this.tweens.Length; ++i)
		{
			if(this.tweens[i].tweenGroup == tweenGroup)
			{
				this.tweens[i].Reset();
				this.tweens[i].enabled = false;
			}
		}
	}
	
	/// <summary>
	/// Only the RGB is taken from the color: a widget with alpha 0.5 given color (1,0,0,1) ends up
	/// (1,0,0,0.5).
	/// </summary>
	private void SetWidgetColorPreserveAlpha(UIWidget widget, Color color)
	{
		color.a = widget.color.a;
		widget.color = color;
	}
#endregion
}
