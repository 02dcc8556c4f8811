using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Logs in, reads one record with a lock, adds 20 to its Money field, then writes it back and
/// releases the lock. Each step runs across several frames, and each step starts only after the
/// step before it has finished.
/// </summary>
public class ReadAndUpdateSakeRecordWithLock : MonoBehaviour {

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
    private string tableName;
    private int ownerId;
    private Gamespy.Common.RequestState readAndLockState;
    private Gamespy.CloudStorage.GameDataTable table;
    private bool readAndLockDone;
    private bool readAndLockSuccess;
    private Gamespy.Common.RequestState updateAndUnlockState;
    private bool updateAndUnlockDone;
    private int money;
    private int recordid;


    // Use this for initialization
    void Start () {
        Debug.Log("Running GameSpy ReadAndUpdateSakeRecordWithLock Sample");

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

        // *************************************************************************

		//Read and lock a cloud data record. This example demonstrates a handshake method to allow multiple synchronized client writes.
		//First read and lock the data, make updates, and then update the record and release the lock when finished.

		tableName = "SavedGameData";
		// The lock is requested for records of this owner id, not for a record id. The record id
		// used for the write is taken from the returned record.
		ownerId = 28419286;

		readAndLockState = Gamespy.Common.RequestState.Beginning;
		readAndLockDone = false;
		readAndLockSuccess = false;

		readAndLockState = Gamespy.Common.RequestState.Beginning;
		updateAndUnlockDone = false;
		money = 0;
		recordid = 0;

    }
	
	// Update is called once per frame
	void Update () {

        // Each async call is repeated every frame until it returns Complete. Only after that are
        // its result properties read, once, under the matching Done flag.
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

                // Pass the account securityToken to the constructor:
                table = new Gamespy.CloudStorage.GameDataTable(account.SecurityToken, tableName);
            }
            // This is set on both success and failure, so a failed login is never retried, and the
            // steps below never run because authenticationSuccess stays false.
            authenticationDone = true;
        }
        else if (authenticationSuccess == true)
        {
            // Read and lock the record:
            if (readAndLockState != Gamespy.Common.RequestState.Complete)
            {
                // The same call is made again each frame while the request is still in progress.
                readAndLockState = table.ReadAndLockRecord(ownerId);
            }
            else if (readAndLockDone == false)
            {
                // table.Result describes the request that completed most recently on this table.
                // It must be read before the update call starts a new request.
                if (table.Result != Gamespy.Common.Result.NoError)
                {
                    Debug.Log("ReadAndLock Failed: " + table.Result.ToString());

                    // For debug, log the full request result:
                    if (!string.IsNullOrEmpty(table.ResultMessage))
                    {
                        Debug.Log("Details: " + table.ResultMessage);
                    }
                }
                else
                {
                    


					Debug.Log("Success - Record returned:");
                    // This is set even when no record comes back. In that case money and recordid
                    // keep their starting value of 0, and the update below still runs with record
                    // id 0.
                    readAndLockSuccess = true;

                    //Log the returned values:
                    if (table.ReadAndLock_Record == null)
					{
						Debug.Log ("0 records returned");
					}
					else
                    {
                        Gamespy.Common.Record returnedRecord = table.ReadAndLock_Record;

                        System.Text.StringBuilder recordDescription = new System.Text.StringBuilder();

                        List< Gamespy.Common.Field > fields = returnedRecord.Fields;
                        for (int j = 0; j < fields.Count; j++)
                        {
                            // Binary fields are logged as hex and are never checked against the
                            // Money or recordid names.
                            if (fields[j].Type == Gamespy.Common.FieldType.binaryDataValue)
                            {
                                // Need special formatting to convert binaryData objects to strings for logging clarity.
                                string binaryFieldValueString = Gamespy.Common.TypeConverters.ByteArrayToHexString(fields[j].ValueArray);
                                recordDescription.Append(fields[j].Name + ": " + binaryFieldValueString + "\n");
                            }
                            else
                            {
                                // Use ValueString for formatting all other field types.
                                recordDescription.Append(fields[j].Name + ": " + fields[j].ValueString + "\n");

                                // The names must match exactly, including case. A field that is
                                // missing leaves its value at 0, and if a name appears twice the
                                // last one wins.
                                if (fields[j].Name == "Money")
                                {
                                    // Convert.ToInt32 returns 0 for a null string and throws
                                    // FormatException for text that is not numeric.
                                    money = System.Convert.ToInt32(fields[j].ValueString);
                                }
                                else if (fields[j].Name == "recordid")
                                {
                                    recordid = System.Convert.ToInt32(fields[j].ValueString);
                                }
                            }
                        }
                        Debug.Log(recordDescription.ToString());
                    }
                }
                readAndLockDone = true;
            }

            //If the ReadAndLock was successful, add a little to the Money field and then uplaod and unlock the record:
            else if (readAndLockSuccess == true)
            {
                // The record is built again on every frame while the update is pending, always
                // from the same money value. For example, Money "100" is sent as "120" on every
                // retry, and never as 140.
                List<Gamespy.Common.Field> myFields = new List<Gamespy.Common.Field>();
                Gamespy.Common.Field myField = new Gamespy.Common.Field("Money", Gamespy.Common.FieldType.intValue, (money+20).ToString());
                myFields.Add(myField);
                Gamespy.Common.Record myRecord = new Gamespy.Common.Record(myFields);

                // Try to update and unlock the record:
                if (updateAndUnlockState != Gamespy.Common.RequestState.Complete)
                {
                    // The write must use the record id from the locked read so that the server
                    // releases that same lock.
                    updateAndUnlockState = table.UpdateAndUnlockRecord(recordid, myRecord);
                }
                else if (updateAndUnlockDone == false)
                {
                    if (table.Result != Gamespy.Common.Result.NoError)
                    {
                        Debug.Log("UpdateAndUnlock Failed: " + table.Result.ToString());

                        // For debug, log the full request result:
                        if (!string.IsNullOrEmpty(table.ResultMessage))
                        {
                            Debug.Log("Details: " + table.ResultMessage);
                        }
                    }
                    else
                    {
                        Debug.Log("Success - Record has been unlocked.");
                    }
                    // After this, no branch makes any further request, so the component does
                    // nothing on later frames.
                    updateAndUnlockDone = true;
                }
            }
        }
		
	}
}
