using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;
using Zenmetor.Plugins.AInAppPurchase;

/// <summary>The game started through the host's scenes, its screens reached by pressing their buttons.</summary>
public class SceneTests : World
{
	internal static void Boot()
	{
		Scenes.Register();
		Application.LoadLevel("Startup_Scene");
		Assert.True(Engine.RunUntil(Scenes.WaitingForPlayer, 3000));
	}

	/// <summary>
	/// Presses each button in turn, as the host's --press does (typing the text instead while the
	/// game's native text dialog is open), once the game has waited for the player 30 frames.
	/// </summary>
	internal static void Press(params string[] presses)
	{
		foreach (string press in presses)
		{
			Assert.True(Scenes.Press(press), press);
			int idle = 0;
			Assert.True(Engine.RunUntil(() => (idle = Scenes.WaitingForPlayer() ? idle + 1 : 0) > 30, 900));
		}
	}

	/// <summary>Quits as the game does and starts again through the host's scenes; the player's profile.</summary>
	internal static LocalProfile Restart()
	{
		GameApp.Instance.GServeManager.HandleApplicationQuit();
		Engine.Reset();
		Boot();
		return GameApp.Instance.ProfileManager.PlayerProfile;
	}

	/// <summary>
	/// Makes a profile at the first start (the GameSpy nick typed into the native dialog, then Percy,
	/// whose first mission loads) and starts again, to the main menu.
	/// </summary>
	internal static LocalProfile StartAtMainMenu()
	{
		Boot();
		Press("Player", "PercyButtonPressed");
		Restart();
		Assert.Same(ShellManager.Instance.mainMenu, ShellManager.Instance.ActiveMenu);
		Press("NoPressed"); // the notifications prompt of the first visit
		return GameApp.Instance.ProfileManager.PlayerProfile;
	}

	[Fact]
	public void FirstMissionStartsItsWaveAndASurrenderGoesThroughTheWrapUpToTheMainMenu()
	{
		Boot();
		Press("Player", "PercyButtonPressed");
		// The mission scene's level loader brought the bros in and the mission's start ran its wave.
		Assert.Equal("Planet01_Mission01", Application.loadedLevelName);
		Assert.True(EntityManager.Instance.Player.Spawned);
		Assert.True(Engine.RunUntil(() => GameplayManager.Instance.MissionSequence.GetSpawnCountActive() == 1, 120));

		Press("PauseButtonPressed");
		Assert.Equal(0f, Time.timeScale);
		Press("SurrenderPressed");
		Assert.Equal("Menu_V2_Scene", Application.loadedLevelName);
		Assert.Same(ShellManager.Instance.wrapupV2Menu, ShellManager.Instance.ActiveMenu);
		Press("OnMenuDismiss");
		Assert.Same(ShellManager.Instance.armoryV2Menu, ShellManager.Instance.ActiveMenu);
		Press("MenuButtonPressed");
		Assert.Same(ShellManager.Instance.mainMenu, ShellManager.Instance.ActiveMenu);
	}

	[Fact]
	public void GunBoughtInTheArmoryFromTheMainMenuIsOwnedAndPaidForAndStaysSoAtTheNextStart()
	{
		LocalProfile player = StartAtMainMenu();
		player.PlayerData.AddSoftCurrency(800, "mission reward");

		Press("ArmoryButtonPressed", "GUN_shotgun_001/GunsBuyPressed", "YesPressed");

		Assert.Same(ShellManager.Instance.armoryV2Menu, ShellManager.Instance.ActiveMenu);
		Assert.Equal(1, player.Inventory.GetItemCount("GUN_shotgun_001"));
		Assert.Equal(300, player.PlayerData.GetSoftCurrency());
		player = Restart();
		Assert.Equal(1, player.Inventory.GetItemCount("GUN_shotgun_001"));
		Assert.Equal(300, player.PlayerData.GetSoftCurrency());
	}

