using UnityEngine;
using Gamespy.Common;
using Gamespy.Authentication;

// How to create an user with the specified email, nickname, and password.
// For sample purposes, in most games a user profile is automatically created after
// a valid email, nick, and password is provided to Gamespy.Authentication.Account::Authenticate.

public class CreateUser : MonoBehaviour
{
	// These are for the Account::SetGameCredentials function.
	private string gameName  = "gmtest";
	private int    gameId    = 0;
	private string secretKey = "YOUR_SECRET_KEY";
	private string accessKey = "YOUR_ACCESS_KEY";

	// These are all variables needed for calls to Accounts::Create
	private int    partnerCode = 0; 
	private int    namespaceId = 1;
	private string email = "player@mail.example";
	private string uniqueNick = "saketest";
	private string password = "YOUR_PASSWORD";

	
	// Object and Status controllers for account create function.
	private Account account;
	private RequestState requestState = RequestState.Beginning; 
	
	// Used to determine if we are completely finished.
	bool done = false;
	
	// Use this for initialization
	void Start ()
	{
		Debug.Log("Running GameSpy CreateUser Sample");

		account = new Account();

		// Set game credentials.
		account.SetGameCredentials(gameName, gameId, secretKey, accessKey);
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Create is re-polled every frame until Complete; Create_Result is meaningless before
		// that.
		if (requestState != RequestState.Complete)
		{
			// Running this again for an existing nick or email is expected to end with a
			// non-NoError result, which is only logged.
			requestState = account.Create(partnerCode, namespaceId, email, uniqueNick, password);
		} 
		else 
		{
			if (!done)
			{
				// Check for completion.
				if (account.Create_Result != Result.NoError)
				{
					Debug.Log("Create User Failed: " + account.Create_Result.ToString());
					if (!string.IsNullOrEmpty(account.ResultMessage))
						Debug.Log("Details: " + account.ResultMessage);
				}
				else
				{
					Debug.Log("Success - user has been created.");
				}
				// Latches so the outcome is logged once; later frames do nothing, and the account
				// is never created twice by this object.
				done = true;
			}
		}
	}
}
