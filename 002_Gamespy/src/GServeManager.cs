/*
 * Drives the logins of one local WELBELIX user through three sub-objects (gserveAnonymous,
 * gserveGameCenter, gserveFacebook) and tracks the conflicts the service reports back. Init sets
 * up the service and sets bits in pendingLoginFlags. Update then starts at most one queued login
 * per frame, and only while no login is running and state is Normal. The service answers through
 * the ReceiveNotify* delegate methods, which store the conflicting users in the conflict fields
 * and move state between GServeState values; scenes and listeners then call the Begin/End
 * resolving methods. additionalLoginFlags carries login requests across a reboot, which frees the
 * sub-objects, destroys WELBELIX and runs Init again.
 */
using UnityEngine;

public class GServeManager : MonoBehaviour, WELBELIXLocalUserDelegateInterface
{
    /// <summary>
    /// Application id passed to CreateMessageQueue and messageQueue.Reset when a login returns
    /// SUCCESS.
    /// </summary>
    public static int GAME_APP_ID = 43;

    /// <summary>
    /// Bits of pendingLoginFlags and additionalLoginFlags. Each is a distinct power of two, so each
    /// request is set with |= and cleared with &amp;= ~ without touching the others.
    /// </summary>
    private static readonly int pendingLoginFlagAnonymous = 1;
    private static readonly int pendingLoginFlagGameCenter = 2;
    private static readonly int pendingLoginFlagFacebook = 4;

    /// <summary>
    /// Gates only the debug popups (tampering, user change, full logout, invalid session, invalid
    /// app); the scene loads and state changes around them run either way.
    /// </summary>
    public static bool AlertsEnabled = false;

    // cached state
    private int pendingLoginFlags = 0;
    /// <summary>
    /// Written only through SetIsLoggingIn so isLoggingInChangedNotification fires on every write;
    /// while true, Update starts no queued login.
    /// </summary>
    private bool isLoggingIn = false;
    /// <summary>
    /// Set on a WELBELIX_APP_INVALID result, when the upgrade dialog is shown, or when its skip
    /// button is pressed.
    /// </summary>
    private bool shouldIgnoreForcedUpdate = false;
    /// <summary>
    /// Set when the server answers WELBELIX_INCORRECT_APP_VERSION.
    /// </summary>
    private bool isUpdateAvailable = false;

    // sub-objects
    private GServeAnonymous gserveAnonymous;
    private GServeGameSpy gserveGameCenter;
    private GServeFacebook gserveFacebook;

    // conflict data
    private WELBELIXLocalUser conflictLocalUser;
    private WELBELIXRemoteUser conflictRemoteUser;
    /// <summary>
    /// -1 means no conflict is recorded; ReceiveNotifyLoggedOutOfNetwork does nothing while it
    /// holds -1.
    /// </summary>
    private int conflictSnType = -1;
    
    /// <summary>
    /// Kept across logins; on each SUCCESS it is checked against the local user's avatar ID and
    /// created or reset when missing or stale.
    /// </summary>
    private WELBELIXMessageQueue messageQueue;

    // This is no longer only based upon GServe Anonymous login, although it still includes that. It is basically the state of whether all registered social networks are either logged in or not yet able to.
    public bool IsLoggingIn
    {
        get
        {
            return isLoggingIn;
        }
    }

    public bool ShouldIgnoreForcedUpdate
    {
        get
        {
            return shouldIgnoreForcedUpdate;
        }
        set
        {
            shouldIgnoreForcedUpdate = value;
        }
    }

    public bool IsUpdateAvailable
    {
        get
        {
            return isUpdateAvailable;
        }
        set
        {
            isUpdateAvailable = value;
        }
    }

    /// <summary>
    /// True only in the HasAvatarConflict state itself, so it turns false once
    /// BeginResolvingAvatarConflict moves to ResolvingAvatarConflict.
    /// </summary>
    public bool HasAvatarConflict
    {
        get
        {
            return (state == GServeState.HasAvatarConflict);
        }
    }

    public bool HasSessionConflict
    {
        get
        {
            return (state == GServeState.HasSessionConflict);
        }
    }

    public WELBELIXLocalUser ConflictLoalUser
    {
        get
        {
            return conflictLocalUser;
        }
    }

    public WELBELIXRemoteUser ConflictRemoteUser
    {
        get
        {
            return conflictRemoteUser;
        }
    }

    public int ConflictSocialNetworkType
    {
        get
        {
            return conflictSnType;
        }
    }

    public bool IsLoginSkipped()
    {
        return isLoginSkipped;
    }

    /// <summary>
    /// Returns 0 when the sub-object is null, which is the case after Free until Init runs again.
    /// </summary>
    public int GetGameCenterNetworkId()
    {
        if (gserveGameCenter != null)
        {
            return gserveGameCenter.GetNetworkId();
        }

        return 0;
    }

    public int GetFacebookNetworkId()
    {
        if (gserveFacebook != null)
        {
            return gserveFacebook.GetNetworkId();
        }

        return 0;
    }

