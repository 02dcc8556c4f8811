// A finger on the mission HUD's sticks: a press STICK:X,Y[:SECONDS] (STICK is move or shoot) puts
// a finger down on that stick of the HUD's normal controls, drags it in the direction (X,Y), as
// far as the stick's radius times the direction's length, and lifts it after SECONDS (1 by
// default, counted in frames of the clock, paused or not), as NGUI hands a touch to the stick
// (OnPress, OnDrag).
using System;
using System.Globalization;
using UnityEngine;

public class Finger : MonoBehaviour
{
	static Finger held;

	NGStickInputControl stick;
	Vector2 direction;
	float left;

	/// <summary>True while a finger holds a stick.</summary>
	public static bool Holding
	{
		get { return held != null; }
	}

	public static bool IsStickPress(string press)
	{
		return press.StartsWith("move:", StringComparison.Ordinal) || press.StartsWith("shoot:", StringComparison.Ordinal);
	}

	/// <summary>Puts the finger down, if the HUD shows its normal controls.</summary>
	public static bool Hold(string press)
	{
		string[] parts = press.Split(':');
		string[] xy = parts[1].Split(',');
		float x, y, seconds = 1f;
		if (parts.Length > 3 || xy.Length != 2 || !Number(xy[0], out x) || !Number(xy[1], out y) || (parts.Length > 2 && !Number(parts[2], out seconds)))
			return false;
		Vector2 direction = new Vector2(x, y);
		HUDController hud = HUDController.Instance;
		StickInput controls = hud != null ? hud.NormalControls : null;
		if (controls == null || !controls.gameObject.activeInHierarchy || held != null)
			return false;
		NGStickInputControl stick = controls.sticks[(int)(parts[0] == "move" ? StickInput.InputEvent.Movement : StickInput.InputEvent.Shooting)];
		Finger finger = new GameObject("Finger").AddComponent<Finger>();
		finger.stick = stick;
		finger.direction = direction;
		finger.left = seconds;
		held = finger;
		finger.Touch();
		return true;
	}

	static bool Number(string text, out float value)
	{
		return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	void Update()
	{
		left -= Time.unscaledDeltaTime;
		if (left <= 0f || stick == null || !stick.gameObject.activeInHierarchy)
			Lift();
		else if (!stick.ActiveInput)
			Touch();
	}

	/// <summary>
	/// The finger comes down and drags; again, as the player's finger would, if the game let go
	/// of the stick under it (as a controller that reads the stick does when the state machine
	/// turns it on at the player's spawn).
	/// </summary>
	void Touch()
	{
		stick.SendMessage("OnPress", true);
		stick.SendMessage("OnDrag", direction * stick.radius);
	}

	void OnDestroy()
	{
		if (held == this)
			held = null;
	}

	void Lift()
	{
		if (stick != null)
			stick.SendMessage("OnPress", false);
		held = null;
		Destroy(gameObject);
	}
}
