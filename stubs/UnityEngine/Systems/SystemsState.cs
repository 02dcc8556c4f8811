// Stand-in for a fresh start of the player, for the device and network stand-ins in this folder.
namespace UnityEngine
{
	internal static class SystemsState
	{
		// Closes any server or connection, forgets queued presses and keys, restores the default screen, device and quality, and closes a Java stand-in's dialog and the exit prompt.
		internal static void Reset()
		{
			Network.ResetState();
			GUI.ResetState();
			Input.ResetState();
			Screen.ResetState();
			SystemInfo.ResetState();
			QualitySettings.ResetState();
			ZenmetorGServeUtil.ResetState();
			AJavaTools.UI.ResetState();
		}
	}
}
