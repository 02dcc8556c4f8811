using UnityEngine;

/// <summary>
/// Like UIButtonMessage, but a click sends functionName to target (or to this object when target
/// is null) with userParam as the argument instead of the button, so one handler can serve many
/// buttons, each with its own item id or slot index.
/// </summary>
[AddComponentMenu("Scripts/UI/Button Message With Param")]
public class UIButtonMessageWithParam : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	public object userParam;

	void OnClick()
	{
		if (!enabled || string.IsNullOrEmpty(functionName))
			return;
		if (target == null)
			target = gameObject;
		target.SendMessage(functionName, userParam, SendMessageOptions.DontRequireReceiver);
	}
}
