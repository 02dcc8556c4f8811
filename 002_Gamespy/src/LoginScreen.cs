/*
 * Shows login choices for GServeManager accounts and keeps button states and alias labels in step
 * with the manager's notifications. Awake caches the manager. OnEnable subscribes to six
 * notifications and refreshes the UI, and OnDisable unsubscribes and clears isLoginScreenOpen.
 * Continue, the back key, and avatar or session conflicts all close the screen by deactivating its
 * GameObject.
 */
using UnityEngine;

public class LoginScreen : MonoBehaviour
{
	public static bool shouldShowLoginScreen  = false;
	
	public PopupsQueueManager popupsQueueManager;

	public MutableButton gameCenterButton;
	public MutableButton facebookButton;
	public MutableButton continueButton;
	
	public UILabel gameCenterAliasLabel;
	public UILabel facebookAliasLabel;
	
	public bool isLoginScreenOpen = false;

	private GServeManager gserveManager;
	
	void Awake()
	{
		// Awake runs before OnEnable, so the manager is cached before the first subscription.
		gserveManager  = GameApp.Instance.GServeManager;
	}
	
	void OnEnable()
	{
		gserveManager.userInfoChangedNotification += UserInfoChanged;
		gserveManager.isLoggingInChangedNotification += IsLoggingInChanged;
		gserveManager.avatarConflictNotification += AvatarConflict;
		gserveManager.sessionConflictNotification += SessionConflict;
		gserveManager.gameCenterCanceledNotification += GameCenterCanceled;
		gserveManager.versionInvalidNotification += VersionInvalid;

		SetGameCenterButtonState();
		SetFacebookButtonState();
		SetContinueButtonState();
		UpdateAliasLabels();
	}
	
	void OnDisable()
	{
		gserveManager.userInfoChangedNotification -= UserInfoChanged;
		gserveManager.isLoggingInChangedNotification -= IsLoggingInChanged;
		gserveManager.avatarConflictNotification -= AvatarConflict;
		gserveManager.sessionConflictNotification -= SessionConflict;
		gserveManager.gameCenterCanceledNotification -= GameCenterCanceled;
		gserveManager.versionInvalidNotification -= VersionInvalid;
		
		isLoginScreenOpen = false;
	}
	
	private void GameCenterLoginPressed()
	{
		gserveManager.LoginGameCenter();
	}
	
	private void FacebookLoginPressed()
	{
		gserveManager.LoginFacebook();
	}

	private void FacebookLogoutPressed()
	{
		GameApp.Instance.PostDebugStatus("Facebook logout pressed.");
	}
	
	private void ContinuePressed()
	{
		// An anonymous login starts only when the local user is neither busy nor authenticated and
		// no login is in progress. The screen closes in every case.
		if(!WELBELIX.LocalUser.IsBusy() && !WELBELIX.LocalUser.IsAuthenticated() && !GameApp.Instance.GServeManager.IsLoggingIn)
		{
			gserveManager.LoginAnonymous();
		}
		
		isLoginScreenOpen = false;
		// Deactivating the object triggers OnDisable, which drops the subscriptions.
		this.gameObject.SetActiveRecursively(false);
		
		// Logs the choice twice through AnalyticsWrapper with the current social network name, and
		// once through PostFlurryEvent.
		AnalyticsWrapper.LogEvent("Gserve_SocialNetwork_Menu", string.Empty, string.Empty, string.Empty, string.Empty, GameApp.Instance.ProfileManager.GetSocialNetworkName());
		GameApp.Instance.PostFlurryEvent("Gserve_SocialNetwork_Menu");
		AnalyticsWrapper.LogEvent(GameApp.Instance.ProfileManager.GetSocialNetworkName(), "SOCIAL", "SOCIAL_NETWORK_SELECT", string.Empty, 0, 0);
	}
	
	
	private void UserInfoChanged()
	{
		SetGameCenterButtonState();
		SetFacebookButtonState();
		UpdateAliasLabels();
	}
	
	private void IsLoggingInChanged()
	{
		SetGameCenterButtonState();
		SetFacebookButtonState();
		SetContinueButtonState();
	}
	
	private void AvatarConflict()
	{
		this.gameObject.SetActiveRecursively(false);
		isLoginScreenOpen = false;
	}
	
	private void SessionConflict()
	{
		this.gameObject.SetActiveRecursively(false);
		isLoginScreenOpen = false;
	}
	
	private void GameCenterCanceled()
	{
		GameApp.Instance.PostDebugStatus("Game Center canceled");
	}

	private void VersionInvalid()
	{
		gserveManager.ShowUpgradeDialog(popupsQueueManager);
	}

	private void SetGameCenterButtonState()
	{
		// Enabled only when no login is in progress, IsLoggedInWithGameCenter is false and a
		// device email is available.
		bool state = !gserveManager.IsLoggingIn && !gserveManager.IsLoggedInWithGameCenter();
		
		if(string.IsNullOrEmpty(GameApp.Instance.GetDeviceEmail()))
		{
			state = false;
		}
		
		gameCenterButton.SetEnabled( state );
	}
	
	private void SetFacebookButtonState()
	{
		bool state = !gserveManager.IsLoggingIn && !gserveManager.IsLoggedInWithFacebook();
		
		facebookButton.SetEnabled( state );
	}
	
	private void SetContinueButtonState()
	{
		// The continue button is always enabled.
		bool state = true;
		
		continueButton.SetEnabled( state );
	}
	
	private void UpdateAliasLabels()
	{
		if(gserveManager.IsLoggedInWithGameCenter())
		{
			// Aliases are cut to 12 characters by StringUtils.Truncate; an account that is not
			// logged in shows an empty label.
			gameCenterAliasLabel.text = StringUtils.Truncate( gserveManager.GetGameCenterAlias(), 12 );
		}
		else
		{
			gameCenterAliasLabel.text = string.Empty;
		}
		 
		if(gserveManager.IsLoggedInWithFacebook())
		{
			facebookAliasLabel.text = StringUtils.Truncate( gserveManager.GetFacebookAlias(), 12 );
		}
		else
		{
			facebookAliasLabel.text = string.Empty;
		}
	}
	
	private void Update()
	{
		// The back key acts only while isLoginScreenOpen is set, and behaves like Continue.
		if( GameApp.IsBackKeyPressed() && isLoginScreenOpen )
		{
			ContinuePressed();
		}
	}
}
