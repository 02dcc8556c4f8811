/*
 * Prepares the top bar for this screen and signals that the scene has loaded; both button handlers
 * just set the flag to ignore the forced update.
 */
using UnityEngine;

public class ForcedUpgradeScreen : MonoBehaviour
{
    public PlayerInfoBar menuTopBar;
	
    void Start()
    {
        if ( menuTopBar != null )
        {
            menuTopBar.Controller.BringInImmediate();
            menuTopBar.ShowMoneyPanel( true );
            menuTopBar.HideMenuBackButton( true );
        }

        SingletonClass<GameSettings>.Instance.OnSceneLoadComplete();
    }

	
    private void OpenUrlPressed()
    {	
		SkipUpdatePressed();
    }
	
	private void SkipUpdatePressed()
    {
		GameApp.Instance.GServeManager.ShouldIgnoreForcedUpdate = true;		
	}
}
