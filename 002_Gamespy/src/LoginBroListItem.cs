/// <summary>
/// Shows login buttons in the brotherhood list and keeps them in step with the login state. Awake
/// caches the manager, OnEnable subscribes to login-state changes and refreshes both buttons, and
/// OnDisable unsubscribes. Buttons are wired by handler name: the Game Center button either reboots
/// into the login screen or sends an invite.
/// </summary>
public class LoginBroListItem : BroListItem
{
	public MutableButton gameCenterLoginButton;
	public MutableButton facebookLoginButton;
	
	private GServeManager gserveManager;
	
	#region Unity
	
	public LoginBroListItem()
	{
	}

	private void Awake()
	{
		gserveManager = GameApp.Instance.GServeManager;
	}
	
	/// <summary>
	/// Awake has already cached the manager, which this subscription needs.
	/// </summary>
	private void OnEnable()
	{
		gserveManager.isLoggingInChangedNotification += IsLoggingInChanged;
		UpdateGameCenterButton();
		UpdateFacebookButton();
	}

	private void OnDisable()
	{
		gserveManager.isLoggingInChangedNotification -= IsLoggingInChanged;
	}
	
	#endregion
	
	/// <summary>
	/// Sets the flag before rebooting so the login screen appears after the restart.
	/// </summary>
	private void OkPressed()
	{
		LoginScreen.shouldShowLoginScreen = true;
		GameApp.Instance.Reboot(false);
	}
	
	private void InviteGameCenterPressed()
	{
		GameApp.Instance.PostDebugStatus("GameCenter invite");
		GameApp.Instance.GServeManager.InviteGameSpyUser(null);
	}
	
	private void IsLoggingInChanged()
	{
		UpdateGameCenterButton();
		UpdateFacebookButton();
	}
	
	private void UpdateGameCenterButton()
	{
		if(gameCenterLoginButton == null)
			return;
	
		
		// The button is hidden entirely when the device email is empty.
		if (string.IsNullOrEmpty(GameApp.Instance.GetDeviceEmail()))
		{
			gameCenterLoginButton.gameObject.SetActiveRecursively(false);
		}
		else
		{
			if (gserveManager.IsLoggedInWithGameCenter())
			{
				gameCenterLoginButton.SetFunctionName("InviteGameCenterPressed");
				gameCenterLoginButton.SetText(Localization.instance.Get("Brotherhood_GameCenter_Invite"));
			}
			else
			{
				gameCenterLoginButton.SetFunctionName("OkPressed");
				gameCenterLoginButton.SetText(Localization.instance.Get("Brotherhood_GameCenter_Login"));
			}
		}
	}

	private void UpdateFacebookButton()
	{
		if(facebookLoginButton == null)
			return;

		// The Facebook button stays visible only until a Facebook login exists.
		if(gserveManager.IsLoggedInWithFacebook())
		{
			facebookLoginButton.gameObject.SetActiveRecursively(false);
		}
		else
		{
			facebookLoginButton.gameObject.SetActiveRecursively(true);
			facebookLoginButton.SetText(Localization.instance.Get("Brotherhood_Facebook_Login"));
		}
	}
}
