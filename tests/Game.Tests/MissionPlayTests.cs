using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Missions played from the start through the host's presses, as a player plays them: the HUD's
/// sticks held (move:X,Y or shoot:X,Y, for a while), its buttons pressed. The bros, their guns and
/// the placeholder enemies are the files under Resources, brought in by the game's own loaders.
/// </summary>
public class MissionPlayTests : World
{
	static Player Player
	{
		get { return EntityManager.Instance.Player; }
	}

	/// <summary>The enemy spawner of the mission's wave.</summary>
	static SpawnPointSpawnManager Spawner(int wave)
	{
		GameObject waveSequence = GameplayManager.Instance.MissionSequence.spawnObjectsData[wave].target;
		return waveSequence.GetComponent<SpawnSequenceManager>().spawnObjectsData[0].target.GetComponent<SpawnPointSpawnManager>();
	}

	/// <summary>
	/// The first mission from bro select: the player walks onto the SC collectable ahead, then
	/// holds the shoot stick towards the enemies coming in, whose kills pay their score, SC and XP;
	/// both waves shot down win the mission, whose wrap-up credits the SC, the pickup's SC and the
	/// XP's level-up, kept at the next start.
	/// </summary>
	[Fact]
	public void FirstMissionIsWonWithTheShootStickAndItsRewardsAreKeptAtTheNextStart()
	{
		SceneTests.Boot();
		SceneTests.Press("Player", "PercyButtonPressed");
		LocalProfile profile = GameApp.Instance.ProfileManager.PlayerProfile;
		MissionProgressManager progress = profile.MissionProgress;
		GunManager guns = Player.GunManager;
		Assert.Equal("GUN_rifle_005", guns.CurrentGun.name);
		Assert.Same(Player.gameObject, guns.CurrentGun.transform.parent.parent.gameObject);
		// The AI partner, the other bro, armed with its own profile's gun.
		AIPlayer partner = EntityManager.Instance.AIPlayer as AIPlayer;
		Assert.True(partner.Spawned);
		Assert.NotNull(partner.GunManager.CurrentGun);

		SceneTests.Press("move:1,0:0.5");
		Assert.True(Player.transform.position.x > 2f);
		Assert.Contains(progress.collectables, item => item.itemId == "Collectable_SC_100");

		SceneTests.Press("shoot:1,0:3");
		Assert.Equal(1, progress.CollectedKills);
		Assert.Equal(5, progress.CollectedSC);
		Assert.True(progress.ScoreManager.MissionScore >= 100);
		Assert.Equal(100f, Player.Health);

		SceneTests.Press("shoot:1,0:8");
		Assert.Equal("Menu_V2_Scene", Application.loadedLevelName);
		Assert.Same(ShellManager.Instance.wrapupV2Menu, ShellManager.Instance.ActiveMenu);
		Assert.Equal(10, profile.PlayerData.GetSoftCurrency());
		Assert.Equal(100, profile.PlayerData.XP);
		Assert.Equal(1, profile.Level); // the second, counted from 0
		Assert.Equal(1, profile.MissionStatusInfo.GetNumMissionsCompleted(0, PlanetGameMode.Campaign));
		// The wrap-up left awards its loot, the pickup's 100 SC.
		SceneTests.Press("OnMenuDismiss");
		Assert.Equal(110, profile.PlayerData.GetSoftCurrency());

		profile = SceneTests.Restart();
		Assert.Equal(110, profile.PlayerData.GetSoftCurrency());
		Assert.Equal(100, profile.PlayerData.XP);
		Assert.Equal(1, profile.Level);
	}

