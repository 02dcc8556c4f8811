/*
 * Builds and runs an options popup. Awake first clones the music toggle and its label into a
 * notification toggle, then lays the rows out vertically. When CHORD is enabled, it also adds a
 * magnet button and an options panel. Init must run before the About and magnet buttons can open
 * anything, because only it looks up their state controllers; it also fills in the version, ID and
 * on/off states. Button handlers reach this object by method name through UIButtonMessage. The
 * Facebook button is refreshed on enable, on the manager's logging-in event, after logout and
 * whenever Update sees the login status change.
 */
using UnityEngine;

[AddComponentMenu("")]
public class OptionsPopup : MonoBehaviour
{
	public UILabel				musicStateLabel;		// UILabel that shows current music state
	public UILabel 				sfxStateLabel;			// UILabel that shows current sfx state
	public UILabel				gServeIdLabel;			// Label to display gserve ID number
	public UILabel				versionLabel;			// Label to display the version of the app
	
	/// <summary>
	/// Found in Awake on the cloned notification button; stays null if any of the required child
	/// objects is missing, so every use checks it first.
	/// </summary>
	private UILabel				notificationLabel;		// UILabel that shows current notification state
	private UISprite			notificaitonSprite;
	public UISprite				musicStateSprite; // sprite reference to Music on/off toggle button
	public UISprite				sfxStateSprite;   // sprite reference to SFX on/off toggle button
	
	public MutableButton		facebookLoginButton;
	
	private ControlStateController control;
	
	private ControlStateController aboutControl;
	public GameObject aboutTextPanel;
	
	private ControlStateController magnetControl;
	public GameObject magnetOptionsPanel;
	
	//chord stuff
	private GServeManager gserveManager;
	public GameObject m_btnMagnet;

	/// <summary>
	/// Last login status seen by Update; starts false, so a user already logged in at the first
	/// frame triggers one refresh.
	/// </summary>
	private bool m_fbLoginStatus;

