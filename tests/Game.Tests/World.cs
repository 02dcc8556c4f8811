using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine for each test, with its own data folder.</summary>
public abstract class World : IDisposable
{
	protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	protected World()
	{
		Engine.DataPath = dataDir;
		Engine.Reset();
	}

	/// <summary>
	/// Ends the run as the process would, the native library with it, and fails the test if a script
	/// threw, which Unity would only have logged.
	/// </summary>
	public virtual void Dispose()
	{
		string thrown = string.Join("\n", Engine.Exceptions);
		Engine.Reset();
		WELBELIX.Destroy();
		if (Directory.Exists(dataDir))
			Directory.Delete(dataDir, true);
		Assert.True(thrown.Length == 0, thrown);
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
