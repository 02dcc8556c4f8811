using UnityEngine;

/// <summary>
/// This script will display a message in the HUD.
/// </summary>
[AddComponentMenu("Scripts/HUD/DisplayHUDMessage")]
public class DisplayHUDMessage : MonoBehaviour 
{
	//Can either specify a direct HUD message or a localized text key
	public string localizedTextKey;
	public string messageText;
	
	//Set it to use the custom time set in the inspector instead of a predefined
	//message time specificed in the HUDController.
	public bool useCustomTime = false;
	public float customTime = 5.0f;
	
	void OnEnable () 
	{
		// The localized key wins over messageText when both are set; if both are empty nothing
		// shows. Neither string may be null.
		if(localizedTextKey.Length > 0)
		{
			// Runs on every enable, so re-enabling the object shows the message again.
			if(useCustomTime)
				SingletonMonoBehavior<HUDController>.Instance.DisplayMessage(Localization.instance.Get(localizedTextKey), customTime);	
			else
				SingletonMonoBehavior<HUDController>.Instance.DisplayMessage(Localization.instance.Get(localizedTextKey));
		}
		else if(messageText.Length > 0)
		{
			if(useCustomTime)
				SingletonMonoBehavior<HUDController>.Instance.DisplayMessage(messageText, customTime);
			else
				SingletonMonoBehavior<HUDController>.Instance.DisplayMessage(messageText);
		}	
	}
}
