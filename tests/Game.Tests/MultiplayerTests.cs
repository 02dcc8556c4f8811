using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Gamespy.Authentication;
using Gamespy.CloudStorage;
using Gamespy.Common;
using Gamespy.Matchmaking;
using UnityEngine;
using Xunit;

/// <summary>
/// The multiplayer jobs: online co-op matchmaking through GameSpy, co-op invites and pending
/// friend requests, on the game as it starts on a device with an account, which signs it in to
/// GameSpy. The game reads the device's e-mail once a run (GameApp keeps it in a static), so every
/// start in this process is the same device; a second player's device is a second process.
/// </summary>
public class MultiplayerTests : World
{
	[Fact]
	public void CoopSearchFindingNoGameHostsOneListedOnGamespy()
	{
		ProfileManager profiles = StartAfterGamespyLogin("HostPlayer");
		Multiplayer multiplayer = SingletonMonoBehavior<Multiplayer>.Instance;
		multiplayer.multiplayerType = Multiplayer.MultiplayerType.Gamespy;

		// ShellManager.Update, once an arcade mission asked for a co-op game, sends the player's
		// profile (after the planet, mission and versions, which the host path doesn't read).
		byte[] profile = Encoding.Unicode.GetBytes(profiles.PlayerProfile.ProfileToJsonString());
		multiplayer.FindMultiplayerMatch(profile, 2, 2, 0u, false);

		// The search finds no game, so the game gets a relay, starts a server and lists it.
		Assert.Equal(Multiplayer.MultiplayerState.FINDING_MATCH, multiplayer.State);
		Assert.True(Engine.RunUntil(() => Gamespy_AutoMatch.Instance.GetStatus() == Gamespy_AutoMatch.AutoMatchState.HOST_WAITING, 300));
		Assert.True(Network.isServer);
		Engine.Run(30); // HostUpdate lists the game over the next frames

		// A search with the game's filter, as another player's Gamespy_AutoMatch.SearchUpdate makes it
		MatchmakingSession search = new MatchmakingSession(Gamespy_Authenticate.Instance.Gamespy_Account.SecurityToken);
		List<string> keys = new List<string> { "gametype", "hostport", "proxyip", "proxyport" };
		string filter = "gametype like 'arena' and gameversion like '" + AppConfig.GetGameVersion() + "'";
		Assert.True(Engine.RunUntil(() => search.Search(keys, 5, filter) == SearchRequestState.Complete, 60));
		GameHost host = Assert.Single(search.Search_GameHosts);
		Assert.Equal(Network.player.port.ToString(), host.keys.Find(k => k.KeyName == "hostport").KeyValue);
		Assert.Equal(Network.proxyPort.ToString(), host.keys.Find(k => k.KeyName == "proxyport").KeyValue);
	}

	/// <summary>
	/// Runs frames at the pace of the clock, as a device does, so that a match's timers run alike in
	/// both players' processes; true once the condition holds, false when the seconds are up first.
	/// </summary>
	static bool RunLive(Func<bool> condition, double seconds)
	{
		Stopwatch clock = Stopwatch.StartNew();
		float start = Time.realtimeSinceStartup;
		while (!condition())
		{
			if (clock.Elapsed.TotalSeconds > seconds)
				return false;
			Engine.Step();
			double ahead = Time.realtimeSinceStartup - start - clock.Elapsed.TotalSeconds;
			if (ahead > 0)
				Thread.Sleep(TimeSpan.FromSeconds(ahead));
		}
		return true;
	}

	/// <summary>
	/// A player signed in to GameSpy picks co-op in the main menu, then an arcade planet's
	/// multiplayer (ArcadePlanetInfo.MultiplayerSelected), so ShellManager sends the player's profile,
	/// versions and planet to the match; the packets the match hands the game are kept in received.
	/// </summary>
	static Multiplayer BeginCoop(string nick, string email, List<byte[]> received)
	{
		StartAfterGamespyLogin(nick, email);
		Multiplayer multiplayer = SingletonMonoBehavior<Multiplayer>.Instance;
		multiplayer.PacketEvent += received.Add;
		Scenes.Register();
		GameSettings.Instance.LoadMenuScene("Menu_V2_Scene");
		foreach (string press in new[] { "NoPressed", "CooperativeButtonPressed", "MultiplayerSelected" })
		{
			Assert.True(Engine.RunUntil(Scenes.WaitingForPlayer, 600));
			Assert.True(Scenes.Press(press), press);
		}
		return multiplayer;
	}

