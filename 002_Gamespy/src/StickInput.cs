/*
 * Gathers the on-screen sticks and the primary and secondary buttons under one component. Awake
 * initialises each control and makes this component its owner. A listener passed to
 * AddInputEventListener is subscribed to every control's StateChangeEvent, so one handler receives
 * every state change. Stick values are read by indexing the sticks array with the Movement and
 * Shooting enum values, and read as zero or false while this object is inactive. Update counts
 * down exclusive time only for primary buttons whose objects are inactive.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Input/StickInput")]
public class StickInput : MonoBehaviour {
	
	// Implement when other types of inputs occur
	public enum InputEvent
	{
		Movement,
		Shooting,
		WeaponSwap,
		
		ShootButton0,
		ShootButton1,
		ShootButton2,
		ShootButton3,
		
		EventCount,
	}
	public delegate void OnStateChange(InputEvent eventType, bool isPressed, StickInput input);
	
	public NGButtonInputControl[] buttonsPrimary;
	public NGButtonInputControl[] buttonsSecondary;
	/// <summary>
	/// Indexed by InputEvent: slot 0 is the movement stick and slot 1 the shooting stick, so the
	/// array needs at least these two entries.
	/// </summary>
	public NGStickInputControl[] sticks = new NGStickInputControl[2];
	
	// these inputs are only allowed when the stick object is active!
	public Vector2 MovementVector
	{
		get
		{
			// While the object is inactive this returns zero whatever vector the stick control
			// still holds.
			return gameObject.active ? sticks[(int)InputEvent.Movement].Vector : Vector2.zero;
		}
	}
	public Vector2 ShootVector
	{
		get
		{
			return gameObject.active ? sticks[(int)InputEvent.Shooting].Vector : Vector2.zero;
		}
	}
	
	// only allowed when the stick object is active!
	public bool MovementActive
	{
		get
		{
			return gameObject.active ? sticks[(int)InputEvent.Movement].ActiveInput : false;
		}
	}
		
	// only allowed when the stick object is active!
	public bool ShootActive
	{
		get
		{
			return gameObject.active ? sticks[(int)InputEvent.Shooting].ActiveInput : false;
		}
	}
	
	private void Awake()
	{
		// Every entry of all three arrays must be assigned, since each one is dereferenced here
		// without a null check.
		foreach (NGStickInputControl it in sticks)
		{
			it.Init();
			it.Owner = this;
		}
		
		foreach (NGButtonInputControl it in buttonsPrimary)
		{
			it.Init();
			it.Owner = this;
		}
		
		foreach (NGButtonInputControl it in buttonsSecondary)
		{
			it.Init();
			it.Owner = this;
		}
	}
	
	public void Reset()
	{
		// Each control gets Init again before its Reset; Owner is not touched, so the owner set in
		// Awake remains.
		foreach (NGStickInputControl it in sticks)
		{
			it.Init();
			it.Reset();
		}
		
		foreach (NGButtonInputControl it in buttonsPrimary)
		{
			it.Init();
			it.Reset();
		}
		
		foreach (NGButtonInputControl it in buttonsSecondary)
		{
			it.Init();
			it.Reset();
		}
	}
	
	public void ResetShoot()
	{
		// Only the shooting stick is cleared; the movement stick and all buttons keep their state.
		sticks[(int)InputEvent.Shooting].Init();
		sticks[(int)InputEvent.Shooting].Reset();
	}

	public void ResetMovement()
	{
		sticks[(int)InputEvent.Movement].Init();
		sticks[(int)InputEvent.Movement].Reset();
	}

	// Add/remove input listeners
	public void AddInputEventListener(OnStateChange listener)
	{
		// The same delegate is added to every control, so adding it twice makes it fire twice per
		// change until it is removed twice.
		foreach (NGStickInputControl it in sticks)
		{
			it.StateChangeEvent += listener;
		}
		
		foreach (NGButtonInputControl it in buttonsPrimary)
		{
			it.StateChangeEvent += listener;
		}
		
		foreach (NGButtonInputControl it in buttonsSecondary)
		{
			it.StateChangeEvent += listener;
		}
	}
	
	public void RemoveInputEventListener(OnStateChange listener)
	{
		foreach (NGStickInputControl it in sticks)
		{
			it.StateChangeEvent -= listener;
		}
		
		foreach (NGButtonInputControl it in buttonsPrimary)
		{
			it.StateChangeEvent -= listener;
		}
		
		foreach (NGButtonInputControl it in buttonsSecondary)
		{
			it.StateChangeEvent -= listener;
		}
	}
	
	//i.e. weaponswap button	
	public bool IsPrimaryButtonActive(int index)
	{
		// A null array, a negative index or an index past the end gives false instead of throwing.
		return (buttonsPrimary != null && index > -1 && index < buttonsPrimary.Length) ? buttonsPrimary[index].ActiveInput : false;
	}
	public void SetPrimaryButtonActive(int index, bool activeState)
	{
		if (buttonsPrimary != null && index > -1 && index < buttonsPrimary.Length)
		{
			// Shows or hides the whole button object together with its children.
			buttonsPrimary[index].gameObject.SetActiveRecursively(activeState);
		}
	}
	
	//i.e. weaponswap button	
	public bool IsSecondaryButtonActive(int index)
	{
		return (buttonsSecondary != null && index > -1 && index < buttonsSecondary.Length) ? buttonsSecondary[index].ActiveInput : false;
	}
	public void SetSecondaryButtonActive(int index, bool activeState)
	{
		if (buttonsSecondary != null && index > -1 && index < buttonsSecondary.Length)
		{
			buttonsSecondary[index].gameObject.SetActiveRecursively(activeState);
		}
	}
	
	public void SetPrimaryButtonCoolDown(int index, float coolDown)
	{
		if (index > -1 && index < buttonsPrimary.Length)
		{
			buttonsPrimary[index].CoolDownTime = coolDown;
		}
	}
	
	public void SetPrimaryButtonCoolDown(int index, float coolDown, float totalCoolDown)
	{
		if (index > -1 && index < buttonsPrimary.Length)
		{
			buttonsPrimary[index].CoolDownTime = coolDown;
			buttonsPrimary[index].CoolDownTotal = totalCoolDown;
		}
	}
	
	public void SetPrimaryButtonCoolDown(float coolDown, float totalCoolDown)
	{
		// Applies the same remaining and total cooldown to every primary button.
		foreach (NGButtonInputControl it in buttonsPrimary)
		{
			it.CoolDownTime = coolDown;
			it.CoolDownTotal = totalCoolDown;
		}
	}
	
	public void SetButtonExclusive(float exclusiveTime)
	{
		foreach (NGButtonInputControl it in buttonsPrimary)
		{
			// Remaining and total exclusive time are set equal, so the countdown in Update starts
			// from full.
			it.ExclusiveTime = exclusiveTime;
			it.ExclusiveTotal = exclusiveTime;
		}
	}
	
	public void ResetFlash()
	{
		foreach (NGButtonInputControl it in buttonsPrimary)
		{
			it.ResetFlash();
		}
	}
	
	public void SetShootColor(Color newColor)
	{
		if (sticks[(int)InputEvent.Shooting] != null)
		{
			// Either sprite may be absent; only the ones present are recoloured.
			if (sticks[(int)InputEvent.Shooting].backgroundSprite != null)
			{
				sticks[(int)InputEvent.Shooting].backgroundSprite.color = newColor;
			}
			if (sticks[(int)InputEvent.Shooting].foregroundSprite != null)
			{
				sticks[(int)InputEvent.Shooting].foregroundSprite.color = newColor;
			}
		}
	}
	
	private void Update()
	{
		foreach (NGButtonInputControl it in buttonsPrimary)
		{
			// Buttons whose object is active keep their exclusive time unchanged.
			if (!it.gameObject.active)
			{
				float exclusiveTime = it.ExclusiveTime;
				if (exclusiveTime > 0f)
				{
					exclusiveTime -= Time.deltaTime;
					// Example: 0.3 left with a 0.5 second frame gives -0.2, which is clamped to 0.
					if (exclusiveTime <= 0f)
					{
						exclusiveTime = 0f;
					}
					
					it.ExclusiveTime = exclusiveTime;
				}
			}
		}
	}
}
