using UnityEngine;

/// <summary>
/// An on-screen stick, worked by NGUI's OnPress and OnDrag: the drag from where the touch came
/// down, against radius, is the stick's vector, up to length 1.
/// </summary>
[AddComponentMenu("Scripts/Input/NGStickInputControl")]
public class NGStickInputControl : MonoBehaviour
{
	public event StickInput.OnStateChange StateChangeEvent;

	/// <summary>
	/// The event this stick raises; it also sets its slot in StickInput.sticks.
	/// </summary>
	public StickInput.InputEvent inputEvent;
	/// <summary>
	/// Screen pixels of drag that give a full vector.
	/// </summary>
	public float radius = 64.0f;
	public UISprite backgroundSprite;
	/// <summary>
	/// The thumb, moved by the drag and centred again on release.
	/// </summary>
	public UISprite foregroundSprite;

	private StickInput owner;
	private bool activeInput;
	private Vector2 dragOffset;
	private Vector2 vector;
	private Vector3 foregroundRest;
	private bool initialized;

	public StickInput Owner
	{
		get { return owner; }
		set { owner = value; }
	}

	public Vector2 Vector
	{
		get { return vector; }
	}

	/// <summary>
	/// True while a touch holds the stick.
	/// </summary>
	public bool ActiveInput
	{
		get { return activeInput; }
	}

	/// <summary>
	/// Safe to call again; the thumb's resting place is taken the first time only.
	/// </summary>
	public void Init()
	{
		if (!initialized)
		{
			initialized = true;
			if (foregroundSprite != null)
			{
				foregroundRest = foregroundSprite.transform.localPosition;
			}
		}
	}

	/// <summary>
	/// Lets go of the stick without raising an event.
	/// </summary>
	public void Reset()
	{
		activeInput = false;
		dragOffset = Vector2.zero;
		vector = Vector2.zero;
		if (foregroundSprite != null)
		{
			foregroundSprite.transform.localPosition = foregroundRest;
		}
	}

	void OnPress(bool isPressed)
	{
		if (isPressed == activeInput)
		{
			return;
		}

		Reset();
		activeInput = isPressed;

		if (StateChangeEvent != null)
		{
			StateChangeEvent(inputEvent, isPressed, owner);
		}
	}

	void OnDrag(Vector2 delta)
	{
		if (!activeInput)
		{
			return;
		}

		dragOffset += delta;
		// Example: with a radius of 64, a drag of 32 to the right gives (0.5, 0); any drag past
		// the radius gives length 1.
		vector = dragOffset * (1.0f / radius);
		if (vector.magnitude > 1.0f)
		{
			vector = vector * (1.0f / vector.magnitude);
		}

		if (foregroundSprite != null)
		{
			foregroundSprite.transform.localPosition = foregroundRest + new Vector3(vector.x, vector.y, 0.0f) * radius;
		}
	}

	void OnDisable()
	{
		Reset();
	}
}
