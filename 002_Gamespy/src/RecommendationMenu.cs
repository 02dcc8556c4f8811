using UnityEngine;

/// <summary>
/// The briefing shown before a mission starts: its name, the barrier colours it holds against the
/// player's guns, and its mastery goals. Starting from here loads the mission.
/// </summary>
[AddComponentMenu("")]
public class RecommendationMenu : ShellMenu
{
	public UILabel missionNameLabel;
	public MissionBarriersList barriersList;
	public MissionMasteryList masteryList;

	private int planet;
	private int mission;
	private PlanetGameMode gameMode;

	public void SetMissionInfo(int planet, int mission, PlanetGameMode gameMode)
	{
		this.planet = planet;
		this.mission = mission;
		this.gameMode = gameMode;

		PlanetDataManager planetData = SingletonClass<PlanetDataManager>.Instance;
		if (missionNameLabel != null)
		{
			missionNameLabel.text = Localization.instance.Get(planetData.GetMissionName(planet, mission, gameMode));
		}
		if (barriersList != null)
		{
			barriersList.Set(planet, mission, gameMode);
		}
		if (masteryList != null)
		{
			masteryList.Set(planet, mission, gameMode);
		}
	}

	/// <summary>
	/// Starts the mission from the beginning: arcade missions run on the arcade progress, the others
	/// on the campaign's.
	/// </summary>
	private void StartMissionPressed()
	{
		ProfileManager profileManager = GameApp.Instance.ProfileManager;
		GameSettings settings = SingletonClass<GameSettings>.Instance;
		settings.Planet = planet;
		settings.Mission = mission;
		settings.GameMode = gameMode;
		if (gameMode == PlanetGameMode.Arcade)
		{
			profileManager.PlayerProfile.SwitchToArcadeMissionProgress();
		}
		else
		{
			profileManager.PlayerProfile.SwitchToLocalMissionProgress();
		}
		profileManager.PlayerProfile.MissionProgress.Clear();

		string sceneName = SingletonClass<PlanetDataManager>.Instance.GetSceneName(planet, mission, gameMode);
		settings.LoadGameplayScene(sceneName, "HUD_Scene");
	}
}
