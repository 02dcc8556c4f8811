/*
 * Registers an anonymous social network, whose identity is the player's email or, when that is
 * empty, the install ID plus the device name, and drives its login through a small state machine.
 * Login moves LoggedOut to LoggingIn, which asks LocalUser to log in. An immediate success or
 * failure settles the state, while a Pending result waits for ReceiveNotifyUserLogin. Every
 * settled state reports back to the shared manager through LoginCompleted, which is how the
 * manager learns that the attempt has finished.
 */
using UnityEngine;

public class GServeAnonymous : GServeSocialNetwork
{
    private readonly GServeManager gserveManager;
    private readonly WELBELIXSocialInterface socialInterface;
    private readonly int networkId;
    /// <summary>
    /// Own login state; IsLoggedIn reads only this field, never LocalUser.
    /// </summary>
    private GServeAnonymousState state;

    public GServeAnonymous( GServeManager gserveManager )
    {
        this.gserveManager = gserveManager;

        this.socialInterface = WELBELIXPlatform.createSocialInterface( "ZENMETOR_ANONYMOUS", true );

        if ( this.socialInterface != null )
        {
            string userId = Gamespy_Authenticate.PlayerEmail;
            // An empty email falls back to the install ID for the interface id.
            if ( userId.Length == 0 )
            {
                userId = WELBELIX.GetInstallID();
            }
            this.socialInterface.setId( userId );
            this.socialInterface.setAlias( SystemInfo.deviceName );
        }

        this.networkId = WELBELIXPlatform.addSocialInterface( this.socialInterface );
        this.state = GServeAnonymousState.LoggedOut;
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
        return this.state == GServeAnonymousState.LoggedIn;
    }

    public bool HasNetworkId( int snType )
    {
        return this.networkId == snType;
    }

    public bool IsAssociatedWithLocalUser()
    {
        // True only when LocalUser holds a non-null, non-empty id for this network.
        string userId = WELBELIX.LocalUser.GetIDForSocialNetwork( this.networkId );
        return userId != null && userId.Length > 0;
    }

    public string GetAlias()
    {
        return string.Empty;
    }

    public string GetAliasForConflict()
    {
        return string.Empty;
    }

    public void Login( bool ignoreState )
    {
        GameApp.Instance.PostDebugStatus( "Logging in Anonymous..." );

        // Writing the field directly skips SetState, so a forced login restarts from LoggedOut
        // without running the LoggedOut actions or sending an extra LoginCompleted.
        if ( ignoreState )
        {
            GameApp.Instance.PostDebugStatus( "GServeAnonymous login ignoring state" );
            this.state = GServeAnonymousState.LoggedOut;
        }

        if ( this.state == GServeAnonymousState.LoggedOut )
        {
            SetState( GServeAnonymousState.LoggingIn );
        }
        else
        {
            // Already logging in or logged in, so the manager is just told the attempt is done.
            this.gserveManager.LoginCompleted();
        }
    }

    public void Logout()
    {
        GameApp.Instance.PostDebugStatus( "Logging out Anonymous" );

        // Nothing happens unless logged in, so no LoginCompleted is sent in that case. The
        // LoggedOut branch of SetState does not log LocalUser out, which is why the call is made
        // here.
        if ( this.state == GServeAnonymousState.LoggedIn )
        {
            WELBELIX.LocalUser.Logout( this.networkId );
            SetState( GServeAnonymousState.LoggedOut );
        }
    }

    /// <summary>
    /// Settles a login that LocalUser answered with Pending.
    /// </summary>
    public void ReceiveNotifyUserLogin( bool success )
    {
        if ( success )
        {
            this.SetState( GServeAnonymousState.LoggedIn );
        }
        else
        {
            this.SetState( GServeAnonymousState.LoggedOut );
        }
    }

    private void SetState( GServeAnonymousState nextState )
    {
        GameApp.Instance.PostDebugStatus( "GServeAnonymous.SetState(), " + this.state.ToString() + " -> " + nextState.ToString() );
        GServeAnonymousState previousState = this.state;
        // The field is assigned before the switch, so nested SetState calls below read this state
        // as their previous one.
        this.state = nextState;

        switch ( this.state )
        {
            case GServeAnonymousState.LoggedOut:
                {
                    gserveManager.LoginCompleted();
                    break;
                }
            case GServeAnonymousState.LoggingIn:
                {
                    // Without network the attempt fails at once and settles in LoggedOut.
                    if ( NativeUtils.IsNetworkAvailable() )
                    {
                        WELBELIXServerObject.ErrorCode loginResult = WELBELIX.LocalUser.Login( networkId );
                        // SUCCESS settles to LoggedIn; Pending leaves the state at LoggingIn until
                        // ReceiveNotifyUserLogin; any other code settles to LoggedOut.
                        if ( loginResult == WELBELIXServerObject.ErrorCode.SUCCESS )
                        {
                            SetState( GServeAnonymousState.LoggedIn );
                        }
                        else if ( loginResult != WELBELIXServerObject.ErrorCode.Pending )
                        {
                            SetState( GServeAnonymousState.LoggedOut );
                        }
                    }
                    else
                    {
                        SetState( GServeAnonymousState.LoggedOut );
                    }
                    break;
                }
            case GServeAnonymousState.LoggedIn:
                {
                    gserveManager.LoginCompleted();
                    break;
                }
        }
    }

    public bool Relogin()
    {
        return false;
    }

    public bool OkToShowAds()
    {
        return true;
    }
}
