/*
 * Runs online matchmaking for a Unity multiplayer session on top of the Gamespy matchmaking, auth
 * and rankings libraries. Init authenticates and fetches a load-balancer proxy, and Match arms the
 * flow. Each frame, Update then drives a state machine through DoAutoMatch. In auto mode the state
 * machine searches for listed hosts and tries them in turn; if none can be joined, it starts a
 * proxied server and lists itself. In invitation mode only the inviter hosts. Unity network
 * callbacks and RPCs keep a shared player roster (currentNPSList) in step between host and
 * clients, and a coroutine then creates or joins the rankings session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Gamespy.Matchmaking;
using Gamespy.Net;
using Gamespy.Auth;
using Gamespy.MetricsAndRankings;
using Gamespy.Common;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Lives as a singleton on a persistent GameObject. Destroying that object through
/// TransitionToNextMenu is how every failure or cancel path ends matchmaking.
/// </summary>
public class Gamespy_AutoMatch : MonoBehaviour
{
    /// <summary>
    /// Counts the local player, so a lone host has 1. It is raised by OnPlayerConnected, lowered on
    /// disconnects and trims, and resynced from live connections in MaintainHost.
    /// </summary>
    private int currentPlayers = 1;

    /// <summary>
    /// The per-frame dispatch in DoAutoMatch branches on this state. ERRORED makes Update stop
    /// doing anything.
    /// </summary>
    public enum AutoMatchState
    {
        NOT_STARTED,
        AUTHORIZED,
        SEARCHING_STARTED,
        ATTEMPTING_JOIN,
        HOSTING_STARTED,
        HOST_WAITING,
        COMPLETE,
        COMPLETION_WAITING,
        ERRORED
    }

    public enum DisconnectStateID
    {
        UNKNOW = 0,
        DISCONNECTED_FROM_SERVER,
        ALL_PLAYERS_QUIT
    }

    public enum EMigratingState
    {
        kNotMigrating = 0,
        kMigratingAsHost,
        kMigratingAsClient,
    }

    /// <summary>
    /// Stays false until Match sees AUTHORIZED; after that Update calls DoAutoMatch instead of
    /// Match.
    /// </summary>
    private bool startMatchmaking = false;
    public GameObject networkPlayerObjectPrefab;
    
	public int minPlayers = 2;
	public int maxPlayers = 8;
    /// <summary>
    /// Seconds a listed host waits for someone to join. HostStart randomizes it, HostUpdate
    /// overrides it for non-auto and invited games, and ServerWait uses a third of it as the server
    /// start timeout.
    /// </summary>
    public int hostWaitTime = 45;
    public int port = 8000;

    /// <summary>
    /// Static so UI code can subscribe without holding the instance. Each callback is invoked only
    /// when it is non-null.
    /// </summary>
    public static System.Action<int> callBackFoundMatch;
    public static System.Action callBackOnAutoMatchError;
    public static System.Action<DisconnectStateID> callBackOnDisconnected;
    public static System.Action callBackOnMatchMackingCancelled;
    public static event System.Action<System.String> playerDisconnected;

    // ------------------------------------------------------

    public enum LB_Data
    {
        /// <summary>
        /// Field positions inside the '|' separated string handled by ReceiveLeaderBoardData.
        /// </summary>
        UniqueNick = 0,
        LeaderboardId,
        Value,
        Count = 2
    }

    /// <summary>
    /// Index into gameServers of the host AttemptJoin is currently trying. It is reset to 0 after
    /// each search and on an early disconnect.
    /// </summary>
    private int currentServerAttempt = 0;
    /// <summary>
    /// DateTime ticks taken when hosting or searching began. HostUpdate and SearchUpdate both
    /// measure their timeouts from it.
    /// </summary>
    private long startTime = 0;
    /// <summary>
    /// Ticks taken when a connection attempt starts or succeeds. AttemptJoin and the client branch
    /// of CheckMatchStatus measure their timeouts from it.
    /// </summary>
    private long connectTime = 0;
    /// <summary>
    /// Once true, the listing is no longer refreshed and StopHosting is not called again.
    /// </summary>
    private bool HostingDone = false;
    private MatchmakingSession hostingSession = null;
    private HostRequestState hostRequestState;
    private bool listedLogged = false;
    private bool errorLogged = false;
    /// <summary>
    /// Numeric code passed to Gamespy_ErrorHandler for the status text. It is either a library
    /// Result or a fixed code.
    /// </summary>
    private int errorMessage = 0;
    /// <summary>
    /// Key names asked for in search results. AttemptJoin reads the proxy, port, type and IP values
    /// from them.
    /// </summary>
    private List<string> keyNames = new List<string>();
    /// <summary>
    /// Counts down in DoAutoMatch. It is reset to PLAYER_JOIN_WAIT_TIME on every join or leave, so
    /// the host completes only after the roster has been quiet that long, unless the game is full.
    /// </summary>
    private float waitForMorePlayersTimer = 0;

    public int CurrentPlayers
    {
        get { return currentPlayers; }
    }

    static readonly float PLAYER_JOIN_WAIT_TIME = 5.0f;

    // retrieve proxy element
    private RetrieveProxy retProx;
    /// <summary>
    /// Proxy settings copied from RetrieveProxy once it succeeds. ServerStart and
    /// OnServerInitialized use them.
    /// </summary>
    private string proxyIP;
    private int proxyPort;
    private string proxyPassword;
    private string proxyEncryptedPassword;
    private bool proxyRetrieved = false;
    /// <summary>
    /// Shared by PollLoadBalancer and ServerWait. After more than 4 failed tries in either path,
    /// errorLogged is set.
    /// </summary>
    private int proxyRetryCount = 0;

    // ------------------------------------------------------


    private EMigratingState mMigratingState = EMigratingState.kNotMigrating;
    /// <summary>
    /// While migrating as host, search and the host timeout are skipped. While migrating as client,
    /// hosting is never chosen. Migration also keeps the roster from being reset.
    /// </summary>
    public EMigratingState MigratingState
    {
        get { return mMigratingState; }
        set { mMigratingState = value; }
    }

    // ------------------------------------------------------

    private MatchmakingSession serverBrowsingSession = null;
    /// <summary>
    /// Maximum number of hosts requested per search. Init sets it to 5, and it doubles whenever a
    /// search fills it.
    /// </summary>
    private int mServerCount;
    List<Key> myKeys = new List<Key>();
    string filter;
    private string gameGuid = "0"; // may need to update this to match your particular game
    /// <summary>
    /// Polled result of serverBrowsingSession.Search. Complete means gameServers is ready.
    /// </summary>
    private SearchRequestState currentState = SearchRequestState.Begin;
    private List<GameHost> gameServers;
    /// <summary>
    /// joinStarted marks a connection attempt in flight. connectFailed lets RemovePlayer cut the 5
    /// second wait short.
    /// </summary>
    private bool joinStarted = false;
    private bool connectFailed = false;
    private Gamespy_ErrorHandler.ErrorType autoMatchError = Gamespy_ErrorHandler.ErrorType.NO_ERROR;

    // ------------------------------------------------------

    GameSession gameSession = null;
    /// <summary>
    /// Filled in by CreateSessionIDORConnetionID. Clients get the session id from the host's player
    /// broadcast.
    /// </summary>
    public string SessionID { get { return sessionId; } }
    public string ConnectionID { get { return connectionID; } }

    /// <summary>
    /// Shared roster of everyone in the match, keyed by external IP plus port string. InitNPSList
    /// puts the local player first.
    /// </summary>
    public List<PlayerInfo> currentNPSList = null;

    // ------------------------------------------------------

    PlayerInfo localPlayerInfo;
    /// <summary>
    /// Init sets this to OthersBuffered, so connection ids and leaderboard data are buffered for
    /// late joiners too.
    /// </summary>
    public RPCMode BMRPCMode;
    /// <summary>
    /// Makes TerminateConnection remove the buffered RPCs only once per Init.
    /// </summary>
    bool isRPCsCleared = false;

    /// <summary>
    /// A value type, so changing an entry inside currentNPSList means writing the copy back, as
    /// ReceiveBroadcastConnectionID does. Ports are kept as strings and compared as strings.
    /// </summary>
    public struct PlayerInfo
    {
        public string externalIP;
        public string externalPort;
        public string guid;
        public string port;
        public string alias;
        public string sessionId;
        public string connectionId;
    }

    // ------------------------------------------------------

    bool mAutoMatchMode = false;
    AutoMatchState autoMatchState = AutoMatchState.NOT_STARTED;
    /// <summary>
    /// Set in Awake. The last instance to awake wins.
    /// </summary>
    private static Gamespy_AutoMatch instance;

    public Gamespy.MetricsAndRankings.GameSession LB_GameSession
    {
        get { return gameSession; }
    }

    public static Gamespy_AutoMatch Instance
    {
        get
        {
            return instance;
        }
    }

    public AutoMatchState GetStatus()
    {
        return autoMatchState;
    }

    public Gamespy_ErrorHandler.ErrorType GetError()
    {
        return autoMatchError;
    }

    /// <summary>
    /// A null or empty guid falls back to "0".
    /// </summary>
    public void SetGameGuid( string guid )
    {
        if (string.IsNullOrEmpty(guid))
        {
            gameGuid = "0";
        }
        else
        {
            gameGuid = guid;
        }
    }

    /// <summary>
    /// Maps the state to a localized line. In the waiting states the count is maxPlayers minus the
    /// roster size. For example, 8 max with 3 listed shows 5 with the plural key, and 7 listed
    /// shows 1 with the singular key. A negative count is shown as 0. Those waiting states expect
    /// currentNPSList to have been created by InitNPSList.
    /// </summary>
    public string GetStatusString()
    {
        switch (autoMatchState)
        {
            case AutoMatchState.NOT_STARTED:
                return Localization.instance.Get("menu_multiplayer_authenticating");
            case AutoMatchState.ATTEMPTING_JOIN:
                return Localization.instance.Get("menu_multiplayer_joining");
            case AutoMatchState.HOSTING_STARTED:
                return Localization.instance.Get("menu_multiplayer_hosting");
            case AutoMatchState.HOST_WAITING:
            case AutoMatchState.COMPLETE:
            case AutoMatchState.COMPLETION_WAITING:
                string hostStatus = Network.isServer ? "Host: " : "Client: ";
                int playersToWait = maxPlayers - currentNPSList.Count;
                return string.Format(hostStatus + Localization.instance.Get(playersToWait > 1 ? "menu_multiplayer_waiting1" : "menu_multiplayer_waiting"), playersToWait > 0 ? playersToWait.ToString() : "0");
            case AutoMatchState.SEARCHING_STARTED:
                return Localization.instance.Get("menu_multiplayer_searching");
            case AutoMatchState.ERRORED:
                string retVal = "Error: " + Gamespy_ErrorHandler.GetErrorString(autoMatchError, errorMessage);
                return retVal;
        }
        return Localization.instance.Get("menu_multiplayer_connecting");
    }

    /// <summary>
    /// Picks one color for slot 0, another for slots at or beyond currentPlayers, and a third for
    /// the occupied slots in between.
    /// </summary>
    public Color GetStatusStringColor(int index)
    {
        if (index == 0)
        {
            return new Color(0.996f, 0.906f, 0.62f, 1f);
        }
        else if (index >= currentPlayers)
        {
            return new Color(1f, 0.63f, 0.004f, 1f);
        }
        else
        {
            return new Color(0.4f, 0.4f, 0.118f, 1f);
        }
    }

    /// <summary>
    /// A NetworkView is added when missing because every RPC in this class goes through it.
    /// DontDestroyOnLoad keeps matchmaking alive across scene loads, and mJoinedPlayers is created
    /// here because InitNPSList only clears it.
    /// </summary>
    private void Awake()
    {
        instance = this;

        if (networkView == null)
        {
            gameObject.AddComponent<NetworkView>();
        }
        DontDestroyOnLoad(gameObject);

        mJoinedPlayers = new List<NetworkPlayer>();
    }

    /// <summary>
    /// Resets the per-attempt state, builds the listing keys and the search filter, starts the
    /// proxy lookup and begins authentication. OnLoginSuccess later moves the state to AUTHORIZED,
    /// which lets Match start the flow.
    /// </summary>
    public void Init(bool autoMatchMode, int _maxPlayers, int _minPlayers)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // With no network, the popup's callback destroys this object and nothing else is set
            // up.
            PopupsQueueManager.Instance.ShowOkPopup(Localization.instance.Get("gamespy_no_internet_body"), TransitionToNextMenu);
            return;
        }

        mAutoMatchMode = autoMatchMode;
        startMatchmaking = false;
        isRPCsCleared = false;

        maxPlayers = _maxPlayers;
        minPlayers = _minPlayers;

        autoMatchState = AutoMatchState.NOT_STARTED;
        autoMatchError = Gamespy_ErrorHandler.ErrorType.NO_ERROR;
        BMRPCMode = RPCMode.OthersBuffered;

        // setup it all up
        myKeys.Clear();
        myKeys.Add(new Key("hostname", "gunbro2and"));
        // Invitation listings use a gametype made from the hex stable hash of the inviter's nick,
        // or of the own nick when this player is the inviter. The invitee's filter builds the same
        // value, so only that host matches.
        if (GameApp.Instance.isInInvitedGame)
        {
            if (string.IsNullOrEmpty(GameApp.Instance.inviter))
            {
                myKeys.Add(new Key("gametype", "" + StringUtils.StableHashCode(Gamespy_Authenticate.UniqueNick).ToString("X") + "_invitation"));
            }
            else
            {
                myKeys.Add(new Key("gametype", "" + StringUtils.StableHashCode(GameApp.Instance.inviter).ToString("X") + "_invitation"));
            }
        }
        else
        {
            myKeys.Add(new Key("gametype", mAutoMatchMode ? "arena" : "invitation"));
        }
        myKeys.Add(new Key("gameversion", AppConfig.GetGameVersion()));

        // Key values are strings, so the numbers are concatenated onto an empty string.
        myKeys.Add(new Key("minplayers", "" + minPlayers));
        myKeys.Add(new Key("maxplayers", "" + maxPlayers));
        myKeys.Add(new Key("computerid", System.Environment.MachineName));

        errorLogged = false;

        // Requested result keys. The hostport, proxy and externalip values are only filled in by
        // Match and OnServerInitialized.
        keyNames.Add("hostname");
        keyNames.Add("hostport");
        keyNames.Add("minplayers");
        keyNames.Add("maxplayers");
        keyNames.Add("gametype");
        keyNames.Add("gameversion");
        keyNames.Add("proxyip");
        keyNames.Add("proxyport");
        keyNames.Add("proxypass");
        keyNames.Add("computerid");
        keyNames.Add("externalip");

        // An invitee with a known inviter searches only for that inviter's hashed invitation
        // gametype. Everyone else searches for arena listings, and both filters also require the
        // same game version.
        if (GameApp.Instance.isInInvitedGame && !string.IsNullOrEmpty(GameApp.Instance.inviter))
        {
            filter = "gametype like '" + StringUtils.StableHashCode(GameApp.Instance.inviter).ToString("X") + "_invitation' and gameversion like '" + AppConfig.GetGameVersion() + "'";
        }
        else
        {
            filter = "gametype like 'arena' and gameversion like '" + AppConfig.GetGameVersion() + "'";
        }

        // Starting size of the search; AttemptJoin doubles it when a search comes back full.
        mServerCount = 5;

        // Reuses the RetrieveProxy on this object when one exists, so repeated Init calls do not
        // stack components.
        retProx = gameObject.GetComponent<RetrieveProxy>();
        if (retProx == null)
        {
            retProx = gameObject.AddComponent<RetrieveProxy>();
        }

        // go get the load balancer proxy
        retProx.GetServer();

        autoMatchState = AutoMatchState.NOT_STARTED;
        autoMatchError = Gamespy_ErrorHandler.ErrorType.NO_ERROR;
        // Authentication is asynchronous; Update does nothing while the state is still
        // NOT_STARTED.
        Gamespy_Authenticate.Instance.Authenticate(OnLoginSuccess);
    }  

    /// <summary>
    /// Hashes the ASCII bytes of input and returns uppercase hex, two characters per byte, so the
    /// result is always 32 characters.
    /// </summary>
    public string CalculateMD5Hash(string input)
    {
        MD5 md5 = System.Security.Cryptography.MD5.Create();
        byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
        byte[] hash = md5.ComputeHash(inputBytes);

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hash.Length; i++)
        {
            sb.Append(hash[i].ToString("X2"));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Before Match succeeds, it is retried every frame until the state is AUTHORIZED. After that,
    /// DoAutoMatch runs the state machine.
    /// </summary>
    void Update()
    {
        if(autoMatchState == AutoMatchState.ERRORED)
        {
            return;
        }


        if (autoMatchState != AutoMatchState.NOT_STARTED)
        {
            if (startMatchmaking)
            {
                DoAutoMatch();
            }
            else
            {
                Match();
            }
        }
    }

    /// <summary>
    /// Begins listing a server that is already initialized, and moves to HOST_WAITING. Random.Next
    /// excludes the upper bound, so the wait is 10 to 14 seconds.
    /// </summary>
    void HostStart()
    {
        hostRequestState = HostRequestState.Begin;
        listedLogged = false;
        startTime = System.DateTime.Now.Ticks;
        HostingDone = false;

        hostingSession = new MatchmakingSession(Gamespy_Authenticate.Instance.Gamespy_Account.SecurityToken);

        autoMatchState = AutoMatchState.HOST_WAITING;
        hostWaitTime = GetRandomInt(10, 15);
    }

    void HostUpdate()
    {
        // Reports a failed listing once, and ends matchmaking through the error popup's callback.
        if ((hostRequestState == HostRequestState.Complete) && (hostingSession.Result != Result.NoError) && !errorLogged)
        {
            errorLogged = true;
            errorMessage = (int)hostingSession.Result;
            autoMatchError = Gamespy_ErrorHandler.ErrorType.HOST_ERROR;
            Gamespy_ErrorHandler.DoError("Hosting Error", autoMatchError, errorMessage, TransitionToNextMenu);

            return;
        }

        {
            long updateTime = System.DateTime.Now.Ticks;

            if (!HostingDone)
            {
                // Host is polled every frame until HostingDone. Each call returns the current
                // request state.
                hostRequestState = hostingSession.Host(myKeys);
                if (hostRequestState == HostRequestState.Listed && !listedLogged)
                {
                    listedLogged = true;
                }
            }
            if (!mAutoMatchMode)
            {
                hostWaitTime = 60;
            }
            if (GameApp.Instance.isInInvitedGame)
            {
                hostWaitTime = 180;
            }
            // Elapsed seconds use integer tick division. With hostWaitTime 12, a host 12.9 s in
            // gives 12, which is not over; timing out needs 13 whole seconds with still only the
            // host present.
            if (mMigratingState != EMigratingState.kMigratingAsHost
                && !HostingDone
                && (updateTime - startTime) / 10000000L > hostWaitTime && currentPlayers == 1)
            {
                // An invitation that nobody accepted shows the failure popup and cancels through
                // the status popup.
                if (GameApp.Instance.isInInvitedGame)
                {
                    PopupsQueueManager.Instance.ShowOkPopup(string.Format(Localization.instance.Get("mp_game_invite_failed"), GameApp.Instance.invitee), null);

                    if (AutoMatchStatusPopUp.Instance != null)
                    {
                        AutoMatchStatusPopUp.Instance.CancelPressed();
                    }
                }
                else
                {
                    // Drops the listing and the server and returns to AUTHORIZED, so DoAutoMatch
                    // searches again on the next frame.
                    hostingSession.StopHosting();
                    HostingDone = true;
                    listedLogged = false;
                    autoMatchState = AutoMatchState.AUTHORIZED;
                    Network.Disconnect();
                    currentPlayers = 1;
                    if (!mAutoMatchMode)
                    {
                        TransitionToNextMenu(null);
                    }
                }
            }
        }
    }

    void SearchStart()
    {
        // Each search gets a fresh session, and its 5 second timeout starts now.
        serverBrowsingSession = new MatchmakingSession(Gamespy_Authenticate.Instance.Gamespy_Account.SecurityToken);
        currentState = SearchRequestState.Begin;
        startTime = System.DateTime.Now.Ticks;
    }

	/// <summary>
	/// Reads the "playerlevel" key of a host and defaults to 1 when the key is absent. Int32.Parse
	/// throws on a non-numeric value.
	/// </summary>
	private static int GetHostPlayerLevel(GameHost host)
	{
		foreach(Key k in host.keys)
		{
			if (k.KeyName == "playerlevel")
			{
				return Int32.Parse(k.KeyValue);
			}
		}
		
		return 1;
	}
	
	/// <summary>
	/// Orders hosts by closeness to the local level. For level 10, a host at 12 (distance 2) sorts
	/// before one at 7 (distance 3). On equal distance the higher level comes first, so 12 beats 8.
	/// It never returns 0.
	/// </summary>
	private static int compareHosts(GameHost a, GameHost b)
	{
		int playerLevelA = GetHostPlayerLevel(a);
		int playerLevelB = GetHostPlayerLevel(b);
		int myLevel = GameApp.Instance.ProfileManager.PlayerProfile.Level;
		
		if(Mathf.Abs(myLevel - playerLevelA) < Mathf.Abs(myLevel - playerLevelB))
		{
			return -1;
		}
		else if(Mathf.Abs(myLevel - playerLevelA) > Mathf.Abs(myLevel - playerLevelB))
		{
			return 1;
		}
		else
		{
			return playerLevelA > playerLevelB ? -1 : 1;
		}
	}
	
    void SearchUpdate()
    {
        if (currentState != SearchRequestState.Complete)
        {
            // Polled every frame. mServerCount limits how many hosts the search returns.
            currentState = serverBrowsingSession.Search(keyNames, mServerCount, filter);

            if (currentState == SearchRequestState.Complete)
            {
                // Switches to joining, starting from the first result.
                gameServers = serverBrowsingSession.Search_GameHosts;
                autoMatchState = AutoMatchState.ATTEMPTING_JOIN;
                joinStarted = false;
                currentServerAttempt = 0;
            }

            // 50,000,000 ticks is 5 seconds after SearchStart. When not migrating, the search is
            // reported as failed with code 5.
            if (mMigratingState == EMigratingState.kNotMigrating && 
                (startTime + 50000000 < System.DateTime.Now.Ticks))
            {
                errorLogged = true;
                errorMessage = 5;
                autoMatchError = Gamespy_ErrorHandler.ErrorType.SEARCH_ERROR;
                Gamespy_ErrorHandler.DoError("Matchmaking Error", autoMatchError, errorMessage, TransitionToNextMenu);
            }
        }
        else
        {
            // A finished search that carries an error is reported once.
            if (serverBrowsingSession.Result != Result.NoError && !errorLogged)
            {
                errorLogged = true;
                errorMessage = (int)serverBrowsingSession.Result;
                autoMatchError = Gamespy_ErrorHandler.ErrorType.SEARCH_ERROR;
                Gamespy_ErrorHandler.DoError("Matchmaking Error", autoMatchError, errorMessage, TransitionToNextMenu);
            }
        }
    }
    private System.Random randomNumberGen = new System.Random();
    protected int GetRandomInt(int min, int max)
    {
        return randomNumberGen.Next(min, max);
    }

    bool mFirstPassMatchmaking = true;

    /// <summary>
    /// Runs one step of matchmaking per frame. Once errorLogged is set, the next call switches to
    /// ERRORED, which stops Update.
    /// </summary>
    void DoAutoMatch()
    {
        if (autoMatchState == AutoMatchState.ERRORED)
        {
            return;
        }
        else if (errorLogged)
        {
            autoMatchState = AutoMatchState.ERRORED;
            return;
        }

        if (waitForMorePlayersTimer > 0)
        {
            waitForMorePlayersTimer -= Time.deltaTime;
        }

        // The state checks are sequential ifs, so one call can pass through several states; the
        // hosting block returns early to stop that.
        if (mAutoMatchMode)
        {
            if (autoMatchState == AutoMatchState.AUTHORIZED)
            {
                // A migrating host, or an inviter with no inviter set, goes straight to hosting.
                // Everyone else searches first.
                if (mMigratingState == EMigratingState.kMigratingAsHost)
                {
                    autoMatchState = AutoMatchState.HOSTING_STARTED;
                }
                else
                {
                    if (GameApp.Instance.isInInvitedGame && string.IsNullOrEmpty(GameApp.Instance.inviter))
                    {
                        autoMatchState = AutoMatchState.HOSTING_STARTED;
                    }
                    else
                    {
                        autoMatchState = AutoMatchState.SEARCHING_STARTED;
                        SearchStart();
                    }
                }
            }
            
            if (autoMatchState == AutoMatchState.SEARCHING_STARTED)
            {
                SearchUpdate();
            }

            if (autoMatchState == AutoMatchState.ATTEMPTING_JOIN)
            {
                AttemptJoin();
            }

            // Hosting runs in ordered sub-steps on successive frames: wait for the proxy, start
            // the server, wait for OnServerInitialized (ServerWait times this out), then list with
            // HostStart.
            if (autoMatchState == AutoMatchState.HOSTING_STARTED)
            {
                if (!proxyRetrieved)
                {
                    PollLoadBalancer();
                }
                else if (!serverStarted)
                {
                    ServerStart();
                }
                else if (serverStarted && !serverInitialized)
                {
                    ServerWait();
                }
                else if (serverInitialized)
                {
                    HostStart();
                }
                return;
            }

            // while the waiting time has not expired
            if (autoMatchState == AutoMatchState.HOST_WAITING)
            {
                // The match check comes first so a full roster completes before the hosting
                // timeout can tear the server down.
                CheckMatchStatus();
                HostUpdate();
            }

            if (autoMatchState == AutoMatchState.COMPLETE)
            {
                // maintain the host to ensure that the server does not stop hosting the game
                MaintainHost();
            }

            if (autoMatchState == AutoMatchState.COMPLETION_WAITING)
            {
                CheckMatchStatus();
            }
        }
        else
        {
            // In invitation mode only the inviter hosts. An invitee reaches COMPLETION_WAITING
            // through JoinInvite and OnConnectedToServer.
            if (Gamespy_FriendManager.Instance.isAInvitor)
            {
                if (autoMatchState == AutoMatchState.AUTHORIZED)
                {
                    autoMatchState = AutoMatchState.HOSTING_STARTED;
                    // Clears the server flags so the hosting sub-steps start from the proxy step.
                    serverStarted = false;
                    serverInitialized = false;
                }

                if (autoMatchState == AutoMatchState.HOSTING_STARTED)
                {
                    if (!proxyRetrieved)
                    {
                        PollLoadBalancer();
                    }
                    else if (!serverStarted)
                    {
                        ServerStart();
                    }
                    else if (serverStarted && !serverInitialized)
                    {
                        ServerWait();
                    }
                    else if (serverInitialized)
                    {
                        HostStart();
                    }
                    return;
                }

                // while the waiting time has not expired
                if (autoMatchState == AutoMatchState.HOST_WAITING)
                {
                    CheckMatchStatus();
                    HostUpdate();
                }

                if (autoMatchState == AutoMatchState.COMPLETE)
                {
                    // maintain the host to ensure that the server does not stop hosting the game
                    MaintainHost();
                }
            }
            // Both roles run this check, so invitee clients also finish waiting.
            if (autoMatchState == AutoMatchState.COMPLETION_WAITING)
            {
                CheckMatchStatus();
            }
        }
    }


    /// <summary>
    /// Waits for RetrieveProxy. On error it retries up to 4 times, resetting the hosting state to
    /// AUTHORIZED so the flow restarts. The fifth error sets errorLogged, which becomes ERRORED on
    /// the next frame.
    /// </summary>
    void PollLoadBalancer()
    {
        // an error occured... retry a few times
        if (retProx.error)
        {
            proxyRetryCount++;
            if (proxyRetryCount > 4)
            {
                errorLogged = true;
            }
            else
            {
                retProx.GetServer();
                HostingDone = true;
                listedLogged = false;
                autoMatchState = AutoMatchState.AUTHORIZED;
                Network.Disconnect();
                currentPlayers = 1;
                serverStarted = false;
                if (hostingSession != null)
                {
                    hostingSession.StopHosting();
                }
            }
        }
        else
        { 
            //otherwise, the proxy was retrieved correctly
            if (retProx.proxyRetrieved)
            {
                // Copies the proxy details once so ServerStart and the listing keys see the same
                // values.
                proxyRetrieved = true;
                proxyIP = retProx.ip;
                proxyPort = retProx.port;
                proxyPassword = retProx.password;
                proxyEncryptedPassword = retProx.encryptedPassword;
            }
        }
    }

    /// <summary>
    /// Starts a server through the proxy with NAT off. The host counts itself, so maxPlayers 8
    /// allows 7 connections. hostTime stamps the start for ServerWait.
    /// </summary>
    private void ServerStart()
    {
        const bool USE_NAT = false;
        Network.proxyIP = proxyIP;
        Network.proxyPort = proxyPort;
        Network.proxyPassword = proxyPassword;
        Network.useProxy = true;

        serverStarted = true;
        serverInitialized = false;
        currentPlayers = 1;
        hostTime = System.DateTime.Now.Ticks;

        Network.InitializeServer(maxPlayers - 1, port, USE_NAT);
    }

    /// <summary>
    /// Unity callback on the host. It writes the proxy, port and IP into the listing keys, creating
    /// the proxy and IP keys when they are missing. It resets the roster unless migrating. For an
    /// invitation, it sends the join details to the invitee.
    /// </summary>
    void OnServerInitialized(NetworkPlayer player)
    {
        serverInitialized = true;

        bool keysAdded = false;
        for (int i = 0; i < myKeys.Count; i++)
        {
            Key aKey = myKeys[i];
            if (aKey.KeyName.Equals("proxyip"))
            {
                myKeys[i].KeyValue = proxyIP;
                keysAdded = true;
            }
            if (aKey.KeyName.Equals("proxyport"))
            {
                myKeys[i].KeyValue = proxyPort.ToString();
                keysAdded = true;
            }
            if (aKey.KeyName.Equals("proxypass"))
            {
                myKeys[i].KeyValue = proxyEncryptedPassword;
                keysAdded = true;
            }
            if (aKey.KeyName.Equals("hostport")) {
                // hostport exists only if Match added it, so this updates it but never adds it.
                myKeys[i].KeyValue = Network.player.externalPort.ToString();
            }
            if (aKey.KeyName.Equals("externalip")) {
                myKeys[i].KeyValue = Network.player.externalIP;
            }
        }

        // On the first initialization the proxy and IP keys do not exist yet and are appended
        // instead.
        if (!keysAdded)
        {
            myKeys.Add(new Key("proxyip", proxyIP));
            myKeys.Add(new Key("proxyport", proxyPort.ToString()));
            myKeys.Add(new Key("proxypass", proxyEncryptedPassword));
            myKeys.Add(new Key("externalip", Network.player.externalIP));
        }
        myKeys.Add(new Key("DNnOS", "Device= " + SystemInfo.deviceModel + SystemInfo.deviceName + "/nOS = " + SystemInfo.operatingSystem));

        // During migration the roster is kept, so existing players are not dropped.
        if (mMigratingState == EMigratingState.kNotMigrating)
        {
            InitNPSList();
        }

        if (!mAutoMatchMode)
        {
            // The invite is '|' separated: message type, own nick, external IP, external port,
            // then proxy IP, port and encrypted password in the order they sit in myKeys.
            StringBuilder message = new StringBuilder();
            message.Append(GamespyConnect.GameInvite_Message.GameInvite.ToString() + "|");
            message.Append(Gamespy_Authenticate.UniqueNick + "|");
            message.Append(player.externalIP + "|");
            message.Append(player.externalPort.ToString() + "|");
            for (int i = 0; i < myKeys.Count; i++)
            {
                Key aKey = myKeys[i];
                if (aKey.KeyName.Equals("proxyip"))
                {
                    message.Append(aKey.KeyValue + "|");
                }
                if (aKey.KeyName.Equals("proxyport"))
                {
                    message.Append(aKey.KeyValue + "|");
                }
                if (aKey.KeyName.Equals("proxypass"))
                {
                    message.Append(aKey.KeyValue);
                }
            }

            GamespyConnect.Instance.StartSearch(message.ToString());
        }
    }

    private string sessionId = string.Empty;
    private string connectionID = string.Empty;
    private StringBuilder RPCMessagesToProcess = new StringBuilder();
   
    /// <summary>
    /// The host creates the rankings session, then every peer joins it. Each request is polled
    /// every 0.1 s, or every frame while timeScale is 0, because WaitForSeconds runs on scaled time
    /// and would never finish.
    /// </summary>
    public IEnumerator CreateSessionIDORConnetionID()
    {
        gameSession = new GameSession(Gamespy_Authenticate.Instance.Gamespy_Account.SecurityToken, GamespyLeaderBoardReporter.atlasRulesetVersion);

        if (Network.isServer)
        {            
            RequestState createSessionState = RequestState.Beginning;
            while (createSessionState != RequestState.Complete)
            {
                createSessionState = gameSession.Create();
                if (Time.timeScale != 0)
                {
                    yield return new WaitForSeconds(0.1f);
                }
                else
                {
                    yield return null;
                }
            }

            // Only a successful create sets the session id; the join below relies on it.
            if (gameSession.Result == Result.NoError)
            {
                sessionId = localPlayerInfo.sessionId = gameSession.Create_SessionId;
            }
        }

        RequestState joinSessionState = RequestState.Beginning;
        while (joinSessionState != RequestState.Complete)
        {
            // Clients must have received the session id through ReceiveBroadcastPlayerInfo before
            // this coroutine starts.
            if (string.IsNullOrEmpty(sessionId))
            {
                Debug.LogError("**** sessionID not set!!!!");
            }
            joinSessionState = gameSession.Join(sessionId);
            if(Time.timeScale  != 0)
            {
                yield return new WaitForSeconds(0.1f);
            }
            else
            {
                yield return null;
            }
        }

        // After joining, the host starts the reporter and sends the roster, which ends with
        // BeginMatch. A client instead announces its connection id.
        if (gameSession.Result == Result.NoError)
        {
            connectionID = localPlayerInfo.connectionId = gameSession.Join_ConnectionId;

            // broadcast the connection id so everyone has it
            if (Network.isServer)
            {
                GamespyLeaderBoardReporter.Instance.Init();

                Instance.SendPlayerList();
            }
            else
            {
                BroadcastConnectionID();
            }

            GamespyLeaderBoardReporter.Instance.BroadcastInitialLBData();
        }
    }

    /// <summary>
    /// Times out a server that never initialized. The limit in ticks is hostWaitTime times
    /// 10,000,000 divided by 3, in int arithmetic; 45 gives 150,000,000 ticks, which is 15 s. It
    /// retries the proxy through RetryGetServer up to 4 times.
    /// </summary>
    void ServerWait()
    {
        if( System.DateTime.Now.Ticks > hostWaitTime * 10000000/3 + hostTime ) {
            if (proxyRetryCount > 4) {
                errorLogged = true;
            } else {
                proxyRetryCount++;
                if (hostingSession != null) {
                    hostingSession.StopHosting();
                }
                proxyRetrieved = false;
                retProx.RetryGetServer(Network.proxyIP, Network.proxyPort);
                serverStarted = false;
            }
        }
    }

    /// <summary>
    /// Works in two phases over frames. The first phase connects to
    /// gameServers[currentServerAttempt]. The next phases wait up to 5 s or until a failure, then
    /// move to the next host.
    /// </summary>
    void AttemptJoin()
    {
        if (joinStarted == true)
        {
            if (connectFailed || System.DateTime.Now.Ticks > connectTime + 50000000) // 5 seconds per connection attempt
            {
                currentServerAttempt++;
                joinStarted = false;
                connectFailed = false;
            }
        }
        else
        {
            joinStarted = true;

            // Every result has been tried. Clients that may not host search again; otherwise this
            // player switches to hosting.
            if (currentServerAttempt >= gameServers.Count)
            {
                if (gameServers.Count > 0)
                {
                    mFirstPassMatchmaking = false;
                }
                // Hosting needs a quality level of at least 1.
                bool canHost = (int)SingletonClass<QualityManager>.Instance.GetQuality() >= 1;
                if (mMigratingState == EMigratingState.kMigratingAsClient 
                    || !canHost
                    || (GameApp.Instance.isInInvitedGame && !string.IsNullOrEmpty(GameApp.Instance.inviter))
                    )
                {
                    autoMatchState = AutoMatchState.SEARCHING_STARTED;
                    SearchStart();
                }
                else
                {
                    autoMatchState = AutoMatchState.HOSTING_STARTED;
                    joinStarted = false;
                }
                serverStarted = false;
                // A search that returned exactly mServerCount hosts may have more. For example, 5
                // of 5 makes the next search ask for 10.
                if (gameServers.Count == mServerCount)
                {
                    mServerCount *= 2;
                }
            }
            else
            {
                // Defaults used when a listing lacks a key. hostport falls back to this player's
                // own port.
                int hostport = port;
                int proxyport = 0;
                string proxyip = string.Empty;
                string proxypass = string.Empty;
                string gametype = string.Empty;
                string externalip = string.Empty;
                foreach (Key aKey in gameServers[currentServerAttempt].keys)
                {
                    if (aKey.KeyName.Equals("hostport"))
                    {
                        hostport = Int32.Parse(aKey.KeyValue);
                    }
                    if (aKey.KeyName.Equals("proxyport"))
                    {
                        proxyport = Int32.Parse(aKey.KeyValue);
                    }
                    if (aKey.KeyName.Equals("proxyip"))
                    {
                        proxyip = aKey.KeyValue;
                    }
                    if (aKey.KeyName.Equals("proxypass"))
                    {
                        try
                        {
                            // A password that fails to decrypt becomes empty rather than stopping
                            // the attempt.
                            proxypass = RetrieveProxy.DecryptPassword(aKey.KeyValue);
                        }
                        catch (Exception)
                        {
                            proxypass = string.Empty;
                        }
                    }
                    if (aKey.KeyName.Equals("gametype"))
                    {
                        gametype = aKey.KeyValue;
                    }
                    if (aKey.KeyName.Equals("externalip")) {
                        externalip = aKey.KeyValue;
                    }
                }

                // && binds tighter than ||. A listing is skipped if it is this machine, meaning
                // both the public and private IP match, or if it is any invitation listing.
                if (gameServers[currentServerAttempt].ip == Network.player.externalIP
                    && gameServers[currentServerAttempt].privateIp == Network.player.ipAddress  
                    || gametype == "invitation")
                {
                    currentServerAttempt++;
                    joinStarted = false;
                }
                else
                {
                    // The proxy is used only when the listing gives both an address and a positive
                    // port.
                    if (proxyip.Length > 0 && proxyport > 0)
                    {
                        Network.useProxy = true;
                        Network.proxyIP = proxyip;
                        Network.proxyPort = proxyport;
                        Network.proxyPassword = proxypass;
                    }
                    else
                    {
                        Network.useProxy = false;
                    }

                    connectTime = System.DateTime.Now.Ticks;

                    Network.Connect(gameServers[currentServerAttempt].ip, hostport);
                }
            }
        }
    }

    /// <summary>
    /// Connects an invitee using the fields from the invite message, always through the proxy.
    /// OnConnectedToServer or OnFailedToConnect follows.
    /// </summary>
    public void JoinInvite(string ip, int port, string proxyip, int proxyport, string proxypass)
    {
        Network.useProxy = true;
        Network.proxyIP = proxyip;
        Network.proxyPort = proxyport;
        try
        {
            Network.proxyPassword = RetrieveProxy.DecryptPassword(proxypass);
        }
        catch (Exception)
        {
            Network.proxyPassword = string.Empty;
        }

        connectTime = System.DateTime.Now.Ticks;

        Network.Connect(ip, port);
    }

    /// <summary>
    /// Unity host callback. It removes the player by guid, restarts the join wait, clears the
    /// player's buffered RPCs and objects, and drops the roster entry whose IP and port match.
    /// Listeners are then told the guid.
    /// </summary>
    void OnPlayerDisconnected(NetworkPlayer player)
    {
        // Remove the player.
        foreach (NetworkPlayer aNP in mJoinedPlayers)
        {
            if(player.guid == aNP.guid)
            {
                mJoinedPlayers.Remove(aNP);
                break;
            }
        }
        currentPlayers--;
        waitForMorePlayersTimer = PLAYER_JOIN_WAIT_TIME;
        
        Network.RemoveRPCs(player);
        Network.DestroyPlayerObjects(player);

        foreach (PlayerInfo pi in currentNPSList)
        {
            if (pi.externalIP == player.ipAddress)
            {
                if (pi.externalPort == player.port.ToString())
                {
                    currentNPSList.Remove(pi);
					if(playerDisconnected != null)
					{
                        playerDisconnected(pi.guid);
					}               
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Ignores players already recorded in mJoinedPlayers. Joins are counted only while this host
    /// is still hosting or waiting.
    /// </summary>
    void OnPlayerConnected(NetworkPlayer player)
    {
        foreach (NetworkPlayer aNP in mJoinedPlayers)
        {
            if (player.guid == aNP.guid)
            {
                return;
            }
        }

        if(autoMatchState != AutoMatchState.HOSTING_STARTED &&
           autoMatchState != AutoMatchState.HOST_WAITING)
        {
            return;
        }

        currentPlayers++;
        waitForMorePlayersTimer = PLAYER_JOIN_WAIT_TIME;
    }

    /// <summary>
    /// In auto mode, being already connected resets to AUTHORIZED and tears the server down. Any
    /// other failure moves to the next host, except while hosting, where it is ignored. Outside
    /// auto mode, a failed connect ends matchmaking.
    /// </summary>
    void OnFailedToConnect(NetworkConnectionError n)
    {
        if (mAutoMatchMode)
        {
            if ((n == NetworkConnectionError.AlreadyConnectedToAnotherServer || n == NetworkConnectionError.AlreadyConnectedToServer))
            {
                HostingDone = true;
                listedLogged = false;
                autoMatchState = AutoMatchState.AUTHORIZED;
                Network.Disconnect();
                currentPlayers = 1;
                serverStarted = false;
                if (hostingSession != null)
                {
                    hostingSession.StopHosting();
                }
            }
            else
            {
                if (autoMatchState == AutoMatchState.HOSTING_STARTED)
                {
                    // ignore errors
                    return;
                }
                currentServerAttempt++;
                joinStarted = false;
            }
        }
        else
        {
            TransitionToNextMenu(null);
        }
    }

    void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        if (callBackOnDisconnected != null)
        {
            callBackOnDisconnected(DisconnectStateID.DISCONNECTED_FROM_SERVER);
        }
        // A disconnect before the match completes restarts the flow from AUTHORIZED with a fresh
        // host list.
        if (autoMatchState != AutoMatchState.COMPLETE)
        {
            autoMatchState = AutoMatchState.AUTHORIZED;
            currentServerAttempt = 0;
            joinStarted = false;
        }
        else
        {
            if (Gamespy_AutoMatch.Instance != null)
            {
                // After completion, a client in gameplay reports every other roster player as
                // gone, then leaves.
                if (SingletonMonoBehavior<Multiplayer>.Instance.IsGameplay() && Network.isClient)
                {
                    foreach (PlayerInfo pi in currentNPSList)
                    {
                        if (pi.alias != Gamespy_Authenticate.UniqueNick)
                        {
                            if(playerDisconnected != null)
                            {
                                playerDisconnected(pi.guid);
                            }                            
                            
                        }
                    }
                }

                // back out to start menu
                TransitionToNextMenu(null);
            }
        }
    }

    /// <summary>
    /// Client side. It waits for the host's roster, then resets its own roster and announces itself
    /// to the server with status 1 (add).
    /// </summary>
    void OnConnectedToServer()
    {
        connectTime = System.DateTime.Now.Ticks;
        autoMatchState = AutoMatchState.COMPLETION_WAITING;
        if (mMigratingState == EMigratingState.kNotMigrating)
        {
            InitNPSList();
    
            BroadcastPlayerInfo(localPlayerInfo, 1);
            GamespyLeaderBoardReporter.Instance.Init();
        }
    }

    /// <summary>
    /// On the host, it trims the roster from the end down to maxPlayers, using buffered
    /// RemovePlayer. It completes when the count is within the limits, matches the roster, and the
    /// join timer has expired or the game is full. For example, with min 2 and max 8, three players
    /// complete 5 s after the last join. A client simply completes 0.5 s (5,000,000 ticks) after
    /// connecting.
    /// </summary>
    void CheckMatchStatus()
    {
        if (Network.isServer)
        {
            // Remove players (clients) whose index is greater or egal maxPlayers.
            if (currentPlayers > maxPlayers)
            {
                while (currentNPSList.Count > maxPlayers)
                {
                    int index = currentNPSList.Count - 1;
                    this.networkView.RPC("RemovePlayer", RPCMode.OthersBuffered, new object[] { currentNPSList[index].externalIP, currentNPSList[index].port });
                    currentNPSList.RemoveAt(index);
                    currentPlayers--;
                }
            }

            if (currentPlayers >= minPlayers &&
                currentPlayers <= maxPlayers)
            {
                if (currentPlayers == currentNPSList.Count)
                {
                    if (waitForMorePlayersTimer <= 0 || currentPlayers == maxPlayers)
                    {
                        autoMatchState = AutoMatchState.COMPLETE;
                        EndHosting(false);

                        if (callBackFoundMatch != null)
                        {
                            callBackFoundMatch(currentNPSList.Count);
                        }
                    }
                }
            }
        }
        else
        {
            if (autoMatchState == AutoMatchState.COMPLETION_WAITING)
            {
                if (System.DateTime.Now.Ticks > connectTime + 5000000) // host must send player list
                {
                    autoMatchState = AutoMatchState.COMPLETE;
                }
            }
        }
    }

    void MaintainHost()
    {        
        if (Network.isServer)
        {
            // Live connections plus the host. The count is only adopted while below maxPlayers,
            // and each change restarts the join wait.
            int tempCount = Network.connections.Length + 1;
            if (tempCount != currentPlayers)
            {
                if (tempCount < maxPlayers)
                {
                    waitForMorePlayersTimer = PLAYER_JOIN_WAIT_TIME;
                    currentPlayers = tempCount;
                }
            }
            
            // Keeps polling Host until EndHosting marks the listing done.
            if (!HostingDone)
                hostRequestState = hostingSession.Host(myKeys);
        }
    }

    /// <summary>
    /// Arms matchmaking once authorized. It fixes the game port and adds hostport to the listing
    /// keys, and Update then switches to DoAutoMatch.
    /// </summary>
    public void Match()
    {
        if (autoMatchState != AutoMatchState.AUTHORIZED)
        {
            return;
        }
        
        port = 9410;

        myKeys.Add(new Key("hostport", "" + port));

        startMatchmaking = true;
    }

    void OnLoginSuccess()
    {
        autoMatchState = AutoMatchState.AUTHORIZED;
    }

    /// <summary>
    /// Resets the roster and the joined list so that they contain only the local player. Session
    /// and connection ids are copied as they stand at this moment.
    /// </summary>
    void InitNPSList()
    {
        {
            if (currentNPSList == null)
            {
                currentNPSList = new List<PlayerInfo>();
            }
            else
            {
                currentNPSList.Clear();
            }

            mJoinedPlayers.Clear();
            {
                localPlayerInfo = new PlayerInfo();
                localPlayerInfo.externalIP = Network.player.externalIP;
                localPlayerInfo.externalPort = Network.player.externalPort.ToString();
                localPlayerInfo.guid = Network.player.guid;
                localPlayerInfo.port = Network.player.port.ToString();
                localPlayerInfo.alias = Gamespy_Authenticate.UniqueNick;
                localPlayerInfo.sessionId = sessionId;
                localPlayerInfo.connectionId = connectionID;

                currentNPSList.Add(localPlayerInfo);

                mJoinedPlayers.Add(Network.player);
            }
        }
    }


    public string GetName()
    {
        return Gamespy_Authenticate.UniqueNick;
    }

    /// <summary>
    /// Stops the listing at most once, and only on the host. When disconnect is true, the
    /// connection is also closed.
    /// </summary>
    public void EndHosting(bool disconnect)
    {

        if ((Instance != null) && (Instance.gameObject != null) &&  Network.isServer && !HostingDone)
        {
            HostingDone = true;
            if (hostingSession != null)
            {
                hostingSession.StopHosting();
            }
        }

        if (disconnect)
        {
            TerminateConnection();
        }
    }

    public void TerminateConnection()
    {
        // Buffered RPCs in group 0 are removed once, before disconnecting.
        if (!isRPCsCleared)
        {
            isRPCsCleared = true;
            Network.RemoveRPCsInGroup(0);
        }

        Network.Disconnect();
    }

    /// <summary>
    /// Static cancel entry point. It notifies listeners, then stops hosting and disconnects.
    /// </summary>
    public static void Term()
    {
        if (Instance != null)
        {
            if( callBackOnMatchMackingCancelled != null ) {
                callBackOnMatchMackingCancelled();
            }
            Instance.EndHosting(true);
        }
    }
	
	/// <summary>
	/// Also runs when TransitionToNextMenu destroys the object, so every exit path disconnects.
	/// </summary>
	private void OnDestroy()
	{
        this.EndHosting(true);
	}

    // -------------------------------------------------

    public void SendRPCMessage(byte[] message, RPCMode mode)
    {
        // Sends raw bytes that the receiving side hands to MessageHook.
        this.networkView.RPC("ReceiveRPCMessage", mode, new object[] { message });
    }

    [RPC]
    void ReceiveRPCMessage(byte[] message)
    {
        MessageHook.ReceiveMessage(message);
    }

    /// <summary>
    /// The host sends to all others, and a client sends only to the host. Status 1 adds the player
    /// and 0 removes it.
    /// </summary>
    void BroadcastPlayerInfo(PlayerInfo pi, int status)
    {
        RPCMode rpcMode = RPCMode.Server;
        if (Network.isServer)
        {
            rpcMode = RPCMode.Others;
        }

        this.networkView.RPC(
            "ReceiveBroadcastPlayerInfo",
            rpcMode,
            new object[] {
                pi.externalIP,
                pi.externalPort,
                pi.guid,
                pi.port,
                pi.alias,
                pi.sessionId,
                pi.connectionId,
                status
            }
        );
    }

    [RPC]
    void ReceiveBroadcastPlayerInfo(
        string externalIP,
        string externalPort,
        string guid,
        string port,
        string alias,
        string _sessionID,
        string _connectionID,
        int status
    )
    {
        // Entries missing any identity field are dropped.
        if(string.IsNullOrEmpty(externalIP) || 
           string.IsNullOrEmpty(externalPort) || 
           string.IsNullOrEmpty(guid) || 
           string.IsNullOrEmpty(port) || 
           string.IsNullOrEmpty(alias))
        {
            // empty player info
            return;
        }

        // A host that is no longer accepting players tells the others to remove the sender.
        if (Network.isServer &&
            autoMatchState != AutoMatchState.HOSTING_STARTED &&
            autoMatchState != AutoMatchState.HOST_WAITING)
        {
            networkView.RPC("RemovePlayer", RPCMode.Others, new object[] { externalIP, port });
        }
        else
        {
            PlayerInfo pi;
            pi = new PlayerInfo();
            pi.externalIP = externalIP;
            pi.externalPort = externalPort;
            pi.guid = guid;
            pi.port = port;
            pi.alias = alias;
            pi.sessionId = _sessionID;
            pi.connectionId = _connectionID;

            // A non-empty session id comes from the host, so receiving one starts joining the
            // rankings session.
            if (!string.IsNullOrEmpty(_sessionID))
            {
                sessionId = _sessionID;
                StartCoroutine(CreateSessionIDORConnetionID());
            }


            bool found = false;
            // Entries are matched on external IP plus port. Status 0 removes a found entry, and
            // status 1 adds it only if it is absent, so repeats do not duplicate.
            foreach (PlayerInfo pInfo in currentNPSList)
            {
                if (pInfo.externalIP == pi.externalIP && pInfo.port == pi.port)
                {
                    found = true;

                    if (status == 0)
                    {
                        currentNPSList.Remove(pInfo);
                    }
                    break;
                }
            }
            if (status == 1 && !found)
            {
                currentNPSList.Add(pi);
            }
        }
    }

    /// <summary>
    /// Drops the matching roster entry. If that entry is this player, it disconnects and sets
    /// connectFailed so AttemptJoin moves on at once.
    /// </summary>
    [RPC]
    void RemovePlayer(string externalIP, string port)
    {      
        for (int i = 0; i < currentNPSList.Count; i++)
        {
            PlayerInfo pi = currentNPSList[i];
            if (pi.externalIP == externalIP && pi.port == port) {

                currentNPSList.Remove(pi);

                if( externalIP == Network.player.externalIP ) {
                    if (port == Network.player.port.ToString()) {
                        Network.Disconnect();
                        connectFailed = true;
                    }
                }

                break;
            }
        }
    }

    /// <summary>
    /// Sends every roster entry and then starts the match. The host's own entry gets the current
    /// session and connection ids, because its stored copy may predate them.
    /// </summary>
    public void SendPlayerList()
    {
        foreach (PlayerInfo aPI in currentNPSList)
        {
            if (Network.isServer && aPI.alias == Gamespy_Authenticate.UniqueNick)
            {
                PlayerInfo serverPI = aPI;

                serverPI.connectionId = ConnectionID;
                serverPI.sessionId = SessionID;

                BroadcastPlayerInfo(serverPI, 1);
            }
            else
            {
                BroadcastPlayerInfo(aPI, 1);
            }
        }

        this.networkView.RPC("BeginMatch", RPCMode.Others, new object[] { });
    }

    /// <summary>
    /// A client starts only if it finds itself in the roster by external IP and port; otherwise it
    /// disconnects and leaves matchmaking.
    /// </summary>
    [RPC]
    void BeginMatch()
    {
        bool foundLocal = false;

        foreach (PlayerInfo pi in currentNPSList)
        {
            if (pi.externalIP == Network.player.externalIP)
            {
                if (pi.port == Network.player.port.ToString())
                {
                    foundLocal = true;
                    break;
                }
            }
        }

        if (foundLocal)
        {
            if (callBackFoundMatch != null)
            {
                callBackFoundMatch(currentNPSList.Count);
            }
        }
        else
        {
            Network.Disconnect();
            TransitionToNextMenu(null);
        }
    }

    /// <summary>
    /// data is expected as "nick|leaderboardId|value", matching the LB_Data positions.
    /// </summary>
    public void BroadcastLeaderBoardData(string data)
    {
        this.networkView.RPC("ReceiveLeaderBoardData", BMRPCMode, new object[] { data });
    }

    [RPC]
    void ReceiveLeaderBoardData(string data)
    {
        if (GamespyLeaderBoardReporter.Instance != null)
        {
            string[] LeaderBoardData = data.Split( new char[] { '|' } );
            // Messages with fewer than three fields or any empty field are ignored.
            if (LeaderBoardData.Length < 3 ||
                string.IsNullOrEmpty(LeaderBoardData[(int)LB_Data.UniqueNick]) ||
                string.IsNullOrEmpty(LeaderBoardData[(int)LB_Data.LeaderboardId]) ||
                string.IsNullOrEmpty(LeaderBoardData[(int)LB_Data.Value])
                )
            {
                return;
            }

            GamespyLeaderBoardReporter.Instance.ReportNetworkScore(
                LeaderBoardData[(int)LB_Data.UniqueNick],
                LeaderBoardData[(int)LB_Data.LeaderboardId],
                LeaderBoardData[(int)LB_Data.Value]
                );
        }
    }

    // ---------------------------------------------------------------------------
    // send out the connectionid
    // ---------------------------------------------------------------------------
    void BroadcastConnectionID()
    {
        // Sends this player's nick and rankings connection id so peers can attach it to the
        // roster.
        if (networkView != null)
        {
            networkView.RPC("ReceiveBroadcastConnectionID", BMRPCMode, new object[] { Gamespy_Authenticate.UniqueNick, connectionID });
        }
    }

    [RPC]
    void ReceiveBroadcastConnectionID(string _uniqueNick, string _connectionID)
    {
        // Entries are structs, so the updated copy must be written back by index.
        for (int i = 0; i < currentNPSList.Count; i++)
        {
            PlayerInfo pi = currentNPSList[i];

            if (pi.alias == _uniqueNick)
            {
                pi.connectionId = _connectionID;
                currentNPSList[i] = pi;
            }
        }
    }

    /// <summary>
    /// Takes an object parameter so it can serve as a popup callback. It notifies listeners and
    /// destroys the whole object, which triggers OnDestroy and a disconnect.
    /// </summary>
    void TransitionToNextMenu(object data)
    {
        if( callBackOnAutoMatchError != null )
        {
            callBackOnAutoMatchError();
        }

        if ((Instance != null) && gameObject != null)
        {
            UnityEngine.Object.DestroyImmediate(gameObject);
        }
    }

    // ---------------------------------------------------------------------------
    // private variables
    // ---------------------------------------------------------------------------
    private bool serverStarted = false;
    /// <summary>
    /// serverStarted and serverInitialized gate the hosting sub-steps in DoAutoMatch.
    /// serverInitialized is set in OnServerInitialized.
    /// </summary>
    private bool serverInitialized = false;
    /// <summary>
    /// Ticks at ServerStart; ServerWait measures the init timeout from it.
    /// </summary>
    private long hostTime = 0;
    private GameObject ngo;
    /// <summary>
    /// Joined peers by guid, used to ignore duplicate connects. It is created in Awake and reset by
    /// InitNPSList.
    /// </summary>
    List<NetworkPlayer> mJoinedPlayers;
}
