using System;
using UnityEngine;
using Gamespy;
using Gamespy.Common;
using Gamespy.Authentication;

// Attempts to authenticate a user with the GameSpy Authentication SDK.
public class AuthenticateUser : MonoBehaviour
{
	private RequestState authenticateState;
	private Account account;
	
	private string gameName = null; // Replace with your game's name
	private int gameId = 0; // Replace with your game's ID
	private string secretKey = null; // Replace with your game's secret key
	private string accessKey = null; // Replace with your game's access key
	private int partnerCode;
	private int namespaceId;
	private string uniqueNick;
	private string password;
	
	private bool done;
	
	private void Start()
	{
		Debug.Log("Running GameSpy AuthenticateUser Sample");
		
		account = new Account();
		
		authenticateState = RequestState.Beginning;
		
		gameName = "YOUR_GAME_NAME";
		gameId = 0;
		secretKey = "YOUR_SECRET_KEY";
		accessKey = "YOUR_ACCESS_KEY";
		
		partnerCode = 0;
		namespaceId = 1;
		uniqueNick = "sampleuser";
		password = "YOUR_PASSWORD";
		
		done = false;
		
		account.SetGameCredentials(gameName, gameId, secretKey, accessKey);
	}
	
	private void Update()
	{
		// Keep updating until the Authenticate process is complete.
		if(authenticateState != RequestState.Complete)
		{
			// Authenticate is polled every frame. It returns the request state and advances the
			// request until the state reads Complete.
			authenticateState = account.Authenticate(partnerCode, namespaceId, uniqueNick, password);
		}
		else if(!done)
		{
			// Report the event result if the Authenticate process is complete
			// and we haven't reported the event yet.
			if(account.Authenticate_Result != Result.NoError)
			{
				Debug.Log("Authentication Failed: " + account.Authenticate_Result);
				if(!String.IsNullOrEmpty(account.ResultMessage))
					Debug.Log("Details: " + account.ResultMessage);
			}
			else
			{
				Debug.Log("Success - user authenticated. ProfileId = " + account.Authenticate_ProfileId);
			}
			
			// Ensures the result is logged only once, even though Update keeps running.
			done = true;
		}
	}
}
