// Stand-in for the Game Center plug-in (Prime31's GameCenterBinding, GameCenterManager and the
// multiplayer ones): Game Center is not available on this device and no player is signed in, so
// the game's own availability checks take their "not available" branch; requests are logged and
// get no reply.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameCenterPlayer
{
	public string playerId;
	public string alias;
	public bool isFriend;
}

public class GameCenterScore
{
	public string alias;
	public long value;
	public int rank;
	public bool isFriend;
}

public static class GameCenterBinding
{
	public static bool isGameCenterAvailable() { return false; }
	public static bool isPlayerAuthenticated() { return false; }
	/// <summary>No player is signed in, so there is no id or alias.</summary>
	public static string playerIdentifier() { return null; }
	public static string playerAlias() { return null; }

	public static void authenticateLocalPlayer() { Log("authenticateLocalPlayer"); }
	public static void retrieveFriends(bool loadProfileImages, bool loadProfileImagesAsThumbnails) { Log("retrieveFriends"); }
	public static void loadPlayerData(string[] playerIds, bool loadProfileImages, bool loadProfileImagesAsThumbnails) { Log("loadPlayerData"); }
	public static void loadProfilePhotoForLocalPlayer() { Log("loadProfilePhotoForLocalPlayer"); }

	internal static void Log(string request)
	{
		Debug.Log("Game Center not available: " + request);
	}
}

/// <summary>The object that Game Center's replies reach; its events tell the game.</summary>
public class GameCenterManager : MonoBehaviour
{
	public static event Action playerAuthenticated;
	public static event Action<string> playerFailedToAuthenticate;
	public static event Action playerLoggedOut;
	public static event Action<List<GameCenterPlayer>> playerDataLoaded;
	public static event Action<string> loadPlayerDataFailed;
	public static event Action<string> profilePhotoLoaded;
	public static event Action<string> profilePhotoFailed;
	public static event Action<List<GameCenterScore>> scoresLoaded;
	public static event Action<string> retrieveScoresFailed;
}

public static class GameCenterMultiplayerBinding
{
	public static void showMatchmakerWithMinMaxPlayers(int minPlayers, int maxPlayers) { GameCenterBinding.Log("showMatchmakerWithMinMaxPlayers"); }
	public static void showFriendRequestController(string message, string[] recipients) { GameCenterBinding.Log("showFriendRequestController"); }
	public static void findAllActivityForPlayerGroup(int playerGroup) { GameCenterBinding.Log("findAllActivityForPlayerGroup"); }
	/// <summary>No match, so no player is connected.</summary>
	public static string[] getAllConnectedPlayerIds() { return new string[0]; }
	public static void enableVoiceChat(bool enabled) { GameCenterBinding.Log("enableVoiceChat"); }
	public static void addAndStartVoiceChatChannel(string channelName) { GameCenterBinding.Log("addAndStartVoiceChatChannel"); }
	public static void receiveUpdates(string channelName, bool receive) { GameCenterBinding.Log("receiveUpdates"); }
}

/// <summary>The object that Game Center's multiplayer replies reach.</summary>
public class GameCenterMultiplayerManager : MonoBehaviour
{
}
