using UnityEngine;

/// <summary>
/// Popup shown when a mod's Power is above what the weapon can carry. It offers either an upgrade
/// to a level that fits or buying another gun.
/// </summary>
public class InsufficientPowerPopup : MonoBehaviour {
	//profile manager.
	private ProfileManager profileManager;

	void Awake() {
		profileManager = GameApp.Instance.ProfileManager;
	}

	//panel
	public InventoryItemPanel gunPanel;
	public InventoryItemPanel modPanel;
	public UpgradeItemPanel upgradePanel;

	//controls
	public GameObject upgradableControls;
	public GameObject nonUpgradableControls;
	public ControlStateController control;

	//logic
	InventoryItem targetWeapon;  //currently attached weapon.
	InventoryItem targetAttach;  //attachment in question.
	ArmoryV2Menu parentArmory;  //parent to be notified upon upgrade.

	// Init
	public void Init(InventoryItem targetWeapon, InventoryItem targetAttach, ArmoryV2Menu parent) {
		//give inputs.
		this.targetWeapon = targetWeapon;
		this.targetAttach = targetAttach;
		this.parentArmory = parent;

		//initialize panel.
		if (gunPanel != null) {
			gunPanel.Set(targetWeapon);
		}
		if (modPanel != null) {
			modPanel.Set(targetAttach);
		}

		//activate all choices first.
		if (upgradableControls != null) {
			upgradableControls.SetActiveRecursively(true);
		}
		if (nonUpgradableControls != null) {
			nonUpgradableControls.SetActiveRecursively(true);
		}

		//show controls.
		control.BringIn();

		//check if the weapon can ever be upgraded.
		float targetPower = targetAttach.GetStatValue("Power");
		// The top level is the Power level count minus one. For example, 5 levels gives a maxLevel
		// of 4.
		int maxLevel = targetWeapon.ItemData.GetLevelsCount("Power") - 1;
		// Even at max level the weapon's Power is below the mod's, so no upgrade can help and only
		// the non-upgradable choices stay.
		if (targetWeapon.ItemData.GetStatValue("Power", maxLevel) < targetPower) {
			//not so lucky.
			if (upgradableControls != null) {
				upgradableControls.SetActiveRecursively(false);
			}
		} else {
			//it can be upgraded.
			if (nonUpgradableControls != null) {
				nonUpgradableControls.SetActiveRecursively(false);
			}

			//find suitable level, then initialize upgrade panel.
			if (upgradePanel != null) {
				// Searches upward from the current level for the first one whose Power reaches the
				// mod's. It stops at maxLevel, which the check above already proved is enough.
				int suitableLevel = targetWeapon.level;
				while (suitableLevel < maxLevel) {
					if (targetWeapon.ItemData.GetStatValue("Power", suitableLevel) >= targetPower) { break; } //found.
					suitableLevel++;
				}

				upgradePanel.Set(targetWeapon, suitableLevel);
			}
		}
	}

	//Callbacks.
	public void CancelPressed() {
		//close control.
		control.Dismiss();
	}

	public void BuyNewGunPressed() {
		//buy a new gun.
		parentArmory.SelectProperGunForAttachment(targetAttach);

		//close control.
		control.Dismiss();
	}

	public void UpgradeWeaponPressed() {
		//get cost.
		GameCurrency costToUpgrade = targetWeapon.GetUpgradePrice(upgradePanel.TargetLevel);

		//check for money.
		if (! profileManager.PlayerProfile.PlayerData.IsEnoughMoney(costToUpgrade)) {
			SingletonMonoBehavior<ShellManager>.Instance.popupManager.ShowYesNoPopup(Localization.instance.Get("Low_Funds"), BankPressed);

			return;
		}


		//close control.
		control.Dismiss();
		
		//initialize upgrade dialog.
		parentArmory.upgradePowerDialog.Init(targetWeapon, upgradePanel.TargetLevel, OnUpgradeSuccess, null, parentArmory.parent);
	}
	
	void BankPressed(object notUsed) {
		SingletonMonoBehavior<ShellManager>.Instance.BankPressed();
		// Marks the bank popup's origin as this screen.
		BankPopup.whereWeCameFrom = "ModTooPowerfulScreen";
	}

	/// <summary>
	/// Called by the upgrade dialog after the upgrade succeeds; the armory then equips using the
	/// attachment's UniqueId.
	/// </summary>
	public void OnUpgradeSuccess() {
		//let Armory do rest: equip gun, return to menu.
		parentArmory.GunsEquipPressed(targetAttach.UniqueId);
	}
}
