// Stand-in for the maker's native utilities plug-in (NativeUtils): network availability is a
// setting (GAME_NETWORK_AVAILABLE, available by default, since every service the game reaches has
// a stand-in in this process); memory figures are this process's; the clipboard copy is logged.
using System.Diagnostics;

public static class NativeUtils
{
	public static bool IsNetworkAvailable()
	{
		return PluginSettings.Flag("GAME_NETWORK_AVAILABLE", true);
	}

	public static void CopyToClipboard(string text)
	{
		UnityEngine.Debug.Log("NativeUtils: copied to clipboard: " + text);
	}

	/// <summary>The process's resident memory in bytes.</summary>
	public static long GetCurrentMemoryBytes()
	{
		using (Process process = Process.GetCurrentProcess())
			return process.WorkingSet64;
	}

	/// <summary>The most resident memory the process has had, in bytes.</summary>
	public static long GetPeakMemoryBytes()
	{
		using (Process process = Process.GetCurrentProcess())
			return process.PeakWorkingSet64;
	}
}
