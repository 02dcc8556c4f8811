/*
 * Drives a menu that lists friend entries in a one-column table and previews the selected entry on
 * a shared NPC character. List events through ListChanged, or a change in network state, arm a
 * countdown. When it runs out, the table is torn down and rebuilt, with a login entry appended
 * last. Selection changes set nextIndex. Update then runs a state machine that moves the character
 * off to bro2Pos2, equips and loads the selected remote profile, pauses, and moves it back to
 * bro2Pos. OnEnter resets that machine and rebuilds the list at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BrotherhoodMenu : ShellMenu, BroListListener, ListSelectionListener
{
	public PopupsQueueManager popupManager;
	
	public GameObject friendBroListItemPrefab;
	public GameObject loginBroListItemPrefab;
	
	public Transform bro2Pos2;
	
	private RemoteProfile loadRemoteProfile;
	
	private GameObject displayBro;
	private UIXTable xtable;
	private UILabel loadingLabel;
	private List<BroListItem> items;
	private ListSelection selectionModel;
	/// <summary>
	/// Accumulates frame time; every 0.5 seconds the list entries near the selection get a timer
	/// update.
	/// </summary>
	private float refreshTimer;
	private bool canShowLoginNeededPopup;
	/// <summary>
	/// Countdown in seconds to the next list rebuild. A positive value means a rebuild is pending,
	/// and it fires on the frame the value crosses zero.
	/// </summary>
	private float listTimer;
	private BroListManager broListManager;
	private GServeManager gserveManager;
	private ProfileManager profileManager;
	
	/// <summary>
	/// Last network state seen, compared each frame to detect changes.
	/// </summary>
	private WELBELIXConnection.NetworkConnectionState connectionState;
	private bool active;
	private float transitionDuration = 0.2f;
	private float postLoadDuration = 0.25f;
	
	/// <summary>
	/// Index whose preview has already been started. The Idle state begins a new preview whenever
	/// it differs from nextIndex. Both start at -1, so nothing moves until a selection arrives.
	/// </summary>
	private int currentIndex = -1;
	private int nextIndex = -1;
	
	private BroPreviewState broPreviewState;
	private float broPreviewTimer;
	/// <summary>
	/// Counts completed preview loads; on the fifth, unused assets are unloaded and the count
	/// restarts at zero.
	/// </summary>
	private int broPreviewCount;
	
	/// <summary>
	/// Steps of one preview cycle. Update walks them in declaration order and ends back at Idle.
	/// </summary>
	private enum BroPreviewState
	{
		Idle,
		MovingOffscreen,
		Loading,
		Loaded,
		PostLoad,
		MovingOnscreen,
	}
	
#region MonoBehaviour
	/// <summary>
	/// Uses xtable, which Awake creates; Unity runs Awake before the first OnEnable. The
	/// placeholder label sits at the table origin at scale 32 until OnBroListChanged destroys it.
	/// </summary>
	private void OnEnable()
	{
		// hide everything until we get the list populated
		GameObject go = new GameObject("LoadingLabel");
		go.layer = xtable.gameObject.layer;
		go.transform.parent = xtable.gameObject.transform;
		go.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		go.transform.localScale = new Vector3(32.0f, 32.0f, 1.0f);
		loadingLabel = go.AddComponent<UILabel>();
		loadingLabel.text = "Loading...";
		
		broListManager.AddBroListListener(this);
		
		selectionModel.ClearSelection();
		
		// Re-arms the one-time login warning that OnEnter shows when the player is not
		// authenticated.
		canShowLoginNeededPopup = true;
		
		active = true;
	}
	
	/// <summary>
	/// Reverses OnEnable by removing the placeholder, unsubscribing from list events and destroying
	/// every list entry.
	/// </summary>
	private void OnDisable()
	{
		if(loadingLabel != null)
		{
			DestroyObject(loadingLabel.gameObject);
			loadingLabel = null;
		}

		broListManager.RemoveBroListListener(this);
		ClearList();
		
		canShowLoginNeededPopup = false;
		
		active = false;
	}
	
#endregion MonoBehaviour

#region ShellMenu
	private void Awake()
	{
		base.Init();
		
		broListManager = GameApp.Instance.BroListManager;
		gserveManager = GameApp.Instance.GServeManager;
		profileManager = GameApp.Instance.ProfileManager;

		broListManager.LoadDefaultBros();
		displayBro = GameObject.FindGameObjectWithTag("NPC");
		xtable = this.GetComponentInChildren<UIXTable>();
		// The table uses a single column, index 0, which ClearList recreates after every clear.
		xtable.AddColumn();
		
		loadingLabel = null;
		
		items = new List<BroListItem>();
		selectionModel = new SingleListSelection();
		selectionModel.AddListSelectionListener(this);
		refreshTimer = 0.0f;
		canShowLoginNeededPopup = false;
	}

	public override void OnEnter()
	{
		base.OnEnter();
		
		// At most one of these branches runs per entry: the upgrade dialog first, then the login
		// warning, then the achievement for a master count of at least one.
		if(gserveManager.ShouldIgnoreForcedUpdate == true)
		{
			gserveManager.ShowUpgradeDialog(popupManager);
		}
		else if(gserveManager.IsAuthenticated() == false && 
		        canShowLoginNeededPopup == true)
		{
			canShowLoginNeededPopup = false;
			parent.popupManager.ShowOkPopup(Localization.instance.Get("Brotherhood_Login_Error"), null);
		}
		else if(GameCenterBinding.isGameCenterAvailable() && broListManager != null && broListManager.MasterCount>=1)
		{
			GameApp.Instance.AchievementManager.ReportAchievement("GB2_ACHIEVE_ADD_1_BRO", 100);
		}
		
		currentIndex = -1;
		nextIndex = -1;
		loadRemoteProfile = null;
		broPreviewState = BroPreviewState.Idle;
		broPreviewCount = 0;

		// Rebuilds the list immediately instead of waiting for listTimer.
		broListManager.UpdateDisplayList();
		OnBroListChanged();

		active = true;
	}
	
	public override void OnExit()
	{
		base.OnExit();
		active = false;
	}
#endregion ShellMenu
	
	private void Update()
	{
		if(active == false)
		{
			return;
		}
		
		WELBELIXConnection.NetworkConnectionState state = WELBELIX.GetNetworkConnectionState();
		// A network state change schedules a rebuild in 2 seconds. It raises a shorter countdown
		// to 2 but leaves a longer pending one untouched.
		if(connectionState != state)
		{
			if(listTimer <= 2.0f)
			{
				listTimer = 2.0f;
			}
			connectionState = WELBELIX.GetNetworkConnectionState();			
		}

		if(listTimer > 0.0f)
		{
			listTimer -= Time.deltaTime;
			// The rebuild happens once; the timer then stays at or below zero until something
			// re-arms it.
			if(listTimer <= 0.0f)
			{
				OnBroListChanged();
			}
		}
		
		refreshTimer += Time.deltaTime;
		if(refreshTimer >= 0.5f)
		{
			refreshTimer = 0.0f;
			int firstSelection = 0;
			int lastSelection = 0;
			// Only entries within one index of firstSelection are updated. For example, with
			// firstSelection 3, only indices 2, 3 and 4 are updated.
			xtable.GetSelection(ref lastSelection, ref firstSelection);
			for(int i=0; i<items.Count; i++)
			{
				BroListItem item = items[i];
				if(item != null && (firstSelection-1 <= i) && (i <= firstSelection+1))
				{
					item.TimerUpdate();
				}
			}
		}
		
		switch(broPreviewState)
		{
		case BroPreviewState.Idle:
			// A new preview starts only from Idle, so selections made mid-cycle wait until the
			// cycle ends, and the latest nextIndex wins.
			if(currentIndex != nextIndex)
			{
				loadRemoteProfile = null;
				StateMachine sm = displayBro.GetComponent<StateMachine>();
				SingletonMonoBehavior<ShellManager>.Instance.MoveBro(sm, transitionDuration, bro2Pos2);
				currentIndex = nextIndex;
				broPreviewState = BroPreviewState.MovingOffscreen;
				broPreviewTimer = 0.0f;
			}
			break;
			
		case BroPreviewState.MovingOffscreen:
			this.broPreviewTimer += Time.deltaTime;
			if(this.broPreviewTimer >= this.transitionDuration)
			{
				// The profile is fetched for the lead selection index, not currentIndex. If none
				// comes back, the state is unchanged and the fetch is retried every frame.
				loadRemoteProfile = broListManager.GetRemoteProfile(displayBro, selectionModel.GetLeadSelectionIndex());
				if(loadRemoteProfile != null)
				{
					loadRemoteProfile.EquipBroLoadout(displayBro);
					displayBro.SendMessage("Load", SendMessageOptions.DontRequireReceiver);
					broPreviewState = BroPreviewState.Loading;
				}
			}
			break;
			
		case BroPreviewState.Loading:
			// Waits until the profile's inventory reports that loading has finished for this
			// character.
			if(loadRemoteProfile != null &&
			   loadRemoteProfile.Inventory != null &&
			   loadRemoteProfile.Inventory.IsLoadComplete(displayBro) == true)
			{
				loadRemoteProfile = null;
				broPreviewCount++;
				// Every fifth completed load starts a coroutine that unloads unused assets.
				if(broPreviewCount == 5)
				{
					StartCoroutine(SingletonMonoBehavior<Loader>.Instance.UnloadUnusedAssets());
					broPreviewCount = 0;
				}

				broPreviewState = BroPreviewState.Loaded;
			}
			break;
			
		case BroPreviewState.Loaded:
			// Lasts one frame and only resets the timer for the post-load pause.
			broPreviewTimer = 0.0f;
			broPreviewState = BroPreviewState.PostLoad;
			break;
			
		case BroPreviewState.PostLoad:
			broPreviewTimer += Time.deltaTime;
			// After a 0.25 second pause, the character moves back on screen over the same 0.2
			// second transition.
			if(broPreviewTimer >= this.postLoadDuration)
			{
				StateMachine sm = displayBro.GetComponent<StateMachine>();
				SingletonMonoBehavior<ShellManager>.Instance.MoveBro(sm, transitionDuration, bro2Pos);
				broPreviewTimer = 0.0f;
				broPreviewState = BroPreviewState.MovingOnscreen;
			}
			break;
			
		case BroPreviewState.MovingOnscreen:
			this.broPreviewTimer += Time.deltaTime;
			if(this.broPreviewTimer >= this.transitionDuration)
			{
				broPreviewState = BroPreviewState.Idle;
			}
			break;
		}
	}
	
	public void ListChanged(BroListEvent e)
	{
		// Each event restarts the 2 second countdown, so a burst of events produces a single
		// rebuild.
		listTimer = 2.0f;
	}
	
	public void ValueChanged(ListSelectionEvent e)
	{
		// Events from other selection models are ignored; the lowest selected index becomes the
		// preview target.
		if(e.Source == selectionModel)
		{
			nextIndex = selectionModel.GetMinSelectionIndex();
		}
	}
	
	private void OnBroListChanged()
	{
		// unhide everything
		if(loadingLabel != null)
		{
			DestroyObject(loadingLabel.gameObject);
			loadingLabel = null;
		}

		ClearList();
		BuildList();
		// Selects the last row, which is the login entry because BuildList always appends it last.
		xtable.SetSelection(0, items.Count - 1);
	}
	
	private void ClearList()
	{
		foreach(BroListItem item in items)
		{
			if(item != null)
			{
				// Each entry's profile is detached before its object is destroyed.
				item.SetRemoteProfile(null);
				DestroyObject(item.gameObject);
			}
		}
		
		if(xtable != null)
		{
			// The column is recreated so BuildList can add rows to column 0 again.
			xtable.Clear();
			xtable.AddColumn();
		}

		items.Clear();
	}
	
	private void BuildList()
	{
		// Friend entries are built only while online; otherwise the list holds just the login
		// entry.
		if(WELBELIX.GetNetworkConnectionState() == WELBELIXConnection.NetworkConnectionState.Online)
		{
			for(int i=0; i<broListManager.Count; i++)
			{
				GameObject prefab = (GameObject)Instantiate(friendBroListItemPrefab);
				prefab.transform.localPosition = Vector3.zero;
				FriendBroListItem item = prefab.GetComponent<FriendBroListItem>();
				// Each entry receives its list position, which matches the row it is given in the
				// table.
				item.Init(broListManager, popupManager, selectionModel, items.Count);
				item.SetRemoteProfile(broListManager[i]);
				xtable.AddItem(prefab, 0, items.Count);
				
				items.Add(item);
			}
		}
		
		AddLoginCapsule();	
	}
	
	private void AddLoginCapsule()
	{
		GameObject prefab = (GameObject)Instantiate(loginBroListItemPrefab);
		prefab.transform.localPosition = Vector3.zero;
		LoginBroListItem item = prefab.GetComponent<LoginBroListItem>();
		// The login entry takes row items.Count, after all friend rows; unlike friend entries, it
		// is not given Init or a profile.
		xtable.AddItem(prefab, 0, items.Count);
			
		items.Add(item);
	}
	
	private void SwitchGun()
	{
		// Ignored while a preview cycle is running; otherwise the character switches weapons and
		// the lead row is reselected.
		if(displayBro != null && broPreviewState == BroPreviewState.Idle)
		{
			displayBro.SendMessage("SwitchGun");
			if(selectionModel != null && selectionModel.GetLeadSelectionIndex() >= 0)
			{
				xtable.SetSelection(0, selectionModel.GetLeadSelectionIndex());
			}
		}
	}
	
	/// <summary>
	/// Returns the first friend entry with the given avatar id and selects its row as a side
	/// effect. When nothing matches, it returns null and leaves the selection unchanged.
	/// </summary>
	public FriendBroListItem FindFriendBroListItem(int avatarId)
	{
		for( int i = 0 ; i < items.Count; ++i )
		{
			FriendBroListItem item = items[i] as FriendBroListItem;
			if(item != null)
			{
				if(item.GetAvatarId() == avatarId)
				{
					xtable.SetSelection( 0, i );
					return item;
				}
			}
		}
		return null;
	}
}
