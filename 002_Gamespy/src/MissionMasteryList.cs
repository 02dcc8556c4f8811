/*
 * Fills a list of mastery tiers for one mission, or deactivates itself when the planet data
 * manager is missing, uninitialized, or reports that the mission can't be mastered. Each tier's
 * value and bonus come from the manager.
 */
using UnityEngine;

////////////////////////////////////////////////////////////////////
// MissionMasteryList
////////////////////////////////////////////////////////////////////
[AddComponentMenu("Scripts/UI/MissionMasteryList")]
public class MissionMasteryList : MonoBehaviour 
{
	// Variables //////////////////////////////////////////////////////
	public UILabel[] masteryDescriptionLabel;
	public UISprite[] masteryIconSprite;
	
	private int planet;
	private int mission;
	private PlanetGameMode gameMode;
	
	// Functions //////////////////////////////////////////////////////

	public void Set(int planet, int mission, PlanetGameMode gameMode)
	{
		// Save data.
		this.planet = planet;
		this.mission = mission;
		this.gameMode = gameMode;
		
		PlanetDataManager manager = SingletonClass<PlanetDataManager>.Instance;
		if(manager == null || manager.Initialized == false || manager.CanMissionBeMastered(planet, mission, gameMode) == false)
		{
			SetEmpty();
		}
		else
		{
			// Enable.
			gameObject.SetActiveRecursively(true);
			// The tier count comes from the manager and may exceed the label array; the index
			// check skips tiers that have no label.
			for(int i = 0; i < manager.GetNumMissionMasteryTiers(planet, mission, gameMode); i++)
			{
				if(i < masteryDescriptionLabel.Length && masteryDescriptionLabel[i] != null)
				{
					int value = manager.GetMissionMasteryValue(planet, mission, gameMode, i);
					int bonus = manager.GetMissionMasteryBonus(planet, mission, gameMode, i);
					string stat = "[00FF00]{0:00}:{1:00}[FFFFFF]";
					string format = "";
					if(gameMode == PlanetGameMode.Endurance)
					{
						// Survival time.
						stat = string.Format(stat, value / 60, value % 60);
						format = Localization.instance.Get("Featured_Mastery_Minutes");

						masteryDescriptionLabel[i].text = string.Format(format, stat, bonus);
					}
				}
			}
		}
	}
	
	private void SetEmpty()
	{
		gameObject.SetActiveRecursively(false);
	}
}
