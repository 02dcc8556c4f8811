/// <summary>
/// Decides when to ask the player to rate the game: a campaign mission that brings the planet's
/// completed count up to recentNumMissions queues a popup, shown once the wrap-up closes unless
/// this game version was already rated. OnMissionStart must run before OnMissionFinish for the same
/// mission. The rated version lives in the player-data collection via LoadProfile and SaveProfile.
/// </summary>
public class RateGameManager
{
	private static readonly string ATTR_LAST_RATED_VERSION = "LastRatedVersion";
	
	private ProfileManager profileManager;
	private string lastRatedVersion;
	private int currentPlanet;
	/// <summary>
	/// Stays 0 until SetRecentNumMissions is called.
	/// </summary>
	private int recentNumMissions;
	private bool currentPlanetStartedCompleted;
	private bool showRateGamePopup;
	
	public RateGameManager(ProfileManager profileManager)
	{
		this.profileManager = profileManager;
		this.lastRatedVersion = string.Empty;
		this.currentPlanet = -1;
		this.currentPlanetStartedCompleted = false;
		this.showRateGamePopup = false;
	}
	
	public WELBELIXAttribute.ErrorCode LoadProfile(WELBELIXUser user)
	{
		WELBELIXAttribute.ErrorCode errorCode = WELBELIXAttribute.ErrorCode.None;
		
		lastRatedVersion = GServeUtil.GetStringAttributeValue(user, ATTR_LAST_RATED_VERSION,
			GServeUtil.COLLECTION_PLAYER_DATA, string.Empty, ref errorCode);
		// A null read becomes empty, so the version comparison later never meets null.
		if (lastRatedVersion == null)
		{
			lastRatedVersion = string.Empty;
		}
		
		return errorCode;
	}
	
	public WELBELIXAttribute.ErrorCode SaveProfile(WELBELIXUser user)
	{
		WELBELIXAttribute.ErrorCode errorCode = WELBELIXAttribute.ErrorCode.None;
		GServeUtil.SetStringAttributeValue(user, ATTR_LAST_RATED_VERSION, lastRatedVersion,
			GServeUtil.COLLECTION_PLAYER_DATA, ref errorCode);
		return errorCode;
	}
	
	public void SetRecentNumMissions(int recentNumMissions)
	{
		this.recentNumMissions = recentNumMissions;
	}
	
	public void OnMissionStart()
	{
		currentPlanet = SingletonClass<GameSettings>.Instance.Planet;
		if (currentPlanet >= 0 && SingletonClass<GameSettings>.Instance.GameMode == PlanetGameMode.Campaign)
		{
			int beaten = GameApp.Instance.ProfileManager.PlayerProfile.MissionStatusInfo.GetNumMissionsCompleted(
				currentPlanet, PlanetGameMode.Campaign);
			// Example with recentNumMissions 5: 4 beaten at start gives false, and 5 at finish
			// queues the popup; starting with 5 never does. Other modes and negative planets set
			// true, blocking it.
			currentPlanetStartedCompleted = (beaten == recentNumMissions);
		}
		else
		{
			currentPlanetStartedCompleted = true;
		}
	}
	
	public void OnMissionFinish()
	{
		if (currentPlanet >= 0 && SingletonClass<GameSettings>.Instance.GameMode == PlanetGameMode.Campaign)
		{
			int beaten = GameApp.Instance.ProfileManager.PlayerProfile.MissionStatusInfo.GetNumMissionsCompleted(
				currentPlanet, PlanetGameMode.Campaign);
			if (!currentPlanetStartedCompleted && beaten == recentNumMissions)
			{
				showRateGamePopup = true;
			}
		}
	}
	
	public void OnWrapupDismissed(PopupsQueueManager popupManager)
	{
		// This post-processing actually gets called on wrapup closed, so we'd rather it be delayed to when the player
		// is going back to the main menu.
		if (showRateGamePopup)
		{
			// Cleared before the checks, so a skipped popup is not retried.
			showRateGamePopup = false;
			
			// Also skipped for the "tstore" build type.
			if (!AppConfig.GetGameVersion().Equals(lastRatedVersion) && !AJavaTools.Properties.GetBuildType().Equals("tstore"))
			{
				string msg = null;
				
				if (AJavaTools.Properties.IsBuildAmazon())
				{
					msg = Localization.instance.Get("Rate_Game_Popup");
				}
				else
				{
					msg = Localization.instance.Get("Rate_Game_Popup_Android");
				}
				YesNoPopup popup =
					popupManager.ShowYesNoPopup(msg, OnRateGamePressed, null, popupManager);
				
				if (popup != null)
				{
					popup.SetNoLabel(Localization.instance.Get("Rate_Game_Popup_Later"));
				}
			}
		}
	}
	
	private void OnRateGamePressed(object userData)
	{
		// Mark the game version as rated.
		lastRatedVersion = AppConfig.GetGameVersion();
		// Saves the profile so the rated version is stored before the rating page opens.
		profileManager.SaveProfile();
		UnityEngine.Application.OpenURL(AppConfig.GetRateGameUrl());
		GameApp.Instance.AwardRateGame(userData);
	}
}
