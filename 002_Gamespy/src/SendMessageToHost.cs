using UnityEngine;

/// <summary>
/// Logs in, then sends one text message to a matchmaking host at a given address and port.
/// </summary>
public class SendMessageToHost : MonoBehaviour {

    private Gamespy.Common.RequestState authenticateState;
    private Gamespy.Authentication.Account account;
    private string gameName;
    private int gameId;
    private string secretKey;
    private string accessKey;
    private int partnerCode;
    private int namespaceId;
    private string uniqueNick;
    private string password;
    private bool authenticationSuccess;
    private bool authenticationDone;

    private Gamespy.Matchmaking.MatchmakingSession serverBrowsingSession;
    private string ip;
    private int port;
    private string message;
    private Gamespy.Matchmaking.SendMessageRequestState currentState;
    private bool errorLogged;


    // Use this for initialization
    void Start () {

        Debug.Log("Running GameSpy Matchmaking Send message to host Sample");

        // Create the account object
        account = new Gamespy.Authentication.Account();
        authenticateState = Gamespy.Common.RequestState.Beginning;

        // Replace these login settings with your own.
        // Login must be tied to a valid game namespace and partnerCode for that namespace.
        gameName = "gmtest";
        gameId = 0;
        secretKey = "YOUR_SECRET_KEY";
        accessKey = "YOUR_ACCESS_KEY";
        partnerCode = 0;
        namespaceId = 1;
        uniqueNick = "sampleplayer";
        password = "YOUR_PASSWORD";

        authenticationDone = false;
        authenticationSuccess = false;

        // NOTE: Callers should call account.SetGameCredentials(...) only once and
        //       call it BEFORE any other request (i.e. as soon as soon as possible):
        account.SetGameCredentials(gameName, gameId, secretKey, accessKey);

        //*************************

        // Set up parameters to send to the specified game server. Here we are using constants that
        // should be replaced by your own values:
        ip = string.Empty;
        port = 11111;
        // The message is the test phrase written twice, joined without a separator.
        message = "This is a test!" + "This is a test!";


        // Initialize error logging:
        errorLogged = false;
    }
	
	// Update is called once per frame
	void Update () {

        if (authenticateState != Gamespy.Common.RequestState.Complete)
        {
            authenticateState = account.Authenticate(partnerCode, namespaceId, uniqueNick, password);
        }
        else if (authenticationDone == false)
        {
            if (account.Authenticate_Result != Gamespy.Common.Result.NoError)
            {
                Debug.Log("Authentication Failed: " + account.Authenticate_Result.ToString());
            }
            else
            {
                Debug.Log("Success - user authenticated. Profileid = " + account.Authenticate_ProfileId.ToString());
                authenticationSuccess = true;

                // Create a Matchmaking session object to use for subscribing/searching:
                serverBrowsingSession = new Gamespy.Matchmaking.MatchmakingSession(account.SecurityToken);
            }
            // This is set on both outcomes. After a failed login, no message is ever sent.
            authenticationDone = true;
        }
        else if (authenticationSuccess == true)
        {
            // Make requests for Matchmaking data:
            if (currentState != Gamespy.Matchmaking.SendMessageRequestState.Complete)
            {
                // This call is repeated every frame until it reports Complete. Only then is the
                // session's Result meaningful.
                currentState = serverBrowsingSession.SendMessageToHost(ip, port, message);
                if (currentState == Gamespy.Matchmaking.SendMessageRequestState.Complete)
                {
                    Debug.Log("Finished sending message to host.");
                }
            }
            else
            {
                // Log an error if it occurs:
                if ((serverBrowsingSession.Result != Gamespy.Common.Result.NoError) && (!errorLogged))
                {
                    Debug.Log("Error encountered while attempting to message a matchmaking hosts: " + serverBrowsingSession.Result.ToString());
                    errorLogged = true;
                }
            }
        }
    }
}
