using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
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
	/// Another device (World.OtherDevice), a second process of this program: its data folder is the
	/// first argument and what its player does the second (host: the host program, run with the
	/// rest as its arguments); the servers' data is the test's.
	/// </summary>
	public static int Main(string[] args)
	{
		Engine.DataPath = args[0];
		Engine.Reset();
		switch (args[1])
		{
			case "save": SceneTests.PlayOnAnotherDevice(args[2], args[3]); break;
			case "gift": SendGiftAndInvite(args[2]); break;
			case "host": return (int)typeof(Scenes).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "--data", args[0] }.Concat(args.Skip(2)).ToArray() });
		}
		Console.WriteLine(string.Join("\n", Engine.Exceptions));
		return Engine.Exceptions.Count;
	}

	/// <summary>
	/// Two devices, each with its account, start the game and press as the README shows: a new
	/// profile's first mission left for the main menu, then co-op and an arcade planet's
	/// multiplayer. This one, in this process through the host's scenes, finds no game and hosts
	/// one; the other, a second process of the host program, finds and joins it. Once both play,
	/// this one, the match's server, surrenders, and the other, left in the mission, hears it.
	/// </summary>
	[Fact]
	public void TwoGamesStartedAsTheReadmeShowsMeetInOneCoopMissionAndTheOneLeftLosesTheConnection()
	{
		string[] presses = { "PercyButtonPressed", "PauseButtonPressed", "SurrenderPressed", "OnMenuDismiss", "MenuButtonPressed", "NoPressed", "CooperativeButtonPressed" };
		SceneTests.Boot();
		SceneTests.Press(new[] { "HostPlayer" }.Concat(presses).ToArray());
		Assert.True(Scenes.Press("MultiplayerSelected"));
		Assert.True(RunLive(() => Gamespy_AutoMatch.Instance != null && Gamespy_AutoMatch.Instance.GetStatus() == Gamespy_AutoMatch.AutoMatchState.HOST_WAITING, 20));
		StringBuilder output = new StringBuilder();
		string[] args = new[] { "host", "--press", "JoiningPlayer" }.Concat(presses.Append("MultiplayerSelected").Append("move:0,0:6").SelectMany(press => new[] { "--press", press })).ToArray();
		using (Process joiner = OtherDevice(output, args))
		{
			Func<string> partner = () => { lock (output) return "\nThe other player's process:\n" + output; };
			try
			{
				Multiplayer multiplayer = Multiplayer.Instance;
				string arcade = SingletonClass<PlanetDataManager>.Instance.GetSceneName(0, 0, PlanetGameMode.Arcade);
				Assert.True(RunLive(() => multiplayer.IsGameplay() && GameplayManager.MissionActive, 60), "not in gameplay: " + multiplayer.State + partner());
				Assert.Equal(arcade, Application.loadedLevelName);
				Assert.Equal(2, multiplayer.GetNumberPlayers());
				int idle = 0;
				Assert.True(RunLive(() => (idle = Scenes.WaitingForPlayer() ? idle + 1 : 0) > 30, 10));
				SceneTests.Press("PauseButtonPressed", "SurrenderPressed");
				Assert.True(joiner.WaitForExit(30000) && joiner.ExitCode == 0, partner());
				Assert.Matches("REACHED scene=" + arcade + " missionActive=True .* match=LOST_CONNECTION", partner());
			}
			finally
			{
				if (!joiner.HasExited)
					joiner.Kill();
			}
		}
	}

	/// <summary>
	/// The other player of GiftAndInviteSentWhileThePlayersGameIsNotRunningReachItAtItsNextStart,
	/// whose friend request the player approved: at its next start the friend list comes with the
	/// login, and in the main menu's brotherhood it presses the invite on the friend's row
	/// (FriendBroListItem.InvitePressed). The gift is the library's
	/// WELBELIXRemoteUser.SendSoftCurrency, as the test harness TESTGServer's "Send Gift" sends it:
	/// the game itself has no gift to send.
	/// </summary>
	static void SendGiftAndInvite(string friendNick)
	{
		SceneTests.Boot();
		SceneTests.Press("BrotherhoodButtonPressed");
		Assert.Equal(1, WELBELIX.LocalUser.GetFriendList().Size());
		WELBELIXRemoteUser friend = WELBELIX.LocalUser.GetFriendList().GetElementAt(0);
		// The list is built again two seconds after the friends' profiles come in, its selection on
		// its last row. The press of the friend's row's invite brings the list to that row first, as
		// the player's drag does, where the row shows its buttons; then the game hosts the invited game.
		Engine.Run(90);
		Assert.True(Scenes.Press(friendNick + "/InvitePressed"));
		friend.SendSoftCurrency("Test Gift", 100, 24 * 3600, null);
		GameApp.Instance.GServeManager.HandleApplicationQuit();
	}

	/// <summary>
	/// A friend request made while the player plays the first mission is asked in the main menu as
	/// soon as the player first comes to it: the first check of a run is not held off.
	/// </summary>
	[Fact]
	public void FriendRequestMadeBeforeTheFirstVisitToTheMainMenuIsAskedThere()
	{
		SceneTests.Boot();
		SceneTests.Press("Player", "PercyButtonPressed");
		AskedToBeFriendsBy("AskingPlayer", "Player");
		SceneTests.Press("PauseButtonPressed", "SurrenderPressed", "OnMenuDismiss", "MenuButtonPressed", "NoPressed");
		Assert.Contains("popup=Gamespy_ACCEPT_REQUEST", Scenes.State());
		Assert.Equal("AskingPlayer", Assert.Single(Gamespy_FriendManager.Instance.GetPendingFriends()).uniqueNick);
	}

	/// <summary>
	/// Another player asks the player to be friends, and the player says yes (World.BefriendedBy).
	/// A gift and an invite the friend then sends while the player's game is not running wait on
	/// the server and reach the game at its next start: the gift credited and its text shown in a
	/// native alert, the invite asked in the main menu's popup, and both acknowledged.
	/// </summary>
	[Fact]
	public void GiftAndInviteSentWhileThePlayersGameIsNotRunningReachItAtItsNextStart()
	{
		SceneTests.StartAtMainMenu();
		BefriendedBy("GivingPlayer", "Player");
		GameApp.Instance.GServeManager.HandleApplicationQuit();
		Engine.Reset();
		RunOtherDevice("gift", "Player");

		List<string> log = new List<string>();
		Action<string> writer = UnityEngine.Debug.Writer;
		UnityEngine.Debug.Writer = line => { log.Add(line); writer(line); };
		try
		{
			SceneTests.Boot();
			Assert.True(Engine.RunUntil(() => Scenes.State().Contains("popup=mp_game_invite_body"), 30), Scenes.State());
		}
		finally
		{
			UnityEngine.Debug.Writer = writer;
		}
		Assert.Equal(100, GameApp.Instance.ProfileManager.PlayerProfile.PlayerData.GetSoftCurrency());
		Assert.Contains("AJavaTools alert:  | Test Gift [OK]", log);
		Assert.Equal("GivingPlayer", GameApp.Instance.inviter);
		Assert.Equal(0, WELBELIX.LocalUser.GetMessageQueue().GetNumMessagesToProcess());

		// Acknowledged, the gift has left the server: a start after a quick quit pays nothing more.
		GameApp.Instance.GServeManager.HandleApplicationQuit();
		Engine.Reset();
		SceneTests.Boot();
		Assert.Equal(100, GameApp.Instance.ProfileManager.PlayerProfile.PlayerData.GetSoftCurrency());
	}
}
