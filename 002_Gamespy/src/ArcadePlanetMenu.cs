/*
 * Builds a scrollable list of arcade missions, with one entry per mission of each arcade planet,
 * from PlanetDataManager. The list is rebuilt whenever PlanetDataChangedEvent fires and is torn
 * down on rebuild and destroy. A separate pair of methods asks the Multiplayer service for recent
 * match counts for each entry and shows a label on entries that are busy enough. These methods
 * share the parallel arrays planetInfo, playerGroup and numRecentMatches, which use the same
 * indexes.
 */
using UnityEngine;

public class ArcadePlanetMenu : ShellMenu
{
	public ArcadePlanetInfo planetInfoPrefab;

	public ArcadePlanetInfo lockedPlanetPrefab;

	public UIXTable planetListPanel;

	private ArcadePlanetInfo[] planetInfo;

	private Multiplayer multiplayer;

	private int[] playerGroup;

	private int[] numRecentMatches;

	private float queryTimer;

	private float queryDuration = 5f;

	public ArcadePlanetInfo[] PlanetInfo
	{
		get
		{
			return planetInfo;
		}
	}

	private void OnDestroy()
	{
		PlanetDataManager instance = SingletonClass<PlanetDataManager>.Instance;
		instance.PlanetDataChangedEvent -= InitializePlanetData;
		CleanUpPlanetInfo();
	}

	/// <summary>
	/// Builds the list right away when the manager already reports a finished load; otherwise it
	/// waits for PlanetDataChangedEvent.
	/// </summary>
	public override void Init()
	{
		base.Init();
		if (planetInfoPrefab != null && planetListPanel != null)
		{
			planetListPanel.activeColliderRows = null;
			PlanetDataManager instance = SingletonClass<PlanetDataManager>.Instance;
			instance.LoadPlanetData();
			instance.PlanetDataChangedEvent += InitializePlanetData;
			if (instance.Initialized && instance.LoadComplete)
			{
				InitializePlanetData(instance);
			}
		}
	}

	private void InitializePlanetData(PlanetDataManager data)
	{
		// Clears the panel and old entries first so that repeated change events don't stack
		// duplicate rows.
		CleanUpPlanetInfo();
		string text = Localization.instance.Get("Mission");
		planetListPanel.AddColumn();
		int numPlanets = data.GetNumPlanets(PlanetGameMode.Arcade);
		// One entry for each mission of each planet.
		int numEntries = 0;
		for (int i = 0; i < numPlanets; i++)
		{
			numEntries += data.GetNumMissions(i, PlanetGameMode.Arcade);
		}
		planetInfo = new ArcadePlanetInfo[numEntries];
		int columnIndex = 0;
		int entry = 0;
		// Entries are flattened in planet-then-mission order. For example, if planet 0 has 3
		// missions, planet 1's mission 0 lands at entry 3 with the key "Planet1Mission0".
		for (int i = 0; i < numPlanets; i++)
		{
			int numMissions = data.GetNumMissions(i, PlanetGameMode.Arcade);
			for (int j = 0; j < numMissions; j++, entry++)
			{
				MissionStatus.Status missionStatus = GameApp.Instance.ProfileManager.PlayerProfile.MissionStatusInfo.GetMissionStatus(i, j, PlanetGameMode.Arcade);
				// The locked prefab is used only when the profile says Locked and the manager
				// doesn't report the mission as unlocked.
				if (missionStatus == MissionStatus.Status.Locked && !data.IsMissionUnlocked(i, j, PlanetGameMode.Arcade))
				{
					planetInfo[entry] = SingletonMonoBehavior<Loader>.Instance.InstantiateObject(lockedPlanetPrefab) as ArcadePlanetInfo;
				}
				else
				{
					planetInfo[entry] = SingletonMonoBehavior<Loader>.Instance.InstantiateObject(planetInfoPrefab) as ArcadePlanetInfo;
				}
				planetListPanel.AddItem(planetInfo[entry].gameObject, 0, "Planet" + i + "Mission" + j);
				planetInfo[entry].SetPlanetInfo(data.GetPlanetName(i, PlanetGameMode.Arcade), data.GetPlanetIconName(i, PlanetGameMode.Arcade), i, j, data.GetSceneName(i, j, PlanetGameMode.Arcade), base.parent);
				planetInfo[entry].currentMatchesLabel.text = string.Empty;
			}
		}
		planetListPanel.SetSelection(0, columnIndex);
	}

