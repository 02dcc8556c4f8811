using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine for each test, with its own data folder.</summary>
public abstract class World : IDisposable
{
	protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
	const string EmailSetting = "DEVICE_ACCOUNT_EMAIL";
	protected const string DeviceEmail = "player@example.com";
	readonly string savedEmail = Environment.GetEnvironmentVariable(EmailSetting);

	protected World()
	{
		Engine.DataPath = dataDir;
		Engine.Reset();
	}

	/// <summary>
	/// Ends the run as the process would, the native library and the game's singletons with it (the
	/// plain ones, and the quit that a MonoBehaviour one saw), and fails the test if a script threw,
	/// which Unity would only have logged.
	/// </summary>
	public virtual void Dispose()
	{
		string thrown = string.Join("\n", Engine.Exceptions);
		Engine.Reset();
		WELBELIX.Destroy();
		ForgetDevice();
		foreach (Type type in typeof(GameApp).Assembly.GetTypes())
		{
			Type singleton = type.BaseType != null && type.BaseType.IsGenericType ? type.BaseType.GetGenericTypeDefinition() : null;
			if (singleton == typeof(SingletonClass<>))
				type.BaseType.GetMethod("ResetInstance").Invoke(null, null);
			else if (singleton == typeof(SingletonMonoBehavior<>))
				type.BaseType.GetField("appTerminated", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		}
		// The GameSpy friends' managers: the run's friends, requests under way and last check.
		foreach (Type type in new[] { typeof(Gamespy_FriendManager), typeof(Gamespy_PendingApprovalManager) })
			type.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(Gamespy_PendingApprovalManager).GetField("timeSinceLastPoll", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -60f);
		if (Directory.Exists(dataDir))
			Directory.Delete(dataDir, true);
		Assert.True(thrown.Length == 0, thrown);
	}

	/// <summary>
	/// Forgets the device's account, and what the game keeps of it for a whole run in statics that
	/// Engine.Reset doesn't reach: the device's e-mail (GameApp) and the GameSpy password and nick
	/// (Gamespy_Authenticate).
	/// </summary>
	protected void ForgetDevice()
	{
		Environment.SetEnvironmentVariable(EmailSetting, savedEmail);
		typeof(GameApp).GetField("deviceEmail", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		foreach (string field in new[] { "password", "uniqueNick" })
			typeof(Gamespy_Authenticate).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	/// <summary>
	/// Starts the game and loads the player's profile once the login is done, as InitScript does:
	/// the GameSpy login that starts with the game, here on a device whose account has that e-mail,
	/// whose new GameSpy account is asked for its nick in the native dialog, which the player
	/// answers as soon as it shows. The game reads the device's e-mail once a run.
	/// </summary>
	protected static ProfileManager StartAfterGamespyLogin(string nick, string email = DeviceEmail)
	{
		Environment.SetEnvironmentVariable(EmailSetting, email);
		GServeManager gserve = Launch();
		Assert.True(RunTyping(nick, () => Gamespy_Authenticate.Instance.AuthenticationSucessful && Gamespy_Authenticate.UniqueNick == nick
			&& gserve.IsLoggedIn() && !gserve.IsLoggingIn, 600));
		GameApp.Instance.ProfileManager.LoadAll();
		return GameApp.Instance.ProfileManager;
	}

	/// <summary>
	/// Runs frames until the condition holds, at most that many; the player types the text into the
	/// game's native text dialog (the maker's Java utility's, ZenmetorGServeUtil) as soon as it shows.
	/// </summary>
	protected static bool RunTyping(string text, Func<bool> condition, int frames)
	{
		return Engine.RunUntil(() =>
		{
			ZenmetorGServeUtil.Type(text);
			return condition();
		}, frames);
	}

	/// <summary>
	/// Another device, a second process of this program (its Main) with its own data folder and
	/// the servers' data of this test's device: GameSpy's, and the native library's server's.
	/// </summary>
	protected Process OtherDevice(StringBuilder output, params string[] args)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
		start.ArgumentList.Add("exec");
		start.ArgumentList.Add(typeof(World).Assembly.Location);
		start.ArgumentList.Add(Path.Combine(dataDir, "other-device"));
		foreach (string arg in args)
			start.ArgumentList.Add(arg);
		start.Environment["GAMESPY_DATA_DIR"] = Path.Combine(dataDir, "gamespy");
		start.Environment["NGSERV_DATA_DIR"] = Path.Combine(dataDir, "ngserv");
		Process process = new Process { StartInfo = start };
		process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
		process.ErrorDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
		process.Start();
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
		return process;
	}

	/// <summary>Runs what another device does to its end.</summary>
	protected void RunOtherDevice(params string[] args)
	{
		StringBuilder output = new StringBuilder();
		using (Process process = OtherDevice(output, args))
		{
			bool ended = process.WaitForExit(120000);
			// Its output may still come in until the last wait, from the process's reader threads.
			lock (output)
				Assert.True(ended && process.ExitCode == 0, "The other device:\n" + output);
			process.WaitForExit();
		}
	}

	/// <summary>
	/// Another player (OtherDevice: the host program, a new profile's first mission left for the
	/// main menu) asks the player, whose nick is given, to be friends from the brotherhood: the
	/// GameSpy invite, the nick typed.
	/// </summary>
	protected void AskedToBeFriendsBy(string otherNick, string nick)
	{
		string[] presses = { otherNick, "PercyButtonPressed", "PauseButtonPressed", "SurrenderPressed", "OnMenuDismiss", "MenuButtonPressed", "NoPressed", "BrotherhoodButtonPressed", "InviteGameCenterPressed", nick };
		RunOtherDevice(new[] { "host" }.Concat(presses.SelectMany(press => new[] { "--press", press })).ToArray());
	}

	/// <summary>
	/// Another player asks the player in this device's main menu to be friends (AskedToBeFriendsBy).
	/// The player says yes in the main menu's popup once the game checks for requests again, at
	/// most once a minute: here as the app comes back from another a minute on.
	/// </summary>
	protected void BefriendedBy(string otherNick, string nick)
	{
		AskedToBeFriendsBy(otherNick, nick);
		Engine.Run((int)(60 / Engine.FrameTime));
		SceneTests.Press("@pause", "@resume");
		Assert.Contains("popup=Gamespy_ACCEPT_REQUEST", Scenes.State());
		Assert.Equal(otherNick, Assert.Single(Gamespy_FriendManager.Instance.GetPendingFriends()).uniqueNick);
		SceneTests.Press("YesPressed");
		Assert.Empty(Gamespy_FriendManager.Instance.GetPendingFriends());
	}

	/// <summary>Makes objects as a scene holds them: Awake runs when the build ends.</summary>
	protected static T Spawn<T>(string name, Action<T> setup = null) where T : Component
	{
		T component = null;
		Engine.Build(() =>
		{
			component = new GameObject(name).AddComponent<T>();
			setup?.Invoke(component);
		});
		return component;
	}

	/// <summary>
	/// Makes the first scene's GameApp as the scene holds it, with the manager prefabs it clones
	/// (items, specials, localization, achievements) from Resources; its Awake starts the managers.
	/// </summary>
	protected static GServeManager Launch()
	{
		Spawn<GameApp>("GameApp", app =>
		{
			app.itemDataManagerPrefab = (GameObject)Resources.Load("Managers/ItemDataManager");
			app.specialsManagerPrefab = (GameObject)Resources.Load("Special/SpecialsManager");
			app.localizationManagerPrefab = (GameObject)Resources.Load("Managers/Localization");
			app.achievementManagerPrefab = (GameObject)Resources.Load("Managers/AchievementManager");
			app.localizedFonts = new UIFont[0];
		});
		return GameApp.Instance.GServeManager;
	}

	/// <summary>Starts the game and loads the player's profile, a new one at the first start.</summary>
	protected static ProfileManager StartGame()
	{
		Launch();
		Engine.Step();
		GameApp.Instance.ProfileManager.LoadAll();
		return GameApp.Instance.ProfileManager;
	}

	/// <summary>Quits as the game does (GameApp hands the quit to GServeManager) and starts again.</summary>
	protected static ProfileManager RestartGame()
	{
		GameApp.Instance.GServeManager.HandleApplicationQuit();
		Engine.Reset();
		return StartGame();
	}

	/// <summary>
	/// Starts the game as its first scene does, GameApp cloning its manager prefabs, and loads the
	/// player's profile; then loads a mission scene as the game does (GameSettings.LoadGameplayScene,
	/// then LoadingScript and the HUD, through the host's scenes), holding what every mission scene
	/// holds, and waits until its GameplayManager has begun it.
	/// </summary>
	protected static MissionProgressManager StartMission()
	{
		StartGame();
		Scenes.Register();
		Engine.RegisterScene("Test_Mission", () => Scenes.MissionObjects(null));
		GameSettings.Instance.Planet = GameSettings.Instance.Mission = 0;
		GameSettings.Instance.LoadGameplayScene("Test_Mission", "HUD_Scene");
		Assert.True(Engine.RunUntil(() => SingletonMonoBehavior<GameplayManager>.InstanceExists && Scenes.WaitingForPlayer(), 600));
		return GameApp.Instance.ProfileManager.PlayerProfile.MissionProgress;
	}

	/// <summary>
	/// A prefab only these tests use, read from tests/Game.Tests/Prefabs/Gameplay as an asset
	/// bundle, the way the game's bundles hold its enemies, bullets and pickups.
	/// </summary>
	protected static GameObject Prefab(string name)
	{
		string folder = null;
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null && folder == null; dir = dir.Parent)
		{
			string candidate = Path.Combine(dir.FullName, "tests", "Game.Tests", "Prefabs", "Gameplay");
			if (Directory.Exists(candidate))
				folder = candidate;
		}
		return (GameObject)new WWW("file://" + folder).assetBundle.Load(name, typeof(GameObject));
	}

	/// <summary>An inactive object holding T, for the game to clone as it clones a prefab.</summary>
	protected static GameObject Template<T>(string name, Action<T> setup) where T : Component
	{
		GameObject go = new GameObject(name);
		go.active = false;
		T component = go.AddComponent<T>();
		if (setup != null)
			setup(component);
		return go;
	}
}