    public int GetAnonymousNetworkId()
    {
        if (gserveAnonymous != null)
        {
            return gserveAnonymous.GetNetworkId();
        }

        return 0;
    }

    /// <summary>
    /// Unity runs Awake inside AddComponent for an active new GameObject, so DontDestroyOnLoad is
    /// applied before Init. Init(false) marks a first boot, which allows anonymous login to be
    /// queued when nothing else is.
    /// </summary>
    public static GServeManager CreateInstance()
    {
        GServeManager result = null;

        GameObject go = new GameObject("GServeManager");

        result = go.AddComponent<GServeManager>();
        result.Init(false);
        return (result);
    }

    /// <summary>
    /// Setup order matters: sub-objects are built, the local user is created, login bits are
    /// computed, the service is configured, and state becomes Normal last so Update can begin
    /// queued logins.
    /// </summary>
    private void Init(bool isReboot)
    {
        // Clears any login left running before a reboot and tells listeners.
        SetIsLoggingIn(false);

        WELBELIX.Init();
        WELBELIX.SetKey("com.zenmetor.gb2");
        GServeUtil.RegisterCollections();

        gserveAnonymous = new GServeAnonymous(this);
        gserveGameCenter = new GServeGameSpy(this);
        
        // Without a device email, automatic login on gserveGameCenter is suppressed and a
        // GameCenter request carried over from before a reboot is dropped.
        if(string.IsNullOrEmpty(GameApp.Instance.GetDeviceEmail()))
        {
        	suppressGameCenterAutoLogin = true;
        	additionalLoginFlags &= ~pendingLoginFlagGameCenter;
        }
        
        gserveFacebook = new GServeFacebook(this);

        WELBELIX.CreateLocalUser();

        // Merges requests saved by the conflict and logout handlers before the reboot.
        pendingLoginFlags |= additionalLoginFlags;

        // Init never resets suppressGameCenterAutoLogin to false. On the first boot with a device
        // email, the GameCenter bit is queued and the flag is set; on later reboots the bit is
        // queued only if gserveGameCenter is associated with the local user.
        if (!suppressGameCenterAutoLogin || gserveGameCenter.IsAssociatedWithLocalUser())
        {
            pendingLoginFlags |= pendingLoginFlagGameCenter;
            suppressGameCenterAutoLogin = true; // keeps game center from logging in again after a logout
        }

        if (gserveFacebook.IsAssociatedWithLocalUser())
        {
            pendingLoginFlags |= pendingLoginFlagFacebook;
        }

        // Example: first boot, no device email, nothing associated, nothing carried over gives
        // pendingLoginFlags 0, so it becomes 1 (anonymous). On a reboot with the same inputs it
        // stays 0 unless gserveAnonymous is associated.
        if (gserveAnonymous.IsAssociatedWithLocalUser() || (!isReboot && pendingLoginFlags == 0))
        {
            // first (re)boot and no pending logins - use anonymous
            pendingLoginFlags |= pendingLoginFlagAnonymous;
        }

        /// Recommended URL default, sets a static default URL for the server.
        /// Only needs to be called once at initialization (unless the user wants to change their URL).
        // use the server url from the app config
        WELBELIX.SetServerURL(AppConfig.GetGServeServerURL());

        /// Recommended poll period default, sets the time in-between getNewMessages calls. 
        /// The value is specified in milliseconds. Message polling provides a powerful method of receiving cross-user interactions, 
        /// such as direct and broadcast messages. We can't recommend a value for the message poll period, since it really depends 
        /// entirely on how time-critical your cross-user interactions will be, but we do suggest no less than 30 seconds between poll frequency.
        WELBELIX.SetMessagePollPeriod(30000);

        /// Value is specified in milliseconds
        WELBELIX.SetCacheRefreshThreshold(200000);

        /// Sets default MonoBehaviour object to be used to forward all WELBELIX 
        /// notifications. 
        /// This must be called only once at app initialization.
        WELBELIX.SetDefaultNotificationReceiver(this.gameObject.name);

        /// Register LocalUser callbacks
		WELBELIX.LocalUser.RegisterDelegateObject(this);
		
		((WELBELIXUser)WELBELIX.LocalUser).RegisterDelegateForNotification(delegate(WELBELIXUser srcUser, WELBELIXServerObject.ErrorCode resultStatus)
		{
			// Only tampering reported for the local user counts; it sends the game to the profile
			// error scene.
			if(srcUser.IsLocalUser())
			{
                if (AlertsEnabled)
                {
				    WELBELIXPlatform.ShowGenericAlertPopup("User " + srcUser.GetNickName() + " Tampering Detected");
                }
				Application.LoadLevel("ProfileLoadError_Scene");
			}
		}, "ReceiveNotifyTamperingDetected");
		
		((WELBELIXUser)WELBELIX.LocalUser).InitializeAttributesFromStorage();

        // Push registration is part of every Init, so it runs again on each reboot.
        CPushNotification.Register(AppConfig.GetPushNotificationKey(), AppConfig.GetPushNotificationSecret());

        // Resets anonymous tracking and leaves any conflict state from before a reboot.
        triedAnonymous = false;
        hasAnonymousFailed = false;
        ignoreAnonymous = false;
        isLoginSkipped = false;
        SetState(GServeState.Normal);
    }

