/*
 * Runs a two-player match session as a Unity singleton. It subscribes to the Gamespy_AutoMatch and
 * AndroidMagnetWrapper callbacks and walks a state machine in Update, going from FINDING_MATCH
 * through player lookup, profile exchange and loading to GAMEPLAY, and falling back to
 * LOST_CONNECTION or IDLE on timeouts and drops. Raw packets are queued by the static
 * ReceivePacket and drained by RoutePackets only in the profile, loading and gameplay states:
 * admin packets update the shared playerInfo array, and game-channel packets go to PacketEvent
 * subscribers. Each packet carries a 16-byte header written by BuildPacket and read back by the
 * static GetPacket helpers. Slot 0 of playerInfo acts as the local player: it stamps outgoing
 * packets, FinishedLoading marks it loaded, and remote loops start at slot 1.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.Linq;

public class Multiplayer : SingletonMonoBehavior<Multiplayer>
{
	private const float timeSkew = 0.65f;
	/// <summary>
	/// Once the gap to the oldest remote heartbeat passes this many seconds of match time, Update
	/// restarts the slowdown countdown, so IsNetworkSlow stays true for slowdownDuration after the
	/// last late heartbeat.
	/// </summary>
	private const float slowThreshold = 0.975f;
	/// <summary>
	/// A heartbeat gap above this stops the match (isGameRunning false). It is also the gap at
	/// which AdjustTimeStep freezes the clock, because 0.325 + 0.975 = 1.30.
	/// </summary>
	private const float pauseThreshold = 1.30f;
	/// <summary>
	/// Once paused, the match only resumes after the gap falls below this. The gap from 0.65 to
	/// 1.30 works as hysteresis, so the match does not flicker between running and paused.
	/// </summary>
	private const float resumeThreshold = 0.65f;
	/// <summary>
	/// AdjustTimeStep starts to shrink the match clock's step once the heartbeat gap plus this
	/// frame's delta reaches this value.
	/// </summary>
	private const float slowdownThreshold = 0.325f;
	/// <summary>
	/// Seconds that slowTimer is set to whenever the link looks slow or the match is paused.
	/// IsNetworkSlow reports true while it is above zero.
	/// </summary>
	private const float slowdownDuration = 2.0f;
	/// <summary>
	/// Seconds allowed in FINDING_MATCH after an application resume when IsChordEnabled is false;
	/// the Chord case uses 60 instead.
	/// </summary>
	private const float findingMatchDuration = 5.0f;
	/// <summary>
	/// Seconds that Matched allows for the id and alias lookups in MATCHED and GET_PLAYER_IDS
	/// before Update drops to LOST_CONNECTION.
	/// </summary>
	private const float matchingDuration = 15.0f;
	private const float pendingInviteTimeout = 1.0f; // See comments in InviteRequestWasReceived(...)
	// Pop up used for pairing failed
	private AutoMatchStatusPopUp m_AutoMatchStatusPopUp;
	
	public static byte instantiateOnAccess = 0;
	/// <summary>
	/// Update and several queries compare these states with &lt; and &gt;=, so the declaration
	/// order is part of the logic. For example, IsReady is true for READY_TO_LOAD, LOADING,
	/// WAITING_FOR_REMOTE_TO_LOAD and GAMEPLAY.
	/// </summary>
	public enum MultiplayerState
	{
		IDLE,
		LOST_CONNECTION,
		FINDING_MATCH,
		MATCHED,
		GET_PLAYER_IDS,
		INVITED_SET_PROFILE,
		SEND_PLAYER_PROFILE,
		RECEIVE_PLAYER_PROFILES,
		READY_TO_LOAD,
		LOADING,
		WAITING_FOR_REMOTE_TO_LOAD,
		GAMEPLAY
	}
	
	public enum MultiplayerType
	{
		None,
		Gamespy,
		SamsungMagnet
	}
	
	public delegate void OnReceivedPacket(byte[] bytes);

	/// <summary>
	/// Channel 0 is never sent. Channels 1 to 126 are game traffic, which SendPacket and
	/// RoutePackets pass only in late states. Channel 255 carries the admin packets handled by
	/// ProcessAdminPacket.
	/// </summary>
	public enum PacketChannel
	{
		NONE = 0,
		
		GAME_FIRST = 1,
		GAME_LIMIT = 127,
		
		ADMIN = 255
	}
	
	/// <summary>
	/// The numeric values follow declaration order and travel in the header's type field.
	/// HEART_BEAT is 2, and PLAYER_DISCONNECT and DISCONNECT_RECONFIGURE are only built locally by
	/// HandleDisconnects.
	/// </summary>
	public enum PacketType
	{
		PLAYER_PROFILE,
		LOAD_COMPLETE, // From another player to you, saying that they have finished loading
		HEART_BEAT,
		PLAYER_DISCONNECT,
		DISCONNECT_RECONFIGURE, // From the system to you, that a player has disconnected, and the player array has changed
		TEST_DATA
	}

	/// <summary>
	/// FindMultiplayerMatch caps the requested maximum player count at this value.
	/// </summary>
	public static readonly int maximumPlayers = 2;
	
	/// <summary>
	/// Receives game-channel packets from RoutePackets and locally built PLAYER_DISCONNECT and
	/// DISCONNECT_RECONFIGURE packets from HandleDisconnects, each as a full packet with its
	/// 16-byte header still attached.
	/// </summary>
	public event OnReceivedPacket PacketEvent;

	public MultiplayerType multiplayerType = MultiplayerType.None;
	/// <summary>
	/// Node id passed to AndroidMagnetWrapper.InviteOtherPlayer when FindMultiplayerMatch starts a
	/// SamsungMagnet session.
	/// </summary>
	public string targetPlayerNodeId;
	public bool magnetIsInviting;
	
	private MultiplayerState state = MultiplayerState.IDLE;
	
	private bool isVOIPAllowed = false;
	private bool voiceChat = false;
	
	/// <summary>
	/// Filled by the static ReceivePacket at any time and emptied only by RoutePackets, so packets
	/// that arrive in states that do not route stay queued until a routing state is reached.
	/// </summary>
	private List<byte[]> receivedPackets = new List<byte[]>();
	
	private static GameObject gameCenterManager = null;
	private static GameObject gameCenterMultiplayerManager = null;

	/// <summary>
	/// Built by CreatePlayerInfo when a match is found and compacted by HandleDisconnects when
	/// players drop. FindMultiplayerMatch resets it to null, so members that index it without a
	/// null check must not run before a match exists.
	/// </summary>
	private MultiplayerPlayerInfo[] playerInfo = null;
	/// <summary>
	/// Holds the hashIndex of the host as chosen by DetermineHost. It holds playerInfo.Length when
	/// no entry qualified, and -1 before the first choice.
	/// </summary>
	private int hostIndex = -1;
	private bool voiceChatOnStartup = false;
	private byte[] localPlayerProfile = null;

	/// <summary>
	/// Per-player record kept in playerInfo. Its flags are set by the callbacks and by admin
	/// packets, and Update and HandleDisconnects act on them.
	/// </summary>
	private class MultiplayerPlayerInfo
	{
		public byte[] playerProfile;
		public string playerId;
		public string alias;
		public bool isFriend;
		/// <summary>
		/// StableHashCode of playerId. It identifies the sender in every packet header, so every
		/// peer must compute the same value.
		/// </summary>
		public int hashId;
		/// <summary>
		/// Rank of hashId among all players in ascending order, so every peer gets the same
		/// ordering without extra messages.
		/// </summary>
		public int hashIndex;
		public bool disconnected;
		public bool loaded;
		public bool speaking;
		/// <summary>
		/// The sender's own match TimeStamp taken from its last HEART_BEAT, not local time, so it
		/// is compared directly with the local timeStamp.
		/// </summary>
		public float lastReceivedHeartBeat;
	}

	/// <summary>
	/// One cached activity query per player group, used by QueryActivity and Activity. pending
	/// means no count yet, and submitted means the request is the one currently waiting for a
	/// reply.
	/// </summary>
	private class ActivityInfo
	{
		public int playerGroup;
		public int count;
		public bool submitted;
		public bool pending;
	}
	
	private List<ActivityInfo> activityInfo = new List<ActivityInfo>();
	
	public MultiplayerState State
	{
		get
		{
			return this.state;
		}
	}
	
	public bool IsVOIPAllowed
	{
		get
		{
			return this.isVOIPAllowed;
		}
	}
	
	public bool VoiceChat
	{
		get
		{
			return this.voiceChat;
		}
	}
	
	/// <summary>
	/// True when any entry is flagged by PlayerBeganSpeaking, including slot 0. It reads playerInfo
	/// directly, so it needs a match to exist.
	/// </summary>
	public bool PlayerSpeaking
	{
		get
		{
			for (int playerIndex = 0; playerIndex < this.playerInfo.Length; ++playerIndex)
				if (this.playerInfo[playerIndex].speaking)
					return true;
			return false;
		}
	}
	
	/// <summary>
	/// Seconds between outgoing heartbeats while loading and during gameplay.
	/// </summary>
	public float heartBeatPeriod = 0.1f;
	private float heartBeatTimer = 0.0f;

	/// <summary>
	/// Match clock that only advances during GAMEPLAY, by the real frame delta scaled down in
	/// AdjustTimeStep. It is reset to 0 when GAMEPLAY begins and sent in every heartbeat.
	/// </summary>
	float timeStamp = 0;
	/// <summary>
	/// Smallest lastReceivedHeartBeat among remote players (slot 1 and up), so the slowest peer
	/// governs slowing and pausing.
	/// </summary>
	float oldestHeartBeat = 0;
	float timeSinceLastHeartBeat = 0;
	bool isGameRunning = false;
	float slowTimer = 0;
	
	public float TimeStamp
	{
		get
		{
			return this.timeStamp;
		}
	}

	float findingMatchTimer = 0;
	float matchingTimer = 0;

	public bool IsHost
	{
		get
		{
			// Compares the chosen host rank with slot 0's rank. For example, with SamsungMagnet
			// and hashIndex values {0, 1}, hostIndex becomes 0, so only the peer whose own slot
			// has rank 0 reports true.
			return this.hostIndex == this.playerInfo[0].hashIndex;
		}
	}

	float timeStart = 0f;
	float timeDelta = 0f;
	float timeDeltaRatio = 0f;
	
	bool firstFrameAfterResume = false;
	
	float pendingInviteTimer = 0f;
	
	public bool PotentialPendingInvite
	{
		get
		{
			// Armed for pendingInviteTimeout seconds by InviteRequestWasReceived and counted down
			// in Update.
			return this.pendingInviteTimer > 0f;
		}
	}

	/// <summary>
	/// These four arrays snapshot the remote players when GAMEPLAY starts. They survive until
	/// ClearLastPlayer runs, which happens on each new FindMultiplayerMatch or invite.
	/// </summary>
	private string[] lastPlayerAlias = null;
	private string[] lastNonFriendPlayerAlias = null;
	private string[] lastPlayerId = null;
	private string[] lastNonFriendPlayerId = null;

	public string[] LastPlayerAlias
	{
		get
		{
			return this.lastPlayerAlias;
		}
	}
	
	public string[] LastNonFriendPlayerAlias
	{
		get
		{
			return this.lastNonFriendPlayerAlias;
		}
	}

	public string[] LastPlayerId
	{
		get
		{
			return this.lastPlayerId;
		}
	}
	
	public string[] LastNonFriendPlayerId
	{
		get
		{
			return this.lastNonFriendPlayerId;
		}
	}
	
	public void ClearLastPlayer()
	{
		this.lastPlayerAlias = null;
		this.lastNonFriendPlayerAlias = null;
		this.lastPlayerId = null;
		this.lastNonFriendPlayerId = null;
	}
	
	void Awake()
	{
		// Setup runs only when InitInstance returns true. Otherwise, because OnDestroy
		// unsubscribes unconditionally, handlers are never added twice by a second instance.
		if (InitInstance())
		{
			// Set up the game center and game center multiplayer game objects
			if(!Multiplayer.gameCenterManager)
			{
				Multiplayer.gameCenterManager = new GameObject();
				Multiplayer.gameCenterManager.AddComponent<GameCenterManager>();
			}
			if(!Multiplayer.gameCenterMultiplayerManager)
			{
				Multiplayer.gameCenterMultiplayerManager = new GameObject();
				Multiplayer.gameCenterMultiplayerManager.AddComponent<GameCenterMultiplayerManager>();
			}
			
			Gamespy_AutoMatch.callBackFoundMatch += OnFoundMatch;
			Gamespy_AutoMatch.callBackOnMatchMackingCancelled += MatchmakerCancelled;
			Gamespy_AutoMatch.callBackOnDisconnected += OnDisconnected;
			Gamespy_AutoMatch.callBackOnAutoMatchError += OnError;
			Gamespy_AutoMatch.playerDisconnected += PlayerDisconnected;
			
			// Subscribe to callbacks from AndroidMagnetWrapper
			AndroidMagnetWrapper.callbackOnMagnetConnectionLost += OnMagnetConnectionLost;
			AndroidMagnetWrapper.callbackOnPairingStarted += OnPairingStarted;
			AndroidMagnetWrapper.callbackOnPairingFailed += OnPairingFailed;
			AndroidMagnetWrapper.callbackOnPairingCancelled += OnPairingCancelled;
			AndroidMagnetWrapper.callbackOnPairingSuccessful += OnPairingSuccessful;
			AndroidMagnetWrapper.callbackOnValidateInvitation += OnValidateInvitation;
            AndroidMagnetWrapper.callbackOnInvalidState += OnInvalidState;
			
			// Raw packets from the transport arrive through the static ReceivePacket, which
			// forwards them to the current instance's queue.
			MessageHook.SetMessageHandler(new MessageHook.MessageHandler(ReceivePacket));
		
			DontDestroyOnLoad(SingletonMonoBehavior<Multiplayer>.objectInstance);
			// Seeds the real-time clock so the first Update measures a frame delta rather than the
			// time since startup.
			timeStart = Time.realtimeSinceStartup;
		}
	}
	
	void OnApplicationPause(bool pause)
	{
		if (pause == false)
		{
			// Checked and cleared within the next Update. In FINDING_MATCH it rearms the search
			// timer.
			firstFrameAfterResume = true;
		}

		if(pause)
		{
			// When IsChordEnabled is true, going to the background tears the match down through
			// the same path as a lost-player warning.
			if(GameApp.Instance.IsChordEnabled())
			DisconnectMultiplayerMatchAndContinueGameplay();
		}
	}
	
	void OnDestroy()
	{
		Gamespy_AutoMatch.callBackFoundMatch -= OnFoundMatch;
		Gamespy_AutoMatch.callBackOnMatchMackingCancelled -= MatchmakerCancelled;
		Gamespy_AutoMatch.callBackOnDisconnected -= OnDisconnected;
		Gamespy_AutoMatch.callBackOnAutoMatchError -= OnError;
		Gamespy_AutoMatch.playerDisconnected -= PlayerDisconnected;
		// Unsubscribe callbacks
		AndroidMagnetWrapper.callbackOnMagnetConnectionLost -= OnMagnetConnectionLost;
		AndroidMagnetWrapper.callbackOnPairingStarted -= OnPairingStarted;
		AndroidMagnetWrapper.callbackOnPairingFailed -= OnPairingFailed;
		AndroidMagnetWrapper.callbackOnPairingCancelled -= OnPairingCancelled;
		AndroidMagnetWrapper.callbackOnPairingSuccessful -= OnPairingSuccessful;
		AndroidMagnetWrapper.callbackOnInvalidState -= OnInvalidState;
    }
	
	void Update()
	{
	    // Time.realtimeSinceStartup ignores Time.timeScale, so timers keep running while gameplay
	    // time is scaled or paused. The Max guard keeps timeDelta from going negative.
	    float realTimeNow = Time.realtimeSinceStartup;
	    timeDelta = Mathf.Max(0f, realTimeNow - timeStart);
		timeStart = realTimeNow;
	    if (pendingInviteTimer > 0f)
	    {
	        pendingInviteTimer -= timeDelta;
	    }
    
		if (this.state == MultiplayerState.GAMEPLAY)
		{
			// Routing first lets heartbeats received since the last frame refresh
			// lastReceivedHeartBeat before the oldest one is chosen below.
			RoutePackets();
			
			if (playerInfo.Length > 1)
			{
				oldestHeartBeat = playerInfo[1].lastReceivedHeartBeat;
				if (playerInfo.Length > 2)
				{
					for (int playerIndex = 2; playerIndex < playerInfo.Length; ++playerIndex)
					{
						if (oldestHeartBeat > playerInfo[playerIndex].lastReceivedHeartBeat)
						{
							oldestHeartBeat = playerInfo[playerIndex].lastReceivedHeartBeat;
						}
					}
				}
			}
			
	        float deltaStamp = timeDelta;
			// AdjustTimeStep reads timeSinceLastHeartBeat, which is recomputed further down, so it
			// works from the previous frame's gap. For example, a gap of 0.65 gives 1 -
			// 0.325/0.975, so only two thirds of the frame's delta is added to timeStamp.
			AdjustTimeStep(timeStamp, ref deltaStamp);
			timeDeltaRatio = deltaStamp / timeDelta;
			timeStamp += deltaStamp;
			
			float deltaHeartBeat = timeDelta;
			heartBeatTimer -= deltaHeartBeat;

			// Sends one heartbeat per period, stamped with the current match time. The disconnect
			// check piggybacks on the same period, so dropped players are pruned at most every
			// heartBeatPeriod seconds.
			if (heartBeatTimer <= 0)
			{
				SendPacket((uint) PacketChannel.ADMIN, (uint) PacketType.HEART_BEAT, this.timeStamp, null, false);
				heartBeatTimer = heartBeatPeriod;
				HandleDisconnects(true);
			}
			
			// Example: if timeStamp is 5.0 and the oldest remote heartbeat carried 3.5, the gap is
			// 1.5. That is above 1.30, so a running match pauses.
			timeSinceLastHeartBeat = timeStamp - oldestHeartBeat;
			
			// Hysteresis: while running, only gaps above pauseThreshold stop the match. While
			// paused, only gaps below resumeThreshold restart it, and slowTimer stays full so
			// IsNetworkSlow stays true.
			if (isGameRunning)
			{
				if (timeSinceLastHeartBeat > pauseThreshold)
				{
					isGameRunning = false;
				}

				if (timeSinceLastHeartBeat > slowThreshold)
				{
					slowTimer = slowdownDuration;
				}
				else
				{
					slowTimer -= timeDelta;
				}
			}
			else
			{
				if (timeSinceLastHeartBeat < resumeThreshold)
				{
					isGameRunning = true;
				}
				else
				{
					slowTimer = slowdownDuration;
				}
			}
		}
		else if (this.state == MultiplayerState.FINDING_MATCH)
		{
			// FindMultiplayerMatch sets the timer to 0, so the countdown below does nothing until
			// a resume frame arms it. The search therefore only times out after the app has been
			// paused and resumed.
			if (firstFrameAfterResume)
			{
				if (GameApp.Instance.IsChordEnabled())
					findingMatchTimer = 60f;
				else
					findingMatchTimer = findingMatchDuration;
			}
			else if (findingMatchTimer > 0)
			{
				findingMatchTimer -= timeDelta;
				if (findingMatchTimer <= 0)
				{
					DisconnectMultiplayerMatch();
				}
			}
		}
		else if (this.state == MultiplayerState.MATCHED)
		{
			// use game coder API to get the player ids, and the player aliases
			
			bool allFound = true;
			
			// Waits until every slot has a non-empty playerId. AddPlayerInfo fills these slots
			// from the invite path.
			for (int playerIndex = 0; playerIndex < this.playerInfo.Length; ++playerIndex)
			{
				if (this.playerInfo[playerIndex].playerId == null || this.playerInfo[playerIndex].playerId.Length == 0)
				{
					// the player isn't fully looked up yet.  wait a little longer
					allFound = false;
				}
			}
			
			if (allFound)
			{
				string[] playerIdList = new string[this.playerInfo.Length];
				for (int playerIndex = 0; playerIndex < this.playerInfo.Length; ++playerIndex)
				{
					playerIdList[playerIndex] = this.playerInfo[playerIndex].playerId;
				}
				
				// Requests aliases for all ids. PlayerDataLoaded fills them in while the state is
				// GET_PLAYER_IDS.
				GameCenterBinding.loadPlayerData(playerIdList, false, false);
				state = MultiplayerState.GET_PLAYER_IDS;
			}
			
			
			// The same matchingTimer budget, set by Matched, is shared with GET_PLAYER_IDS, so the
			// whole lookup must finish within matchingDuration seconds.
			this.matchingTimer -= timeDelta;
			
			if (matchingTimer <= 0)
			{
				this.state = MultiplayerState.LOST_CONNECTION;
			}
			
		}
		else if (this.state == MultiplayerState.GET_PLAYER_IDS)
		{
			bool allFound = true;
			int playerLimit = this.playerInfo.Length;
			
			for (int playerIndex = 0; playerIndex < playerLimit; ++playerIndex)
			{
				if (this.playerInfo[playerIndex].alias == null || this.playerInfo[playerIndex].alias.Length == 0)
				{
					// the player isn't fully looked up yet.  wait a little longer
					allFound = false;
				}
			}
			
			if (allFound)
			{
				int [] intPlayerhash = new int[playerLimit];
				
				for (int playerIndex = 0; playerIndex < playerLimit; ++playerIndex)
				{
					// The hash is the same on every peer, so the sorted order and the packet sender
					// hashes agree.
					intPlayerhash[playerIndex] = StringUtils.StableHashCode(this.playerInfo[playerIndex].playerId);
					this.playerInfo[playerIndex].hashId = intPlayerhash[playerIndex];
				}
				
				// Ranks are assigned by the ascending sort. For example, hashes {900, -12} give
				// the player with -12 hashIndex 0 and the player with 900 hashIndex 1. If two ids
				// hash alike, both ranks land on the first match, because the inner loop breaks
				// there.
				Array.Sort(intPlayerhash);
				
				for (int playerIndex = 0; playerIndex < playerLimit; ++playerIndex)
				{
					for (int playerIndex2 = 0; playerIndex2 < playerLimit; ++playerIndex2)
					{
						if (this.playerInfo[playerIndex2].hashId == intPlayerhash[playerIndex])
						{
							this.playerInfo[playerIndex2].hashIndex = playerIndex;
							break;
						}
					}
				}
				
				this.DetermineHost();
				
				// With no local profile yet, as when an invited peer's profile was cleared in
				// OnPairingSuccessful, the session waits in INVITED_SET_PROFILE until
				// SetPlayerProfile supplies one.
				if (this.localPlayerProfile != null)
				{
					state = MultiplayerState.SEND_PLAYER_PROFILE;
				}
				else
				{
					state = MultiplayerState.INVITED_SET_PROFILE;
				}
			}
			
			this.matchingTimer -= timeDelta;
			
			if (matchingTimer <= 0)
			{
				state = MultiplayerState.LOST_CONNECTION;
			}
		}
		else if (this.state == MultiplayerState.INVITED_SET_PROFILE)
		{
			// Advances as soon as SetPlayerProfile stores a profile. Meanwhile dropped players are
			// still pruned without raising PLAYER_DISCONNECT events.
			if (this.localPlayerProfile != null)
			{
				state = MultiplayerState.SEND_PLAYER_PROFILE;
			}
			
			// We may go back to the previous state (waiting for profile)
			// And so we need to keep handling disconnects in case this happens
			// A player might pop up and then disappear...
			// A bit unlikely but we should keep possibility alive during this state
			HandleDisconnects(false);
			
			// Other players may check their LAN profiles
			// and get an updated profile to send
			// so we may not have our profile set when we initially check
			// However, timer still works, so if no profile arrives, 
			// everything will clean up and go back to the wizard
		}
		else if (this.state == MultiplayerState.SEND_PLAYER_PROFILE)
		{
			// The profile is sent exactly once. The state changes right after, so later frames
			// only wait for the remote profiles.
			SendPacket((uint) PacketChannel.ADMIN, (uint) PacketType.PLAYER_PROFILE, this.localPlayerProfile, true);
			state = MultiplayerState.RECEIVE_PLAYER_PROFILES;
		}
		else if (this.state == MultiplayerState.RECEIVE_PLAYER_PROFILES)
		{
			// PLAYER_PROFILE admin packets routed here fill playerInfo[index].playerProfile
			// through ProcessAdminPacket.
			RoutePackets();
			bool allProfilesReceived = true;
			
			for (int playerIndex = 1; playerIndex < this.playerInfo.Length; ++playerIndex)
			{
			    if (playerIndex > 1)
			    {
			        Debug.LogError("playerInfo.Length is greater than 1 - is " + playerIndex);
			    }
				// Only remote slots (index 1 and up) are checked, so the local profile is never
				// required to come back over the network.
				if (this.playerInfo[playerIndex].playerProfile == null)
				{
					if(GameApp.Instance.IsChordEnabled()) // With Chord the remote profile can be taken from the pairing data instead of waiting for the packet
					{
						string remotePlayerProfile = SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.GetRemotePlayerProfile(this.playerInfo[playerIndex].playerId);
						
						if (remotePlayerProfile != null)
						{
							Debug.Log("Found profile (remote player) for: " + this.playerInfo[playerIndex].playerId);
							
							// The remote profile string is turned into bytes with UTF-16 encoding
							// and appended after a prefix copied from the local profile.
							byte [] remoteProfileData = System.Text.Encoding.Unicode.GetBytes(remotePlayerProfile);
							
							// The copied prefix length is the byte size of the loader's bundle
							// version data plus 21. The local profile must be at least this long,
							// or Array.Copy throws.
							int length = ((byte[])SingletonMonoBehavior<Loader>.Instance.BundleVersionData.ToByteStream()).Length + 20 + 1; // 1 for comment after JSON strin
			                int commentDist = 20;
							
							byte [] playerProfile = new byte[length + remoteProfileData.Length];
							Array.Copy(this.localPlayerProfile, playerProfile, length);
							
							// Flips the lowest bit of the byte at offset 20 in the copied prefix.
							// That offset lies inside the prefix, since the prefix is longer than
							// 20 bytes.
							playerProfile[commentDist] = (byte)((int)(playerProfile[commentDist]) ^ 1);
							
							Array.Copy(remoteProfileData, 0, playerProfile, length, remoteProfileData.Length);
							
							this.playerInfo[playerIndex].playerProfile = playerProfile;
							Debug.Log("Null profile replaced with remote from Chord for: " + this.playerInfo[playerIndex].playerId);
						}
						else
						{
							Debug.Log("Remote profile not found for: " + this.playerInfo[playerIndex].playerId);
							allProfilesReceived = false;
						}
					}
					else
					{
					allProfilesReceived = false;
				}
			}
			}
			
			if (allProfilesReceived)
			{
				state = MultiplayerState.READY_TO_LOAD;
			}
			else
			{
				// If a game is started, the wizard disappears.
				// Then, the user stops playing for some time (so no heartbeats), 
				// and a link disappears.  Then the wizard is setup again as a different match.
				// This handles all this...
				HandleDisconnects(false);
			}
		}
		else if (this.state == MultiplayerState.LOADING || this.state == MultiplayerState.WAITING_FOR_REMOTE_TO_LOAD)
		{
			RoutePackets();
			
			heartBeatTimer -= timeDelta;

			if (heartBeatTimer <= 0)
			{
				SendPacket((uint) PacketChannel.ADMIN, (uint) PacketType.HEART_BEAT, 0f, null, false);
				heartBeatTimer = heartBeatPeriod;
			}
			
			if (this.state == MultiplayerState.WAITING_FOR_REMOTE_TO_LOAD)
			{
				bool allLoaded = true;
				
				for (int playerIndex = 0; playerIndex < this.playerInfo.Length; ++playerIndex)
				{
					if (!this.playerInfo[playerIndex].loaded)
					{
						allLoaded = false;
					}
				}
				
				// Fires once, the first frame in which every slot, local included, is marked
				// loaded by FinishedLoading or a LOAD_COMPLETE packet.
				if (allLoaded)
				{
					this.isVOIPAllowed = false;
					
					this.voiceChat = false;
					
					if (this.isVOIPAllowed && this.voiceChatOnStartup)
					{
						this.enableVoiceChat(true);
					}
					
					this.state = MultiplayerState.GAMEPLAY;
					// A zero heartbeat timer makes the first GAMEPLAY frame send a heartbeat at
					// once. Starting with isGameRunning false keeps the match paused until a
					// remote heartbeat shows a gap under resumeThreshold.
					this.heartBeatTimer = 0f;
					
					timeStamp = 0;
				
					isGameRunning = false;
					slowTimer = 0;
					
					// Snapshots remote players only (slots 1 and up). For example, with two
					// players each array has length 1.
					this.lastPlayerAlias = new string[playerInfo.Length - 1];
					this.lastPlayerId = new string[playerInfo.Length - 1];
					int nonFriendCount = 0;
					
					for (int playerIndex = 1; playerIndex < playerInfo.Length; ++playerIndex)
					{
						this.lastPlayerAlias[playerIndex - 1] = this.playerInfo[playerIndex].alias;
						this.lastPlayerId[playerIndex - 1] = this.playerInfo[playerIndex].playerId;
						if (!this.playerInfo[playerIndex].isFriend)
							++nonFriendCount;
					}
					
					if (nonFriendCount > 0)
					{
						this.lastNonFriendPlayerAlias = new string[nonFriendCount];
						this.lastNonFriendPlayerId = new string[nonFriendCount];
						int nonFriendIndex = 0;
						for (int playerIndex = 1; playerIndex < playerInfo.Length; ++playerIndex)
						{
							if (!this.playerInfo[playerIndex].isFriend)
							{
								this.lastNonFriendPlayerAlias[nonFriendIndex] = this.playerInfo[playerIndex].alias;
								this.lastNonFriendPlayerId[nonFriendIndex] = this.playerInfo[playerIndex].playerId;
								++nonFriendIndex;
							}
						}
					}
				}
				
				// Runs every frame while waiting, so a peer dropping during load is pruned and
				// reported immediately.
				HandleDisconnects(true);
			}
		}

		// Cleared unconditionally so the resume flag affects only the first Update after
		// OnApplicationPause(false).
		firstFrameAfterResume = false;
	}
	
	public bool IsAvailable()
	{
		return IsAuthenticated();
	}
   
	public void Authenticate()
	{
		if (!this.IsAuthenticated())
		{
			Gamespy_Authenticate.Instance.Authenticate(null);
		}
	}
	
	public bool IsAuthenticated()
	{
		// Gamespy relies on its authentication result, SamsungMagnet counts as always
		// authenticated, and None is never available.
		if (this.multiplayerType == MultiplayerType.Gamespy)
		{
			return Gamespy_Authenticate.Instance.AuthenticationSucessful;
		}
		else if (this.multiplayerType == MultiplayerType.SamsungMagnet)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	public void FindMultiplayerMatch(byte[] playerProfile, uint playerGroup, bool voiceChatOnStartup)
	{
		FindMultiplayerMatch(playerProfile, 2, 2, playerGroup, voiceChatOnStartup);
	}
	
    public void FindMultiplayerMatch(byte[] playerProfile, int minPlayers, int maxPlayers, uint playerGroup, bool voiceChatOnStartup)
	{
        // Calls are ignored in any other state. ClearLastPlayer still runs when the profile is
        // null or authentication fails, as long as the state check passes.
        if (state == MultiplayerState.IDLE || state == MultiplayerState.LOST_CONNECTION)
		{
			if (IsAvailable() && IsAuthenticated() && (playerProfile != null))
			{
				if (maxPlayers > maximumPlayers)
				{
					maxPlayers = maximumPlayers;
				}
				
				if (this.multiplayerType == MultiplayerType.Gamespy)
				{
					// The prefab is loaded from Resources and kept across scene loads before
					// Gamespy_AutoMatch.Instance is initialised, so Init can run on the new
					// object.
					GameObject GamespyObject = Instantiate(Resources.Load("Prefabs/Gamespy/Gamespy_AutoMatch")) as GameObject; // Gamespy object
					DontDestroyOnLoad(GamespyObject);
					
					Gamespy_AutoMatch.Instance.Init(true, maxPlayers, minPlayers);
					
					DontDestroyOnLoad(this.gameObject);
				}
				else if (this.multiplayerType == MultiplayerType.SamsungMagnet)
				{
					// Only do this if state isn't LOST_CONNECTION (FindMultiplayerMatch is called after ConnectionCLosedPopup has been closed)
					if (state != MultiplayerState.LOST_CONNECTION)
						SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.InviteOtherPlayer(this.targetPlayerNodeId, GenerateValidationString());		
				}
				
				this.localPlayerProfile = playerProfile;
				state = MultiplayerState.FINDING_MATCH;
				findingMatchTimer = 0f;
				
				this.voiceChatOnStartup = voiceChatOnStartup;
				
				// The old roster is dropped. Matched later rebuilds it through CreatePlayerInfo
				// once a match is reported.
				this.playerInfo = null;
			}
			this.ClearLastPlayer();
		}
	}

	void OnFoundMatch(int numPlayers)
	{
		// Only the Network server side starts the session or connection id coroutine, but every
		// side goes through Matched.
		if (Network.isServer)
		{
			StartCoroutine( Gamespy_AutoMatch.Instance.CreateSessionIDORConnetionID() );
		}
		
		Matched(numPlayers);
	}

	void OnError()
	{
	}

	void OnDisconnected(Gamespy_AutoMatch.DisconnectStateID state)
	{
	}
	
	private string GenerateValidationString()
	{
		int planetIdx = SingletonClass<GameSettings>.Instance.Planet;
		int missionIdx = SingletonClass<GameSettings>.Instance.Mission;
		// Produces "planet|mission". For example, planet 3 and mission 7 give "3|7", which
		// TryParseValidationString reads back.
		string validationString = planetIdx + "|" + missionIdx;
		return validationString;
	}
	
	private bool TryParseValidationString(string validationString, out int planetIdx, out int missionIdx)
	{
		if (string.IsNullOrEmpty(validationString))
		{
			planetIdx = -1;
			missionIdx = -1;
			return false;
		}
		// Empty pieces are dropped, so "|7" yields one piece and fails, and "3||7" yields two
		// pieces and parses as 3 and 7.
		string[] parts = validationString.Split(new string[] {"|"}, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length != 2 || !int.TryParse(parts[0], out planetIdx) || !int.TryParse(parts[1], out missionIdx))
		{
			planetIdx = -1;
			missionIdx = -1;
			return false;
		}
		return true;
	}

	void OnPairingStarted(string targetNode)
	{
	}

	void OnPairingFailed(string targetNode, AndroidMagnetWrapper.PairingFailedReason reason)
	{
		switch (reason) {
			case AndroidMagnetWrapper.PairingFailedReason.UserCancelled:
				// Every reason ends in LOST_CONNECTION. Only the localization key of the popup
				// differs, with the default used for any other reason.
				this.state = MultiplayerState.LOST_CONNECTION;
				ShowPairingFailedPopup("SamsungChord_LocalMP_UserCancelled");
				break;
			case AndroidMagnetWrapper.PairingFailedReason.Timeout:
				this.state = MultiplayerState.LOST_CONNECTION;
			    ShowPairingFailedPopup("SamsungChord_LocalMP_ConnectionTimedOut");	
				break;
			case AndroidMagnetWrapper.PairingFailedReason.Rejected:
				this.state = MultiplayerState.LOST_CONNECTION;
			    ShowPairingFailedPopup("SamsungChord_LocalMP_InvitationRejected");		
				break;
			case AndroidMagnetWrapper.PairingFailedReason.ValidationFailed:
				this.state = MultiplayerState.LOST_CONNECTION;
			    ShowPairingFailedPopup("Arcade_Locked");		
				break;
			default:
				this.state = MultiplayerState.LOST_CONNECTION;
			    ShowPairingFailedPopup("SamsungChord_Connection_Lost");		
				break;
		}
	}

	void OnPairingCancelled(string targetNode)
	{
		this.state = MultiplayerState.LOST_CONNECTION;
	}

	void OnPairingSuccessful(string targetNode)
	{
		//Clear player profile if we aren't inviting someone.
		//If we are inviting someone, we want our profile to stick around until we can connect
		if (!SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.isInviting)
			this.localPlayerProfile = null;
			
		// Forces FINDING_MATCH so that Matched, which acts only in that state, builds the roster
		// and starts the lookup timer.
		this.state = MultiplayerState.FINDING_MATCH;
		Matched(0);
	}

	bool OnValidateInvitation(string fromNode, string additionalData)
	{
		int planetIdx;
		int missionIdx;
		// Unparsable data rejects the invitation outright.
		if (!TryParseValidationString(additionalData, out planetIdx, out missionIdx))
			return false;
		
		LocalProfile localProfile = GameApp.Instance.ProfileManager.PlayerProfile;
		PlanetDataManager planetDataManager = SingletonClass<PlanetDataManager>.Instance;
		// The invitation is accepted when the arcade mission is not locked in the local profile,
		// or when PlanetDataManager has finished loading and reports it unlocked.
		bool alreadyUnlocked = localProfile.MissionStatusInfo.GetMissionStatus(planetIdx, missionIdx, PlanetGameMode.Arcade) != MissionStatus.Status.Locked;
		bool unlockedThroughPurchase = planetDataManager.Initialized && planetDataManager.LoadComplete && planetDataManager.IsMissionUnlocked(planetIdx, missionIdx, PlanetGameMode.Arcade);
		
		return alreadyUnlocked || unlockedThroughPurchase;
	}

	void OnMagnetConnectionLost()
	{
		// Treated like a drop of the paired node. The player is only flagged, and
		// HandleDisconnects removes it on its next run.
		PlayerDisconnected(SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.targetUserNode);
	}

	void OnInvalidState(AndroidMagnetWrapper.MagnetGameState state)
	{
		// The wrapper state is only corrected when no loading screen is open. During loading the
		// invalid state is left as it is.
		if(SingletonClass<GameSettings>.Instance.LoadingScreenOpen == false)
		{
			if (GameplayManager.MissionActive)
			{
				// If the player is in a mission, switch to single player, they can't be in multiplayer while running a single player mission
				SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.state = AndroidMagnetWrapper.MagnetGameState.SinglePlayer;
			}
			else
			{
				// If the player is in a menu, switch to in menus.
				SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.state = AndroidMagnetWrapper.MagnetGameState.InMenus;
			}
		}
	}
	
	// To show the pairing failed pop up with a delay
	private void ShowPairingFailedPopup(string text)
	{

		// No popup is shown unless a pop window is already open.
		m_AutoMatchStatusPopUp =  SingletonMonoBehavior<ShellManager>.Instance.GetPopWindow();
	
		if(m_AutoMatchStatusPopUp != null)
		{
			Debug.Log("<Test 001> m_AutoMatchStatusPopUp !=null ");			
			//Localized the text
			text = Localization.instance.Get(text);
			
			//wait before replacing the previous pop up
			StartCoroutine(WaitAndPrint(0.5f, text));
		}
		else
		{
			Debug.Log("<Test 001> Auto=null ");
		}
	}
	
	private IEnumerator WaitAndPrint(float waitTime, string text)
	{
		
		Debug.Log("<Test 001>  Enter WaitAndPrint ");
		yield return new WaitForSeconds(waitTime);

		//Just reupdate to make sure pairing pop up is not null
		m_AutoMatchStatusPopUp =  SingletonMonoBehavior<ShellManager>.Instance.GetPopWindow();
		
		ControlStateController control = m_AutoMatchStatusPopUp != null ? m_AutoMatchStatusPopUp.GetComponent<ControlStateController>() : null;
		// the pop up may be gone again - so we need to check
		if(m_AutoMatchStatusPopUp == null)
		{
			Debug.Log("<Test 001>  again m_AutoMatchStatusPopUp=null ");
		}
		else
		{
			Debug.Log("<Test 001>  again m_AutoMatchStatusPopUp  !=null ");
		}                           
		//clean old pop up
		if (control != null)
			control.Dismiss();
		
		//create new pop up
		SingletonMonoBehavior<ShellManager>.Instance.popupManager.ShowCancelPopup(text);
	}

	public void SetPlayerProfile(byte[] playerProfile, bool voiceChatOnStartup)
	{
		// Can be called before or during a session. While the state is INVITED_SET_PROFILE, the
		// next Update moves on to SEND_PLAYER_PROFILE.
		this.localPlayerProfile = playerProfile;
		this.voiceChatOnStartup = voiceChatOnStartup;
	}
	
	public void DisconnectMultiplayerMatch()
	{
		if (multiplayerType == MultiplayerType.Gamespy)
		{
			Gamespy_AutoMatch.Instance.TerminateConnection();
		}
		else if (multiplayerType == MultiplayerType.SamsungMagnet)
		{
			SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.DisconnectFromMatch();
		}
		// Any state ends as IDLE and the stored profile is dropped, so a new session needs a fresh
		// profile.
		state = MultiplayerState.IDLE;
		localPlayerProfile = null;
	}
	
	public void DisconnectMultiplayerMatch(bool discardInvite)
	{
		// Relies on enum order. When discardInvite is false, a session in MATCHED, GET_PLAYER_IDS
		// or INVITED_SET_PROFILE is kept, and all other states disconnect.
		if (!discardInvite && state >= MultiplayerState.MATCHED && state <= MultiplayerState.INVITED_SET_PROFILE)
		{
			return;
		}
		
		DisconnectMultiplayerMatch();
	}
	
	// On no longer recognized warning message: 
	//	Give the local player the option to either stay where they are, and return to main menu/continue where they left off,
	//	Or to return to the matchmaker to find a new game. 
	// Either choice will disconnect from the match. 
	// The only difference is posting a "FINDING_MATCH" message so the game launches the matchmaker
	public void DisconnectMultiplayerMatchAndContinueGameplay()
	{
		// Marking every remote slot lets HandleDisconnects raise one PLAYER_DISCONNECT per remote
		// player and then DISCONNECT_RECONFIGURE. With one player left it sets LOST_CONNECTION,
		// and the call below then leaves the state at IDLE.
		if (this.playerInfo != null && playerInfo.Length >= 1) // If we don't have playerinfo, then we don't have any players anyway - Return from matchmaker will resume gameplay.
		{
			for (int playerIndex = 1 /* Assume every client connected at this stage is useful*/; playerIndex < this.playerInfo.Length; ++playerIndex)
			{
				this.playerInfo[playerIndex].disconnected = true;
			}
			HandleDisconnects(true);
		}
		DisconnectMultiplayerMatch();
	}

	public bool IsMatched()
	{
		return (this.state >= MultiplayerState.MATCHED);
	}
	
	public bool IsReady()
	{
		return (this.state >= MultiplayerState.READY_TO_LOAD);
	}
	
	public bool IsGameplay()
	{
		return (this.state == MultiplayerState.GAMEPLAY);
	}
	
	/// <summary>
	/// The player count is only reported from MATCHED onward, when playerInfo is expected to exist.
	/// </summary>
	public int GetNumberPlayers()
	{
		if (this.state >= MultiplayerState.MATCHED)
		{
			return this.playerInfo.Length;
		}
		else
		{
			return 0;
		}
	}
	
	/// <summary>
	/// These getters return null before READY_TO_LOAD. The index is not range-checked, so callers
	/// must stay within GetNumberPlayers.
	/// </summary>
	public string GetPlayerAlias(int playerIndex)
	{
		if (this.state >= MultiplayerState.READY_TO_LOAD)
		{
			return this.playerInfo[playerIndex].alias;
		}
		else
		{
			return null;
		}
	}
	
	public byte[] GetPlayerProfile(int playerIndex)
	{
		if (this.state >= MultiplayerState.READY_TO_LOAD)
		{
			return this.playerInfo[playerIndex].playerProfile;
		}
		else
		{
			return null;
		}
	}
	
	public string GetPlayerId(int playerIndex)
	{
		if (this.state >= MultiplayerState.READY_TO_LOAD)
		{
			return this.playerInfo[playerIndex].playerId;
		}
		else
		{
			return null;
		}
	}
	
	/// <summary>
	/// Unlike the other getters, this one has no state guard and reads playerInfo directly.
	/// </summary>
	public int GetPlayerHashId(int playerIndex)
	{
		return this.playerInfo[playerIndex].hashId;
	}
	
	public void Loading()
	{
		this.state = MultiplayerState.LOADING;
		// A zero timer sends a heartbeat on the first loading frame.
		this.heartBeatTimer = 0f;
	}
	
	public void ClearLoadedFlags()
	{
		for (int playerIndex = 0; playerIndex < this.playerInfo.Length; ++playerIndex)
		{
			this.playerInfo[playerIndex].loaded = false;
		}
	}
	
	public void FinishedLoading()
	{
		// Only acts in LOADING. It marks slot 0 loaded, tells peers through a reliable
		// LOAD_COMPLETE, and waits for their LOAD_COMPLETE packets in Update.
		if (state == MultiplayerState.LOADING)
		{
			playerInfo[0].loaded = true;
			SendPacket((uint) PacketChannel.ADMIN, (uint) PacketType.LOAD_COMPLETE, null, true);
			state = MultiplayerState.WAITING_FOR_REMOTE_TO_LOAD;
		}
	}
	
	public void SendPacket(uint channel, uint type, float time, byte[] data, bool reliable)
	{
		// Channel NONE is silently dropped. Game channels 1 to 126 are dropped outside GAMEPLAY.
		// ADMIN and channels 127 to 254 are always sent.
		if (channel == (uint) PacketChannel.NONE)
		{
			return;
		}

		if ((channel >= (uint) PacketChannel.GAME_FIRST && channel < (uint) PacketChannel.GAME_LIMIT) && this.state != MultiplayerState.GAMEPLAY)
		{
			return;
		}
		
		// BuildPacket stamps playerInfo[0].hashId as the sender, so a roster must exist before
		// anything is sent.
		byte[] packetData = BuildPacket(channel, type, time, data);
		if (multiplayerType == MultiplayerType.Gamespy)
		{
			if (Gamespy_AutoMatch.Instance != null)
			{
				// Nothing is sent if Gamespy_AutoMatch has no instance, and no error is reported.
				Gamespy_AutoMatch.Instance.SendRPCMessage(packetData, Gamespy_AutoMatch.Instance.BMRPCMode);
			}
		}
		else if (multiplayerType == MultiplayerType.SamsungMagnet)
		{
			SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.SendPacket(packetData);
		}
	}
	
	public void SendPacket(uint channel, uint type, byte[] data, bool reliable)
	{
		SendPacket(channel, type, timeStamp, data, reliable);
		// Only an outgoing heartbeat postpones the next one by a full period.
		// During gameplay, though, this overload stamps the packet with timeStamp.
		if (channel == (uint) PacketChannel.ADMIN && type == (uint) PacketType.HEART_BEAT)
		{
			heartBeatTimer = heartBeatPeriod;
		}
	}

	/// <summary>
	/// Header layout: sender hashId at byte 0, channel at 4, type at 8 and time at 12, each 4 bytes
	/// in BitConverter's machine byte order. These readers throw if the packet is too short for the
	/// field.
	/// </summary>
	public static int GetPacketPlayerHashId(byte[] data)
	{
		int playerHashIdOffset = 0;
		
		int playerHashId = BitConverter.ToInt32(data, playerHashIdOffset);

		return playerHashId;
	}
	
	public static uint GetPacketChannel(byte[] data)
	{
		int channelOffset = 4;
		
		uint channel = BitConverter.ToUInt32(data, channelOffset);

		return channel;
	}
	
	public static uint GetPacketType(byte[] data)
	{
		int typeOffset = 8;
		
		uint type = BitConverter.ToUInt32(data, typeOffset);

		return type;
	}

	public static float GetPacketTime(byte[] data)
	{
		int timeOffset = 12;
		
		float time = BitConverter.ToSingle(data, timeOffset);

		return time;
	}

	public static byte[] GetPacketData(byte[] data)
	{
		int dataOffset = 16;
		
		// A header-only packet of 16 bytes or fewer has no payload, so null is returned. Otherwise
		// the bytes from offset 16 onward are copied out.
		if (data.Length > dataOffset)
		{
			int dataLength = data.Length - dataOffset;
			
			byte[] buffer = new byte[dataLength];
			
			Array.Copy(data, dataOffset, buffer, 0, dataLength);
			
			return buffer;
		}
		else
		{
			return null;
		}
	}
	
	public void enableVoiceChat(bool isEnabled)
	{
		// GAMEPLAY is the last state, so the check only passes during gameplay. The VoiceChat
		// property only changes when the call goes through.
		if (this.isVOIPAllowed && this.state >= MultiplayerState.GAMEPLAY)
		{
			if (isEnabled)
			{
				GameCenterMultiplayerBinding.enableVoiceChat(true);
				
				// make sure we are connected to the default VOIP channel (probably already started through the GC/Google API)
				GameCenterMultiplayerBinding.addAndStartVoiceChatChannel("Default");
	
				// start receiving voice chat from remote players
				GameCenterMultiplayerBinding.receiveUpdates("Default", true);
			}
			else
			{
				GameCenterMultiplayerBinding.enableVoiceChat(false);
			}
	
			this.voiceChat = isEnabled;
		}
	}
	
	public bool IsGameRunning()
	{
		// Both flags are meaningful only in GAMEPLAY. In other states the match is reported as
		// neither running nor slow.
		if (this.state == MultiplayerState.GAMEPLAY)
		{
			return isGameRunning;
		}
		
		return false;
	}
	
	public bool IsNetworkSlow()
	{
		if (this.state == MultiplayerState.GAMEPLAY)
		{
			// Slow while paused, or for slowdownDuration seconds after the heartbeat gap last
			// exceeded slowThreshold.
			return (!isGameRunning || slowTimer > 0);
		}
		
		return false;
	}
	
	/// <summary>
	/// Unscaled real seconds since the previous Update. GetDeltaRatio gives the share of it that
	/// the match clock actually advanced, for example 0.667 for the gap of 0.65 traced in Update.
	/// </summary>
	public float GetDeltaTime()
	{
	    return timeDelta;
	}

	public float GetDeltaRatio()
	{
		return timeDeltaRatio;
	}
	
	/// <summary>
	/// Returns the cached count once known and -1 while waiting. The first call for a group queues
	/// a request and also returns -1. Activity resolves requests strictly one at a time, in list
	/// order.
	/// </summary>
	public int QueryActivity(int playerGroup)
	{
		for (int activityIndex = 0; activityIndex < activityInfo.Count; ++activityIndex)
		{
			if (activityInfo[activityIndex].playerGroup == playerGroup)
			{
				if (activityInfo[activityIndex].pending)
				{
					return -1;// Just submitted, so we don't have the value yet
				}
				else
				{
					return activityInfo[activityIndex].count;
				}
			}
		}
		
		// We don't have the info, so add it to the list
		bool anotherInFlight = false;
		for (int activityIndex = 0; activityIndex < activityInfo.Count; ++activityIndex)
		{
			if (activityInfo[activityIndex].pending)
			{	// If a request is in flight, we need to make sure it gets through before issuing another,
				// otherwise the first one may return wrong info
				anotherInFlight = true;
				break;
			}
		}

		ActivityInfo info = new ActivityInfo();
		info.playerGroup = playerGroup;
		info.pending = true;
		// A request is sent only when none is waiting. Otherwise the entry stays unsubmitted, and
		// Activity sends it once the earlier reply arrives.
		if (false == anotherInFlight)
		{
			GameCenterMultiplayerBinding.findAllActivityForPlayerGroup(playerGroup);
			info.submitted = true;
		}
		else
		{
			info.submitted = false;
			// We will issue the first request from the Activity function, once the other
			// pending request has successfully returned, at which point the remaining requests
			// will also be issued.
		}
		
		activityInfo.Add(info);
		
		return -1;// Just added request to list, so we don't have the value yet
	}
	
	public bool ClearQuery()
	{
		// The cache is only cleared when no request is waiting, so a late reply cannot land on the
		// wrong entry. A false result means the caller should retry later.
		for (int activityIndex = 0; activityIndex < activityInfo.Count; ++activityIndex)
		{
			if (activityInfo[activityIndex].pending)
			{
				return false;
			}
		}
		activityInfo.Clear();
		return true;
	}

	void CreatePlayerInfo(string localPlayerId, int count)
	{
		// The roster order follows the transport's player list. For SamsungMagnet it is the
		// wrapper's matched-player list, with friendship still checked through
		// Gamespy_FriendManager.
		if (multiplayerType == MultiplayerType.Gamespy)
		{
			int size = Gamespy_AutoMatch.Instance.currentNPSList.Count;
			
			playerInfo = new MultiplayerPlayerInfo[size];
			
			for (int playerIndex = 0; playerIndex < size; ++playerIndex)
			{
				playerInfo[playerIndex] = new MultiplayerPlayerInfo();
				playerInfo[playerIndex].playerId = Gamespy_AutoMatch.Instance.currentNPSList[playerIndex].guid;
				playerInfo[playerIndex].alias = Gamespy_AutoMatch.Instance.currentNPSList[playerIndex].alias;
				playerInfo[playerIndex].isFriend = Gamespy_FriendManager.Instance.IsAFriend(playerInfo[playerIndex].alias);
				playerInfo[playerIndex].disconnected = false;
				playerInfo[playerIndex].loaded = false;
				playerInfo[playerIndex].speaking = false;
			}
		}
		else if (multiplayerType == MultiplayerType.SamsungMagnet)
		{
			List<AndroidMagnetWrapper.PlayerInfo> matchedPlayers = SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.GetAllMatchedPlayers();
			
			int size = matchedPlayers.Count;
			
			playerInfo = new MultiplayerPlayerInfo[size];
			
			for (int playerIndex = 0; playerIndex < size; ++playerIndex)
			{
				playerInfo[playerIndex] = new MultiplayerPlayerInfo();
				playerInfo[playerIndex].playerId = matchedPlayers[playerIndex].playerId;
				playerInfo[playerIndex].alias = matchedPlayers[playerIndex].alias;
				playerInfo[playerIndex].isFriend = Gamespy_FriendManager.Instance.IsAFriend(matchedPlayers[playerIndex].alias);
				playerInfo[playerIndex].disconnected = false;
				playerInfo[playerIndex].loaded = false;
				playerInfo[playerIndex].speaking = false;
			}
		} 
	}
	
	void AddPlayerInfo(string playerId)
	{
		// Stores the id in the first slot without one. If every slot already has an id, the call
		// changes nothing.
		for (int playerIndex = 0; playerIndex < playerInfo.Length; ++playerIndex)
		{
			if (playerInfo[playerIndex].playerId == null || playerInfo[playerIndex].playerId.Length == 0)
			{
				playerInfo[playerIndex].playerId = playerId;
				
				break;
			}
		}
	}

	void HandleDisconnects(bool sendDisconnectPacket)
	{
		int playerIndex;

		int remainingPlayers = 0;
		
		// A disconnected slot raises a local PLAYER_DISCONNECT event whose 4-byte payload is its
		// index before compaction, so receivers see indexes that match the roster they knew.
		for (playerIndex = playerInfo.Length - 1; playerIndex >= 0; --playerIndex) // going backwards is better in some ways if !sendDisconnectPacket
		{
			if (playerInfo[playerIndex].disconnected)
			{
				// Remove the known disconnected player from the list, otherwise, we might try
				// and handle his subsequent heartbeat timeout as a new disconnect!
				if (sendDisconnectPacket)
				{
					if (PacketEvent != null)
					{
						int dataLength = 4;
						byte[] data = new byte[dataLength];
						BitConverter.GetBytes((uint) playerIndex).CopyTo(data, 0);
						
						// This is only sent on the host
						byte[] destinationPacket = BuildPacket((uint) PacketChannel.ADMIN, (uint) PacketType.PLAYER_DISCONNECT, 0f, data);
						
						PacketEvent(destinationPacket);
					}
				}
			}
			else
			{
				remainingPlayers++;
			}
		}

		// Compacts the roster in its original order, so slot 0 stays the local entry as long as it
		// is connected. Host choice is then redone on the smaller array.
		if (remainingPlayers < this.playerInfo.Length)
		{
			MultiplayerPlayerInfo[] newMultiplayerPlayerInfo = new MultiplayerPlayerInfo[remainingPlayers];
			
			int index = 0;
			
			for (playerIndex = 0; playerIndex < playerInfo.Length; ++playerIndex)
			{
				if (!playerInfo[playerIndex].disconnected)
				{
					newMultiplayerPlayerInfo[index] = playerInfo[playerIndex];
					index++;
				}
			}
			
			playerInfo = newMultiplayerPlayerInfo;

			DetermineHost();
			
			if (PacketEvent != null)
			{
				// This is sent on all clients
				byte[] destinationPacket = BuildPacket((uint) PacketChannel.ADMIN, (uint) PacketType.DISCONNECT_RECONFIGURE, 0f, null);
				PacketEvent(destinationPacket);	
			}
			
			// A session with fewer than two players is ended. LOST_CONNECTION overrides the IDLE
			// set by DisconnectMultiplayerMatch.
			if (remainingPlayers < 2)
			{
				this.DisconnectMultiplayerMatch();
				this.state = MultiplayerState.LOST_CONNECTION;
			}
		}
	}
	
	void DetermineHost()
	{
		if (multiplayerType == MultiplayerType.Gamespy)
		{
			// For Gamespy the host is the entry whose alias equals
			// Gamespy_Authenticate.UniqueNick, taking that entry's rank. If there is none,
			// hostIndex stays at playerInfo.Length.
			this.hostIndex = this.playerInfo.Length;
			
			for (int playerIndex = 0; playerIndex < this.playerInfo.Length; ++playerIndex)
			{
				if (this.playerInfo[playerIndex].alias == Gamespy_Authenticate.UniqueNick)
				{
					this.hostIndex = this.playerInfo[playerIndex].hashIndex;
					break;
				}
			}
		}
		else if (multiplayerType == MultiplayerType.SamsungMagnet)
		{
			// For SamsungMagnet the host is the connected player with the lowest hashIndex. For
			// example, ranks {1, 0} give hostIndex 0.
			this.hostIndex = this.playerInfo.Length;
			
			for (int playerIndex = 0; playerIndex < this.playerInfo.Length; ++playerIndex)
			{
				if (this.playerInfo[playerIndex].disconnected)
				{
					continue;
				}
				
				if (this.playerInfo[playerIndex].hashIndex < this.hostIndex)
				{
					this.hostIndex = this.playerInfo[playerIndex].hashIndex;
				}
			}
		}
	}
	
	int GetPlayerIndexFromId(string playerId)
	{
		// Returns -1 when there is no roster or no exact, case-sensitive id match.
		if (playerInfo != null)
		{
			for (int playerIndex = 0; playerIndex < playerInfo.Length; ++playerIndex)
			{
				if (playerInfo[playerIndex].playerId == playerId)
				{
					return playerIndex;
				}
			}
		}
		
		return -1;
	}

	public int GetPlayerIndexFromHashId(int hashId)
	{
		for (int playerIndex = 0; playerIndex < playerInfo.Length; ++playerIndex)
		{
			if (playerInfo[playerIndex].hashId == hashId)
			{
				return playerIndex;
			}
		}
		
		return -1;
	}
	
	public int GetPlayerHashIndexFromHashId(int hashId)
	{
		for (int playerIndex = 0; playerIndex < playerInfo.Length; ++playerIndex)
		{
			if (playerInfo[playerIndex].hashId == hashId)
			{
				return playerInfo[playerIndex].hashIndex;
			}
		}
		
		return -1;
	}

	private void RoutePackets()
	{
		if (receivedPackets.Count > 0)
		{
			for (int packetIndex = 0; packetIndex < receivedPackets.Count; ++packetIndex)
			{
				// Packets are processed in arrival order and the whole queue is cleared
				// afterwards. Game packets arriving before LOADING, and packets on channels 127 to
				// 254, are dropped rather than kept.
				uint channel = GetPacketChannel(receivedPackets[packetIndex]);
				
				if (channel == (uint) PacketChannel.ADMIN)
				{
					ProcessAdminPacket(receivedPackets[packetIndex]);
				}
				else if (channel >= (uint) PacketChannel.GAME_FIRST && channel < (uint) PacketChannel.GAME_LIMIT && this.state >= MultiplayerState.LOADING)
				{
					if (PacketEvent != null)
					{
						PacketEvent(receivedPackets[packetIndex]);
					}
				}
			}
			
			receivedPackets.Clear();
		}
	}
	
	private void ProcessAdminPacket(byte[] packet)
	{
		uint type = GetPacketType(packet);
		int packetPlayerHashId = GetPacketPlayerHashId(packet);

		int index = GetPlayerIndexFromHashId(packetPlayerHashId);
		
		// When IsChordEnabled is true, an unknown sender or a missing roster is logged and the
		// packet ignored. Without Chord, an unknown sender ends the match below.
		if (GameApp.Instance.IsChordEnabled())
		{
			if (playerInfo == null)
			{
				Debug.LogError("playerInfo is null?!?! ProcessAdminPacket");
				return;
			}
			if (index < 0 || index >= playerInfo.Length)
			{
				Debug.LogError("invalid index: " + index + "    ProcessAdminPacket");
				return;
			}
		}
		
		if (index >= 0)
		{
			if (type == (uint) PacketType.HEART_BEAT)
			{
				float time = GetPacketTime(packet);
				
				// Keeps the sender's match time. Update compares it with the local timeStamp to
				// find the heartbeat gap.
				playerInfo[index].lastReceivedHeartBeat = time;
			}
			else if (type == (uint) PacketType.PLAYER_PROFILE)
			{
				playerInfo[index].playerProfile = GetPacketData(packet);
			}
			else if (type == (uint) PacketType.LOAD_COMPLETE)
			{
				playerInfo[index].loaded = true;
			}
		}
		else
		{
			// Not sure why this ever happens, but in the heartbeat scenario, 
			// heartbeats are still received briefly after disconnection
			// This is a temporary hack to prevent the random drops
			
			this.DisconnectMultiplayerMatch();
			this.state = MultiplayerState.LOST_CONNECTION;
		}		
	}
	
	byte[] BuildPacket(uint channel, uint type, float time, byte[] data)
	{
		int dataLength = 0;
		
		if (data != null)
		{
			dataLength = data.Length;
		}
		
		// Example: a HEART_BEAT at match time 2.5 with no payload is 16 bytes holding the sender
		// hashId, 255, 2 and 2.5f.
		int destinationLength = 16 + dataLength;
		byte[] destinationPacket = new byte[destinationLength];
		
		int index = 0;
		
		BitConverter.GetBytes(playerInfo[0].hashId).CopyTo(destinationPacket, index);
		index += 4;

		BitConverter.GetBytes(channel).CopyTo(destinationPacket, index);
		index += 4;

		BitConverter.GetBytes(type).CopyTo(destinationPacket, index);
		index += 4;
		
		BitConverter.GetBytes(time).CopyTo(destinationPacket, index);
		index += 4;
		
		if (dataLength > 0)
		{
			data.CopyTo(destinationPacket, index);
		}

		return destinationPacket;
	}

	void Matched(int count)
	{
		// Acts only in FINDING_MATCH and skips MATCHED, going straight to alias lookup with a
		// fresh matchingDuration budget.
		if (state == MultiplayerState.FINDING_MATCH)
		{
			CreatePlayerInfo(Network.player.guid, count);
			state = MultiplayerState.GET_PLAYER_IDS;
			matchingTimer = matchingDuration;
		}
	}

	void Activity(int count)
	{
		for (int activityIndex = 0; activityIndex < activityInfo.Count; ++activityIndex)
		{
			// Each reply resolves the single entry that was sent. A count of -1 from a failed
			// lookup is cached like any other value, so QueryActivity then returns -1 for that
			// group.
			if (activityInfo[activityIndex].pending && activityInfo[activityIndex].submitted)
			{
				activityInfo[activityIndex].pending = false;
				activityInfo[activityIndex].submitted = false;
				activityInfo[activityIndex].count = count;
				break;
			}
		}
		
		// Then sends the next waiting entry, if any, keeping exactly one request outstanding.
		for (int activityIndex = 0; activityIndex < activityInfo.Count; ++activityIndex)
		{
			if (activityInfo[activityIndex].pending)
			{
				GameCenterMultiplayerBinding.findAllActivityForPlayerGroup(activityInfo[activityIndex].playerGroup);
				activityInfo[activityIndex].submitted = true;
				break;
			}
		}
	}

	void MatchmakerFoundMatch(int count)
	{
		// A count of 0 marks the invite path. The ids come from the connected-player list, and the
		// roster is rebuilt before AddPlayerInfo fills empty slots with those ids.
		if (count == 0)
		{
			// Unless this side was already searching, its stored profile is dropped, and Update
			// later waits for SetPlayerProfile in INVITED_SET_PROFILE.
			if (state != MultiplayerState.FINDING_MATCH)
			{
				localPlayerProfile = null;
			}

			string[] players = GameCenterMultiplayerBinding.getAllConnectedPlayerIds();
			
			count = players.Length;
			state = MultiplayerState.FINDING_MATCH;
			Matched(count);
			
			for (int playerIndex = 0; playerIndex < count; ++playerIndex)
			{
				AddPlayerInfo(players[playerIndex]);
			}
			this.ClearLastPlayer();
		}
		else
		{
			Matched(count);
		}
	}

	void MatchmakerCancelled()
	{
		state = MultiplayerState.IDLE;
	}

	void FindMatchFailed(string error)
	{
		state = MultiplayerState.IDLE;
	}
	
	void FindMatchFinished(int count)
	{
	}

	void PlayerConnected(string playerId)
	{
		AddPlayerInfo(playerId);
	}

	void PlayerDisconnected(string playerId)
	{
		int index = GetPlayerIndexFromId(playerId);
	
		// Only flags the player. Removal and the disconnect events come from the next
		// HandleDisconnects call in Update.
		if (index != -1)
		{
			playerInfo[index].disconnected = true;
		}
	}
	
	void InviteRequestWasReceived()
	{
		string[] players = GameCenterMultiplayerBinding.getAllConnectedPlayerIds();

		GameCenterMultiplayerBinding.showMatchmakerWithMinMaxPlayers(2, 2);
		
		// This should be set with a delay, as InviteRequestWasReceived comes after MatchmakerFoundMatch is called.  This is a problem if somewhere else globally keeps track of
		// if a remote invitation has been seen before or not - as the immediate MatchmakerFoundMatch sets this to true.  It is sensible to say that InviteRequestWasReceived
		// does not mean completely that the invite has been received, it only means that it can be received.  It is a multistep approach that is just stupid, so we need to work around.
		// FindMatchFailed or MatchmakerFoundMatch will time out the pendingInviteTimer.
		pendingInviteTimer = pendingInviteTimeout;
	}
	
	void PlayerBeganSpeaking(string playerId)
	{
		int index = GetPlayerIndexFromId(playerId);
	
		if (index != -1)
		{
			playerInfo[index].speaking = true;
		}
	}
	
	void PlayerStoppedSpeaking(string playerId)
	{
		int index = GetPlayerIndexFromId(playerId);
	
		if (index != -1)
		{
			playerInfo[index].speaking = false;
		}
	}
	
	void FindActivityForGroupFailed(string error)
	{
		Activity(-1);
	}
	
	void FindActivityForGroupFinished(int count)
	{
		Activity(count);
	}
	
	void PlayerAuthenticated()
	{
	}
    
	void PlayerFailedToAuthenticate(string error)
	{
	}

	void PlayerDataLoaded(List<GameCenterPlayer> players)
	{
		// Aliases are accepted only during GET_PLAYER_IDS. Update waits there until every slot has
		// one.
		if (state == MultiplayerState.GET_PLAYER_IDS)
		{
			foreach (GameCenterPlayer player in players)
			{
				int index = GetPlayerIndexFromId(player.playerId);
			
				if (index != -1)
				{
					playerInfo[index].alias = player.alias;
					playerInfo[index].isFriend = player.isFriend;
				}
			}
		}
	}
	
	void LoadPlayerDataFailed(string error)
	{
	}

	static void ReceivePacket(byte[] packet)
	{
		// Packets arriving while no instance exists are discarded.
		if (SingletonMonoBehavior<Multiplayer>.behaviorInstance == null)
		{
			return;
		}
		SingletonMonoBehavior<Multiplayer>.behaviorInstance.receivedPackets.Add(packet);
	}
	
	void AdjustTimeStep(float time, ref float delta)
	{
		// Fast links skip clamping. For example, with timeStamp 10.0, an oldest heartbeat at 9.9
		// and a delta of 0.016, the sum is 0.116, which is below 0.325, so the full delta is kept.
		float restDeltaTime = time - oldestHeartBeat + delta;
		
		if (restDeltaTime < slowdownThreshold)
		{
			return; // No need to clamp on fast connections
		}
		
		// 1 - linear from 0 at slowdownThreshold to 1 at slowThreshold
		float partialPath = timeSinceLastHeartBeat - slowdownThreshold;
		float totalPath = slowThreshold;
		
		// A previous-frame gap beyond 1.30 stops the clock entirely. Between 0.325 and 1.30 the
		// step shrinks in proportion.
		if (totalPath < partialPath)
		{
			delta = 0f;
		}
		else if (partialPath > 0)
		{
			delta = delta * (1f - partialPath / totalPath);
		}
	}
}
