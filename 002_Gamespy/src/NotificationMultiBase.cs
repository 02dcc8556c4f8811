/*
 * Base for multiplayer notification panels that move between hide and show anchors owned by a
 * MultiPlayerNotification manager. Each positioning method picks its anchor pair from
 * GameplayManager.MissionActive: mission anchors during a mission, menu anchors otherwise.
 * MoveToScreen tweens to the show anchor over m_fMovingTime with iTween, while HideFromScreen and
 * ResetPosition jump straight to the hide anchor. notifManager must be set before any of these
 * run.
 */
using UnityEngine;

public class NotificationMultiBase : MonoBehaviour {

    public MultiPlayerNotification notifManager;
    
	void Awake () 
    {
        // Destroy is deferred to the end of the frame, so DontDestroyOnLoad below still runs for
        // an instance that is being removed.
        if(NotificationGlobal.gm_bFirstActive == true)
        {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(this);
    }

    public void SetDefaultInfo(Vector3 Pos, MultiPlayerNotification mgr)
    {
        transform.parent = mgr.transform.parent.parent;

        notifManager = mgr;

        ResetPosition();    
    }

    public void ResetPosition()
    {
		if(true == GameplayManager.MissionActive)
		{
			transform.position = notifManager.notificationMissionHidePos.position;
		}
		else
		{
			transform.position = notifManager.notificationMenuHidePos.position;
		}	
    }

    public void MoveToScreen()
    {
		Vector3 Start_Pos;
		Vector3 End_Pos;
	
		if(true == GameplayManager.MissionActive)
		{
			Start_Pos = notifManager.notificationMissionHidePos.position;
			End_Pos = notifManager.notificationMissionShowPos.position;
		}
		else
		{
			Start_Pos = notifManager.notificationMenuHidePos.position;
			End_Pos = notifManager.notificationMenuShowPos.position;
		}
		
        Debug.Log("------------MoveTo pos vec="+End_Pos.ToString());
        iTween.MoveTo(gameObject, End_Pos, MultiPlayerNotification.m_fMovingTime);
    }

    public void HideFromScreen()
    {
		Vector3 Start_Pos;
		Vector3 End_Pos;
		
		if(true == GameplayManager.MissionActive)
		{
			Start_Pos = notifManager.notificationMissionShowPos.position;
			End_Pos = notifManager.notificationMissionHidePos.position;
		}
		else
		{
			Start_Pos = notifManager.notificationMenuShowPos.position;
			End_Pos = notifManager.notificationMenuHidePos.position;
		}

		// Unlike MoveToScreen, this jumps to the hide anchor with no tween.
		transform.position = End_Pos;
    }

    // Update is called once per frame
	void Update () 
    {
	}

    public virtual void ForceClose()
    {
    }
}
