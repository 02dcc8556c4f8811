/*
 * Wraps the Facebook social interface, set up with the app key and secret, in a login state
 * machine that also refreshes the friend list after each login. Login moves LoggedOut to
 * LoggingIn. A successful LocalUser login enters LoggedIn, which moves straight on to
 * RetrievingFriends, reports LoginCompleted to the manager and starts a server friend-list load.
 * The manager's friendsLoadedNotification, subscribed when RetrievingFriends is entered, calls
 * OnFriendsLoaded to return to LoggedIn, where the handler is removed again. GetProfilePic
 * remembers ids whose pictures it rejected, so they are not fetched again.
 */
using UnityEngine;
using com.zenmetor.plugins.aserversocial;    // for WELBELIX interface

public class GServeFacebook : GServeSocialNetwork
{
    private readonly GServeManager gserveManager;
    private readonly WELBELIXSocialInterface socialInterface;
    private readonly int networkId;
    private GServeFacebookState state;

    /// <summary>
    /// Ids whose fetched picture GetProfilePic rejected; later lookups for them return null without
    /// asking the interface. Entries are only ever added.
    /// </summary>
    private System.Collections.Generic.List<string> usersWithEmptyPic; 
    
    public GServeFacebook( GServeManager gserveManager )
    {
        this.gserveManager = gserveManager;
        this.socialInterface = WELBELIXPlatform.createSocialInterface( "FACEBOOK" );
        if ( this.socialInterface != null )
        {
            this.socialInterface.SetAppID( AppConfig.GetFacebookKey(), AppConfig.GetFacebookSecret() );
        }
        this.networkId = WELBELIXPlatform.addSocialInterface( this.socialInterface );
        this.state = GServeFacebookState.LoggedOut;  
        usersWithEmptyPic = new System.Collections.Generic.List<string>();      
    }

    public int GetNetworkId()
    {
        return this.networkId;
    }

    public void Destroy()
    {
    }

    public bool IsLoggedIn()
    {
        // Reads authentication from LocalUser, not from the state field.
        return WELBELIX.LocalUser.IsAuthenticated( this.networkId );
    }

    public bool HasNetworkId( int snType )
    {
        return this.networkId == snType;
    }

    public bool IsAssociatedWithLocalUser()
    {
        string userId = WELBELIX.LocalUser.GetIDForSocialNetwork( this.networkId );
        return userId != null && userId.Length > 0;
    }

    public string GetAlias()
    {
        if ( WELBELIX.LocalUser.IsAuthenticated( GetNetworkId() ) )
        {
            return this.socialInterface.GetPlayerAlias();
        }
        return string.Empty;
    }

    public string GetAliasForConflict()
    {
        // Unlike GetAlias, returns the interface alias even when not authenticated, as long as the
        // interface exists.
        if ( this.socialInterface != null )
        {
            return this.socialInterface.GetPlayerAlias();
        }
        return string.Empty;
    }

    public void Login( bool ignoreState )
    {
        GameApp.Instance.PostDebugStatus( "Logging in Facebook..." );

        if ( ignoreState )
        {
            GameApp.Instance.PostDebugStatus( "GServeFacebook login ignoring state" );
            // Setting the field directly restarts the login without running SetState's LoggedOut
            // actions.
            this.state = GServeFacebookState.LoggedOut;
        }

        if ( this.state == GServeFacebookState.LoggedOut )
        {
            SetState( GServeFacebookState.LoggingIn );
        }
        else
        {
            // Already logging in or logged in, so only completion is reported.
            this.gserveManager.LoginCompleted();
        }
    }

    public void Logout()
    {
        GameApp.Instance.PostDebugStatus( "Logging out Facebook" );
        // Always runs the LoggedOut branch, which logs LocalUser out and sends LoginCompleted,
        // whatever the current state.
        SetState( GServeFacebookState.LoggedOut );
    }

    public void ReceiveNotifyUserLogin( bool success )
    {
        if ( success )
        {
            this.SetState( GServeFacebookState.LoggedIn );
        }
        else
        {
            this.SetState( GServeFacebookState.LoggedOut );
        }
    }