	private void Awake()
	{
		// Fetched here rather than in OnEnable because Unity runs Awake before OnEnable on the
		// same object, and OnEnable subscribes through this reference.
		gserveManager = GameApp.Instance.GServeManager;
		control = GetComponent<ControlStateController>();
		GameObject optionsPanel = GameApp.FindChildObject( this.gameObject, "Panel"         );
		
		GameObject musicButton	= GameApp.FindChildObject( this.gameObject, "MusicToggleButton" );
		GameObject musicLabel   = GameApp.FindChildObject( this.gameObject, "MusicLabel"        );

		// Must run before the NotificationLabel and NotificationButton lookups below, because
		// those objects only exist once this creates the clones.
		CreateNotificationButton( musicButton, musicLabel );
		
		GameObject notificationLabel = GameApp.FindChildObject( this.gameObject, "NotificationLabel" );
		GameObject notificationButton = GameApp.FindChildObject( this.gameObject, "NotificationButton" );

		GameObject sfxButton	= GameApp.FindChildObject( this.gameObject, "SfxToggleButton" );
		GameObject sfxLabel    	= GameApp.FindChildObject( this.gameObject, "SFXLabel" );
		
		GameObject facebookTextLabel = GameApp.FindChildObject ( this.gameObject, "FacebookIcon" );
		GameObject loginFacebookButton = GameApp.FindChildObject ( this.gameObject, "LoginFacebookButton" );

		GameObject chordButton = GameApp.FindChildObject ( this.gameObject, "AboutButton" );

		GameObject privacyButton = GameApp.FindChildObject ( this.gameObject, "PrivacyButton" );
		GameObject creditsButton = GameApp.FindChildObject ( this.gameObject, "CreditsButton" );

		if ( optionsPanel 
			&& notificationLabel && notificationButton
			&& musicButton && musicLabel
			&& sfxButton && sfxLabel
			&& facebookTextLabel && loginFacebookButton
			&& chordButton && privacyButton && creditsButton // Fixed bug #1521 ([1123] Crash on finding child object - iOS)
			)
		{
			// Rows are spaced 86 units apart, starting 172 above the panel. With the panel at y 0:
			// music sits at 172, sfx at 86, notification at 0, Facebook at -86, and About, Privacy
			// and Credits share -172. Only y is changed; x and z are kept.
			float espace = optionsPanel.transform.localPosition.y + 172;
			float step = 86;
			musicLabel.transform.localPosition = new Vector3( musicLabel.transform.localPosition.x, espace, musicLabel.transform.localPosition.z );
			musicButton.transform.localPosition = new Vector3( musicButton.transform.localPosition.x, espace, musicButton.transform.localPosition.z );
			
			espace -= step;
			sfxLabel.transform.localPosition = new Vector3( sfxLabel.transform.localPosition.x, espace, sfxLabel.transform.localPosition.z );
			sfxButton.transform.localPosition = new Vector3( sfxButton.transform.localPosition.x, espace, sfxButton.transform.localPosition.z );
			
			espace -= step;
			notificationLabel.transform.localPosition = new Vector3( notificationLabel.transform.localPosition.x, espace, notificationLabel.transform.localPosition.z );
			
			notificationButton.transform.localPosition = new Vector3( notificationButton.transform.localPosition.x, espace, notificationButton.transform.localPosition.z );

			espace -= step;

			facebookTextLabel.transform.localPosition = new Vector3 ( facebookTextLabel.transform.localPosition.x, espace,
			                                                         facebookTextLabel.transform.localPosition.z );
			loginFacebookButton.transform.localPosition = new Vector3 ( loginFacebookButton.transform.localPosition.x, espace,
			                                                           loginFacebookButton.transform.localPosition.z );
			
			espace -= step;
			
			chordButton.transform.localPosition = new Vector3 ( chordButton.transform.localPosition.x, espace,
			                                                   chordButton.transform.localPosition.z );

			privacyButton.transform.localPosition = new Vector3 ( privacyButton.transform.localPosition.x, espace,
			                                                     privacyButton.transform.localPosition.z );
			creditsButton.transform.localPosition = new Vector3 ( creditsButton.transform.localPosition.x, espace,
			                                                     creditsButton.transform.localPosition.z );

			// Both lookups run on the cloned notification button, so the label and sprite updated
			// by the toggle are the clone's, not the music button's.
			this.notificationLabel = (UILabel)GameApp.FindChildComponent( notificationButton, "Label", "UILabel" );
			notificaitonSprite = (UISprite)GameApp.FindChildComponent( notificationButton, "Background", "UISprite" );
		}
		
		// CHORD INTEGRATION
		if ( GameApp.Instance.IsChordEnabled() )
		{
			// set up about CHORD button
			if (  facebookTextLabel && loginFacebookButton && chordButton )
			{
				// Moves the Facebook icon into the login button's own hierarchy. The position set
				// here is applied before reparenting, so the offset that results depends on the
				// login button's transform.
				facebookTextLabel.transform.localScale = new Vector3 ( 65f, 65f, facebookTextLabel.transform.localScale.z );
				facebookTextLabel.transform.localPosition = new Vector3 ( 20f, -84f, facebookTextLabel.transform.localPosition.z );
				facebookTextLabel.transform.parent = loginFacebookButton.transform;

				UISprite UISprite = facebookTextLabel.GetComponent<UISprite>();

				if (UISprite != null)
				{
					// Raises the icon's draw depth so it shows over the button it now belongs to.
					UISprite.depth = 2;
				}
				
				// The magnet button is a copy of the About button, placed in the login button's
				// row.
				CreateMangetButton( chordButton, loginFacebookButton.transform.localPosition );
				
			}
			
			magnetOptionsPanel = (GameObject)Instantiate( Resources.Load( "Prefabs/SamsungChordMenu/SamsungChordOptionsPopup" ) );
			magnetOptionsPanel.transform.parent = GameObject.Find( "Panel OnTop" ).transform;
			
			// The panel is created hidden and is only shown when MagnetPressed calls BringIn on
			// its controller, once Init has found that controller.
			magnetOptionsPanel.gameObject.SetActiveRecursively( false );
		}

		// Runs after the clones and the magnet button are added, so the state controller and the
		// fade tweens also pick up the new child objects.
		control.ReInitChildren();
		GameObject mainPanel = GameApp.FindChildObject( this.gameObject, "Main" );
		if (mainPanel!=null)
		{
			TweenAlphaTo[] tweens = mainPanel.GetComponents<TweenAlphaTo>();
			if (tweens!=null)
			{
				for (int i=0; i<tweens.Length; i++)
				{
					tweens[i].ReInitChildren();
				}
			}
		}
	}
	/// <summary>
	/// Clones the given button under the same parent and puts it 325 units left of pos. It resizes
	/// three named sprite children; FindChild returns null when a child is missing, so the chained
	/// calls need those names in the source. The click message is redirected to MagnetPressed on
	/// this popup, and the label gets a new localization key.
	/// </summary>
	private void CreateMangetButton( GameObject btnCopyFrom, Vector3 pos )
	{
		m_btnMagnet = Instantiate( btnCopyFrom ) as GameObject;
		m_btnMagnet.transform.parent = btnCopyFrom.transform.parent;
		m_btnMagnet.transform.localPosition = pos - new Vector3( 325f, 0f, 0f );
		
		m_btnMagnet.transform.FindChild("AboutButtonBGSprite").transform.localScale = new Vector3( 260f, 80f, 1f);
		m_btnMagnet.transform.FindChild("Background").transform.localScale = new Vector3( 190f, 40f, 1f);
		m_btnMagnet.transform.FindChild("TabHighlight").transform.localScale = new Vector3( 207f,55f, 1f);
		
		m_btnMagnet.name = "MagnetButton";

		UIButtonMessage btn = m_btnMagnet.GetComponent<UIButtonMessage>();
		btn.functionName = "MagnetPressed";
		btn.target = this.gameObject;
		
		m_btnMagnet.transform.FindChild("Label").GetComponent<UILocalize>().key = "Options_SamsungChord";
	}
	