	/// <summary>
	/// The player who doesn't fight back is struck down by the enemy, which runs up to them; the
	/// death popup's revive buys a health pack with HC and plays on where they fell, twice in a row;
	/// the HC spent stays spent at the next start.
	/// </summary>
	[Fact]
	public void PlayerKilledByTheEnemyIsRevivedWithAHealthPackBoughtWithHCAndPlaysOn()
	{
		SceneTests.Boot();
		SceneTests.Press("Player", "PercyButtonPressed");
		LocalProfile profile = GameApp.Instance.ProfileManager.PlayerProfile;
		int hc = profile.PlayerData.GetHardCurrency();

		// A finger resting on the move stick, while the enemy comes.
		SceneTests.Press("move:0,0:15");
		Assert.True(Player.IsDead);
		Assert.Contains("deathPopup=open", Scenes.State());
		Actor enemy = null;
		foreach (Entity entity in EntityManager.Instance.Entities)
			if (entity is Actor actor && actor.IsEnemy && !actor.IsDead)
				enemy = actor;
		Assert.True((enemy.transform.position - Player.transform.position).magnitude < 3f);

		SceneTests.Press("UsePressed");
		Assert.False(Player.IsDead);
		Assert.DoesNotContain("deathPopup=open", Scenes.State());
		Assert.Equal(hc - 5, profile.PlayerData.GetHardCurrency());
		Assert.Equal(0, profile.Inventory.GetItemCount("Health_Pack_1"));

		// Struck down again and revived again: each bro is one of the mission's entities still.
		SceneTests.Press("move:0,0:15", "UsePressed");
		Assert.False(Player.IsDead);
		Assert.Equal(hc - 10, profile.PlayerData.GetHardCurrency());
		int players = 0, partners = 0;
		foreach (Entity entity in EntityManager.Instance.Entities)
		{
			players += entity == Player ? 1 : 0;
			partners += entity == EntityManager.Instance.AIPlayer ? 1 : 0;
		}
		Assert.Equal((1, 1), (players, partners));

		// The enemy, which went for the partner, is now behind the player.
		SceneTests.Press("shoot:-1,0:10");
		Assert.Same(ShellManager.Instance.wrapupV2Menu, ShellManager.Instance.ActiveMenu);
		Assert.Equal(hc - 10, SceneTests.Restart().PlayerData.GetHardCurrency());
	}

	/// <summary>
	/// The first planet's one mission won from the planet menu completes the planet: once the
	/// wrap-up is left and its level-up and the pickup's item popup closed, the game asks for a
	/// rating, whose yes opens the store's rate page and, on a Google build, pays 5 HC, kept with
	/// the rated version at the next start.
	/// </summary>
	[Fact]
	public void PlanetCompletedFromThePlanetMenuAsksForARatingWhichIsSavedAndRewardedWith5HC()
	{
		LocalProfile profile = SceneTests.StartAtMainMenu();
		SceneTests.Press("SinglePlayerButtonPressed", "Mission1/MissionSelected", "StartMissionPressed", "move:1,0:0.5", "shoot:1,0:8", "OnMenuDismiss", "ClosePressed", "YesPressed");
		Assert.Contains("popup=Rate_Game_Popup_Android", Scenes.State());
		int hc = profile.PlayerData.GetHardCurrency();
		Application.lastOpenedURL = null;

		SceneTests.Press("YesPressed");
		Assert.Equal(AppConfig.GetRateGameUrl(), Application.lastOpenedURL);
		Assert.True(Engine.RunUntil(() => profile.PlayerData.GetHardCurrency() == hc + 5, 200));
		SceneTests.Restart();
		Assert.Equal(hc + 5, GameApp.Instance.ProfileManager.PlayerProfile.PlayerData.GetHardCurrency());
		WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;
		Assert.Equal(AppConfig.GetGameVersion(), GServeUtil.GetStringAttributeValue(WELBELIX.LocalUser, "LastRatedVersion", GServeUtil.COLLECTION_PLAYER_DATA, null, ref error));
	}

	/// <summary>
	/// A mission left after its first wave (the game quits) resumes at its second at the next
	/// start, paused until the player resumes it.
	/// </summary>
	[Fact]
	public void MissionLeftAfterItsFirstWaveResumesAtItsSecondAtTheNextStart()
	{
		SceneTests.Boot();
		SceneTests.Press("Player", "PercyButtonPressed", "shoot:1,0:3");
		Assert.True(Engine.RunUntil(() => GameApp.Instance.ProfileManager.PlayerProfile.MissionProgress.Wave == 1, 300), Scenes.State());

		SceneTests.Restart();
		Assert.Equal("Planet01_Mission01", Application.loadedLevelName);
		Assert.Equal(1, GameApp.Instance.ProfileManager.PlayerProfile.MissionProgress.Wave);
		Assert.Equal(0f, Time.timeScale);
		SceneTests.Press("ResumePressed");
		SpawnPointSpawnManager first = Spawner(0), second = Spawner(1);
		Assert.True(Engine.RunUntil(() => second.GetActiveObjectCount() == 1, 120));
		Assert.Equal(0, first.GetActiveObjectCount());
	}