    /// <summary>
    /// Destroys each sub-object and nulls it, so the null-guarded getters return their defaults
    /// afterwards. A second call does nothing because each field is checked first.
    /// </summary>
    private void Free()
    {
        if (gserveAnonymous != null)
        {
            gserveAnonymous.Destroy();
            gserveAnonymous = null;
        }

        if (gserveGameCenter != null)
        {
            gserveGameCenter.Destroy();
            gserveGameCenter = null;
        }

        if (gserveFacebook != null)
        {
            gserveFacebook.Destroy();
            gserveFacebook = null;
        }
    }

    void OnDestroy()
    {
        Free();
    }

    #region State Management

    // persistent state that affects gserve logic
    private GServeState state;
    /// <summary>
    /// Reset to false in Init; not read elsewhere in this class.
    /// </summary>
    private bool triedAnonymous = false;
    /// <summary>
    /// Set when a login routed to gserveAnonymous fails; from then on IsLoggedIn reports true, so a
    /// server failure does not block play.
    /// </summary>
    private bool hasAnonymousFailed = false;
    /// <summary>
    /// When true, Update clears a queued anonymous request without starting it, and IsLoggedIn
    /// reports true.
    /// </summary>
    private bool ignoreAnonymous = false;
    private bool hasUserChanged = false;
    private bool isLoginSkipped = false;
    /// <summary>
    /// Cleared on every login result and at the start of each avatar conflict. Filled by the logout
    /// and session-conflict handlers, then merged into pendingLoginFlags by Init.
    /// </summary>
    private int additionalLoginFlags; // flags that should be processed after gserve is (re)initialized.

    private bool suppressGameCenterAutoLogin = false; // keeps game center from logging in again after a logout

    /// <summary>
    /// Posts "old -&gt; new" to the debug status before storing, so every transition is logged.
    /// </summary>
    private void SetState(GServeState nextState)
    {
        GameApp.Instance.PostDebugStatus("GServeManager.SetState(), " + state.ToString() + " -> " + nextState.ToString());

        state = nextState;
    }

    #endregion

    #region Events

    /// <summary>
    /// Listeners are invoked only after a null check, so each event is optional.
    /// </summary>
    public event System.Action friendsLoadedNotification;
    public event System.Action userInfoChangedNotification;
    public event System.Action isLoggingInChangedNotification;
    public event System.Action avatarConflictNotification;
    public event System.Action sessionConflictNotification;
    public event System.Action gameCenterCanceledNotification;
    public event System.Action versionInvalidNotification;

    #endregion

    #region Unity

