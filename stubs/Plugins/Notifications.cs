// Stand-in for the maker's Android notification plug-in (ANotificationManager) and its local
// notification call (CLocalNotification): the on/off switch and the scheduled notifications are
// kept in memory; with no device notification bar, a notification is only logged.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ANotificationManager
{
	static bool enabled = true;
	internal static readonly List<string> scheduled = new List<string>();

	public static void Init(string senderId)
	{
		Debug.Log("ANotificationManager: ready, notifications " + (enabled ? "on" : "off"));
	}

	public static bool IsEnabled()
	{
		return enabled;
	}

	public static void SetEnabled(bool enable)
	{
		enabled = enable;
		Debug.Log("ANotificationManager: notifications " + (enabled ? "on" : "off"));
	}

	public static void ClearActiveNotifications()
	{
		Debug.Log("ANotificationManager: no notification shown");
	}

	public static void ClearScheduledNotifications()
	{
		scheduled.Clear();
	}
}

public static class CLocalNotification
{
	public static void ScheduleNotification(DateTime time, string message, string title)
	{
		string notification = time.ToString("u") + " " + title + ": " + message;
		ANotificationManager.scheduled.Add(notification);
		Debug.Log("CLocalNotification: scheduled " + notification);
	}
}
