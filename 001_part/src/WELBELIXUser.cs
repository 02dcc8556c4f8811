using UnityEngine;using System;
using System.Text;
using System.Runtime.InteropServices;

/// <summary>
/// User object. This object is used to retrieve attributes either publicly, privately or from the summary version.
/// </summary>
public class WELBELIXUser : WELBELIXServerObject
{
	/// <summary>
	/// Must name the same native library as the other wrappers so that every binding resolves
	/// against one plugin.
	/// </summary>
	private const string m_ExternalFileName = "ngserv";
    [DllImport(m_ExternalFileName)]
    private static extern long NGSUser_GetClientID(IntPtr userPtr);
    [DllImport(m_ExternalFileName)]
    private static extern bool NGSUser_InitializeAttributesFromStorage(IntPtr userPtr);
    [DllImport(m_ExternalFileName)]
    private static extern void NGSUser_GetNickName ( IntPtr userPtr, StringBuilder outValue, int buflen );
    [DllImport(m_ExternalFileName)]
    private static extern void NGSUser_SetNickName( IntPtr pUser, string nickname );     
    [DllImport(m_ExternalFileName)]
    private static extern void NGSUser_SetAsDefaultUser( IntPtr pUser );
    [DllImport(m_ExternalFileName)]
    private static extern string NGSUser_GetEmail ( IntPtr userPtr, StringBuilder outValue, int buflen );
    [DllImport(m_ExternalFileName)]
    private static extern long NGSUser_GetAvatarID( IntPtr pUser );
    [DllImport(m_ExternalFileName)]
    private static extern bool NGSUser_IsLocked( IntPtr user );
    [DllImport(m_ExternalFileName)]
    private static extern void NGSUser_SetLocked( IntPtr user, bool locked );
    [DllImport(m_ExternalFileName)]
    private static extern WELBELIXAttribute.ErrorCode NGSUser_SetIntegerAttributeValue( IntPtr pUser, string attributeName, long value, bool ordered, string collectionName );
    [DllImport(m_ExternalFileName)]
    private static extern WELBELIXAttribute.ErrorCode NGSUser_SetUIntegerAttributeValue( IntPtr pUser, string attributeName, ulong value, bool ordered, string collectionName );
    [DllImport(m_ExternalFileName)]
    private static extern WELBELIXAttribute.ErrorCode NGSUser_SetStringAttributeValue( IntPtr pUser, string attributeName, string value, string collectionName );
    [DllImport(m_ExternalFileName)]
    private static extern WELBELIXAttribute.ErrorCode NGSUser_GetIntegerAttributeValue( IntPtr pUser, string attributeName, ref long outValue, string collectionName );
    [DllImport(m_ExternalFileName)]
    private static extern WELBELIXAttribute.ErrorCode NGSUser_GetUIntegerAttributeValue( IntPtr pUser, string attributeName, ref ulong outValue, string collectionName );
    [DllImport(m_ExternalFileName)]
    private static extern WELBELIXAttribute.ErrorCode NGSUser_GetUtfStringAttributeValue( IntPtr pUser, string attributeName, StringBuilder outValue, int buflen, string collectionName );
    [DllImport(m_ExternalFileName)]
    private static extern WELBELIXAttribute.ErrorCode NGSUser_GetAttribute( IntPtr pUser, string attributeName, ref IntPtr pOutAttribute, string collectionName );
    [DllImport(m_ExternalFileName)]
    private static extern WELBELIXAttribute.ErrorCode NGSUser_AddAttribute( IntPtr pUser, IntPtr newAttribute, string collectionName );
    [DllImport(m_ExternalFileName)]
    private static extern WELBELIXAttribute.ErrorCode NGSUser_LoadPublicDataFromServer( IntPtr pUser );
    [DllImport(m_ExternalFileName)]
    private static extern WELBELIXAttribute.ErrorCode NGSUser_LoadSummaryDataFromServer( IntPtr pUser );
    [DllImport(m_ExternalFileName)]
    private static extern IntPtr NGSUser_GetCollection( IntPtr pUser, string collectionName );
    [DllImport(m_ExternalFileName)]
    private static extern IntPtr NGSUser_CreateCollection( IntPtr pUser, string collectionName, bool sharedCollection );
    [DllImport(m_ExternalFileName)]
    private static extern void NGSUser_SendMessage( IntPtr pUser, string msgString, ulong duration, WELBELIXMessage.MsgSubType messageType, IntPtr notifyDetails );
    [DllImport(m_ExternalFileName)]
    private static extern void NGSUser_SendGift( IntPtr user, string giftDescription, string itemIdentifier, int quantity, long softCurrency, long hardCurrency, long experience, ulong duration, bool isReceiptRequired, IntPtr notifyDetails );
    [DllImport(m_ExternalFileName)]
    private static extern ulong NGSUser_GetPrivateDataFreshness( IntPtr pUser );
    [DllImport(m_ExternalFileName)]
    private static extern ulong NGSUser_GetPublicDataFreshness( IntPtr pUser );
    [DllImport(m_ExternalFileName)]
    private static extern ulong NGSUser_GetSummaryDataFreshness( IntPtr pUser );
    [DllImport(m_ExternalFileName)]
    private static extern ulong NGSUser_GetLastUploadedTimestamp( IntPtr pUser );
    [DllImport(m_ExternalFileName)]
    private static extern bool NGSUser_IsLocalUser( IntPtr pUser );
    [DllImport(m_ExternalFileName)]
    private static extern void NGSUser_GetIDForSocialNetwork( IntPtr pUser, int socialNetwork, StringBuilder outValue, int buflen );
    [DllImport(m_ExternalFileName)]
    private static extern void NGSUser_GetAliasForSocialNetwork( IntPtr pUser, int socialNetwork, StringBuilder outValue, int buflen );
    [DllImport(m_ExternalFileName)]
    protected static extern DelegateErrorCode NGSUser_RegisterDelegate( IntPtr pUser, string delegateObjectName );
    [DllImport(m_ExternalFileName)]
    protected static extern DelegateErrorCode NGSUser_UnregisterDelegate( IntPtr pUser, string delegateObjectName );
    [DllImport(m_ExternalFileName)]
    protected static extern string NGSUser_GetUserAsString(IntPtr pUser,
                                        [In,MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.LPStr)]string[] collectionNames,
                                        int numCollections);
    
    /// <summary>
    /// User delegate method. Each user notification is delivered through a method of this signature.
    /// </summary>
    public delegate void UserDelegateMethod(WELBELIXUser remoteUser, ErrorCode resultStatus);

    public WELBELIXUser( IntPtr userPtr ) 
        : base( userPtr )
    {
    }

    public bool InitializeAttributesFromStorage()
    {
        return NGSUser_InitializeAttributesFromStorage( m_ptr );
    }

    public long GetClientID()
    {
        return NGSUser_GetClientID( m_ptr );
    }

    /// <summary>
    /// Retrieve the nick name of this user
    /// </summary>
    /// <param name="outValue"></param>
    /// <param name="buflen"></param>
    public void GetNickName( StringBuilder outValue, int buflen )
    {
        NGSUser_GetNickName( m_ptr, outValue, buflen);
    }
    // GetNickName
    public string GetNickName()
    {
        // The fixed 1024-character buffer caps the nickname; a longer value is cut off by however
        // the native side respects buflen.
        StringBuilder nickname = new StringBuilder(1024);
        // Passing Capacity keeps the length that native code sees equal to the space actually
        // allocated.
        NGSUser_GetNickName( m_ptr, nickname, nickname.Capacity );
        return nickname.ToString();
    }
    /// <summary>
    /// Sets the nick name of this user.
    /// </summary>
    /// <param name="nickname"></param>
    public void SetNickName( string nickname)
    {
        NGSUser_SetNickName( m_ptr, nickname );
    }

    /// <summary>
    /// Sets the user as the default local user. <br></br>
    /// Only works if the user has been retrieved via the WELBELIX.GetLocalUser(callbackObject) function       
    /// </summary>
    public void SetAsDefaultUser()
    {
        NGSUser_SetAsDefaultUser( m_ptr );
    }

    public long GetAvatarID( )
    {
        return NGSUser_GetAvatarID( m_ptr );
    }
    
    public bool IsLocked()
    {
        return NGSUser_IsLocked( m_ptr );
    }
    
    public void SetLocked( bool locked )
    {
        NGSUser_SetLocked( m_ptr, locked );
    }
    
    /// <summary>
    /// Access the ID for a specific social network for this user, as a string
    /// </summary>
    /// <param name="socialNetwork"></param>
    /// <param name="outValue"></param>
    /// <param name="buflen"></param>
    public string GetIDForSocialNetwork( int socialNetwork )
    {
        // Fixed 1024-character buffer; an ID longer than this cannot be returned in full through
        // this overload.
        StringBuilder id = new StringBuilder(1024);
        NGSUser_GetIDForSocialNetwork( m_ptr, socialNetwork, id, id.Capacity );
        return id.ToString();
    }
    public void GetIDForSocialNetwork( int socialNetwork, StringBuilder outValue, int buflen )
    {
        NGSUser_GetIDForSocialNetwork( m_ptr, socialNetwork, outValue, buflen );
    }
    
    /// <summary>
    /// Access the Alias for a specific social network for this user, as a string
    /// </summary>
    /// <param name="socialNetwork"></param>
    /// <param name="outValue"></param>
    /// <param name="buflen"></param>
    public string GetAliasForSocialNetwork( int socialNetwork )
    {
        // Same 1024-character cap as the ID overload; use the StringBuilder overload for a larger
        // buffer.
        StringBuilder alias = new StringBuilder(1024);
        NGSUser_GetAliasForSocialNetwork( m_ptr, socialNetwork, alias, alias.Capacity );
        return alias.ToString();
    }
    public void GetAliasForSocialNetwork( int socialNetwork, StringBuilder outValue, int buflen )
    {
        NGSUser_GetAliasForSocialNetwork( m_ptr, socialNetwork, outValue, buflen);
    }

    /// <summary>
    /// Set an integer attribute value of this user.
    /// </summary>
    /// <param name="attributename">The name of the attribute being set.</param>
    /// <param name="value">The integer value for the attribute.</param>
    /// <param name="ordered">true if the attribute is ordered.</param>
    /// <returns>An error value if an error occured.</returns>
    public WELBELIXAttribute.ErrorCode SetIntegerAttributeValue( string attributeName, long value, bool ordered, string collectionName )
    {
        return NGSUser_SetIntegerAttributeValue( m_ptr, attributeName, value, ordered, collectionName );
    }
    public WELBELIXAttribute.ErrorCode SetIntegerAttributeValue( string attributeName, long value, string collectionName )
    {
        // This overload always stores the attribute as unordered; call the other overload to set
        // ordered.
        return NGSUser_SetIntegerAttributeValue( m_ptr, attributeName, value, false, collectionName );
    }

    /// <summary>
    /// Set an unsigned integer attribute value of this user.
    /// </summary>
    /// <param name="attributename">The name of the attribute being set.</param>
    /// <param name="value">The value for the attribute.</param>
    /// <param name="ordered">true if the attribute is ordered.</param>
    /// <returns>An error value if an error occured.</returns>
    public WELBELIXAttribute.ErrorCode SetUIntegerAttributeValue( string attributeName, ulong value, bool ordered, string collectionName )
    {
        return NGSUser_SetUIntegerAttributeValue(  m_ptr, attributeName, value, ordered, collectionName );
    }
    public WELBELIXAttribute.ErrorCode SetUIntegerAttributeValue( string attributeName, ulong value, string collectionName )
    {
        // Always unordered, the same as the signed overload without the ordered flag.
        return NGSUser_SetUIntegerAttributeValue(  m_ptr, attributeName, value, false, collectionName );
    }

    /// <summary>
    /// Set an string attribute value of this user.
    /// </summary>
    /// <param name="attributename">The name of the attribute being set.</param>
    /// <param name="value">The value for the attribute.</param>
    /// <returns>An error value if an error occured.</returns>
    public WELBELIXAttribute.ErrorCode SetStringAttributeValue( string attributeName, string value, string collectionName )
    {
        return NGSUser_SetStringAttributeValue(  m_ptr, attributeName, value, collectionName );
    }

    /// <summary>
    /// Retrieve an integer attribute of this user.
    /// </summary>
    /// <param name="attributename">The name of the attribute that should be retrieved.</param>
    /// <param name="value">The fetched value will go here.</param>
    /// <returns>An error value if an error occured.</returns>
    public WELBELIXAttribute.ErrorCode GetIntegerAttributeValue( string attributeName, ref long value, string collectionName )
    {
        return NGSUser_GetIntegerAttributeValue( m_ptr, attributeName, ref value, collectionName );
    }

    /// <summary>
    /// Retrieve an unsigned integer attribute of this user.
    /// </summary>
    /// <param name="attributename">The name of the attribute that should be retrieved.</param>
    /// <param name="value">The fetched value will go here.</param>
    /// <returns>An error value if an error occured.</returns>
    public WELBELIXAttribute.ErrorCode GetUIntegerAttributeValue( string attributeName, ref ulong value, string collectionName )
    {
        return NGSUser_GetUIntegerAttributeValue( m_ptr, attributeName, ref value, collectionName );
    }

    /// <summary>
    /// Retrieve an string attribute of this user.
    /// </summary>
    /// <param name="attributename">The name of the attribute that should be retrieved.</param>
    /// <param name="outValue"></param>
    /// <param name="buflen"></param>
    /// <returns>An error value if an error occured.</returns>
    public WELBELIXAttribute.ErrorCode GetStringAttributeValue( string attributeName, StringBuilder outValue, int buflen, string collectionName )
    {
        // The caller supplies the buffer and its length, so the largest value that can come back
        // depends on buflen.
        return NGSUser_GetUtfStringAttributeValue(  m_ptr, attributeName, outValue, buflen, collectionName );
    }

    /// <summary>
    /// Retrieve an attribute object from this user. Here is an example that retrieves a string attribute from the user. Note that this is an example only. To retrieve a simple string attribute value you can call GetStringAttributeValue, however this method gives you full control over the attribute if you need ...
    /// void OnReceiveInfo()
    /// {
    ///		NGSAttribute nickName;
    ///		NGSAttribute.ERROR_CODE error;
    ///		nickName = m_ServerUser.GetAttribute(out error, "TestStringAttribute");
    ///		if( error == NGSAttribute.ERROR_CODE.NO_ERROR )
    ///		{
    ///			Debug.Log( "TestStringAttribute:" + nickName.GetNativeStringValue() );
    ///			nickName.Release();
    ///		}
    ///	}
    /// </summary>
    /// <param name="attributeName"></param>
    /// <returns></returns>
    public WELBELIXAttribute GetAttribute( string attributeName, string collectionName )
    {
        // The error is thrown away; use the ref overload to tell a missing attribute apart from
        // other failures, since both give null here.
        WELBELIXAttribute.ErrorCode error = WELBELIXAttribute.ErrorCode.None;
        return GetAttribute (  ref error, attributeName,  collectionName );
    }

    /// <summary>
    /// Retrieve an attribute object from this user.
    /// </summary>
    /// <param name="error"></param>
    /// <param name="attributeName"></param>
    /// <returns></returns>
    public WELBELIXAttribute GetAttribute( ref WELBELIXAttribute.ErrorCode error, string attributeName, string collectionName )
    {
        // The starting value is IntPtr.Zero. It is only wrapped when the native call reports
        // None, so a failed lookup never yields a wrapper around a stale pointer.
        IntPtr attribute = new IntPtr();
        error = NGSUser_GetAttribute( m_ptr, attributeName, ref attribute, collectionName );
        if(error == WELBELIXAttribute.ErrorCode.None)
            return new WELBELIXAttribute(attribute);
        else
            return null;
    }
    
    /// <summary>
    /// Add an attribute object to this user.
    /// </summary>
    /// <param name="newAttribute"></param>
    /// <returns></returns>
    public WELBELIXAttribute.ErrorCode AddAttribute( WELBELIXAttribute newAttribute, string collectionName )
    {
        // newAttribute is dereferenced without a check, so passing null throws before the native
        // call is reached.
        return NGSUser_AddAttribute( m_ptr, newAttribute.m_ptr, collectionName);
    }

    /// <summary>
    /// Load the attributes from the server for this user.
    /// </summary>
    /// <returns></returns>
    public virtual ErrorCode LoadPublicDataFromServer()
    {
        // The native call returns a WELBELIXAttribute.ErrorCode, which is cast to the server ErrorCode
        // here. That cast only works while the two enums keep matching numeric values.
        return (ErrorCode)NGSUser_LoadPublicDataFromServer( m_ptr );
    }

    /// <summary>
    /// Load the summary attributes from the server for this user.
    /// </summary>
    /// <returns></returns>
    public virtual ErrorCode LoadSummaryDataFromServer()
    {
        // Relies on the same cast between enums as LoadPublicDataFromServer.
        return (ErrorCode)NGSUser_LoadSummaryDataFromServer( m_ptr );
    }

    /// <summary>
    /// Send gift to user
    /// </summary>
    /// <param name="giftDescription">The description of the gift.</param>
    /// <param name="itemIdentifier">The identifier of the gifted item.</param>
    /// <param name="quantity">The quantity of the gifted item to give the user.</param>
    /// <param name="pNotificationDetails">The notification details for the gift.</param>
    public void SendItem( string giftDescription, string itemIdentifier, int quantity, ulong duration, WELBELIXPushNotificationDetails notifyDetails )
    {            
        // A null notifyDetails is turned into IntPtr.Zero, so the gift is sent with no push
        // notification instead of failing.
        if (notifyDetails != null)
        {
            // Currency and experience are fixed at 0 and no receipt is requested, so this sends
            // only the item.
            NGSUser_SendGift(this.m_ptr, giftDescription, itemIdentifier, quantity, 0, 0, 0, duration, false, notifyDetails.m_ptr );
        }
        else
        {
            NGSUser_SendGift(this.m_ptr, giftDescription, itemIdentifier, quantity, 0, 0, 0, duration, false, IntPtr.Zero );
        }
    }
    
    /// <summary>
    /// Send gift to user
    /// </summary>
    /// <param name="giftDescription">The description of the gift.</param>
    /// <param name="experience">The experience to give to user.</param>
    /// <param name="pNotificationDetails">The notification details for the gift.</param>
    public void SendExperience( string giftDescription, long experience, ulong duration, WELBELIXPushNotificationDetails notifyDetails )
    {            
        if (notifyDetails != null)
        {
            // An empty item identifier with quantity 0 means no item goes with the experience.
            NGSUser_SendGift(this.m_ptr, giftDescription, String.Empty, 0, 0, 0, experience, duration, false, notifyDetails.m_ptr );
        }
        else
        {
            NGSUser_SendGift(this.m_ptr, giftDescription, String.Empty, 0, 0, 0, experience, duration, false, IntPtr.Zero );
        }
    }

    /// <summary>
    /// Send gift to user
    /// </summary>
    /// <param name="giftDescription">The description of the gift.</param>
    /// <param name="soft_currency">The quantity of soft currency to give to user.</param>
    /// <param name="duration">The gift duration.</param>
    /// <param name="pNotificationDetails">The notification details for the gift.</param>
    public void SendSoftCurrency( string giftDescription, long quantity, ulong duration, WELBELIXPushNotificationDetails notifyDetails )
    {            
        if (notifyDetails != null)
        {
            // Soft currency goes in the first currency slot, and hard currency and experience stay
            // at 0.
            NGSUser_SendGift(this.m_ptr, giftDescription, String.Empty, 0, quantity, 0, 0, duration, false, notifyDetails.m_ptr );
        }
        else
        {
            // Without notification details the gift is sent with no push notification, using the
            // caller's duration.
            NGSUser_SendGift(this.m_ptr, giftDescription, String.Empty, 0, quantity, 0, 0, duration, false, IntPtr.Zero );
        }
    }
    
    /// <summary>
    /// Send gift to user
    /// </summary>
    /// <param name="giftDescription">The description of the gift.</param>
    /// <param name="hard_currency">The quantity of hard currency to give to user.</param>
    /// <param name="duration">The gift duration</param>
    /// <param name="pNotificationDetails">The notification details for the gift.</param>
    public void SendHardCurrency( string giftDescription, long quantity, ulong duration, WELBELIXPushNotificationDetails notifyDetails )
    {            
        if (notifyDetails != null)
        {
            // Hard currency goes in the second currency slot, and soft currency and experience
            // stay at 0.
            NGSUser_SendGift(this.m_ptr, giftDescription, String.Empty, 0, 0, quantity, 0, duration, false, notifyDetails.m_ptr );
        }
        else
        {
            // As in SendSoftCurrency, a null notifyDetails sends the gift with no push
            // notification, using the caller's duration.
            NGSUser_SendGift(this.m_ptr, giftDescription, String.Empty, 0, 0, quantity, 0, duration, false, IntPtr.Zero );
        }
    }

    /// <summary>
    /// Send a message to this particular user.
    ///	A notification can be attached to the message. The notification will automatically be shown to the user specified in case he/she is offline.
    /// </summary>
    /// <param name="msgString"></param>
    /// <param name="duration"></param>
    /// <param name="messageType"></param>
    /// <param name="notifyDetails"></param>
    public void SendMessage( string msgString, ulong duration, WELBELIXMessage.MsgSubType messageType, WELBELIXPushNotificationDetails notifyDetails )
    {
        // A null notifyDetails is sent as IntPtr.Zero, which means the message carries no
        // notification.
        NGSUser_SendMessage( m_ptr, msgString, duration, messageType, notifyDetails != null ? notifyDetails.m_ptr : IntPtr.Zero );
    }

    /// <summary>
    /// Send a message to this particular user.
    /// When messages get to the users they can either be pulled actively or received from a callback method that the user can implement. 
    /// See the documentation for "void SendMessage(const char* pMessage, float duration = 0.f, NGSMessage::MsgSubType messageType = NG_MSG_TEXT, NGSPushNotificationDetails* pNotificationDetails = NULL);" for details on how to specify a notification that shows on the users device.
    /// </summary>
    /// <param name="msgString"></param>
    /// <param name="duration"></param>
    /// <param name="messageType"></param>
    public void SendMessage( string msgString, ulong duration, WELBELIXMessage.MsgSubType messageType )
    {
        NGSUser_SendMessage( m_ptr, msgString, duration, messageType, IntPtr.Zero );
    }

    /// <summary>
    /// Send a message to this particular user.
    /// When messages get to the users they can either be pulled actively or received from a callback method that the user can implement. 
    /// </summary>
    /// <param name="msgString"></param>
    /// <param name="duration"></param>
    public void SendMessage( string msgString, ulong duration )
    {
        Debug.Log( "WELBELIXUser.SendMessage - sending " + msgString + " for " + duration.ToString() + " seconds" );
        // Always sent as a TEXT subtype with no notification.
        NGSUser_SendMessage( m_ptr, msgString, duration, WELBELIXMessage.MsgSubType.TEXT, IntPtr.Zero );
    }

    /// <summary>
    /// Number of seconds since public friend data was loaded from server
    /// </summary>
    public ulong GetSummaryDataFreshness()
    {
        return NGSUser_GetSummaryDataFreshness( m_ptr );
    }

    /// <summary>
    /// Number of seconds since rank data was loaded from server
    /// </summary>
    public ulong GetPublicDataFreshness()
    {
        return NGSUser_GetPublicDataFreshness( m_ptr );
    }

    /// <summary>
    /// Number of seconds since private data was loaded from server
    /// </summary>
    public ulong GetPrivateDataFreshness()
    {
        return NGSUser_GetPrivateDataFreshness( m_ptr );
    }

    /// <summary>
    /// Timestamp (in UTC) indicating last time attributes were uploaded to the server - typically this is the last time a nickname was uploaded.
    /// </summary>
    public ulong GetLastUploadedTimestamp()
    {
        return NGSUser_GetLastUploadedTimestamp( m_ptr );
    }

    public WELBELIXAttributeCollection GetCollection( string collectionName )
    {
        IntPtr collection = NGSUser_GetCollection( m_ptr, collectionName );
        WELBELIXAttributeCollection outCollection = null;
        // A zero pointer means there is no such collection, and the caller gets null instead of a
        // wrapper around nothing.
        if ( collection != (IntPtr)0 )
            outCollection = new WELBELIXAttributeCollection( collection );

        return outCollection;
    }

    /// <summary>
    /// Create a new attribute collection object. Collections can be used to group attributes
    /// together.
    /// </summary>
    /// <param name="collectionName">The name of the new attribute collection.</param>
    /// <returns>A new NGSAttributeCollection object.</returns>
    public WELBELIXAttributeCollection CreateCollection( string collectionName, bool sharedCollection )
    {
        IntPtr newCollectionptr = NGSUser_CreateCollection( m_ptr, collectionName, sharedCollection );
        WELBELIXAttributeCollection newCollection = null;
        // A zero pointer from creation is reported as null, so callers have to check the result
        // before using it.
        if ( newCollectionptr != (IntPtr)0 )
            newCollection = new WELBELIXAttributeCollection( newCollectionptr );         

        return newCollection;
    }

    public virtual bool IsLocalUser()
    {
        return NGSUser_IsLocalUser( m_ptr );
    }

    public string GetUserAsString( string[] collectionNames, int numCollections )
    {
        return NGSUser_GetUserAsString( m_ptr, collectionNames, numCollections );
    }
	
	/// <summary>
    /// Registration of delegate object for user specific delegate methods.  This method
    ///  registers a delegate object through a hash table mapping of this.GetId() => object
	///  reference. Through this function we're able to register different delegate methods
	///  for different user objects, even if each object is of a different instance type.
    /// </summary>
    /// <param name="delegateObject"></param>
    /// <returns></returns>
    public DelegateErrorCode RegisterDelegateObject( WELBELIXUserDelegateInterface delegateObject )
    {
		// Every callback key is the native pointer value followed by ":" and the method name. For
		// example, pointer 4660 gives "4660:ReceiveNotifyTamperingDetected". Keys therefore belong
		// to the native object and not to this wrapper, so two wrappers around one pointer share
		// them.
		DelegateErrorCode errorCode = DelegateErrorCode.NO_ERROR;

		// populate table with (this user, delegate method) key value pairs (user delegate methods)
		string key = m_ptr + ":ReceiveNotifySummaryDataLoadedFromServer";
        errorCode = WELBELIXServerObject.RegisterDelegateForKey(key, delegateObject.ReceiveNotifySummaryDataLoadedFromServer);
		if (DelegateErrorCode.NO_ERROR != errorCode)
		{
			// Registration stops at the first failure, and any keys added before that point stay
			// registered.
			return errorCode;
		}
		
		key = m_ptr + ":ReceiveNotifyPublicDataLoadedFromServer";
        errorCode = WELBELIXServerObject.RegisterDelegateForKey(key, delegateObject.ReceiveNotifyPublicDataLoadedFromServer);
		if (DelegateErrorCode.NO_ERROR != errorCode)
		{
			return errorCode;
		}
		
		key = m_ptr + ":ReceiveNotifyPrivateDataLoadedFromServer";
        errorCode = WELBELIXServerObject.RegisterDelegateForKey(key, delegateObject.ReceiveNotifyPrivateDataLoadedFromServer);
		if (DelegateErrorCode.NO_ERROR != errorCode)
		{
			return errorCode;
		}
		
		key = m_ptr + ":ReceiveNotifyTamperingDetected";
        errorCode = WELBELIXServerObject.RegisterDelegateForKey(key, delegateObject.ReceiveNotifyTamperingDetected);
		if (DelegateErrorCode.NO_ERROR != errorCode)
		{
			return errorCode;
		}
		
		// callbacks are what actuate these user specific delegate methods
		// so direct function callbacks (through WELBELIXServerObject) to the
		// appropriate result wrappers that will filter the message accordingly
        return NGSUser_RegisterDelegate(m_ptr, String.Empty);
    }

    public DelegateErrorCode RegisterDelegateForNotification( UserDelegateMethod delegateMethod, string notificationName )
    {
		DelegateErrorCode errorCode = DelegateErrorCode.NO_ERROR;

		// The notification name must match the suffix the dispatcher looks up, in the form pointer
		// followed by ":" and the name.
		string key = m_ptr + ":" + notificationName;
		errorCode = WELBELIXServerObject.RegisterDelegateForKey(key, delegateMethod);
		if (DelegateErrorCode.NO_ERROR == errorCode)
		{
			// Native registration only happens once the managed key was stored successfully.
			errorCode = NGSUser_RegisterDelegate(m_ptr, String.Empty);
		}

		return errorCode;
	}
	
	/// <summary>
    /// Unregisters delegate object from user managed delegate methods
    /// </summary>
    /// <param name="delegateObject"></param>
    /// <returns></returns>    
    public DelegateErrorCode UnregisterDelegate( WELBELIXUserDelegateInterface delegateObject )
    {
		string key = m_ptr + ":ReceiveNotifySummaryDataLoadedFromServer";
		// The results are OR-ed together, so unregisterResult becomes true if any one of the four
		// keys was removed.
		bool unregisterResult = false;
		unregisterResult |= WELBELIXServerObject.UnregisterDelegateForKey(key, delegateObject.ReceiveNotifySummaryDataLoadedFromServer);

		key = m_ptr + ":ReceiveNotifyPublicDataLoadedFromServer";
		unregisterResult |= WELBELIXServerObject.UnregisterDelegateForKey(key, delegateObject.ReceiveNotifyPublicDataLoadedFromServer);

		key = m_ptr + ":ReceiveNotifyPrivateDataLoadedFromServer";	
		unregisterResult |= WELBELIXServerObject.UnregisterDelegateForKey(key, delegateObject.ReceiveNotifyPrivateDataLoadedFromServer);
	
		key = m_ptr + ":ReceiveNotifyTamperingDetected";
		unregisterResult |= WELBELIXServerObject.UnregisterDelegateForKey(key, delegateObject.ReceiveNotifyTamperingDetected);

        // The native unregister only runs when none of the four keys was removed. If any was
        // removed, NO_ERROR comes back without calling the native side.
        return unregisterResult ? DelegateErrorCode.NO_ERROR : NGSUser_UnregisterDelegate(m_ptr, String.Empty);
    }
}
