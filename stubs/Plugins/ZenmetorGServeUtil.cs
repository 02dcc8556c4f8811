// Stand-in for the maker's Java utility com.zenmetor.android.ZenmetorGServeUtil of the Android
// player, which the game reaches through AndroidJavaClass (stubs/UnityEngine/Systems/Android.cs):
// getDeviceID answers this device's id, made once and kept in the device's data folder
// (device_id.txt), so that each device keeps its own; ShowInputDialog opens the native text dialog,
// which keeps the object and method it was given and answers by sending the text typed into it
// (Type) to that object's method, as the Java side does through UnitySendMessage.
using System;
using System.IO;
using UnityEngine;

[JavaClass("com.zenmetor.android.ZenmetorGServeUtil")]
public static class ZenmetorGServeUtil
{
	/// <summary>The native text dialog as the game opened it.</summary>
	public sealed class InputDialog
	{
		public string ObjectName, MethodName, Text, DefaultText, Button;
	}

	/// <summary>The dialog waiting for the player's text, or null while none is open.</summary>
	public static InputDialog Dialog { get; private set; }

	/// <summary>Android's id of this device: 16 hex digits, made at the first call and kept in the device's data folder.</summary>
	public static string getDeviceID()
	{
		string file = Path.Combine(Application.persistentDataPath, "device_id.txt");
		string id = File.Exists(file) ? File.ReadAllText(file).Trim() : null;
		if (string.IsNullOrEmpty(id))
		{
			id = Guid.NewGuid().ToString("N").Substring(0, 16);
			File.WriteAllText(file, id + "\n");
		}
		return id;
	}

	/// <summary>Opens the text dialog: its title text, the text it starts with, and its button's label.</summary>
	public static void ShowInputDialog(string objectName, string methodName, string text, string defaultText, string button)
	{
		Dialog = new InputDialog { ObjectName = objectName, MethodName = methodName, Text = text, DefaultText = defaultText, Button = button };
		Debug.Log("ZenmetorGServeUtil: input dialog \"" + text + "\" [" + defaultText + "]");
	}

	/// <summary>
	/// The player types the text and presses the dialog's button: the dialog closes and the text goes
	/// to the method of the object it was opened for. False when no dialog is open.
	/// </summary>
	public static bool Type(string text)
	{
		InputDialog dialog = Dialog;
		if (dialog == null)
			return false;
		Dialog = null;
		GameObject target = GameObject.Find(dialog.ObjectName);
		if (target != null)
			target.SendMessage(dialog.MethodName, text, SendMessageOptions.DontRequireReceiver);
		return true;
	}

	/// <summary>A new start of the player: no dialog is open.</summary>
	internal static void ResetState()
	{
		Dialog = null;
	}
}
