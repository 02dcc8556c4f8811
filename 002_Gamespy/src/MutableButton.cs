/*
 * Lets code tint a button as enabled or disabled, change the function its UIButtonMessage calls,
 * and set its label. SetEnabled changes only colours, not whether clicks are sent.
 */
using UnityEngine;

public class MutableButton : MonoBehaviour
{
	public UIButtonMessage buttonMessage;
	
	public UISlicedSprite buttonFill;
	public UILabel buttonLabel;
	
	// Colors
	private static Color enabledFillColor = Color.white;
	private static Color enabledLabelColor = Color.white;

	private static Color disableFillColor = new Color(0.25f, 0.25f, 0.25f, 1);
	private static Color disabledLabelColor = Color.grey;
	
	public void SetEnabled(bool enabled)
	{
		if(enabled == true)
		{
			buttonFill.color	= enabledFillColor;
			buttonLabel.color	= enabledLabelColor;
		}
		else
		{
			buttonFill.color	= disableFillColor;
			buttonLabel.color	= disabledLabelColor;
		}
	}
	
	// Set the function name of the UIButtonMessage.
	public void SetFunctionName(string functionName)
	{
		buttonMessage.functionName = functionName;
	}
	
	public void SetText(string text)
	{
		buttonLabel.text = text;
	}
}
