using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The account jobs, the login and the cloud profile: the social login GServeManager runs and the
/// tournament list the profile manager asks for.
/// </summary>
public class AccountTests : World
{
	/// <summary>
	/// A device with no account e-mail signs in to GameSpy as its own id at devices.example (the id
	/// the maker's Java utility answers, kept in the device's data folder), under the nick typed in
	/// the native dialog at its first start; the library signs in under the same id and opens the
	/// avatar's message queue. The next start is the same device, its account and nick.
	/// </summary>
	[Fact]
	public void FirstStartSignsInToGamespyAsTheDeviceAndOpensTheAvatarsMessageQueue()
	{
		GServeManager gserve = Launch();
		Assert.False(gserve.IsLoggedIn());
		Assert.True(RunTyping("Player", () => gserve.IsLoggedIn() && !gserve.IsLoggingIn, 600));

		string email = GameApp.Instance.GetDeviceEmail();
		Assert.Matches("^[0-9a-f]{16}@devices[.]example$", email);
		Assert.Equal("Player", Gamespy_Authenticate.UniqueNick);
		int gamespy = gserve.GetGameCenterNetworkId();
		Assert.True(WELBELIX.LocalUser.IsAuthenticated(gamespy));
		Assert.Equal(email, WELBELIX.LocalUser.GetIDForSocialNetwork(gamespy));
		long avatar = WELBELIX.LocalUser.GetAvatarID();
		Assert.NotEqual(0, avatar);
		Assert.Equal(avatar, WELBELIX.LocalUser.GetMessageQueue().GetRecipientId());

		GameApp.Instance.GServeManager.HandleApplicationQuit();
		Engine.Reset();
		ForgetDevice();
		gserve = Launch();
		Assert.True(Engine.RunUntil(() => gserve.IsLoggedIn() && !gserve.IsLoggingIn, 600));
		Assert.Null(ZenmetorGServeUtil.Dialog);
		Assert.Equal(email, GameApp.Instance.GetDeviceEmail());
		Assert.Equal("Player", Gamespy_Authenticate.UniqueNick);
		Assert.Equal(avatar, WELBELIX.LocalUser.GetAvatarID());
	}

	[Fact]
	public void TournamentsListedAreThoseThePlayersLevelQualifiesFor()
	{
		long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		string open = "|" + (now - 60000) + "|" + (now + 3600000) + "|" + (now - 60000) + "|" + (now + 7200000) + "|1|2|8";
		// The server's tournaments file, in its folder.
		File.WriteAllLines(Path.Combine(Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "ngserv")).FullName, "ngserv_tournaments.txt"), new[]
		{
			"Rookies|x|0|0" + open,
			"Veterans|x|1|99" + open,
		});

		// A new profile (SetupNewProfile) asks at level 0, a loaded one (LoadProfile) at its level,
		// here the next, to which the first mission won brings the player.
		SceneTests.Boot();
		SceneTests.Press("Player", "PercyButtonPressed");
		ProfileManager profiles = GameApp.Instance.ProfileManager;
		Assert.Equal(1, profiles.tournamentManager.GetNumAvailableTournaments());
		Assert.Equal("Rookies", profiles.tournamentManager.GetAvailableTournament(0).GetName());

		SceneTests.Press("move:1,0:0.5", "shoot:1,0:8");
		SceneTests.Restart();
		profiles = GameApp.Instance.ProfileManager;
		Assert.Equal(1, profiles.tournamentManager.GetNumAvailableTournaments());
		Assert.Equal("Veterans", profiles.tournamentManager.GetAvailableTournament(0).GetName());
	}
}
