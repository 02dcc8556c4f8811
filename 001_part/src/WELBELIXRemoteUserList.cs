using System;
using System.Runtime.InteropServices;

/// <summary>
/// A list of remote users: the local user's friends, or a list built to load several users' data
/// at once.
/// </summary>
public class WELBELIXRemoteUserList : WELBELIXServerObject
{
	private const string m_ExternalFileName = "ngserv";

	public WELBELIXRemoteUserList(IntPtr ptr)
		: base(ptr)
	{
	}

	/// <summary>
	/// A new empty list.
	/// </summary>
	public WELBELIXRemoteUserList()
		: base(NGSRemoteUserList_New())
	{
	}

	public int Size()
	{
		return NGSRemoteUserList_Size(m_ptr);
	}

	/// <summary>
	/// Null for an index outside 0 to Size() - 1.
	/// </summary>
	public WELBELIXRemoteUser GetElementAt(int index)
	{
		IntPtr user = NGSRemoteUserList_GetElementAt(m_ptr, index);
		return (user != IntPtr.Zero) ? new WELBELIXRemoteUser(user) : null;
	}

	/// <summary>
	/// The user in the list with this avatar id, or null.
	/// </summary>
	public WELBELIXRemoteUser FindRemoteUserByID(long avatarId)
	{
		IntPtr user = NGSRemoteUserList_FindByAvatarID(m_ptr, avatarId);
		return (user != IntPtr.Zero) ? new WELBELIXRemoteUser(user) : null;
	}

	public void AddRemoteUser(WELBELIXRemoteUser user)
	{
		NGSRemoteUserList_Add(m_ptr, user.GetNativeInstanceReference());
	}

	/// <summary>
	/// Loads the public data of every user in the list; the list gets
	/// ReceiveNotifyObjectFinishedGetFromServer when all are loaded.
	/// </summary>
	public ErrorCode LoadPublicDataFromServer()
	{
		return NGSRemoteUserList_LoadPublicDataFromServer(m_ptr);
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSRemoteUserList_New")]
	private static extern IntPtr NGSRemoteUserList_New();
	[DllImport(m_ExternalFileName, EntryPoint = "NGSRemoteUserList_Size")]
	private static extern int NGSRemoteUserList_Size(IntPtr list);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSRemoteUserList_GetElementAt")]
	private static extern IntPtr NGSRemoteUserList_GetElementAt(IntPtr list, int index);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSRemoteUserList_FindByAvatarID")]
	private static extern IntPtr NGSRemoteUserList_FindByAvatarID(IntPtr list, long avatarId);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSRemoteUserList_Add")]
	private static extern void NGSRemoteUserList_Add(IntPtr list, IntPtr user);
	[DllImport(m_ExternalFileName, EntryPoint = "NGSRemoteUserList_LoadPublicDataFromServer")]
	private static extern ErrorCode NGSRemoteUserList_LoadPublicDataFromServer(IntPtr list);
}
