/*
 * Panel that shows another player's status and offers to invite them. Awake subscribes to the
 * status-request and force-hide events, each only if it has no handler yet. On a status event,
 * ShowStatus sets the invite button from IsMultiplayable, turns the state into localized text and
 * slides in. If that text is null or empty, nothing is shown. Update runs the timing: time counts
 * while the panel is active, it hides shortly before m_fShotStayTime or when a loading screen
 * opens. A forced hide sets a flag, snaps to the hide anchor once m_fMovingTime has passed, then
 * clears its flags when the panel sits at that anchor. The invite button starts the magnet co-op
 * flow directly through the ShellManager, or records a pending jump and returns to the main menu.
 */
using UnityEngine;
using System;
public class NotificationStatus : NotificationMultiBase 
{
    private bool m_bIsActive;
    private float m_fCurrentPassTime;
    private UILabel m_UILabel;
    private bool m_bForcedHide = false;
    private bool m_bDuringHide = false;
    //use for go to multigame because is isn't possible not in multimenu exec SendInveitationSerivce
	public static bool gm_bIsJumpToMultiGame = false;
	
	// Method call variable
	public HUDController m_HudController = null;
	
	private int i;
	
    void Awake()
    {
        Debug.Log("++++++++++++++++++++++++++++++++++NotificationStatus is created!!");
        notifManager = MultiPlayerNotification.Instance;

        // The empty checks keep one handler per event even when several instances wake.
        if (notifManager.IsStatusNote_Request_EventEmpty())
        {
            notifManager.StatusNote_Request_Event += new MultiPlayerNotification.EventHandler(OnShowNotificationSendEvent);
        }

        if( notifManager.IsNote_Force_Hide_EventEmpty() )
        {
            MultiPlayerNotification.Instance.Note_Force_Hide_Event += new MultiPlayerNotification.EventHandler(OnHideNotificationSendEvent);
        }

        GameObject go = transform.FindChild("Text_Send").gameObject;
        m_UILabel = (UILabel)go.GetComponent("UILabel");
        
    }

	void Start()
	{
		DontDestroyOnLoad(this);
	}

    void OnShowNotificationSendEvent(object sender)
    {
        m_bIsActive = true;
		
		notifManager.CurrNotification = this;
        ShowStatus(notifManager.CurrentNoteInfo);
    }

    bool ShowStatus(AndroidMagnetWrapper.NotificationItem NoteItem)
    {
        
        // The button is set before the text check, so its visibility changes even when ShowStatus
        // returns false.
        if (false == AndroidMagnetWrapper.Instance.IsMultiplayable(NoteItem.state))
        {
            gameObject.transform.FindChild("SendInviteButton").gameObject.SetActiveRecursively(false);
        }
        else
        {
            gameObject.transform.FindChild("SendInviteButton").gameObject.SetActiveRecursively(true);
        }
        
        string desc = CreateDescriptionString(NoteItem.state);
        Debug.Log("ShowStatus()-> desc=" + desc);
        
        
        if( desc != null && desc.Length > 0 )
        {
            if( NoteItem == null )
            {
                Debug.Log("NoteItem=null");
            }
            else
            {
                Debug.Log("ShowStatus()-> NoteItem.nick="+NoteItem.nick);
            }
            
            // The nick fills the {0} placeholder of the localized text.
            desc = string.Format(desc, NoteItem.nick);
            m_UILabel.text = desc;
			
			MoveToScreen();
            return true;
        }

        return false;
    }

