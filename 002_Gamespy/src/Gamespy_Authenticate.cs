using UnityEngine;
using System.Collections;
using Gamespy;
using Common = Gamespy.Common;
using System;
using System.Text;

#if UNITY_ANDROID
using AJavaTools;
using AJavaTools.Authentication;
#endif

/// <summary>
/// This class takes care of authenticating with Gamespy
/// </summary>
public class Gamespy_Authenticate : MonoBehaviour
{
    //game credentials
    public const string gameName = "YOUR_GAME_NAME";
    public const int gameId = 0;
    public const string secretKey = "YOUR_SECRET_KEY";
    public const string accessKey = "YOUR_ACCESS_KEY";
    const int partnerCode = 101;
    const int namespaceId = 103;
    private static Gamespy_Authenticate instance = null;
    private enum Authentication_State
    {
        Error,
        Not_Authenticated,
        Authentication_Started,
        Authentication_Done,
        Registration_Started,
        Registration_Done,
    }
    static private string email;
    static private string password;
    static private string uniqueNick;
    Gamespy_ErrorHandler.ErrorType auth_error = Gamespy_ErrorHandler.ErrorType.NO_ERROR;
    private bool startAuthorize = false;
    private Authentication_State auth_state = Authentication_State.Not_Authenticated;
    private Common.RequestState authenticateState = Common.RequestState.Beginning;
    bool authenticationDone;
    private bool authenticationSuccess = false;
    public delegate void LoginSuccessCallback();
    public delegate void OnNickNameEnteredCallBack(string possibleUniqueNick);
    Gamespy.Authentication.Account account;
    bool registerStarted = false;
    Common.RequestState requestState;
    bool registerDone;

    private Hashtable onLoginSucessCallBacksHT;
    private int FieldCount;
    private string EmailAsUniqueNick;
    public static System.Action<System.Object> onAuthenticationError = null;

    public static string Global_Records_TableName
    {
        get
        {
            return "Global_Records";
        }
    }

    public enum Global_Record_Fields
    {
        recordid,
        ownerid,
        email,
        uniqueNick,
        lastUpdateTime,
    }
    public static Gamespy_Authenticate Instance
    {
        get
        {
            if (instance == null)
            {
                GameApp.Instance.gameObject.AddComponent("Gamespy_Authenticate");
                instance = GameApp.Instance.GetComponent("Gamespy_Authenticate") as Gamespy_Authenticate;
            }
            return instance;
        }
    }


    public static string PlayerEmail
    {
        get
        {
            string playerEmail = GameApp.Instance.GetDeviceEmail();
            return playerEmail == null ? string.Empty : playerEmail;
        }
    }
    public static string PlayerPassword
    {
        get
        {
            if (password == null || password == string.Empty)
            {
                //password needs to be less than 25 chars
                // just spliting the playerEmail into 2 parts username and domain and reversing both and concatinating
                StringBuilder passwordString = new StringBuilder();
                char[] usernameCharArray = PlayerEmail.Substring(0, PlayerEmail.IndexOf("@") - 1).ToCharArray();
                Array.Reverse(usernameCharArray);
                passwordString = passwordString.Append(usernameCharArray);
                char[] domainCharArray = PlayerEmail.Substring(PlayerEmail.IndexOf("@")+1, PlayerEmail.Length - (PlayerEmail.IndexOf("@")+1)).ToCharArray();
                Array.Reverse(domainCharArray);
                passwordString = passwordString.Append(domainCharArray);
                password = passwordString.ToString().Trim();

                if (password.Length > 25)
                {
                    password = password.Substring(0, 25);
                }
            }
            return password;
        }
    }
    public static string UniqueNick
    {
        get
        {
            return uniqueNick;
        }
    }
    public bool AuthenticationSucessful
    {
        get
        {
            return authenticationSuccess;
        }
    }
    public Gamespy.Authentication.Account Gamespy_Account
    {
        get
        {
            if (account == null)
            {
                account = new Gamespy.Authentication.Account();
            }
            return account;
        }
    }
    public void Authenticate(LoginSuccessCallback onLoginSuccess)
    {
        int? value = onLoginSucessCallBacksHT[onLoginSuccess] as Nullable<int>;
        if(value!=null && value.Value == 1 && auth_state != Authentication_State.Not_Authenticated && auth_state != Authentication_State.Error)
        {
            // we are already authenticatong with this callback
            return;
        }
        if (auth_state != Authentication_State.Not_Authenticated && auth_state != Authentication_State.Error)
        {
            if(authenticationSuccess && account.Authenticate_ProfileId > 0)
            {
                onLoginSuccess();
            }
            else
            {
                onLoginSucessCallBacksHT[onLoginSuccess] = 1;
            }
            return;
        }
        onLoginSucessCallBacksHT[onLoginSuccess] = 1;
        authenticationDone = false;
        authenticateState = Common.RequestState.Beginning;
        auth_state = Authentication_State.Authentication_Started;
        auth_error = Gamespy_ErrorHandler.ErrorType.NO_ERROR;
        Gamespy_Account.SetGameCredentials(gameName, gameId, secretKey, accessKey);
        StringBuilder nickbuilder = new StringBuilder();
        foreach (char c in PlayerEmail)
        {
            int ch = c;
            if ( nickbuilder.Length == 0 && (ch==64 || ch==43 || ch==35 || ch==58) )
            {
                continue;
            }
            if ((ch < 32) || (ch > 126) || (ch == 92) || (ch == 44)) //space ...~ except back slash, comma
            {
                continue;
            }
            nickbuilder.Append(c);
        }
        if (nickbuilder.Length > 20)//gamespy limit so we can store in it their email as uinquenick
        {
            EmailAsUniqueNick = nickbuilder.ToString().Substring(0, 20);
        }
        else
        {
            EmailAsUniqueNick = nickbuilder.ToString();
        }
        startAuthorize = true;
    }