	/// <summary>
	/// The player's part once matched: ShellManager loads the arcade mission with the shipped planet
	/// data, whose level loader brings in the player's bro and the partner's, and LoadingScript
	/// reports the mission loaded to both; then each presses the TestScript screen's first message
	/// and the mission's countdown and gets the other's, while the heartbeats let the shared clock run.
	/// </summary>
	static void PlayMatch(Multiplayer multiplayer, List<byte[]> received, Func<string> partner)
	{
		Assert.True(RunLive(() => multiplayer.IsGameplay() && GameplayManager.MissionActive, 60), "not in gameplay: " + multiplayer.State + partner());
		Assert.Equal(SingletonClass<PlanetDataManager>.Instance.GetSceneName(0, 0, PlanetGameMode.Arcade), Application.loadedLevelName);
		Spawn<TestScript>("TestScript");
		MultiplayerPacketManager packets = SingletonMonoBehavior<MultiplayerPacketManager>.Instance;
		GUI.Press("Send Msg (ALPHA)");
		packets.SendMissionCountdownPacket();
		Func<byte[]> message = () => received.FirstOrDefault(p => Multiplayer.GetPacketType(p) == 5);
		Assert.True(RunLive(() => message() != null && packets.MissionCountdownPressed && multiplayer.IsGameRunning(), 20), "no message" + partner());
		Assert.Equal("ALPHA", Encoding.UTF8.GetString(Multiplayer.GetPacketData(message())));
		Assert.Equal(1, multiplayer.GetPlayerIndexFromHashId(Multiplayer.GetPacketPlayerHashId(message())));
	}

	/// <summary>
	/// Another device (World.OtherDevice), a second process of this program: its data folder is the
	/// first argument and what its player does the second; the servers' data is the test's.
	/// </summary>
	public static int Main(string[] args)
	{
		Engine.DataPath = args[0];
		Engine.Reset();
		switch (args[1])
		{
			case "save": SceneTests.PlayOnAnotherDevice(args[2], args[3]); break;
			case "gift": SendGiftAndInvite(int.Parse(args[2]), args[3]); break;
			default: JoinAndLeaveMatch(); break;
		}
		Console.WriteLine(string.Join("\n", Engine.Exceptions));
		return Engine.Exceptions.Count;
	}

	/// <summary>
	/// The other player of CoopPlayersExchangeMessagesInAMatchAndTheOneLeftLosesTheConnection: it
	/// leaves the match once it has the test's message.
	/// </summary>
	static void JoinAndLeaveMatch()
	{
		List<byte[]> received = new List<byte[]>();
		Multiplayer multiplayer = BeginCoop("JoiningPlayer", "joiner@example.com", received);
		PlayMatch(multiplayer, received, () => "");
		GUI.Press("Cancel Match");
		RunLive(() => false, 1);
	}

	[Fact]
	public void CoopPlayersExchangeMessagesInAMatchAndTheOneLeftLosesTheConnection()
	{
		List<byte[]> received = new List<byte[]>();
		Multiplayer multiplayer = BeginCoop("HostPlayer", DeviceEmail, received);
		// No game is listed yet, so this player's game hosts one, listed over the next frames.
		Assert.True(RunLive(() => Gamespy_AutoMatch.Instance != null && Gamespy_AutoMatch.Instance.GetStatus() == Gamespy_AutoMatch.AutoMatchState.HOST_WAITING, 20));
		RunLive(() => false, 1);

		StringBuilder output = new StringBuilder();
		using (Process joiner = OtherDevice(output, "coop"))
		{
			Func<string> partner = () => { lock (output) return "\nThe other player's process:\n" + output; };
			try
			{
				PlayMatch(multiplayer, received, partner);
				Assert.True(RunLive(() => multiplayer.State == Multiplayer.MultiplayerState.LOST_CONNECTION, 20), partner());
				Assert.True(joiner.WaitForExit(20000), partner());
				Assert.True(joiner.ExitCode == 0, partner());
			}
			finally
			{
				if (!joiner.HasExited)
					joiner.Kill();
			}
		}
	}