    void Update()
    {
        // Last step of a forced hide: the flags and the IsShowNote flag are cleared only once the
        // panel sits at the hide anchor (Unity's Vector3 == is an approximate comparison).
        if ( m_bDuringHide == true)
        {
			Vector3 Start_Pos;
		
			if(true == GameplayManager.MissionActive)
			{
				Start_Pos = notifManager.notificationMissionHidePos.position;
			}
			else
			{
				Start_Pos = notifManager.notificationMenuHidePos.position;
			}
			
			if( gameObject.transform.position == Start_Pos )
            {
                m_fCurrentPassTime = 0;
                notifManager.IsShowNote = false;
                m_bForcedHide = false;
                m_bDuringHide = false;
            }
            
        }
		
		// Hide the notification while a loading screen is open.
		if( m_bIsActive && 
            SingletonClass<GameSettings>.Instance.LoadingScreenOpen
            ) {
			// Hides while a loading screen is open; this also zeroes the counter and clears the
			// active flag.
			HideNotificationSend();
		}
		
		// A forced hide waits until the counter passes m_fMovingTime so the slide-in can finish.
		// It then snaps to the hide anchor and marks the hide as in progress; the check at the top
		// finishes it on a later frame.
		if (m_fCurrentPassTime > MultiPlayerNotification.m_fMovingTime && m_bForcedHide == true)
        {
			Vector3 End_Pos;
		
			if(true == GameplayManager.MissionActive)
			{
				End_Pos = notifManager.notificationMissionHidePos.position;
			}
			else
			{
				End_Pos = notifManager.notificationMenuHidePos.position;
			}	
			
			Debug.Log("forced back pos=" + gameObject.transform.position + " to=" + End_Pos.ToString()  );
			transform.position = End_Pos;
            m_bIsActive = false;
            m_bDuringHide = true;

        }

        // The counter only advances while the panel is active, so an inactive panel never reaches
        // the timeouts through it.
        if (m_bIsActive == true)
        {
            m_fCurrentPassTime += Time.deltaTime;
        }

        // Auto-hide comes 0.5 s before m_fShotStayTime; HideNotificationSend zeroes the counter,
        // so it fires once per showing.
        if (m_fCurrentPassTime > MultiPlayerNotification.m_fShotStayTime - 0.5f)
        {
            HideNotificationSend();
        }

    }

    public void OnHideNotificationSendEvent(object sender)
    {
        Debug.Log("OnHideNotificationSendEvent");
        m_bForcedHide = true;
    }

    public void HideNotificationSend()
    {
        HideFromScreen();
        m_bIsActive = false;
        m_fCurrentPassTime = 0;
		notifManager.IsShowNote = false;
    }

    void OnSendInviteButtonClick()
    {
        Debug.Log("SendInvitation!!");
        // The panel hides before either route starts, so it is off screen when the co-op flow or
        // the menu change begins.
        HideNotificationSend();
		
		ShellManager shellMgr = notifManager.shellManager;
		
		// Both routes set the same magnet target with magnetIsInviting true. Without a
		// ShellManager, the static flag records the pending jump before the main menu is opened.
		if( null != shellMgr )
			{
				Multiplayer.Instance.multiplayerType = Multiplayer.MultiplayerType.SamsungMagnet;
				Multiplayer.Instance.targetPlayerNodeId = notifManager.CurrentNoteInfo.node;
				Multiplayer.Instance.magnetIsInviting = true;
				
				shellMgr.PlanetV2CooperativePressed_Magnet();
				
			}else{
				gm_bIsJumpToMultiGame = true;
				Multiplayer.Instance.multiplayerType = Multiplayer.MultiplayerType.SamsungMagnet;
				Multiplayer.Instance.targetPlayerNodeId = notifManager.CurrentNoteInfo.node;
				Multiplayer.Instance.magnetIsInviting = true;
				
				JumpToMainMenu();
			}
		
    }
	
	private void JumpToMainMenu()
	{
		// Looked up by hierarchy path on each call rather than cached.
		m_HudController = GameObject.Find("HUD/HUDController").GetComponent<HUDController>();
		m_HudController.ToMainMenu();
	}

    string CreateDescriptionString(AndroidMagnetWrapper.MagnetGameState state)
    {
        string strDesc;

        switch (state)
        {
            case AndroidMagnetWrapper.MagnetGameState.Online:
                strDesc = "SamsungChord_Notification_UserOnline";
                break;
            case AndroidMagnetWrapper.MagnetGameState.InMenus:
                strDesc = "SamsungChord_Notification_UserInMenus";
                break;
            case AndroidMagnetWrapper.MagnetGameState.SinglePlayer:
                strDesc = "SamsungChord_Notification_UserInSingleplayer";
                break;
            case AndroidMagnetWrapper.MagnetGameState.PairingWithOtherPlayer:
            // PairingWithOtherPlayer falls through and uses the same local-multiplayer text.
            case AndroidMagnetWrapper.MagnetGameState.LocalMultiplayer:
                strDesc = "SamsungChord_Notification_UserInLocalMP";
                break;
            case AndroidMagnetWrapper.MagnetGameState.OnlineMP:
                strDesc = "SamsungChord_Notification_UserInOnlineMP";
                break;
            default:
                strDesc = string.Empty;
                break;
        }

        // The switch picks a localization key; it is turned into display text here.
        strDesc = Localization.instance.Get(strDesc);

        return strDesc;
    }
    
    public override void ForceClose()
    {
        // The tween is stopped first so it cannot move the panel back after HideNotificationSend
        // snaps it to the hide anchor.
        iTween.Stop(this.gameObject);
        HideNotificationSend();
    }
}
