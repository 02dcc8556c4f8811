using UnityEngine;
using System.Collections;

/// <summary>
/// The gameplay HUD: the stick controls or a turret's, the enter-turret button, on-screen
/// messages, the health bar of the actor it follows, the wave bar, and the pause, death,
/// surrender and mission end flow.
/// </summary>
[AddComponentMenu("Scripts/HUD/HUDController")]
public class HUDController : SingletonMonoBehavior<HUDController>
{
	public static readonly string MenuSceneName = "Menu_V2_Scene";

	/// <summary>
	/// The HUD's widgets, brought in and dismissed as a group.
	/// </summary>
	public ControlStateController hud;
	public StickInput normalControls;
	public StickInput turretControls;
	public GameObject enterTurretButton;
	public UILabel messageLabel;
	public float messageTime = 3.0f;
	public UISlider healthBar;
	public UISprite healthBarSprite;
	public UISprite healthIcon;
	public Color healthBarColor = Color.red;
	public string healthIconName = string.Empty;
	public UISlider waveProgressBar;
	public ControlStateController pauseMenu;
	public PlayerDeathPopup playerDeathPopup;
	/// <summary>
	/// Seconds between the end of a mission and the wrap-up menu.
	/// </summary>
	public float missionEndDelay = 3.0f;

	protected Actor targetedActor;
	protected SpawnSequenceManager waveSequence;
	protected TurretController turretToEnter;
	protected AudioClip missionMusic;
	protected float messageTimer;
	protected bool playerDead;
	protected bool missionEnded;

	public StickInput NormalControls
	{
		get { return normalControls; }
	}

	/// <summary>
	/// The actor whose health the HUD shows.
	/// </summary>
	public Actor TargetedActor
	{
		get { return targetedActor; }
	}

	void Update()
	{
		if (messageTimer > 0.0f)
		{
			messageTimer -= Time.deltaTime;
			if (messageTimer <= 0.0f && messageLabel != null)
			{
				messageLabel.enabled = false;
			}
		}

		if (targetedActor != null && healthBar != null)
		{
			healthBar.sliderValue = targetedActor.HealthNormalized;
		}

		if (waveSequence != null && waveProgressBar != null)
		{
			int countMin, countMax, doneMin, doneMax;
			waveSequence.GetSpawnedCount(out countMin, out countMax);
			waveSequence.GetSpawnCountLeft(out doneMin, out doneMax);
			waveProgressBar.sliderValue = countMax > 0 ? Mathf.Clamp01((float)doneMax / countMax) : 0.0f;
		}

		// The local player's death opens the revive popup once; a respawn registers the player
		// again and clears it.
		if (!playerDead && targetedActor != null && targetedActor.IsPlayer && targetedActor.IsDead && GameplayManager.MissionActive)
		{
			playerDead = true;
			OnPlayerDeath();
		}
	}

	public void OnMissionLoadComplete()
	{
		if (SingletonMonoBehavior<AudioPlayer>.Instance != null)
		{
			missionMusic = SingletonMonoBehavior<AudioPlayer>.Instance.GetMusicClip();
		}
		if (pauseMenu != null)
		{
			pauseMenu.DismissImmediate();
		}
		if (playerDeathPopup != null)
		{
			playerDeathPopup.gameObject.active = false;
		}
		if (messageLabel != null)
		{
			messageLabel.enabled = false;
		}
		playerDead = false;
		missionEnded = false;
		ActivateNormalControls();
	}

	/// <summary>
	/// With immediate set the widgets appear at once; otherwise their tweens play.
	/// </summary>
	public void EnableHUD(bool immediate)
	{
		if (hud != null)
		{
			if (immediate)
			{
				hud.BringInImmediate();
			}
			else
			{
				hud.BringIn();
			}
		}
	}

	public void DisableHUD(bool immediate)
	{
		if (hud != null)
		{
			if (immediate)
			{
				hud.DismissImmediate();
			}
			else
			{
				hud.Dismiss();
			}
		}
	}

	/// <summary>
	/// Hides or shows the whole HUD whatever its state, as the debug menu's hide UI does.
	/// </summary>
	public void SetVisibility(bool visible)
	{
		if (hud != null)
		{
			hud.gameObject.active = visible;
		}
	}

	public void DisplayMessage(string message)
	{
		DisplayMessage(message, messageTime);
	}

	public void DisplayMessage(string message, float time)
	{
		if (messageLabel != null)
		{
			messageLabel.text = message;
			messageLabel.enabled = true;
		}
		messageTimer = time;
	}

	public void RegisterActor(Actor actor)
	{
		RegisterActor(actor, healthBarColor, healthIconName);
	}

