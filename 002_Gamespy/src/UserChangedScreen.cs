/*
 * Start brings the top bar in at once with the money panel shown and the back button hidden, then
 * tells GameSettings the scene has loaded. Continuing, which the back key also triggers, ends the
 * GServeManager user-change resolution and reboots the app.
 */
using UnityEngine;

public class UserChangedScreen : MonoBehaviour
{
	public PlayerInfoBar menuTopBar;
	
	// Use this for initialization
	private void Start()
	{
		if(this.menuTopBar != null)
		{
			this.menuTopBar.Controller.BringInImmediate();
			
			menuTopBar.ShowMoneyPanel(true);
			
			menuTopBar.HideMenuBackButton(true);
		}
		
		SingletonClass<GameSettings>.Instance.OnSceneLoadComplete();
	}
	
	private void ContinuePressed()
	{
		GameApp.Instance.GServeManager.EndResolvingUserChange();
		GameApp.Instance.Reboot(true);
	}
	
	// Update is called once per frame
	private void Update()
	{
	    if(GameApp.IsBackKeyPressed())
	    {
	        this.ContinuePressed();
	    }
	}
}
