using UnityEngine;

[AddComponentMenu("Scripts/UI/YesNoPopup")]
public class CancelPopup : MonoBehaviour
{
	public delegate void OnCancelPressed(object userData);
	
	public UILabel messageLabel;
	
	protected ControlStateController control;
	protected object data;
	protected bool fired;
	
	#region MonoBehaviour

	private void Awake()
	{
		control = GetComponent<ControlStateController>();
	}
	#endregion MonoBehaviour

	#region Interface

	/// <summary>
	/// Initializes the popup with the specified message and event handlers
	/// </summary>
	/// <param name="message">
	/// The message to be displayed in this popup
	/// </param>
	/// <param name="cancelEvent">
	/// The class OnCancelPressed that is called when the cancel button is pressed
	/// </param>
	/// <param name="userData">
	/// The object that is sent as a parameter to the handles
	/// </param>
	public void Init(string message, OnCancelPressed cancelEvent, object userData)
	{
		messageLabel.text = message;
		fired = false;
		AssignPressDelegates(cancelEvent, userData);
		control.DismissImmediate();
	}
	
	protected void AssignPressDelegates(OnCancelPressed cancelEvent, object userData)
	{
		cancelPressed = cancelEvent;
		data = userData;
	}
	
	protected event OnCancelPressed cancelPressed;
	
	/// <summary>
	/// Public accessor to the message label text.
	/// </summary>
	public string MessageLabel
	{
		get { return messageLabel.text; }
		set { messageLabel.text = value; }
	}
	#endregion Interface
	
	#region Internal Methods
	/// <summary>
	/// The fired flag makes the callback run once even if the back key is pressed again during
	/// dismissal.
	/// </summary>
	protected virtual void CancelPressed()
	{
		if(fired) return;
		fired = true;
		if(cancelPressed != null)
		{
			cancelPressed(data);
		}
		control.Dismiss();
		// one shot send the message, then clear the reference so it doesn't get
		// called again
		cancelPressed = null;
	}
	#endregion Internal Methods
	
	/// <summary>
	/// Only dismisses when not already idle, and drops the callback so it cannot fire afterwards.
	/// </summary>
	public void Dismiss()
	{
		if(control.State != ControlStateController.ControlState.Inactive)
		{
			control.Dismiss();
		}
		cancelPressed = null;
	}
	
	public void Update()
	{
		if(GameApp.IsBackKeyPressed(control))
		{
			CancelPressed();
		}
	}
}
