/*
 * Wraps a native local-user object and passes each call, with the inherited m_ptr first, to the
 * native library named by m_ExternalFileName. Most methods hand back the native result unchanged.
 * GetMessageQueue, GetFriendList and GetAllFriendsList instead wrap the returned pointer in a new
 * managed object on every call. Callbacks are wired in two stages: each managed delegate is stored
 * in WELBELIXServerObject under a key of the form pointer:name, and only after that is the native
 * side asked to register. LoadFriendDataFromCache() is the one method that loops, asking
 * WELBELIXPlatform how many social interfaces there are.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Managed wrapper over a native local-user object; every call forwards m_ptr, inherited from
/// WELBELIXUser, to the native library.
/// </summary>
public class WELBELIXLocalUser : WELBELIXUser
{
	/// <summary>
	/// Library name shared by every DllImport below; the runtime resolves it to a platform-specific
	/// file name on the first native call.
	/// </summary>
	private const string m_ExternalFileName = "ngserv";
	
	/// <summary>
	/// Takes an existing native pointer; nothing is created or freed here, so the pointer has to
	/// stay valid for as long as this wrapper is used.
	/// </summary>
	public WELBELIXLocalUser(IntPtr userPtr) : base(userPtr)	{}
	
	/// <summary>
	/// snType is passed through unchanged and interpreted natively; the native ErrorCode comes back
	/// as is.
	/// </summary>
	public WELBELIXServerObject.ErrorCode Login(int snType)	{
		return WELBELIXLocalUser.NGSLocalUser_Login(this.m_ptr, snType);
	}
    public void ShowDebugLoginWindow()   {
		
	}
	public void Logout(int snType)	{
		WELBELIXLocalUser.NGSLocalUser_Logout(this.m_ptr, snType);
	}
	public bool IsAuthenticated(int snType)	{
		return WELBELIXLocalUser.NGSLocalUser_IsAuthenticated(this.m_ptr, snType);
	}
	/// <summary>
	/// Passes -1 as snType; what -1 selects is decided on the native side.
	/// </summary>
	public bool IsAuthenticated()	{
		return WELBELIXLocalUser.NGSLocalUser_IsAuthenticated(this.m_ptr, -1);
	}
	public void DisassociateUser(int snType)	{
	}
	public void ResetCredentials(bool deleteSavedCredentials)	{
		WELBELIXLocalUser.NGSLocalUser_ResetCredentials(this.m_ptr, deleteSavedCredentials);
	}
	public void Reset(int snType)	{
		WELBELIXLocalUser.NGSLocalUser_Reset(this.m_ptr);
	}
	/// <summary>
	/// Each call builds a new WELBELIXMessageQueue around the native pointer, so two calls give
	/// distinct managed objects; a zero pointer yields null, which callers must check before use.
	/// </summary>
	public WELBELIXMessageQueue GetMessageQueue()	{
		IntPtr instanceReference = WELBELIXLocalUser.NGSLocalUser_GetMessageQueue(this.m_ptr);
		if (instanceReference != IntPtr.Zero)	{
            return new WELBELIXMessageQueue(instanceReference);
		}
		return null;
	}
	public override bool IsLocalUser()	{
		return true;
	}
    /// <summary>
    /// A null messageQ throws NullReferenceException before any native call is made.
    /// </summary>
    public void SetMessageQueue(WELBELIXMessageQueue messageQ) {
        WELBELIXLocalUser.NGSLocalUser_SetMessageQueue(this.m_ptr, messageQ.GetNativeInstanceReference());
    }
    /// <summary>
    /// Wraps whatever pointer comes back, zero included, in a new WELBELIXRemoteUserList on each
    /// call; GetAllFriendsList below does the same.
    /// </summary>
    public WELBELIXRemoteUserList GetFriendList()	{
		return new WELBELIXRemoteUserList(WELBELIXLocalUser.NGSLocalUser_getFriendList(this.m_ptr));
	}
	public WELBELIXRemoteUserList GetAllFriendsList()	{
		return new WELBELIXRemoteUserList(WELBELIXLocalUser.NGSLocalUser_getAllFriendsList(this.m_ptr));
	}
	public WELBELIXServerObject.ErrorCode LoadFriendListFromServer(int snType)	{
		return WELBELIXLocalUser.NGSLocalUser_LoadFriendListFromServer(this.m_ptr, snType);
	}
	public WELBELIXServerObject.ErrorCode SendAllToServer()	{
        return WELBELIXLocalUser.NGSLocalUser_SendAllToServer(this.m_ptr);
	}
	public WELBELIXServerObject.ErrorCode LoadPrivateDataFromServer() {
        return WELBELIXLocalUser.NGSLocalUser_LoadPrivateDataFromServer(this.m_ptr);
	}
	public WELBELIXServerObject.ErrorCode LoadAllDataFromServer() {
        return WELBELIXLocalUser.NGSLocalUser_LoadAllDataFromServer(this.m_ptr);
	}
	public void PresenceSetStatus(string newStatus) {
		WELBELIXLocalUser.NGSLocalUser_PresenceSetStatus(this.m_ptr, newStatus);
	}
	/// <summary>
	/// A null conflictUser throws NullReferenceException before the native call; otherwise its
	/// native pointer goes along with useLocal and snType. CancelLogin below follows the same
	/// pattern.
	/// </summary>
	public WELBELIXServerObject.ErrorCode ResolveConflict(WELBELIXRemoteUser conflictUser, bool useLocal, int snType) {
        return WELBELIXLocalUser.NGSLocalUser_ResolveConflict(this.m_ptr, conflictUser.GetNativeInstanceReference(), useLocal, snType);
	}
	public bool CancelLogin(WELBELIXRemoteUser conflictUser, int snType) {
	    return WELBELIXLocalUser.NGSLocalUser_CancelLogin(this.m_ptr, conflictUser.GetNativeInstanceReference(), snType);
	}
	/// <summary>
	/// Loads cached friend data for each interface index from 0 to
	/// WELBELIXPlatform.getNumSocialInterfaces() - 1 and stops at the first failure. It returns
	/// true only if every attempted load succeeded.
	/// </summary>
	public bool LoadFriendDataFromCache() {
		// Starts as true, so when the count is zero no native call is made and true is returned.
		bool result = true;

        // The loop body is empty: the load runs in the iterator after the condition passes, and
        // the count is read again at every check. Example with 3 interfaces where index 1 fails:
        // i=0 loads and succeeds, i=1 loads and sets result to false, then the condition fails on
        // result, so index 2 is never tried and false is returned.
        for (int i = 0; result && i < WELBELIXPlatform.getNumSocialInterfaces(); result = result && WELBELIXLocalUser.NGSLocalUser_LoadFriendDataFromCache(this.m_ptr, i), i++) { }

        return result;
	}
	public bool LoadFriendDataFromCache(int snType) {
        return WELBELIXLocalUser.NGSLocalUser_LoadFriendDataFromCache(this.m_ptr, snType);
	}
    /// <summary>
    /// These three overloads only forward to the base class; they let a caller pass a method
    /// matching any of the three delegate types declared below.
    /// </summary>
    public WELBELIXServerObject.DelegateErrorCode RegisterDelegateForNotification(
		WELBELIXLocalUser.SocialNetworkDelegateMethod delegateMethod, 
		string notificationName
	) {
        return base.RegisterDelegateForNotification(delegateMethod, notificationName);
    }    
    public WELBELIXServerObject.DelegateErrorCode RegisterDelegateForNotification(
		WELBELIXLocalUser.ConflictDelegateMethod delegateMethod, 
		string notificationName
	) {
        return base.RegisterDelegateForNotification(delegateMethod, notificationName);
    }    
    public WELBELIXServerObject.DelegateErrorCode RegisterDelegateForNotification(
		WELBELIXLocalUser.NotificationDelegateMethod delegateMethod, 
		string notificationName
	) {
        return base.RegisterDelegateForNotification(delegateMethod, notificationName);
	}

    /// <summary>
    /// Stores eight callbacks of delegateObject in a fixed order, then enables native delivery with
    /// one NGSLocalUser_RegisterDelegate call. On the first code other than NO_ERROR it returns at
    /// once: callbacks already stored stay registered and the native call is skipped.
    /// </summary>
    public WELBELIXServerObject.DelegateErrorCode RegisterDelegateObject(WELBELIXLocalUserDelegateInterface delegateObject)	{
        WELBELIXServerObject.DelegateErrorCode errorCode = WELBELIXServerObject.DelegateErrorCode.NO_ERROR;
        // The key joins the decimal text of m_ptr with the callback name. For example, pointer
        // 4096 gives "4096:ReceiveNotifyUserLogin", so keys for different native users do not
        // collide.
        string keyname = m_ptr + ":" + "ReceiveNotifyUserLogin";
		errorCode = WELBELIXServerObject.RegisterDelegateForKey(keyname, new SocialNetworkDelegateMethod(delegateObject.ReceiveNotifyUserLogin));
		if (errorCode != WELBELIXServerObject.DelegateErrorCode.NO_ERROR)	{
			return errorCode;
		}
        keyname = m_ptr + ":" + "ReceiveNotifyFriendListUpdated";
        errorCode = WELBELIXServerObject.RegisterDelegateForKey(keyname, new SocialNetworkDelegateMethod(delegateObject.ReceiveNotifyFriendListUpdated));
		if (errorCode != WELBELIXServerObject.DelegateErrorCode.NO_ERROR)	{
			return errorCode;
		}
        keyname = m_ptr + ":" + "ReceiveNotifyUserChanged";
        // The user-changed, session-conflict and avatar-conflict callbacks use
        // ConflictDelegateMethod. The logged-out-of-all-networks and session-invalid callbacks use
        // NotificationDelegateMethod, and the rest use SocialNetworkDelegateMethod. Each delegate
        // type must match the signature of the interface method it wraps.
        errorCode = WELBELIXServerObject.RegisterDelegateForKey(keyname, new ConflictDelegateMethod(delegateObject.ReceiveNotifyUserChanged));
		if (errorCode != WELBELIXServerObject.DelegateErrorCode.NO_ERROR)	{
			return errorCode;
		}
        keyname = m_ptr + ":" + "ReceiveNotifyLoggedOutOfNetwork";
        errorCode = WELBELIXServerObject.RegisterDelegateForKey(keyname, new SocialNetworkDelegateMethod(delegateObject.ReceiveNotifyLoggedOutOfNetwork));
		if (errorCode != WELBELIXServerObject.DelegateErrorCode.NO_ERROR)	{
			return errorCode;
		}
        keyname = m_ptr + ":" + "ReceiveNotifyLoggedOutOfAllNetworks";
        errorCode = WELBELIXServerObject.RegisterDelegateForKey(keyname, new NotificationDelegateMethod(delegateObject.ReceiveNotifyLoggedOutOfAllNetworks));
		if (errorCode != WELBELIXServerObject.DelegateErrorCode.NO_ERROR)	{
			return errorCode;
		}
        keyname = m_ptr + ":" + "ReceiveNotifySessionConflict";
        errorCode = WELBELIXServerObject.RegisterDelegateForKey(keyname, new ConflictDelegateMethod(delegateObject.ReceiveNotifySessionConflict));
		if (errorCode != WELBELIXServerObject.DelegateErrorCode.NO_ERROR)	{
			return errorCode;
		}
        keyname = m_ptr + ":" + "ReceiveNotifyAvatarConflict";
        errorCode = WELBELIXServerObject.RegisterDelegateForKey(keyname, new ConflictDelegateMethod(delegateObject.ReceiveNotifyAvatarConflict));
		if (errorCode != WELBELIXServerObject.DelegateErrorCode.NO_ERROR)	{
			return errorCode;
		}
        keyname = m_ptr + ":" + "ReceiveNotifySessionInvalid";
		errorCode = WELBELIXServerObject.RegisterDelegateForKey(keyname, new NotificationDelegateMethod(delegateObject.ReceiveNotifySessionInvalid));
		if (errorCode != WELBELIXServerObject.DelegateErrorCode.NO_ERROR)	{
			return errorCode;
		}
        // Reached only after all eight keys were stored; its DelegateErrorCode becomes this
        // method's result.
        return WELBELIXLocalUser.NGSLocalUser_RegisterDelegate(this.m_ptr, string.Empty);
    }
	
    /// <summary>
    /// Callback shapes used for the keys above: conflict callbacks also get the other user and
    /// snType, plain notifications get only the user, and social-network callbacks get a native
    /// ErrorCode plus snType.
    /// </summary>
    public delegate void ConflictDelegateMethod(WELBELIXLocalUser user, WELBELIXRemoteUser conflictedUser, int snType);
    public delegate void NotificationDelegateMethod(WELBELIXLocalUser user);
    public delegate void SocialNetworkDelegateMethod(WELBELIXLocalUser user, WELBELIXServerObject.ErrorCode socialNetworkResultCode, int snType);

    /// <summary>
    /// Enum results such as ErrorCode cross the boundary as their integer values, so the managed
    /// enum numbering must match the native one.
    /// </summary>
    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_Login")]
	private static extern WELBELIXServerObject.ErrorCode NGSLocalUser_Login(IntPtr userPtr, int snType);
    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_ShowDebugLoginWindow")]
	private static extern void NGSLocalUser_ShowDebugLoginWindow(IntPtr userPtr);
    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_Logout")]
	private static extern void NGSLocalUser_Logout(IntPtr userPtr, int snType);
    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_ResetCredentials")]
	private static extern void NGSLocalUser_ResetCredentials(IntPtr user, bool deleteSavedCredentials);
    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_Reset")]
	private static extern void NGSLocalUser_Reset(IntPtr userPtr);
    /// <summary>
    /// By default, bool parameters and results marshal as 4-byte values, which the native
    /// signatures have to match.
    /// </summary>
    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_IsAuthenticated")]
	private static extern bool NGSLocalUser_IsAuthenticated(IntPtr user, int snType);
    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_GetMessageQueue")]
	private static extern IntPtr NGSLocalUser_GetMessageQueue(IntPtr user);
    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_SetMessageQueue")]
	private static extern void NGSLocalUser_SetMessageQueue(IntPtr m_ptr, IntPtr messageQ);
    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_getFriendList")]
	private static extern IntPtr NGSLocalUser_getFriendList(IntPtr userPtr);
    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_getAllFriendsList")]
	private static extern IntPtr NGSLocalUser_getAllFriendsList(IntPtr userPtr);
    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_LoadFriendListFromServer")]
	private static extern WELBELIXServerObject.ErrorCode NGSLocalUser_LoadFriendListFromServer(IntPtr userPtr, int snType);
    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_SendAllToServer")]
	private static extern WELBELIXServerObject.ErrorCode NGSLocalUser_SendAllToServer(IntPtr user);
    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_LoadPrivateDataFromServer")]
	private static extern WELBELIXServerObject.ErrorCode NGSLocalUser_LoadPrivateDataFromServer(IntPtr user);
    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_LoadAllDataFromServer")]
	private static extern WELBELIXServerObject.ErrorCode NGSLocalUser_LoadAllDataFromServer(IntPtr user);
    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_PresenceSetStatus")]
	private static extern void NGSLocalUser_PresenceSetStatus(IntPtr m_ptr, string newStatus);
    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_ResolveConflict")]
	private static extern WELBELIXServerObject.ErrorCode NGSLocalUser_ResolveConflict(IntPtr pUser, IntPtr pConflictUser, bool useLocal, int snType);
    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_CancelLogin")]
    private static extern bool NGSLocalUser_CancelLogin(IntPtr pUser, IntPtr pConflictUser, int snType);
    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_LoadFriendDataFromCache")]
	private static extern bool NGSLocalUser_LoadFriendDataFromCache(IntPtr pUser, int snType);

    /// <summary>
    /// Protected, so subclasses can reach native registration; RegisterDelegateObject is the caller
    /// in this class.
    /// </summary>
    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_RegisterDelegate")]
    protected static extern WELBELIXServerObject.DelegateErrorCode NGSLocalUser_RegisterDelegate(IntPtr obj, string delegateObjectName);

    [DllImport (m_ExternalFileName, EntryPoint = "NGSLocalUser_UnregisterDelegate")]
    protected static extern WELBELIXServerObject.DelegateErrorCode NGSLocalUser_UnregisterDelegate(IntPtr obj, string delegateObjectName);
}
