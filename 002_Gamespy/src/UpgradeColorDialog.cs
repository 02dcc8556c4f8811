/*
 * Runs a dialog where the player picks one of three shield colors for an inventory item. Init
 * caches the item, adds the upgrade callback, brings the control in and rewinds two tween groups;
 * Update then starts the pre-upgrade tweens once the control turns Active. Each color handler
 * writes its own shieldColor value, marks the color upgrade done, saves the profile, fires the
 * callback, logs analytics and switches to the fanfare tweens. After CancelPressed drops the item
 * and callbacks, the color handlers do nothing until the next Init.
 */
using UnityEngine;


[AddComponentMenu("")]
public class UpgradeColorDialog : MonoBehaviour
{
	public delegate void OnItemUpgraded();
	
	protected event OnItemUpgraded itemUpgraded;
	
	public UISprite iconSprite;
	
	public UILabel upgradeTitleLabel;
	public UILabel upgradeDoneTitleLabel;
	

	
	public Transform option1;
	public Transform option2;
	public Transform option3;
	
	public UISprite finalUpgradeSprite;
	public UILabel finalUpgradeLabel;
	
	public ControlStateController control;
	public int fanfareTweenGroup;
	public Transform fanfareParticlesTransform;
	/// <summary>
	/// Lets Update start the pre-upgrade tween group only once per Init; Init sets it back to
	/// false.
	/// </summary>
	private bool beforeUpgradeTweenStarted = false;
	public int beforeUpgradeTweenGroup = -1;
	
	public Collider[] optionColliders;
	public GameObject[] optionInstances;
	
	private ShellManager shellManager = null;
	
