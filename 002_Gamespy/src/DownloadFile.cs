using UnityEngine;

using Gamespy.Common;
using Gamespy.Authentication;
using Gamespy.CloudStorage;

public class DownloadFile : MonoBehaviour
{
	private RequestState authenticateState;   // tracks the state of the authentication request
	private Account account;				   // GameSpy account instance used for authentication

	//authentication information, used for authenticating with the GameSpy backend
	private string gameName;
	private int    gameId;
	private string secretKey;
	private string accessKey;

	private int    partnerCode;
	private int    namespaceId;
	private string uniqueNick;
	private string password;

	private bool authenticationSuccess;         // true when authentication is success, false otherwise
	private bool authenticationDone;
	
	private CloudFile cloudFile;
	private string  fileID;
	private RequestState downloadState;
	private bool downloadDone;
	private byte[] fileData;

	void Start () 
	{
		Debug.Log("Running GameSpy Download File Sample");
		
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
		
		downloadState = RequestState.Beginning;
		downloadDone =  false;
		
		// This File ID does exist and will be downloaded.
		fileID = "31";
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
					// Create the Cloudfile now that we have authenticated the user
					cloudFile = new CloudFile(account.SecurityToken, fileID);
				}
				authenticationDone = true;
			}
			else
			{		
				if (authenticationSuccess == true)
				{
					if (downloadState != RequestState.Complete)
					{
						// Download is re-polled every frame until Complete; Download_FileData is
						// read only after a NoError result.
						downloadState = cloudFile.Download();
					}
					else
					{
						if (downloadDone == false)
						{
							// Verify the results. If we encounter an error, print it out. Otherwise, show a success message
							if (cloudFile.Result != Result.NoError)
							{
								Debug.Log("Download File Failed: " + cloudFile.Result.ToString());
								if (!string.IsNullOrEmpty (cloudFile.ResultMessage))
									Debug.Log ("Details: " + cloudFile.ResultMessage);
							}
							else
							{							
								Debug.Log("Success - file downloaded!");
								fileData = cloudFile.Download_FileData;
								Debug.Log("Byte Array: " + Gamespy.Common.TypeConverters.ByteArrayToHexString(fileData));
							}
							// Set on failure too, so the result is reported once and the download
							// is not retried.
							downloadDone =true;
						}
					}
				}
			}
		}				
	}
}