	/// <summary>
	/// Copies the music toggle and its label into a notification row under the same parents. Layer
	/// and local position, rotation and scale are copied, so each clone first sits on top of its
	/// source until Awake moves it to its own row.
	/// </summary>
	private void CreateNotificationButton( GameObject srcBtn, GameObject srcLbl )
	{

		GameObject notificationBtn = null;
		GameObject notificationLbl = null;
		
		notificationBtn = GameObject.Instantiate( srcBtn ) as GameObject;
		notificationBtn.transform.parent = srcBtn.transform.parent;
		notificationBtn.name = "NotificationButton";
		
		notificationBtn.layer = srcBtn.layer;
		notificationBtn.transform.localPosition = srcBtn.transform.localPosition;
		notificationBtn.transform.localRotation = srcBtn.transform.localRotation;
		notificationBtn.transform.localScale = srcBtn.transform.localScale;
		
		UIButtonMessage[] btns = notificationBtn.GetComponents<UIButtonMessage>();
		for ( int i = 0; i < btns.Length; i++ )
		{
			// Only the message that targets the music handler is renamed; any other
			// UIButtonMessage on the clone keeps its function name.
			if ( btns[i].functionName == "ToggleMusicPressed" )
			{
				btns[i].functionName = "ToggleNotificationPressed";
			}
		}
		
		notificationLbl = GameObject.Instantiate( srcLbl ) as GameObject;
		notificationLbl.transform.parent = srcLbl.transform.parent;
		notificationLbl.name = "NotificationLabel";
		
		notificationLbl.layer = srcLbl.layer;
		notificationLbl.transform.localPosition = srcLbl.transform.localPosition;
		notificationLbl.transform.localRotation = srcLbl.transform.localRotation;
		notificationLbl.transform.localScale = srcLbl.transform.localScale;
		
		UILocalize loc = notificationLbl.GetComponent<UILocalize>();
		if ( loc != null )
		{
			// The label's key is set to the text that Localization returns for this key, not to
			// the key itself.
			loc.key = Localization.instance.Get( "option_notification" );
		}
	}
	
