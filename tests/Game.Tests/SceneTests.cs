using UnityEngine;
using Xunit;

/// <summary>The game started through the host's scenes, its screens reached by pressing their buttons.</summary>
public class SceneTests : World
{
	static void Boot()
	{
		Scenes.Register();
		Application.LoadLevel("Startup_Scene");
		Assert.True(Engine.RunUntil(Scenes.WaitingForPlayer, 3000));
	}

	/// <summary>Presses each button in turn, as the host's --press does, once the game waits for the player.</summary>
	static void Press(params string[] presses)
	{
		foreach (string press in presses)
		{
			Assert.True(Scenes.Press(press), press);
			Engine.Run(30);
			Assert.True(Engine.RunUntil(Scenes.WaitingForPlayer, 600));
		}
	}

	/// <summary>Makes a profile at the first start (Percy, whose first mission loads) and starts again, to the main menu.</summary>
	static LocalProfile StartAtMainMenu()
	{
		Boot();
		Press("PercyButtonPressed");
		GameApp.Instance.GServeManager.HandleApplicationQuit();
		Engine.Reset();
		Boot();
		Assert.Same(ShellManager.Instance.mainMenu, ShellManager.Instance.ActiveMenu);
		Press("NoPressed"); // the notifications prompt of the first visit
		return GameApp.Instance.ProfileManager.PlayerProfile;
	}

	[Fact]
	public void QuitMissionShowsTheWrapUpAndTheNextStartOpensTheMainMenu()
	{
		Boot();
		Press("PercyButtonPressed");
		MissionProgressManager progress = BeginMission();
		// GameplayManager.OnWaveFinish saves the mission so far.
		GameApp.Instance.ProfileManager.SaveMissionProgress();
		Assert.True(progress.IsMissionStarted());

		// HUDController.SurrenderPressed
		GameplayManager.Instance.TerminateMission();
		GameSettings.Instance.LoadMenuScene("Menu_V2_Scene", ShellManager.InitialMenu.WrapUp);

		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Menu_V2_Scene" && Scenes.WaitingForPlayer(), 600));
		Assert.Same(ShellManager.Instance.wrapupV2Menu, ShellManager.Instance.ActiveMenu);
		Assert.False(progress.IsMissionStarted());
		GameApp.Instance.GServeManager.HandleApplicationQuit();
		Engine.Reset();
		Boot();
		Assert.Same(ShellManager.Instance.mainMenu, ShellManager.Instance.ActiveMenu);
	}

	[Fact]
	public void GunBoughtInTheArmoryFromTheMainMenuIsOwnedAndPaidFor()
	{
		LocalProfile player = StartAtMainMenu();
		player.PlayerData.AddSoftCurrency(800, "mission reward");

		Press("ArmoryButtonPressed", "GUN_shotgun_001/GunsBuyPressed", "YesPressed");

		Assert.Same(ShellManager.Instance.armoryV2Menu, ShellManager.Instance.ActiveMenu);
		Assert.Equal(1, player.Inventory.GetItemCount("GUN_shotgun_001"));
		Assert.Equal(300, player.PlayerData.GetSoftCurrency());
	}
}
