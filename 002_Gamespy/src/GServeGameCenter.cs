/*
 * Connects Game Center, through the Prime31 GameCenterBinding and GameCenterManager events, to the
 * LocalUser login for this network. Login first makes sure the local Game Center player is
 * authenticated. LoggingInGServe then copies the player's alias and identifier into the social
 * interface and logs in LocalUser. After login the state passes through RetrievingFriends: Game
 * Center friends are fetched and added to the interface, the server friend list is loaded, and the
 * manager's friendsLoadedNotification brings the state back to LoggedIn. Event handlers are
 * attached in the constructor and must be detached with Destroy.
 */
using UnityEngine;
using System.IO;
using Prime31;

public class GServeGameCenter : GServeSocialNetwork
{
    private readonly GServeManager gserveManager;
    private readonly WELBELIXSocialInterface socialInterface;
    private readonly int networkId;
    private GServeGameCenterState state;
    /// <summary>
    /// Set while LoggingInGServe restores a previous state, so that re-entering RetrievingFriends
    /// re-subscribes without fetching friends again.
    /// </summary>
    private bool skipRetrieveFriends;
    /// <summary>
    /// False from the start of Game Center authentication until it succeeds or fails; read by
    /// OkToShowAds.
    /// </summary>
    private bool isOkToShowAds;
    /// <summary>
    /// Set true once a server friend-list load is Pending; cleared on logout.
    /// </summary>
    private bool friendsIsLoaded;

    public GServeGameCenter(GServeManager gserveManager)
    {
        this.gserveManager = gserveManager;

        this.socialInterface = WELBELIXPlatform.createSocialInterface("GAME_CENTER", true);
        this.networkId = WELBELIXPlatform.addSocialInterface(this.socialInterface);
        this.state = GServeGameCenterState.LoggedOut;
        this.skipRetrieveFriends = false;
        this.isOkToShowAds = true;
        this.friendsIsLoaded = false;

        // Handlers are attached only when Game Center is available, and Destroy detaches them
        // under the same check. The events are static, so they keep this instance reachable until
        // they are removed.
        if (GameCenterBinding.isGameCenterAvailable())
        {
            GameCenterManager.playerAuthenticated += PlayerAuthenticated;
            GameCenterManager.playerFailedToAuthenticate += PlayerFailedToAuthenticate;
            GameCenterManager.playerLoggedOut += PlayerLoggedOut;
            GameCenterManager.playerDataLoaded += PlayerDataLoaded;
            GameCenterManager.loadPlayerDataFailed += LoadPlayerDataFailed;
            GameCenterManager.profilePhotoLoaded += ProfilePhotoLoaded;
            GameCenterManager.profilePhotoFailed += ProfilePhotoFailed;
        }
    }

    /// <summary>
    /// Scene object name looked up before a GameCenterManager component is created.
    /// </summary>
    private static readonly string GAME_CENTER_MANAGER_NAME = "GameCenterManager";

    public int GetNetworkId()
    {
        return this.networkId;
    }

    public void Destroy()
    {
        if (GameCenterBinding.isGameCenterAvailable())
        {
            GameCenterManager.playerAuthenticated -= PlayerAuthenticated;
            GameCenterManager.playerFailedToAuthenticate -= PlayerFailedToAuthenticate;
            GameCenterManager.playerLoggedOut -= PlayerLoggedOut;
            GameCenterManager.playerDataLoaded -= PlayerDataLoaded;
            GameCenterManager.loadPlayerDataFailed -= LoadPlayerDataFailed;
            GameCenterManager.profilePhotoLoaded -= ProfilePhotoLoaded;
            GameCenterManager.profilePhotoFailed -= ProfilePhotoFailed;
        }
    }

    public bool IsLoggedIn()
    {
        return WELBELIX.LocalUser.IsAuthenticated(this.networkId);
    }

