using System;
using System.Text;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Entry point of the native social and cloud library: start and stop, settings, the local user,
/// message queues and the server connection.
/// </summary>
public static class WELBELIX
{
	private const string m_ExternalFileName = "ngserv";

	/// <summary>
	/// The method of the default notification receiver that gets every native notification.
	/// </summary>
	private const string NotificationMethodName = "HandleGeneralGserveMessage";

	private static WELBELIXLocalUser localUser;

	/// <summary>
	/// The user of this device, made on first use after Init (and again after a restart).
	/// </summary>
	public static WELBELIXLocalUser LocalUser
	{
		get
		{
			if (localUser == null || !localUser.IsValid())
			{
				CreateLocalUser();
			}
			return localUser;
		}
	}

	/// <summary>
	/// Starts the library. Its files (the local user's data, the install id) are kept in the
	/// application's persistent data folder.
	/// </summary>
	public static void Init()
	{
		NGS_Init(Application.persistentDataPath);
	}

	/// <summary>
	/// Saves what the library holds, frees every native object and forgets the delegates registered
	/// on them; Init starts it again.
	/// </summary>
	public static void Destroy()
	{
		NGS_Destroy();
		localUser = null;
		WELBELIXServerObject.ClearDelegates();
	}

	/// <summary>
	/// Makes the local user from the data kept on the device.
	/// </summary>
	public static void CreateLocalUser()
	{
		localUser = new WELBELIXLocalUser(NGS_CreateLocalUser());
	}

	/// <summary>
	/// Runs the library's timed work (message polling, notifications) once a frame.
	/// </summary>
	public static void Update(float deltaTime)
	{
		NGS_Update(deltaTime);
	}

	public static void Pause()
	{
		NGS_Pause();
	}

	public static void Resume()
	{
		NGS_Resume();
	}

	public static void SetKey(string key)
	{
		NGS_SetKey(key);
	}

	public static void SetServerURL(string url)
	{
		NGS_SetServerURL(url);
	}

	/// <summary>
	/// Milliseconds between two polls for new messages.
	/// </summary>
	public static void SetMessagePollPeriod(uint periodMS)
	{
		NGS_SetMessagePollPeriod(periodMS);
	}

	/// <summary>
	/// Milliseconds after which loaded data of other users counts as stale.
	/// </summary>
	public static void SetCacheRefreshThreshold(uint thresholdMS)
	{
		NGS_SetCacheRefreshThreshold(thresholdMS);
	}

	/// <summary>
	/// Native notifications are sent to the GameObject of this name, whose HandleGeneralGserveMessage
	/// hands them to WELBELIXServerObject.ForwardNotification.
	/// </summary>
	public static void SetDefaultNotificationReceiver(string objectName)
	{
		NGS_SetDefaultNotificationReceiver(objectName, NotificationMethodName);
	}

	/// <summary>
	/// Summary collections are loaded with a user's summary data, public ones with the public data,
	/// private ones only for the local user.
	/// </summary>
	public static void RegisterSummaryCollection(string collectionName)
	{
		NGS_RegisterCollection(collectionName, 0);
	}

	public static void RegisterPublicCollection(string collectionName)
	{
		NGS_RegisterCollection(collectionName, 1);
	}

	public static void RegisterPrivateCollection(string collectionName)
	{
		NGS_RegisterCollection(collectionName, 2);
	}

	/// <summary>
	/// A queue of the messages sent to a recipient, null when the library is not started.
	/// </summary>
	public static WELBELIXMessageQueue CreateMessageQueue(string channelType, long channelId, string recipientType, long recipientId)
	{
		IntPtr queue = NGS_CreateMessageQueue(channelType, channelId, recipientType, recipientId);
		return (queue != IntPtr.Zero) ? new WELBELIXMessageQueue(queue) : null;
	}

	/// <summary>
	/// An id made once for this installation and kept on the device.
	/// </summary>
	public static string GetInstallID()
	{
		StringBuilder id = new StringBuilder(128);
		NGS_GetInstallID(id, id.Capacity);
		return id.ToString();
	}

	public static void SetClientVersion(string major, string minor, string micro)
	{
		NGS_SetClientVersion(major, minor, micro);
	}

