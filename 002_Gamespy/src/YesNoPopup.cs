using UnityEngine;

/// <summary>
/// This class handles a simple Yes/No popup that can be used for any yes or no question
/// </summary>
[AddComponentMenu("Scripts/UI/YesNoPopup")]
public class YesNoPopup : MonoBehaviour 
{
	//-----------------------------------------------------------------
	// Public Delegates
	//-----------------------------------------------------------------
	
	/// <summary>
	/// Handler for popup pressed events
	/// </summary>
	public delegate void OnYesPressed(object userData);
	public delegate void OnNoPressed(object userData);
	
	//-----------------------------------------------------------------
	// Public Events
	//-----------------------------------------------------------------
	/// <summary>
	/// event for the yes pressed
	/// </summary>
	public event OnYesPressed yesPressed = null;

	/// <summary>
	/// event for no pressed; also called when back button is pressed
	/// </summary>
	public event OnNoPressed noPressed = null;
	
	//-----------------------------------------------------------------
	// Public Members
	//-----------------------------------------------------------------
	
	/// <summary>
	/// returns the current messageLabel
	/// </summary>
	public string MessageLabel
	{
		get
		{
			return messageLabel.text;
		}
		set
		{
			messageLabel.text = value;
		}
	}
	
	/// <summary>
	/// reference to the message label
	/// </summary>
	public UILabel messageLabel;

	/// <summary>
	/// reference to colliders for disabling
	/// </summary>
	public Collider[] buttonColliders;

	//-----------------------------------------------------------------
	// Private Members
	//-----------------------------------------------------------------
	
	/// <summary>
	/// store a reference to the control state controller
	/// </summary>
	protected ControlStateController control;

	/// <summary>
	/// Passed back unchanged to whichever handler fires.
	/// </summary>
	protected object data;
	
	/// <summary>
	/// only allow to fire event once
	/// </summary>
	protected bool fired;
	
	//-----------------------------------------------------------------
	// MonoBehavior Functions
	//-----------------------------------------------------------------
	
	void Awake()
	{
		control = GetComponent<ControlStateController>();
	}

	//-----------------------------------------------------------------
	// Public Functions
	//-----------------------------------------------------------------
	
	/// <summary>
	/// set up for a new notification popup, also make sure the colliders are set back to active
	/// </summary>
	public void Init(string message, OnYesPressed yesEvent, OnNoPressed noEvent, object userData)
	{
		messageLabel.text = message;
		AssignPressDelegates(yesEvent, noEvent, userData);
		control.DismissImmediate();
		fired = false;
		EnableColliders(true);	
	}

	public void SetYesLabel(string text)
	{
		// Turns off localization on the label first so the localizer does not overwrite the custom
		// text.
		Transform transform = base.transform.Find("Main/YesButton/Label");
		if (transform != null)
		{
			UILocalize localize = transform.gameObject.GetComponent<UILocalize>();
			if (localize != null)
			{
				localize.enabled = false;
			}
			UILabel label = transform.gameObject.GetComponent<UILabel>();
			if (label != null)
			{
				label.text = text;
			}
		}
	}

	public void SetNoLabel(string text)
	{
		Transform transform = base.transform.Find("Main/NoButton/Label");
		if (transform != null)
		{
			UILocalize localize = transform.gameObject.GetComponent<UILocalize>();
			if (localize != null)
			{
				localize.enabled = false;
			}
			UILabel label = transform.gameObject.GetComponent<UILabel>();
			if (label != null)
			{
				label.text = text;
			}
		}
	}

	/// <summary>
	/// this fires the event back from an outside object
	/// </summary>
	/// <param name="yes">clicked yes, else no</param>
	public void DismissYesNoPopup(bool yes)
	{
		if (yes)
		{
			YesPressed();
		}
		else
		{
			NoPressed();
		}
	}
	
	//-----------------------------------------------------------------
	// Protected / Private Functions
	//-----------------------------------------------------------------
	
	/// <summary>
	/// assigns the delegates so the handler knows what to deal with yes and no events
	/// </summary>
	protected void AssignPressDelegates(OnYesPressed yesEvent, OnNoPressed noEvent, object userData)
	{
		// Replaces any earlier handlers instead of adding to them, so each Init drives one answer.
		yesPressed = yesEvent;
		noPressed = noEvent;
		data = userData;
	}

	/// <summary>
	/// Yes button was pressed - dismiss the popup and invoke the event handler
	/// </summary>
	protected virtual void YesPressed()
	{
		// Blocks a double answer, for example a tap and the back key in the same frame. Init
		// resets this flag, so each Init answers only once.
		if(fired)
		{
			return;
		}
		fired = true;
		EnableColliders(false);
		// notify the interested parties
		if (yesPressed != null)
		{
			// Handlers are cleared after the dismiss, so a handler may safely call back into this
			// popup.
			yesPressed(data);
		}

		// dismiss the popup
		control.Dismiss();
		yesPressed = null;
		noPressed = null;
	}

	/// <summary>
	/// No button was pressed - dismiss the popup and invoke the event handler
	/// </summary>
	protected virtual void NoPressed()
	{
		if(fired)
		{
			return;
		}
		fired = true;
		EnableColliders(false);
		
		// notify the interested parties
		if (noPressed != null)
		{
			noPressed(data);
		}

		// dismiss the popup
		control.Dismiss();
		yesPressed = null;
		noPressed = null;
	}
	
	/// <summary>
	/// loop through colliders and enable/disable
	/// </summary>
	private void EnableColliders(bool enable)
	{
		for(int i = 0; i < buttonColliders.Length; i++)
		{
			buttonColliders[i].enabled = enable;
		}
	}
	
	public void Update()
	{
		// The back key counts as No, as long as this control is the one with focus.
		if(GameApp.IsBackKeyPressed(control))
		{
			NoPressed();
		}		
	}
}
