using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The armory, black market and inventory jobs on the profile the game starts with: each test
/// calls what the menu's handler calls, then starts the game again to see what was saved.
/// </summary>
public class EconomyTests : World
{
	static ItemData Item(string itemId)
	{
		return GameApp.Instance.ItemDataManager.GetItem(itemId);
	}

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

	[Fact]
	public void CrateBoughtInTheBlackMarketGivesItsItemsAndCollectable()
	{
		ProfileManager profiles = StartGame();
		LocalProfile player = profiles.PlayerProfile;
		GameApp.Instance.SpecialsManager.InitSpecialItems();
		Assert.Contains("Crate_Common", GameApp.Instance.SpecialsManager.CurrentItems);
		player.PlayerData.AddSoftCurrency(200, "mission reward");
		ItemDataBundle crate = (ItemDataBundle)Item("Crate_Common");

		// BlackMarketMenu.BuyYesPressed: a collectable is paid out, anything else goes to the inventory.
		foreach (BundleItem bundleItem in profiles.GetBundleItems(crate))
		{
			ItemData item = Item(bundleItem.itemId);
			int experience;
			GameCurrency reward;
			if (!player.CollectableAwarded(item, out experience, out reward))
				player.AddItem(item, 1);
		}
		player.PlayerData.RemoveCurrency(crate.BuyPrice, crate.itemId);
		player.SaveProfile();

		Assert.Equal(1, player.Inventory.GetItemCount("Health_Pack_1"));
		Assert.False(player.Inventory.Contains("Collectable_SC_100"));
		Assert.Equal(200 - 150 + 100, player.PlayerData.GetSoftCurrency());

		player = RestartGame().PlayerProfile;
		Assert.Equal(1, player.Inventory.GetItemCount("Health_Pack_1"));
		Assert.Equal(150, player.PlayerData.GetSoftCurrency());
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

	[Fact]
	public void TooLittleCurrencyOffersTheCheapestPackThatCoversThePrice()
	{
		ProfileManager profiles = StartGame();
		LocalProfile player = profiles.PlayerProfile;
		ItemData shotgun = Item("GUN_shotgun_001");

		// ArmoryV2Menu.GunsBuyPressed sends the player to the bank instead of buying.
		Assert.False(player.PlayerData.IsEnoughMoney(shotgun.BuyPrice));
		Assert.Equal("com.zenmetor.gb2.sc_1", profiles.GetMinimalSuitableIAPForBuying(shotgun).itemId);
		Assert.False(player.Inventory.Contains("GUN_shotgun_001"));
		Assert.Equal(0, player.PlayerData.GetSoftCurrency());
	}
}
