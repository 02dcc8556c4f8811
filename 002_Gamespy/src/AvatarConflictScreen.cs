/*
 * Drives the screen shown when two linked accounts conflict. It hides the Game Center column,
 * shifts the Facebook controls up into its place and shows both aliases taken from GServeManager.
 * The static isOpen flag follows the object's enabled state, so other code can check whether the
 * screen is up. The logout handlers pass straight to GServeManager.
 */
using UnityEngine;

public class AvatarConflictScreen : MonoBehaviour 
{

	public static bool isOpen = false;

	public PlayerInfoBar menuTopBar;
	public UILabel gameCenterAliasLabel;
	public MutableButton gameCenterLogoutButton;
	public UILabel facebookAliasLabel;
	public MutableButton facebookLogoutButton;

	private GServeManager gserveManager;

    //-----------------------------------------------------------------------------
    //hides the Game Center login controls and alias on the conflict screen
    //the Facebook controls and alias are moved up so the screen is not spaced out
    private void Awake() 
	{
		gserveManager = GameApp.Instance.GServeManager;

		GameObject logingameCenterButtonGO = GameApp.FindChildObject(gameObject, "LoginGameCenterButton");
		if( logingameCenterButtonGO )
			logingameCenterButtonGO.gameObject.SetActiveRecursively(false);

		GameObject gameCenterIconGO = GameApp.FindChildObject(gameObject, "GameCenterIcon");
		if( gameCenterIconGO )
			gameCenterIconGO.gameObject.SetActiveRecursively(false);

		gameCenterAliasLabel.gameObject.SetActiveRecursively(false);

		GameObject loginFacebookButtonGO = GameApp.FindChildObject(gameObject, "LoginFacebookButton");
		// Each Facebook element is placed at the hidden alias label's height minus 50, keeping its
		// own x and z; with the alias label at y 120, the button, icon and label all land at y 70.
		// Deactivating the alias label above does not change the position read here.
		if( loginFacebookButtonGO )
			loginFacebookButtonGO.transform.localPosition = new Vector3(loginFacebookButtonGO.transform.localPosition.x,
			                                                    gameCenterAliasLabel.gameObject.transform.localPosition.y - 50,
			                                                    loginFacebookButtonGO.transform.localPosition.z);

		GameObject facebookIconGO = GameApp.FindChildObject(gameObject, "FacebookIcon");
		if( facebookIconGO )
			facebookIconGO.transform.localPosition = new Vector3(facebookIconGO.transform.localPosition.x,
			                                              gameCenterAliasLabel.gameObject.transform.localPosition.y - 50,
			                                              facebookIconGO.transform.localPosition.z);
		
		facebookAliasLabel.gameObject.transform.localPosition = new Vector3(facebookAliasLabel.gameObject.transform.localPosition.x,
		                                                    gameCenterAliasLabel.gameObject.transform.localPosition.y - 50,
		                                                    facebookAliasLabel.gameObject.transform.localPosition.z);
	}

	//-----------------------------------------------------------------------------
	private void OnEnable()
	{
		isOpen = true;

		// Aliases are filled only when both conflict users are set; otherwise the labels keep
		// their previous text. Each alias is cut to 12 characters, and the Game Center one is
		// written even though its label was hidden in Awake.
		if(gserveManager.ConflictLoalUser != null && gserveManager.ConflictRemoteUser != null)
		{
		    gameCenterAliasLabel.text = StringUtils.Truncate(gserveManager.GetGameCenterAliasForConflict(), 12);
			facebookAliasLabel.text = StringUtils.Truncate(gserveManager.GetFacebookAliasForConflict(), 12);
		}
	}
	
	//-----------------------------------------------------------------------------
	private void OnDisable()
	{
		isOpen = false;
	}

	//-----------------------------------------------------------------------------
	private void OnDestroy()
	{
		isOpen = false;
	}

    //-----------------------------------------------------------------------------
	private void Start()
    {
        // The top bar is optional; when present it appears without animation, shows the money
        // panel and hides its back button.
        if( menuTopBar != null)
        {
            menuTopBar.Controller.BringInImmediate();
            menuTopBar.ShowMoneyPanel(true);
            menuTopBar.HideMenuBackButton(true); 
        }

        // GameSettings is told the scene finished loading whether or not a top bar is assigned.
        SingletonClass<GameSettings>.Instance.OnSceneLoadComplete();
	}
	
	//-----------------------------------------------------------------------------
	private void GameCenterLogoutPressed()
	{
		gserveManager.LogoutGameCenter();
	}
	
	//-----------------------------------------------------------------------------
	private void FacebookLogoutPressed()
	{
		gserveManager.LogoutFacebook();
	}
}
