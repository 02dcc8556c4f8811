using System.Collections.Generic;
using System.Text;
using UnityEngine;

using Gamespy.Common;
using Gamespy.Authentication;
using Gamespy.CloudStorage;

/*
This sample demonstrates how to retrieve the calling User's records from a GameDataTable using
Gamespy.CloudStorage.GameTable.GetMyRecords().
Assumes that the user has already been created using the CreateUser sample application.
*/

public class GetMySakeRecords : MonoBehaviour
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
	/// <summary>
	/// Five names, one per field written by CreateDeleteSakeRecord; the array size must grow with
	/// any added name.
	/// </summary>
	private string[] fieldNames = new string[5];   // fields to retrieve
	/// <summary>
	/// filter, sort, recordsPerPage and pageNumber are never set or passed; GetMyRecords receives
	/// only the field names.
	/// </summary>
	private string filter;  // optional filter
	private string sort;    // optional sort order
	private int recordsPerPage;
	private int pageNumber;

	private bool getMyRecordsDone;	 // tracks the completion of the GetMyRecords request
	private RequestState getMyRecordsState;     // tracks the state of the GetMyRecords request
	private GameDataTable table;			//GameDatatable object to operate on 
	
	void Start () 
	{
		Debug.Log("Running GameSpy GetMyRecords Sample");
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
		fieldNames[0] = "PlayerName";
		fieldNames[1] = "Level";
		fieldNames[2] = "Class";
		fieldNames[3] = "Location";
		fieldNames[4] = "PlayerBinaryData";

		getMyRecordsState = RequestState.Beginning;
		getMyRecordsDone =  false;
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
				// if authentication was a success, call GameDataTable::GetMyRecords to retrieve records
				if (authenticationSuccess == true)
				{
					if (getMyRecordsState != RequestState.Complete)
					{
						// Polled each frame with the same array until Complete;
						// GetMyRecords_Records is read only after a NoError result.
						getMyRecordsState = table.GetMyRecords(fieldNames);
					}
					else  
					{
						if (getMyRecordsDone == false)
						{
							if (table.Result != Result.NoError)
							{
								Debug.Log("Get My Records Failed: " + table.Result.ToString());
								if (!string.IsNullOrEmpty(table.ResultMessage))
									Debug.Log("Details: " + table.ResultMessage);
							}
							else
							{
								// obtain the results
								Debug.Log("Success - Records retrieved:");
								List<Record> recs = table.GetMyRecords_Records; 
								// An empty list logs only the success line; no per-record output
								// follows.
								for (int recordIndex = 0; recordIndex < recs.Count; recordIndex++)
								{				
									StringBuilder sb = new StringBuilder();

									Record record = recs[recordIndex];
									List<Field> fields = record.Fields;
									for (int fieldsIndex = 0; fieldsIndex < fields.Count; fieldsIndex++)
									{
										// Shows how to use the retrieved records. Note that binary fields should be converted to a more user-readable
										// format, whereas those not requiring conversion can simply use ValueString
										if (fields[fieldsIndex].Type == FieldType.binaryDataValue)
										{ 
											string binaryString = Gamespy.Common.TypeConverters.ByteArrayToHexString (fields[fieldsIndex].ValueArray);										
											sb.Append(fields[fieldsIndex].Name + ": " + binaryString + "\n");
										}
										else
										{										
											sb.Append(fields[fieldsIndex].Name + ": " + fields[fieldsIndex].ValueString + "\n");
										}
									}									
									Debug.Log(sb.ToString ());
								}
							}						
							// Latched after either outcome so the records are listed once and the
							// request is not issued again.
							getMyRecordsDone = true;
						}
					}
				}
			}		
		}
	}
}