    void ProcessAllCallBacks()
    {

        lock (gameObject)
        {
            foreach (DictionaryEntry dictEntry in onLoginSucessCallBacksHT)
            {
                LoginSuccessCallback onLoginSuccess = dictEntry.Key as LoginSuccessCallback;
                if (onLoginSuccess != null)
                {
                    onLoginSuccess();
                }
            }
            onLoginSucessCallBacksHT.Clear();
        }
    }

	private void DisplayNickScreen()
	{
		string defaultString = string.Empty;
		if(AJavaTools.Properties.IsBuildAmazon())
		{
			defaultString = GameApp.Instance.amazonPlayerName;
        }
		else
		{
            string account= GWallet.GetAccountEmail();
            if(account!=null && account.Length>0 && account.IndexOf("@")>=0)
            {
                defaultString = account.Substring(0,account.IndexOf("@")); 
            }
		}

		GameApp.Instance.ShowNativeInputDialog(Localization.instance.Get("Gamespy_NickName_Input"),defaultString,Localization.instance.Get("OK"),OnNickNameEntered);
	}

    private string ValidateNickName(string nick)
    {
        if (nick == null)
        {
            return string.Empty;
        }
        StringBuilder retVal = new StringBuilder();
        foreach (char c in nick)
        {
            int ch = c;
            //0-9,a-z,A-Z,_,- and . allowed in the nick
            if((ch>=48 && ch<=57) || ( ch>=65 && ch<=90 )||(ch>=97 && ch<=122) || ch==95 || ch==45 || ch == 46)
            {
                retVal.Append(c);
            }
        }
        nick = retVal.ToString();
        return nick;
    }
    public void OnNickNameEntered(string possibleUniqueNick)
    {
        bool customNickNameProvided = false;
        if(possibleUniqueNick!=null && possibleUniqueNick.Length>0)
        {
            customNickNameProvided= true;
        }
        possibleUniqueNick = ValidateNickName(possibleUniqueNick);
        if (possibleUniqueNick == null || possibleUniqueNick.Length == 0)
        {
            if(customNickNameProvided)
            {
                PopupsQueueManager.Instance.ShowOkPopup(Localization.instance.Get("Gamespy_NickName_Already_InUse"), PostCloseNickNameInUse);
            }
            else if(onAuthenticationError != null)
            {
                onAuthenticationError("cancel");
            }
            return;
        }
    
        string sqlquery = "uniqueNick = '" + possibleUniqueNick + "'";
        string[] values = new string[1];
        values[0] = Global_Record_Fields.ownerid.ToString();
        GripNetwork.SearchRecords(Global_Records_TableName, values, sqlquery, null,null,1,1, (result,data)=>
        {
            if (result == GripNetwork.Result.Success && data.GetLength(0) > 0)
            {
                PopupsQueueManager.Instance.ShowOkPopup(Localization.instance.Get("Gamespy_NickName_Already_InUse"), PostCloseNickNameInUse);
                return;
            }
            uniqueNick = possibleUniqueNick;
            CreateNewRecord();
        });
    }
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            onLoginSucessCallBacksHT = new Hashtable();
        }
        else if (instance != this)
        {
            DestroyImmediate(this);
        }
    }
    // Update is called once per frame
    void Update()
    {
        if (!startAuthorize)
        {
            return;
        }
        if (auth_state == Authentication_State.Error)
        {
            return;
        }
        if (registerStarted && !registerDone)
        {
            if (requestState != Common.RequestState.Complete)
            {
                requestState = Gamespy_Account.Create(partnerCode, namespaceId, EmailAsUniqueNick, EmailAsUniqueNick, PlayerPassword);
            }
            else if (!registerDone)
            {
                if (Gamespy_Account.Create_Result != Gamespy.Authentication.Account.CreateResult.Success)
                {
                    registerDone = false;
                    registerStarted = false;
                    requestState = Common.RequestState.Beginning;
                    auth_error = Gamespy_ErrorHandler.ErrorType.AUTH_ERROR;
                    auth_state = Authentication_State.Error;
                    Gamespy_ErrorHandler.DoError("Registration Error!!!", auth_error, (int)Gamespy_Account.Create_Result, ErrorPopUpClosed);
                    return;
                }
                authenticateState = Common.RequestState.Beginning;
                registerDone = true;
                registerStarted = false;
            }
        }
        else
        {
            if (authenticateState != Common.RequestState.Complete)
            {                
                authenticateState = Gamespy_Account.Authenticate(partnerCode, namespaceId, EmailAsUniqueNick, PlayerPassword);
            }
            else if (!authenticationDone)
            {
                if (Gamespy_Account.Authenticate_Result != Gamespy.Authentication.Account.AuthenticateResult.Success)
                {
                    if (Gamespy_Account.Authenticate_Result == Gamespy.Authentication.Account.AuthenticateResult.UserNotFound ||
                        Gamespy_Account.Authenticate_Result == Gamespy.Authentication.Account.AuthenticateResult.InvalidProfile ||
                        Gamespy_Account.Authenticate_Result == Gamespy.Authentication.Account.AuthenticateResult.InvalidPassword ||
                        Gamespy_Account.Authenticate_Result == Gamespy.Authentication.Account.AuthenticateResult.InvalidGameCredentials)
                    {
                        registerStarted = true;
                        auth_state = Authentication_State.Registration_Started;
                        return;
                    }
                    auth_error = Gamespy_ErrorHandler.ErrorType.AUTH_ERROR;
                    auth_state = Authentication_State.Error;
                    Gamespy_ErrorHandler.DoError("Authentication Error", auth_error, (int)Gamespy_Account.Authenticate_Result, ErrorPopUpClosed);
                    
                }
                else
                {
                    auth_state = Authentication_State.Authentication_Done;
                    authenticationSuccess = true;
                    StartCoroutine(ClearOldEntries());
                }
                authenticationDone = true;
                startAuthorize = false;
            }
        }
    }

    private void CreateNewRecord()
    {
        GripField field0 = new GripField();
        field0.mName = Global_Record_Fields.email.ToString();
        field0.mString = PlayerEmail;
        field0.mType = GripField.GripFieldType.AsciiString;

        GripField field1 = new GripField();
        field1.mName = Global_Record_Fields.uniqueNick.ToString();
        field1.mString = UniqueNick;
        field1.mType = GripField.GripFieldType.AsciiString;

        GripField field2 = new GripField();
        field2.mName = Global_Record_Fields.lastUpdateTime.ToString();
        field2.mDateAndTime = DateTime.UtcNow;
        field2.mType = GripField.GripFieldType.DateAndTime;

        GripField[] fields = {field0,field1,field2};

        GripNetwork.CreateRecord(Global_Records_TableName, fields, (result, recordID) =>
        {
            if(result!=GripNetwork.Result.Success)
            {
                RecordError((int)result);
                return;
            }

            ProcessAllCallBacks();

        });
    }

    private IEnumerator ClearOldEntries()
    {
        yield return new WaitForSeconds(1.0f);
        string sqlquery = "email = '" + PlayerEmail.Replace("'", "''") + "'";
        string[] fields = { Global_Record_Fields.ownerid.ToString(), Global_Record_Fields.recordid.ToString(), Global_Record_Fields.uniqueNick.ToString() };
        FieldCount = fields.Length;
        GripNetwork.SearchRecords(Global_Records_TableName, fields, sqlquery, null,null,100,1, OnSearchComplete);

    }

    private void OnSearchComplete(GripNetwork.Result result, GripField[,] data)
    {
        if (result == GripNetwork.Result.Success || result == GripNetwork.Result.RecordNotFound)
        {
            if (data != null && data.GetLength(0) > 0)
            {
                if (data.GetLength(1) != FieldCount)
                {
                    RecordError((int)result);
                    return;
                }
                int ownerid = data[0, 0].mInt.Value;
                int recordid = data[0, 1].mInt.Value;
                string same = data[0, 2].mString;

                if (ownerid != Gamespy_Account.Authenticate_ProfileId)
                {
                    RecordError((int)result);
                    return;
                }
                if (string.IsNullOrEmpty(same))
                {
                    RecordError((int)result);
                    return;
                }
                uniqueNick = same;
                ProcessAllCallBacks();
            }
            else // we have record not found
            {
                DisplayNickScreen();
            }

        }
        else
        {
            RecordError((int)result);
        }
    }
    private void OnRecordDeleted(GripNetwork.Result result, int recordid)
    {
    }

    private void RecordError(int code)
    {
        auth_error = Gamespy_ErrorHandler.ErrorType.AUTH_ERROR;
        auth_state = Authentication_State.Error;
        Gamespy_ErrorHandler.DoError("Record Error", auth_error, code, ErrorPopUpClosed);
    }

	private void ErrorPopUpClosed(System.Object data)
	{
        auth_state = Authentication_State.Not_Authenticated;
        if(onAuthenticationError != null)
        {
            onAuthenticationError(data);
        }
	}

    private void PostCloseNickNameInUse(System.Object data)
    {
        StartCoroutine(WaitAndDisplay());
    }
    IEnumerator WaitAndDisplay()
    {
        yield return new WaitForSeconds(0.3f);
        DisplayNickScreen();
    }
}
