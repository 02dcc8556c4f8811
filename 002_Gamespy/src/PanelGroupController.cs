/*
 * Shows or dismisses a set of state controllers together, based on two flags, HUD and group. The
 * group is visible only while both flags are true. Changes go through UpdateState, which calls
 * BringIn or Dismiss on every controller only when the visibility changes. HideSprites separately
 * hides or shows the sprites under all controllers.
 */
using UnityEngine;

[AddComponentMenu("Scripts/UI/PanelGroupController")]
public class PanelGroupController : MonoBehaviour
{	
	public ControlStateController[] controls;
	
	private bool enableHUD = true;
	private bool enableGroup = true;
	
	/// <summary>
	/// Starts true, matching both flags, so the first call that clears either flag dismisses the
	/// controllers.
	/// </summary>
	private bool visible = true;

	public void EnableHUD( bool skipAnim )
	{
		enableHUD = true;
		UpdateState( skipAnim );
	}
	
	public void DisableHUD( bool skipAnim )
	{
		enableHUD = false;
		UpdateState( skipAnim );
	}
	
	public void EnableGroup( bool skipAnim )
	{
		enableGroup = true;
		UpdateState( skipAnim );
	}
	
	public void DisableGroup( bool skipAnim )
	{
		enableGroup = false;
		UpdateState( skipAnim );
	}

	private void UpdateState( bool skipAnim )
	{
		// For example, calling EnableGroup while the HUD is disabled leaves the group hidden; it
		// only appears once EnableHUD is also called.
		bool shouldShowGroup = enableHUD && enableGroup;
		if ( visible != shouldShowGroup )
		{
			if ( shouldShowGroup )
			{
				DoEnableGroup( skipAnim );
			}
			else
			{
				DoDisableGroup( skipAnim );
			}
		}
	}
	
	private void DoEnableGroup( bool skipAnim )
	{
		// The guard repeats UpdateState's check, so a direct call cannot bring the controllers in
		// twice.
		if ( visible )
		{
			return;
		}

		visible = true;
		
		foreach ( ControlStateController control in controls )
		{
			control.BringIn();
		}
	}
	
	private void DoDisableGroup( bool skipAnim )
	{
		if ( !visible )
		{
			return;
		}

		visible = false;
		
		foreach ( ControlStateController control in controls )
		{
			control.Dismiss();
		}
	}
	
	public void HideSprites( bool hide )
	{
		// Sliced sprites have their whole game object deactivated, while other sprites only have
		// their component disabled. GetComponentsInChildren skips inactive objects by default, so
		// when unhiding, the sliced objects are reactivated first and the second pass can then
		// reach sprites beneath them.
		foreach ( ControlStateController control in controls )
		{
			UISlicedSprite[] slicedSprites = control.GetComponentsInChildren<UISlicedSprite>();
			foreach ( UISlicedSprite sprite in slicedSprites )
			{
				sprite.gameObject.active = !hide;
		   }
			
			UISprite[] sprites = control.GetComponentsInChildren<UISprite>();
			foreach ( UISprite sprite in sprites )
			{
				sprite.enabled = !hide;
			}
		}
	}
}
