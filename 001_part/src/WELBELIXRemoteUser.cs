using System;
using System.Text;
using System.Runtime.InteropServices;

/// <summary>
/// Another player as the server knows them: a friend from a social network, a sender, a conflicting
/// account or a tournament participant. Adds the social network membership, presence and the
/// friend-only notifications to WELBELIXUser.
/// </summary>
public class WELBELIXRemoteUser : WELBELIXUser
{
	private const string m_ExternalFileName = "ngserv";

	/// <summary>
	/// Delegate for ReceiveNotifyFriendChangedPresenceStatus.
	/// </summary>
	public delegate void RemoteUserDelegateMethod(WELBELIXRemoteUser remoteUser);

	public WELBELIXRemoteUser(IntPtr userPtr)
		: base(userPtr)
	{
	}

	/// <summary>
	/// True when the user is a friend of the local user on the network with this id.
	/// </summary>
	public bool IsFromSocialNetwork(int snType)
	{
		return NGSRemoteUser_IsFromSocialNetwork(m_ptr, snType);
	}

	/// <summary>
	/// One bit for each network id the user is a friend on: bit n is set for network n.
	/// </summary>
	public int GetSocialNetworkTypeMask()
	{
		return NGSRemoteUser_GetSocialNetworkTypeMask(m_ptr);
	}

	public bool GetIsFriendOfLocalUser()
	{
		return NGSRemoteUser_GetIsFriendOfLocalUser(m_ptr);
	}

	/// <summary>
	/// The status the user last set, and in timestamp the time (UTC seconds) it was set; empty when
	/// the user never set one.
	/// </summary>
	public string PresenceGetStatus(ref ulong timestamp)
	{
		StringBuilder status = new StringBuilder(1024);
		NGSRemoteUser_PresenceGetStatus(m_ptr, status, status.Capacity, ref timestamp);
		return status.ToString();
	}

	/// <summary>
	/// The status alone, cut to buflen characters.
	/// </summary>
	public void PresenceGetStatus(StringBuilder outValue, int buflen)
	{
		ulong timestamp = 0;
		NGSRemoteUser_PresenceGetStatus(m_ptr, outValue, buflen, ref timestamp);
	}

	/// <summary>
	/// Sends soft currency with no push notification.
	/// </summary>
	public void SendSoftCurrency(string giftDescription, long quantity, ulong duration)
	{
		SendSoftCurrency(giftDescription, quantity, duration, null);
	}

	/// <summary>
	/// A user rebuilt from the text that GetUserAsString made, or null when the text is not one.
	/// </summary>
	public static WELBELIXRemoteUser GetUserFromStream(string buffer)
	{
		IntPtr user = NGSRemoteUser_GetUserFromStream(buffer);
		return (user != IntPtr.Zero) ? new WELBELIXRemoteUser(user) : null;
	}

	public DelegateErrorCode RegisterDelegateForNotification(RemoteUserDelegateMethod delegateMethod, string notificationName)
	{
		return base.RegisterDelegateForNotification((Delegate)delegateMethod, notificationName);
	}

	/// <summary>
	/// Registers the remote-user notifications of delegateObject; the user notifications are
	/// registered through WELBELIXUser.RegisterDelegateObject.
	/// </summary>
	public DelegateErrorCode RegisterDelegateObject(WELBELIXRemoteUserDelegateInterface delegateObject)
	{
		DelegateErrorCode errorCode = RegisterDelegateForKey(m_ptr + ":ReceiveNotifyFriendChangedPresenceStatus", new RemoteUserDelegateMethod(delegateObject.ReceiveNotifyFriendChangedPresenceStatus));
		if (errorCode != DelegateErrorCode.NO_ERROR)
		{
			return errorCode;
		}
		return NGSUser_RegisterDelegate(m_ptr, string.Empty);
	}

	public DelegateErrorCode UnregisterDelegate(WELBELIXRemoteUserDelegateInterface delegateObject)
	{
		UnregisterDelegateForKey(m_ptr + ":ReceiveNotifyFriendChangedPresenceStatus", new RemoteUserDelegateMethod(delegateObject.ReceiveNotifyFriendChangedPresenceStatus));
		return DelegateErrorCode.NO_ERROR;
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSRemoteUser_IsFromSocialNetwork")]
	private static extern bool NGSRemoteUser_IsFromSocialNetwork(IntPtr user, int snType);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSRemoteUser_GetSocialNetworkTypeMask")]
	private static extern int NGSRemoteUser_GetSocialNetworkTypeMask(IntPtr user);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSRemoteUser_GetIsFriendOfLocalUser")]
	private static extern bool NGSRemoteUser_GetIsFriendOfLocalUser(IntPtr user);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSRemoteUser_GetUserFromStream")]
	private static extern IntPtr NGSRemoteUser_GetUserFromStream(string buffer);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSRemoteUser_PresenceGetStatus")]
	private static extern void NGSRemoteUser_PresenceGetStatus(IntPtr user, StringBuilder outValue, int buflen, ref ulong outTimestamp);
}
