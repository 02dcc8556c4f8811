using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The app's own jobs, its boot, content and lifecycle: the content version list it fetches, a
/// reboot and the forced update the server asks for.
/// </summary>
public class AppTests : World
{
	readonly string webServer = WWW.Server;

	public override void Dispose()
	{
		WWW.Server = webServer;
		base.Dispose();
	}

	/// <summary>As InitScript: the loader fetches Version.txt and looks for bundles to download.</summary>
	static BundleVersioning FetchBundleVersions()
	{
		Loader loader = Loader.Instance;
		bool done = false;
		loader.StartCoroutine(Then(loader.RetrieveBundleVersionData(), () => done = true));
		Assert.True(Engine.RunUntil(() => done, 100));
		return loader.BundleVersionData;
	}

	static IEnumerator Then(IEnumerator job, Action done)
	{
		yield return Loader.Instance.StartCoroutine(job);
		done();
	}

	[Fact]
	public void ServedVersionListIsHeldAndCachedAndATamperedCacheIsRefused()
	{
		StartGame();
		// This machine's folder stands for the bundle server: Version.txt sits where the game asks for it.
		WWW.Server = Path.Combine(dataDir, "web");
		string served = WWW.Server + new Uri(AppConfig.GetBundleURLS3()).AbsolutePath;
		Directory.CreateDirectory(served);
		File.WriteAllText(Path.Combine(served, "Version.txt"), "{\"Data\":{\"source\":\"remote\",\"version\":7},\"Text\":{\"source\":\"local\"}}");

		BundleVersioning versions = FetchBundleVersions();
		Assert.Equal(BundleVersioning.Source.Remote, versions.GetBundleSource(Loader.BundleType.Data, true));
		Assert.Equal(7, versions.GetBundleVersion(Loader.BundleType.Data, true));
		Assert.Equal(BundleVersioning.Source.Local, versions.GetBundleSource(Loader.BundleType.Text, true));
		Assert.True(Loader.Instance.BundleUpdatesAvailable);

		// Offline, the next start keeps the verified copy in the cache.
		WWW.Server = null;
		RestartGame();
		Assert.Equal(7, FetchBundleVersions().GetBundleVersion(Loader.BundleType.Data, true));

		// A cached copy changed behind the game's back fails its digest and is ignored.
		string cached = Path.Combine(Application.temporaryCachePath, "Version.txt");
		File.WriteAllText(cached, File.ReadAllText(cached).Replace("7", "9"));
		RestartGame();
		versions = FetchBundleVersions();
		Assert.Equal(BundleVersioning.Source.Resource, versions.GetBundleSource(Loader.BundleType.Data, true));
		Assert.Equal(BundleVersioning.DefaultLocalVersion, versions.GetBundleVersion(Loader.BundleType.Data, true));
	}

	[Fact]
	public void RebootDropsTheUnsavedProfileAndStartsAgainFromTheStartupScene()
	{
		Scenes.Register();
		Application.LoadLevel("Startup_Scene");
		Assert.True(RunTyping("Player", () => Application.loadedLevelName == "BroSelect_Scene" && Scenes.WaitingForPlayer(), 3000));
		GameApp app = GameApp.Instance;
		LocalProfile before = app.ProfileManager.PlayerProfile;
		int soft = before.PlayerData.GetSoftCurrency();
		before.PlayerData.AddSoftCurrency(500, "unsaved");
		List<string> scenes = new List<string>();
		Engine.SceneLoaded += (scene, index) => scenes.Add(scene);

		app.Reboot(true);

		Assert.True(Engine.RunUntil(Scenes.WaitingForPlayer, 3000));
		Assert.Equal(new[] { "Startup_Scene", "Init_Scene", "Loading_Scene", "BroSelect_Scene" }, scenes);
		Assert.Same(app, GameApp.Instance);
		Assert.NotSame(before, app.ProfileManager.PlayerProfile);
		Assert.Equal(soft, app.ProfileManager.PlayerProfile.PlayerData.GetSoftCurrency());
		Assert.True(app.GServeManager.IsLoggedIn());
	}

	[Fact]
	public void ServerRefusingTheAppVersionOffersTheUpdateWhichOpensTheStore()
	{
		// The server takes clients from 9.0.0 on; this one is 0.0.0, as GAME_CLIENT_VERSION is not set.
		File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "ngserv")).FullName, "ngserv_min_version.txt"), "9.0.0\n");
		Application.lastOpenedURL = null;
		SceneTests.Boot();
		SceneTests.Press("Player", "PercyButtonPressed", "PauseButtonPressed", "SurrenderPressed");

		// The login was refused, and the menu scene offers the update.
		Assert.False(WELBELIX.LocalUser.IsAuthenticated());
		Assert.Contains("popup=ForcedUpdate_Message", Scenes.State());
		SceneTests.Press("YesPressed");
		Assert.Equal(AppConfig.GetAppStoreUrl(), Application.lastOpenedURL);
	}
}
