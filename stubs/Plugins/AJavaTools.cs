// Stand-in for the maker's Java tools plug-in (AJavaTools) of the Android player: the build's
// properties are settings (GAME_BUILD_TYPE: google, amazon or tstore, google by default;
// GAME_BUILD_TAG, the build type by default; GAME_IAP_ORDERING; GAME_PACKAGE_NAME); native alerts
// and the progress spinner are logged, with no one to answer them; the exit prompt stays open until
// the player answers it (AnswerExitPrompt), yes quitting the app; the device's locale comes from
// this machine. The game names it as a class (AJavaTools.Init) and, in two files,
// imports it (`using static AJavaTools;`).
using System.Globalization;
using UnityEngine;

public static class AJavaTools
{
	/// <summary>Native replies would go to this object; none come here.</summary>
	public static void Init(GameObject receiver)
	{
		Debug.Log("AJavaTools: " + Properties.GetBuildType() + " build of " + GameInfo.GetPackageName());
	}

	public static class Properties
	{
		/// <summary>The store the build is for, in lower case.</summary>
		public static string GetBuildType()
		{
			return PluginSettings.Text("GAME_BUILD_TYPE", "google").Trim().ToLowerInvariant();
		}

		public static string GetBuildTag()
		{
			return PluginSettings.Text("GAME_BUILD_TAG", GetBuildType());
		}

		public static bool IsBuildGoogle() { return GetBuildType() == "google"; }
		public static bool IsBuildAmazon() { return GetBuildType() == "amazon"; }
		public static bool IsBuildTStore() { return GetBuildType() == "tstore"; }

		/// <summary>
		/// The bank's order of tiles, 's' for a subscription and 'i' for a currency pack. By default
		/// the six subscription plans, then the six hard and six soft packs that the game's item
		/// manager maps.
		/// </summary>
		public static string GetIAPOrdering()
		{
			return PluginSettings.Text("GAME_IAP_ORDERING", "ssssssiiiiiiiiiiii");
		}

		/// <summary>The Tapjoy pay-per-action id for a subscription; this build has none.</summary>
		public static string GetTapjoyPPASubscription()
		{
			return string.Empty;
		}
	}

	public static class UI
	{
		public static void ShowAlert(string title, string message, string button)
		{
			Debug.Log("AJavaTools alert: " + title + " | " + message + " [" + button + "]");
		}

		/// <summary>The reply, a button id, would be sent to callbackMethod on the named object; no one presses here.</summary>
		public static void ShowAlert(string objectName, string callbackMethod, string title, string message, string positiveButton, string negativeButton, string neutralButton)
		{
			Debug.Log("AJavaTools alert for " + objectName + "." + callbackMethod + ": " + title + " | " + message
				+ " [" + positiveButton + "] [" + negativeButton + "] [" + neutralButton + "]");
		}

		/// <summary>The app's own text for the key; there are no Android resources here, so the key itself.</summary>
		public static string GetString(string key)
		{
			return key;
		}

		public static void ShowExitPrompt()
		{
			ShowExitPrompt(string.Empty, string.Empty);
		}

		/// <summary>True while the exit prompt waits for the player's answer.</summary>
		public static bool ExitPromptOpen { get; private set; }

		public static void ShowExitPrompt(string title, string message)
		{
			Debug.Log("AJavaTools exit prompt: " + title + " | " + message);
			ExitPromptOpen = true;
		}

		/// <summary>A new start of the player: no exit prompt is open.</summary>
		internal static void ResetState()
		{
			ExitPromptOpen = false;
		}

		/// <summary>For the host or a test: the player's answer to the exit prompt; yes quits the app, as the device does.</summary>
		public static void AnswerExitPrompt(bool yes)
		{
			ExitPromptOpen = false;
			if (yes)
				Application.Quit();
		}

		public static void StartIndeterminateProgress(int style)
		{
			Debug.Log("AJavaTools progress shown (" + style + ")");
		}

		public static void StopIndeterminateProgress()
		{
			Debug.Log("AJavaTools progress hidden");
		}
	}

	public static class GameInfo
	{
		/// <summary>The app's package name: the key the game gives the online library and its store ids begin with.</summary>
		public static string GetPackageName()
		{
			return PluginSettings.Text("GAME_PACKAGE_NAME", "com.zenmetor.gb2");
		}
	}

	public static class DeviceInfo
	{
		/// <summary>This machine's locale as language and region in lower case, e.g. "zhtw" for zh-TW.</summary>
		public static string GetDeviceLocale()
		{
			return CultureInfo.CurrentCulture.Name.Replace("-", string.Empty).ToLowerInvariant();
		}
	}

	public static class Internet
	{
		/// <summary>The game's page in the store app.</summary>
		public static string GetGameURL()
		{
			return "market://details?id=" + GameInfo.GetPackageName();
		}
	}

	public static class Util
	{
		/// <summary>There is no signed package on this machine to check the signature of.</summary>
		public static void VerifySignature()
		{
			Debug.Log("AJavaTools: no signed package here; signature not verified");
		}

		public static void LogEventOBB()
		{
			Debug.Log("AJavaTools: event OBB");
		}

		public static void LogEventDataRestored()
		{
			Debug.Log("AJavaTools: event data restored");
		}
	}
}
