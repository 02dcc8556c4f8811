/*
 * Wraps one native social-network interface, held as an opaque pointer, and forwards each public
 * call to a matching cdecl entry point in the ngserv library with that pointer as the first
 * argument. Player identity, friend lists, leaderboard and achievement screens, score reports,
 * posts and invitations all go through this one handle, and the class neither creates nor frees
 * it. Messages built with CreateSocialNetworkMessage come back as separate wrappers that are
 * filled with SetParam and passed to PostMessage. Friend pictures are fetched by first asking
 * native for the byte count, then copying the bytes into a managed buffer, then decoding them into
 * a texture.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class WELBELIXSocialInterface
{
	/// <summary>
	/// Stores the handle unchanged. The class has no finalizer, so the native interface's lifetime
	/// stays with whoever supplied the pointer.
	/// </summary>
	public WELBELIXSocialInterface(IntPtr ptr)
	{
		m_instPtr = ptr;
	}

	/// <summary>
	/// Returns the raw handle unchanged, so callers can pass it to other native calls.
	/// </summary>
	public IntPtr GetNativeInstanceReference()
	{
		return m_instPtr;
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_CreateSocialNetworkMessage", CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr NGSSocialInterface_CreateSocialNetworkMessage(IntPtr interfaceInstance);

	// Returns the social message bridge class for native platform
	public WELBELIXSocialMessage CreateSocialNetworkMessage()
	{
		IntPtr socialMessagePtr = NGSSocialInterface_CreateSocialNetworkMessage(m_instPtr);
		// A zero pointer from native becomes a null return, so callers must check for null before
		// calling SetParam or PostMessage.
		if (socialMessagePtr != IntPtr.Zero) {
			// The new wrapper takes over the native message and deletes it in its finalizer, so it
			// must stay reachable while its pointer is in use.
			return new WELBELIXSocialMessage(socialMessagePtr);
		}
		return null;
	}	
	
	// Client API to set the app ID 
	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_setAppID", CallingConvention = CallingConvention.Cdecl)]
	private static extern void NGSSocialInterface_setAppID(IntPtr ptr, String key, String secrete);
	/// <summary>
	/// Both strings are marshalled and passed straight to native. Nothing is validated or kept on
	/// the managed side.
	/// </summary>
	public void SetAppID(String key, String secrete)
	{
		NGSSocialInterface_setAppID(m_instPtr, key, secrete);
	}


	// Client API to get the connection state of the interface
	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_getConnectionState", CallingConvention = CallingConvention.Cdecl)]
	private static extern WELBELIXConst.SocialConnectionState NGSSocialInterface_getConnectionState(IntPtr ptr);
	public WELBELIXConst.SocialConnectionState GetConnectionState()
	{
		// The enum value is the raw native return, with no mapping on the managed side.
		return NGSSocialInterface_getConnectionState(m_instPtr);
	}

	// Client API to get the current, logged in Player ID
	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_getPlayerID", CallingConvention = CallingConvention.Cdecl)]
	private static extern String NGSSocialInterface_getPlayerID(IntPtr ptr);
	public String GetPlayerID()
	{
		return NGSSocialInterface_getPlayerID(m_instPtr);
	}

	// Client API to get the current, logged in Player's alias
	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_getPlayerAlias", CallingConvention = CallingConvention.Cdecl)]
	private static extern String NGSSocialInterface_getPlayerAlias(IntPtr ptr);
	public String GetPlayerAlias()
	{
		return NGSSocialInterface_getPlayerAlias(m_instPtr);
	}

	// Client API to get the current, logged in Player's email id
	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_getPlayerEmail", CallingConvention = CallingConvention.Cdecl)]
	private static extern String NGSSocialInterface_getPlayerEmail(IntPtr ptr);
	public String GetPlayerEmail()
	{
		return NGSSocialInterface_getPlayerEmail(m_instPtr);
	}

	// Client API to get the number of friends/players available
	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_getFriendsCount", CallingConvention = CallingConvention.Cdecl)]
	private static extern int NGSSocialInterface_getFriendsCount(IntPtr ptr);
	public int GetFriendsCount()
	{
		return NGSSocialInterface_getFriendsCount(m_instPtr);
	}

	public String getSocialNetworkAuthority()
	{
         return NGSSocialInterface_getSocialNetworkAuthority(m_instPtr);
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_getSocialNetworkAuthority", CallingConvention = CallingConvention.Cdecl)]
	private static extern String NGSSocialInterface_getSocialNetworkAuthority(IntPtr instance);

	public bool addFriend(String socialName, String socialId)
	{
		return NGSSocialInterface_addFriend (m_instPtr, socialName, socialId);
	}
	
	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_addFriend", CallingConvention = CallingConvention.Cdecl)]
	private static extern bool NGSSocialInterface_addFriend(IntPtr instance, String socialName, String socialId);

	/// <summary>
	/// setAlias, setId and setEmail each forward one string and return the native success flag.
	/// None of them changes anything on the managed side.
	/// </summary>
	public bool setAlias(String alias)
	{
		return NGSSocialInterface_setAlias (m_instPtr, alias);
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_setAlias", CallingConvention = CallingConvention.Cdecl)]
	private static extern bool NGSSocialInterface_setAlias(IntPtr instance, String alias);


	public bool setId(String userSocialNetworkId)
	{
		return NGSSocialInterface_setId (m_instPtr, userSocialNetworkId);
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_setId", CallingConvention = CallingConvention.Cdecl)]
	private static extern bool NGSSocialInterface_setId(IntPtr instance, String userSocialNetworkId);


	public bool setEmail(String email)
	{
		return NGSSocialInterface_setEmail (m_instPtr, email);
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_setEmail", CallingConvention = CallingConvention.Cdecl)]
	private static extern bool NGSSocialInterface_setEmail(IntPtr instance, String email);




	// Client API to get the friends's network ID available at the specified index
	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_getFriendIDAtIndex", CallingConvention = CallingConvention.Cdecl)]
	private static extern String NGSSocialInterface_getFriendIDAtIndex(IntPtr ptr, int index);
	/// <summary>
	/// The index reaches native unchecked, so use GetFriendsCount to bound loops over
	/// GetFriendIDAtIndex and GetFriendNameAtIndex.
	/// </summary>
	public String GetFriendIDAtIndex(int index)
	{
		return NGSSocialInterface_getFriendIDAtIndex(m_instPtr, index);
	}

	// Client API to get the friends's alias name available at the specified index
	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_getFriendNameAtIndex", CallingConvention = CallingConvention.Cdecl)]
	private static extern String NGSSocialInterface_getFriendNameAtIndex(IntPtr ptr, int index);
	public String GetFriendNameAtIndex(int index)
	{
		return NGSSocialInterface_getFriendNameAtIndex(m_instPtr, index);
	}




	// Social API to reveal the leaderboard
	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_showLeaderboard", CallingConvention = CallingConvention.Cdecl)]
	private static extern void NGSSocialInterface_showLeaderboard(IntPtr ptr);
	public void ShowLeaderboard()
	{
		NGSSocialInterface_showLeaderboard(m_instPtr);
	}

	// Social API to reveal the achievements
	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_showAchievement", CallingConvention = CallingConvention.Cdecl)]
	private static extern void NGSSocialInterface_showAchievement(IntPtr ptr);
	public void ShowAchievement()
	{
		NGSSocialInterface_showAchievement(m_instPtr);
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_showFriendRequestScreen", CallingConvention = CallingConvention.Cdecl)]
	private static extern void NGSSocialInterface_showFriendRequestScreen(IntPtr ptr);
	public void ShowFriendRequestScreen()
	{
		NGSSocialInterface_showFriendRequestScreen(m_instPtr);
	}

	// Social API to report the Achievement
	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_reportAchievement", CallingConvention = CallingConvention.Cdecl)]
	private static extern void NGSSocialInterface_reportAchievement(IntPtr ptr, int percent, String identifier);
	public void ReportAchievement(int percent, String identifier)
	{
		// percent and identifier reach native unchanged, and the wrapper does not clamp percent to
		// any range.
		NGSSocialInterface_reportAchievement(m_instPtr, percent, identifier);
	}

	// Social API to report the score
	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_reportScore", CallingConvention = CallingConvention.Cdecl)]
	private static extern void NGSSocialInterface_reportScore(IntPtr ptr, int score, String category);
	public void ReportScore(int score, String category)
	{
		NGSSocialInterface_reportScore(m_instPtr, score, category);
	}

	// Client API to post a message to social network
	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_postMessage", CallingConvention = CallingConvention.Cdecl)]
	private static extern void NGSSocialInterface_postMessage(IntPtr ptr, IntPtr message);
	public void PostMessage(WELBELIXSocialMessage message)
	{
		// Only the message's native pointer crosses the boundary. A null message throws
		// NullReferenceException before any native call is made.
		NGSSocialInterface_postMessage(m_instPtr, message.m_ptr);
	}


	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_postMessage2", CallingConvention = CallingConvention.Cdecl)]
	private static extern void NGSSocialInterface_postMessage2(IntPtr ptr, string message, IntPtr targetUser, string link, string linkText, string imageUrl);
		
	public void PostMessage(string message, string friendId, string link, string linkName, string linkCaption, string linkDescription, string imageUrl, string privacyStr)
	{
		NGSSocialInterface_postInvitation(m_instPtr, message, friendId, link, linkName, linkCaption, linkDescription, imageUrl,  privacyStr);
	}

    public void PostMessage(string message, WELBELIXUser targetUser, string link, string linkText, string imageUrl)
    {
		// Sends targetUser's native pointer rather than an id string. A null targetUser throws
		// NullReferenceException before the call.
		NGSSocialInterface_postMessage2(m_instPtr, message, targetUser.m_ptr, link, linkText, imageUrl);
    }

	// Client API to post an invitation to social network
	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_postInvitation", CallingConvention = CallingConvention.Cdecl)]
	private static extern void NGSSocialInterface_postInvitation(IntPtr ptr, String message, String friendId, String link, String linkName, String linkCaption, String linkDescription, String imageUrl, String privacyStr);
	public void PostInvitation(String message, String friendId, String link, String linkName, String linkCaption, String linkDescription, String imageUrl)
	{
		// Uses the native invitation entry point and passes an empty string for privacyStr, so
		// callers that have no privacy value still supply every argument.
		NGSSocialInterface_postInvitation(m_instPtr, message, friendId, link, linkName, linkCaption, linkDescription, imageUrl, string.Empty);
	}
	public bool IsMessageToAll()
	{
        return NGSSocialInterface_isMessageToAll(m_instPtr);
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_isMessageToAll", CallingConvention = CallingConvention.Cdecl)]
	private static extern bool NGSSocialInterface_isMessageToAll(IntPtr ptr);

	public bool RequestFriendPicWithID(String uid)
	{
		// Shorthand for the two-argument overload, using the image type "square".
		return NGSSocialInterface_requestFriendPicWithID(m_instPtr, uid, "square");
	}

	public bool RequestFriendPicWithID(String uid, String imgType)
	{
		return NGSSocialInterface_requestFriendPicWithID(m_instPtr, uid, imgType);
	}
	
	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_requestFriendPicWithID", CallingConvention = CallingConvention.Cdecl)]
	private static extern bool NGSSocialInterface_requestFriendPicWithID(IntPtr ptr, String uid, String imgType);
	
	public Texture2D GetFriendPicWithID(String uid)
	{
		// The first call passes a null buffer, so native only reports the picture's byte count.
		// For example, a count of 0 means nothing to copy: the method returns null and allocates
		// nothing.
		int picSize = NGSSocialInterface_getFriendPicWithID(m_instPtr, uid, null);
		if (picSize > 0) {
			byte[] picData = new byte[picSize];
			// The second call copies exactly picSize bytes into the array, and its return value is
			// ignored.
			NGSSocialInterface_getFriendPicWithID(m_instPtr, uid, picData);
			
			// The 1x1 size is a placeholder. LoadImage resizes the texture to the dimensions of
			// the decoded PNG or JPG bytes.
			Texture2D picTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
			picTexture.LoadImage(picData);
			return picTexture;
		}
		
		return null;
	}
	
	public Texture2D GetFriendPicWithID(String uid, out int size)
	{
		// Follows the same flow as the overload above. size hands the first call's byte count back
		// to the caller even when it is zero or negative and null is returned.
		size = NGSSocialInterface_getFriendPicWithID(m_instPtr, uid, null);
		if (size > 0) {
			byte[] picData = new byte[size];
			NGSSocialInterface_getFriendPicWithID(m_instPtr, uid, picData);
			
			Texture2D picTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
			picTexture.LoadImage(picData);
			return picTexture;
		}
		
		return null;
	}
	

	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_getFriendPicWithID", CallingConvention = CallingConvention.Cdecl)]
	private static extern int NGSSocialInterface_getFriendPicWithID(IntPtr ptr, String uid, byte[] picData);
	
	public void FreeFriendPicWithID(String uid)
	{
		// Pass the same uid used with GetFriendPicWithID. A Texture2D already returned holds its
		// own decoded copy and is not affected by this call.
		NGSSocialInterface_freeFriendPicWithID(m_instPtr, uid);
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_freeFriendPicWithID", CallingConvention = CallingConvention.Cdecl)]
	private static extern void NGSSocialInterface_freeFriendPicWithID(IntPtr ptr, String uid);
	
	public void FreeAllFriendPics()
	{
		// Frees native picture data for every uid at once. Textures built earlier keep their
		// pixels.
		NGSSocialInterface_freeAllFriendPics(m_instPtr);
	}

	[DllImport(m_ExternalFileName, EntryPoint = "NGSSocialInterface_freeAllFriendPics", CallingConvention = CallingConvention.Cdecl)]
	private static extern void NGSSocialInterface_freeAllFriendPics(IntPtr ptr);
	
	
	/// <summary>
	/// This library name is shared by every DllImport in the class, so changing it redirects all of
	/// their native lookups.
	/// </summary>
	private const String m_ExternalFileName = "ngserv";
	
	/// <summary>
	/// The native handle passed as the first argument of every call. It is protected so that
	/// subclasses can reach it.
	/// </summary>
	protected IntPtr m_instPtr;
}
