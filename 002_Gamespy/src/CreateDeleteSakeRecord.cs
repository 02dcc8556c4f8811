using System.Collections.Generic;
using UnityEngine;

using Gamespy.Common;
using Gamespy.Authentication;
using Gamespy.CloudStorage;

/*
This sample demonstrates how to create and delete a record in a GameDataTable using Gamespy.CloudStorage.GameTable.CreateRecord()
and Gamespy.CloudStorage.GameTable.DeleteRecord().
Assumes that the user has already been created using the CreateUser sample application
*/
public class CreateDeleteSakeRecord : MonoBehaviour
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

	private List<Field> myFields = new List<Field>();	  // List of Fields in the Record

	private bool authenticationSuccess;           // true when authentication is success, false otherwise
	private bool authenticationDone;

	private RequestState createRecordState;     // tracks the state of the create record operation

	private GameDataTable table;				// GameDataTable object to operate on
	private string tableName; 
	private Record myRecord;					// new Record to create in the table
	private bool createRecordDone;              // tracks the state of the create record operation
	
	private RequestState deleteRecordState;     // tracks the state of the delete record operation
	private bool deleteRecordDone;              // tracks the state of the delete record operation

	private int recordToDelete;					// record Id to delete (returned when record created)

	void Start () 
	{
		Debug.Log("Running GameSpy CreateDeleteSakeRecord Sample");

		account = new Account();
		authenticateState = RequestState.Beginning;

		gameName  = "gmtest";
		gameId    = 0;
		secretKey = "YOUR_SECRET_KEY";
		accessKey = "YOUR_ACCESS_KEY";

		partnerCode = 0;
		namespaceId = 1;
		uniqueNick  = "sakecreatedelete";
		password   = "YOUR_PASSWORD";

		authenticationSuccess  = false;
		authenticationDone     = false;
		account.SetGameCredentials(gameName, gameId, secretKey, accessKey);

		tableName = "SavedGameData";

		// Arbitrary sample bytes for the binary field; GetMySakeRecords prints this field back as
		// hex.
		byte[] byteValues = new byte[] {0xDE, 0xAD, 0xBE, 0xEF, 0xBA, 0xAD, 0xD0, 0x0D};
		myFields.Add(new Field("Level", FieldType.intValue, "10"));
		myFields.Add(new Field("PlayerName", FieldType.asciiStringValue, "sakecreatedelete"));
		myFields.Add(new Field("Class",  FieldType.asciiStringValue, "Paladin"));
		myFields.Add(new Field("Location", FieldType.asciiStringValue, "Riften"));
		myFields.Add(new Field("PlayerBinaryData", FieldType.binaryDataValue, byteValues));				
		
		// Field order and names must match the columns of the SavedGameData table for the create
		// to succeed.
		myRecord = new Record( myFields );
		
		createRecordState = RequestState.Beginning;
		createRecordDone = false;
		
		deleteRecordState = RequestState.Beginning;
		deleteRecordDone  = false;
		
		recordToDelete =  0;
	}

	void Update () 
	{
		// Each frame re-polls Authenticate until it reports Complete; the result fields are read
		// only after that, so the call must keep getting the same arguments until then.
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
				// Set on failure too, so the result is logged once and a failed sign-in never goes
				// on to the table requests.
				authenticationDone = true;
			}
			else
			{
				// if authentication was a success, call GameDataTable::CreateRecord and then GameDataTable::DeleteRecord
				if (authenticationSuccess == true)
				{
					if (createRecordState != RequestState.Complete)
					{
						// CreateRecord is called every frame with the same record until it reports
						// Complete; table.Result is only read once that happens.
						createRecordState = table.CreateRecord(myRecord);
					}
					else  
					{
						if (createRecordDone == false)
						{
							if (table.Result != Result.NoError)
							{
								Debug.Log("Create Record Failed: " + table.Result.ToString());
								if (!string.IsNullOrEmpty(table.ResultMessage))
									Debug.Log("Details: " + table.ResultMessage);
								// Marks delete as finished when create fails, so no DeleteRecord
								// call is made with recordToDelete still 0.
								deleteRecordDone = true;
							}
							else
							{
								Debug.Log("Success - Record Created. RecordId = " + table.CreateRecord_RecordId);
								// The id the backend assigned; DeleteRecord needs it, so the
								// delete step must run only after this branch.
								recordToDelete = table.CreateRecord_RecordId;
							}
							createRecordDone = true;
						}
						else if (createRecordDone == true && deleteRecordDone == false)
						{
							if (deleteRecordState != RequestState.Complete)
							{
								// Uses the same table object as the create, so table.Result now
								// reflects the delete request, not the create.
								deleteRecordState = table.DeleteRecord(recordToDelete);
							}
							else if (deleteRecordDone == false)
							{
								if (table.Result != Result.NoError)
								{
									Debug.Log("Delete Record Failed: " + table.Result.ToString());
									if (!string.IsNullOrEmpty(table.ResultMessage))
										Debug.Log("Details: " + table.ResultMessage);
								}
								else
								{
									Debug.Log("Success - Record deleted.");
								}							
								deleteRecordDone = true;
							}
						}
					}
				}
			}		
		}
	}
}
