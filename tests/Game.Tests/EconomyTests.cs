using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The armory, black market and inventory jobs on the profile the game starts with: each test
/// presses the menu's buttons through the host's scenes or calls what the menu's handler calls,
/// then starts the game again to see what was saved.
/// </summary>
public class EconomyTests : World
{
	[Fact]
	public void NewProfileStartsWithTheRifleAndArmorEquippedAnd32HC()
	{
		LocalProfile player = StartGame().PlayerProfile;

		Assert.Equal("GUN_rifle_005", player.Inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 0).ItemId);
		Assert.Equal("Armor_001_Head", player.Inventory.GetEquippedItemOnPlayerAtIndex("HEAD", 0).ItemId);
		Assert.Equal("Armor_001_Torso", player.Inventory.GetEquippedItemOnPlayerAtIndex("TORSO", 0).ItemId);
		Assert.Equal("Armor_001_Legs", player.Inventory.GetEquippedItemOnPlayerAtIndex("LEGS", 0).ItemId);
		Assert.Equal(32, player.PlayerData.GetHardCurrency());
		Assert.Equal(3f, player.GetCollectedStat("DEF"));
	}

	/// <summary>
	/// The black market from the main menu: a gun bought there is paid for and equipped in the
	/// second slot. The specials drawn at that visit, saved with the purchase, are in the market
	/// from the next start: the crate bought there gives its items, each shown in a popup, its
	/// collectable paid out in SC and the rest to the inventory, kept at the next start.
	/// </summary>
	[Fact]
	public void GunAndCrateBoughtInTheBlackMarketArePaidForAndKeptAtTheNextStart()
	{
		LocalProfile player = SceneTests.StartAtMainMenu();
		player.PlayerData.AddSoftCurrency(800, "mission reward");

		SceneTests.Press("BlackMarketPressed", "GUN_shotgun_001/BuyPressed", "YesPressed");
		Assert.Equal("GUN_shotgun_001", player.Inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 1).ItemId);
		Assert.Equal(300, player.PlayerData.GetSoftCurrency());

		player = SceneTests.Restart();
		Assert.Equal("GUN_shotgun_001", player.Inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 1).ItemId);
		SceneTests.Press("BlackMarketPressed", "Crate_Common/BuyPressed", "YesPressed", "YesPressed", "YesPressed");
		Assert.DoesNotContain("popup=", Scenes.State());
		Assert.Equal(1, player.Inventory.GetItemCount("Health_Pack_1"));
		Assert.False(player.Inventory.Contains("Collectable_SC_100"));
		Assert.Equal(300 - 150 + 100, player.PlayerData.GetSoftCurrency());

		player = SceneTests.Restart();
		Assert.Equal(1, player.Inventory.GetItemCount("Health_Pack_1"));
		Assert.Equal(250, player.PlayerData.GetSoftCurrency());
	}

	[Fact]
	public void SoldGunLeavesTheInventoryForItsSellPrice()
	{
		ProfileManager profiles = StartGame();
		LocalProfile player = profiles.PlayerProfile;
		player.PlayerData.AddSoftCurrency(500, "mission reward");
		InventoryItem shotgun = profiles.Buy("GUN_shotgun_001");
		Assert.False(shotgun.IsEquippedToAnything);

		// ArmoryV2Menu.ArmorySellYesPressed
		profiles.Sell(shotgun);

		Assert.False(player.Inventory.Contains("GUN_shotgun_001"));
		Assert.Equal(250, player.PlayerData.GetSoftCurrency());

		player = RestartGame().PlayerProfile;
		Assert.False(player.Inventory.Contains("GUN_shotgun_001"));
		Assert.Equal(250, player.PlayerData.GetSoftCurrency());
	}

	[Fact]
	public void EquippedGunReplacesTheRifleInItsSlotAtTheNextStart()
	{
		ProfileManager profiles = StartGame();
		LocalProfile player = profiles.PlayerProfile;
		player.PlayerData.AddSoftCurrency(500, "mission reward");
		InventoryItem shotgun = profiles.Buy("GUN_shotgun_001");

		// ArmoryV2Menu.GunsEquipPressed, primary slot
		shotgun.EquipOntoPlayer("GUNS", 0);
		profiles.SaveProfile();

		Assert.Same(shotgun, player.Inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 0));
		Assert.False(player.Inventory.GetItem("GUN_rifle_005").IsEquippedToAnything);

		player = RestartGame().PlayerProfile;
		Assert.Equal("GUN_shotgun_001", player.Inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 0).ItemId);
		Assert.False(player.Inventory.GetItem("GUN_rifle_005").IsEquippedToAnything);
	}

	/// <summary>
	/// A gun the player can't pay for: the armory's buy asks whether to go to the bank instead
	/// (Low_Funds), whose yes opens the bank.
	/// </summary>
	[Fact]
	public void TooLittleCurrencyForAGunInTheArmoryOffersTheBankInstead()
	{
		SceneTests.StartAtMainMenu();

		SceneTests.Press("ArmoryButtonPressed", "GUN_shotgun_001/GunsBuyPressed");
		Assert.Contains("popup=Low_Funds", Scenes.State());
		SceneTests.Press("YesPressed");
		Assert.False(ShellManager.Instance.bankPopupControl.Dismissed());
	}
}