	[Fact]
	public void GunUpgradedInTheArmoryIsAtItsNextLevelAndPaidForAtTheNextStart()
	{
		LocalProfile player = StartAtMainMenu();
		player.PlayerData.AddSoftCurrency(300, "mission reward");

		Press("ArmoryButtonPressed", "PrimaryGunSelected", "UpgradeWeaponPressed", "UpgradePowerPressed");

		Assert.Equal(1, player.Inventory.GetItem("GUN_rifle_005").level);
		Assert.Equal(100, player.PlayerData.GetSoftCurrency());
		Assert.Equal(100f, Array.Find(GameApp.Instance.AchievementManager.achievementDetails, a => a.id == "GB2_ACHIEVE_GUN_UPGRADE").Percent);
		player = Restart();
		Assert.Equal(1, player.Inventory.GetItem("GUN_rifle_005").level);
		Assert.Equal(100, player.PlayerData.GetSoftCurrency());

		// The next upgrade reaches the gun's last level.
		player.PlayerData.AddSoftCurrency(400, "mission reward");
		Press("ArmoryButtonPressed", "PrimaryGunSelected", "UpgradeWeaponPressed", "UpgradePowerPressed");
		Assert.Equal(2, player.Inventory.GetItem("GUN_rifle_005").level);
		Assert.Equal(100, player.PlayerData.GetSoftCurrency());
	}

	[Fact]
	public void HCBoughtInTheBankIsCreditedAndKeptWhenTheStoreCompletesThePurchase()
	{
		LocalProfile player = StartAtMainMenu();
		AInAppPurchase.CompleteNextPurchaseForTest();

		Press("BankPressed", "com.zenmetor.gb2.hc_1/BuyPressed");

		Assert.Equal(32 + 50, player.PlayerData.GetHardCurrency());
		Assert.Equal(32 + 50, Restart().PlayerData.GetHardCurrency());
	}

	/// <summary>
	/// A testers' build (GAME_CHEATS_ENABLED, read once a run: a process of the host program of its
	/// own) has the debug menu over a mission, whose items are pressed as IMGUI controls.
	/// </summary>
	[Fact]
	public void TestersBuildsDebugMenuOverTheFirstMissionAddsSC()
	{
		Environment.SetEnvironmentVariable("GAME_CHEATS_ENABLED", "true");
		StringBuilder output = new StringBuilder();
		using (Process tester = OtherDevice(output, "host", "--press", "Tester", "--press", "PercyButtonPressed", "--press", "Debug Menu", "--press", "Add 10000 SC"))
		{
			Environment.SetEnvironmentVariable("GAME_CHEATS_ENABLED", null);
			bool ended = tester.WaitForExit(60000);
			lock (output)
				Assert.True(ended && tester.ExitCode == 0, output.ToString());
			tester.WaitForExit();
		}
		Assert.Contains("REACHED scene=Planet01_Mission01 missionActive=True", output.ToString());
		Assert.Contains("SC=10000 ", output.ToString());
	}

