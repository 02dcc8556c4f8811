using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The account jobs (jobs.md section B): the social login GServeManager runs, a session conflict
/// it is told of, gifts that reach the player's message queue, and the tournament list the
/// profile manager asks for.
/// </summary>
public class AccountTests : World
{
	/// <summary>As InitScript: the profile loads once login has completed.</summary>
	static ProfileManager StartAfterLogin()
	{
		GServeManager gserve = Launch();
		Assert.True(Engine.RunUntil(() => gserve.IsLoggedIn() && !gserve.IsLoggingIn, 100));
		GameApp.Instance.ProfileManager.LoadAll();
		return GameApp.Instance.ProfileManager;
	}

	/// <summary>Quits as the game does (GameApp hands the quit to GServeManager) and starts again.</summary>
	static ProfileManager RestartAfterLogin()
	{
		GameApp.Instance.GServeManager.HandleApplicationQuit();
		Engine.Reset();
		return StartAfterLogin();
	}

	/// <summary>One column of labels of the session conflict screen.</summary>
	static SessionConflictLabelGroup Labels()
	{
		Func<UILabel> label = () => new GameObject("Label").AddComponent<UILabel>();
		return new SessionConflictLabelGroup { playerLevelLabel = label(), warbucksLabel = label(), xplodiumLabel = label(), deviceNameLabel = label(), lastPlayedLabel = label() };
	}

	[Fact]
	public void FirstStartLogsInAnonymouslyAndOpensTheAvatarsMessageQueue()
	{
		GServeManager gserve = Launch();
		Assert.False(gserve.IsLoggedIn());

		// GServeManager.Update takes the anonymous login queued by Init, and the library answers it.
		Assert.True(Engine.RunUntil(() => gserve.IsLoggedIn() && !gserve.IsLoggingIn, 100));

		int anonymous = gserve.GetAnonymousNetworkId();
		Assert.True(WELBELIX.LocalUser.IsAuthenticated(anonymous));
		Assert.False(gserve.IsLoggedInWithGameCenter());
		Assert.Equal(WELBELIX.GetInstallID(), WELBELIX.LocalUser.GetIDForSocialNetwork(anonymous));
		long avatar = WELBELIX.LocalUser.GetAvatarID();
		Assert.NotEqual(0, avatar);
		Assert.Equal(avatar, WELBELIX.LocalUser.GetMessageQueue().GetRecipientId());
	}

	[Fact]
	public void SessionConflictBeforeTheProfileLoadsIsResolvedWithTheServersSave()
	{
		// The server keeps the first save; this device plays on and earns 500 SC.
		ProfileManager profiles = StartAfterLogin();
		string serverSave = WELBELIX.LocalUser.GetUserAsString(GServeUtil.collectionsRequired, GServeUtil.collectionsRequired.Length);
		profiles.PlayerProfile.PlayerData.AddSoftCurrency(500, "mission reward");
		profiles.SaveProfile();

		GameApp.Instance.GServeManager.HandleApplicationQuit();
		Engine.Reset();
		GServeManager gserve = Launch();
		Assert.True(Engine.RunUntil(() => WELBELIX.LocalUser.IsAuthenticated(), 100));

		// The stand-in never finds a conflict: the test sends the notification the native library
		// would, through the player's UnitySendMessage to the default receiver.
		bool notified = false;
		gserve.sessionConflictNotification += () => notified = true;
		WELBELIXRemoteUser server = WELBELIXRemoteUser.GetUserFromStream(serverSave);
		GameObject.Find("GServeManager").SendMessage("HandleGeneralGserveMessage",
			WELBELIX.LocalUser.GetNativeInstanceReference() + ":ReceiveNotifySessionConflict:" + server.GetNativeInstanceReference() + ":" + gserve.GetAnonymousNetworkId());

		Assert.True(notified && gserve.HasSessionConflict);
		Assert.False(gserve.IsLoggedIn());

		// InitScript.WaitForLoginCompletion shows both saves on SessionConflictScreen.
		SessionConflictScreen screen = Spawn<SessionConflictScreen>("SessionConflictScreen", s =>
		{
			s.localPlayer = Labels();
			s.remotePlayer = Labels();
		});
		gserve.BeginResolvingSessionConflict();
		screen.Init(gserve.ConflictLoalUser, gserve.ConflictRemoteUser);
		Assert.Equal("500", screen.localPlayer.xplodiumLabel.text);
		Assert.Equal("0", screen.remotePlayer.xplodiumLabel.text);

		// InitScript.RemoteSelected
		gserve.EndResolvingSessionConflict(false);

		Assert.True(gserve.IsLoggedIn());
		GameApp.Instance.ProfileManager.LoadAll();
		Assert.Equal(0, GameApp.Instance.ProfileManager.PlayerProfile.PlayerData.GetSoftCurrency());
	}

	[Fact]
	public void GiftsSentToThePlayerArePaidOutSavedAndAcknowledged()
	{
		StartAfterLogin();
		// The queue's handler is registered when a saved profile loads.
		ProfileManager profiles = RestartAfterLogin();
		LocalProfile player = profiles.PlayerProfile;
		WELBELIXMessageQueue queue = WELBELIX.LocalUser.GetMessageQueue();

		// The stand-in's server holds only this player, so the gifts are addressed through its own user.
		WELBELIX.LocalUser.SendSoftCurrency("Welcome back", 100, 3600, null);
		WELBELIX.LocalUser.SendHardCurrency("Welcome back", 5, 3600, null);
		WELBELIX.LocalUser.SendItem("Welcome back", "Health_Pack_1", 2, 3600, null);

		// The next poll of the queue brings the gifts to ReceiveNotifyMessagesReceived.
		Assert.True(Engine.RunUntil(() => player.PlayerData.GetSoftCurrency() == 100 && profiles.GetNumGServeMessages() == 0, 1000));
		Assert.Equal(32 + 5, player.PlayerData.GetHardCurrency());
		Assert.Equal(2, player.Inventory.GetItemCount("Health_Pack_1"));
		Assert.Equal(0, queue.GetNumMessagesToProcess());

		player = RestartAfterLogin().PlayerProfile;
		Assert.Equal(100, player.PlayerData.GetSoftCurrency());
		Assert.Equal(32 + 5, player.PlayerData.GetHardCurrency());
		Assert.Equal(2, player.Inventory.GetItemCount("Health_Pack_1"));
	}

	[Fact]
	public void TournamentsListedAreThoseThePlayersLevelQualifiesFor()
	{
		long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		string open = "|" + (now - 60000) + "|" + (now + 3600000) + "|" + (now - 60000) + "|" + (now + 7200000) + "|1|2|8";
		File.WriteAllLines(Path.Combine(Application.persistentDataPath, "ngserv_tournaments.txt"), new[]
		{
			"Rookies|x|0|4" + open,
			"Veterans|x|5|99" + open,
		});

		// A new profile (SetupNewProfile) asks at level 0, a loaded one (LoadProfile) at its level.
		ProfileManager profiles = StartAfterLogin();
		Assert.Equal(1, profiles.tournamentManager.GetNumAvailableTournaments());
		Assert.Equal("Rookies", profiles.tournamentManager.GetAvailableTournament(0).GetName());

		// The xp table that levels the player up is a downloaded data bundle, not in the repo: the
		// level is set as a level-up sets it.
		profiles.PlayerProfile.Level = 5;
		profiles.SaveProfile();
		profiles = RestartAfterLogin();
		Assert.Equal(1, profiles.tournamentManager.GetNumAvailableTournaments());
		Assert.Equal("Veterans", profiles.tournamentManager.GetAvailableTournament(0).GetName());
	}
}
