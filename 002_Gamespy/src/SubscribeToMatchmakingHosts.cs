using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Logs in, subscribes to pushed host-list updates that match the filter, logs every update, and
/// stops after about 30 seconds.
/// </summary>
public class SubscribeToMatchmakingHosts : MonoBehaviour {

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
    private List<string> keyNames = new List<string>();
    private string filter;
    private Gamespy.Matchmaking.SearchRequestState currentState;
    private bool errorLogged;
    /// <summary>
    /// The start time is stored in DateTime ticks, where one tick is 100 nanoseconds. Because it
    /// uses local clock time, changing the system clock moves the cutoff.
    /// </summary>
    private long startTime;

    // Use this for initialization
    void Start () {

        Debug.Log("Running GameSpy Matchmaking Client Sample");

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


        //********Matchmaking Search Host Setup**********

        // Keynames indicate which GameSpy Matchmaking GameHost keys are returned with each found host.
        keyNames.Add("hostname");
        keyNames.Add("numplayers");
        keyNames.Add("maxplayers");
        keyNames.Add("mapname");
        keyNames.Add("gametype");

        // The filter parameter is an SQL statement that can be passed to the matchmaking backend. It is used to
        // filter matchmaking results to return only game hosts corresponding to the filter criteria.
        filter = "hostname like '%GameSpy%'"; 

        // Initialize error logging:
        errorLogged = false;

        // For this example, stop subscribing after 30 seconds:
        startTime = System.DateTime.Now.Ticks;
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

                // For debug, log the full request result:
                if (!string.IsNullOrEmpty(account.ResultMessage))
                {
                    Debug.Log("Details: " + account.ResultMessage);
                }
            }
            else
            {
                Debug.Log("Success - user authenticated. Profileid = " + account.Authenticate_ProfileId.ToString());
                authenticationSuccess = true;

                // Create a Matchmaking session object to use for subscribing/searching:
                serverBrowsingSession = new Gamespy.Matchmaking.MatchmakingSession(account.SecurityToken);
            }
            authenticationDone = true;
        }
        else if (authenticationSuccess == true)
        {
            // Make requests for Matchmaking data:
            if (currentState != Gamespy.Matchmaking.SearchRequestState.Complete)
            {
                // NOTE: Subscribe refreshes the Search_GameHosts list whenever it returns SearchRequestState.UpdateReceived.
                currentState = serverBrowsingSession.Subscribe(keyNames, filter);
                // Search_GameHosts is read only here, because it is refreshed only when an update
                // is received.
                if (currentState == Gamespy.Matchmaking.SearchRequestState.UpdateReceived)
                {
                    Debug.Log("Push update received:");

                    // Get the update results:
                    List<Gamespy.Matchmaking.GameHost> results = serverBrowsingSession.Search_GameHosts;

                    // Loop through the contents of the Matchmaking GameHosts list, outputting each to the debug window:
                    for (int i = 0; i < results.Count; i++)
                    {
                        string hostname = string.Empty;
                        string maxplayers = string.Empty;
                        string numplayers = string.Empty;
                        string mapname = string.Empty;
                        string gametype = string.Empty;

                        // Look for the hostname, maxplayers, numplayers, mapname, and gametype key names in the responses to the search request:
                        for (int j = 0; j < results[i].keys.Count; j++)
                        {
                            if (results[i].keys[j].KeyName == "hostname")
                                hostname = results[i].keys[j].KeyValue;
                            else if (results[i].keys[j].KeyName == "maxplayers")
                                maxplayers = results[i].keys[j].KeyValue;
                            else if (results[i].keys[j].KeyName == "numplayers")
                                numplayers = results[i].keys[j].KeyValue;
                            else if (results[i].keys[j].KeyName == "mapname")
                                mapname = results[i].keys[j].KeyValue;
                            else if (results[i].keys[j].KeyName == "gametype")
                                gametype = results[i].keys[j].KeyValue;
                        }

                        // Log status information:
                        System.Text.StringBuilder debugMessage = new System.Text.StringBuilder();

                        debugMessage.Append("  " + (i + 1) + ": " + hostname + "\n");
                        debugMessage.Append("  ------------------------------------\n");
                        debugMessage.Append("    Public IP: " + results[i].ip + "\n");
                        debugMessage.Append("    Public port: " + results[i].port + "\n");
                        string privateIp = "None";
                        string privatePort = "None";
                        if (results[i].privateIp != "-1")
                        {
                            privateIp = results[i].privateIp;
                        }
                        if (results[i].privatePort != -1)
                        {
                            privatePort = results[i].privatePort.ToString();
                        }
                        debugMessage.Append("    Private IP: " + privateIp + "\n");
                        debugMessage.Append("    Private port: " + privatePort + "\n");
                        debugMessage.Append("    Maxplayers: " + maxplayers + "\n");
                        debugMessage.Append("    Numplayers: " + numplayers + "\n");
                        debugMessage.Append("    Mapname: " + mapname + "\n");
                        debugMessage.Append("    Gametype: " + gametype + "\n");
                        Debug.Log(debugMessage.ToString());
                    }
                }

                // Stop subscribing after 30 seconds:
                long currTime = System.DateTime.Now.Ticks;
                // 300,000,000 ticks × 100 ns = 30 seconds. The check runs on every frame after
                // each Subscribe call.
                if (currTime - startTime > 300000000) {
                    // The subscription ends when StopSubscribing returns Complete. If it returns
                    // any other value, the outer branch runs again and calls Subscribe on the next
                    // frame.
                    currentState = serverBrowsingSession.StopSubscribing();
                    Debug.Log("Stop subscribing to GameHost updates");
                }
            }
            else
            {
                // Log an error if it occurs:
                if ((serverBrowsingSession.Result != Gamespy.Common.Result.NoError) && (!errorLogged))
                {
                    Debug.Log("Error encountered while attempting to search for matchmaking hosts: " + serverBrowsingSession.Result.ToString());
                    errorLogged = true;
                }
            }
        }
    }
}