	/// <summary>
	/// Follows actor's health on the health bar, drawn in color with iconName as its icon.
	/// </summary>
	public void RegisterActor(Actor actor, Color color, string iconName)
	{
		targetedActor = actor;
		if (actor != null && !actor.IsDead)
		{
			playerDead = false;
		}
		if (healthBarSprite != null)
		{
			healthBarSprite.color = color;
		}
		if (healthIcon != null && !string.IsNullOrEmpty(iconName))
		{
			healthIcon.spriteName = iconName;
		}
	}

	public void SetWaveProgressObject(SpawnSequenceManager sequence)
	{
		waveSequence = sequence;
	}

	public void ActivateTurretControls(TurretController turret)
	{
		SetControlsActive(normalControls, false);
		SetControlsActive(turretControls, true);
		HideEnterTurretButton();
	}

	public void ActivateNormalControls()
	{
		SetControlsActive(turretControls, false);
		SetControlsActive(normalControls, true);
	}

	public void ShowEnterTurretButton(TurretController turret)
	{
		turretToEnter = turret;
		if (enterTurretButton != null)
		{
			enterTurretButton.active = true;
		}
	}

	public void HideEnterTurretButton()
	{
		turretToEnter = null;
		if (enterTurretButton != null)
		{
			enterTurretButton.active = false;
		}
	}

	public void PauseButtonPressed()
	{
		if (pauseMenu != null)
		{
			pauseMenu.BringIn();
		}
		// A time scale of zero also pauses the sounds in AudioPlayer.
		Time.timeScale = 0.0f;
	}

	/// <summary>
	/// Restarts the mission's music after a stinger stopped it.
	/// </summary>
	public void ResumeMusic()
	{
		if (missionMusic != null && SingletonMonoBehavior<AudioPlayer>.Instance != null)
		{
			SingletonMonoBehavior<AudioPlayer>.Instance.PlayMusicClip(missionMusic);
		}
	}

	public void PlayerDeathMultiplayerRevive()
	{
		if (playerDeathPopup != null)
		{
			playerDeathPopup.gameObject.active = false;
		}
		playerDead = false;
		EnableHUD(false);
	}

	/// <summary>
	/// Ends the mission as given up and goes to the wrap-up.
	/// </summary>
	public void SurrenderPressed()
	{
		Time.timeScale = 1.0f;
		SingletonMonoBehavior<GameplayManager>.Instance.TerminateMission();
		GameSettings.Instance.LoadMenuScene(MenuSceneName, ShellManager.InitialMenu.WrapUp);
	}

	/// <summary>
	/// Leaves the mission for the main menu, as accepting an invitation does.
	/// </summary>
	public void ToMainMenu()
	{
		Time.timeScale = 1.0f;
		SingletonMonoBehavior<GameplayManager>.Instance.TerminateMission();
		GameSettings.Instance.LoadMenuScene(MenuSceneName, ShellManager.InitialMenu.Main);
	}

	public void OnMissionSuccess()
	{
		EndMission();
	}

	/// <summary>
	/// A co-op match's win, which reaches players who did not finish the last wave themselves.
	/// </summary>
	public void OnMissionWin()
	{
		EndMission();
	}

	private void EndMission()
	{
		if (missionEnded)
		{
			return;
		}
		missionEnded = true;
		DisableHUD(false);
		StartCoroutine(LoadWrapUp());
	}

	private IEnumerator LoadWrapUp()
	{
		yield return new WaitForSeconds(missionEndDelay);
		GameSettings.Instance.LoadMenuScene(MenuSceneName, ShellManager.InitialMenu.WrapUp);
	}

	private void OnPlayerDeath()
	{
		SingletonMonoBehavior<GameplayManager>.Instance.OnPlayerDeath();
		if (playerDeathPopup != null)
		{
			playerDeathPopup.GetComponent<ControlStateController>().BringIn();
			playerDeathPopup.Init(OnPlayerRevive, SurrenderPressed);
		}
	}

	private void OnPlayerRevive()
	{
		SingletonMonoBehavior<GameplayManager>.Instance.OnPlayerRevived();
		EnableHUD(false);
	}

	// Button handlers, reached by name from the HUD's buttons.

	private void ResumePressed()
	{
		if (pauseMenu != null)
		{
			pauseMenu.Dismiss();
		}
		Time.timeScale = 1.0f;
	}

	private void EnterTurretPressed()
	{
		if (turretToEnter != null)
		{
			turretToEnter.EnterTurret();
		}
		HideEnterTurretButton();
	}

	private static void SetControlsActive(StickInput controls, bool active)
	{
		if (controls != null)
		{
			controls.Reset();
			controls.gameObject.active = active;
		}
	}
}
