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

	/// <summary>
	/// A device's first start signs in to GameSpy, whose new account asks for its nick in the native
	/// dialog; then the player picks a bro.
	/// </summary>
	[Fact]
	public void FirstRunPicksABroAndTheNextStartOpensTheMainMenu()
	{
		Assert.Equal("Init_Scene", Boot());
		Assert.Equal("Gamespy_NickName_Input", ZenmetorGServeUtil.Dialog.Text);
		Assert.True(Scenes.Press("Player"));
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "BroSelect_Scene" && Scenes.WaitingForPlayer(), 600));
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