	private void OnEnable()
	{
		// Paired with the unsubscribe in OnDisable, so a disabled popup gets no logging-in
		// callbacks.
		gserveManager.isLoggingInChangedNotification += IsLoggingInChanged;
		UpdateFacebookLoginButton();
	}
	
	private void OnDisable()
	{
		gserveManager.isLoggingInChangedNotification -= IsLoggingInChanged;
	}
	
	// data initialization
	public void Init ()
	{
		if ( aboutTextPanel != null )
		{
			aboutControl = aboutTextPanel.GetComponent<ControlStateController>();
		}
		
		if ( GameApp.Instance.IsChordEnabled()
		    && magnetOptionsPanel != null )
		{
			magnetControl = magnetOptionsPanel.GetComponent<ControlStateController>();
		}
		
		// set version numbers and states of audio controls
		if ( gServeIdLabel != null )
		{
			gServeIdLabel.text = " gServe ID: " + WELBELIX.LocalUser.GetClientID().ToString() + "(" + WELBELIX.LocalUser.GetAvatarID().ToString() + ")";
		}
		
		if ( versionLabel != null )
		{
			versionLabel.text = " version: " + WELBELIX.GetClientVersion();
		}
		if( sfxStateLabel != null )
		{
			sfxStateLabel.text = OnOffToggleText( AudioPlayer.Instance.SFX );
		}
		if( sfxStateSprite != null )
		{
			sfxStateSprite.spriteName =  OnOffToggleSprite( AudioPlayer.Instance.SFX );
		} 
		if( musicStateLabel != null )
		{
			musicStateLabel.text = OnOffToggleText( AudioPlayer.Instance.Music );
		}
		if( musicStateSprite != null )
		{
			musicStateSprite.spriteName =  OnOffToggleSprite( AudioPlayer.Instance.Music );
		}
		if( notificationLabel != null )
		{
			notificationLabel.text = OnOffToggleText( ANotificationManager.IsEnabled() );
		}
		if ( notificaitonSprite != null )
		{
			notificaitonSprite.spriteName = OnOffToggleSprite( ANotificationManager.IsEnabled() );
		}
	}
	
	/// <summary>
	/// Dismisses the popup only while the About text panel is not showing; aboutTextPanel must be
	/// assigned.
	/// </summary>
	private void Cancel ( object notUsed )
	{
		if ( !aboutTextPanel.active )
		{
			control.Dismiss();
		}
	}
	
	private string OnOffToggleText( bool state )
	{
		// Both states go through Localization, so the text follows the current language.
		return state ? Localization.instance.Get("Options_On") : Localization.instance.Get("Options_Off");
	}
	
	// returns sprite name depending of the state passed...
	// Beware of the Sprite name
	private string OnOffToggleSprite( bool state )
	{
		return state ? "Button_Medium_Green":"Button_Medium_Red";
	}
	
	private void ToggleMusicPressed ( object notUsed )
	{
		// The new state is applied to AudioPlayer first, and the label and sprite then show that
		// same value.
		bool state = !AudioPlayer.Instance.Music;
		AudioPlayer.Instance.Music = state;
		
		if( musicStateLabel != null )
		{
			musicStateLabel.text = OnOffToggleText( state );
		}
		if( musicStateSprite != null )
		{
			musicStateSprite.spriteName =  OnOffToggleSprite( state );
		}
	}
	
	private void ToggleSfxPressed ( object notUsed )
	{
		bool state = !AudioPlayer.Instance.SFX;
		AudioPlayer.Instance.SFX = state;
		
		if( sfxStateLabel != null )
		{
			sfxStateLabel.text = OnOffToggleText( state );
		}
		if( sfxStateSprite != null )
		{
			sfxStateSprite.spriteName =  OnOffToggleSprite( state );
		}
	}
	
