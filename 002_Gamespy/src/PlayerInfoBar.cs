using UnityEngine;

/// <summary>
/// The bar along the top of the menus: the player's level, experience and currency, the menu button
/// (back to the main menu) and the back button (back one menu). What popups still waiting in the
/// queue are to hand out is left out of the values until they close.
/// </summary>
[AddComponentMenu("Scripts/UI/PlayerInfoBar")]
public class PlayerInfoBar : MonoBehaviour
{
	public ControlStateController menuButton;
	public ControlStateController backButton;
	public ControlStateController moneyPanel;

	public UILabel levelLabel;
	public UISlider experienceSlider;
	public UILabel softCurrencyLabel;
	public UILabel hardCurrencyLabel;

	private ControlStateController controller;
	private bool updateInfoBar;

	/// <summary>
	/// The controller that brings the whole bar in and out.
	/// </summary>
	public ControlStateController Controller
	{
		get { return controller; }
	}

	/// <summary>
	/// While set, the bar follows the profile every frame; a screen that animates the values itself
	/// clears it.
	/// </summary>
	public bool UpdateInfoBar
	{
		get { return updateInfoBar; }
		set { updateInfoBar = value; }
	}

	private void Awake()
	{
		controller = GetComponent<ControlStateController>();
	}

	private void Update()
	{
		if (updateInfoBar)
		{
			RefreshInfo();
		}
	}

	public void RefreshInfo()
	{
		int xp = GameApp.Instance.ProfileManager.PlayerProfile.PlayerData.XP;
		if (ItemPopupsQueue.Instance != null)
		{
			xp -= ItemPopupsQueue.Instance.QueuedXP;
		}
		RefreshExperience(xp);
		RefreshCurrency();
	}

	/// <summary>
	/// Shows the level the given total experience reaches, one-based, and how far it is into that
	/// level.
	/// </summary>
	public void RefreshExperience(int xp)
	{
		LevelData levelData = SingletonClass<LevelData>.Instance;
		int level = levelData.GetLevelForXP(xp);
		if (levelLabel != null)
		{
			levelLabel.text = (level + 1).ToString();
		}
		if (experienceSlider != null)
		{
			// The last level has no next one, so its bar stays full.
			int levelXP = levelData.GetTotalLevelXP(level);
			experienceSlider.sliderValue = (levelXP == int.MaxValue) ? 1f : Mathf.Clamp01((float)(xp - levelData.GetLevelXP(level)) / levelXP);
		}
	}

	public void RefreshCurrency()
	{
		PlayerData playerData = GameApp.Instance.ProfileManager.PlayerProfile.PlayerData;
		int soft = playerData.GetSoftCurrency();
		int hard = playerData.GetHardCurrency();
		if (ItemPopupsQueue.Instance != null)
		{
			soft -= ItemPopupsQueue.Instance.QueuedCurrency.Soft;
			hard -= ItemPopupsQueue.Instance.QueuedCurrency.Hard;
		}
		if (softCurrencyLabel != null)
		{
			softCurrencyLabel.text = soft.ToString();
		}
		if (hardCurrencyLabel != null)
		{
			hardCurrencyLabel.text = hard.ToString();
		}
	}

	/// <summary>
	/// Shows the menu button in place of the back button.
	/// </summary>
	public void ShowMenuBackButton(bool immediate)
	{
		Show(menuButton, immediate);
		Hide(backButton, immediate);
	}

	/// <summary>
	/// Shows the back button in place of the menu button.
	/// </summary>
	public void ShowBackButton(bool immediate)
	{
		Show(backButton, immediate);
		Hide(menuButton, immediate);
	}

	/// <summary>
	/// Hides both the menu and the back button.
	/// </summary>
	public void HideMenuBackButton(bool immediate)
	{
		Hide(menuButton, immediate);
		Hide(backButton, immediate);
	}

	public void ShowMoneyPanel(bool immediate)
	{
		Show(moneyPanel, immediate);
	}

	public void HideMoneyPanel(bool immediate)
	{
		Hide(moneyPanel, immediate);
	}

	/// <summary>
	/// A part already on screen is left as it is, so its bring-in does not play again.
	/// </summary>
	private static void Show(ControlStateController part, bool immediate)
	{
		if (part == null)
		{
			return;
		}
		if (immediate)
		{
			part.BringInImmediate();
		}
		else if (part.Dismissed())
		{
			part.BringIn();
		}
	}

	private static void Hide(ControlStateController part, bool immediate)
	{
		if (part == null)
		{
			return;
		}
		if (immediate)
		{
			part.DismissImmediate();
		}
		else if (!part.Dismissed())
		{
			part.Dismiss();
		}
	}
}
