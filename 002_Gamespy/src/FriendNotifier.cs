/*
 * Turns WELBELIX user notifications into alert pop-ups. The three load callbacks each show a
 * success or failure message that names the remote user, and on failure the error code is
 * appended. The tampering callback reports the user whatever its status. No state is kept between
 * calls.
 */
using UnityEngine;

/// <summary>
/// Receives WELBELIX load and tampering notifications and reports each one as a pop-up.
/// </summary>
public class FriendNotifier :  WELBELIXUserDelegateInterface {

	  public FriendNotifier(){}
	
	  public void ReceiveNotifySummaryDataLoadedFromServer(WELBELIXUser srcObject, WELBELIXServerObject.ErrorCode error)
	  {
	    // The cast assumes these notifications come only for remote users. Any other WELBELIXUser
	    // would throw InvalidCastException here.
	    WELBELIXRemoteUser remote = (WELBELIXRemoteUser)srcObject;
	    if( error == WELBELIXServerObject.ErrorCode.SUCCESS )
	    {
	        WELBELIXPlatform.ShowGenericAlertPopup("User " + remote.GetNickName() +" Summary Data Loaded");
	    }
	    else
	    {
	        WELBELIXPlatform.ShowGenericAlertPopup("User " + remote.GetNickName() +" Error when Summary Data Loaded - Error = "+error);
	    }
	  }
	
	  /// <summary>
	  /// Same pattern as the summary callback: only SUCCESS counts as loaded, and every other code
	  /// takes the error branch and prints that code.
	  /// </summary>
	  public void ReceiveNotifyPublicDataLoadedFromServer(WELBELIXUser srcObject, WELBELIXServerObject.ErrorCode error)
	  {
	    WELBELIXRemoteUser remote = (WELBELIXRemoteUser)srcObject;
	    if( error == WELBELIXServerObject.ErrorCode.SUCCESS )
	    {
	        WELBELIXPlatform.ShowGenericAlertPopup("User " + remote.GetNickName() +" Public Data Loaded");
	    }
	    else
	    {
	        WELBELIXPlatform.ShowGenericAlertPopup("User " + remote.GetNickName() +" Error when Public Data Loaded - Error = "+error);
	    }
	  }
	
	  public void ReceiveNotifyPrivateDataLoadedFromServer(WELBELIXUser srcObject, WELBELIXServerObject.ErrorCode error)
	  {
	    WELBELIXRemoteUser remote = (WELBELIXRemoteUser)srcObject;
	    if( error == WELBELIXServerObject.ErrorCode.SUCCESS )
	    {
	        WELBELIXPlatform.ShowGenericAlertPopup("User " + remote.GetNickName() +" Private Data Loaded");
	    }
	    else
	    {
	        WELBELIXPlatform.ShowGenericAlertPopup("User " + remote.GetNickName() +" Error when Private Data Loaded - Error = "+error);
	    }
	  }
	
	  /// <summary>
	  /// resultStatus is not inspected, so every tampering notification produces a pop-up; there is
	  /// no cast here, so any WELBELIXUser is accepted, not only remote ones.
	  /// </summary>
	  public void ReceiveNotifyTamperingDetected(WELBELIXUser srcUser, 
	    WELBELIXServerObject.ErrorCode resultStatus)
	  {
	    WELBELIXPlatform.ShowGenericAlertPopup("User " + srcUser.GetNickName() +" Tampering Detected");
	  }
	
}
