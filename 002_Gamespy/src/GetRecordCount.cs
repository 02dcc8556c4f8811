using UnityEngine;

using Gamespy.Common;
using Gamespy.Authentication;
using Gamespy.CloudStorage;

/*
This sample demonstrates how to retrieve the available record count from a GameDataTable 
Gamespy.CloudStorage.GameTable.GetRecordCount().

Assumes that the user has already been created (using the CreateUser sample application)
*/
public class GetRecordCount : MonoBehaviour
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
	// the GameDataTable object
	private int    partnerCode;
	private int    namespaceId;
	private string uniqueNick;
	private string password;

	private bool authenticationSuccess;           // true when authentication is success, false otherwise
	private bool authenticationDone;

	private string tableName;      // the GameDataTable to query
	private string filter;  // optional filter

	private bool getRecordCountDone;	 // tracks the completion of the GetRecordCount request
	private RequestState getRecordCountState;     // tracks the state of the GetRecordCount request
	private GameDataTable table;			//GameDatatable object to operate on 
	
	void Start () 
	{
		Debug.Log("Running GameSpy GetRecordCount Sample");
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

		authenticationDone = false;
		authenticationSuccess = false;
		account.SetGameCredentials(gameName, gameId, secretKey, accessKey);
		
		tableName = "SavedGameData" ;
		// this is an optional filter used to select events to be counted. Filter invalid records by specifying "Level > 0".
		filter = "Level > 0";

		getRecordCountState = RequestState.Beginning;
		getRecordCountDone =  false;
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
					// No ResultMessage detail is printed on failure here, unlike most samples.
					Debug.Log("Authentication Failed: " + account.Authenticate_Result.ToString());
				} 
				else 
				{
					Debug.Log("Success - user authenticated. Profileid = " + account.Authenticate_ProfileId.ToString());
					authenticationSuccess = true;
					// Create a GameDataTable object now that we have authenticated the user
					table = new GameDataTable(account.SecurityToken, tableName);

				}
				// Set regardless of outcome so that a failed sign-in stops the sample without
				// creating a table.
				authenticationDone = true;
			}
			else
			{
				// if authentication was a success, call GameDataTable::GetRecordCount to get the record count, or number of records in the GameDataTable
				// considering the filter provided.
				if (authenticationSuccess == true)
				{
					if (getRecordCountState != RequestState.Complete)
					{
						// GetRecordCount is re-polled each frame with the same filter until
						// Complete; the count is read only on NoError.
						getRecordCountState = table.GetRecordCount(filter);
					}
					else  
					{
						if (getRecordCountDone == false)
						{
							if (table.Result != Result.NoError)
							{
								Debug.Log("Get Record Count Failed: " + table.Result.ToString());
								if (!string.IsNullOrEmpty(table.ResultMessage))
									Debug.Log("Details: " + table.ResultMessage);
							}
							else
							{
								// obtain the results
								Debug.Log("Success - Record Count retrieved:");
								int count = table.GetRecordCount_Count;
								Debug.Log("Record Count: " + count);
							}						
							// Latch so the count is logged once and no second request is made.
							getRecordCountDone = true;
						}
					}
				}
			}		
		}
	}
}
