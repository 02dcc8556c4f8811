using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the local-network (Magnet) notices one at a time: a nearby player's state, or an invitation
/// to join them. Notices arrive from AndroidMagnetWrapper; each goes to the listeners of its kind,
/// the status and receive notices, which slide in between the hide and show anchors of the menus or
/// of a mission. Sits two levels down in the panel it makes, which lives across scene loads; the
/// notices are put beside it under the panel's root.
/// </summary>
[AddComponentMenu("Scripts/UI/MultiPlayerNotification")]
public class MultiPlayerNotification : MonoBehaviour
{
	/// <summary>
	/// Layout of the co-op panels: one button, or two with the invite button beside it.
	/// </summary>
	public enum MULTI_NOTE_TYPE
	{
		ENUM_ONE_BUTTON,
		ENUM_TWO_BUTTON
	}

	public delegate void EventHandler(object sender);

	/// <summary>
	/// Time a notice takes to slide in, and how long a status notice and an invitation stay up.
	/// </summary>
	public static float m_fMovingTime = 0.5f;
	public static float m_fShotStayTime = 4.0f;
	public static float m_fLongStayTime = 15.0f;

	public static MultiPlayerNotification Instance = null;

	/// <summary>
	/// Prefab path of the notification panel made by InitNotificationUIPanel.
	/// </summary>
	private const string PanelPrefabPath = "Prefabs/SamsungChordMenu/SamsungChordNotification";

	public Transform notificationMenuHidePos;
	public Transform notificationMenuShowPos;
	public Transform notificationMissionHidePos;
	public Transform notificationMissionShowPos;

	public GameObject notificationStatusPrefab;
	public GameObject notificationReceivePrefab;

	public event EventHandler StatusNote_Request_Event;
	public event EventHandler ReceiveNote_Request_Event;
	public event EventHandler Note_Force_Hide_Event;

	private MULTI_NOTE_TYPE curNoteType = MULTI_NOTE_TYPE.ENUM_TWO_BUTTON;
	private AndroidMagnetWrapper.NotificationItem currentNoteInfo;
	private NotificationMultiBase currNotification;
	private bool isShowNote;
	private Queue<AndroidMagnetWrapper.NotificationItem> waiting = new Queue<AndroidMagnetWrapper.NotificationItem>();

	public MULTI_NOTE_TYPE CurNoteType
	{
		get { return curNoteType; }
		set { curNoteType = value; }
	}

	/// <summary>
	/// The notice being shown or last shown.
	/// </summary>
	public AndroidMagnetWrapper.NotificationItem CurrentNoteInfo
	{
		get { return currentNoteInfo; }
	}

	public NotificationMultiBase CurrNotification
	{
		get { return currNotification; }
		set { currNotification = value; }
	}

	/// <summary>
	/// Set by a notice while it is on screen; the next one waits until it is cleared.
	/// </summary>
	public bool IsShowNote
	{
		get { return isShowNote; }
		set { isShowNote = value; }
	}

	/// <summary>
	/// The shell manager of the menu scene, or null during a mission.
	/// </summary>
	public ShellManager shellManager
	{
		get { return SingletonMonoBehavior<ShellManager>.InstanceExists ? SingletonMonoBehavior<ShellManager>.Instance : null; }
	}

	/// <summary>
	/// Makes the notification panel the first time it is asked for.
	/// </summary>
	public static void InitNotificationUIPanel()
	{
		if (Instance != null)
		{
			return;
		}
		GameObject prefab = Resources.Load(PanelPrefabPath) as GameObject;
		if (prefab == null)
		{
			Debug.LogWarning("MultiPlayerNotification: no panel at " + PanelPrefabPath);
			return;
		}
		Object.Instantiate(prefab);
	}

	private void Awake()
	{
		if (Instance != null)
		{
			Destroy(transform.root.gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(transform.root.gameObject);
		AndroidMagnetWrapper.callbackOnNotification += OnNotification;

		// The notices find this manager through Instance when they wake.
		MakeNotice(notificationStatusPrefab);
		MakeNotice(notificationReceivePrefab);
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			AndroidMagnetWrapper.callbackOnNotification -= OnNotification;
			Instance = null;
		}
	}

	private void MakeNotice(GameObject prefab)
	{
		if (prefab == null)
		{
			return;
		}
		GameObject go = (GameObject)Instantiate(prefab);
		NotificationMultiBase notice = go.GetComponent<NotificationMultiBase>();
		if (notice != null)
		{
			notice.SetDefaultInfo(Vector3.zero, this);
		}
	}

	private void OnNotification(AndroidMagnetWrapper.NotificationItem notification)
	{
		waiting.Enqueue(notification);
	}

	private void Update()
	{
		if (isShowNote || waiting.Count == 0)
		{
			return;
		}

		currentNoteInfo = waiting.Dequeue();
		EventHandler handler = currentNoteInfo.type == AndroidMagnetWrapper.NotificationType.AutoMatchNotification ? ReceiveNote_Request_Event : StatusNote_Request_Event;
		if (handler != null)
		{
			handler(this);
		}
	}

	/// <summary>
	/// Closes the notice on screen at once; an invitation closed this way is refused.
	/// </summary>
	public void CloseNotification()
	{
		if (isShowNote && currNotification != null)
		{
			currNotification.ForceClose();
		}
	}

	public bool IsStatusNote_Request_EventEmpty()
	{
		return StatusNote_Request_Event == null;
	}

	public bool IsReceiveNote_Request_EventEmpty()
	{
		return ReceiveNote_Request_Event == null;
	}

	public bool IsNote_Force_Hide_EventEmpty()
	{
		return Note_Force_Hide_Event == null;
	}
}
