/*
 * Keeps one persistent object that lists the local player as a matchmaking host and can search for
 * invited friends' hosts to send them an invitation. Host authenticates first, and the login
 * callback builds the host keys and session before Update starts driving it each frame. While the
 * state is Host_Update, each frame re-lists the host, sends one queued message at a time through
 * the hosting session and checks for incoming client messages. A search started by StartSearch
 * runs only while the state is not Idle. When it completes, it queues the invitation for every
 * host it found.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Gamespy;
using Gamespy.Matchmaking;
using Gamespy.Common;

public class GamespyConnect : MonoBehaviour
{
    // --------------------------------------------------
    //       Singleton Instance
    // --------------------------------------------------
    private static GamespyConnect instance = null;
    /// <summary>
    /// Lazily creates the object from a Resources prefab and keeps it across scene loads; Awake on
    /// the prefab's component also assigns the instance.
    /// </summary>
    public static GamespyConnect Instance
    {
        get
        {
            if (instance == null)
            {
                // Fails with a NullReferenceException from the cast or GetComponent if the prefab
                // is absent from Resources.
                GameObject GO = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/GamespyConnectAtGameStart")) as GameObject;
                DontDestroyOnLoad (GO);
                instance = GO.GetComponent("GamespyConnect") as GamespyConnect;
            }
            return instance;
        }
    }
    // ------ -------------------------------------------

    private bool HostingStarted;
    private bool HostingDone;
    private bool listedLogged;
    private List<Key> HostKeys;
    private List<string> SearchKeys;

    /// <summary>
    /// Field positions in an invite message split on '|', as read by ProcessMessage and
    /// StartJoining: name, nick, IP, port, proxy IP, proxy port and proxy password, seven fields in
    /// all.
    /// </summary>
    public enum GameInvite_Message
    {
        GameInvite                              = 0,
        UniqueNick                              = 1,
        Ip                                      = 2,
        Port                                    = 3,
        ProxyIp                                 = 4,
        ProxyPort                               = 5,
        ProxyPass                               = 6,
        Count                                   = 6                 // this must always be one less than the max.
    };

    // ** state
    private enum GamespyConnectState
    {
        Idle = 0,
        Host_Start,
        Host_Update,
        Search,
    };

    private GamespyConnectState mState;

    // ** Callbacks
    private bool errorLogged;

    // Host ** members
    private MatchmakingSession hostingSession;
    private HostRequestState hostRequestState;

    // Search ** members
    private string filter;
    private bool searchStart;
    private MatchmakingSession searchSession;
    private SearchRequestState searchRequestState;

    // ** MESSAGE SENDING **
    private string mInvitationMessage;

    // Send message ** members
    private SendMessageRequestState sendMessageState;
    private Queue<MessageToHost> MessageQueue;
    /// <summary>
    /// Null while no send is in flight; holds the message being sent until the session reports it
    /// complete.
    /// </summary>
    private MessageToHost? currentMessage;

    // sturct containing data needed to send a message to a host
    private struct MessageToHost
    {
        public int mHostPort;
        public string mHostIP;
        public string mMessage;
    };

    void Awake()
    {
        instance = this;
    }

    public void Host()
    {
        // Returns without hosting when the device has no network.
        if (iPhoneSettings.internetReachability == iPhoneNetworkReachability.NotReachable)
        {
            return;
        }
        // Only the first call per object does anything, so a restart needs a fresh object.
        if (HostingStarted)
        {
            return;
        }
        HostingStarted = true;

        mState = GamespyConnectState.Idle;
        MessageQueue = new Queue<MessageToHost>();

        HostKeys = new List<Key>();
        HostKeys.Add(new Key("profileid", Gamespy_Authenticate.Instance.Gamespy_Account.Authenticate_ProfileId.ToString()));
        HostKeys.Add(new Key("uniquenick", Gamespy_Authenticate.UniqueNick));

        SearchKeys = new List<string>();
        SearchKeys.Add("profileId");
        SearchKeys.Add("uniquenick");

        // Hosting actually begins in OnLoginSuccess once authentication succeeds.
        Gamespy_Authenticate.Instance.Authenticate(OnLoginSuccess);
    }

    public static void ReInitAndStartHosting()
    {
        // DestroyImmediate makes Unity's overloaded null check on the cached instance true, so the
        // next Instance access builds a new object from the prefab before Host runs on it.
        UnityEngine.Object.DestroyImmediate(GamespyConnect.Instance.gameObject);
        GamespyConnect.Instance.Host();
    }

    public void StartSearch(string messageToSend)
    {
        // Builds a filter that matches any invited friend, e.g. ids 12 and 34 give "profileid =
        // '12' OR profileid = '34'"; an empty invite list gives an empty filter.
        StringBuilder filterString = new StringBuilder();
        for (int i = 0; i < Gamespy_FriendManager.Instance.InviteFriendsList.Count; i++)
        {
            filterString.Append("profileid = '" + Gamespy_FriendManager.Instance.InviteFriendsList[i].profileId + "'");
            if (i + 1 < Gamespy_FriendManager.Instance.InviteFriendsList.Count)
            {
                filterString.Append(" OR ");
            }
        }
        this.filter = filterString.ToString();

        // set some stuff so the update loop will search and send an invitation
        searchSession = new MatchmakingSession(Gamespy_Authenticate.Instance.Gamespy_Account.SecurityToken);
        searchRequestState = SearchRequestState.Begin;
        mInvitationMessage = messageToSend;
        // The search runs from Update, which skips it while the state is Idle, so hosting must be
        // active.
        searchStart = true;
    }

    void OnLoginSuccess()
    {
        mState = GamespyConnectState.Host_Start;

        // reset the state so we can host again
        HostingDone = false;
        listedLogged = false;
        errorLogged = false;
        // Drops messages left over from an earlier hosting run.
        MessageQueue.Clear();
        HostStart();
    }

    void HostStart()
    {
        // Replaces the keys that Host added with the game name and profile id that the listing
        // uses.
        HostKeys.Clear();
        HostKeys.Add(new Key("gamename", "bombshellsand"));		        //we are only worried about bombshell games right now.
        HostKeys.Add(new Key("profileId", Gamespy_Authenticate.Instance.Gamespy_Account.Authenticate_ProfileId.ToString()));

        hostRequestState = HostRequestState.Begin;
        hostingSession = new MatchmakingSession(Gamespy_Authenticate.Instance.Gamespy_Account.SecurityToken);
        mState = GamespyConnectState.Host_Update;
    }

    void SendMessageToHosts(List<GameHost> foundHosts)
    {
        for(int i = 0; i < foundHosts.Count; i++)
        {
            SendMessageToHost(foundHosts[i].port, foundHosts[i].ip, mInvitationMessage);
        }
    }

    /// <summary>
    /// Only queues while hosting is running; in any other state the message is silently dropped.
    /// </summary>
    public void SendMessageToHost(int hostPort, string hostIP, string message)
    {
        if (mState != GamespyConnectState.Host_Update)
        {
            return;
        }
        MessageToHost mth = new MessageToHost();
        mth.mHostIP = hostIP;
        mth.mHostPort = hostPort;
        mth.mMessage = message;

        MessageQueue.Enqueue(mth);
    }

    void HostUpdate()
    {
        // Bad request
        if (hostRequestState == HostRequestState.Complete && hostingSession.Result != Result.NoError)
        {
            // a error occurred with the last request so move to the idle state
            mState = GamespyConnectState.Idle;
            return;
        }

        if (!HostingDone)
        {
            // Host is called every frame, and its returned state tells whether the game is listed
            // or a client message has arrived.
            hostRequestState = hostingSession.Host(HostKeys);

            if (hostRequestState == HostRequestState.Listed && listedLogged == false)
            {
                listedLogged = true;
            }

            SendMessageUpdate();
            ReceiveMessageUpdate();
        }
    }

    void SearchUpdate()
    {
        if (searchRequestState != SearchRequestState.Complete)
        {
            searchRequestState = searchSession.Search(SearchKeys, 6, filter);

            if(searchRequestState == SearchRequestState.Complete)
            {
                searchStart = false;
                // Every host returned by the completed search gets the invitation saved by
                // StartSearch.
                SendMessageToHosts(searchSession.Search_GameHosts);
            }
        }
    }

    void SendMessageUpdate()
    {
        // Returns when there is nothing queued and nothing in flight.
        if (MessageQueue.Count == 0 && !currentMessage.HasValue)
        {
            return;
        }

        // Starts the next queued message when the previous one completed or none is in flight.
        if (sendMessageState == SendMessageRequestState.Complete || !currentMessage.HasValue)
        {
            currentMessage = MessageQueue.Dequeue(); //get next message
            sendMessageState = SendMessageRequestState.Begin;
        }

        if (sendMessageState != SendMessageRequestState.Complete)
        {
            // host	this game and response to any incoming messages
            sendMessageState = hostingSession.SendMessageToHost(currentMessage.Value.mHostIP, currentMessage.Value.mHostPort, currentMessage.Value.mMessage);
            if (sendMessageState == SendMessageRequestState.Complete)
            {
                currentMessage = null;
                // After the last queued message has been sent, hosting stops and this object is
                // destroyed.
                if (MessageQueue.Count == 0)
                {
                    hostingSession.StopHosting();
                    Destroy(this.gameObject);
                }
            }
        }
        else if (hostingSession.Result != Result.NoError)
        {
            if (!errorLogged)
            {
                errorLogged = true;
            }
        }
    }

    void ReceiveMessageUpdate()
    {
        // check for messages or connections yet
        if (hostRequestState == HostRequestState.ClientMessageReceived)
            ProcessMessage(hostingSession.Host_ClientMessage);
    }

    /// <summary>
    /// Takes messages of the form "GameInvite|nick|ip|port|proxyIp|proxyPort|proxyPass". Null or
    /// empty input, a different first field, or any field count other than seven is ignored.
    /// </summary>
    void ProcessMessage(string message)
    {
        if (message == string.Empty || message == null)
        {
            return;
        }

        // unpack message here - message parsing magic happens
        string[] msgArry = message.Split('|');// this minipulates the string and returns an array of values
		if(msgArry.Length > 0)
		{
		  // An enum's ToString gives its name, so the first field must be exactly "GameInvite".
		  if(msgArry[0] == GameInvite_Message.GameInvite.ToString())
		  {
                if (msgArry.Length != 7) // make sure message is what we expect (malformed string)
                {
                    return;
                }

                // yes check to see if the friend sent by gamespy is your friend here. As it well may not be.
			    if(Gamespy_FriendManager.Instance.IsAFriend(msgArry[1]))
                {
                }
		  }
		}
    }

    /// <summary>
    /// Waits 1.5 seconds of scaled time before joining the inviting host. Convert.ToInt32 throws if
    /// either port field is not numeric.
    /// </summary>
    IEnumerator StartJoining(string[] msgArry)
    {
        Gamespy_FriendManager.Instance.isAInvitor = false;
        yield return new WaitForSeconds(1.5f);
        Gamespy_AutoMatch.Instance.JoinInvite(msgArry[2],
                                  Convert.ToInt32(msgArry[3]),
                                  msgArry[4],
                                  Convert.ToInt32(msgArry[5]),
                                  msgArry[6]);

        mState = GamespyConnectState.Idle;
        hostingSession.StopHosting();
        // Unity's null check catches an object destroyed during the wait.
        if (this != null && gameObject != null)
        {
            UnityEngine.Object.DestroyImmediate(gameObject);
        }
    }

    public void StopHosting()
    {
        mState = GamespyConnectState.Idle;
        // hostingSession stays null until the login callback has run.
        if (hostingSession != null)
        {
            hostingSession.StopHosting();
        }
    }

    /// <summary>
    /// Also makes sure a destroyed object stops its listing.
    /// </summary>
    void OnDestroy()
    {
        StopHosting();
    }

	// Update is called once per frame
	void Update ()
    {

        if (mState != GamespyConnectState.Idle)
        {
            // OnLoginSuccess already calls HostStart, which moves the state on to Host_Update, so
            // this branch only runs if the state is set to Host_Start by other means.
            if (mState == GamespyConnectState.Host_Start)
            {
                HostStart();
            }
            else if (mState == GamespyConnectState.Host_Update)
            {
                HostUpdate();
            }

            if (searchStart == true)
            {
                SearchUpdate();
            }
        }
	}
}
