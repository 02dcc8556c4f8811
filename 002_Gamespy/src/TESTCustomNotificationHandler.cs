using System;
using UnityEngine;

/// <summary>
/// The test screen's notification handler: keeps the last notifications as log lines, each
/// network's login state and message, and the busy flags of the screen's tabs.
/// </summary>
public class TESTCustomNotificationHandler : CNotificationHandler, WELBELIXLocalUserDelegateInterface, WELBELIXUserDelegateInterface
{
	/// <summary>
	/// The log is a ring of notifyMessageCount lines; notifyMsgIndex is the newest.
	/// </summary>
	public int notifyMessageCount = 10;
	public int notifyMsgIndex = 0;
	public string[] notifyMessage;

	public bool[] loginState;
	public string[] loginMessage;

	public string contentTestMessage = "";
	public bool dataTestProccessing = false;
	public bool loadAllFriendsData = false;

	private bool contentRequested = false;
	private string content = "";

	/// <summary>
	/// One login slot for each social interface added before the handler is made.
	/// </summary>
	public TESTCustomNotificationHandler()
	{
		notifyMessage = new string[notifyMessageCount];
		int networks = WELBELIXPlatform.getNumSocialInterfaces();
		loginState = new bool[networks];
		loginMessage = new string[networks];
		for (int i = 0; i < networks; i++)
		{
			loginMessage[i] = "Logged out";
		}
	}

	/// <summary>
	/// Set when a content request starts; reads false again once the content manager is idle.
	/// </summary>
	public bool contentProccessing
	{
		get
		{
			FinishContentRequest();
			return contentRequested;
		}
		set { contentRequested = value; }
	}

	/// <summary>
	/// The content tab's text; once a get has ended, its response, the file.
	/// </summary>
	public string contentText
	{
		get
		{
			FinishContentRequest();
			return content;
		}
		set { content = value; }
	}

	/// <summary>
	/// Once the content manager is idle again, ends the request: a get's response fills the text
	/// (an upload's or a delete's is empty).
	/// </summary>
	void FinishContentRequest()
	{
		if (contentRequested && WELBELIXContentManager.GetContentManagerStatus() == WELBELIXContentManager.ContentManagerStatus.CMS_IDLE)
		{
			contentRequested = false;
			contentTestMessage += " done";
			byte[] data = new byte[WELBELIXContentManager.GetResponseLength()];
			WELBELIXContentManager.GetResponseData(data);
			if (data.Length > 0)
				content = new string(Array.ConvertAll(data, b => (char)b));
		}
	}

	void AddMessage(string message)
	{
		notifyMsgIndex = (notifyMsgIndex + 1) % notifyMessageCount;
		notifyMessage[notifyMsgIndex] = message;
		Debug.Log(message);
	}

	void SetLogin(int snType, bool loggedIn, string message)
	{
		if (snType >= 0 && snType < loginState.Length)
		{
			loginState[snType] = loggedIn;
			loginMessage[snType] = message;
		}
		AddMessage(message + " (network " + snType + ")");
	}

	/// <summary>
	/// A login loads the network's friends and, as GServeManager does, gives the avatar its message queue.
	/// </summary>
	public void ReceiveNotifyUserLogin(WELBELIXLocalUser user, WELBELIXServerObject.ErrorCode socialNetworkResultCode, int snType)
	{
		bool success = socialNetworkResultCode == WELBELIXServerObject.ErrorCode.SUCCESS;
		SetLogin(snType, success, success ? "Logged in" : "Login failed: " + socialNetworkResultCode);
		if (!success)
			return;
		user.LoadFriendListFromServer(snType);
		WELBELIXMessageQueue queue = user.GetMessageQueue();
		if (queue == null)
			user.SetMessageQueue(WELBELIX.CreateMessageQueue("Game", TESTGServer.GAME_APP_ID, "Avatar", user.GetAvatarID()));
		else if (queue.GetRecipientId() != user.GetAvatarID())
			queue.Reset("Game", TESTGServer.GAME_APP_ID, "Avatar", user.GetAvatarID());
	}

	public void ReceiveNotifyFriendListUpdated(WELBELIXLocalUser user, WELBELIXServerObject.ErrorCode socialNetworkResultCode, int snType)
	{
		AddMessage("Friend list updated: " + socialNetworkResultCode + " (network " + snType + ")");
	}

	public void ReceiveNotifyUserChanged(WELBELIXLocalUser user, WELBELIXRemoteUser newUser, int snType)
	{
		AddMessage("User changed (network " + snType + ")");
	}

	public void ReceiveNotifyLoggedOutOfNetwork(WELBELIXLocalUser user, WELBELIXServerObject.ErrorCode socialNetworkResultCode, int snType)
	{
		SetLogin(snType, false, "Logged out");
	}

	public void ReceiveNotifyLoggedOutOfAllNetworks(WELBELIXLocalUser user)
	{
		for (int i = 0; i < loginState.Length; i++)
		{
			loginState[i] = false;
			loginMessage[i] = "Logged out";
		}
		AddMessage("Logged out of all networks");
	}

	public void ReceiveNotifySessionConflict(WELBELIXLocalUser user, WELBELIXRemoteUser serverVersionUser, int snType)
	{
		AddMessage("Session conflict (network " + snType + ")");
	}

	public void ReceiveNotifyAvatarConflict(WELBELIXLocalUser user, WELBELIXRemoteUser alternateAvatarUser, int snType)
	{
		AddMessage("Avatar conflict (network " + snType + ")");
	}

	public void ReceiveNotifySessionInvalid(WELBELIXLocalUser user)
	{
		AddMessage("Session invalid");
	}

	public void ReceiveNotifySummaryDataLoadedFromServer(WELBELIXUser srcUser, WELBELIXServerObject.ErrorCode resultStatus)
	{
		AddMessage("Summary data loaded: " + resultStatus);
	}

	public void ReceiveNotifyPublicDataLoadedFromServer(WELBELIXUser srcUser, WELBELIXServerObject.ErrorCode resultStatus)
	{
		AddMessage("Public data loaded: " + resultStatus);
	}

	public void ReceiveNotifyPrivateDataLoadedFromServer(WELBELIXUser srcUser, WELBELIXServerObject.ErrorCode resultStatus)
	{
		AddMessage("Private data loaded: " + resultStatus);
	}

	public void ReceiveNotifyTamperingDetected(WELBELIXUser srcUser, WELBELIXServerObject.ErrorCode resultStatus)
	{
		AddMessage("Tampering detected: " + resultStatus);
	}
}
