using UnityEngine;
using Xunit;

/// <summary>
/// Shell jobs on the profile the game starts with: notifications, answered on the main menu, and
/// the armor collection, bought as the armory's handler buys; each test then starts the game again
/// to see what was kept.
/// </summary>
public class ShellJobTests : World
{
	/// <summary>The notification plug-in is on when a process starts; a test must not leave it off for the next.</summary>
	public override void Dispose()
	{
		ANotificationManager.SetEnabled(true);
		base.Dispose();
	}

	[Fact]
	public void NotificationsRefusedAtTheFirstVisitStayOffAtTheNextStart()
	{
		// The main menu's first visit asks about notifications, answered no.
		SceneTests.StartAtMainMenu();
		Assert.False(ANotificationManager.IsEnabled());

		// A new process starts the plug-in switched on; GameApp.Awake applies the saved choice.
		ANotificationManager.SetEnabled(true);
		SceneTests.Restart();
		Assert.False(ANotificationManager.IsEnabled());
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