	/// <summary>
	/// "major.minor.micro".
	/// </summary>
	public static string GetClientVersion()
	{
		StringBuilder version = new StringBuilder(64);
		NGS_GetClientVersion(version, version.Capacity);
		return version.ToString();
	}

	public static string GetPluginLibraryVersion()
	{
		StringBuilder version = new StringBuilder(64);
		NGS_GetPluginLibraryVersion(version, version.Capacity);
		return version.ToString();
	}

	/// <summary>
	/// When the game was last played on this device before this run (UTC seconds), 0 the first time.
	/// </summary>
	public static ulong GetLastTimePlayedTimestamp()
	{
		return NGS_GetLastTimePlayedTimestamp();
	}

	public static WELBELIXConnection GetGlobalConnectionObject()
	{
		return new WELBELIXConnection(NGS_GetGlobalConnection());
	}

	public static WELBELIXConnection.NetworkConnectionState GetNetworkConnectionState()
	{
		return NGS_GetNetworkConnectionState();
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGS_Init")]
	private static extern void NGS_Init(string dataFolder);
	[DllImport(m_ExternalFileName, EntryPoint = "NGS_Destroy")]
	private static extern void NGS_Destroy();
	[DllImport(m_ExternalFileName, EntryPoint = "NGS_CreateLocalUser")]
	private static extern IntPtr NGS_CreateLocalUser();
	[DllImport(m_ExternalFileName, EntryPoint = "NGS_Update")]
	private static extern void NGS_Update(float deltaTime);
	[DllImport(m_ExternalFileName, EntryPoint = "NGS_Pause")]
	private static extern void NGS_Pause();
	[DllImport(m_ExternalFileName, EntryPoint = "NGS_Resume")]
	private static extern void NGS_Resume();
	[DllImport(m_ExternalFileName, EntryPoint = "NGS_SetKey")]
	private static extern void NGS_SetKey(string key);
	[DllImport(m_ExternalFileName, EntryPoint = "NGS_SetServerURL")]
	private static extern void NGS_SetServerURL(string url);
	[DllImport(m_ExternalFileName, EntryPoint = "NGS_SetMessagePollPeriod")]
	private static extern void NGS_SetMessagePollPeriod(uint periodMS);
	[DllImport(m_ExternalFileName, EntryPoint = "NGS_SetCacheRefreshThreshold")]
	private static extern void NGS_SetCacheRefreshThreshold(uint thresholdMS);
	[DllImport(m_ExternalFileName, EntryPoint = "NGS_SetDefaultNotificationReceiver")]
	private static extern void NGS_SetDefaultNotificationReceiver(string objectName, string methodName);
	[DllImport(m_ExternalFileName, EntryPoint = "NGS_RegisterCollection")]
	private static extern void NGS_RegisterCollection(string collectionName, int kind);
	[DllImport(m_ExternalFileName, EntryPoint = "NGS_CreateMessageQueue")]
	private static extern IntPtr NGS_CreateMessageQueue(string channelType, long channelId, string recipientType, long recipientId);
	[DllImport(m_ExternalFileName, EntryPoint = "NGS_GetInstallID")]
	private static extern void NGS_GetInstallID(StringBuilder outValue, int buflen);
	[DllImport(m_ExternalFileName, EntryPoint = "NGS_SetClientVersion")]
	private static extern void NGS_SetClientVersion(string major, string minor, string micro);
	[DllImport(m_ExternalFileName, EntryPoint = "NGS_GetClientVersion")]
	private static extern void NGS_GetClientVersion(StringBuilder outValue, int buflen);
	[DllImport(m_ExternalFileName, EntryPoint = "NGS_GetPluginLibraryVersion")]
	private static extern void NGS_GetPluginLibraryVersion(StringBuilder outValue, int buflen);
	[DllImport(m_ExternalFileName, EntryPoint = "NGS_GetLastTimePlayedTimestamp")]
	private static extern ulong NGS_GetLastTimePlayedTimestamp();
	[DllImport(m_ExternalFileName, EntryPoint = "NGS_GetGlobalConnection")]
	private static extern IntPtr NGS_GetGlobalConnection();
	[DllImport(m_ExternalFileName, EntryPoint = "NGS_GetNetworkConnectionState")]
	private static extern WELBELIXConnection.NetworkConnectionState NGS_GetNetworkConnectionState();
}
