// The scenes of the start path, as the engine would read them from scene files: code that builds
// each scene's root objects with the inspector fields the game reads. What the game loads beyond
// them it loads itself, from the files under 002_Gamespy/Resources/ and through the stand-ins.
using System;
using System.Linq;
using UnityEngine;

public static class Scenes
{
	static InitScript initScript;
	static bool missionScenesRegistered;

	public static void Register()
	{
		missionScenesRegistered = false;
		Engine.RegisterScene("Startup_Scene", Startup);
		Engine.RegisterScene("Init_Scene", Init);
		Engine.RegisterScene("Loading_Scene", () => new GameObject("LoadingScript").AddComponent<LoadingScript>());
		Engine.RegisterScene("BroSelect_Scene", BroSelect);
		Engine.RegisterScene("Menu_V2_Scene", Menu);
		Engine.RegisterScene("SessionError_Scene", () => Screen<SessionErrorScreen>("SessionErrorScreen").menuTopBar = InfoBar(null));
		Engine.RegisterScene("UserChanged_Scene", () => Screen<UserChangedScreen>("UserChangedScreen").menuTopBar = InfoBar(null));
		Engine.RegisterScene("ForcedUpgrade_Scene", () => Screen<ForcedUpgradeScreen>("ForcedUpgradeScreen").menuTopBar = InfoBar(null));
		Engine.RegisterScene("AvatarConflict_Scene", () => AvatarConflict(null));
		Engine.RegisterScene("ProfileLoadError_Scene", () => new GameObject("ProfileLoadError"));
		Engine.SceneLoaded += (scene, index) => RegisterMissionScenes();
	}

	/// <summary>
	/// The mission scenes are those the planet data names: registered, with no content, at the first
	/// scene load after the game has loaded that data.
	/// </summary>
	static void RegisterMissionScenes()
	{
		PlanetDataManager planets = SingletonClass<PlanetDataManager>.Instance;
		if (missionScenesRegistered || !planets.Initialized)
			return;
		missionScenesRegistered = true;
		foreach (PlanetGameMode mode in new[] { PlanetGameMode.Campaign, PlanetGameMode.Arcade, PlanetGameMode.Tournament })
			for (int planet = 0; planet < planets.GetNumPlanets(mode); planet++)
				for (int mission = 0; mission < PlanetDataManager.NumMissionMax; mission++)
				{
					string scene = planets.GetSceneName(planet, mission, mode);
					if (!string.IsNullOrEmpty(scene))
						Engine.RegisterScene(scene, () => { });
				}
	}

	static void Startup()
	{
		GameApp app = new GameObject("GameApp").AddComponent<GameApp>();
		app.itemDataManagerPrefab = (GameObject)Resources.Load("Managers/ItemDataManager");
		app.specialsManagerPrefab = (GameObject)Resources.Load("Special/SpecialsManager");
		app.localizationManagerPrefab = (GameObject)Resources.Load("Managers/Localization");
		app.achievementManagerPrefab = (GameObject)Resources.Load("Managers/AchievementManager");
		app.localizedFonts = new UIFont[0];
	}

	static void Init()
	{
		initScript = new GameObject("InitScript").AddComponent<InitScript>();
		initScript.loadingText = Child<UILabel>(initScript.gameObject, "LoadingText");
		LoginScreen login = Screen<LoginScreen>("LoginScreen");
		login.popupsQueueManager = Popups(login.gameObject);
		login.gameCenterButton = Child<MutableButton>(login.gameObject, "GameCenterButton");
		login.facebookButton = Child<MutableButton>(login.gameObject, "FacebookButton");
		login.continueButton = Child<MutableButton>(login.gameObject, "ContinueButton");
		login.gameCenterAliasLabel = Child<UILabel>(login.gameObject, "GameCenterAlias");
		login.facebookAliasLabel = Child<UILabel>(login.gameObject, "FacebookAlias");
		login.gameObject.SetActiveRecursively(false);
		SessionConflictScreen conflict = Screen<SessionConflictScreen>("SessionConflictScreen");
		conflict.localPlayer = ConflictLabels(conflict.gameObject, "Local");
		conflict.remotePlayer = ConflictLabels(conflict.gameObject, "Remote");
		conflict.gameObject.SetActiveRecursively(false);
		initScript.sessionConflictScreen = conflict;
		initScript.loginScreen = login;
		initScript.avatarConflictScreen = AvatarConflict(initScript.gameObject);
		initScript.avatarConflictScreen.gameObject.SetActiveRecursively(false);
	}

	static void BroSelect()
	{
		NGBroSelectMenu menu = new GameObject("BroSelectMenu").AddComponent<NGBroSelectMenu>();
		menu.percyInstance = new GameObject("Percy", typeof(StateMachine));
		menu.francisInstance = new GameObject("Francis", typeof(StateMachine));
		foreach (string handler in new[] { "PercyButtonPressed", "FrancisButtonPressed", "AlreadyPlayedPressed" })
			Button(menu.gameObject, handler);
	}

	static void Menu()
	{
		ShellManager shell = new GameObject("ShellManager").AddComponent<ShellManager>();
		Child<Camera>(shell.gameObject, "Camera");
		shell.blockInputCollider = shell.gameObject.AddComponent<BoxCollider>();
		shell.menuInfoBar = InfoBar(shell.gameObject);
		shell.popupManager = Popups(shell.gameObject);
		MainV2Menu main = Child<MainV2Menu>(shell.gameObject, "MainMenu");
		main.gameObject.AddComponent<ControlStateController>();
		main.parent = shell;
		shell.mainMenu = main;
		shell.bankPopupControl = Child<ControlStateController>(shell.gameObject, "BankPopup");
		shell.optionsPopupControl = Child<ControlStateController>(shell.gameObject, "OptionsPopup");
		shell.menuBackgroundControl = Child<ControlStateController>(shell.gameObject, "MenuBackground");
	}

