/*
 * Runs GameSpy account login, friend sync and friend invites for this network with the same
 * state-machine shape as the other networks. Login authenticates with Gamespy_Authenticate, which
 * needs network and a device email. LoggingInGServe then stores the unique nick and email in the
 * social interface and logs in LocalUser. Each login passes through RetrievingFriends: the GameSpy
 * friend list is fetched, copied into the interface and loaded on the server, and either the fetch
 * callback or OnFriendsLoaded returns the state to LoggedIn. InviteUser finds a player by email or
 * nick and sends a friend request unless the target is the player or already a friend.
 */
using UnityEngine;
using com.zenmetor.plugins.aserversocial;    // for WELBELIX interface
using System;
using System.Collections.Generic;

public class GServeGameSpy : GServeSocialNetwork
{
    private readonly GServeManager gserveManager;
    private readonly WELBELIXSocialInterface socialInterface;
    private readonly int networkId;
    private GServeGameSpyState state;
    /// <summary>
    /// Set while LoggingInGServe restores a previous state, so that RetrievingFriends re-subscribes
    /// without fetching and OnFriendsListRetrieved ignores results.
    /// </summary>
    private bool skipRetrieveFriends;
    /// <summary>
    /// False from the start of GameSpy authentication until OnLoginSuccess or OnLoginError; read by
    /// OkToShowAds.
    /// </summary>
    private bool isOkToShowAds;
    
    public GServeGameSpy(GServeManager gserveManager)
    {
        this.gserveManager = gserveManager;
        
        this.socialInterface = WELBELIXPlatform.createSocialInterface("GAMESPY", true);
        this.networkId = WELBELIXPlatform.addSocialInterface(this.socialInterface);
        this.state = GServeGameSpyState.LoggedOut;
        this.skipRetrieveFriends = false;
        this.isOkToShowAds = true;
        
        // The event is static, so the handler keeps this instance reachable until Destroy removes
        // it.
        Gamespy_Authenticate.onAuthenticationError += OnLoginError;
    }   

   public void Destroy()
    {
        Gamespy_Authenticate.onAuthenticationError -= OnLoginError;
    }  
    
    public bool IsLoggedIn()
    {
        return WELBELIX.LocalUser.IsAuthenticated(this.networkId);
    }
    
    public bool HasNetworkId(int snType)
    {
        return this.networkId == snType;
    }
    
    public int GetNetworkId()
    {
        return this.networkId;
    }
    
    public bool IsAssociatedWithLocalUser()
    {
        string userId = WELBELIX.LocalUser.GetIDForSocialNetwork(this.networkId);
        return userId != null && userId.Length > 0;
    }
    
    public string GetAlias()
    {
        if (WELBELIX.LocalUser.IsAuthenticated(GetNetworkId()))
        {
            return this.socialInterface.GetPlayerAlias();
        }
        return string.Empty;
    }
    
    public string GetAliasForConflict()
    {
        if (this.socialInterface != null)
        {
            return this.socialInterface.GetPlayerAlias();
        }
        return string.Empty;
    }
    
    public void Login(bool ignoreState)
    {
        GameApp.Instance.PostDebugStatus("Logging in GameSpy...");
        
        if (ignoreState)
        {
            GameApp.Instance.PostDebugStatus("GServeGameSpy login ignoring state");
            // Direct assignment restarts the login without running the LoggedOut actions.
            this.state = GServeGameSpyState.LoggedOut;
        }
        
        if (this.state == GServeGameSpyState.LoggedOut)
        {
            SetState(GServeGameSpyState.LoggingInGameSpy);
        }
        else
        {
            // Already logging in or logged in, so only completion is reported.
            this.gserveManager.LoginCompleted();
        }
    }
    
    public void Logout()
    {
        // Always clears the identity, logs LocalUser out and sends LoginCompleted.
        SetState(GServeGameSpyState.LoggedOut);
    }
    
    public void ReceiveNotifyUserLogin(bool success)
    {
        if (success)
        {
            this.SetState(GServeGameSpyState.LoggedIn);
        }
        else
        {
            this.SetState(GServeGameSpyState.LoggedOut);
        }
    }
    
    public bool Relogin()
    {
        // Only while LoggingInGServe. With the same previous state, a new LocalUser login runs
        // only when the stored id differs from PlayerEmail; otherwise nothing happens, yet true is
        // returned.
        if (this.state == GServeGameSpyState.LoggingInGServe)
        {
            SetState(GServeGameSpyState.LoggingInGServe);
            return true;
        }
        return false;
    }
    