    /// <summary>
    /// Keeps this object alive across the Application.LoadLevel calls made by the conflict and
    /// error handlers.
    /// </summary>
    void Awake()
    {
        GameObject.DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// WELBELIX.Update runs every frame before queue processing. Requests are taken in the order
    /// Facebook, GameCenter, anonymous, one per frame. Example: flags 7 starts the Facebook login
    /// and leaves 3. Nothing more starts until isLoggingIn is cleared again.
    /// </summary>
    void Update()
    {
        WELBELIX.Update(Time.deltaTime);

        if (!isLoggingIn && state == GServeState.Normal)
        {
            if ((pendingLoginFlags & pendingLoginFlagFacebook) != 0)
            {
                pendingLoginFlags &= ~pendingLoginFlagFacebook;
                SetIsLoggingIn(true);
                gserveFacebook.Login(false);
            }
            else if ((pendingLoginFlags & pendingLoginFlagGameCenter) != 0)
            {
                pendingLoginFlags &= ~pendingLoginFlagGameCenter;
                SetIsLoggingIn(true);
                gserveGameCenter.Login(false);
            }
            else if ((pendingLoginFlags & pendingLoginFlagAnonymous) != 0)
            {
                // The anonymous bit is cleared even when ignored, so the request is dropped rather
                // than retried.
                pendingLoginFlags &= ~pendingLoginFlagAnonymous;
                if (!ignoreAnonymous)
                {
                    SetIsLoggingIn(true);
                    gserveAnonymous.Login(false);
                }
                else
                {
                    GameApp.Instance.PostDebugStatus("GServe ignoring anonymous login");
                }
            }
            else if (gserveGameCenter.isWaitingForGServe())
            {
                pendingLoginFlags |= pendingLoginFlagGameCenter;
            }
        }
    }

    #endregion
    #region Public Methods
    /// <summary>
    /// Checks run in order. Any conflict state gives false. Authentication gives true. Ignored or
    /// failed anonymous login, or no network, gives true. Example: not authenticated and offline in
    /// state Normal gives true.
    /// </summary>
    public bool IsLoggedIn()
    {
        //if we are in conflict states, do not allow the user to play
        if (state != GServeState.Normal)
        {
            return false;
        }
        //if we are not in a conflict state we don't want to prevent the user from playing whenever they are logged in
        if (WELBELIX.LocalUser.IsAuthenticated())
        {
            return true;
        }
        //server failure should not prevent the game from being played
        if (ignoreAnonymous || hasAnonymousFailed || !NativeUtils.IsNetworkAvailable())
        {
            return true;
        }

        // Otherwise the user counts as logged in only when no request is queued and none is
        // running.
        return pendingLoginFlags == 0 && !isLoggingIn;
    }

    /// <summary>
    /// Clears the running flag before CheckLoginState, so Update can start the next queued request.
    /// Listeners are told even when the login did not authenticate.
    /// </summary>
    public void LoginCompleted()
    {
        SetIsLoggingIn(false);

        CheckLoginState();

        if (IsLoggedIn())
        {
            GameApp.Instance.PostDebugStatus("GServe logged in");
        }
        else
        {
            GameApp.Instance.PostDebugStatus("GServe not logged in");
        }

        if (userInfoChangedNotification != null)
        {
            userInfoChangedNotification();
        }
        // The profile picture is requested with the local user's id for the Facebook network, and
        // only while gserveFacebook reports logged in.
        if (gserveFacebook != null && gserveFacebook.IsLoggedIn())
        {
            string uid = WELBELIX.LocalUser.GetIDForSocialNetwork(gserveFacebook.GetNetworkId());

            gserveFacebook.GetProfilePic(uid);
        }
    }

    public void HandleApplicationPause(bool pause)
    {
        if (pause)
        {
            WELBELIX.Pause();
        }
        else
        {
            WELBELIX.Resume();

            // On resume, the friend list is reloaded only when the local user is authenticated on
            // the Facebook network id.
            if (WELBELIX.LocalUser.IsAuthenticated(gserveFacebook.GetNetworkId()))
            {
                gserveFacebook.ReloadFriends();
            }
        }
    }

    public void HandleApplicationQuit()
    {
        WELBELIX.Destroy();
    }

    /// <summary>
    /// The order matters: sub-objects are freed before WELBELIX is torn down, and Init(true) then
    /// rebuilds everything. With isReboot set, anonymous login is not queued by default.
    /// </summary>
    public void HandleReboot()
    {
        Free();
        WELBELIX.Destroy();
        Init(true);
    }

    /// <summary>
    /// Passes a raw notification string to WELBELIXServerObject.ForwardNotification unchanged.
    /// </summary>
    private void HandleGeneralGserveMessage(string msg)
    {
        WELBELIXServerObject.ForwardNotification(msg);
    }

    /// <summary>
    /// A missing sub-object counts as allowing ads; all present sub-objects must allow them.
    /// </summary>
    public bool OkToShowAds()
    {
        bool anon = gserveAnonymous == null || gserveAnonymous.OkToShowAds();
        bool gameCenter = gserveGameCenter == null || gserveGameCenter.OkToShowAds();
        bool facebook = gserveFacebook == null || gserveFacebook.OkToShowAds();

        return anon && gameCenter && facebook;
    }
    #endregion

    #region Helpers

    public bool IsAuthenticated()
    {
        return WELBELIX.LocalUser.IsAuthenticated();
    }

    /// <summary>
    /// Once the local user is authenticated, a queued anonymous request is dropped so it cannot
    /// replace the account.
    /// </summary>
    public void CheckLoginState()
    {
        GameApp.Instance.PostDebugStatus("GServeManager check login state");
        if (WELBELIX.LocalUser.IsAuthenticated())
        {
            // logged in account, remove anon login if we have it
            pendingLoginFlags &= ~pendingLoginFlagAnonymous;
        }
    }

    /// <summary>
    /// True if either gserveGameCenter or gserveFacebook is associated; gserveAnonymous is not
    /// considered.
    /// </summary>
    public bool IsLocalUserAssociatedWithSocialNetwork()
    {
        if (gserveGameCenter != null && gserveGameCenter.IsAssociatedWithLocalUser())
        {
            return true;
        }

        if (gserveFacebook != null && gserveFacebook.IsAssociatedWithLocalUser())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only queues the request; Update starts it once no login runs and state is Normal.
    /// </summary>
    public void LoginGameCenter()
    {
        pendingLoginFlags |= pendingLoginFlagGameCenter;
    }

    /// <summary>
    /// Acts only while a conflict remote user is recorded. If the conflict came from another
    /// network, that remote user becomes the default user; otherwise the pending login on the
    /// conflict network is cancelled. No logout call is made here.
    /// </summary>
    public void LogoutGameCenter()
    {
        if (conflictRemoteUser != null && gserveGameCenter != null)
        {
            if (!gserveGameCenter.HasNetworkId(ConflictSocialNetworkType))
            {
                conflictRemoteUser.SetAsDefaultUser();
            }
            else
            {
                WELBELIX.LocalUser.CancelLogin(conflictRemoteUser, ConflictSocialNetworkType);
            }
        }
    }

    public void LoginFacebook()
    {
        GameApp.Instance.PostDebugStatus("GServe LoginFacebook");
        pendingLoginFlags |= pendingLoginFlagFacebook;
    }

    /// <summary>
    /// Handles a recorded conflict the same way as LogoutGameCenter, then logs out only when no
    /// login is in progress.
    /// </summary>
    public void LogoutFacebook()
    {
        GameApp.Instance.PostDebugStatus("GServe LogoutFacebook");
        if (conflictRemoteUser != null && gserveFacebook != null)
        {
            if (!gserveFacebook.HasNetworkId(ConflictSocialNetworkType))
            {
                conflictRemoteUser.SetAsDefaultUser();
            }
            else
            {
                WELBELIX.LocalUser.CancelLogin(conflictRemoteUser, ConflictSocialNetworkType);
            }
        }

        if (gserveFacebook != null && !isLoggingIn)
        {
            gserveFacebook.Logout();
        }
    }

    /// <summary>
    /// Opens the debug window only for a valid, authenticated local user; otherwise returns
    /// WELBELIX_NOT_LOGGED_IN.
    /// </summary>
    public WELBELIXServerObject.ErrorCode DebugLogin()
    {
        if (WELBELIX.LocalUser.IsValid() && WELBELIX.LocalUser.IsAuthenticated())
        {
            WELBELIX.LocalUser.ShowDebugLoginWindow();
            return WELBELIXServerObject.ErrorCode.SUCCESS;
        }

        return WELBELIXServerObject.ErrorCode.WELBELIX_NOT_LOGGED_IN;
    }

    public void LoginAnonymous()
    {
        GameApp.Instance.PostDebugStatus("GServe LoginAnonymous");
        pendingLoginFlags |= pendingLoginFlagAnonymous;
    }

    public bool IsLoggedInWithGameCenter()
    {
        if (gserveGameCenter != null)
        {
            return gserveGameCenter.IsLoggedIn();
        }

        return false;
    }

    public bool IsLoggedInWithFacebook()
    {
        if (gserveFacebook != null)
        {
            return gserveFacebook.IsLoggedIn();
        }

        return false;
    }

    /// <summary>
    /// Returns an empty string, not null, when the sub-object is missing; the other alias getters
    /// do the same.
    /// </summary>
    public string GetGameCenterAlias()
    {
        string alias = string.Empty;

        if (gserveGameCenter != null)
        {
            alias = gserveGameCenter.GetAlias();
        }

        return alias;
    }

    public string GetGameCenterAliasForConflict()
    {
        string alias = string.Empty;

        if (gserveGameCenter != null)
        {
            alias = gserveGameCenter.GetAliasForConflict();
        }

        return alias;
    }

    public string GetFacebookAlias()
    {
        string alias = string.Empty;

        if (gserveFacebook != null)
        {
            alias = gserveFacebook.GetAlias();
        }

        return alias;
    }

    public string GetFacebookAliasForConflict()
    {
        string alias = string.Empty;

        if (gserveFacebook != null)
        {
            alias = gserveFacebook.GetAliasForConflict();
        }

        return alias;
    }

    /// <summary>
    /// Returns the local user's friend list directly, without going through a sub-object.
    /// </summary>
    public WELBELIXRemoteUserList GetFriendList()
    {
        return WELBELIX.LocalUser.GetFriendList();
    }
    #endregion
    #region Login

    /// <summary>
    /// Every result discards requests carried over from before a reboot. The result is routed to
    /// the first sub-object that owns snType, with anonymous checked first. The code is then
    /// switched on separately, so WELBELIX_ANONYMOUS_LOGIN counts as success but does not set up
    /// the message queue.
    /// </summary>
    public void ReceiveNotifyUserLogin(WELBELIXLocalUser user, WELBELIXServerObject.ErrorCode socialNetworkResultCode, int snType)
    {
        additionalLoginFlags = 0;


        // A plain anonymous login reports WELBELIX_ANONYMOUS_LOGIN instead of OK and still counts as
        // success.
        bool success = socialNetworkResultCode == WELBELIXServerObject.ErrorCode.SUCCESS || socialNetworkResultCode == WELBELIXServerObject.ErrorCode.WELBELIX_ANONYMOUS_LOGIN;

        if (success)
        {
            GameApp.Instance.PostDebugStatus("GServe user logged in successfully " + socialNetworkResultCode.ToString());
        }
        else
        {
            GameApp.Instance.PostDebugStatus("GServe user logged in failed " + socialNetworkResultCode.ToString());
        }

        if (gserveAnonymous != null && gserveAnonymous.HasNetworkId(snType))
        {
            gserveAnonymous.ReceiveNotifyUserLogin(success);

            if (!success)
            {
                hasAnonymousFailed = true;
            }
        }
        else if (gserveGameCenter != null && gserveGameCenter.HasNetworkId(snType))
        {
            gserveGameCenter.ReceiveNotifyUserLogin(success);
        }
        else if (gserveFacebook != null && gserveFacebook.HasNetworkId(snType))
        {
            gserveFacebook.ReceiveNotifyUserLogin(success);
        }

        // Handle result codes from the server
        switch (socialNetworkResultCode)
        {
            // First falls back to the local user's stored queue, then creates one for the current
            // avatar. A cached queue whose recipient is another avatar is reloaded from the local
            // user and reset to the current avatar ID.
            case WELBELIXServerObject.ErrorCode.SUCCESS:
                if(messageQueue == null)
                    messageQueue = WELBELIX.LocalUser.GetMessageQueue();
                if(messageQueue == null)
                {
                    messageQueue = WELBELIX.CreateMessageQueue("Game", GAME_APP_ID, "Avatar", WELBELIX.LocalUser.GetAvatarID());
                    WELBELIX.LocalUser.SetMessageQueue(messageQueue);
                }
                else if(messageQueue.GetRecipientId() != WELBELIX.LocalUser.GetAvatarID())
                {
                    // the cached queue belongs to another avatar
                    messageQueue = WELBELIX.LocalUser.GetMessageQueue();
                    if(messageQueue != null)
                    {
                        messageQueue.Reset("Game", GAME_APP_ID, "Avatar", WELBELIX.LocalUser.GetAvatarID());
                    }
                }
                break;
            case WELBELIXServerObject.ErrorCode.WELBELIX_INCORRECT_APP_VERSION:
                {
                    // Records that an update exists, then notifies versionInvalidNotification
                    // listeners.
                    isUpdateAvailable = true;
                    ShowUpgradeDialog(null);
                    if (versionInvalidNotification != null)
                    {
                        versionInvalidNotification();
                    }
                }
                break;
            case WELBELIXServerObject.ErrorCode.WELBELIX_APP_INVALID:
                ShouldIgnoreForcedUpdate = true;
                if (AlertsEnabled)
                {
                    WELBELIXPlatform.ShowGenericAlertPopup("Your game is not allowed to talk to the server");
                }
                break;
        }
    }

    /// <summary>
    /// Ignores the code and network type; it only forwards the event to friendsLoadedNotification
    /// listeners.
    /// </summary>
    public void ReceiveNotifyFriendListUpdated(WELBELIXLocalUser user, WELBELIXServerObject.ErrorCode socialNetworkResultCode, int snType)
    {
        GameApp.Instance.PostDebugStatus("Friend list updated...");

        if (friendsLoadedNotification != null)
        {
            friendsLoadedNotification();
        }
    }

    /// <summary>
    /// The new user becomes the default either way. With a profile loaded, the change is stored as
    /// a conflict and the UserChanged scene handles it through EndResolvingUserChange. Otherwise
    /// the remote user is accepted at once (useLocal false) and listeners are told.
    /// </summary>
    public void ReceiveNotifyUserChanged(WELBELIXLocalUser user, WELBELIXRemoteUser newUser, int snType)
    {
        if (AlertsEnabled)
        {
            string msg = "User changed to " + newUser.GetNickName() + "\ngServe ID = " + newUser.GetClientID() + ":" + newUser.GetAvatarID();
            WELBELIXPlatform.ShowGenericAlertPopup(msg);
        }

        newUser.SetAsDefaultUser();

        if (GameApp.Instance.ProfileManager.IsLoaded)
        {
            conflictLocalUser = user;
            conflictRemoteUser = newUser;
            conflictSnType = snType;

            SetState(GServeState.UserChanged);
            Application.LoadLevel("UserChanged_Scene");
        }
        else
        {
            user.ResolveConflict(newUser, false, snType);

            if (userInfoChangedNotification != null)
            {
                userInfoChangedNotification();
            }
        }
    }

    public void ReceiveNotifyLoggedOutOfNetwork(WELBELIXLocalUser user, WELBELIXServerObject.ErrorCode socialNetworkResultCode, int snType)
    {
        // Acts only while a conflict is recorded.
        if (conflictSnType != -1)
        {
            // If the logout came from the conflict network, the networks that are still logged in
            // are requested again. Otherwise the network that raised the conflict is requested.
            // The requests take effect through additionalLoginFlags in the Init run by the reboot
            // below.
            if (snType == conflictSnType)
            {
                if (gserveGameCenter != null && gserveGameCenter.IsLoggedIn())
                {
                    additionalLoginFlags |= pendingLoginFlagGameCenter;
                }
                if (gserveFacebook != null && gserveFacebook.IsLoggedIn())
                {
                    additionalLoginFlags |= pendingLoginFlagFacebook;
                }
            }
            else
            {
                if (gserveGameCenter != null && gserveGameCenter.HasNetworkId(conflictSnType))
                {
                    additionalLoginFlags |= pendingLoginFlagGameCenter;
                }
                if (gserveFacebook != null && gserveFacebook.HasNetworkId(conflictSnType))
                {
                    additionalLoginFlags |= pendingLoginFlagFacebook;
                }
            }


            if (HasAvatarConflict == true)
            {
                // We logged out of the previously active network, now resolve the conflict with the remote user
                WELBELIX.LocalUser.ResolveConflict(conflictRemoteUser, false, conflictSnType);
                EndResolvingAvatarConflict();
            }

            // Conflict data is cleared and state returns to Normal before the reboot, so Init
            // starts from a clean slate.
            conflictLocalUser = null;
            conflictRemoteUser = null;
            conflictSnType = -1;
            SetState(GServeState.Normal);
            GameApp.Instance.Reboot(true);
        }
    }

    public void ReceiveNotifyLoggedOutOfAllNetworks(WELBELIXLocalUser user)
    {
        if (AlertsEnabled)
        {
            WELBELIXPlatform.ShowGenericAlertPopup("User " + user.GetNickName() + " Logged out completely");
        }
    }

    /// <summary>
    /// If no profile is loaded and the local user is invalid, the server version is taken. If the
    /// local user is valid, the conflict is recorded, state becomes HasSessionConflict, all queued
    /// logins stop and listeners are told. If a profile is loaded, the session error scene is
    /// shown.
    /// </summary>
    public void ReceiveNotifySessionConflict(WELBELIXLocalUser user, WELBELIXRemoteUser serverVersionUser, int snType)
    {
        if (GameApp.Instance.ProfileManager.IsLoaded == false)
        {
            if (user.IsValid() == false)
            {
                user.ResolveConflict(serverVersionUser, false, snType);
            }
            else
            {
                conflictLocalUser = user;
                conflictRemoteUser = serverVersionUser;
                conflictSnType = snType;


                SetState(GServeState.HasSessionConflict);

                pendingLoginFlags = 0;

                SetIsLoggingIn(false);

                if (sessionConflictNotification != null)
                {
                    sessionConflictNotification();
                }
            }
        }
        else
        {
            Application.LoadLevel("SessionError_Scene");
        }
        // In every branch the queue is emptied and the network that raised the conflict is saved
        // for the next Init. Example: snType equal to the anonymous network id adds bit 1 to
        // additionalLoginFlags.
        pendingLoginFlags = 0;
        if (snType == gserveAnonymous.GetNetworkId())
        {
            additionalLoginFlags |= pendingLoginFlagAnonymous;
        }
        else if (snType == gserveFacebook.GetNetworkId())
        {
            additionalLoginFlags |= pendingLoginFlagFacebook;
        }
        else if (snType == gserveGameCenter.GetNetworkId())
        {
            additionalLoginFlags |= pendingLoginFlagGameCenter;
        }
    }

    /// <summary>
    /// Does not change state; it only loads the session error scene.
    /// </summary>
    public void ReceiveNotifySessionInvalid(WELBELIXLocalUser user)
    {
        if (AlertsEnabled)
        {
            WELBELIXPlatform.ShowGenericAlertPopup("User " + user.GetNickName() + " data modified from another device, need to restart");
        }
        Application.LoadLevel("SessionError_Scene");
    }

    /// <summary>
    /// If gserveAnonymous is logged in, it is logged out. If the local user is then
    /// unauthenticated, the alternate avatar is taken without prompting. Otherwise the conflict is
    /// recorded for the player to resolve.
    /// </summary>
    public void ReceiveNotifyAvatarConflict(WELBELIXLocalUser user, WELBELIXRemoteUser alternateAvatarUser, int snType)
    {
        additionalLoginFlags = 0;

        if(gserveAnonymous != null && gserveAnonymous.IsLoggedIn())
        {
            gserveAnonymous.Logout();
            if(!WELBELIX.LocalUser.IsAuthenticated())
            {
                WELBELIX.LocalUser.ResolveConflict(alternateAvatarUser, false, snType);
            }
        }
        else
        {
            conflictLocalUser = user;
            conflictRemoteUser = alternateAvatarUser;
            conflictSnType = snType;

            // Before a profile loads, only state changes; once a profile is loaded, the conflict
            // scene is shown instead.
            if (GameApp.Instance.ProfileManager.IsLoaded == false)
            {
                SetState(GServeState.HasAvatarConflict);
            }
            else
            {
                Application.LoadLevel("AvatarConflict_Scene");
            }

            // Drops the queued request for the network that just reported the conflict, or is
            // already authenticated, so Update does not log into it again.
            if (gserveFacebook != null)
            {
                int facebookType = gserveFacebook.GetNetworkId();

                if (WELBELIX.LocalUser.IsAuthenticated(facebookType) || snType == facebookType)
                {
                    // Just finished logging into facebook
                    pendingLoginFlags &= ~pendingLoginFlagFacebook;
                }
            }

            if (gserveGameCenter != null)
            {
                int gameCenterType = gserveGameCenter.GetNetworkId();

                if (WELBELIX.LocalUser.IsAuthenticated(gameCenterType) || snType == gameCenterType)
                {
                    // Just finished logging into game center
                    pendingLoginFlags &= ~pendingLoginFlagGameCenter;
                }
            }

            SetIsLoggingIn(false);

            if (avatarConflictNotification != null)
            {
                avatarConflictNotification();
            }
        }
    }

    #endregion

    #region Commands
    /// <summary>
    /// Moves on only from HasAvatarConflict; in any other state the call does nothing.
    /// </summary>
    public void BeginResolvingAvatarConflict()
    {
        if (state == GServeState.HasAvatarConflict)
        {
            SetState(GServeState.ResolvingAvatarConflict);
        }
    }

    /// <summary>
    /// Clears conflict data only in ResolvingAvatarConflict and leaves state unchanged.
    /// </summary>
    public void EndResolvingAvatarConflict()
    {
        if (state == GServeState.ResolvingAvatarConflict)
        {
            conflictLocalUser = null;
            conflictRemoteUser = null;
            conflictSnType = -1;
        }
    }
        #region New conflict stuff
    /// <summary>
    /// Accepts the remote user (useLocal false) and clears the data; state stays UserChanged.
    /// </summary>
    public void EndResolvingUserChange()
    {
        if (state == GServeState.UserChanged)
        {
            conflictLocalUser.ResolveConflict(conflictRemoteUser, false, conflictSnType);
            conflictLocalUser = null;
            conflictRemoteUser = null;
            conflictSnType = -1;
        }
    }
        #endregion
    public void BeginResolvingSessionConflict()
    {
        if (state == GServeState.HasSessionConflict)
        {
            SetState(GServeState.ResolvingSessionConflict);
        }
    }

    /// <summary>
    /// useLocal chooses which side ResolveConflict keeps. State returns to Normal even if one
    /// conflict user is null, in which case nothing is resolved.
    /// </summary>
    public void EndResolvingSessionConflict(bool useLocal)
    {
        if (state == GServeState.ResolvingSessionConflict)
        {
            if (conflictLocalUser != null && conflictRemoteUser != null)
            {
                conflictLocalUser.ResolveConflict(conflictRemoteUser, useLocal, conflictSnType);
            }


            conflictLocalUser = null;
            conflictRemoteUser = null;
            conflictSnType = -1;
            SetState(GServeState.Normal);
        }
    }
    #endregion
    #region Upgrade

    /// <summary>
    /// The popup id is ignored; it only opens the configured store URL.
    /// </summary>
    public void UpgradePressed(object id)
    {
        Application.OpenURL(AppConfig.GetAppStoreUrl());
    }

    public void SkipUpgradePressed(object id)
    {
        ShouldIgnoreForcedUpdate = true;
    }

    /// <summary>
    /// With a null popupManager nothing happens. The store name comes from the build flavor and is
    /// put into the localized text. Both casings of the store text are replaced because Replace is
    /// case-sensitive; the upper-case Google text is kept on Google builds.
    /// </summary>
    public void ShowUpgradeDialog(PopupsQueueManager popupManager)
    {
        if (popupManager != null)
        {
            ShouldIgnoreForcedUpdate = true;

            string message = Localization.instance.Get("ForcedUpdate_Message");
            string storeName = null;
            if (AJavaTools.Properties.IsBuildGoogle())
                storeName = "Google Play Store";
            else if (AJavaTools.Properties.IsBuildAmazon())
                storeName = "Amazon Appstore";
            else
                storeName = "T-Store";
            message = message.Replace("App Store", storeName);
            message = message.Replace("APP STORE", storeName);
            if (AJavaTools.Properties.IsBuildGoogle() == false)
                message = message.Replace("GOOGLE PLAY", storeName);
            popupManager.ShowYesNoPopup(message, new YesNoPopup.OnYesPressed(UpgradePressed), new YesNoPopup.OnNoPressed(SkipUpgradePressed));
        }
    }

    #endregion

    /// <summary>
    /// Forwards to gameCenterCanceledNotification listeners only.
    /// </summary>
    public void OnGameCenterCanceled()
    {
        if (gameCenterCanceledNotification != null)
        {
            gameCenterCanceledNotification();
        }
    }

	/// <summary>
	/// Fires the event on every call, even when the value does not change.
	/// </summary>
	private void SetIsLoggingIn(bool isLoggingIn)
	{
		this.isLoggingIn = isLoggingIn;

		if (isLoggingInChangedNotification != null)
		{
			isLoggingInChangedNotification();
		}
	}

	/// <summary>
	/// Returns null when gserveGameCenter is missing; GetFacebookProfilePic does the same for
	/// gserveFacebook.
	/// </summary>
	public Texture2D GetGameCenterProfilePic(string uid)
	{
		if(gserveGameCenter != null)
		{
			return gserveGameCenter.GetProfilePic(uid);
		}
		return null;
	}
	public Texture2D GetFacebookProfilePic(string uid)
	{
		if(gserveFacebook != null)
		{
			return gserveFacebook.GetProfilePic(uid);
		}
		return null;
	}
	
	/// <summary>
	/// Returns false when gserveGameCenter is missing; otherwise returns the sub-object's own
	/// result.
	/// </summary>
	public bool ReloadGameCenterFriends()
	{
		if(gserveGameCenter != null)
		{
			return gserveGameCenter.ReloadFriends();
		}
        return false;
	}

    /// <summary>
    /// The optional email is passed to gserveGameCenter unchanged, null included.
    /// </summary>
    public void InviteGameSpyUser(string email = null)
    {
        if (gserveGameCenter != null)
        {
            gserveGameCenter.InviteUser(email);
        }
    }
}
