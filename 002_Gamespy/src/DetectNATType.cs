using System.Text;
using UnityEngine;

using Gamespy.Common;
using Gamespy.Authentication;
using Gamespy.Matchmaking;

public class DetectNATType : MonoBehaviour 
{
	private RequestState authenticateState;   // tracks the state of the authentication request
	private Account account;				   // GameSpy account instance used for authentication
	
	// The following fields are used to make the call to Account::SetGameCredentials
	private string gameName;
	private int    gameId;
	private string secretKey;
	private string accessKey;
	
	// The following fields are used to make the call to Account::Authenticate
	// the authenticate call returns a SecurityToken which is used to instantiate
	// the Negotiator object
	private int    partnerCode;
	private int    namespaceId;
	private string uniqueNick;
	private string password;

	private bool authenticationSuccess;         // true when authentication is success, false otherwise
	private bool authenticationDone;
	
	private Negotiator negotiationSession;		// Negotiator object to operate on
	private NATDetectionState currentState;     // current state of the NAT detection process
	private bool errorLogged;					// If some error is encountered while attempting to NAT detection, log it only once
	
	void Start () 
	{
		Debug.Log("Detect NAT Type sample application");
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
		
		authenticationSuccess  = false;
		authenticationDone     = false;
		account.SetGameCredentials(gameName, gameId, secretKey, accessKey);		
		
		errorLogged			   = false; 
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
					// Unlike the other samples, ResultMessage is not printed here on a failed
					// sign-in.
					Debug.Log("Authentication Failed: " + account.Authenticate_Result.ToString());
				} 
				else 
				{
					Debug.Log("Success - user authenticated. Profileid = " + account.Authenticate_ProfileId.ToString());
					authenticationSuccess = true;
					// Create a Negotiator object now that we have authenticated the user
					negotiationSession = new Negotiator(account.SecurityToken);
				}
				// Set on both outcomes; when authentication failed, authenticationSuccess stays
				// false and detection is never started.
				authenticationDone = true;
			}
			else
			{
				// if authentication was a success, call Negotiator::DetectMyNAT to detect what kind of NAT we are behind
				if (authenticationSuccess == true)
				{
					// Once detection reports Complete it is never called again, so a failed
					// detection is not retried.
					if (currentState != NATDetectionState.Complete)
					{
						currentState = negotiationSession.DetectMyNAT();
						if (currentState == NATDetectionState.Complete)
						{
							if (negotiationSession.Result == Result.NoError)
							{
								StringBuilder sb = new StringBuilder();
								sb.Append("NAT Detection Successful!\n");
								sb.Append("------------------------------------\n");
								sb.Append("IP Restricted: " + negotiationSession.NATInfo.ipRestricted + "\n");
								sb.Append("Port Restricted: " + negotiationSession.NATInfo.portRestricted + "\n");
								sb.Append("Promiscuity: " + negotiationSession.NATInfo.promiscuity + "\n");
								sb.Append("NAT Type: " + negotiationSession.NATInfo.natType + "\n");
								sb.Append("mappingScheme: " + negotiationSession.NATInfo.mappingScheme);
								Debug.Log(sb.ToString());
								
								// Reads exactly four mapping entries; mappingIP must hold at least
								// four, or the index throws.
								for (int index = 0; index < 4; index++) {
									Debug.Log("mappingIP[" + index + "]: " + negotiationSession.NATInfo.mappingIP[index].privateIPAddress + ":" + negotiationSession.NATInfo.mappingIP[index].privatePort
								      + " -> " + negotiationSession.NATInfo.mappingIP[index].publicIPAddress + ":" + negotiationSession.NATInfo.mappingIP[index].publicPort);  
								}
							}
							else if (negotiationSession.Result != Result.NoError && errorLogged == false)
							{
								Debug.Log("Error encountered while attempting to detect NAT: " + negotiationSession.Result);
								errorLogged = true;
							}
						}
					}
				}
			}		
		}
	}
}
