using UnityEngine;

/// <summary>
/// An on-screen button, worked by NGUI's OnPress. A press is refused while the button cools down
/// or while another button's exclusive time runs; the button flashes when its cool-down ends.
/// </summary>
[AddComponentMenu("Scripts/Input/NGButtonInputControl")]
public class NGButtonInputControl : MonoBehaviour
{
	public event StickInput.OnStateChange StateChangeEvent;

	public StickInput.InputEvent inputEvent;
	/// <summary>
	/// Filled in proportion to the cool-down left.
	/// </summary>
	public UISprite coolDownSprite;
	/// <summary>
	/// Shown for flashTime when the button is ready again.
	/// </summary>
	public UISprite flashSprite;
	public float flashTime = 0.5f;

	private StickInput owner;
	private bool activeInput;
	private float coolDownTime;
	private float coolDownTotal;
	private float exclusiveTime;
	private float exclusiveTotal;
	private float flashTimer;

	public StickInput Owner
	{
		get { return owner; }
		set { owner = value; }
	}

	/// <summary>
	/// True while a touch holds the button down.
	/// </summary>
	public bool ActiveInput
	{
		get { return activeInput; }
	}

	/// <summary>
	/// Seconds left before the button can be pressed again.
	/// </summary>
	public float CoolDownTime
	{
		get { return coolDownTime; }
		set { coolDownTime = Mathf.Max(0.0f, value); }
	}

	public float CoolDownTotal
	{
		get { return coolDownTotal; }
		set { coolDownTotal = value; }
	}

	/// <summary>
	/// Seconds left during which no press is taken, set on every button when one fires.
	/// </summary>
	public float ExclusiveTime
	{
		get { return exclusiveTime; }
		set { exclusiveTime = Mathf.Max(0.0f, value); }
	}

	public float ExclusiveTotal
	{
		get { return exclusiveTotal; }
		set { exclusiveTotal = value; }
	}

	public void Init()
	{
		UpdateSprites();
	}

	/// <summary>
	/// Releases the button without an event; cool-downs keep running, since they belong to the
	/// gun.
	/// </summary>
	public void Reset()
	{
		activeInput = false;
		ResetFlash();
	}

	public void ResetFlash()
	{
		flashTimer = 0.0f;
		UpdateSprites();
	}

	void Update()
	{
		if (exclusiveTime > 0.0f)
		{
			ExclusiveTime = exclusiveTime - Time.deltaTime;
		}

		if (coolDownTime > 0.0f)
		{
			CoolDownTime = coolDownTime - Time.deltaTime;
			if (coolDownTime == 0.0f)
			{
				flashTimer = flashTime;
			}
		}
		else if (flashTimer > 0.0f)
		{
			flashTimer -= Time.deltaTime;
		}

		UpdateSprites();
	}

	void OnPress(bool isPressed)
	{
		// A release is always passed on, so a held button is never left down.
		if (isPressed && (coolDownTime > 0.0f || exclusiveTime > 0.0f))
		{
			return;
		}
		if (isPressed == activeInput)
		{
			return;
		}

		activeInput = isPressed;
		if (StateChangeEvent != null)
		{
			StateChangeEvent(inputEvent, isPressed, owner);
		}
	}

	void OnDisable()
	{
		activeInput = false;
	}

	private void UpdateSprites()
	{
		if (coolDownSprite != null)
		{
			// Example: 1 s left of a 4 s cool-down leaves the sprite a quarter visible.
			coolDownSprite.alpha = coolDownTotal > 0.0f ? coolDownTime / coolDownTotal : 0.0f;
		}
		if (flashSprite != null)
		{
			flashSprite.enabled = flashTimer > 0.0f;
		}
	}
}