	public override void OnEnter()
	{
		base.OnEnter();
		// Before the planet data is loaded there are no entries yet.
		for (int i = 0; planetInfo != null && i < planetInfo.Length; i++)
		{
			if (planetInfo[i] != null)
			{
				planetInfo[i].InitPlanetInfoLeaderboard();
			}
		}
		GameApp.Instance.ProfileManager.PlayerProfile.PlayerData.EndlessNew = false;
		if (GameApp.Instance.IsChordEnabled())
		{
			UpdatePlanetInfoLayout();
		}
	}

	private void UpdatePlanetInfoLayout()
	{
		if (planetInfo != null)
		{
			ArcadePlanetInfo[] array = planetInfo;
			foreach (ArcadePlanetInfo arcadePlanetInfo in array)
			{
				if (arcadePlanetInfo != null)
				{
					arcadePlanetInfo.UpdateLayout();
				}
			}
		}
	}

	/// <summary>
	/// Sets planetInfo to null afterwards, which tells OnEnter and the query methods that no
	/// entries exist.
	/// </summary>
	private void CleanUpPlanetInfo()
	{
		if (planetListPanel != null)
		{
			planetListPanel.Clear();
		}
		if (planetInfo != null)
		{
			ArcadePlanetInfo[] array = planetInfo;
			foreach (ArcadePlanetInfo arcadePlanetInfo in array)
			{
				if (arcadePlanetInfo != null)
				{
					Object.Destroy(arcadePlanetInfo);
				}
			}
		}
		planetInfo = null;
	}

	private void Update()
	{
	}

	/// <summary>
	/// Must run before UpdateMultiplayerQuery, which indexes playerGroup and numRecentMatches by
	/// planetInfo.Length.
	/// </summary>
	private void InitializeMultiplayerQuery()
	{
		playerGroup = null;
		numRecentMatches = null;
		multiplayer = SingletonMonoBehavior<Multiplayer>.Instance;
		if (multiplayer.IsAvailable())
		{
			multiplayer.ClearQuery();
			if (planetInfo != null)
			{
				int num = int.Parse(AppConfig.GetGameVersionMajor());
				int num2 = int.Parse(AppConfig.GetGameVersionMinor());
				int num3 = int.Parse(AppConfig.GetGameVersionMicro());
				int num4 = planetInfo.Length;
				playerGroup = new int[num4];
				numRecentMatches = new int[num4];
				queryTimer = 0f;
				for (int i = 0; i < num4; i++)
				{
					playerGroup[i] = 0;
					// A value of -1 marks an entry as still waiting for a query answer.
					numRecentMatches[i] = -1;
					if (planetInfo[i] != null)
					{
						planetInfo[i].currentMatchesLabel.enabled = false;
						// Packs the version and the planet index into one byte each. For example,
						// version 1.2.3 with planetIdx 4 gives 0x01020304. Null entries keep 0,
						// which the update loop skips.
						playerGroup[i] = (byte)num << 24 | (byte)num2 << 16 | (byte)num3 << 8 | (byte)planetInfo[i].planetIdx;
					}
				}
			}
		}
	}

	private void UpdateMultiplayerQuery()
	{
		if ((bool)multiplayer && multiplayer.IsAvailable() && multiplayer.IsAuthenticated())
		{
			int num = planetInfo.Length;
			for (int i = 0; i < num; i++)
			{
				// Entries without a group, or that already have an answer, are not queried again
				// until the timer resets them.
				if (playerGroup[i] <= 0 || numRecentMatches[i] != -1)
				{
					continue;
				}
				numRecentMatches[i] = multiplayer.QueryActivity(playerGroup[i]);
				if (numRecentMatches[i] != -1)
				{
					// Debug builds show the label from 2 matches, and other builds from 4.
					int num2 = ((!Debug.isDebugBuild) ? 4 : 2);
					if (numRecentMatches[i] >= num2)
					{
						planetInfo[i].currentMatchesLabel.enabled = true;
						string text = Localization.instance.Get("Multiplayer_RecentMatches");
						string text2 = string.Format(text, numRecentMatches[i].ToString());
						planetInfo[i].currentMatchesLabel.text = text2;
					}
					// Each new answer restarts the full countdown, so the reset happens
					// queryDuration seconds after the last answer.
					queryTimer = queryDuration;
				}
			}
			if (queryTimer > 0f)
			{
				queryTimer -= Time.deltaTime;
				if (queryTimer <= 0f)
				{
					// When the countdown ends, the query is cleared and every entry goes back to
					// -1, so the next calls query all entries again.
					multiplayer.ClearQuery();
					for (int j = 0; j < num; j++)
					{
						numRecentMatches[j] = -1;
					}
					queryTimer = 0f;
				}
			}
		}
	}
}