    public bool OkToShowAds()
    {
        return this.isOkToShowAds;
    }
    
    public bool isWaitingForGServe()
    {
        // True after a login answered NotAvailable; that state is written without SetState.
        return this.state == GServeGameSpyState.WaitingForGServeLogin;
    }
    
    private void SetState(GServeGameSpyState nextState)
    {
        GameApp.Instance.PostDebugStatus("GServeGameSpy.SetState(), " + this.state.ToString() + " -> " + nextState.ToString());
        GServeGameSpyState previousState = this.state;
        // Assigned before the switch so that nested SetState calls see this state as previous.
        this.state = nextState;
        
        switch (this.state)
        {
            case GServeGameSpyState.LoggedOut:
            {
                this.socialInterface.setAlias(string.Empty);
                this.socialInterface.setId(string.Empty);
                WELBELIX.LocalUser.Logout(this.networkId);
                this.gserveManager.LoginCompleted();
                break;
            }
            case GServeGameSpyState.LoggingInGameSpy:
            {
                // Starts only from LoggedOut. Pending content is cancelled first. Authentication
                // needs network and a non-empty device email, otherwise the state settles in
                // LoggedOut. Ads stay off until OnLoginSuccess or OnLoginError.
                if (previousState == GServeGameSpyState.LoggedOut)
                {
                    PlayHavenInterface.CancelCurrentContentRequest();
                    if (NativeUtils.IsNetworkAvailable() && !String.IsNullOrEmpty(GameApp.Instance.GetDeviceEmail()))
                    {
                        this.isOkToShowAds = false;
                        Gamespy_Authenticate.Instance.Authenticate(OnLoginSuccess);
                    }
                    else
                    {
                        SetState(GServeGameSpyState.LoggedOut);
                    }
                }
                break;
            }
            case GServeGameSpyState.WaitingForGServeLogin:
            {
                // Entering this state through SetState retries at once as a fresh login.
                SetState(GServeGameSpyState.LoggingInGServe);
                break;
            }
            case GServeGameSpyState.LoggingInGServe:
            {
                string alias = this.socialInterface.GetPlayerID();
                string cmp = Gamespy_Authenticate.PlayerEmail;
                // True only when both are non-null and differ, comparing the stored player id with
                // the current PlayerEmail.
                bool aliasChange = (alias != null && cmp != null && !alias.Equals(cmp));
                
                if (previousState == GServeGameSpyState.LoggingInGameSpy || aliasChange || previousState == GServeGameSpyState.WaitingForGServeLogin)
                {
                    // The email becomes the id, the value that aliasChange later compares against.
                    this.socialInterface.setAlias(Gamespy_Authenticate.UniqueNick);
                    this.socialInterface.setId(Gamespy_Authenticate.PlayerEmail);
                    
                    if (NativeUtils.IsNetworkAvailable())
                    {
                        WELBELIXServerObject.ErrorCode loginResult = WELBELIX.LocalUser.Login(networkId);
                        if (loginResult == WELBELIXServerObject.ErrorCode.SUCCESS)
                        {
                            SetState(GServeGameSpyState.LoggedIn);
                        }
                        else if (loginResult == WELBELIXServerObject.ErrorCode.NotAvailable)
                        {
                            // NotAvailable writes the field directly, so no side effects run and
                            // no LoginCompleted is sent yet.
                            this.state = GServeGameSpyState.WaitingForGServeLogin;
                        }
                        else if (loginResult != WELBELIXServerObject.ErrorCode.Pending)
                        {
                            SetState(GServeGameSpyState.LoggedOut);
                        }
                        
                    }
                    else
                    {
                        SetState(GServeGameSpyState.LoggedOut);
                    }
                }
                else if (previousState == GServeGameSpyState.LoggedIn)
                {
                    // From LoggedIn with an unchanged identity, this state only refreshes friends.
                    SetState(GServeGameSpyState.RetrievingFriends);
                }
                else if (previousState != nextState)
                {
                    // From any other differing state, the previous state is restored with
                    // skipRetrieveFriends set, so RetrievingFriends re-subscribes without fetching
                    // again.
                    this.skipRetrieveFriends = true;
                    SetState(previousState);
                    this.skipRetrieveFriends = false;
                }
                break;
            }
            case GServeGameSpyState.LoggedIn:
            {
                // The first arrival reports LoginCompleted and starts a refresh; returning from
                // RetrievingFriends detaches the handler and ends the cycle.
                if (previousState != GServeGameSpyState.RetrievingFriends)
                {
                    this.gserveManager.LoginCompleted();
                    SetState(GServeGameSpyState.RetrievingFriends);
                }
                else
                {
                    this.gserveManager.friendsLoadedNotification -= new System.Action(this.OnFriendsLoaded);
                }
                break;
            }
            case GServeGameSpyState.RetrievingFriends:
            {
                // Only LoggedIn or LoggingInGServe may start a refresh; otherwise the field is put
                // back without side effects.
                if (previousState == GServeGameSpyState.LoggedIn || previousState == GServeGameSpyState.LoggingInGServe)
                {
                    this.gserveManager.friendsLoadedNotification += new System.Action(this.OnFriendsLoaded);
                    // Fetches only after successful authentication and when not skipping;
                    // OnFriendsListRetrieved then drives the state.
                    if ( !skipRetrieveFriends && Gamespy_Authenticate.Instance.AuthenticationSucessful )
                    {
                        Gamespy_FriendManager.Instance.LoadFriendsData2(OnFriendsListRetrieved);
                    }
                    this.skipRetrieveFriends = false;
                }
                else
                {
                    this.state = previousState;
                }
                break;
            }
        }
    }
    
