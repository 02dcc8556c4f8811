using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Shell jobs on the profile the game starts with: notifications, a gun's upgrade, Tapjoy's free
/// currency and the armor collection; each test calls what the menu's handler calls,
/// then starts the game again to see what was kept.
/// </summary>
public class ShellJobTests : World
{
	/// <summary>The notification plug-in is on when a process starts; a test must not leave it off for the next.</summary>
	public override void Dispose()
	{
		ANotificationManager.SetEnabled(true);
		base.Dispose();
	}

	static float AchievementPercent(string id)
	{
		return Array.Find(GameApp.Instance.AchievementManager.achievementDetails, a => a.id == id).Percent;
	}

	[Fact]
	public void NotificationsSwitchedOffStayOffAtTheNextStart()
	{
		StartGame();

		// OptionsPopup.ToggleNotificationPressed
		GameApp.ToggleNotification(false);

		Assert.False(ANotificationManager.IsEnabled());
		Assert.Equal("false", PlayerPrefs.GetString("GB2ANM").ToLowerInvariant());

		// A new process starts the plug-in switched on; GameApp.Awake applies the saved choice.
		ANotificationManager.SetEnabled(true);
		RestartGame();
		Assert.False(ANotificationManager.IsEnabled());
	}

	[Fact]
	public void GunUpgradedInTheArmoryIsAtItsNextLevelAndPaidForAtTheNextStart()
	{
		ProfileManager profiles = StartGame();
		LocalProfile player = profiles.PlayerProfile;
		player.PlayerData.AddSoftCurrency(300, "mission reward");
		InventoryItem rifle = player.Inventory.GetItem("GUN_rifle_005");
		UpgradeItemDialog dialog = Spawn<UpgradeItemDialog>("UpgradeItemDialog", d =>
		{
			d.control = new GameObject("Control").AddComponent<ControlStateController>();
			d.optionPrice1 = new GameObject("Price").AddComponent<CurrencyLabel>();
			d.fanfareParticlesTransform = new GameObject("Fanfare").transform;
			d.optionColliders = new Collider[0];
		});

		// ArmoryV2Menu.UpgradeWeaponPressed opens the dialog on the gun; the player presses upgrade.
		dialog.Init(rifle, null, null, null);
		dialog.UpgradePowerPressed();

		Assert.Equal(1, rifle.level);
		Assert.Equal(100, player.PlayerData.GetSoftCurrency());
		Assert.Equal(100f, AchievementPercent("GB2_ACHIEVE_GUN_UPGRADE"));

		player = RestartGame().PlayerProfile;
		Assert.Equal(1, player.Inventory.GetItem("GUN_rifle_005").level);
		Assert.Equal(100, player.PlayerData.GetSoftCurrency());
	}

	[Fact]
	public void TapjoyPointsEarnedAreAddedAsHCWhenTheGameComesBack()
	{
		ProfileManager profiles = StartGame();
		AAds.Tapjoy.GrantPoints(25);

		// Back from the offer wall: GameApp.OnApplicationPause asks Tapjoy, which answers onTapjoyPointsReceived.
		Engine.Pause(true);
		Engine.Pause(false);

		Assert.Equal(32 + 25, profiles.PlayerProfile.PlayerData.GetHardCurrency());
		Assert.Equal(32 + 25, RestartGame().PlayerProfile.PlayerData.GetHardCurrency());
	}

	/// <summary>
	/// Buying the last missing piece of the Armor_002 set completes the collection: its bonus is
	/// added to the piece's own and the collection popup's event fires, once.
	/// </summary>
	[Fact]
	public void LastPieceOfAnArmorSetCompletesItsCollectionAndAwardsItsBonus()
	{
		ProfileManager profiles = StartGame();
		LocalProfile player = profiles.PlayerProfile;
		player.PlayerData.AddSoftCurrency(600, "mission reward");
		int collectionsCompleted = 0;
		player.NewCollectionEvent += collection => collectionsCompleted++;

		// ArmoryV2Menu.ArmoryBuyYesPressed: ProfileManager.Buy adds through LocalProfile.AddItem.
		profiles.Buy("Armor_002_Head");
		profiles.Buy("Armor_002_Torso");
		float defense = player.GetCollectedStat("DEF");
		Assert.Equal(0, collectionsCompleted);
		profiles.Buy("Armor_002_Legs");

		Assert.Equal(1, collectionsCompleted);
		Assert.Equal(defense + 2f + 3f, player.GetCollectedStat("DEF"));
		Assert.Equal(defense + 5f, RestartGame().PlayerProfile.GetCollectedStat("DEF"));
	}
}