	[Fact]
	public void TapjoyPointsEarnedInTheBackgroundAreHCOnResumeAndKeptWhenTheExitPromptQuits()
	{
		LocalProfile player = StartAtMainMenu();

		// Off to the offer wall and back: GameApp.OnApplicationPause asks Tapjoy, which answers onTapjoyPointsReceived.
		Press("@pause");
		AAds.Tapjoy.GrantPoints(25);
		Press("@resume");
		Assert.Equal(32 + 25, player.PlayerData.GetHardCurrency());
		Assert.Equal(32 + 25, Restart().PlayerData.GetHardCurrency());

		// The back key on the main menu asks whether to exit: no goes on, yes quits the app.
		Press("@back", "@no");
		Assert.False(Engine.QuitRequested);
		Press("@back");
		Assert.True(Scenes.Press("@yes"));
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void DefaultBroOrGameSpyFriendHiredInTheBrotherhoodIsTheAIPartnerAtTheNextStart()
	{
		StartAtMainMenu();

		Press("BrotherhoodButtonPressed", "Bro_Ace/HirePressed");

		Assert.Equal("Bro_Ace", GameApp.Instance.ProfileManager.AiProfile.GetAlias());
		Restart();
		Assert.Equal("Bro_Ace", GameApp.Instance.ProfileManager.AiProfile.GetAlias());
		Assert.Equal("GUN_shotgun_001", GameApp.Instance.ProfileManager.AiProfile.Inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 0).ItemId);

		// A GameSpy friend who plays the game on their own device, hired in Bro_Ace's place at the
		// next start, whose login brings the friends: the server's avatar ids are 12 digits.
		BefriendedBy("FriendOne", "Player");
		// The friend approved is in the Brotherhood in the same run too, once the friends reload.
		Engine.Run((int)(25 / Engine.FrameTime));
		Press("BrotherhoodButtonPressed");
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<UILabel>(), label => label.text == "FriendOne");
		Restart();
		Press("BrotherhoodButtonPressed", "FriendOne/HirePressed");
		long friend = GameApp.Instance.ProfileManager.AiProfile.GetAvatarId();
		Assert.True(friend > int.MaxValue);
		Restart();
		Assert.Equal(friend, GameApp.Instance.ProfileManager.AiProfile.GetAvatarId());
		Assert.Equal("FriendOne", GameApp.Instance.ProfileManager.AiProfile.GetAlias());
	}

	[Fact]
	public void AlreadyPlayedOpensTheLoginScreenWhoseContinueLeadsBackToBroSelect()
	{
		Boot();
		Press("Player", "AlreadyPlayedPressed");
		Assert.True(UnityEngine.Object.FindObjectOfType<LoginScreen>().isLoginScreenOpen);

		Press("ContinuePressed");
		Assert.Equal("BroSelect_Scene", Application.loadedLevelName);
	}

	/// <summary>
	/// A device's first start signs in to GameSpy under a nick the player types; a nick another
	/// device took is refused with a popup, and the one typed next is taken.
	/// </summary>
	[Fact]
	public void NickTakenOnAnotherDeviceIsRefusedWithAPopupAndTheNextOneTaken()
	{
		Environment.SetEnvironmentVariable("DEVICE_ACCOUNT_EMAIL", "first@example.com");
		Boot();
		// A nick in letters that a GameSpy nick can't hold (Korean) is refused with the popup too.
		Press("브로");
		Assert.Equal("Gamespy_NickName_Already_InUse", PopupsQueueManager.Instance.GetActivePopup().GetComponent<YesNoPopup>().MessageLabel);
		Press("YesPressed", "Bro");
		Assert.Equal("Bro", Gamespy_Authenticate.UniqueNick);
		GameApp.Instance.GServeManager.HandleApplicationQuit();
		Engine.Reset();
		ForgetDevice();

		Environment.SetEnvironmentVariable("DEVICE_ACCOUNT_EMAIL", "second@example.com");
		Boot();
		Press("Bro");
		Assert.Equal("Gamespy_NickName_Already_InUse", PopupsQueueManager.Instance.GetActivePopup().GetComponent<YesNoPopup>().MessageLabel);
		Press("YesPressed", "Bro2");
		Assert.Equal("Bro2", Gamespy_Authenticate.UniqueNick);
		Assert.Equal("BroSelect_Scene", Application.loadedLevelName);
	}

	/// <summary>
	/// The player's account on another device (World.OtherDevice): the device takes the account's
	/// save at its first login (or makes the account), the player earns 500 SC and the game saves,
	/// to the server too.
	/// </summary>
	internal static void PlayOnAnotherDevice(string nick, string email)
	{
		ProfileManager profiles = StartAfterGamespyLogin(nick, email);
		profiles.PlayerProfile.PlayerData.AddSoftCurrency(500, "mission reward");
		profiles.SaveProfile();
		GameApp.Instance.GServeManager.HandleApplicationQuit();
	}

	[Fact]
	public void SessionConflictWithAnotherDevicesLaterSaveIsResolvedOnItsScreenWithThatSave()
	{
		// This device makes the account's first save; then the account plays on another device.
		Environment.SetEnvironmentVariable("DEVICE_ACCOUNT_EMAIL", DeviceEmail);
		Boot();
		Press("TravellingPlayer", "PercyButtonPressed");
		GameApp.Instance.GServeManager.HandleApplicationQuit();
		Engine.Reset();
		RunOtherDevice("save", "TravellingPlayer", DeviceEmail);

		// At this device's next start the server finds the account saved later elsewhere, and
		// InitScript shows both saves.
		Boot();
		SessionConflictScreen screen = GameObject.Find("SessionConflictScreen").GetComponent<SessionConflictScreen>();
		Assert.Equal("0", screen.localPlayer.xplodiumLabel.text);
		Assert.Equal("500", screen.remotePlayer.xplodiumLabel.text);
		Assert.Equal(DateTime.Now.Year, DateTime.Parse(screen.remotePlayer.lastPlayedLabel.text).Year);
		Press("RemoteSelected");
		Assert.Equal(500, GameApp.Instance.ProfileManager.PlayerProfile.PlayerData.GetSoftCurrency());
	}

	[Fact]
	public void DevicesAccountChangedToAnotherPlayersIsTakenWithItsSaveAsAUserChange()
	{
		RunOtherDevice("save", "OtherPlayer", "other@example.com");
		Environment.SetEnvironmentVariable("DEVICE_ACCOUNT_EMAIL", DeviceEmail);
		Boot();
		Press("FirstPlayer", "PercyButtonPressed");
		GameApp.Instance.GServeManager.HandleApplicationQuit();
		Engine.Reset();
		ForgetDevice();

		// The device now signs in to GameSpy as the other player, whose account the server holds.
		Environment.SetEnvironmentVariable("DEVICE_ACCOUNT_EMAIL", "other@example.com");
		Boot();
		Assert.Equal(500, GameApp.Instance.ProfileManager.PlayerProfile.PlayerData.GetSoftCurrency());
		Assert.Equal("other@example.com", WELBELIX.LocalUser.GetIDForSocialNetwork(GameApp.Instance.GServeManager.GetGameCenterNetworkId()));
	}

	/// <summary>
	/// A device whose account is its own (its player gave no GameSpy nick at the first start and
	/// signed in with Facebook on the login screen) signs in to GameSpy as another player whose
	/// account the server holds: the avatar conflict. Logging out of Facebook there makes the device
	/// go on as the other account (GServeManager.LogoutFacebook: SetAsDefaultUser), with its save.
	/// </summary>
	[Fact]
	public void AvatarConflictLeftByTheFacebookLogoutGoesOnAsTheOtherAccountWithItsSave()
	{
		RunOtherDevice("save", "OtherPlayer", "other@example.com");
		Boot();
		Press("", "AlreadyPlayedPressed", "FacebookLoginPressed", "ContinuePressed", "PercyButtonPressed");
		long own = WELBELIX.LocalUser.GetAvatarID();
		GameApp.Instance.GServeManager.HandleApplicationQuit();
		Engine.Reset();
		ForgetDevice();

		Environment.SetEnvironmentVariable("DEVICE_ACCOUNT_EMAIL", "other@example.com");
		Boot();
		Assert.Contains("AvatarConflictScreen=open", Scenes.State());
		Press("FacebookLogoutPressed");
		// The game starts again and loads the other account's save, whose player has picked no bro yet.
		Assert.Equal("BroSelect_Scene", Application.loadedLevelName);
		Assert.Equal(500, GameApp.Instance.ProfileManager.PlayerProfile.PlayerData.GetSoftCurrency());
		Assert.NotEqual(own, WELBELIX.LocalUser.GetAvatarID());
		Assert.Equal("other@example.com", WELBELIX.LocalUser.GetIDForSocialNetwork(GameApp.Instance.GServeManager.GetGameCenterNetworkId()));
	}
}
