using System.Collections.Generic;
using UnityEngine;

using Gamespy.Common;
using Gamespy.Authentication;
using Gamespy.Matchmaking;

public class HostMatchmakingSession : MonoBehaviour 
{
	/* Constants and initialization objects */
	private RequestState authenticateState;   // tracks the state of the authentication request
	private Account account;				   // GameSpy account instance used for authentication
	
	// The following fields are used to make the call to Account::SetGameCredentials
	private string gameName;
	private int    gameId;
	private string secretKey;
	private string accessKey;
	
	// The following fields are used to make the call to Account::Authenticate
	private int    partnerCode;
	private int    namespaceId;
	private string uniqueNick;
	private string password;

	private MatchmakingSession hostingSession;
	private HostRequestState hostRequestState;
	private List<Key> myKeys = new List<Key>();
	
	private bool authenticationSuccess;         // true when authentication is success, false otherwise
	private bool authenticationDone;
	private long startTime;
	
	// The following flags are used to make certain that a log message is only run once.
	private bool updateDone;
	private bool HostingDone;
	private bool listedLogged;
	private bool errorLogged;
	
	void Start () 
	{
		Debug.Log("Running GameSpy Matchmaking Host Sample");
		
		account = new Account();
		authenticateState = RequestState.Beginning;
		
		gameName  = "gmtest";
		gameId    = 0;
		secretKey = "YOUR_SECRET_KEY";
		accessKey = "YOUR_ACCESS_KEY";
		
		partnerCode = 0;
		namespaceId = 1;
		uniqueNick  = "saketest";
		password   = "YOUR_PASSWORD";
		
		authenticationDone     = false;
		authenticationSuccess  = false;
		account.SetGameCredentials(gameName, gameId, secretKey, accessKey);
		
		myKeys.Add(new Key("hostname", "C# GameSpy Sample"));
        myKeys.Add(new Key("gamever", "3.00"));
        myKeys.Add(new Key("hostport", "30000"));
        myKeys.Add(new Key("mapname", "towermap"));
        myKeys.Add(new Key("gametype", "arena"));
        myKeys.Add(new Key("numplayers", "2"));
        myKeys.Add(new Key("maxplayers", "32"));
        myKeys.Add(new Key("gamemode", "openplaying"));
        myKeys.Add(new Key("timelimit", "40"));
        myKeys.Add(new Key("gravity", "800"));
        hostRequestState = HostRequestState.Begin;
        listedLogged = false;
        
        // Arbitrary values used to allow for gameplay time
        startTime = System.DateTime.Now.Ticks;
        updateDone = false;
        HostingDone = false;
        errorLogged = false;
	}
	
	void Update () 
	{
		if (authenticateState != RequestState.Complete)
		{
			authenticateState = account.Authenticate(partnerCode, namespaceId, uniqueNick, password);
		} 
		else 
		{
			if (authenticationDone == false)
			{
				if (account.Authenticate_Result != Result.NoError)
				{
					Debug.Log("Authentication Failed: " + account.Authenticate_Result.ToString());
					if (!string.IsNullOrEmpty(account.ResultMessage))
						Debug.Log ("Details: " + account.ResultMessage);
				}
				else 
				{
					Debug.Log("Success - user authenticated. Profileid = " + account.Authenticate_ProfileId.ToString());
					authenticationSuccess = true;
					// Creating the hosting session
					hostingSession = new MatchmakingSession(account.SecurityToken);
				}				
				authenticationDone = true;
			}
			else
			{
				if (authenticationSuccess == true)
				{
					// If the request has completed with an error, print the error message
					if (hostRequestState == HostRequestState.Complete && hostingSession.Result != Result.NoError && errorLogged == false)
					{
						Debug.Log("Error encountered while attempting to host a matchmaking session: " + hostingSession.Result);
						errorLogged = true;
						return;
					}
					
					long curTime = System.DateTime.Now.Ticks;
					if (HostingDone == false)
					{
						// Host is called every frame while hosting; the returned state is
						// rechecked each time, and the changed myKeys are sent on later calls.
						hostRequestState = hostingSession.Host(myKeys);
						
						// listedLogged keeps the Listed message to a single log line although Host
						// returns that state repeatedly.
						if (hostRequestState == HostRequestState.Listed && listedLogged == false)
						{
							Debug.Log("We are now listed on the GameSpy matchmaking backend");
							listedLogged = true;
						}
						
						// Any messages from the client will be written out in the log below
						if (hostRequestState == HostRequestState.ClientMessageReceived)
						{
							Debug.Log("Received the following message from the client: " + hostingSession.Host_ClientMessage);
						}
					}
					
					// Change various values after the initial call to Host() has been made
					if (updateDone == false && (curTime - startTime) > 900000000) // 1.5 minutes
					{
						foreach (Key myKey in myKeys)
						{
							if (myKey.KeyName == "gametype")
							{
								myKey.KeyValue = "CTF";	
							}
							if (myKey.KeyName == "mapname")
							{
								myKey.KeyValue = "death city";
							}
							if (myKey.KeyName == "maxplayers")
							{
								myKey.KeyValue = "16";
							}
							if (myKey.KeyName == "timelimit")
							{
								myKey.KeyValue = "100";
							}
							
						}
						updateDone = true;
					}
					
					// After about 2.66 minutes of gameplay, stop hosting the session
					if (HostingDone == false && (curTime - startTime) > 1600000000) // 2.66 minutes
					{
						hostingSession.StopHosting();
						HostingDone = true;
					}
					
					// Extra call to Host after hosting has stopped
					if ((curTime - startTime) > 1700000000)
					{
						hostingSession.Host(myKeys);
					}
				}
			}		
		}
	}
}