	static T Screen<T>(string name) where T : Component
	{
		return new GameObject(name).AddComponent<T>();
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	static void Button(GameObject target, string handler)
	{
		UIButtonMessage button = Child<UIButtonMessage>(target, handler.Replace("Pressed", ""));
		button.target = target;
		button.functionName = handler;
	}

	static PlayerInfoBar InfoBar(GameObject parent)
	{
		PlayerInfoBar bar = parent == null ? new GameObject("InfoBar").AddComponent<PlayerInfoBar>() : Child<PlayerInfoBar>(parent, "InfoBar");
		bar.gameObject.AddComponent<ControlStateController>();
		bar.levelLabel = Child<UILabel>(bar.gameObject, "Level");
		bar.experienceSlider = Child<UISlider>(bar.gameObject, "Experience");
		bar.softCurrencyLabel = Child<UILabel>(bar.gameObject, "SoftCurrency");
		bar.hardCurrencyLabel = Child<UILabel>(bar.gameObject, "HardCurrency");
		return bar;
	}

	static PopupsQueueManager Popups(GameObject parent)
	{
		PopupsQueueManager popups = Child<PopupsQueueManager>(parent, "Popups");
		popups.popupsParent = popups.transform;
		popups.okPopupPrefab = (GameObject)Resources.Load("Prefabs/Popups/OkPopup");
		popups.yesNoPopupPrefab = popups.okCancelPopupPrefab = (GameObject)Resources.Load("Prefabs/Popups/YesNoPopup");
		return popups;
	}

	static SessionConflictLabelGroup ConflictLabels(GameObject parent, string side)
	{
		SessionConflictLabelGroup group = new SessionConflictLabelGroup();
		foreach (var field in typeof(SessionConflictLabelGroup).GetFields().Where(f => f.FieldType == typeof(UILabel)))
			field.SetValue(group, Child<UILabel>(parent, side + field.Name));
		return group;
	}

	static AvatarConflictScreen AvatarConflict(GameObject parent)
	{
		AvatarConflictScreen screen = parent == null ? Screen<AvatarConflictScreen>("AvatarConflictScreen") : Child<AvatarConflictScreen>(parent, "AvatarConflictScreen");
		screen.menuTopBar = InfoBar(screen.gameObject);
		screen.gameCenterAliasLabel = Child<UILabel>(screen.gameObject, "GameCenterAlias");
		screen.facebookAliasLabel = Child<UILabel>(screen.gameObject, "FacebookAlias");
		screen.gameCenterLogoutButton = Child<MutableButton>(screen.gameObject, "GameCenterLogout");
		screen.facebookLogoutButton = Child<MutableButton>(screen.gameObject, "FacebookLogout");
		return screen;
	}

	/// <summary>The text of the Init scene's loading label, while it is there.</summary>
	public static string LoadingLabel
	{
		get { return initScript && initScript.loadingText ? initScript.loadingText.text : null; }
	}

	/// <summary>
	/// True once no scene is loading and the player faces a screen of their own: bro select, the
	/// main menu brought in, an error scene, or a mission scene loaded.
	/// </summary>
	public static bool WaitingForPlayer()
	{
		GameSettings settings = SingletonClass<GameSettings>.Instance;
		string scene = Application.loadedLevelName;
		if (Application.isLoadingLevel || settings.SceneLoading)
			return false;
		if (scene == "Startup_Scene" || scene == "Init_Scene" || scene == "Loading_Scene")
			return false;
		// A mission scene's own objects, which are not built here, would take the loading screen away.
		if (settings.LoadingScreenOpen && !settings.LoadingToGameplay)
			return false;
		if (scene == "Menu_V2_Scene")
		{
			ShellManager shell = ShellManager.Instance;
			return shell != null && shell.ActiveMenu != null && shell.ActiveMenu.Controller.State == ControlStateController.ControlState.Active;
		}
		return true;
	}

	public static string State()
	{
		string state = "scene=" + Application.loadedLevelName;
		if (Application.loadedLevelName == "Menu_V2_Scene" && ShellManager.Instance != null && ShellManager.Instance.ActiveMenu != null)
			state += " activeMenu=" + ShellManager.Instance.ActiveMenu.name + " state=" + ShellManager.Instance.ActiveMenu.Controller.State;
		state += " loadingScreenOpen=" + SingletonClass<GameSettings>.Instance.LoadingScreenOpen;
		if (GameApp.Instance != null && GameApp.Instance.ProfileManager.PlayerProfile != null)
			state += " bro=" + GameApp.Instance.ProfileManager.PlayerProfile.BroCharacter;
		return state;
	}

	/// <summary>Clicks the active button whose UIButtonMessage sends handler, as a player taps it.</summary>
	public static bool Press(string handler)
	{
		UIButtonMessage button = UnityEngine.Object.FindObjectsOfType(typeof(UIButtonMessage)).Cast<UIButtonMessage>().FirstOrDefault(b => b.functionName == handler);
		if (button == null)
			return false;
		button.gameObject.SendMessage("OnClick");
		return true;
	}
}
