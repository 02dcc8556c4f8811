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
}