	/// <summary>
	/// An arcade mission from the main menu: its kills' SC, cached in the arcade progress, is
	/// credited by its wrap-up (whose leaderboard ranks the player's best), after a surrender too.
	/// </summary>
	[Fact]
	public void ArcadeMissionsWrapUpCreditsTheSCOfItsKills()
	{
		LocalProfile profile = SceneTests.StartAtMainMenu();
		SceneTests.Press("CooperativeButtonPressed", "SingleplayerSelected", "StartMissionPressed", "shoot:1,0:3");
		Assert.Equal(PlanetGameMode.Arcade, GameSettings.Instance.GameMode);
		int sc = profile.MissionProgress.CollectedSC;
		Assert.True(sc >= 5, Scenes.State() + " " + profile.MissionProgress.CollectedKills);

		SceneTests.Press("PauseButtonPressed", "SurrenderPressed");
		Assert.Same(ShellManager.Instance.wrapupV2Menu, ShellManager.Instance.ActiveMenu);
		Assert.Equal(sc, profile.PlayerData.GetSoftCurrency());
		// The GameSpy sign-in is the game's Game Center login: the table ranks the player's saved
		// best among their friends, none here, with no login row under it.
		UIXTable rows = ShellManager.Instance.wrapupV2Menu.GetComponent<WrapupV2Menu>().leaderboardTable.tableInstance;
		Assert.Equal(1, rows.GetRowCount(0));
		LeaderboardItem best = rows.GetItemInstance(0, 0).GetComponent<LeaderboardItem>();
		long score = profile.EndlessModeScore(GameSettings.Instance.LastPlanet, GameSettings.Instance.LastMission);
		Assert.True(score > 0);
		Assert.Equal(("1", LeaderboardUtilities.FormatScore(score)), (best.rankLabel.text, best.scoreLabel.text));
		Assert.Equal((Color32)Color.green, (Color32)best.scoreLabel.color);
		Assert.Equal(sc, SceneTests.Restart().PlayerData.GetSoftCurrency());
	}

	/// <summary>
	/// The tournament menu joins the player to the round of the tournament open to their level
	/// when they enter it, not before; its play button starts the tournament's mission through the
	/// mission briefing, and the mission won submits its score to the player's bracket, which the
	/// menu shows again as the mission's wrap-up, in its standings' row too.
	/// </summary>
	[Fact]
	public void TournamentMissionStartedFromTheTournamentMenuSubmitsItsScore()
	{
		// One tournament open to the player's level, in the server's tournaments file.
		long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		Directory.CreateDirectory(Path.Combine(dataDir, "ngserv"));
		File.WriteAllText(Path.Combine(dataDir, "ngserv", "ngserv_tournaments.txt"), $"Weekly|x|0|100|{now - 1000}|{now + 86400000}|{now - 1000}|{now + 86400000}|1|1|8\n");
		SceneTests.StartAtMainMenu();
		Assert.Null(GameApp.Instance.ProfileManager.tournamentBracket);

		SceneTests.Press("TournamentButtonPressed");
		TournamentMenu menu = (TournamentMenu)ShellManager.Instance.tournamentMenu;
		Assert.Equal(1, GameApp.Instance.ProfileManager.tournamentBracket.GetNumParticipants());
		Assert.Equal(1, menu.leaderboardTable.tableInstance.GetRowCount(0));

		SceneTests.Press("PlayPressed");
		Assert.Same(ShellManager.Instance.recommendationMenu, ShellManager.Instance.ActiveMenu);
		SceneTests.Press("StartMissionPressed");
		Assert.Equal(SingletonClass<PlanetDataManager>.Instance.GetSceneName(0, 0, PlanetGameMode.Tournament), Application.loadedLevelName);
		Assert.Equal(PlanetGameMode.Tournament, GameSettings.Instance.GameMode);

		SceneTests.Press("shoot:1,0:10");
		Assert.True(Application.loadedLevelName == "Menu_V2_Scene", Scenes.State());
		Assert.Same(menu = (TournamentMenu)ShellManager.Instance.tournamentMenu, ShellManager.Instance.ActiveMenu);
		long score = 0;
		Assert.True(GameApp.Instance.ProfileManager.tournamentBracket.GetScoreOfParticipant(WELBELIX.LocalUser, ref score));
		Assert.True(score > 0);
		Assert.Equal(LeaderboardUtilities.FormatScore(score), menu.scoreLabel.text);
		// The standings' row, the player's: rank and score.
		TournamentLeaderboardItem row = menu.leaderboardTable.tableInstance.GetItemInstance(0, 0).GetComponent<TournamentLeaderboardItem>();
		Assert.Equal(("1", LeaderboardUtilities.FormatScore(score)), (row.rankLabel.text, row.scoreLabel.text));
	}
}