    public bool HasNetworkId(int snType)
    {
        return this.networkId == snType;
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
        GameApp.Instance.PostDebugStatus("Logging in GameCenter...");

        if (ignoreState)
        {
            GameApp.Instance.PostDebugStatus("GServeGameCenter login ignoring state");
            // Direct assignment restarts the login without running the LoggedOut actions.
            this.state = GServeGameCenterState.LoggedOut;
        }

        if (this.state == GServeGameCenterState.LoggedOut)
        {
            SetState(GServeGameCenterState.LoggingInGameCenter);
        }
        else
        {
            this.gserveManager.LoginCompleted();
        }
    }

    public void Logout()
    {
        // Always clears the identity, logs LocalUser out and sends LoginCompleted.
        SetState(GServeGameCenterState.LoggedOut);
    }

    public void ReceiveNotifyUserLogin(bool success)
    {
        if (success)
        {
            this.SetState(GServeGameCenterState.LoggedIn);
        }
        else
        {
            this.SetState(GServeGameCenterState.LoggedOut);
        }
    }

    public bool Relogin()
    {
        // Only while LoggingInGServe. Re-entering with the same previous state matches neither the
        // fresh-login nor the LoggedIn branch. A new LocalUser login runs only when aliasChange is
        // true; otherwise nothing happens, yet true is still returned.
        if (this.state == GServeGameCenterState.LoggingInGServe)
        {
            SetState(GServeGameCenterState.LoggingInGServe);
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
        // True after a login answered NotAvailable. That state is written without SetState and is
        // left only through another SetState call.
        return this.state == GServeGameCenterState.WaitingForGServeLogin;
    }

    private void SetState(GServeGameCenterState nextState)
    {
        GameApp.Instance.PostDebugStatus("GServeGameCenter.SetState(), " + this.state.ToString() + " -> " + nextState.ToString());
        GServeGameCenterState previousState = this.state;
        // Assigned before the switch so that nested SetState calls see this state as previous.
        this.state = nextState;

        switch (this.state)
        {
            case GServeGameCenterState.LoggedOut:
                {
                    // The identity is emptied before logging out so that a later login starts from
                    // blank values.
                    this.socialInterface.setAlias(string.Empty);
                    this.socialInterface.setId(string.Empty);
                    WELBELIX.LocalUser.Logout(this.networkId);
                    this.gserveManager.LoginCompleted();
                    this.friendsIsLoaded = false;
                    break;
                }
            case GServeGameCenterState.LoggingInGameCenter:
                {
                    // Starts only from LoggedOut. A GameObject named GAME_CENTER_MANAGER_NAME
                    // carrying the component is created only when Find returns none, so repeated
                    // logins do not add more.
                    if (previousState == GServeGameCenterState.LoggedOut && GameCenterBinding.isGameCenterAvailable())
                    {
                        GameObject oldManager = GameObject.Find(GAME_CENTER_MANAGER_NAME);
                        if (oldManager == null)
                        {
                            oldManager = new GameObject(GAME_CENTER_MANAGER_NAME);
                            oldManager.AddComponent<GameCenterManager>();
                        }

                        // An already authenticated player goes straight to LoggingInGServe.
                        // Otherwise pending content is cancelled, ads are held back, and the flow
                        // continues from PlayerAuthenticated or PlayerFailedToAuthenticate.
                        if (GameCenterBinding.isPlayerAuthenticated())
                        {
                            SetState(GServeGameCenterState.LoggingInGServe);
                        }
                        else
                        {
                            PlayHavenHandler.Instance.CancelContentRequest();
                            isOkToShowAds = false;
                            GameCenterBinding.authenticateLocalPlayer();
                        }
                    }
                    break;
                }
            case GServeGameCenterState.WaitingForGServeLogin:
                {
                    // Entering this state through SetState retries at once, because
                    // LoggingInGServe treats WaitingForGServeLogin as previous and runs a fresh
                    // login.
                    SetState(GServeGameCenterState.LoggingInGServe);
                    break;
                }
            case GServeGameCenterState.LoggingInGServe:
                {
                    string alias = this.socialInterface.GetPlayerID();
                    string cmp = GameCenterBinding.playerIdentifier();
                    // True only when both ids are non-null and differ; for example, stored "A"
                    // against current "B" forces a new login even from LoggedIn, since this test
                    // comes before the LoggedIn branch.
                    bool aliasChange = (alias != null && cmp != null && !alias.Equals(cmp));

                    // A new login runs after Game Center authentication, after a wait, or on an
                    // identity change.
                    if (previousState == GServeGameCenterState.LoggingInGameCenter || aliasChange || previousState == GServeGameCenterState.WaitingForGServeLogin)
                    {
                        this.socialInterface.setAlias(GameCenterBinding.playerAlias());
                        this.socialInterface.setId(GameCenterBinding.playerIdentifier());

                        if (NativeUtils.IsNetworkAvailable())
                        {
                            WELBELIXServerObject.ErrorCode loginResult = WELBELIX.LocalUser.Login(networkId);
                            if (loginResult == WELBELIXServerObject.ErrorCode.SUCCESS)
                            {
                                SetState(GServeGameCenterState.LoggedIn);
                            }
                            else if (loginResult == WELBELIXServerObject.ErrorCode.NotAvailable)
                            {
                                // NotAvailable writes the field directly, skipping SetState, so no
                                // side effects run and no LoginCompleted is sent yet.
                                this.state = GServeGameCenterState.WaitingForGServeLogin;
                            }
                            else if (loginResult != WELBELIXServerObject.ErrorCode.Pending)
                            {
                                SetState(GServeGameCenterState.LoggedOut);
                            }
                        }
                        else
                        {
                            SetState(GServeGameCenterState.LoggedOut);
                        }
                    }
                    else if (previousState == GServeGameCenterState.LoggedIn)
                    {
                        // From LoggedIn with an unchanged identity, this state only refreshes
                        // friends.
                        SetState(GServeGameCenterState.RetrievingFriends);
                    }
                    else if (previousState != nextState)
                    {
                        // From any other differing state, the previous state is restored through
                        // SetState with skipRetrieveFriends set. Restoring RetrievingFriends, for
                        // example, re-subscribes OnFriendsLoaded (LoggingInGServe is an allowed
                        // previous state there) but does not fetch again. The flag is cleared
                        // afterwards for restored states that do not clear it themselves.
                        this.skipRetrieveFriends = true;
                        SetState(previousState);
                        this.skipRetrieveFriends = false;
                    }
                    break;
                }
            case GServeGameCenterState.LoggedIn:
                {
                    // The first arrival reports LoginCompleted and starts a friend refresh;
                    // returning from RetrievingFriends detaches the handler and ends the cycle.
                    if (previousState != GServeGameCenterState.RetrievingFriends)
                    {
                        this.gserveManager.LoginCompleted();
                        SetState(GServeGameCenterState.RetrievingFriends);
                    }
                    else
                    {
                        this.gserveManager.friendsLoadedNotification -= new System.Action(this.OnFriendsLoaded);
                    }
                    break;
                }
            case GServeGameCenterState.RetrievingFriends:
                {
                    // Only LoggedIn or LoggingInGServe may start a refresh; from any other state
                    // the field is put back without side effects. When the fetch is skipped, the
                    // state stays in RetrievingFriends until OnFriendsLoaded.
                    if (previousState == GServeGameCenterState.LoggedIn || previousState == GServeGameCenterState.LoggingInGServe)
                    {
                        this.gserveManager.friendsLoadedNotification += new System.Action(this.OnFriendsLoaded);

                        if (!this.skipRetrieveFriends && GameCenterBinding.isGameCenterAvailable() && GameCenterBinding.isPlayerAuthenticated())
                        {
                            GameCenterBinding.retrieveFriends(false, false);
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
        if (this.state == GServeGameCenterState.LoggedIn)
        {
            SetState(GServeGameCenterState.RetrievingFriends);
            return true;
        }
        return false;
    }

    public void OnFriendsLoaded()
    {
        // Ignored unless a refresh is in progress.
        if (this.state == GServeGameCenterState.RetrievingFriends)
        {
            SetState(GServeGameCenterState.LoggedIn);
        }
    }

    private void PlayerAuthenticated()
    {
        GameApp.Instance.PostDebugStatus("Prime31 PlayerAuthenticated");
        // Ads are allowed again. Because the previous state is LoggingInGameCenter,
        // LoggingInGServe runs a fresh LocalUser login, and the local player's photo is requested
        // afterwards.
        this.isOkToShowAds = true;
        SetState(GServeGameCenterState.LoggingInGServe);

        GameCenterBinding.loadProfilePhotoForLocalPlayer();
    }

    private void PlayerFailedToAuthenticate(string error)
    {
        GameApp.Instance.PostDebugStatus("Prime31 PlayerFailedToAuthenticate: " + error.ToString());
        // Clears the identity, re-enables ads and settles in LoggedOut, which already sends
        // LoginCompleted, before telling the manager that the Game Center login was cancelled.
        this.socialInterface.setAlias(string.Empty);
        this.socialInterface.setId(string.Empty);
        this.isOkToShowAds = true;
        SetState(GServeGameCenterState.LoggedOut);
        gserveManager.OnGameCenterCanceled();
    }

    private void PlayerLoggedOut()
    {
        // A platform-side logout is handled the same way as a local Logout.
        this.socialInterface.setAlias(string.Empty);
        this.socialInterface.setId(string.Empty);
        GameApp.Instance.PostDebugStatus("Prime31 PlayerLoggedOut");
        SetState(GServeGameCenterState.LoggedOut);
    }

    private void PlayerDataLoaded(System.Collections.Generic.List<GameCenterPlayer> friendList)
    {
        // Results are used only during a refresh in progress and not while skipRetrieveFriends is
        // set.
        if (this.state != GServeGameCenterState.RetrievingFriends || this.skipRetrieveFriends)
        {
            return;
        }

        int friendCount = 0;
        foreach (GameCenterPlayer player in friendList)
        {
            // Only entries with isFriend count; for example, three players of whom none is a
            // friend return straight to LoggedIn without a server load.
            if (player.isFriend) ++friendCount;
        }

        if (friendCount == 0)
        {
            SetState(GServeGameCenterState.LoggedIn);
            return;
        }

        foreach (GameCenterPlayer player in friendList)
        {
            if (player.isFriend)
            {
                // Each friend is added by alias and playerId before the server friend list is
                // loaded for this network.
                this.socialInterface.addFriend(player.alias, player.playerId);
            }
        }

        WELBELIXServerObject.ErrorCode loadResult = WELBELIX.LocalUser.LoadFriendListFromServer(networkId);
        if (loadResult != WELBELIXServerObject.ErrorCode.Pending)
        {
        }
        else
        {
            // On Pending the state stays in RetrievingFriends and is left through OnFriendsLoaded.
            this.friendsIsLoaded = true;
        }
    }

    private void LoadPlayerDataFailed(string error)
    {
    }

    private void ProfilePhotoLoaded(string path)
    {
    }

    private void ProfilePhotoFailed(string error)
    {
    }

    public Texture2D GetProfilePic(string uid)
    {
        Texture2D pic = null;
        
        //From storage
        string path = Path.Combine(Application.persistentDataPath, uid.Replace(":", string.Empty) + ".png");
        try
        { 
            if(File.Exists(path))
            {
                byte[] bytes = File.ReadAllBytes(path);
                // The 1x1 texture is resized by LoadImage to the size of the stored image.
                pic = new Texture2D(1, 1);
                pic.LoadImage(bytes);
            }
        }
        catch (System.Exception e)
        {
            // A read or decode exception is logged and also gives null, as does a missing file.
            Debug.Log("GServeGameCenter.GetProfilePic(), " + e.ToString());
            pic = null;
        }
        
        return pic;
    }
}
