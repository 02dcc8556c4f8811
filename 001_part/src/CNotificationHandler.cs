/*
 * Implements both callback interfaces with handlers that only write a fixed message to the Unity
 * console; no handler reads its arguments or keeps state. Each WELBELIXBaseDelegateInterface
 * handler is virtual and returns true, so a subclass can override just the events it needs and
 * inherit the logging for the rest. The two server-object notifications are not virtual, so a
 * subclass cannot override them.
 */
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// A sample demonstrates deriving WELBELIXBaseDelegateInterface by inheritance
/// </summary>
public class CNotificationHandler : WELBELIXBaseDelegateInterface, WELBELIXServerObjectDelegateInterface
{
	#region WELBELIXServerObjectDelegateInterface
	
    // WELBELIXServerObjectDelegateInterface
    public void ReceiveNotifyObjectFinishedSendToServer(WELBELIXServerObject srcObject)
    {
        // The text logged here carries the class prefix, which tells it apart from the unprefixed
        // line logged by the IntPtr overload near the end of the class.
        UnityEngine.Debug.Log("CNotificationHandler.HandleObjectFinishedSendToServer");
    }

    /// <summary>
    /// srcObject is not read; only the fixed message is logged.
    /// </summary>
    public void ReceiveNotifyObjectFinishedGetFromServer(WELBELIXServerObject srcObject)
    {
        UnityEngine.Debug.Log("CNotificationHandler.HandleObjectFinishedGetFromServer");
    }
	#endregion
	

	#region WELBELIXBaseDelegateInterface
    /// <summary>
    /// code and snType are not inspected, so the login is logged and true is returned whatever
    /// values arrive.
    /// </summary>
    public virtual bool HandleUserLogin(int code,int snType)
    {
        UnityEngine.Debug.Log ("HandleUserLogin");
        return true; 
    }
	
    /// <summary>
    /// Returns true even when success is false, so a caller cannot tell a failed logout from the
    /// return value.
    /// </summary>
    public virtual bool HandleUserLogout(bool success, int snType)
    {
        UnityEngine.Debug.Log ("HandleUserLogout");
        return true; 
    }
	
    public virtual bool HandlePrimaryUserLogout()
    {
        UnityEngine.Debug.Log ("HandlePrimaryUserLogout");
        return true; 
    }
	
    public virtual bool HandlePrimaryUserChanged(int snType)
    {
        UnityEngine.Debug.Log ("HandlePrimaryUserChanged");
        return true; 
    }
	
    /// <summary>
    /// The success flag is ignored here, as it is in every other handler below that takes one.
    /// </summary>
    public virtual bool HandleFriendListUpdate(bool success, int snType)
    {
        UnityEngine.Debug.Log ("HandleFriendListUpdate");
        return true; 
    }
	
    public virtual bool HandleRandomNonFriendListUpdate(bool success, int snType)
    {
        UnityEngine.Debug.Log ("HandleRandomNonFriendListUpdate");
        return true; 
    }	
	
    /// <summary>
    /// This handler and the session, server and version error handlers after it take no arguments
    /// and do nothing but log.
    /// </summary>
    public virtual bool HandleSessionInvalid()
    {
        UnityEngine.Debug.Log ("HandleSessionInvalid");
        return true; 
    }
	
    public virtual bool HandleSessionError()
    {
        UnityEngine.Debug.Log ("HandleSessionError");
        return true; 
    }
	
    public virtual bool HandleGenericServerError()
    {
        UnityEngine.Debug.Log ("HandleGenericServerError");
        return true; 
    }
	
    public virtual bool HandleServerConnectionError()
    {
        UnityEngine.Debug.Log ("HandleServerConnectionError");
        return true; 
    }
	
    public virtual bool HandleServerConnectionRestore()
    {
        UnityEngine.Debug.Log ("HandleServerConnectionRestore");
        return true; 
    }
	
