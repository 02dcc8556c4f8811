using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Logs in, runs one matchmaking search for at most count hosts, and logs the requested keys of
/// each host.
/// </summary>
public class SearchMatchmakingHosts : MonoBehaviour {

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
    private int count;
    private string filter;
    /// <summary>
    /// This starts at the enum's default value. Search is called every frame until it reports
    /// Complete.
    /// </summary>
    private Gamespy.Matchmaking.SearchRequestState currentState;
    private bool errorLogged;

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

        // Count to limit the number of results returned
        count = 5;

        // The filter parameter is an SQL statement that can be passed to the matchmaking backend. It is used to
        // filter matchmaking results to return only game hosts corresponding to the filter criteria.
        filter = "hostname like '%GameSpy%'";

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
            // This is set on both outcomes, so a failed login leaves the component idle from then
            // on.
            authenticationDone = true;
        }
        else if (authenticationSuccess == true)
        {
            // Make requests for Matchmaking data:
            if (currentState != Gamespy.Matchmaking.SearchRequestState.Complete)
            {
                // NOTE: Search updates the Search_GameHosts list only when it eventually returns SearchRequestState.Complete.
                //       Results are not valid until Search eventually returns SearchRequestState.Complete.
                currentState = serverBrowsingSession.Search(keyNames, count, filter);
                if (currentState == Gamespy.Matchmaking.SearchRequestState.Complete)
                {
                    Debug.Log("Done Searching.");

                    // Get the search results:
                    List<Gamespy.Matchmaking.GameHost> results = serverBrowsingSession.Search_GameHosts;

                    // Loop through the contents of the Matchmaking GameHosts list, outputting each to the debug window:
                    for (int i = 0; i < results.Count; i++)
                    {
                        // Each value stays empty when the host did not return that key.
                        string hostname = string.Empty;
                        string maxplayers = string.Empty;
                        string numplayers = string.Empty;
                        string mapname = string.Empty;
                        string gametype = string.Empty;

                        // Look for the hostname, maxplayers, numplayers, mapname, and gametype key names in the responses to the search request:
                        for (int j = 0; j < results[i].keys.Count; j++)
                        {
                            // Names are compared exactly. If a key name appears twice, the value
                            // that comes last in the list is kept.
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

                        // Hosts are numbered from 1 in the log, while i starts at 0.
                        debugMessage.Append("  " + (i + 1) + ": " + hostname + "\n");
                        debugMessage.Append("  ------------------------------------\n");
                        debugMessage.Append("    Public IP: " + results[i].ip + "\n");
                        debugMessage.Append("    Public port: " + results[i].port + "\n");
                        string privateIp = "None";
                        string privatePort = "None";
                        // The string "-1" means there is no private address, and it is shown as
                        // None.
                        if (results[i].privateIp != "-1")
                        {
                            privateIp = results[i].privateIp;
                        }
                        // A port value of -1 means there is no private port.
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
