using UnityEngine;

public class SessionErrorScreen : MonoBehaviour {

	public PlayerInfoBar menuTopBar;

	// Use this for initialization
	void Start () {
		// this is the only screen using this top bar so we can safely assume this will
		// clean itself up, so...
		if (menuTopBar != null)
		{
			menuTopBar.Controller.BringInImmediate();
			menuTopBar.ShowMoneyPanel(true);
			menuTopBar.HideMenuBackButton(true);
		}
		// Runs even when no top bar is set.
		GameSettings.Instance.OnSceneLoadComplete();
	}

	void ContinuePressed() {
		GameApp.Instance.Reboot(true);
	}

	// Update is called once per frame
	void Update () {
		// Back does the same as Continue, so the only way off this screen is a reboot.
		if (GameApp.IsBackKeyPressed(null))
		{
			ContinuePressed();
		}
	}
}
