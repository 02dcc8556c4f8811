using UnityEngine;
using Xunit;

/// <summary>The game started from its first scene as the host sets the scenes up.</summary>
public class BootTests : World
{
	static string Boot()
	{
		Scenes.Register();
		Application.LoadLevel("Startup_Scene");
		Assert.True(Engine.RunUntil(Scenes.WaitingForPlayer, 3000));
		return Application.loadedLevelName;
	}

	[Fact]
	public void FirstRunPicksABroAndTheNextStartOpensTheMainMenu()
	{
		Assert.Equal("BroSelect_Scene", Boot());
		Assert.True(Scenes.Press("PercyButtonPressed"));
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Planet01_Mission01" && Scenes.WaitingForPlayer(), 600));
		Assert.Equal(BroCharacterType.Percy, GameApp.Instance.ProfileManager.PlayerProfile.BroCharacter);

		GameApp.Instance.GServeManager.HandleApplicationQuit();
		Engine.Reset();
		Assert.Equal("Menu_V2_Scene", Boot());
		Assert.Same(ShellManager.Instance.mainMenu, ShellManager.Instance.ActiveMenu);
		Assert.Equal(BroCharacterType.Percy, GameApp.Instance.ProfileManager.PlayerProfile.BroCharacter);
	}
}