    public bool ReloadFriends()
    {
        // Starts another refresh only from LoggedIn and returns whether it did.
        if (this.state == GServeGameSpyState.LoggedIn)
        {
            SetState(GServeGameSpyState.RetrievingFriends);
            return true;
        }
        return false;
    }
    
    public void OnFriendsLoaded()
    {
        // Ignored unless a refresh is in progress.
        if (this.state == GServeGameSpyState.RetrievingFriends)
        {
            SetState(GServeGameSpyState.LoggedIn);
        }
    }
    
    private void OnLoginSuccess()
    {
        GameApp.Instance.PostDebugStatus("Prime31 OnLoginSuccess");
        this.isOkToShowAds = true;
        // The previous state is LoggingInGameSpy, so LoggingInGServe runs a fresh LocalUser login.
        SetState(GServeGameSpyState.LoggingInGServe);
    }
    
    private void OnLoginError(object data)
    {
        // The error event is static, so errors raised outside a GameSpy login attempt are ignored
        // here.
        if (this.state != GServeGameSpyState.LoggingInGameSpy)
            return;
        
        GameApp.Instance.PostDebugStatus("Prime31 OnLoginError");
        this.socialInterface.setAlias(string.Empty);
        this.socialInterface.setId(string.Empty);
        this.isOkToShowAds = true;
        // LoggedOut already sends LoginCompleted; the manager is then told the login was
        // cancelled.
        SetState(GServeGameSpyState.LoggedOut);        
        gserveManager.OnGameCenterCanceled();
    }
    
    private void OnFriendsListRetrieved(bool success)
    {
        // Results are used only during a refresh in progress and not while skipRetrieveFriends is
        // set.
        if (this.state != GServeGameSpyState.RetrievingFriends || this.skipRetrieveFriends)
        {
            return;
        }
        
        List<Gamespy_Friend> list = Gamespy_FriendManager.Instance.GetFriends();
        
        // A failed fetch or null list ends the refresh in LoggedIn, which also detaches
        // OnFriendsLoaded; an empty list does the same without a server load.
        if (success && list != null)
        {
            if (list.Count == 0)
            {
                SetState(GServeGameSpyState.LoggedIn);
                return;
            }
            
            foreach (Gamespy_Friend friend in list)
            {
                // Friends are stored as uniqueNick and email, the same pair used for the local
                // player's alias and id.
                this.socialInterface.addFriend(friend.uniqueNick, friend.email);
            }
            
            WELBELIXServerObject.ErrorCode loadResult = WELBELIX.LocalUser.LoadFriendListFromServer(networkId);
            
            // Any result other than Pending ends the refresh now; Pending waits for
            // OnFriendsLoaded.
            if(loadResult != WELBELIXServerObject.ErrorCode.Pending)
            {
                SetState(GServeGameSpyState.LoggedIn);
            }
            
        }
        else
        {
            SetState(GServeGameSpyState.LoggedIn);
        }
    }
    

    public Texture2D GetProfilePic(string uid)
    {    
        // Always null, so no profile picture is offered for this network.
        return null;
    }

