using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Logs in, runs one paged search over a cloud data table, and logs each returned record field by
/// field.
/// </summary>
public class SearchForSakeRecords : MonoBehaviour {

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
    /// <summary>
    /// The array size must match the four names assigned in Start. A slot left unfilled would be
    /// sent as null.
    /// </summary>
    private string[] fieldNames = new string[4];
    private string filter;
    private string sort;
    private int recordsPerPage;
    private int pageNumber;
    private Gamespy.Common.RequestState searchState;
    private Gamespy.CloudStorage.GameDataTable table;
    private bool searchDone;


    // Use this for initialization
    void Start () {
        Debug.Log("Running GameSpy SearchForSakeRecords Sample");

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

        // Perform a Sake search. This sample performs a wildcard search using the "SavedGameData" table and
        // returns 3 records per page using the caller's GameSpy login credentials.
        // This sample assumes there is a Sake game data table named "SavedGameData" in the caller's game that has
		// already been populated with some data. You can use your own table name instead.
        tableName = "SavedGameData";
        fieldNames[0] = "PlayerName";
        fieldNames[1] = "Level";
        fieldNames[2] = "Class";
        fieldNames[3] = "Location";
        // The filter and sort are passed to the server as text and are not checked on this side.
        filter = "Level > 0";
        sort = "Level desc";
        // With 3 records per page and page 1, only the first three records in Level-descending
        // order are returned. Asking for page 2 would return records 4 to 6.
        recordsPerPage = 3;
        pageNumber = 1;

        searchState = Gamespy.Common.RequestState.Beginning;
        searchDone = false;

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
            // This is set on both outcomes, so a failed login is not retried and no search runs.
            authenticationDone = true;
        }
        else if (authenticationSuccess == true)
        {
            if (searchState != Gamespy.Common.RequestState.Complete)
            {
                // Passing in null for profileIdArray indicates a wildcard search.
                // Call Search until it returns Gamespy.Common.RequestState.Complete. The status values returned
                // from Search mean the following:
                // RequestState.Processing - Search is in progress but is not yet complete, so call Search again next frame
                // RequestState.Complete - The requested operation is complete, either successfully or with an error
                searchState = table.Search(fieldNames, filter, sort, null, recordsPerPage, pageNumber);
            }
            else if (searchDone == false)
            {
                if (table.Result != Gamespy.Common.Result.NoError)
                {
                    Debug.Log("Search for Records Failed: " + table.Result.ToString());

                    // For debug, log the full request result:
                    if (!string.IsNullOrEmpty(table.ResultMessage))
                    {
                        Debug.Log("Details: " + table.ResultMessage);
                    }
                }
                else
                {
                    Debug.Log("Success - Records retrieved:");

                    // Get an array of records that contain the data from the requested fields:
                    List<Gamespy.Common.Record> returnedRecords = table.Search_Records;

                    //Loop through the return records and write them out to the log:
                    for (int i = 0; i < returnedRecords.Count; i++)
                    {
                        // Use a stringbuilder to desribe this record and then write it out to the log:
                        System.Text.StringBuilder recordDescription = new System.Text.StringBuilder();
                        Gamespy.Common.Record thisRecord = returnedRecords[i];

                        List<Gamespy.Common.Field> theseFields = thisRecord.Fields;
                        // Fields are logged in the order the server returns them, which may differ
                        // from the order in fieldNames.
                        for (int j = 0; j < theseFields.Count; j++)
                        {
                            // Use ValueString to format each of the returned fields:
                            recordDescription.Append(theseFields[j].Name + ": " + theseFields[j].ValueString + "\n");
                        }
                        Debug.Log(recordDescription.ToString());
                    }
                }
                // This makes sure the results are logged only once, even though Update keeps being
                // called.
                searchDone = true;
            }
        }
		
	}
}
