using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Logs in and overwrites the listed fields of one existing record, chosen by its record id, in a
/// cloud data table.
/// </summary>
public class UpdateSakeRecord : MonoBehaviour {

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
    private int updateRecordId;
    /// <summary>
    /// The list is created when the object is made and filled once in Start. Fields not listed here
    /// keep their stored values.
    /// </summary>
    private List<Gamespy.Common.Field> myFields = new List<Gamespy.Common.Field>();
    private Gamespy.Common.Record myRecord;
    private Gamespy.Common.RequestState updateRecordState;
    private Gamespy.CloudStorage.GameDataTable table;
    private bool updateRecordDone;


    // Use this for initialization
    void Start () {
        Debug.Log("Running GameSpy UpdateSakeRecord Sample");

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

        // Update a Sake Record. This sample updates the record specified in updateRecordId. You can
        // get recordid values for all records that have been returned by the SearchForRecords and
        // ReadAndLockSakeRecord samples, and then use them to update specific records, 
        // as demonstrated in this sample.

        // This sample assumes there is a sake player table with some records in it already. If
        // not, you should run the UploadSakeRecord sample first to populate the record.
        tableName = "SavedGameData";
        // The record must already exist, and the player who is logged in must be allowed to write
        // to it.
        updateRecordId = 233;		// Replace this with the recordid of an existing record in your data table

        // Create and populate a Record to pass in. Note that we need a byte array that can be converted to a String
        // to store in the "PlayerBinaryData" field that you created in the "SavedGameData" table in the config wizard.
        byte[] updateData = new byte[] { 0xde, 0xad, 0xbe, 0xef, 0xba, 0xad, 0xd0, 0x0d };
        
        // Numbers are passed as text together with their field type.
        myFields.Add(new Gamespy.Common.Field("Level", Gamespy.Common.FieldType.intValue, "3"));
        myFields.Add(new Gamespy.Common.Field("Class", Gamespy.Common.FieldType.asciiStringValue, "Rogue"));
        myFields.Add(new Gamespy.Common.Field("Location", Gamespy.Common.FieldType.asciiStringValue, "Winterhold"));
        // Binary fields use the byte-array constructor instead of a string value.
        myFields.Add(new Gamespy.Common.Field("PlayerBinaryData", Gamespy.Common.FieldType.binaryDataValue, updateData));
        
        // The record is built once and the same object is sent on every retry frame, so changing
        // myFields after this point would not affect it.
        myRecord = new Gamespy.Common.Record(myFields);

        updateRecordState = Gamespy.Common.RequestState.Beginning;
        updateRecordDone = false;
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
            // This is set on both outcomes. After a failed login, no update is attempted.
            authenticationDone = true;
        }
        else if (authenticationSuccess == true)
        {
            // Try to update the record:
            if (updateRecordState != Gamespy.Common.RequestState.Complete)
            {
                // The update is sent again each frame until it reports Complete. table.Result is
                // checked only after that.
                updateRecordState = table.UpdateRecord(updateRecordId, myRecord);
            }
            else if (updateRecordDone == false)
            {
                if (table.Result != Gamespy.Common.Result.NoError)
                {
                    Debug.Log("Update Record Failed: " + table.Result.ToString());

                    // For debug, log the full request result:
                    if (!string.IsNullOrEmpty(table.ResultMessage))
                    {
                        Debug.Log("Details: " + table.ResultMessage);
                    }
                }
                else
                {
                    Debug.Log("Success - Record Updated.");
                }
                updateRecordDone = true;
            }
		}

	}
}