    public void InviteUser(string email)
    {
        // A null email prompts the player with a native input dialog whose answer goes to
        // OnUserEmailEntered; an empty string goes straight there and is dropped.
        if (email == null)
        {
            string placeholderText = string.Empty;
            GameApp.Instance.ShowNativeInputDialog(Localization.instance.Get("menu_addfriend_body"), placeholderText, Localization.instance.Get("OK"), OnUserEmailEntered);
        }
        else
        {
            OnUserEmailEntered(email);
        }
    }

    void OnUserEmailEntered(string email)
    {
        if(email == null || email.Length == 0)
        {
            return;
        }
        
        // The parsed input P is matched against either column, giving the clause email = 'P' or
        // uniqueNick = 'P', so a nick finds a player as well as an address does.
        string pass = GameApp.ParseSqlValue(email);
        
        string whereClause = "email = '" + pass + "' or uniqueNick = '" + pass + "'";

        // This order fixes the indexes read in the callback: 0 ownerid, 1 uniqueNick, 2 email.
        string[] returnFields = new string[]{
            Gamespy_Authenticate.Global_Record_Fields.ownerid.ToString(),
            Gamespy_Authenticate.Global_Record_Fields.uniqueNick.ToString(),
            Gamespy_Authenticate.Global_Record_Fields.email.ToString()
        };

        GripNetwork.SearchRecords(
            Gamespy_Authenticate.Global_Records_TableName,
            returnFields,
            whereClause, 
            null, 
            null, 
            1, 
            1,
            (result, data) => 
            {
                //Record found
                if(result == GripNetwork.Result.Success && data.GetLength(0) > 0 && data.GetLength(1) == 3){
                    // Requires a Success result, at least one row and exactly three columns; only
                    // the first row is used.
                    SendFriendInvite(data[0,0].mInt.Value, data[0,1].mString, data[0,2].mString);
                }
                //No records found
                else
                {
                    // A failed search or any other result shape is reported as user not found.
                    PopupsQueueManager.Instance.ShowOkPopup( Localization.instance.Get("gamespy_UserNotFound"), null);
                }
            }	
        );

    }

    void SendFriendInvite(int pid, string nick, string email)
    {
        
        // Inviting yourself is reported as a failed request.
        if (email == Gamespy_Authenticate.PlayerEmail)
        {
            ShowFriendRequestResult(false, nick);
            return;
        }
        
        List<Gamespy_Friend> list = Gamespy_FriendManager.Instance.GetFriends();
        if (list != null)
        {
            foreach (Gamespy_Friend friend in list)
            {
                // Profile ids are compared with the cached friend list; a null list skips this
                // check.
                if (friend.profileId == pid)
                {
                    ShowFriendRequestResult(false, nick);
                    return;
                }
            }
        }
        
        // Looks for an existing request between the target and the local profile. When norecord is
        // true a new request is sent and its outcome shown; otherwise the request is reported with
        // the sent text.
        Gamespy_FriendManager.Instance.CheckFriendRequest(pid, Gamespy_Authenticate.Instance.Gamespy_Account.Authenticate_ProfileId,
                                                          delegate(bool norecord)
                                                          {
                                                            if (norecord)
                                                            {
                                                                // send request
                                                                Gamespy_FriendManager.Instance.AddFriend2(nick, pid, email, delegate(bool success)
                                                                {
                                                                    ShowFriendRequestResult(success, nick);

                                                                } );
                                                            }
                                                            else
                                                            {
                                                                string text = String.Format(Localization.instance.Get("Gamespy_FRIEND_REQUEST_SENT"), nick);
                                                                PopupsQueueManager.Instance.ShowOkPopup( text, null);
                                                            }
                                                            // A friends reload is requested after either branch.
                                                            GameApp.Instance.ReloadGameCenterFriends(20, 3);
                                                          }
                                                         );
    }
    
    void ShowFriendRequestResult(bool success, string nick)
    {
        // String.Format fills nick into the localized sent or failed template.
        if (success)
        {
            string text = String.Format(Localization.instance.Get("Gamespy_FRIEND_REQUEST_SENT"), nick);
            PopupsQueueManager.Instance.ShowOkPopup( text, null);

        }
        else
        {
            string text = String.Format(Localization.instance.Get("Gamespy_FRIEND_REQUEST_FAILED"), nick);
            PopupsQueueManager.Instance.ShowOkPopup( text, null);
        }
    }
}