	private ProfileManager profileManager = null;
	private InventoryItem targetInventoryItem = null;
	private GameCurrency targetPrice;
	
#region MonoBehaviour functions
	/// <summary>
	/// UITweener components found under this object in Awake; tweens added to the hierarchy later
	/// are not seen by StartTweenGroup or DisableTweenGroup.
	/// </summary>
	private UITweener[] tweens;
	
	
	private void Awake()
	{
		this.tweens = GetComponentsInChildren<UITweener>();
		
		//disable the fanfare and the particles
		for(int i = 0; i < this.tweens.Length; ++i)
		{
			UITweener tween = this.tweens[i];
			// Playing in reverse, resetting and sampling at 0 puts each fanfare and pre-upgrade
			// tween at its start pose before disabling it, so neither group shows anything until
			// it is started.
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
	    // Polled every frame: the pre-upgrade group starts on the first frame the control reports
	    // Active after an Init.
	    if(control.State == ControlStateController.ControlState.Active && beforeUpgradeTweenStarted == false)
	    {
	        this.StartTweenGroup(this.beforeUpgradeTweenGroup);
	        
	        beforeUpgradeTweenStarted = true;
	    }
		
	}
	
	public void CancelPressed()
	{	
	    if(this.control != null)
	    {
	        this.control.Dismiss();
	    }
	    
	    // Clearing the item turns the three color handlers into no-ops, and nulling the event
	    // drops every callback Init added, including any left over from earlier calls.
	    this.targetInventoryItem = null;
	    this.itemUpgraded = null;
	    
	    this.DisableTweenGroup(this.fanfareTweenGroup);   
	    this.DisableTweenGroup(this.beforeUpgradeTweenGroup);   
	}
	
	private void OnDestroy()
	{
		this.itemUpgraded = null;
	}
#endregion

	
	/// <summary>
	/// Returns without changing anything when the item or its ItemData is null, so the previous
	/// target stays in place.
	/// </summary>
	public void Init(InventoryItem item, OnItemUpgraded upgradedCallback, ShellManager shellManager)
	{
		if(item == null)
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
		this.itemUpgraded += upgradedCallback;
		
		this.profileManager = GameApp.Instance.ProfileManager;
		
		if(this.control != null)
	    {
	        this.control.BringIn();
	    }
	    
	    //disable the fanfare and the particles
		for(int i = 0; i < this.tweens.Length; ++i)
		{
			UITweener tween = this.tweens[i];
			if(tween.tweenGroup == fanfareTweenGroup  || tween.tweenGroup == beforeUpgradeTweenGroup)
			{
				tween.Play(false);
				tween.Reset();
				tween.Sample(0f, true);
				tween.enabled = false;
			}
		}
	    
	    beforeUpgradeTweenStarted = false;
	    
		
		targetInventoryItem = item;
		
		targetPrice = targetItemData.GetBarrierPrice();
		// Until the profile records a color upgrade, both the soft and hard parts of the barrier
		// price are set to 0.
		if(!profileManager.PlayerProfile.PlayerData.UpgradeColorDone)
		{
			//yank it off
			targetPrice.Soft = 0;
			targetPrice.Hard = 0;
		}
		
		// if you just want to set sprite names, you can null out the atlas, and it'll pull from the 
		// original atlas associated with the sprite
		if(this.iconSprite != null)
		{
			this.iconSprite.spriteName = targetItemData.itemIconName;
			this.iconSprite.MakePixelPerfect();
		}
		

		
		
		// Turns back on the option colliders that an earlier color pick switched off; null entries
		// are skipped.
		for(int i = 0; i < this.optionColliders.Length; ++i)
		{
			if(this.optionColliders[i] != null)
			{
				this.optionColliders[i].enabled = true;
			}
		}
	}
	
	public void Color1Pressed()
	{
		if(this.targetInventoryItem != null)
		{
			// Reparents the particles under the chosen option and centers them there, so the
			// fanfare plays on that option.
			this.fanfareParticlesTransform.parent = this.option1;
	        this.fanfareParticlesTransform.localPosition = Vector3.zero;
	        
			PlayerData playerData = this.profileManager.PlayerProfile.PlayerData;
			// Color1 writes 3, Color2 writes 2 and Color3 writes 1. HandleAnalytics reads this
			// value back, so it must be set before that call.
			targetInventoryItem.shieldColor = 3;
			playerData.UpgradeColorDone = true;
			
			// The profile is saved before the callback runs, so listeners see the new color
			// already written to it.
			this.profileManager.SaveProfile();
			
			if(this.itemUpgraded != null)
			{
				this.itemUpgraded();
			}
			
			this.HandleAnalytics();
			
			if(this.finalUpgradeSprite != null)
			{
				this.finalUpgradeSprite.spriteName = "Upgrade_Barrier_Purple";
			}
			
			if(this.finalUpgradeLabel != null)
			{
				this.finalUpgradeLabel.text = Localization.instance.Get("Upgrade_Purple_Done_Description");
			}
			
			// Switching off the option colliders stops a second color from being picked after this
			// one.
			for(int i = 0; i < this.optionColliders.Length; ++i)
			{
				if(this.optionColliders[i] != null)
				{
					this.optionColliders[i].enabled = false;
				}
			}
			
			// Restarts the fanfare group from its beginning, then resets and disables the
			// pre-upgrade group.
			this.StartTweenGroup(this.fanfareTweenGroup);
	        this.DisableTweenGroup(this.beforeUpgradeTweenGroup);
		}
	}
	
	/// <summary>
	/// Same sequence as Color1Pressed, but writes shieldColor 2 and shows the red sprite and
	/// description.
	/// </summary>
	public void Color2Pressed()
	{
		if(this.targetInventoryItem != null)
		{
			this.fanfareParticlesTransform.parent = this.option2.transform;
	        this.fanfareParticlesTransform.localPosition = Vector3.zero;
	        
			PlayerData playerData = this.profileManager.PlayerProfile.PlayerData;
			targetInventoryItem.shieldColor = 2;
			playerData.UpgradeColorDone = true;
			
			this.profileManager.SaveProfile();
			
			if(this.itemUpgraded != null)
			{
				this.itemUpgraded();
			}
			
			this.HandleAnalytics();
			
			if(this.finalUpgradeSprite != null)
			{
				this.finalUpgradeSprite.spriteName = "Upgrade_Barrier_Red";
			}
			
			if(this.finalUpgradeLabel != null)
			{
				this.finalUpgradeLabel.text = Localization.instance.Get("Upgrade_Red_Done_Description");
			}
			
			for(int i = 0; i < this.optionColliders.Length; ++i)
			{
				if(this.optionColliders[i] != null)
				{
					this.optionColliders[i].enabled = false;
				}
			}

			this.StartTweenGroup(this.fanfareTweenGroup);
            this.DisableTweenGroup(this.beforeUpgradeTweenGroup);
		}
	}
	
	/// <summary>
	/// Same sequence as Color1Pressed, but writes shieldColor 1 and shows the blue sprite and
	/// description.
	/// </summary>
	public void Color3Pressed()
	{
		if(this.targetInventoryItem != null)
		{
			this.fanfareParticlesTransform.parent = this.option3.transform;
	        this.fanfareParticlesTransform.localPosition = Vector3.zero;
	        
			PlayerData playerData = this.profileManager.PlayerProfile.PlayerData;
			targetInventoryItem.shieldColor = 1;
			playerData.UpgradeColorDone = true;
			
			this.profileManager.SaveProfile();
			
			if(this.itemUpgraded != null)
			{
				this.itemUpgraded();
			}
			
			this.HandleAnalytics();
			
			if(this.finalUpgradeSprite != null)
			{
				this.finalUpgradeSprite.spriteName = "Upgrade_Barrier_Blue";
			}
			
			if(this.finalUpgradeLabel != null)
			{
				this.finalUpgradeLabel.text = Localization.instance.Get("Upgrade_Blue_Done_Description");
			}
			
			
			for(int i = 0; i < this.optionColliders.Length; ++i)
			{
				if(this.optionColliders[i] != null)
				{
					this.optionColliders[i].enabled = false;
				}
			}
			
			this.StartTweenGroup(this.fanfareTweenGroup);
            this.DisableTweenGroup(this.beforeUpgradeTweenGroup);
		}
	}
	
	private void BankPressed(object notUsed)
	{
	    this.shellManager.BankPressed();
		
		BankPopup.whereWeCameFrom = "Armory";
	}
	
	private void HandleAnalytics()
	{
		if(targetInventoryItem != null)
		{
			// Casts the numeric shieldColor to ShieldRingLayerType and logs the enum member's
			// name; a value with no matching member is logged as its number.
			string shieldColor = ((ShieldRingLayerType)this.targetInventoryItem.shieldColor).ToString();

			AnalyticsWrapper.LogEvent("Item_Upgrade", 
										targetInventoryItem.ItemData.itemName, 
										targetInventoryItem.level, 
										shieldColor, 
										profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), 
										profileManager.PlayerProfile.Level.ToString());
			GameApp.Instance.PostFlurryEvent("Item_Upgrade");
		}
	}
	
	/// <summary>
	/// Calling Play(true) and then Reset restarts each tween in the group from its start; tweens in
	/// other groups are left alone.
	/// </summary>
	public void StartTweenGroup(int tweenGroup)
	{
		for(int i = 0; i < tweens.Length; ++i)
		{
			if(tweens[i].tweenGroup == tweenGroup)
			{
				tweens[i].Play(true);
				tweens[i].Reset();
			}
		}
	}
	
	/// <summary>
	/// Resets and disables each tween in the group so it stops advancing.
	/// </summary>
	public void DisableTweenGroup(int tweenGroup)
	{
		for(int i = 0; i < tweens.Length; ++i)
		{
			if(tweens[i].tweenGroup == tweenGroup)
			{
				tweens[i].Reset();
				tweens[i].enabled = false;
			}
		}
	}
	
	/// <summary>
	/// Color is a struct, so the caller's value is left unchanged and only its RGB is used.
	/// Example: a widget with alpha 0.4 given color (1,0,0,1) ends up (1,0,0,0.4).
	/// </summary>
	private void SetWidgetColorPreserveAlpha(UIWidget widget, Color color)
	{
		color.a = widget.color.a;
		widget.color = color;
	}
}
