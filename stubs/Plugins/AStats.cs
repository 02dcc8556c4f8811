// Stand-in for the maker's analytics plug-in (AStats, over Flurry, Kontagent and MobileAppTracking)
// and for the Flurry plug-in (CFlurry): each call is accepted and logged.
using UnityEngine;

public static class AStats
{
	public static void Init()
	{
		Debug.Log("AStats: init");
	}

	public static class Flurry
	{
		public static void LogEvent(string eventName, string value)
		{
			Debug.Log("Flurry: " + eventName + " " + value);
		}
	}

	public static class Kontagent
	{
		public static void RevenueTracking(int valueInCents)
		{
			Debug.Log("Kontagent: revenue " + valueInCents);
		}
	}

	public static class MobileAppTracking
	{
		public static void Init()
		{
			Debug.Log("AStats MobileAppTracking: init");
		}
	}
}

public static class CFlurry
{
	static bool debugLog;

	public static void SetDebugLogEnabled(bool enabled)
	{
		debugLog = enabled;
	}

	public static void StartSession(string apiKey)
	{
		Debug.Log("Flurry: session started" + (debugLog ? " with key " + apiKey : string.Empty));
	}

	public static void StopSession()
	{
		Debug.Log("Flurry: session stopped");
	}
}
