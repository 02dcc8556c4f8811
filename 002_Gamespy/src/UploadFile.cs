/*
 * Logs in, then uploads a fixed byte array to cloud storage, driving both requests from Unity's
 * per-frame Update as a polled state machine. Start creates the account, sets game credentials
 * before any request and resets the state fields. Update then calls Authenticate each frame until
 * it reports Complete and checks the result once. On success it builds a CloudFile from the
 * security token and the data, then polls Upload until Complete and logs its outcome once. If
 * login fails, authenticationSuccess stays false and the component idles.
 */
using UnityEngine;

public class UploadFile : MonoBehaviour {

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

    /// <summary>
    /// Stays null until login succeeds, because it is only created in Update's success branch, so
    /// every use sits behind authenticationSuccess.
    /// </summary>
    private Gamespy.CloudStorage.CloudFile cloudFile;
    /// <summary>
    /// Payload handed to the CloudFile constructor at login, so it must be filled before
    /// authentication completes.
    /// </summary>
    private byte[] fileData = new byte[]
    {
        0xba, 0xad, 0xd0, 0x0d, 0xde, 0xad, 0xbe, 0xef, 0xba, 0xad, 0xd0, 0x0d,
        0xde, 0xad, 0xbe, 0xef, 0xba, 0xad, 0xd0, 0x0d, 0xde, 0xad, 0xbe, 0xef,
        0xba, 0xad, 0xd0, 0x0d, 0xde, 0xad, 0xbe, 0xef, 0xba, 0xad, 0xd0, 0x0d,
        0xde, 0xad, 0xbe, 0xef, 0xba, 0xad, 0xd0, 0x0d, 0xde, 0xad, 0xbe, 0xef,
        0xba, 0xad, 0xd0, 0x0d, 0xde, 0xad, 0xbe, 0xef, 0xba, 0xad, 0xd0, 0x0d,
        0xde, 0xad, 0xbe, 0xef
    };
    private string fileID;
    private Gamespy.Common.RequestState uploadState;
    /// <summary>
    /// Stops the outcome from being logged again on every frame after uploadState reaches Complete.
    /// </summary>
    private bool uploadDone;


    // Use this for initialization
    void Start () {
        Debug.Log("Running GameSpy Upload File Sample");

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

        uploadState = Gamespy.Common.RequestState.Beginning;
        uploadDone = false;

    }
	
	// Update is called once per frame
	void Update () {

        if (authenticateState != Gamespy.Common.RequestState.Complete)
        {
            // Each call advances the request. Any state other than Complete makes the first branch
            // run again next frame, and Complete means done, with success or an error.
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
                cloudFile = new Gamespy.CloudStorage.CloudFile(account.SecurityToken, fileData);
            }
            // Set on both outcomes so the result is checked only once. After a failure, the final
            // branch is never entered.
            authenticationDone = true;
        }
        else if (authenticationSuccess == true)
        {
            if (uploadState != Gamespy.Common.RequestState.Complete)
            {
                // Polled each frame like Authenticate; cloudFile.Result is only read once this
                // returns Complete.
                uploadState = cloudFile.Upload();
            }
            else if (uploadDone == false)
            {
                if (cloudFile.Result != Gamespy.Common.Result.NoError)
                {
                    Debug.Log("Upload File Failed: " + cloudFile.Result.ToString());

                    // For debug, log the full request result:
                    if (!string.IsNullOrEmpty(cloudFile.ResultMessage))
                    {
                        Debug.Log("Details: " + cloudFile.ResultMessage);
                    }
                }
                else
                {
                    Debug.Log("Success - file ID created!");
                    // Read only on the NoError path, since the ID exists only after a successful
                    // upload.
                    string uploadedFileId = cloudFile.Upload_FileId;
                    Debug.Log("File ID: " + uploadedFileId);

                }
                uploadDone = true;
            }
        }
		
	}
}
