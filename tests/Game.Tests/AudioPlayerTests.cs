using UnityEngine;
using Xunit;

/// <summary>The music and sound switches of the options, kept across starts of the game.</summary>
public class AudioPlayerTests : World
{
	[Fact]
	public void MusicSwitchedOffStaysOffAtTheNextStartAndAfterUnmuting()
	{
		AudioPlayer.Instance.Music = false;
		Engine.Reset();

		AudioPlayer player = AudioPlayer.Instance;
		Assert.False(player.Music);
		Assert.True(player.SFX);
		player.Mute(true);
		Assert.False(player.SFX);
		player.Mute(false);
		Assert.True(player.SFX);
		Assert.False(player.Music);
	}
}
