// The scenes of the start path, as the engine would read them from scene files: code that builds
// each scene's root objects with the inspector fields the game reads. What the game loads beyond
// them it loads itself, from the files under 002_Gamespy/Resources/ and through the stand-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Scenes
{
	static InitScript initScript;
	static bool missionScenesRegistered;

	/// <summary>True while the app is in the background, where the device runs none of its frames.</summary>
	public static bool InBackground { get; private set; }

	public static void Register()
	{
		missionScenesRegistered = false;
		InBackground = false;
		Engine.RegisterScene("Startup_Scene", Startup);
		Engine.RegisterScene("Init_Scene", Init);
		Engine.RegisterScene("Loading_Scene", () => new GameObject("LoadingScript").AddComponent<LoadingScript>());
		Engine.RegisterScene("BroSelect_Scene", BroSelect);
		Engine.RegisterScene("Menu_V2_Scene", Menu);
		Engine.RegisterScene("SessionError_Scene", () => Buttons(Fill(Screen<SessionErrorScreen>("SessionErrorScreen"), 0, InfoBar(null)).gameObject, null, "ContinuePressed"));
		Engine.RegisterScene("UserChanged_Scene", () => Buttons(Fill(Screen<UserChangedScreen>("UserChangedScreen"), 0, InfoBar(null)).gameObject, null, "ContinuePressed"));
		Engine.RegisterScene("ForcedUpgrade_Scene", () => Buttons(Fill(Screen<ForcedUpgradeScreen>("ForcedUpgradeScreen"), 0, InfoBar(null)).gameObject, null, "OpenUrlPressed", "SkipUpdatePressed"));
		Engine.RegisterScene("AvatarConflict_Scene", () => AvatarConflict(null));
		Engine.RegisterScene("ProfileLoadError_Scene", () => new GameObject("ProfileLoadError"));
		Engine.RegisterScene("HUD_Scene", Hud);
		Engine.RegisterScene("Debug_Scene", () =>
		{
			new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
			new GameObject("DebugSceneScript").AddComponent<DebugSceneScript>();
		});
		Engine.SceneLoaded += (scene, index) => RegisterMissionScenes();
	}

	/// <summary>
	/// The mission scenes are those the planet data names: registered, each with what every mission
	/// scene holds, at the first scene load after the game has loaded that data.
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
						Engine.RegisterScene(scene, Mission);
				}
	}

	/// <summary>
	/// A mission scene: what every mission scene holds, with the bros' spawn points (the player's,
	/// then the AI partner's). The level itself is scene content and is not here; in its place the
	/// main sequence runs two waves of one placeholder enemy each, which come in 20 units ahead of
	/// the player (along +x, the sticks' right), and a placeholder pickup, the SC collectable, lies
	/// on their way, 3 units ahead of the player's spawn point.
	/// </summary>
	static void Mission()
	{
		PlayerSpawnPointManager players = Screen<PlayerSpawnPointManager>(PlayerSpawnPointManager.PlayerSpawnObjectName);
		players.spawnPoints = new[] { Child<Transform>(players.gameObject, "Point"), Child<Transform>(players.gameObject, "PartnerPoint") };
		players.spawnPoints[1].position = new Vector3(-3f, 0f, 0f);
		GameObject[] waves = new GameObject[2];
		for (int i = 0; i < waves.Length; i++)
		{
			SpawnPointSpawnManager enemies = Screen<SpawnPointSpawnManager>("EnemySpawner" + (i + 1));
			enemies.templateObject = (GameObject)Resources.Load("Enemy/Placeholder_Enemy");
			enemies.maxActiveObjects = enemies.MaxSpawnCount = 1;
			enemies.TrackKills = true;
			enemies.SpawnPoints = new[] { Child<Transform>(enemies.gameObject, "Point") };
			enemies.SpawnPoints[0].position = new Vector3(20f, 0f, 0f);
			waves[i] = Sequence("Wave" + (i + 1), enemies.gameObject).gameObject;
		}
		UnityEngine.Object.Instantiate(Resources.Load("Pickup/Collectable_SC_100"), new Vector3(3f, 0f, 0f), Quaternion.identity);
		MissionObjects(Sequence("MainSequence", Sequence("MissionSequence", waves).gameObject));
	}

	/// <summary>
	/// What every mission scene holds: the gameplay cameras, the GameplayManager, the level loader
	/// with the mission's main sequence, if any, whose MissionSettings name its first target as the
	/// mission sequence, and the testers' debug menu (it removes itself in other builds).
	/// </summary>
	public static void MissionObjects(SpawnSequenceManager main)
	{
		Camera camera = Screen<Camera>("StandardCamera");
		Screen<GameplayCameraManager>("GameplayCameras").standard = camera.gameObject.AddComponent<StandardGameplayCamera>();
		Screen<GameplayManager>("GameplayManager");
		if (main != null)
			main.gameObject.AddComponent<MissionSettings>().missionSequence = main.spawnObjectsData[0].target.GetComponent<SpawnSequenceManager>();
		Screen<LevelLoader>("LevelLoader").mainSequence = main;
		UnityEngine.Object.Instantiate(Resources.Load("Prefabs/DebugMenu"));
	}

	/// <summary>A sequence of the targets, in order.</summary>
	public static SpawnSequenceManager Sequence(string name, params GameObject[] targets)
	{
		SpawnSequenceManager sequence = Screen<SpawnSequenceManager>(name);
		sequence.spawnObjectsData = targets.Select(target => new SpawnSequenceObjectData { target = target }).ToArray();
		return sequence;
	}

	/// <summary>
	/// The mission's HUD: its sticks, its pause button, the pause menu's resume and surrender, and
	/// the death popup's revive and quit.
	/// </summary>
	static void Hud()
	{
		HUDController hud = Screen<HUDController>("HUDController");
		// The HUD's one popups manager, which the death popup's revive asks through.
		Fill(hud, 2, Popups(hud.gameObject));
		foreach (StickInput controls in new[] { hud.normalControls, hud.turretControls })
		{
			controls.sticks = new[] { Child<NGStickInputControl>(controls.gameObject, "MovementStick"), Child<NGStickInputControl>(controls.gameObject, "ShootStick") };
			controls.sticks[1].inputEvent = StickInput.InputEvent.Shooting;
		}
		Buttons(hud.hud.gameObject, hud.gameObject, "PauseButtonPressed");
		Buttons(hud.pauseMenu.gameObject, hud.gameObject, "ResumePressed", "SurrenderPressed");
		// The death popup, brought in and out by its own controller: revive with a health pack
		// (bought with HC when the player has none) or quit.
		PlayerDeathPopup death = hud.playerDeathPopup;
		death.gameObject.AddComponent<ControlStateController>();
		death.iapFlowPrefab = (GameObject)Resources.Load("Prefabs/BankPopup/iapFlowPrefab");
		Buttons(death.gameObject, null, "UsePressed", "QuitPressed");
	}

	static void Startup()
	{
		GameApp app = new GameObject("GameApp").AddComponent<GameApp>();
		app.itemDataManagerPrefab = (GameObject)Resources.Load("Managers/ItemDataManager");
		app.specialsManagerPrefab = (GameObject)Resources.Load("Special/SpecialsManager");
		app.localizationManagerPrefab = (GameObject)Resources.Load("Managers/Localization");
		app.achievementManagerPrefab = (GameObject)Resources.Load("Managers/AchievementManager");
		app.localizedFonts = new UIFont[0];
		app.defaultBroListPrefab = (GameObject)Resources.Load("Prefabs/DefaultBroList");
	}

	static void Init()
	{
		initScript = new GameObject("InitScript").AddComponent<InitScript>();
		initScript.loadingText = Child<UILabel>(initScript.gameObject, "LoadingText");
		PopupsQueueManager popups = Popups(null);
		LoginScreen login = Fill(Screen<LoginScreen>("LoginScreen"), 2, popups);
		Wire(login.gameObject, (login.gameCenterButton, "GameCenterLoginPressed"), (login.facebookButton, "FacebookLoginPressed"), (login.continueButton, "ContinuePressed"));
		login.gameObject.SetActiveRecursively(false);
		SessionConflictScreen conflict = Screen<SessionConflictScreen>("SessionConflictScreen");
		conflict.localPlayer = ConflictLabels(conflict.gameObject, "Local");
		conflict.remotePlayer = ConflictLabels(conflict.gameObject, "Remote");
		Buttons(conflict.gameObject, initScript.gameObject, "LocalSelected", "RemoteSelected");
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
		Buttons(menu.gameObject, null, "PercyButtonPressed", "FrancisButtonPressed", "AlreadyPlayedPressed");
	}

	static void Menu()
	{
		ShellManager shell = new GameObject("ShellManager").AddComponent<ShellManager>();
		Child<Camera>(shell.gameObject, "Camera");
		shell.blockInputCollider = shell.gameObject.AddComponent<BoxCollider>();
		shell.bro1 = Child<StateMachine>(shell.gameObject, "Bro1");
		shell.bro2 = Child<StateMachine>(shell.gameObject, "Bro2");
		shell.bro2.gameObject.tag = "NPC"; // the second bro, whom the brotherhood shows as the friend picked in its list
		shell.menuInfoBar = InfoBar(shell.gameObject);
		shell.popupManager = Popups(shell.gameObject);
		Component[] shared = { shell, shell.popupManager, shell.menuInfoBar };
		Fill(Child<ItemPopupsQueue>(shell.gameObject, "ItemPopupsQueue"), 0, shared);
		// The black market's rows and buy popup, one prefab each for every item; a big row is a plain one.
		UIPrefabsManager prefabs = Child<UIPrefabsManager>(shell.gameObject, "UIPrefabsManager");
		prefabs.iconAtlases = new UIPrefabsManager.AtlasInfo[0];
		foreach (string list in new[] { "blackMarketItemPrefabs", "blackMarketBigItemPrefabs", "blackMarketItemPopupPrefabs" })
			typeof(UIPrefabsManager).GetField(list).SetValue(prefabs, new[] { new UIPrefabsManager.PrefabInfo { id = "", prefab = (GameObject)Resources.Load("Prefabs/UIPrefabsManager/" + list.Replace("Big", "")) } });
		Buttons(shell.menuInfoBar.gameObject, shell.gameObject, "BankPressed", "OptionsPressed");
		Buttons(shell.menuInfoBar.menuButton.gameObject, shell.gameObject, "MenuButtonPressed");
		Buttons(shell.menuInfoBar.backButton.gameObject, shell.gameObject, "BackButtonPressed");
		shell.mainMenu = Menu<MainV2Menu>(shell, "MainMenu", shared, "ArmoryButtonPressed", "BrotherhoodButtonPressed", "SinglePlayerButtonPressed", "CooperativeButtonPressed", "TournamentButtonPressed", "SwitchWeaponPressed");
		Buttons(shell.mainMenu.gameObject, shell.gameObject, "BlackMarketPressed", "CollectionsPressed", "MoreGamesPressed");
		shell.wrapupV2Menu = Menu<WrapupV2Menu>(shell, "WrapupMenu", shared, "OnMenuDismiss", "AddFriendPressed");
		TweenPosition bringIn = shell.wrapupV2Menu.gameObject.AddComponent<TweenPosition>();
		bringIn.tweenGroup = 2;
		bringIn.eventReceiver = shell.wrapupV2Menu.gameObject;
		bringIn.callWhenFinished = "OnEnterComplete";
		string[] slots = { "PrimaryGunSelected", "SecondaryGunSelected", "HeadSelected", "TorsoSelected", "LegsSelected" };
		ArmoryV2Menu armory = Menu<ArmoryV2Menu>(shell, "ArmoryMenu", shared, slots.Concat(new[] { "GunsPressed", "ModsPressed", "ReturnPressed", "UpgradeWeaponPressed", "UpgradeColorPressed", "AttachmentUnequipPressed" }).ToArray());
		// A loadout slot's button selects the slot, then shows it.
		foreach (string slot in slots)
		{
			UIButtonMessage show = armory.transform.Find(slot).gameObject.AddComponent<UIButtonMessage>();
			show.target = armory.gameObject;
			show.functionName = "ItemPressed";
		}
		Buttons(armory.upgradePowerDialog.gameObject, null, "UpgradePowerPressed", "ContinuePressed", "CancelPressed");
		Buttons(armory.upgradeColorDialog.gameObject, null, "Color1Pressed", "Color2Pressed", "Color3Pressed", "CancelPressed");
		Buttons(armory.insufficientPowerDialog.gameObject, null, "BuyNewGunPressed", "UpgradeWeaponPressed", "CancelPressed");
		shell.armoryV2Menu = armory;
		shell.blackMarketMenu = Menu<BlackMarketMenu>(shell, "BlackMarketMenu", shared, "SpecialsPressed", "GunsPressed");
		CollectionsMenu collections = Menu<CollectionsMenu>(shell, "CollectionsMenu", shared);
		collections.pages = new[] { Page(collections, "ARMOR", "ArmorPressed"), Page(collections, "ATTACHMENTS", "ModsPressed") };
		shell.collectionsMenu = collections;
		shell.brotherhoodMenu = Menu<BrotherhoodMenu>(shell, "BrotherhoodMenu", shared);
		Child<UIXTable>(shell.brotherhoodMenu.gameObject, "BroList");
		shell.planetV2Menu_SP = Menu<PlanetMenu>(shell, "PlanetMenu", shared);
		shell.planetV2Menu_COOP = Menu<ArcadePlanetMenu>(shell, "ArcadePlanetMenu", shared);
		shell.tournamentMenu = Menu<TournamentMenu>(shell, "TournamentMenu", shared, "PlayPressed");
		shell.recommendationMenu = Menu<RecommendationMenu>(shell, "RecommendationMenu", shared, "StartMissionPressed");
		shell.bankPopupPanel = Bank(shell, shared);
		shell.bankPopupControl = shell.bankPopupPanel.GetComponent<ControlStateController>();
		shell.optionsPopupPanel = Options(shell, shared);
		shell.optionsPopupControl = shell.optionsPopupPanel.GetComponent<ControlStateController>();
		shell.menuBackgroundControl = Child<ControlStateController>(shell.gameObject, "MenuBackground");
	}

	/// <summary>A page of the collections menu: its category's table, shown while its tab (a radio button that also sends handler) is checked.</summary>
	static CollectionsMenu.CollectionsPageInfo Page(CollectionsMenu menu, string category, string handler)
	{
		CollectionsMenu.CollectionsPageInfo page = new CollectionsMenu.CollectionsPageInfo { category = category, root = Child<Transform>(menu.gameObject, category).gameObject };
		page.table = Child<UIXTable>(page.root, "Table");
		page.progressLabel = Child<UILabel>(menu.gameObject, category + "Progress");
		page.tabButton = Child<UICheckbox>(menu.gameObject, handler.Replace("Pressed", "Tab"));
		page.tabButton.radioButtonRoot = menu.transform;
		page.tabButton.startsChecked = category == "ARMOR";
		UIButtonMessage tab = page.tabButton.gameObject.AddComponent<UIButtonMessage>();
		tab.target = menu.gameObject;
		tab.functionName = handler;
		return page;
	}

	/// <summary>
	/// The bank popup with the IAP categories of the item data; its tiles are copies of one the
	/// scene holds, inactive, under the popup, whose buy button sends to the popup.
	/// </summary>
	static BankPopup Bank(ShellManager shell, Component[] shared)
	{
		BankPopup bank = Menu<BankPopup>(shell, "BankPopup", shared, "ScrollRightPressed", "ScrollLeftPressed");
		bank.IAPCategoryName = "IAPS";
		bank.HCCategoryName = "HC";
		bank.SCCategoryName = "SC";
		BankItem tile = Fill(Child<BankItem>(bank.gameObject, "BankItem"), 1);
		UIButtonMessageWithParam buy = Child<UIButtonMessageWithParam>(tile.gameObject, "Button");
		buy.target = bank.gameObject;
		buy.functionName = "BuyPressed";
		Child<UILabel>(buy.gameObject, "Buy Label");
		tile.gameObject.active = false;
		bank.bankItemPrefab = tile.gameObject;
		return bank;
	}

	/// <summary>
	/// The options popup, whose Awake finds its rows by name (the notification row is a copy of the
	/// music row), with the about and magnet options panels it brings in.
	/// </summary>
	static OptionsPopup Options(ShellManager shell, Component[] shared)
	{
		GameObject options = new GameObject("OptionsPopup");
		options.transform.parent = shell.transform;
		Child<Transform>(options, "Panel");
		Child<UILabel>(options, "MusicLabel");
		Child<UILabel>(options, "SFXLabel");
		Child<UILabel>(options, "FacebookIcon");
		Button(options, "ToggleMusicPressed", options, "MusicToggleButton");
		Button(options, "ToggleSfxPressed", options, "SfxToggleButton");
		Button(options, "AboutPressed", options, "AboutButton");
		Button(options, "PrivacyPressed", options, "PrivacyButton");
		Button(options, "CreditsPressed", options, "CreditsButton");
		Button(options, "MagnetPressed", options, "MagnetButton");
		options.AddComponent<ControlStateController>();
		OptionsPopup popup = options.AddComponent<OptionsPopup>();
		AboutPopup about = Menu<AboutPopup>(options.transform, "AboutPopup", shared, "AboutCancelPressed");
		about.aboutTextLabel.gameObject.AddComponent<UILocalize>();
		popup.aboutTextPanel = about.gameObject;
		MagnetOptionsPopup magnet = Menu<MagnetOptionsPopup>(options.transform, "MagnetOptionsPopup", shared, "ToggleStatsNotifyPressed", "ToggleAutoStatsNotifyPressed");
		magnet.nicknameInput.label = Child<UILabel>(magnet.nicknameInput.gameObject, "Label");
		popup.magnetOptionsPanel = magnet.gameObject;
		Fill(popup, 2, shared);
		popup.facebookLoginButton.name = "LoginFacebookButton";
		popup.facebookLoginButton.buttonMessage.target = options;
		return popup;
	}

	/// <summary>A menu or popup of the menu scene, brought in and out by its own controller, with a button for each handler named.</summary>
	static T Menu<T>(Component parent, string name, Component[] shared, params string[] handlers) where T : Component
	{
		T menu = Child<T>(parent.gameObject, name);
		menu.gameObject.AddComponent<ControlStateController>();
		Fill(menu, 2, shared);
		Buttons(menu.gameObject, null, handlers);
		return menu;
	}

	/// <summary>
	/// Gives a screen's unset public fields what its scene file holds: an array empty, a string empty,
	/// a serializable class made, a prefab field the prefab file Prefabs/SCREENTYPE/FIELD, one of
	/// shared where it takes that, and else a child object named after the field with the field's
	/// component, a game script's own fields filled in turn, depth levels down.
	/// </summary>
	static T Fill<T>(T screen, int depth, params Component[] shared) where T : Component
	{
		foreach (FieldInfo field in screen.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			Type type = field.FieldType;
			object value = field.GetValue(screen);
			if (value is UnityEngine.Object ? (UnityEngine.Object)value != null : value != null)
				continue;
			if (type.IsArray)
				field.SetValue(screen, Array.CreateInstance(type.GetElementType(), 0));
			else if (type == typeof(string))
				field.SetValue(screen, string.Empty);
			else if (field.IsDefined(typeof(NonSerializedAttribute)))
				continue;
			else if (field.Name.EndsWith("Prefab"))
			{
				GameObject prefab = (GameObject)Resources.Load("Prefabs/" + screen.GetType().Name + "/" + field.Name);
				if (prefab != null)
					field.SetValue(screen, type == typeof(GameObject) ? prefab : prefab.GetComponent(type));
			}
			else if (shared.FirstOrDefault(type.IsInstanceOfType) is Component known)
				field.SetValue(screen, known);
			else if (type == typeof(GameObject) || type == typeof(Transform))
			{
				GameObject child = Child<Transform>(screen.gameObject, field.Name).gameObject;
				field.SetValue(screen, type == typeof(GameObject) ? child : child.transform);
			}
			else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && depth > 0)
			{
				Component child = Child(screen.gameObject, field.Name, type);
				field.SetValue(screen, child);
				if (type.Assembly == typeof(GameApp).Assembly)
					Fill(child, depth - 1, shared);
			}
			else if (type.IsClass && type.IsDefined(typeof(SerializableAttribute)) && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
				field.SetValue(screen, Activator.CreateInstance(type));
		}
		return screen;
	}

	static T Screen<T>(string name) where T : Component
	{
		return new GameObject(name).AddComponent<T>();
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		return (T)Child(parent, name, typeof(T));
	}

	static Component Child(GameObject parent, string name, Type type)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return type == typeof(Transform) ? go.transform : go.AddComponent(type);
	}

	/// <summary>Each screen button's message sends its handler to the screen.</summary>
	static void Wire(GameObject screen, params (MutableButton button, string handler)[] buttons)
	{
		foreach ((MutableButton button, string handler) in buttons)
		{
			button.buttonMessage.target = screen;
			button.buttonMessage.functionName = handler;
		}
	}

	/// <summary>A button under parent for each handler, that sends it to target, parent itself if null.</summary>
	static void Buttons(GameObject parent, GameObject target, params string[] handlers)
	{
		foreach (string handler in handlers)
			Button(parent, handler, target);
	}

	/// <summary>A button under parent that sends handler to target, parent itself by default.</summary>
	static void Button(GameObject parent, string handler, GameObject target = null, string name = null)
	{
		UIButtonMessage button = Child<UIButtonMessage>(parent, name ?? handler.Replace("Pressed", ""));
		button.target = target ?? parent;
		button.functionName = handler;
	}

	static PlayerInfoBar InfoBar(GameObject parent)
	{
		PlayerInfoBar bar = parent == null ? new GameObject("InfoBar").AddComponent<PlayerInfoBar>() : Child<PlayerInfoBar>(parent, "InfoBar");
		bar.gameObject.AddComponent<ControlStateController>();
		return Fill(bar, 1);
	}

	static PopupsQueueManager Popups(GameObject parent)
	{
		PopupsQueueManager popups = parent == null ? Screen<PopupsQueueManager>("Popups") : Child<PopupsQueueManager>(parent, "Popups");
		popups.popupsParent = popups.transform;
		popups.okPopupPrefab = (GameObject)Resources.Load("Prefabs/Popups/OkPopup");
		popups.yesNoPopupPrefab = popups.okCancelPopupPrefab = (GameObject)Resources.Load("Prefabs/Popups/YesNoPopup");
		return Fill(popups, 1);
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
		Fill(screen, 2);
		Wire(screen.gameObject, (screen.gameCenterLogoutButton, "GameCenterLogoutPressed"), (screen.facebookLogoutButton, "FacebookLogoutPressed"));
		return screen;
	}

	/// <summary>The text of the Init scene's loading label, while it is there.</summary>
	public static string LoadingLabel
	{
		get { return initScript && initScript.loadingText ? initScript.loadingText.text : null; }
	}

	/// <summary>
	/// True once no scene is loading and the player faces a screen of their own: a native text
	/// dialog, the login screen or a popup at the start, bro select, the main menu brought in, an
	/// error scene, or a mission started (its player spawned, where the scene has spawn points);
	/// never while a finger holds a stick, nor while an online match is searched for or readied.
	/// </summary>
	public static bool WaitingForPlayer()
	{
		GameSettings settings = SingletonClass<GameSettings>.Instance;
		string scene = Application.loadedLevelName;
		if (InBackground || AJavaTools.UI.ExitPromptOpen)
			return true;
		if (Application.isLoadingLevel || settings.SceneLoading)
			return false;
		if (DialogOpen())
			return true;
		if (Finger.Holding)
			return false;
		if (scene == "Init_Scene" && initScript && (initScript.loginScreen.isLoginScreenOpen || !PopupsQueueManager.Instance.IsEmpty() || OpenConflictScreens().Any()))
			return true;
		if (scene == "Startup_Scene" || scene == "Init_Scene" || scene == "Loading_Scene" || InMatch() && !Multiplayer.Instance.IsGameplay())
			return false;
		if (SingletonMonoBehavior<GameplayManager>.InstanceExists)
		{
			Player player = SingletonClass<EntityManager>.Instance.Player;
			return GameplayManager.MissionActive && !settings.LoadingScreenOpen && (player == null || player.Spawned || GameObject.Find(PlayerSpawnPointManager.PlayerSpawnObjectName) == null);
		}
		if (settings.LoadingScreenOpen)
			return false;
		if (scene == "Menu_V2_Scene")
		{
			ShellManager shell = ShellManager.Instance;
			return shell != null && shell.ActiveMenu != null && shell.ActiveMenu.Controller.State == ControlStateController.ControlState.Active;
		}
		return true;
	}

	/// <summary>The Init scene's conflict screens that are open, asking the player which save to keep.</summary>
	static IEnumerable<Component> OpenConflictScreens()
	{
		return new Component[] { initScript.sessionConflictScreen, initScript.avatarConflictScreen }.Where(screen => screen.gameObject.activeSelf);
	}

	/// <summary>True while an online match is searched for and the popup on screen has a button that sends the press, as the player may tap it then.</summary>
	public static bool SearchTakes(string press)
	{
		PopupsQueueManager popups = PopupsQueueManager.Instance;
		return InMatch() && !Multiplayer.Instance.IsGameplay() && popups != null && popups.GetActivePopup() != null && Button(null, press) != null;
	}

	/// <summary>True while the game is in an online match: searching for it, exchanging the players' info, loading or playing it.</summary>
	public static bool InMatch()
	{
		return SingletonMonoBehavior<Multiplayer>.InstanceExists && Multiplayer.Instance.State >= Multiplayer.MultiplayerState.FINDING_MATCH;
	}

	public static string State()
	{
		string state = "scene=" + Application.loadedLevelName;
		if (Application.loadedLevelName == "Init_Scene" && initScript)
		{
			foreach (Component screen in OpenConflictScreens())
				state += " " + screen.name + "=open";
			if (initScript.loginScreen.isLoginScreenOpen)
				state += " loginScreen=open";
		}
		if (Application.loadedLevelName == "Menu_V2_Scene" && ShellManager.Instance != null && ShellManager.Instance.ActiveMenu != null)
			state += " activeMenu=" + ShellManager.Instance.ActiveMenu.name + " state=" + ShellManager.Instance.ActiveMenu.Controller.State;
		PopupsQueueManager popups = PopupsQueueManager.Instance;
		if (popups != null && popups.GetActivePopup() != null)
			state += " popup=" + popups.GetActivePopup().GetComponentInChildren<UILabel>()?.text;
		if (DialogOpen())
			state += " dialog=open";
		if (AJavaTools.UI.ExitPromptOpen)
			state += " exitPrompt=open";
		if (InBackground)
			state += " app=background";
		if (SingletonMonoBehavior<GameplayManager>.InstanceExists)
		{
			Player bro = SingletonClass<EntityManager>.Instance.Player;
			PlayerDeathPopup death = HUDController.Instance != null ? HUDController.Instance.playerDeathPopup : null;
			state += (death != null && death.gameObject.activeSelf ? " deathPopup=open" : "") + " missionActive=" + GameplayManager.MissionActive
				+ " player=" + bro + (bro != null ? " health=" + bro.Health + "/" + bro.healthMax : "")
				+ " enemies=" + GameplayManager.Instance.MissionSequence?.GetSpawnCountActive() + " paused=" + (Time.timeScale == 0f);
		}
		if (SingletonMonoBehavior<Multiplayer>.InstanceExists && Multiplayer.Instance.State != Multiplayer.MultiplayerState.IDLE)
			state += " match=" + Multiplayer.Instance.State;
		state += " loadingScreenOpen=" + SingletonClass<GameSettings>.Instance.LoadingScreenOpen;
		LocalProfile player = GameApp.Instance != null ? GameApp.Instance.ProfileManager.PlayerProfile : null;
		if (player != null)
			state += " bro=" + player.BroCharacter + " SC=" + player.PlayerData.GetSoftCurrency() + " HC=" + player.PlayerData.GetHardCurrency();
		return state;
	}

	/// <summary>
	/// Clicks the active button that sends handler, as a player taps it (while a popup is on
	/// screen, one of the popup's own; given as STICK:X,Y[:SECONDS], holds a HUD stick, see Finger);
	/// given as ROW/HANDLER, the one in that row of a list, once the list is brought to the row:
	/// ROW is the item id the button carries, the name of an object above it, or a text shown
	/// beside it (a label under the button's parent). With no such button, the IMGUI control with
	/// that label. While the game's native text dialog is open, the text is typed into it instead.
	/// A press of the device's own starts with @ (Device).
	/// </summary>
	public static bool Press(string press)
	{
		if (press.StartsWith("@"))
			return Device(press);
		if (DialogOpen())
			return ZenmetorGServeUtil.Type(press);
		if (Finger.IsStickPress(press))
			return Finger.Hold(press);
		int slash = press.LastIndexOf('/');
		string row = slash < 0 ? null : press.Substring(0, slash), handler = press.Substring(slash + 1);
		if (row != null && ToRow(row))
			Engine.RunUntil(() => Button(row, handler) != null, 30);
		MonoBehaviour button = Button(row, handler);
		if (button != null)
		{
			button.gameObject.SendMessage("OnClick");
			return true;
		}
		// Else an IMGUI control (a testers' build's debug menu) with that label, drawn in the next frame.
		GUI.Press(press);
		Engine.Step();
		return !GUI.TakeBack(press);
	}

	/// <summary>True unless a popup is on screen that the object is not in: the popup takes the player's touches.</summary>
	static bool Reachable(Component component)
	{
		PopupsQueueManager popups = PopupsQueueManager.Instance;
		ControlStateController popup = popups != null ? popups.GetActivePopup() : null;
		return popup == null || component.transform.IsChildOf(popup.transform);
	}

	/// <summary>The active button that sends handler, in the row if one is named, that the player can reach.</summary>
	static MonoBehaviour Button(string row, string handler)
	{
		foreach (MonoBehaviour button in UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour)))
		{
			UIButtonMessageWithParam withParam = button as UIButtonMessageWithParam;
			if (((button as UIButtonMessage)?.functionName ?? withParam?.functionName) == handler && Reachable(button)
				&& (row == null || withParam?.userParam?.ToString() == row || InRow(button.transform, row)))
				return button;
		}
		return null;
	}

	/// <summary>
	/// Brings a list (UIXTable) that holds the row to it, as the player's drag does, since a list
	/// shows and refreshes the rows near its selection; false if no list the player can reach holds
	/// the row away from its selection.
	/// </summary>
	static bool ToRow(string row)
	{
		foreach (UIXTable table in UnityEngine.Object.FindObjectsOfType(typeof(UIXTable)))
			for (int column = 0; Reachable(table) && column < table.GetColumnsCount(); column++)
				for (int i = 0; i < table.GetRowCount(column); i++)
				{
					GameObject item = table.GetItemInstance(column, i);
					if (table.GetItemId(column, i)?.ToString() != row && item.name != row && !item.GetComponentsInChildren<UILabel>(true).Any(label => label.text == row))
						continue;
					int selectedColumn = 0, selected = 0;
					table.GetSelection(ref selectedColumn, ref selected);
					if (selectedColumn == column && selected == i)
						return false;
					table.SetSelection(column, i);
					return true;
				}
		return false;
	}

	/// <summary>
	/// The device's own presses: the app going to the background (@pause) and coming back
	/// (@resume), the Android back key (@back), and the answer to the exit prompt (@yes, @no).
	/// </summary>
	static bool Device(string press)
	{
		switch (press)
		{
			case "@pause":
			case "@resume":
				if (InBackground == (press == "@pause"))
					return false;
				InBackground = press == "@pause";
				Engine.Pause(InBackground);
				return true;
			case "@back":
				Input.QueueKeyUp(KeyCode.Escape);
				return true;
			case "@yes":
			case "@no":
				if (!AJavaTools.UI.ExitPromptOpen)
					return false;
				AJavaTools.UI.AnswerExitPrompt(press == "@yes");
				return true;
		}
		return false;
	}

	/// <summary>True while the game's native text dialog (the GameSpy nick at a device's first start) waits for the player's text.</summary>
	static bool DialogOpen()
	{
		return ZenmetorGServeUtil.Dialog != null;
	}

	static bool InRow(Transform button, string row)
	{
		for (Transform above = button; above != null; above = above.parent)
			if (above.name == row)
				return true;
		return button.parent != null && button.parent.GetComponentsInChildren<UILabel>().Any(label => label.text == row);
	}
}
