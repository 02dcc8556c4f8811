using UnityEngine;

/// <summary>
/// Raises OnClickEvent with userData when its button is clicked, for listeners that subscribe
/// from code instead of naming a function.
/// </summary>
[AddComponentMenu("Scripts/UI/Button Raise Event")]
public class UIButtonRaiseEvent : MonoBehaviour
{
	public delegate void ClickHandler(object userData);

	/// <summary>
	/// Passed to every listener.
	/// </summary>
	public object userData;

	public event ClickHandler OnClickEvent;

	void OnClick()
	{
		if (enabled && OnClickEvent != null)
			OnClickEvent(userData);
	}
}