	/// <summary>
	/// The other player of GiftAndInviteSentWhileThePlayersGameIsNotRunningReachItAtItsNextStart, a
	/// GameSpy friend of the player with the profile id and nick. Its first start makes its account;
	/// the friendship is the request it stores answered yes, as the player's approval leaves it
	/// (FriendRequestFromAnotherPlayerIsFoundPendingAtTheNextCheck tests the approval). At its next
	/// start the friend list comes with the login, and in the main menu's brotherhood it presses the
	/// invite on the friend's row (FriendBroListItem.InvitePressed). The gift is the library's
	/// WELBELIXRemoteUser.SendSoftCurrency, as the test harness TESTGServer's "Send Gift" sends it:
	/// the game itself has no gift to send.
	/// </summary>
	static void SendGiftAndInvite(int friendId, string friendNick)
	{
		Environment.SetEnvironmentVariable("DEVICE_ACCOUNT_EMAIL", "giver@example.com");
		SceneTests.Boot();
		SceneTests.Press("GivingPlayer", "PercyButtonPressed");
		StoreFriendRequest(Gamespy_Authenticate.Instance.Gamespy_Account.SecurityToken, "GivingPlayer", friendId, friendNick, "true");
		GameApp.Instance.GServeManager.HandleApplicationQuit();
		Engine.Reset();

		SceneTests.Boot();
		SceneTests.Press("NoPressed", "BrotherhoodButtonPressed");
		Assert.Equal(1, WELBELIX.LocalUser.GetFriendList().Size());
		WELBELIXRemoteUser friend = WELBELIX.LocalUser.GetFriendList().GetElementAt(0);
		// The list is built again two seconds after the friends' profiles come in, its selection on
		// its last row. Then the player drags it until the friend's row is its selection, where a
		// drag ends (UIXTable.OnPress); the rows around the selection show their buttons at the
		// list's next refresh, twice a second; and presses the row's invite.
		Engine.Run(90);
		UIXTable list = ShellManager.Instance.brotherhoodMenu.GetComponentInChildren<UIXTable>();
		list.SetSelection(0, Enumerable.Range(0, list.GetRowCount(0)).First(row =>
			list.GetItemInstance(list.GetItemId(0, row)).GetComponentsInChildren<UILabel>().Any(label => label.text == friendNick)));
		Engine.Run(30);
		SceneTests.Press(friendNick + "/InvitePressed");
		friend.SendSoftCurrency("Test Gift", 100, 24 * 3600, null);
		GameApp.Instance.GServeManager.HandleApplicationQuit();
	}

	/// <summary>
	/// A gift and an invite sent to a player whose game is not running wait on the server and reach
	/// the game at its next start: the gift credited and its text shown in a native alert, the invite
	/// asked in the main menu's popup, and both acknowledged.
	/// </summary>
	[Fact]
	public void GiftAndInviteSentWhileThePlayersGameIsNotRunningReachItAtItsNextStart()
	{
		Environment.SetEnvironmentVariable("DEVICE_ACCOUNT_EMAIL", DeviceEmail);
		SceneTests.Boot();
		SceneTests.Press("GiftedPlayer", "PercyButtonPressed");
		int profileId = Gamespy_Authenticate.Instance.Gamespy_Account.Authenticate_ProfileId;
		GameApp.Instance.GServeManager.HandleApplicationQuit();
		Engine.Reset();
		RunOtherDevice("gift", profileId.ToString(), "GiftedPlayer");

		List<string> log = new List<string>();
		Action<string> writer = UnityEngine.Debug.Writer;
		UnityEngine.Debug.Writer = line => { log.Add(line); writer(line); };
		try
		{
			SceneTests.Boot();
			SceneTests.Press("NoPressed");
		}
		finally
		{
			UnityEngine.Debug.Writer = writer;
		}
		Assert.Equal(100, GameApp.Instance.ProfileManager.PlayerProfile.PlayerData.GetSoftCurrency());
		Assert.Contains("AJavaTools alert:  | Test Gift [OK]", log);
		Assert.Equal("GivingPlayer", GameApp.Instance.inviter);
		Assert.Contains("popup=mp_game_invite_body", Scenes.State());
		Assert.Equal(0, WELBELIX.LocalUser.GetMessageQueue().GetNumMessagesToProcess());
	}

