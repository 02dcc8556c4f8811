using System.Collections.Generic;
using System.Text;
using UnityEngine;

using Gamespy.Common;
using Gamespy.Authentication;
using Gamespy.CloudStorage;

/*
This sample demonstrates how to poll a GameDataTable for updates using Gamespy.CloudStorage.GameTable.PollSearches().
Since the PostRecord sample could run at anytime, this sample keeps polling for about a minute so that
fieldUpdated events are captured.
NOTE: Gamespy.CloudStorage.GameTable.Search() should be used instead, as polling may have a negative impact
performance, since some operations require several round-trips to the backend.
*/
public class PollSearchesForRecords : MonoBehaviour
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
	private List<string> fieldNames = new List<string>();   // fields to retrieve
	/// <summary>
	/// Records are watched for these three owners; a PostRecord run under another profile is not
	/// reported.
	/// </summary>
	private int[] profileids = new int[3];	// IDs of users running the PostRecord application
	
	private bool pollDone;	 // tracks the completion of the polling
	private PollSearchesRequestState pollSearchesState;     // tracks the state of the PollSearches request
	private GameDataTable table;			//GameDatatable object to operate on 	
	private long startTime;
	private long currentTime;
	
	void Start () 
	{
		Debug.Log("Running GameSpy SearchForSakeRecords Sample");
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
		fieldNames.Add("PlayerName");
		fieldNames.Add("Level");
		fieldNames.Add("Class");
		fieldNames.Add("Location");
		// ownerid is requested so each logged update shows whose record changed.
		fieldNames.Add("ownerid");
		
		// PostRecord can be run with any of these profileids
		profileids[0] = 350009088;
		profileids[1] = 28419286;		
		profileids[2] = 2837493;

		pollSearchesState = PollSearchesRequestState.SearchRequestPending;		

		pollDone     =  false;
		
		// minor timing operations to ensure the needed poll times are met.
		startTime = System.DateTime.Now.Ticks;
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
					if (!string.IsNullOrEmpty (account.ResultMessage))
						Debug.Log ("Details: " + account.ResultMessage);
				} 
				else 
				{
					Debug.Log("Success - user authenticated. Profileid = " + account.Authenticate_ProfileId.ToString());
					authenticationSuccess = true;
					// Create a GameDataTable object now that we have authenticated the user
					table = new GameDataTable(account.SecurityToken, tableName);
				}
				authenticationDone = true;
			}
			else
			{
				// if authentication was a success, call GameDataTable::PollSearches to poll for updated records
				if (authenticationSuccess == true && pollDone == false)
				{
					// multiple calls with the same parameters are needed because of RequestState issues concerning polling - that is
					// don't modify the function parameters while a thread is running.
					pollSearchesState = table.PollSearches(fieldNames,profileids,6);
					// Records are read only when an update arrives; other states just keep
					// polling.
					if (pollSearchesState == PollSearchesRequestState.UpdateReceived)
					{
						Debug.Log("Success - Update received:");
						// obtain the records returned by the poll call.
						List<Record> recs = table.Search_Records; 
						// Taken from the GetMyRecords sample - Grabs fields of events updated.
						for (int recordIndex = 0; recordIndex < recs.Count; recordIndex++)
						{				
							StringBuilder sb = new StringBuilder();
							
							Record record = recs[recordIndex];
							List<Field> fields = record.Fields;
							for (int fieldsIndex = 0; fieldsIndex < fields.Count; fieldsIndex++)
							{
								// All fields print as ValueString; no binary field is requested
								// here, so no hex conversion is needed.
								sb.Append(fields[fieldsIndex].Name + ": " + fields[fieldsIndex].ValueString + "\n");
							}									
							Debug.Log(sb.ToString ());
						}
					}
					// Checked every frame, so a lasting error is logged again on each frame until
					// polling stops.
					if (table.Result != Result.NoError)
					{
						Debug.Log("Poll Searches Failed: " + table.Result.ToString());	
						if (!string.IsNullOrEmpty(table.ResultMessage))
							Debug.Log("Details: " + table.ResultMessage);
					}
					currentTime =  System.DateTime.Now.Ticks;
					// The poll searches function runs for 60 seconds, or 600000000 ticks. We continue the loop for 2 seconds
					// after that to ensure the 60 seconds are definitely reached.
					if (currentTime - startTime > 600000000 + 20000000)
					{
						table.StopPollSearches();
						// Stops further PollSearches calls; the outer condition then skips this
						// block on every later frame.
						pollDone = true;
					}
				}
			}		
		}
	}
}