    private void SetState( GServeFacebookState nextState )
    {
        GameApp.Instance.PostDebugStatus( "GServeFacebook.SetState(), " + this.state.ToString() + " -> " + nextState.ToString() );
        GServeFacebookState previousState = this.state;
        // Assigned before the switch so that nested SetState calls see this state as previous.
        this.state = nextState;

        switch ( this.state )
        {
            case GServeFacebookState.LoggedOut:
                {
                    WELBELIX.LocalUser.Logout( this.networkId );
                    this.gserveManager.LoginCompleted();
                    break;
                }
            case GServeFacebookState.LoggingIn:
                {
                    if ( NativeUtils.IsNetworkAvailable() )
                    {
                        // SUCCESS goes to LoggedIn, Pending stays in LoggingIn until
                        // ReceiveNotifyUserLogin, and anything else goes to LoggedOut.
                        WELBELIXServerObject.ErrorCode loginResult = WELBELIX.LocalUser.Login( networkId );
                        if ( loginResult == WELBELIXServerObject.ErrorCode.SUCCESS )
                        {
                            SetState( GServeFacebookState.LoggedIn );
                        }
                        else if ( loginResult != WELBELIXServerObject.ErrorCode.Pending )
                        {
                            SetState( GServeFacebookState.LoggedOut );
                        }
                    }
                    else
                    {
                        SetState( GServeFacebookState.LoggedOut );
                    }
                    break;
                }
            case GServeFacebookState.RetrievingFriends:
                {
                    // A load starts only on a move from LoggedIn. LoginCompleted is sent before
                    // the friends are requested, so the manager sees the login as finished while
                    // friends are still loading. The handler added here is removed when LoggedIn
                    // is re-entered from this state.
                    if ( previousState == GServeFacebookState.LoggedIn )
                    {
                        this.gserveManager.friendsLoadedNotification += new System.Action( this.OnFriendsLoaded );
                        this.gserveManager.LoginCompleted();
                        WELBELIX.LocalUser.LoadFriendListFromServer( networkId );
                    }
                    break;
                }
            case GServeFacebookState.LoggedIn:
                {
                    // Arriving from any other state, as after a fresh login, goes on to
                    // RetrievingFriends. Arriving back from RetrievingFriends ends the cycle.
                    // Removing a new delegate works because delegates with the same target and
                    // method compare equal.
                    if ( previousState != GServeFacebookState.RetrievingFriends )
                    {
                        SetState( GServeFacebookState.RetrievingFriends );
                    }
                    else
                    {
                        this.gserveManager.friendsLoadedNotification -= new System.Action( this.OnFriendsLoaded );
                    }
                    break;
                }
        }
    }

    public bool ReloadFriends()
    {
        // Starts another friend load only from LoggedIn and returns whether it did.
        if ( this.state == GServeFacebookState.LoggedIn )
        {
            SetState( GServeFacebookState.RetrievingFriends );
            return true;
        }
        return false;
    }

    public void OnFriendsLoaded()
    {
        // Notifications are ignored unless a friend load is in progress.
        if ( this.state == GServeFacebookState.RetrievingFriends )
        {
            SetState( GServeFacebookState.LoggedIn );
        }
    }

    public bool Relogin()
    {
        // Only while LoggingIn. Re-entering LoggingIn repeats the network check and the LocalUser
        // login, for example after a Pending result.
        if ( this.state == GServeFacebookState.LoggingIn )
        {
            SetState( GServeFacebookState.LoggingIn );
            return true;
        }
        return false;
    }

    public bool OkToShowAds()
    {
        return true;
    }

    public Texture2D GetProfilePic(string uid)
    {
        Texture2D pic = null;
        // An empty uid, a remembered uid or a picture that is not yet available all give null. A
        // missing picture triggers a request at "normal" size, so a later call can find it.
        if (this.socialInterface != null && uid.Length > 0)
        {
            if (usersWithEmptyPic.IndexOf(uid) != -1)
                return null;
             
            int lowestMs = 0;       
            pic = this.socialInterface.GetFriendPicWithID(uid, out lowestMs);
            
            if(pic != null)
            {
             	// A fetched picture with lowestMs under 3000 is discarded and its id remembered.
             	// For example, lowestMs 1200 gives null now and on every later call, while 4000
             	// returns the picture.
             	if(lowestMs < 3000) 
                {
                    usersWithEmptyPic.Add(uid);             
                    pic = null;                 
                }
            }
            else
            {
              	this.socialInterface.RequestFriendPicWithID(uid, "normal");            	
            }
        }
        return pic;
    }
}
