/*
 * Panel for an incoming multiplayer invitation. Awake takes the manager singleton, subscribes to
 * the receive-request event only if it has no handler yet, and caches the Text_Receive label. When
 * the event fires, the panel becomes the current notification, fills the localized text with the
 * sender's nick and slides in. Update counts time while the panel is active and, near
 * m_fLongStayTime, rejects the invitation if the magnet wrapper is available, then hides. Yes
 * joins the sender's game as an arcade match; No and ForceClose reject it.
 */
using UnityEngine;

public class NotificationReceive : NotificationMultiBase 
{
    private bool m_bIsActive;
    private float m_fCurrentPassTime;
    private UILabel m_UILabel;
    public int iAwakeCount;

    // Use this for initialization
    void Awake()
    {
        Debug.Log("+++++++++++++++++++Receive  Start");
        notifManager = MultiPlayerNotification.Instance;

        // The empty check keeps a single handler even when several instances wake, so only the
        // first subscribed instance receives the event.
        if(notifManager.IsReceiveNote_Request_EventEmpty())
        {
            notifManager.ReceiveNote_Request_Event += new MultiPlayerNotification.EventHandler(OnShowNotificationReceiveEvent);
        }
        
        GameObject go = transform.FindChild("Text_Receive").gameObject;
        m_UILabel = (UILabel)go.GetComponent("UILabel");
    }

    void Start () 
    {
        DontDestroyOnLoad(this);
    }

    void OnShowNotificationReceiveEvent(object sender)
    {
        m_bIsActive = true;
		notifManager.IsShowNote = true;
		
		notifManager.CurrNotification = this;
		
        ShowNotificationReceive();
    }

    void ShowNotificationReceive()
    {
        notifManager = MultiPlayerNotification.Instance;
        string desc = Localization.instance.Get("SamsungChord_Notification_Invitation");
        Debug.Log("ShowNotificationReceive()->desc=" + desc);

        if (desc != null && desc.Length > 0)
        {
            if (notifManager.CurrentNoteInfo == null)
            {
                Debug.Log("notifManager.CurrentNoteInfo=null");
            }
            else
            {
                Debug.Log("ShowStatus()-> NoteItem.nick=" + notifManager.CurrentNoteInfo.nick);
            }
            desc = string.Format(desc, notifManager.CurrentNoteInfo.nick);
            m_UILabel.text = desc;

            MoveToScreen();
        }
    }
	// Update is called once per frame
	void Update () 
    {
      if( m_bIsActive == true)
       {
           m_fCurrentPassTime += Time.deltaTime;
       }

       // The timeout fires 0.5 s before m_fLongStayTime. HideNotificationReceive clears the
       // counter and the active flag, so it fires once per showing.
       if(m_fCurrentPassTime > MultiPlayerNotification.m_fLongStayTime - 0.5f)
       {
           if (AndroidMagnetWrapper.Instance.IsAvailable())
           {
               AndroidMagnetWrapper.Instance.RejectOtherPlayerInvitation(notifManager.CurrentNoteInfo.node);
           }

           HideNotificationReceive();
       }
	}

    public void HideNotificationReceive()
    {
        HideFromScreen();
        m_bIsActive = false;
        m_fCurrentPassTime = 0;
		notifManager.IsShowNote = false;
    }
    

    void OnYesButtonClick()
    {
     	if( AndroidMagnetWrapper.Instance.IsAvailable())
		{
			Multiplayer.Instance.multiplayerType = Multiplayer.MultiplayerType.SamsungMagnet;
			Multiplayer.Instance.targetPlayerNodeId = notifManager.CurrentNoteInfo.node;
			// False marks this device as the joining side; NotificationStatus sets true when this
			// device sends the invite.
			Multiplayer.Instance.magnetIsInviting = false;			
			
			// Set States
            ProfileManager profileManager = GameApp.Instance.ProfileManager;
            SingletonClass<GameSettings>.Instance.GameMode = PlanetGameMode.Arcade;
            profileManager.PlayerProfile.SwitchToArcadeMissionProgress();
            // Arcade progress is selected and cleared before the profile is serialized, so the
            // JSON passed to the wrapper reflects that state.
            profileManager.PlayerProfile.MissionProgress.Clear();			
			
			string strMyProfile = GameApp.Instance.ProfileManager.PlayerProfile.ProfileToJsonString();
			Debug.Log( "(NotificationReceive) *** ProfileToJsonString="+strMyProfile);
			// An empty profile string is not passed on, but the join below still goes ahead.
			if( true == string.IsNullOrEmpty( strMyProfile ) )
			{
				Debug.Log("Profile string is null or empty! (NotificationReceive) Not setting.");
			}
			else
			{
				AndroidMagnetWrapper.Instance.SetLocalPlayerProfile( strMyProfile );
			}
				
			AndroidMagnetWrapper.Instance.JoinOtherPlayerGame(notifManager.CurrentNoteInfo.node);
		}
        // The panel hides whether or not the magnet wrapper is available.
        HideNotificationReceive();
       
    }

    void OnNoButtonClick()
    {
         if( AndroidMagnetWrapper.Instance.IsAvailable())
		{
			AndroidMagnetWrapper.Instance.RejectOtherPlayerInvitation(notifManager.CurrentNoteInfo.node);
		}

        HideNotificationReceive();
    }

    public override void ForceClose()
    {
        // The slide-in tween is stopped first so it cannot keep moving the panel after the hide
        // snaps it to the hide anchor.
        iTween.Stop(this.gameObject);
        OnNoButtonClick();
    }
    
}
