/*
 * Shows an auto-match status popup whose label is refreshed every frame from the auto-match
 * object's status string while that object exists. The player can cancel it with a button or the
 * back key. Init stores the message, the cancel callback and its user data, then hides the control
 * at once. CancelPressed runs the callback, dismisses with animation and clears the static
 * Instance, while Dismiss hides without running the callback. Awake publishes the newest instance
 * through Instance.
 */
using UnityEngine;

[AddComponentMenu("Scripts/UI/AutoMatchStatusPopUp")]
public class AutoMatchStatusPopUp : MonoBehaviour 
{
	//-----------------------------------------------------------------------------
	public delegate void OnCancelPressed(System.Object userData);

    public static AutoMatchStatusPopUp Instance = null;

	//-----------------------------------------------------------------------------
	public UILabel messageLabel;

	//-----------------------------------------------------------------------------
	protected ControlStateController	control		= null;
	protected event OnCancelPressed cancelPressed	= null;
	protected System.Object data					= null;

	//-----------------------------------------------------------------------------
	protected bool fired = false;

	//-----------------------------------------------------------------------------
	public string MessageLabel
	{
		get { return messageLabel.text; }
		set { messageLabel.text = value; }
	}

	//-----------------------------------------------------------------------------
	private void Awake()
	{
		control = GetComponent<ControlStateController>();
		Instance = this;
	}

	//-----------------------------------------------------------------------------
	public void Init(string message, OnCancelPressed cancelEvent, System.Object userData)
	{
		messageLabel.text = message;
		AssignPressDelegates(cancelEvent, userData);
		
		control.DismissImmediate();
	}
	
	//---------------------------------------------------------------------
	protected void AssignPressDelegates(OnCancelPressed cancelEvent, System.Object userData)
	{
		cancelPressed = cancelEvent;
		data = userData;
	}
	
	//-----------------------------------------------------------------------------
	public virtual void CancelPressed()
	{
		// fired is set by the first call and never cleared, so the cancel callback runs at most
		// once for the life of this component, even across later Init calls.
		if (fired)
		{
			return;
		}
		fired = true;
		
		if(cancelPressed != null)
			cancelPressed(data);
		
		control.Dismiss();

        Instance = null;
	}

    //-----------------------------------------------------------------------------
    public void Dismiss()
    {
        if (!control.Dismissed())
        {
            control.DismissImmediate();
        }

        Instance = null;
    }

    //-----------------------------------------------------------------------------
    public void Update()
    {
        // Once an auto-match object exists, this replaces whatever message Init set.
        if (Gamespy_AutoMatch.Instance != null)
        {
            messageLabel.text = Gamespy_AutoMatch.Instance.GetStatusString();
        }

        if (GameApp.IsBackKeyPressed(control))
        {
            CancelPressed();
        }
    }
}