	/// <summary>
	/// Another player's device, signed in to GameSpy with its own account (partner 101, namespace
	/// 103, the e-mail as the account's nick, as Gamespy_Authenticate makes it), asks the player with the profile id to be
	/// friends: the request its Gamespy_FriendManager.AddFriend2 stores.
	/// </summary>
	static void FriendRequestFrom(string email, string nick, int friendId, string friendNick)
	{
		Account account = new Account();
		account.SetGameCredentials(Gamespy_Authenticate.gameName, Gamespy_Authenticate.gameId, Gamespy_Authenticate.secretKey, Gamespy_Authenticate.accessKey);
		Assert.True(Engine.RunUntil(() => account.Create(101, 103, email, email, "password") == RequestState.Complete, 60));
		Assert.True(Engine.RunUntil(() => account.Authenticate(101, 103, email, "password") == RequestState.Complete, 60));
		StoreFriendRequest(account.SecurityToken, nick, friendId, friendNick, "false");
	}

	/// <summary>
	/// The request a player's Gamespy_FriendManager.AddFriend2 stores, answered yes when accept is
	/// "true" as the friend's ApproveFriend leaves it.
	/// </summary>
	static void StoreFriendRequest(Gamespy.Auth.AuthSecurityToken securityToken, string nick, int friendId, string friendNick, string accept)
	{
		GameDataTable table = new GameDataTable(securityToken, Gamespy_PendingApprovalManager.PendingApprovalTableName);
		Gamespy.Common.Record request = new Gamespy.Common.Record(new List<Field>
		{
			new Field("uniquenick", FieldType.asciiStringValue, nick),
			new Field("friendid", FieldType.intValue, friendId.ToString()),
			new Field("friendUniqueNick", FieldType.asciiStringValue, friendNick),
			new Field("accept", FieldType.asciiStringValue, accept),
			new Field("block", FieldType.asciiStringValue, "false"),
		});
		Assert.True(Engine.RunUntil(() => table.CreateRecord(request) == RequestState.Complete, 60));
		Assert.Equal(Result.NoError, table.Result);
	}

	[Fact]
	public void FriendRequestFromAnotherPlayerIsFoundPendingAtTheNextCheck()
	{
		StartAfterGamespyLogin("AskedPlayer");
		FriendRequestFrom("asker@example.com", "AskingPlayer", Gamespy_Authenticate.Instance.Gamespy_Account.Authenticate_ProfileId, "AskedPlayer");

		// The main menu checks for requests each time it opens (MainV2Menu), at most once a minute.
		List<Gamespy_Friend> pending = null;
		Assert.True(Engine.RunUntil(() =>
		{
			GameApp.CheckGamespyPendingRequest();
			pending = Gamespy_FriendManager.Instance.GetPendingFriends();
			return pending.Count > 0;
		}, 30 * 200));
		Gamespy_Friend asker = Assert.Single(pending);
		Assert.Equal("AskingPlayer", asker.uniqueNick);

		// The player says yes in the main menu's popup (MainV2Menu.OnFriendRequestYes).
		bool? approved = null;
		Gamespy_FriendManager.Instance.ApproveFriend(asker.recordId, ok => approved = ok);
		Gamespy_FriendManager.Instance.RemovePendingFriend(asker);
		Assert.True(Engine.RunUntil(() => approved.HasValue, 60));
		Assert.True(approved.Value);
		Assert.Empty(Gamespy_FriendManager.Instance.GetPendingFriends());
	}
}
