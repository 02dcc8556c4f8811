// Stand-in for Samsung's Magnet (Chord) local multiplayer plug-in (AndroidMagnet, MagnetCallbacks):
// the Magnet service is not on this device, so it never connects, lists no user or channel, and
// creating or joining a channel fails; init reports it unavailable through the availability
// callback; the game's other calls are logged.
using System.Collections.Generic;
using UnityEngine;

public static class AndroidMagnet
{
	public class UserInfo
	{
		public string node;
		public string nick;
		public string channel;
		public int state;
		public string metadata;
		public bool suspended;
	}

	public class ChannelInfo
	{
		public string name;
		public string tag;
		public int state;
	}

	/// <summary>This device's user: not connected, in no channel.</summary>
	public static UserInfo CURRENT_USER = new UserInfo();

	public static void doInitCallbacks() { }

	public static void init(string serviceName, int maxPlayers, string applicationName)
	{
		logGeneric("Magnet service not available on this device");
		if (MagnetCallbacks.MAGNET_AVAILABILITY_CALLBACK != null)
			MagnetCallbacks.MAGNET_AVAILABILITY_CALLBACK(false);
	}

	public static bool isMagnetConnected() { return false; }
	public static void onUpdate(int elapsedMilliseconds) { }
	public static List<UserInfo> getUserListCopy(bool includeSelf) { return new List<UserInfo>(); }
	public static List<ChannelInfo> getChannelList() { return new List<ChannelInfo>(); }
	public static bool createChannel(string tag) { return false; }
	public static bool joinChannel(string channelId) { return false; }
	public static void leaveChannel(string channelId) { }
	public static void sendPacket(byte[] packet, int length) { }
	public static void setMyMetadata(string metadata) { CURRENT_USER.metadata = metadata; }
	public static void setNick(string nick) { CURRENT_USER.nick = nick; }

	public static void onAppResume() { }
	public static void onAppSuspend() { }
	public static void onUserBusy() { }
	public static void onEnterMenus() { }
	public static void onEnterSinglePlayer() { }
	public static void onSeekingPlayersForLocalMP() { }
	public static void onStartedLocalMP() { }
	public static void onEnterOnlineMP() { }
	public static void onQuitGame() { }
	public static void destroyBeforeExit() { }

	public static void log(string message) { Debug.Log("Magnet: " + message); }
	public static void logGeneric(string message) { Debug.Log("Magnet: " + message); }
}

/// <summary>The game's handlers for the Magnet service's events.</summary>
public static class MagnetCallbacks
{
	public delegate void d_magnetAvailablilityCallbackPublic(bool available);
	public delegate void d_standardUserStateCallback(string node, string nick);
	public delegate void d_onIncomingRawPacketPublic(byte[] data, string peerId);
	public delegate void d_joinFailedCallback(string channelId);
	public delegate void d_connectionLostCallback();
	public delegate void d_channelEmptyCallback();
	public delegate void d_channelCreationResultCallbackPublic();
	public delegate void d_channelCreatedCallback(string channel, string nick, string tag);

	public static d_magnetAvailablilityCallbackPublic MAGNET_AVAILABILITY_CALLBACK;
	public static d_standardUserStateCallback USER_LOGGED_IN_CALLBACK;
	public static d_standardUserStateCallback USER_LOGGED_OUT_CALLBACK;
	public static d_onIncomingRawPacketPublic ON_INCOMING_RAW_PACKET;
	public static d_joinFailedCallback JOIN_FAILED_CALLBACK;
	public static d_connectionLostCallback CONNECTION_LOST_CALLBACK;
	public static d_channelEmptyCallback CHANNEL_EMPTY_CALLBACK;
	public static d_channelCreationResultCallbackPublic MY_CHANNEL_CREATED_SUCCESSFULLY_CALLBACK;
	public static d_channelCreationResultCallbackPublic CHANNEL_CREATION_MAGNET_UNAVAILABLE_CALLBACK;
	public static d_channelCreatedCallback OTHER_USER_CREATED_CHANNEL_CALLBACK;
}
