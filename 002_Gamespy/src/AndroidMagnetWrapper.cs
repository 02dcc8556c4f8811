/*
 * Bridges the game to the AndroidMagnet plugin for finding nearby devices and pairing two of them
 * for local multiplayer. Awake registers the plugin callbacks and initialises the service. Each
 * frame, Update pumps the plugin. While connected, it also refreshes cached user and channel data
 * every few seconds, runs a pairing state machine once a second, keeps the plugin's nickname and
 * state in line with the requested ones, and hands out one queued notification. Pairing works
 * through channel tags: the inviter creates a channel whose tag names the target and the sender,
 * the invitee joins it after matching and validating that tag, and a refusal is signalled by
 * creating a channel with a reject tag. Outcomes reach the game through the static events.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Magnet implementation for Android.
/// </summary>
public class AndroidMagnetWrapper : SingletonMonoBehavior<AndroidMagnetWrapper>
{
	/// <summary>
	/// The wrapper's own view of a device's state; MapMagnetState translates the plugin's numeric
	/// states into it, and the range Online to SinglePlayer, in declaration order, is what
	/// InviteOtherPlayer and JoinOtherPlayerGame accept as a starting state.
	/// </summary>
	public enum MagnetGameState
	{
		Invalid = 0,
		Unavailable,
		Busy,
		Online,
		InMenus, // only seen by local devices
		SinglePlayer, // only seen by local devices
		PairingWithOtherPlayer, // only seen by local devices
		LocalMultiplayer,
		OnlineMP,
	}
	
	/// <summary>
	/// Kind of request carried in the second piece of a channel tag; TryParseChannelTag maps
	/// "invite" and "reject" to these values.
	/// </summary>
	private enum ChannelTagType
	{
		Invite,
		Reject,
	}
	
	/// <summary>
	/// Passed to callbackOnPairingFailed; Timeout, UserCancelled and Rejected come from
	/// HandleState, ValidationFailed from JoinOtherPlayerGame, and every other failure path reports
	/// Other.
	/// </summary>
	public enum PairingFailedReason
	{
		Other,
		
		UserCancelled,
		Timeout,
		Rejected,
		ValidationFailed,
	}
	
	/// <summary>
	/// StatusNotification is queued when a user first appears or changes state;
	/// AutoMatchNotification when a channel tag invites this device's node.
	/// </summary>
	public enum NotificationType
	{
		StatusNotification,
		AutoMatchNotification,
	}
	
	/// <summary>
	/// Snapshot of one user taken during a refresh or by GetAllMatchedPlayers; it is not updated
	/// afterwards.
	/// </summary>
	public class PlayerInfo
	{
		public string playerId;
		public string alias;
		public MagnetGameState state;
		
		public PlayerInfo(string playerId, string alias, MagnetGameState state)
		{
			this.playerId = playerId;
			this.alias = alias;
			this.state = state;
		}
	}
	
	/// <summary>
	/// Queued by EnqueueNotification and handed to callbackOnNotification one per frame by
	/// DispatchNotification.
	/// </summary>
	public class NotificationItem
	{
		public NotificationType type;
		
		public string node;
		public string nick;
		public MagnetGameState state;
	}

    /// <summary>
    /// Static events, so handlers stay attached independently of the singleton instance; each one
    /// is raised only when it has at least one handler.
    /// </summary>
    public static event Action callbackOnMagnetConnectionLost;
    public static event Action<NotificationItem> callbackOnNotification;
    public static event Action<string> callbackOnPairingStarted;
    public static event Action<string, PairingFailedReason> callbackOnPairingFailed;
    public static event Action<string> callbackOnPairingCancelled;
    public static event Action<string> callbackOnPairingSuccessful;
    /// <summary>
    /// JoinOtherPlayerGame asks this whether to accept an invite, passing the sender node and the
    /// decoded extra data. With several handlers the last one's result is used, and with none the
    /// invite is accepted.
    /// </summary>
    public static event Func<string, string, bool> callbackOnValidateInvitation;
    public static event Action callbackOnEnterLocalMultiplayer;
    public static event Action<MagnetGameState> callbackOnInvalidState;

    /// <summary>
    /// Service name, maximum player count and application name are passed to AndroidMagnet.init in
    /// Awake.
    /// </summary>
    private const string MagnetServiceName = "com.samsung.magnet.service.com.zenmetor.gunbros2";
    private const string ApplicationName = "Gun Bros 2";
    
    // keys
    private const string USERPREFS_KEY_NICKNAME = "Magnet_Nickname";
    /// <summary>
    /// Both notification flags are stored as text and read back with a case-insensitive comparison
    /// against "true".
    /// </summary>
    private const string USERPREFS_KEY_STATUS_NOTIFICATION = "Magnet_StatusNotification";
    private const string USERPREFS_KEY_AUTO_MATCH_NOTIFICATION = "Magnet_AutoMatchNotification";
    
    private const string ChannelTagPrefix = "gb2"; // use short prefix to fit in iOS message limit
    private const string ChannelTagInvite = "invite"; // use short strings to fit in iOS message limit
    private const string ChannelTagReject = "reject";
    /// <summary>
    /// Joins the pieces of a channel tag, e.g. "gb2____invite____A____B"; a node or data piece
    /// containing this separator would split into extra pieces when parsed.
    /// </summary>
    private const string ChannelTagSeparator = "____";
    
    // instantiate on first use by Multiplayer
    public static byte instantiateOnAccess = 0;
    
    /// <summary>
    /// Caches of channels by id and users by node, kept across refreshes; UpdateMagnetInfo may
    /// replace them with new dictionaries, so references to the old ones go stale.
    /// </summary>
    private Dictionary<string, ChannelInfoWrapper> _ciDict;
    private Dictionary<string, UserInfoWrapper> _uiDict;
    /// <summary>
    /// _piList holds the non-suspended users from the latest refresh; _notificationQueue holds
    /// pending notifications, oldest first.
    /// </summary>
    private List<PlayerInfo> _piList;
    private Queue<NotificationItem> _notificationQueue;
    
    /// <summary>
    /// Counts refresh passes; a wrapper stamped with the current count was seen in the latest pass.
    /// </summary>
    private int _magnetInfoVersion;
    /// <summary>
    /// The requested state; EnsureMagnetState pushes it to the plugin whenever the plugin's own
    /// state differs.
    /// </summary>
    private MagnetGameState _state;
    
    private string _nickname;
    private string _targetUserNode; // node of user to pair with
    /// <summary>
    /// Remembers the inviter found in the last refresh, so the same invite is not announced again
    /// on every pass.
    /// </summary>
    private string _lastFoundInvitingUserNode;
    private bool _isInviting; // is this user the one who initiated the pairing?
    private bool _isCancellingPairing; // is this user cancelling the pairing?
    
    /// <summary>
    /// Size of the plugin's user list, suspended users included.
    /// </summary>
    private int _nearbyUserCount;
    private bool _enableStatsNotifications;
    private bool _enableAutoMatchNotifications;
    /// <summary>
    /// A cached dictionary is discarded when it holds more than this factor times the entries the
    /// plugin currently reports.
    /// </summary>
    private float _maxMagnetInfoCountFactor = 3f;
    private int _maxNotificationQueueLength = 50;
    
    /// <summary>
    /// Countdown timers in seconds. _pairingTimer starts at _pairingTimeout when pairing begins,
    /// and HandleState reports a Timeout once it drops below zero.
    /// </summary>
    private float _updateMagnetInfoTimer;
    private float _handleStateTimer;
    private float _pairingTimer;
    private float _updateMagnetInfoInterval = 3f;
    private float _handleStateInterval = 1f;
    private float _pairingTimeout = 60f;
    
    public int nearbyUserCount
    {
        get { return _nearbyUserCount; }
    }
    
    public bool isInviting
    {
        get { return _isInviting; }
    }

    /// <summary>
    /// True while a cancel has been requested and HandleState has not yet handled it.
    /// </summary>
    public bool isCallcellingPairing {
        get { return _isCancellingPairing; }
    }
    
    public string targetUserNode
    {
        get { return _targetUserNode; }
    }
    
    public bool enableStatsNotifications
    {
        get { return _enableStatsNotifications; }
        set { _enableStatsNotifications = value; }
    }
    
    public bool enableAutoMatchNotifications
    {
        get { return _enableAutoMatchNotifications; }
        set { _enableAutoMatchNotifications = value; }
    }
    
    public int maxNotificationQueueLength
    {
        get { return _maxNotificationQueueLength; }
        set
        {
            // Negative values are ignored; 0 still keeps one item, since EnqueueNotification drops
            // an item only when the count exceeds the limit.
            if (value < 0) return;
            _maxNotificationQueueLength = value;
        }
    }
    
    /// <summary>
    /// Returns the requested state, which may differ from the plugin's (GetState reads the plugin's
    /// state instead); setting it goes through SetState.
    /// </summary>
    public MagnetGameState state
    {
        get { return _state; }
        set { SetState(value); }
    }
    
    /// <summary>
    /// Setting ignores null; the new name reaches the plugin on a later frame through
    /// EnsureNickname and is stored only by SaveSettings.
    /// </summary>
    public string nickname
    {
        get { return _nickname; }
        set { SetNick(value); }
    }
    
    /// <summary>
    /// Node of this device as reported by the plugin; tags built by this class use it as the sender
    /// by default.
    /// </summary>
    public string currentUserNode
    {
        get { return AndroidMagnet.CURRENT_USER.node; }
    }
    
    void Awake()
    {
        // Caches, settings and plugin callbacks are set up only when InitInstance returns true;
        // otherwise Awake does nothing further.
        if (InitInstance ())
        {
            _ciDict = new Dictionary<string, ChannelInfoWrapper>();
            _uiDict = new Dictionary<string, UserInfoWrapper>();
            _piList = new List<PlayerInfo>();
            // The argument is only an initial capacity; EnqueueNotification enforces the length
            // limit.
            _notificationQueue = new Queue<NotificationItem>(_maxNotificationQueueLength);
            
            LoadSettings();
            
            // Each plugin event is routed to a private handler of this instance through a static
            // MagnetCallbacks field.
            MagnetCallbacks.MAGNET_AVAILABILITY_CALLBACK =
                new MagnetCallbacks.d_magnetAvailablilityCallbackPublic(OnMagnetAvaliability);
            MagnetCallbacks.USER_LOGGED_IN_CALLBACK =
                new MagnetCallbacks.d_standardUserStateCallback(OnUserLoggedIn);
            MagnetCallbacks.USER_LOGGED_OUT_CALLBACK =
                new MagnetCallbacks.d_standardUserStateCallback(OnUserLoggedOut);
            MagnetCallbacks.ON_INCOMING_RAW_PACKET =
                new MagnetCallbacks.d_onIncomingRawPacketPublic(OnIncomingRawPacket);
            MagnetCallbacks.JOIN_FAILED_CALLBACK =
                new MagnetCallbacks.d_joinFailedCallback(OnChannelJoinFailed);
            MagnetCallbacks.CONNECTION_LOST_CALLBACK =
                new MagnetCallbacks.d_connectionLostCallback(OnConnectionLost);
            MagnetCallbacks.CHANNEL_EMPTY_CALLBACK =
                new MagnetCallbacks.d_channelEmptyCallback(OnChannelEmpty);
            MagnetCallbacks.MY_CHANNEL_CREATED_SUCCESSFULLY_CALLBACK =
                new MagnetCallbacks.d_channelCreationResultCallbackPublic(OnMyChannelCreatedSuccessfully);
            MagnetCallbacks.CHANNEL_CREATION_MAGNET_UNAVAILABLE_CALLBACK =
                new MagnetCallbacks.d_channelCreationResultCallbackPublic(OnChannelCreationMagnetUnavailable);
            MagnetCallbacks.OTHER_USER_CREATED_CHANNEL_CALLBACK =
                new MagnetCallbacks.d_channelCreatedCallback(OnOtherUserCreatedChannel);
            
            AndroidMagnet.doInitCallbacks();
			AndroidMagnet.init(MagnetServiceName, Multiplayer.maximumPlayers, ApplicationName);

            DontDestroyOnLoad(objectInstance);
        }
    }
    
    void Update()
    {
        // The plugin gets the frame time in whole milliseconds, at least 1: a 16.7 ms frame passes
        // 16, and a 0.4 ms frame passes 1.
        AndroidMagnet.onUpdate((int) Math.Max(Time.deltaTime * 1000f, 1f));
        
        // While disconnected, only the plugin is pumped; caches, timers, state pushes and
        // notifications wait.
        if (AndroidMagnet.isMagnetConnected())
        {
			// The refresh runs before DispatchNotification, so a notification it queues can be
			// handed out in the same frame.
			UpdateMagnetInfo();
            HandleState();
            EnsureNickname();
            EnsureMagnetState();
            DispatchNotification();
        }
    }
    
    private void OnApplicationFocus(bool focus)
    {
        // Forwards focus gain and loss to the plugin as resume and suspend.
        if (focus) AndroidMagnet.onAppResume();
        else AndroidMagnet.onAppSuspend();
    }
    
    void OnDestroy()
    {
        AndroidMagnet.destroyBeforeExit();
    }

    /// <summary>
    /// Reports the plugin connection, not the wrapper's state.
    /// </summary>
    public bool IsAvailable()
    {
        return AndroidMagnet.isMagnetConnected();
    }

    public void LoadSettings()
    {
        // GenerateRandomNickname runs on every load, even when a nickname is already stored,
        // because the default argument is evaluated before the call.
        _nickname = PlayerPrefs.GetString(USERPREFS_KEY_NICKNAME, GenerateRandomNickname());
        // The comparison ignores case because SaveSettings writes bool.ToString(), which yields
        // "True" or "False".
        _enableStatsNotifications = String.Compare(PlayerPrefs.GetString(USERPREFS_KEY_STATUS_NOTIFICATION, "true"), "true", true) == 0;
        _enableAutoMatchNotifications = String.Compare(PlayerPrefs.GetString(USERPREFS_KEY_AUTO_MATCH_NOTIFICATION, "true"), "true", true) == 0;
    }
    
    public void SaveSettings()
    {
        PlayerPrefs.SetString(USERPREFS_KEY_NICKNAME, _nickname);
        PlayerPrefs.SetString(USERPREFS_KEY_STATUS_NOTIFICATION, _enableStatsNotifications.ToString());
        PlayerPrefs.SetString(USERPREFS_KEY_AUTO_MATCH_NOTIFICATION, _enableAutoMatchNotifications.ToString());
        PlayerPrefs.Save();
    }
    
    public MagnetGameState GetState()
    {
        // Returns Unavailable while disconnected; otherwise the plugin's current state, which can
        // lag behind the requested one.
        if (!AndroidMagnet.isMagnetConnected()) return MagnetGameState.Unavailable;
        return MapMagnetState(AndroidMagnet.CURRENT_USER.state);
    }
    
    public void SetState(MagnetGameState state)
    {
        _state = state;
        // Pushes the value to the plugin at once if connected; otherwise Update pushes it once a
        // connection exists.
        EnsureMagnetState();
    }
    
    public List<PlayerInfo> GetAllNearbyPlayers()
    {
        // Returns the list built by the last refresh, without suspended users; a refresh assigns a
        // new list rather than changing this one, so a caller's reference keeps the older
        // contents.
        return _piList;
    }
    
    /// <summary>
    /// Lists this device first, then every user from a fresh plugin list whose channel equals this
    /// device's channel. Returns null when the user cache is empty or this device is in no channel.
    /// </summary>
    public List<PlayerInfo> GetAllMatchedPlayers()
    {        
        Dictionary<string, UserInfoWrapper> uiDict = _uiDict;
        if (uiDict == null || uiDict.Count == 0) return null;
        
        AndroidMagnet.UserInfo localUser = AndroidMagnet.CURRENT_USER;
        if (localUser.channel == null) return null;
        
        PlayerInfo local = new PlayerInfo(localUser.node, localUser.nick, MapMagnetState(localUser.state));
        List<PlayerInfo> matchedPlayers = new List<PlayerInfo>();
        
        matchedPlayers.Add(local);
        
        List<AndroidMagnet.UserInfo> userList = AndroidMagnet.getUserListCopy(false);
        for (int i = 0; i < userList.Count; i++)
        {
            AndroidMagnet.UserInfo user = userList[i];
            if (user.channel == localUser.channel)
            {
                PlayerInfo rplayer = new PlayerInfo(user.node, user.nick, MapMagnetState(user.state));
                matchedPlayers.Add(rplayer);
            }
        }
        
        return matchedPlayers;
    }
    
    public void SendPacket(byte[] packet)
    {
        // packet must not be null, since its Length is read to give the byte count.
        AndroidMagnet.sendPacket(packet, packet.Length);
    }

    /// <summary>
    /// Starts pairing as the inviter by creating a channel whose tag addresses node and carries
    /// additionalData Base64-encoded. Each failure reports Other through OnPairingFailed, which
    /// also sets Busy, and returns false.
    /// </summary>
    public bool InviteOtherPlayer(string node, string additionalData)
    {
		if (!AndroidMagnet.isMagnetConnected()) {
			OnPairingFailed (node, PairingFailedReason.Other);
			return false;
		}
        // Only Online, InMenus and SinglePlayer may start a pairing; this checks the requested
        // state, not the plugin's.
        if (state < MagnetGameState.Online || state > MagnetGameState.SinglePlayer)
        {
            OnPairingFailed(node, PairingFailedReason.Other);
            return false;
        }
        
        // Looks the user up in a fresh copy of the plugin's user list, not in the cache.
        UserInfoWrapper user = FindUser(node);
		if (user == null) {
			OnPairingFailed(node, PairingFailedReason.Other);
			return false;
		}
        
        string channelTag = CreateChannelTagInviteOther(node, currentUserNode, additionalData);
        bool res = AndroidMagnet.createChannel(channelTag);
        
        if (!res)
        {
            OnPairingFailed(node, PairingFailedReason.Other);
            return false;
        }
        
        // These fields are set only after createChannel succeeds; HandleState then watches this
        // pairing and fails it as a Timeout after _pairingTimeout (60) seconds.
        _isInviting = true;
        _targetUserNode = user.node;
        _pairingTimer = _pairingTimeout;
        state = MagnetGameState.PairingWithOtherPlayer;
        
        OnPairingStarted(node);
        return true;
    }
    
    /// <summary>
    /// Accepts another player's invite by joining the channel that player is in. Each check only
    /// sets failed, so later lookups still run after an earlier failure (guarded against null), and
    /// every failure ends in one OnPairingFailed call.
    /// </summary>
    public bool JoinOtherPlayerGame(string node)
    {
        bool failed = false;
        PairingFailedReason reason = PairingFailedReason.Other;
        
        // fetch user and channel information
        if (!AndroidMagnet.isMagnetConnected()) {
			failed = true;
		}
        
        if (!failed) {
			if (state < MagnetGameState.Online || state > MagnetGameState.SinglePlayer) {
				failed = true;
			}
		}
        
        UserInfoWrapper user = FindUser(node);
        string channelId = user != null ? user.channel : null;
        
        if (!failed) {
			if (user == null || channelId == null) {
				failed = true;
			}
		}
        
        ChannelInfoWrapper channel = FindChannel(channelId);
        if (!failed && channel == null) {
			failed = true;
		}
		
		// validate channelTag and check if the invitation is still valid
        string otherChannelTag = channel != null ? channel.tag : null;
        
        // The expected tag is built without extra data, so the prefix test accepts an invite that
        // carries some, e.g. expected "gb2____invite____me____them" matches
        // "gb2____invite____me____them____aGk=".
        string expectedSelfChannelTag = CreateChannelTagInviteOther(currentUserNode, node);
        
        if (!failed && !IsChannelTagMatched(otherChannelTag, expectedSelfChannelTag)) {
			failed = true;
		}
        
        ChannelTagType otherChannelTagType;
        string otherChannelToNode, otherChannelFromNode, otherChannelAdditionalData = null;
        
        // Parsing recovers the inviter's decoded extra data for the validation step below.
        if (!failed && !TryParseChannelTag(otherChannelTag, out otherChannelTagType,
                                           out otherChannelToNode,
                                           out otherChannelFromNode,
                                           out otherChannelAdditionalData)) {
			failed = true;
		}
        
        // A refused invite is answered with a reject channel before failing, and the reason
        // becomes ValidationFailed.
        if (!failed && !OnValidateInvitation(node, otherChannelAdditionalData))
        {
            reason = PairingFailedReason.ValidationFailed;
            RejectOtherPlayerInvitation(node); // make sure they want to receive the reject signal
            failed = true;
        }
		
		// attempt to join channel
		if (!failed && !AndroidMagnet.joinChannel(channelId)) {
			failed = true;
		}
		
		if (failed) {
			OnPairingFailed(node, reason);
			return false;
		}
		
		// finalize
        _isInviting = false;
        _targetUserNode = user.node;
        _pairingTimer = _pairingTimeout;
        state = MagnetGameState.PairingWithOtherPlayer;
        
        OnPairingStarted(node);
        return true;
    }
    
    /// <summary>
    /// Only sets the flag; HandleState leaves the channel and reports UserCancelled on its next
    /// pass. Ignored outside pairing or when a cancel is already pending.
    /// </summary>
    public void CancelPairing()
    {
        if (state != MagnetGameState.PairingWithOtherPlayer) return;
        if (_isCancellingPairing) return;
        _isCancellingPairing = true;
    }
    
    /// <summary>
    /// Leaves any channel and sets Busy from any state; a pending cancel flag is cleared only when
    /// this is called during pairing.
    /// </summary>
    public void DisconnectFromMatch()
    {
        if (state == MagnetGameState.PairingWithOtherPlayer) {
			if (_isCancellingPairing) {
				_isCancellingPairing = false;
			}
		}
        
        _targetUserNode = null;
        
        LeaveCurrentChannel();
        state = MagnetGameState.Busy;
    }

    /// <summary>
    /// Refuses node's invite by creating a channel tagged as a reject from this device to node; the
    /// inviter's HandleState finds it by tag and fails with Rejected. State becomes Busy even when
    /// channel creation fails.
    /// </summary>
    public void RejectOtherPlayerInvitation(string node)
    {
        // do nothing if in a channel already
        if (AndroidMagnet.CURRENT_USER.channel != null) return;
        
        // exit if user does not exist
        if (FindUser(node) == null) return;
        
        string channelTag = CreateChannelTagRejectOther(node, currentUserNode);
        bool res = AndroidMagnet.createChannel(channelTag);

        if (!res) {
			Debug.Log("Failed to reject user's invitation");
		}
        state = MagnetGameState.Busy;
    }
    
    /// <summary>
    /// Tests the given value, not this device's state.
    /// </summary>
    public bool IsMultiplayable(MagnetGameState state)
    {
        return state == MagnetGameState.InMenus || state == MagnetGameState.SinglePlayer;
    }

    /// <summary>
    /// Null or empty profile data is not sent to the plugin.
    /// </summary>
    public void SetLocalPlayerProfile(string profileData)
    {
        if (String.IsNullOrEmpty(profileData))
            return;
        
        AndroidMagnet.setMyMetadata(profileData);
    }
    
    /// <summary>
    /// Reads metadata from a fresh plugin user list; returns null for a null or unknown node.
    /// </summary>
    public string GetRemotePlayerProfile(string node)
    {
        if (node == null)
            return null;
        
        UserInfoWrapper uiw = FindUser(node);
        
        if (uiw == null) return null;
        
        Debug.Log("Getting remote profile data for: " + node);
        return uiw.metadata;
    }
    
    private void OnMagnetAvaliability(bool available)
    {
        if (available) SetNick(_nickname);
    }
    
    private void OnUserLoggedIn(string node, string nick)
    {
        // no actions needed
    }
    
    private void OnUserLoggedOut(string node, string nick)
    {
        // no actions needed
    }
    
    /// <summary>
    /// Hands the raw bytes to MessageHook; peerId is not passed on.
    /// </summary>
    private void OnIncomingRawPacket(byte[] data, string peerId)
    {
        MessageHook.ReceiveMessage(data); 
    }
    
    /// <summary>
    /// Reports a failed pairing for the current target on either side; the log text is the only
    /// thing that differs between inviter and invitee.
    /// </summary>
    private void OnChannelJoinFailed(string channelId)
    {
		if (_isInviting) {
			Debug.Log("Failed to create channel");
		}
		else {
			Debug.Log("Failed to join channel");
		}
        OnPairingFailed(_targetUserNode, PairingFailedReason.Other);
    }
    
    /// <summary>
    /// Reached from the plugin callback and from HandleState when a local match breaks.
    /// </summary>
    private void OnConnectionLost()
    {
        if (callbackOnMagnetConnectionLost != null)
            callbackOnMagnetConnectionLost();
    }
    
    private void OnChannelEmpty()
    {
        // no actions needed
    }
    
    /// <summary>
    /// Pushes the requested state to the plugin now that its channel exists.
    /// </summary>
    private void OnMyChannelCreatedSuccessfully()
    {
        EnsureMagnetState();
    }
    
    /// <summary>
    /// Fails the pairing only if one is in progress.
    /// </summary>
    private void OnChannelCreationMagnetUnavailable()
    {
        if (state == MagnetGameState.PairingWithOtherPlayer)
        {
            OnPairingFailed(_targetUserNode, PairingFailedReason.Other);
        }
    }
    
    private void OnOtherUserCreatedChannel(string channel, string nick, string tag)
    {
        // no actions needed
    }
    
    private void OnNotification(NotificationItem notification)
    {
        if (callbackOnNotification != null)
            callbackOnNotification(notification);
    }
    
    private void OnPairingStarted(string targetNode)
    {
        if (callbackOnPairingStarted != null)
            callbackOnPairingStarted(targetNode);
    }
    
    /// <summary>
    /// Sets Busy before raising the event, so handlers already see Busy.
    /// </summary>
    private void OnPairingFailed(string targetNode, PairingFailedReason reason = PairingFailedReason.Other)
    {
        state = MagnetGameState.Busy;
        if (callbackOnPairingFailed != null)
            callbackOnPairingFailed(targetNode, reason);
    }
    
    private void OnPairingCancelled(string targetNode)
    {
        state = MagnetGameState.Busy;
        if (callbackOnPairingCancelled != null)
            callbackOnPairingCancelled(targetNode);        
    }
    
    /// <summary>
    /// Does not change state; HandleState sets LocalMultiplayer right after calling this.
    /// </summary>
    private void OnPairingSuccessful(string targetNode)
    {
        if (callbackOnPairingSuccessful != null)
            callbackOnPairingSuccessful(targetNode);
    }
    
    private bool OnValidateInvitation(string fromNode, string additionalData)
    {
        if (callbackOnValidateInvitation != null)
            return callbackOnValidateInvitation(fromNode, additionalData);
        
        return true;
    }
    
    private void OnInvalidState(MagnetGameState state)
    {
        if (callbackOnInvalidState != null)
            callbackOnInvalidState(state);
    }
    
    private void OnEnterLocalMultiplayer()
    {
        if (callbackOnEnterLocalMultiplayer != null)
            callbackOnEnterLocalMultiplayer();
    }
    
    /// <summary>
    /// Translates the plugin's numeric user state; values not listed here, such as 2, 4 and 5,
    /// become Unavailable.
    /// </summary>
    private MagnetGameState MapMagnetState(int state)
    {
        switch (state)
        {
            case 0: return MagnetGameState.Online;
            case 1: return MagnetGameState.InMenus;
            case 3: return MagnetGameState.SinglePlayer;
            case 7: return MagnetGameState.PairingWithOtherPlayer;
            case 8: return MagnetGameState.LocalMultiplayer;
            case 6: return MagnetGameState.Busy;
            default: return MagnetGameState.Unavailable;
        }
    }
    
    /// <summary>
    /// Runs on every connected frame and calls setNick only when the plugin's nick differs, so a
    /// rename reaches the plugin on the next connected frame.
    /// </summary>
    private void EnsureNickname()
    {
        if (AndroidMagnet.CURRENT_USER.nick != _nickname) {
			// only changes local and remote server values if necessary
            AndroidMagnet.setNick(_nickname);
		}
    }
    
    /// <summary>
    /// If the plugin's mapped state differs from the requested one, calls the plugin entry for the
    /// requested state. Online, Unavailable and Invalid have no entry, so requesting them changes
    /// nothing in the plugin. Example: requesting InMenus while the plugin reports 0 (Online) calls
    /// onEnterMenus.
    /// </summary>
    private void EnsureMagnetState()
    {
        if (!AndroidMagnet.isMagnetConnected()) return;
        
        MagnetGameState oldState = state;
        MagnetGameState currentState = MapMagnetState(AndroidMagnet.CURRENT_USER.state);
        
        if (oldState == currentState) return;
        
        switch (state)
        {
            case MagnetGameState.Busy: 
                AndroidMagnet.onUserBusy();
                break;
            case MagnetGameState.InMenus:
                AndroidMagnet.onEnterMenus();
                break;
            case MagnetGameState.SinglePlayer:
                AndroidMagnet.onEnterSinglePlayer();
                break;
            case MagnetGameState.PairingWithOtherPlayer:
                AndroidMagnet.onSeekingPlayersForLocalMP();
                break;
            case MagnetGameState.LocalMultiplayer:
                AndroidMagnet.onStartedLocalMP();
                break;
            case MagnetGameState.OnlineMP:
                AndroidMagnet.onEnterOnlineMP();
                break;
        }
    }
    
    /// <summary>
    /// Every _updateMagnetInfoInterval (3) seconds, rebuilds the user list and the user and channel
    /// caches from the plugin, queues status and auto-match notifications, and stamps each touched
    /// wrapper with a new version. The timer starts at zero, so the first connected frame refreshes
    /// at once.
    /// </summary>
    private void UpdateMagnetInfo()
    {
        if (_updateMagnetInfoTimer > 0f)
        {
            _updateMagnetInfoTimer -= Time.deltaTime;
            return;
        }
        
        _updateMagnetInfoTimer = _updateMagnetInfoInterval;
        
        int oldVersion = _magnetInfoVersion;
        int newVersion = oldVersion + 1;
        
        List<AndroidMagnet.UserInfo> uc = AndroidMagnet.getUserListCopy(false);
        List<AndroidMagnet.ChannelInfo> cc = AndroidMagnet.getChannelList();
        
        Dictionary<string, UserInfoWrapper> uiDict;
        Dictionary<string, ChannelInfoWrapper> ciDict;
            
        List<PlayerInfo> piList = new List<PlayerInfo>();
        
        // Counted before suspended users are skipped.
        _nearbyUserCount = uc.Count;
        
        // need to remove old records to prevent too many unnecessary entries
        if (_uiDict.Count > uc.Count * _maxMagnetInfoCountFactor)
        {
            // Example: with 2 users reported and 7 cached, 7 > 2 * 3, so a new dictionary is
            // started; with 0 users, any cached entry triggers this. Starting fresh makes every
            // user count as new below, so each one gets a status notification.
            uiDict = new Dictionary<string, UserInfoWrapper>();
        }
        else
        {
            uiDict = _uiDict;
        }
        
        if (_ciDict.Count > cc.Count * _maxMagnetInfoCountFactor)
        {
            ciDict = new Dictionary<string, ChannelInfoWrapper>();
        }
        else
        {
            ciDict = _ciDict;
        }
        
        for (int i = 0; i < uc.Count; i++)
        {
            AndroidMagnet.UserInfo user = uc[i];
            
            // skip offline or temporarily disconnected users
            if (user.suspended) continue;
            
            UserInfoWrapper uiw;
            string userNode = user.node;
            string userNick = user.nick;
            string userChannel = user.channel;
            MagnetGameState userState = MapMagnetState(user.state);
            
            PlayerInfo ui = new PlayerInfo(userNode, userNick, userState);
            piList.Add(ui);
            
            // check previous record and determine whether it should trigger a notification
            bool hasNotification = false;
            if (uiDict.TryGetValue(userNode, out uiw))
            {
                // uiw.state still reads the previous pass's record here, because userInfo is
                // replaced only further down.
                MagnetGameState stateOld = MapMagnetState(uiw.state);
                
                if (userState != stateOld && _enableStatsNotifications) {
					hasNotification = true;
				}
            }
            else
            {
                uiw = new UserInfoWrapper();
                uiDict.Add(userNode, uiw);
                
                // A newly seen user is announced whether or not status notifications are enabled.
                hasNotification = true;
            }
            
            // validate channel tracking
            string channelOld = uiw.userInfo != null ? uiw.prevChannel : null;
            
            // Re-links the user when it changed channel or its channel entry is missing, e.g.
            // after the channel cache was started fresh.
            if (channelOld != userChannel || (userChannel != null && !ciDict.ContainsKey(userChannel)))
            {
                // remove from old channel
                ChannelInfoWrapper ciwOld;
                
                if (channelOld != null && ciDict.TryGetValue(channelOld, out ciwOld))
                    ciwOld.users.Remove(userNode);
                
                // add to new channel
                if (userChannel != null)
                {
                    ChannelInfoWrapper ciw;
                    
                    if (!ciDict.TryGetValue(userChannel, out ciw))
                    {
                        ciw = new ChannelInfoWrapper();
                        ciDict.Add(userChannel, ciw);
                    }
                    
                    ciw.users[userNode] = uiw;
                }
                
                uiw.prevChannel = userChannel;
            }
            
            uiw.version = newVersion;
            uiw.userInfo = user;
            // The entry exists here: it was either found by the check above or added in the block
            // above.
            uiw.channelInfo = userChannel != null ? ciDict[userChannel] : null;
            
            if (hasNotification) {
				EnqueueNotification(NotificationType.StatusNotification, userNode, userNick, userState);
			}
        }
        
        string currentUserNode = this.currentUserNode;
        
        // process channels for eligible channels
        UserInfoWrapper autoMatchUserInvite = null;
        
        // Each listed channel not skipped below is cached and stamped. At most one auto-match
        // inviter is picked per pass, because invite checks stop once one is found.
        for (int j = 0; j < cc.Count; j++)
        {
            AndroidMagnet.ChannelInfo channel = cc[j];
            
            // do not list channels that are SUSPEND/RESUMABLE
            if (channel.state == 1) continue;
            
            string channelId = channel.name;
            string channelTag = channel.tag;
            
            bool hasNotification = false;
            
            ChannelInfoWrapper ciw;
            if (!ciDict.TryGetValue(channelId, out ciw))
            {
                ciw = new ChannelInfoWrapper();
                ciDict.Add(channelId, ciw);
            }
            
            ciw.version = newVersion;
            ciw.channelInfo = channel;
            
            ChannelTagType channelTagType;
            string channelToNode, channelFromNode, channelExtraData;
            
            // Only an invite addressed to this device's node counts; reject tags and invites to
            // other devices are ignored.
            if (_enableAutoMatchNotifications && autoMatchUserInvite == null
                && TryParseChannelTag(channelTag, out channelTagType,
                                      out channelToNode,
                                      out channelFromNode,
                                      out channelExtraData))
            {
                if (channelTagType == ChannelTagType.Invite && channelToNode == currentUserNode)
                {
                    hasNotification = true;
                }
            }
            
            if (hasNotification)
            {
                var users = ciw.users;
                
                foreach (UserInfoWrapper uiw in users.Values)
                {
                    // only notify devices which are new enough in the user tree
                    if (uiw.version >= newVersion)
                    {
                        // An inviter that was already announced is still remembered here, and the
                        // loop goes on, so another up-to-date user in the same channel can still
                        // be announced.
                        autoMatchUserInvite = uiw;
                        
                        // make sure the user has not already been notified
                        if (_lastFoundInvitingUserNode != autoMatchUserInvite.node)
                        {
                            EnqueueNotification(NotificationType.AutoMatchNotification, uiw.node, uiw.nick, MapMagnetState(uiw.state));
                            break;
                        }
                    }
                }
            }
        }
        
        // An inviter missing for one pass is forgotten, so it is announced again if it reappears.
        _lastFoundInvitingUserNode = autoMatchUserInvite != null ? autoMatchUserInvite.node : null;
        
        // The caches are swapped in only at the end, so a fresh dictionary replaces the old one as
        // a whole.
        _uiDict = uiDict;
        _ciDict = ciDict;
        _piList = piList;
        _magnetInfoVersion = newVersion;
    }
    
    /// <summary>
    /// Once a second, acts on the requested state: Busy and Unavailable are reported as invalid,
    /// idle states leave stray channels, pairing is checked for failure or success, and a local
    /// match is checked for a lost partner. _pairingTimer counts down on every connected frame,
    /// outside the one-second throttle.
    /// </summary>
    private void HandleState()
    {
        // heuristic pairing failed timer
        if (_pairingTimer > 0f) _pairingTimer -= Time.deltaTime;
        
        if (_handleStateTimer > 0f)
        {
            _handleStateTimer -= Time.deltaTime;
            return;
        }
        
        _handleStateTimer = _handleStateInterval;
        
        MagnetGameState now = state;
        
        switch (state)
        {
            case MagnetGameState.Unavailable:
            case MagnetGameState.Busy:
                OnInvalidState(state);
                break;
            
            case MagnetGameState.Online:
            case MagnetGameState.InMenus:
            case MagnetGameState.SinglePlayer:
                // make sure there are no channels attached since this is not needed
                string currentChannelId = AndroidMagnet.CURRENT_USER.channel;
                
                // A reject channel is kept while the inviter's invite to this device still exists,
                // so the inviter can still find the reject; any other channel is left.
                if (currentChannelId != null)
                {
                    // check if currently in a channel rejecting an invite request
                    ChannelInfoWrapper ciw = FindChannel(currentChannelId);
                    
                    bool res = true;
                    
                    if (ciw != null && ciw.tag != null)
                    {
                        ChannelTagType tagType;
                        string targetNode, fromNode, extraData;
                        
                        if (TryParseChannelTag(ciw.tag, out tagType, out targetNode, out fromNode, out extraData)
                            && tagType == ChannelTagType.Reject)
                        {
                            // check if other player is still rejecting
                            string oContent = CreateChannelTagInviteOther(currentUserNode, targetNode);
                            // Searches by substring, so the invite is found with or without extra
                            // data appended.
                            ChannelInfoWrapper ociw = FindChannelWithStringInTag(oContent);
                            
                            if (ociw != null) res = false; // if so, we keep the other player's request intact
                        }
                    }
                    
                    if (res) LeaveCurrentChannel();
                }
                
                break;
            
            case MagnetGameState.PairingWithOtherPlayer:
                // check if pairing failed during this wait period.
                // this may occur when the other player is unavailable, has accepted another request or has rejected this one
                bool pairingFailed = false;
                PairingFailedReason pairingFailedReason = PairingFailedReason.Other;
                
                // Timeout is checked first, then a pending cancel, then a reject channel from the
                // target addressed to this device.
                if (_pairingTimer < 0f)
                {
                    pairingFailedReason = PairingFailedReason.Timeout;
                    pairingFailed = true;
                }
                else if (_isCancellingPairing)
                {
                    pairingFailedReason = PairingFailedReason.UserCancelled;
                    pairingFailed = true;
                }
                else
                {
                    string oContent = CreateChannelTagRejectOther(currentUserNode, _targetUserNode);
                    ChannelInfoWrapper ociw = FindChannelWithStringInTag(oContent);
                    
                    if (ociw != null)
                    {
                        pairingFailedReason = PairingFailedReason.Rejected;
                        pairingFailed = true;
                    }
                }
                
                if (pairingFailed)
                {
                    // Leaves the channel before reporting; the target is cleared only after the
                    // event, so handlers receive its node.
                    LeaveCurrentChannel();
                    
                    OnPairingFailed(_targetUserNode, pairingFailedReason);
                    _targetUserNode = null;
                    
                    _isCancellingPairing = false;
                    
                    state = MagnetGameState.Busy;
                }
                else
                {
                    UserInfoWrapper uiw = FindUser(_targetUserNode);
                    
                    // A target missing from the plugin's user list fails the pairing as Other, and
                    // OnPairingFailed sets Busy.
                    if (uiw == null)
                    {
                        OnPairingFailed(_targetUserNode, PairingFailedReason.Other);
                        break;
                    }
                    
                    // if any one player is advanced in the local multiplayer pairing
                    if (_isInviting)
                    {
                        // wait until the other device left the channel. sign of acceptance and will continue to local multiplayer state
                        if (uiw.channel == AndroidMagnet.CURRENT_USER.channel &&
                            MapMagnetState(uiw.state) == MagnetGameState.PairingWithOtherPlayer)
                        {
                            // Success on either side moves to LocalMultiplayer; the invitee then
                            // sees the inviter in LocalMultiplayer, which is its own success
                            // condition.
                            OnPairingSuccessful(_targetUserNode);
                            state = MagnetGameState.LocalMultiplayer;
                            OnEnterLocalMultiplayer();
                        }
                    }
                    else
                    {
                        // wait until this device notices the inviting device left the channel
                        if (AndroidMagnet.CURRENT_USER.channel == uiw.channel &&
                            MapMagnetState(uiw.state) == MagnetGameState.LocalMultiplayer)
                        {
                            // The invitee succeeds only after the inviter has reached
                            // LocalMultiplayer.
                            OnPairingSuccessful(_targetUserNode);
                            state = MagnetGameState.LocalMultiplayer;
                            OnEnterLocalMultiplayer();
                        }
                    }
                }

                break;
            
            case MagnetGameState.OnlineMP:
                break;
            
            case MagnetGameState.LocalMultiplayer:
                // check for software link consistency
                if (_targetUserNode == null)
                {
                    // should not occur
                    LeaveCurrentChannel();
                    OnConnectionLost();
                }

                // check if local user is in a channel by now
                if (AndroidMagnet.CURRENT_USER.channel == null)
                {
                    OnConnectionLost();
                }
                else
                {
                    // check if the other user is still in a user list and in the same channel or has moved from SEEKING_MP -> IN_LOCAL_MP
                    UserInfoWrapper uiw = FindUser(_targetUserNode);
                    
                    // The partner may still report the pairing state, because the invitee moves to
                    // LocalMultiplayer one check after the inviter.
                    if (uiw == null ||
                        uiw.channel != AndroidMagnet.CURRENT_USER.channel ||
                        (MapMagnetState(uiw.state) != MagnetGameState.PairingWithOtherPlayer &&
                        MapMagnetState(uiw.state) != MagnetGameState.LocalMultiplayer))
                    {
                        LeaveCurrentChannel();
                        OnConnectionLost();
                    }
                }
                
                break;
        }
    }

    /// <summary>
    /// Ignores null; neither stores nor pushes the name, which SaveSettings and EnsureNickname do.
    /// </summary>
    private void SetNick(string nick)
    {
        if (nick == null) return;
        if (_nickname != nick) _nickname = nick;
    }
    
    private Dictionary<string, UserInfoWrapper> GetUsersInCurrentChannel()
    {
        return GetUsersInChannel(AndroidMagnet.CURRENT_USER.channel);
    }
    
    /// <summary>
    /// Returns the cached user set of a channel from the last refresh; null for no channel or one
    /// not cached.
    /// </summary>
    private Dictionary<string, UserInfoWrapper> GetUsersInChannel(string channelId)
    {
        if (channelId == null) return null;

        ChannelInfoWrapper ciw;
        if (!_ciDict.TryGetValue(channelId, out ciw)) {
			return null;
		}
        
        return ciw.users;
    }
    
    private class ChannelTag
    {
        private ChannelTagType type;
        public string fromNode;
        public string toNode;
        public string additionalData;
    }
    
    /// <summary>
    /// Cached record of one channel: the plugin data from the latest pass, the pass number that
    /// last saw it, and the users seen in it, keyed by node.
    /// </summary>
    private class ChannelInfoWrapper
    {
        public int version;
        
        public AndroidMagnet.ChannelInfo channelInfo;
        public Dictionary<string, UserInfoWrapper> users = new Dictionary<string, UserInfoWrapper>();
        
        public string channelId
        {
            get { return channelInfo.name; }
        }
        
        public string tag
        {
            get { return channelInfo.tag; }
        }
    }
    
    /// <summary>
    /// Cached record of one user; the properties read the plugin record, and prevChannel is the
    /// channel noted at the last re-link in UpdateMagnetInfo.
    /// </summary>
    private class UserInfoWrapper
    {
        public int version;
        
        public AndroidMagnet.UserInfo userInfo;
        public string prevChannel;
        
        public ChannelInfoWrapper channelInfo;
        
        public string node
        {
            get { return userInfo.node; }
        }
        
        public string nick
        {
            get { return userInfo.nick; }
        }
        
        public string channel
        {
            get { return userInfo.channel; }
        }
        
        public int state
        {
            get { return userInfo.state; }
        }
        
        public string metadata
        {
            get { return userInfo.metadata; }
        }
    }

	/// <summary>
	/// Searches a fresh plugin channel list and returns a new wrapper holding only the plugin data,
	/// with an empty user set and version 0, not the cached entry.
	/// </summary>
	private ChannelInfoWrapper FindChannel(string channelId)
	{
	    if (channelId == null) return null;
	    
	    List<AndroidMagnet.ChannelInfo> cc = AndroidMagnet.getChannelList();
        for (int i = 0; i < cc.Count; i++)
        {
            AndroidMagnet.ChannelInfo channel = cc[i];
            if (channel.name == channelId) {
                return new ChannelInfoWrapper() { channelInfo = channel };
            }
        }
        
        return null;
	}
	
	/// <summary>
	/// Returns the first channel whose tag contains content anywhere, so a tag without extra data
	/// also matches one that has it appended.
	/// </summary>
	private ChannelInfoWrapper FindChannelWithStringInTag(string content)
	{
	    if (content == null) return null;
	    
	    List<AndroidMagnet.ChannelInfo> cc = AndroidMagnet.getChannelList();
        for (int i = 0; i < cc.Count; i++)
        {
            AndroidMagnet.ChannelInfo channel = cc[i];
            if (channel.tag != null && channel.tag.Contains(content)) {
                return new ChannelInfoWrapper() { channelInfo = channel };
            }
        }
        
        return null;
	}
	
	/// <summary>
	/// Linear search of a fresh copy of the plugin's user list; the returned wrapper has no channel
	/// link or version.
	/// </summary>
	private UserInfoWrapper FindUser(string node)
	{
	    if (node == null) return null;
	    
	    List<AndroidMagnet.UserInfo> uc = AndroidMagnet.getUserListCopy(false);
        for (int i = 0; i < uc.Count; i++)
        {
            AndroidMagnet.UserInfo user = uc[i];
            if (user.node == node) {
                return new UserInfoWrapper() { userInfo = user };
            }
        }
        
        return null;
	}
    
    private void LeaveCurrentChannel()
    {
        string currentChannel = AndroidMagnet.CURRENT_USER.channel;
        
        if (currentChannel != null) {
            AndroidMagnet.leaveChannel(currentChannel);
        }
    }
 
    private string GenerateRandomNickname()
    {
        // Seeded from milliseconds since startup, giving "player" followed by 0 to 999, e.g.
        // "player42"; two devices can get the same name.
        return "player" + (new System.Random((Int32)(Time.realtimeSinceStartup * 1000f)).Next(0,1000).ToString());
    }
    
    private bool IsChannelOfThisGame(string gameTag)
    {
        // True only for a non-null tag starting with "gb2".
        return gameTag != null && gameTag.StartsWith(ChannelTagPrefix);
    }
    
    private bool IsChannelTagMatched(string channelTagEvaluated, string channelTagExpected)
    {
        if (channelTagEvaluated == null || channelTagExpected == null)
            return false;
        
        // check if prefix one matches with the other. Base64 strings are encoded with 2 or 0 padding characters,
        // so the channelTagExpected parameter must not contain the padding characters.
        if (!channelTagEvaluated.StartsWith(channelTagExpected))
            return false;
        
        return true;
    }
    
    /// <summary>
    /// Joins gb2, invite, target node and sender node, plus Base64 of the UTF-8 additionalData when
    /// given. Example: target "A", sender "B", data "hi" gives "gb2____invite____A____B____aGk=". A
    /// null fromNode means this device.
    /// </summary>
    private string CreateChannelTagInviteOther(string targetNode, string fromNode = null, string additionalData = null)
    {
        if (fromNode == null) fromNode = currentUserNode;
        
        string encoded = ChannelTagPrefix + ChannelTagSeparator
            + ChannelTagInvite + ChannelTagSeparator
            + targetNode + ChannelTagSeparator + fromNode;
        
        if (!String.IsNullOrEmpty(additionalData))
        {
            byte[] byteString = Encoding.UTF8.GetBytes(additionalData);
            string extraData = Convert.ToBase64String(byteString);
            encoded += ChannelTagSeparator + extraData;
        }
        
        return encoded;
    }
    
    /// <summary>
    /// Same layout with "reject"; both callers pass the inviter as targetNode and no extra data.
    /// </summary>
    private string CreateChannelTagRejectOther(string targetNode, string fromNode = null, string additionalData = null)
    {
        if (fromNode == null) fromNode = currentUserNode;
        
        string encoded = ChannelTagPrefix + ChannelTagSeparator
            + ChannelTagReject + ChannelTagSeparator
            + targetNode + ChannelTagSeparator + fromNode;
        
        if (!String.IsNullOrEmpty(additionalData))
        {
            byte[] byteString = Encoding.UTF8.GetBytes(additionalData);
            string extraData = Convert.ToBase64String(byteString);
            encoded += ChannelTagSeparator + extraData;
        }
        
        return encoded;
    }
    
    /// <summary>
    /// Splits on "____" and drops empty pieces, so a tag must yield exactly 4 or 5 pieces starting
    /// with "gb2". Empty node or data fields collapse, which shifts the count and makes the parse
    /// fail. A fifth piece is Base64 of UTF-8 text, and malformed Base64 makes the parse return
    /// false.
    /// </summary>
    private bool TryParseChannelTag(string tag, out ChannelTagType tagType, out string targetNode, out string fromNode, out string additionalData)
    {
        // Every false return sets tagType to Invite and the strings to null, so callers must check
        // the result before using them.
        if (tag == null)
        {
            tagType = ChannelTagType.Invite;
            targetNode = null;
            fromNode = null;
            additionalData = null;
            return false;
        }
        
        // is this a channel from this game?
        string[] components = tag.Split(new string[]{ ChannelTagSeparator }, StringSplitOptions.RemoveEmptyEntries);
        
        // Example: "gb2____reject____A____B" splits into four pieces and parses;
        // "gb2____invite____A" gives three and fails.
        if ((components.Length != 4 && components.Length != 5) || components[0] != ChannelTagPrefix)
        {
            tagType = ChannelTagType.Invite;
            targetNode = null;
            fromNode = null;
            additionalData = null;
            return false;
        }
        
        string strTagType = components[1];
        if (strTagType == ChannelTagInvite)
        {
            tagType = ChannelTagType.Invite;
        }
        else if (strTagType == ChannelTagReject)
        {
            tagType = ChannelTagType.Reject;
        }
        else
        {
            tagType = ChannelTagType.Invite;
            targetNode = null;
            fromNode = null;
            additionalData = null;
            return false;
        }
        
        targetNode = components[2];
        fromNode = components[3];
        
        if (components.Length == 5)
        {
            string base64Data = components[4];
            
            if (String.IsNullOrEmpty(base64Data))
            {
                additionalData = null;
            }
            else
            {
                try
                {
                    byte[] byteString = Convert.FromBase64String(base64Data);
                    additionalData = Encoding.UTF8.GetString(byteString);
                }
                catch (FormatException)
                {
                    additionalData = null;
                    return false;
                }
            }
        }
        else
        {
            additionalData = null;
        }
        
        return true;
    }

    private void EnqueueNotification(NotificationType type, string node, string nick, MagnetGameState state)
    {
        NotificationItem notification = new NotificationItem();
        
        notification.type = type;
        notification.node = node;
        notification.nick = nick;
        notification.state = state;
        
        EnqueueNotification(notification);
    }
    
    private void EnqueueNotification(NotificationItem notification)
    {
        // Drops one oldest item only when the queue already holds more than the limit, so with the
        // default of 50 it settles at 51 items; after the limit is lowered, the queue shrinks by
        // one per call.
        if (_notificationQueue.Count > _maxNotificationQueueLength)
        {
            _notificationQueue.Dequeue(); // remove oldest items
        }
        
        _notificationQueue.Enqueue(notification);
    }
    
    /// <summary>
    /// Sends the oldest queued notification to OnNotification
    /// </summary>
    private void DispatchNotification()
    {
        // Called once per connected frame, so a burst of queued items reaches handlers one per
        // frame.
        if (_notificationQueue.Count == 0) return;
        
        NotificationItem ni = _notificationQueue.Dequeue();
        
        OnNotification(ni);
    }
    
    /// <summary>
    /// Leaves any channel, drops all caches and queued notifications, turns both notification flags
    /// back on without saving them, clears the pairing data and requests Busy.
    /// </summary>
    private void InternalReset()
    {
        // leave channel
        string channelIdOld = AndroidMagnet.CURRENT_USER.channel;
        if (channelIdOld != null)
        {
            AndroidMagnet.leaveChannel(channelIdOld);
        }
        
        // clear all internal data
        _ciDict = new Dictionary<string, ChannelInfoWrapper>();
        _uiDict = new Dictionary<string, UserInfoWrapper>();
        _piList = new List<PlayerInfo>();
        _notificationQueue = new Queue<NotificationItem>();
        
        // reset states
        _enableAutoMatchNotifications = true;
        _enableStatsNotifications = true;
        _magnetInfoVersion = 0;
        _isInviting = false;
        _isCancellingPairing = false;
        _targetUserNode = null;
        _lastFoundInvitingUserNode = null;
        
        state = MagnetGameState.Busy;
    }
    
    private void log(String str)
    {
        AndroidMagnet.log(str);
    }
}
