using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The mission jobs around the fight: a turret manned in a mission and achievements the profile
/// keeps.
/// </summary>
public class MissionJobTests : World
{
	[Fact]
	public void TurretRisesWhenMannedOverheatsWhileShootingAndCoolsDownBeforeItFiresAgain()
	{
		StartMission();
		GameObject turretPrefab = Prefab("Turret");
		GameObject gunnerPrefab = Prefab("Gunner");
		TurretController turret = null;
		Player gunner = null;
		Engine.Build(() =>
		{
			turret = ((GameObject)UnityEngine.Object.Instantiate(turretPrefab)).GetComponent<TurretController>();
			gunner = ((GameObject)UnityEngine.Object.Instantiate(gunnerPrefab, new Vector3(5f, 0f, 0f), Quaternion.identity)).GetComponent<Player>();
		});
		Engine.Run(2);

		// The player walks into the turret's trigger, then presses the HUD's enter button.
		gunner.transform.position = new Vector3(1f, 0f, 0f);
		Engine.Run(2);
		turret.EnterTurret();
		Assert.True(turret.IsManned);
		Assert.True(Engine.RunUntil(() => turret.ship.position.y >= 1f, 60));
		Engine.Run(1);
		Assert.Equal(turret.brotherSeatPos.position, gunner.transform.position);

		Assert.True(turret.StartShooting());
		Assert.True(Engine.RunUntil(() => turret.currentTemp >= 1f, 60));
		// Full heat overheats it only when the next frame's heat passes it.
		Engine.Run(1);
		Assert.False(turret.StartShooting());
		Assert.True(Engine.RunUntil(() => turret.currentTemp == 0f, 60));
		Assert.True(turret.StartShooting());
		turret.StopShooting();

		turret.ExitTurret();
		Assert.True(Engine.RunUntil(() => !turret.IsManned, 60));
		Assert.Equal(0f, turret.ship.position.y);
		Assert.Equal(new Vector3(1f, 0f, 0f), gunner.transform.position);
	}

	[Fact]
	public void CampaignAchievementProgressIsSavedInTheProfileAndReadAgainAtTheNextStart()
	{
		StartGame();
		AchievementManager achievements = GameApp.Instance.AchievementManager;

		// GameplayManager.OnMissionFinish, for the first planet's third mission and then its second.
		achievements.CheckCampaignAchievements(0, 2);
		achievements.CheckCampaignAchievements(0, 1);
		Assert.Equal(75f, Percent(achievements, "GB2_ACHIEVE_COMPLETE_C1M5"));

		RestartGame();
		achievements = GameApp.Instance.AchievementManager;
		Assert.Equal(75f, Percent(achievements, "GB2_ACHIEVE_COMPLETE_C1M5"));
		Assert.Equal(0f, Percent(achievements, "GB2_ACHIEVE_COMPLETE_C4M5"));

		achievements.CheckCampaignAchievements(0, 4);
		RestartGame();
		Assert.Equal(100f, Percent(GameApp.Instance.AchievementManager, "GB2_ACHIEVE_COMPLETE_C1M5"));
	}

	static float Percent(AchievementManager achievements, string id)
	{
		return Array.Find(achievements.achievementDetails, details => details.id == id).Percent;
	}
}