	private void AboutPressed ( object notUsed )
	{
		if ( aboutControl != null )
		{
			aboutControl.BringIn();
		}
	}
	
	/// <summary>
	/// Does nothing until Init has found the magnet panel's controller, which only happens when
	/// CHORD is enabled.
	/// </summary>
	private void MagnetPressed ( object notUsed )
	{
		if ( magnetControl != null )
		{
			magnetControl.BringIn();
		}
	}
	
	private void IsLoggingInChanged()
	{
		UpdateFacebookLoginButton();
	}
	
	private void FacebookLoginPressed()
	{
		// Logging in works by setting a static flag and rebooting the app, so that LoginScreen
		// presumably shows when the app starts again.
		GameApp.Instance.PostDebugStatus ( "Options facebook login" );
		
		LoginScreen.shouldShowLoginScreen = true;
		GameApp.Instance.Reboot( false );
	}
	
	private void FacebookLogoutPressed()
	{
		GameApp.Instance.PostDebugStatus ( "Options facebook logout" );
		
		gserveManager.LogoutFacebook();
		UpdateFacebookLoginButton();
	}
	
	private void UpdateFacebookLoginButton()
	{
		// The button stays disabled while a login is in progress. The handler name and caption are
		// swapped together so a click always does what the caption says.
		facebookLoginButton.SetEnabled( !gserveManager.IsLoggingIn );
		
		if ( gserveManager.IsLoggedInWithFacebook() == true )
		{
			facebookLoginButton.SetFunctionName( "FacebookLogoutPressed" );
			facebookLoginButton.SetText( Localization.instance.Get( "Facebook_Logout_Button" ) );
		}
		else
		{
			facebookLoginButton.SetFunctionName( "FacebookLoginPressed" );
			facebookLoginButton.SetText( Localization.instance.Get( "Facebook_Login_Button" ) );
		}
	}
	
	private void CreditsPressed()
	{
		SingletonClass<GameSettings>.Instance.LoadMenuScene("Credits");
	}
	
	private void PrivacyPressed()
	{
		Application.OpenURL( AppConfig.GetPrivacyInfoUrl() );
	}

	public void Update()
	{
		//  Backbutton for Android and other devices
		if ( GameApp.IsBackKeyPressed( null ) )
		{
			// Reduces to: the About panel is not active, and either CHORD is disabled or the
			// magnet panel is not active. With CHORD enabled, magnetOptionsPanel must exist.
			if ( !aboutTextPanel.active 
				 && !GameApp.Instance.IsChordEnabled()  // While CHORD overlay is being shown, the Unity application is not in fore-ground
				 || ( !aboutTextPanel.active
			    	&& GameApp.Instance.IsChordEnabled()
			    	&& !magnetOptionsPanel.active ) )
			{
				control.Dismiss();
			}
		}
		
		// Update Facebook login button
		bool fbLoginStatus = gserveManager.IsLoggedInWithFacebook();
		// Compared against the cached value so the button is rebuilt only when the status changes,
		// not every frame.
		if (fbLoginStatus != m_fbLoginStatus)
		{
			UpdateFacebookLoginButton();
			m_fbLoginStatus = fbLoginStatus;
		}
	}

	private void ToggleNotificationPressed( object notUsed )
	{
		// After toggling, the state is read back from ANotificationManager instead of assuming the
		// flip worked, so the label shows the state actually in force.
		GameApp.ToggleNotification( !ANotificationManager.IsEnabled() );

		if ( notificationLabel != null )
		{
			notificationLabel.text = OnOffToggleText( ANotificationManager.IsEnabled() );
		}
		
		if ( notificaitonSprite != null )
		{
			notificaitonSprite.spriteName = OnOffToggleSprite( ANotificationManager.IsEnabled() );
		}
	}
}
