using UnityEngine;

/// <summary>
/// This component runs the About screen that is launched when the user
/// clicks on the "i" logo in the Shell scene.
/// </summary>
public class AboutPopup : MonoBehaviour
{
    /// <summary>
    /// The media scroll box for the about text.
    /// </summary>
    public UIDraggablePanel aboutTextPanel;

    /// <summary>
    /// The label containing the about text.  Needed to give the text correct height.
    /// </summary>
    public UILabel aboutTextLabel;
    
    /// <summary>
    /// Control state for the about panel.
    /// </summary>
    public ControlStateController aboutControl;
    
    private UILocalize aboutTextLoc;
    private GServeManager gserveManager;

    private void Awake()
    {
        gserveManager = GameApp.Instance.GServeManager;
    }

    private void Start()
    {
        aboutTextLoc = aboutTextLabel.GetComponent<UILocalize>();
        OnLocalize(Localization.instance);
    }

    private void OnEnable()
    {
        if( aboutTextPanel != null )
        {
            aboutTextPanel.ResetPosition();
        }
    }

    private void OnLocalize(Localization loc)
    {
        // First have the loc component go (it needs this time).
        aboutTextLoc.SendMessage("OnLocalize", loc);

        // Now drop in the real data.
        string gameVersion = AppConfig.GetGameVersion();
        // This cast assumes LocalUser is a WELBELIXUser; any other type throws InvalidCastException.
        long gserveAvatarID = ((WELBELIXUser)WELBELIX.LocalUser).GetAvatarID();
        string debugText = "\n\n" + AJavaTools.Properties.GetBuildTag() + GenerateDebugText();
        aboutTextLabel.text = string.Format(aboutTextLabel.text, gameVersion, gserveAvatarID, debugText);  // Adding Avatar ID at the end of Credit.

        aboutTextPanel.ResetPosition();
    }

    private string GenerateDebugText()
    {
        string debugText = string.Empty;
        if(AppConfigData.CheatsEnabled)
        {
            debugText += "\n\n\n\n";
            debugText += "Device ID:\n" + AppConfig.GetDeviceIdentifier();
            
            // Opening the page with cheats on replaces the clipboard contents as a side effect.
            NativeUtils.CopyToClipboard(AppConfig.GetDeviceIdentifier());

            debugText += "\n\nGServe URL:\n" + AppConfig.GetGServeServerURL();
            if (gserveManager.IsLoggedInWithGameCenter())
            {
                debugText += "\n\nGame Center: " + gserveManager.GetGameCenterAlias();
            }
            else
            {
                debugText += "\n\nGame Center: Not signed in";
            }

            if (gserveManager.IsLoggedInWithFacebook())
            {
                debugText += "\n\nFacebook: " + gserveManager.GetFacebookAlias();
            }
            else
            {
                debugText += "\n\nFacebook: Not signed in";
            }
            
            debugText += "\n\nFlurry App Key:\n" + AppConfig.GetFlurryAppKey();
            debugText += "\n\nBundle CloudFront URL:\n" + AppConfig.GetBundleURLCloudFront();
            debugText += "\n\nBundle S3 URL:\n" + AppConfig.GetBundleURLS3();
            debugText += "\n\n" + SingletonMonoBehavior<Loader>.Instance.BundleVersionData.ToString();
            debugText += "\n\nPlayHaven App Token:\n" + AppConfig.GetPlayHavenAppToken();
            debugText += "\n\nPlayHaven Secret Code:\n" + AppConfig.GetPlayHavenSecretCode();
            debugText += "\n\nUrbanAirship Token:\n" + AppConfig.GetPushNotificationKey();
            debugText += "\n\nUrbanAirshipt Secret:\n" + AppConfig.GetPushNotificationSecret();
        }

        return debugText;
    }

    /// <summary>
    /// Handler for when the cancel button on the about panel is pushed.
    /// </summary>
    private void AboutCancelPressed( object notUsed )
    {
        aboutControl.Dismiss();
    }

    #region Backbutton handling
    public void Update()
    {
        // Handle Android back button presses
        if (GameApp.IsBackKeyPressed(null))
        {
            aboutControl.Dismiss();
        }
    }
    #endregion
}
