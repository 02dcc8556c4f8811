/*
 * Option popup that edits the notification toggles and nickname kept on the AndroidMagnetWrapper
 * singleton. OnEnable copies the current values into the labels and input. The toggle handlers
 * flip a flag and relabel it. OnDisable calls SaveSettings, so edits are saved when the popup
 * closes. Cancel and the Escape key dismiss it through the ControlStateController on the same
 * object.
 */
using UnityEngine;

[AddComponentMenu("")]
public class MagnetOptionsPopup : MonoBehaviour 
{
	public UILabel statsNotifyStateLabel;
	public UILabel autoStatsNotifyStateLabel;
	public UIInput nicknameInput;
	public UIImageButton statsNotifyButton;
	public UIImageButton autoStatsNotifyButton;
	
	ControlStateController control;
	
	private void Awake()
	{
		control = GetComponent<ControlStateController>();
	}
	
	private void OnEnable()
	{
		if(statsNotifyStateLabel != null)
		{
			statsNotifyStateLabel.text = OnOffToggleText( SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.enableStatsNotifications );
		}
		
		if(autoStatsNotifyStateLabel != null)
		{
			autoStatsNotifyStateLabel.text = OnOffToggleText( SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.enableAutoMatchNotifications );
		}		
		
		nicknameInput.label.text = SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.nickname;
	}
	
	private void OnDisable()
	{
		SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.SaveSettings();
	}
	
	public void Init()
	{

	}
	
	private void Cancel(object notUsed)
	{
		control.Dismiss();
	}

	private string OnOffToggleText(bool state)
	{
		// Maps a flag to the localized "Options_On" or "Options_Off" string.
		return state ? Localization.instance.Get("Options_On") : Localization.instance.Get("Options_Off");
	}

	private void ToggleStatsNotifyPressed(object unused)
	{
		bool state = !SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.enableStatsNotifications;
		SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.enableStatsNotifications = state;
		if(statsNotifyStateLabel != null)
		{
			statsNotifyStateLabel.text = OnOffToggleText(state);
		}
	}

	private void ToggleAutoStatsNotifyPressed(object unused)
	{
		bool state = !SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.enableAutoMatchNotifications;
		SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.enableAutoMatchNotifications = state;
		if(autoStatsNotifyStateLabel != null)
		{
			autoStatsNotifyStateLabel.text = OnOffToggleText(state);
		}
	}
	
	private void OnSubmitNickname()
	{
		string newNickname = nicknameInput.text;
		// A null or empty nickname is rejected, and the input is reset to the stored nickname.
		if(newNickname != null && newNickname.Length > 0)
		{
			SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.nickname = newNickname;
		}
		else
		{
			nicknameInput.text = SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.nickname;
		}	
	}
	
	public void Update()
	{
		// Escape is checked on key release every frame.
		if(Input.GetKeyUp(KeyCode.Escape))
		{
			control.Dismiss();
		}
	}
}