    public virtual bool HandleVersionInvalid()
    {
        UnityEngine.Debug.Log ("HandleVersionInvalid");
        return true; 
    }
	
    
    /// <summary>
    /// A post result is logged the same way whether it succeeded or not.
    /// </summary>
    public virtual bool HandlePostMessage(bool success, int snType)
    {
        UnityEngine.Debug.Log ("HandlePostMessage");
        return true; 
    }
	
    public virtual bool HandleFriendPicUpdate(bool success, int snType)
    {
        UnityEngine.Debug.Log ("HandleFriendPicUpdate");
        return true; 
    }

    public virtual bool HandleReportAchievement(bool success)
    {
        UnityEngine.Debug.Log ("HandleReportAchievement");
        return true; 
    }
    
    public virtual bool HandleReportScore(bool success)
    {
        UnityEngine.Debug.Log ("HandleReportScore");
        return true; 
    }

    /// <summary>
    /// dataConflictCollections is never dereferenced, so a null or empty list does not throw here.
    /// </summary>
    public virtual bool HandleProfileLoaded(bool success, ArrayList dataConflictCollections)
    {
        UnityEngine.Debug.Log ("HandleProfileLoaded");
        return true; 
    }
    
    /// <summary>
    /// No conflict resolution happens here; an override must handle collectionsWithConflicts
    /// itself.
    /// </summary>
    public virtual bool HandleProfileDataConflict(ArrayList collectionsWithConflicts)
    {
        UnityEngine.Debug.Log ("HandleProfileDataConflict");
        return true; 
    }
    
    /// <summary>
    /// friend is not dereferenced, so a null friend is accepted.
    /// </summary>
    public virtual bool HandleLoadedFriendData(bool success, WELBELIXRemoteUser friend)
    {
        UnityEngine.Debug.Log ("HandleLoadedFriendData");
        return true; 
    }
    
    public virtual bool HandleLoadedAllFriendsData()
    {
        UnityEngine.Debug.Log ("HandleLoadedAllFriendsData");
        return true; 
    }
    
    public virtual bool HandleReceivedEnvelope()
    {
        UnityEngine.Debug.Log ("HandleReceivedEnvelope");
        return true; 
    }
    
    public virtual bool HandlePostEnvelope(bool success)
    {
        UnityEngine.Debug.Log ("HandlePostEnvelope");
        return true; 
    }
        
    public virtual bool HandleAutoPollStart()
    {
        UnityEngine.Debug.Log ("HandleAutoPollStart");
        return true; 
    }
        
    /// <summary>
    /// senderId and msgString are not read.
    /// </summary>
    public virtual bool HandleGenericNotifyMessage(int senderId, string msgString)
    {
        UnityEngine.Debug.Log ("HandleGenericNotifyMessage");
        return true; 
    }

    /******************** Push Notification *********************/
    public virtual bool HandleReceivePushNotification(bool gameLaunchedByNotification, string notificatonText)
    {
        UnityEngine.Debug.Log ("HandleReceivePushNotification");
        return true; 
    }
    /// <summary>
    /// The launch flag and notification text are ignored, as in the push handler above.
    /// </summary>
    public virtual bool HandleReceiveLocalNotification(bool gameLaunchedByNotification, string notificatonText)
    {
        UnityEngine.Debug.Log ("HandleReceiveLocalNotification");
        return true; 
    }
    
    public virtual bool HandleGameCenterAppLogin(bool isAuthenticated)
    {
        UnityEngine.Debug.Log ("HandleGameCenterAppLogin");
        return true; 
    }

    /// <summary>
    /// Receives a raw native pointer rather than a wrapped object; the pointer is neither
    /// dereferenced nor stored.
    /// </summary>
    public virtual void HandleObjectFinishedGetFromServer(System.IntPtr pServerObject)
    {
        UnityEngine.Debug.Log("HandleObjectFinishedGetFromServer");
    }

    public virtual void HandleObjectFinishedSendToServer(System.IntPtr pServerObject)
    {
        UnityEngine.Debug.Log("HandleObjectFinishedSendToServer");
    }

    #endregion //WELBELIXBaseDelegateInterface
}
