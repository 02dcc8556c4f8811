/*
 * Drives the main menu screen. On enable it bumps a launch counter, offers the notification prompt
 * and pending friend requests, and hides stray scene UI. Each frame it refreshes the specials
 * countdown and featured-item icon and handles the back key. When IsChordEnabled is true, Awake
 * prepares the notification panel, and Start clones the cooperative button into an extra button
 * and then shrinks and shifts the two play buttons to make room. Button handlers forward to the
 * owning shell `parent`, which also supplies the active-menu checks and popup controls. Unity
 * calls Awake, then OnEnable, then Start, so the first OnEnable runs before the button is cloned.
 */
using System.Collections.Generic;
using UnityEngine;

////////////////////////////////////////////////////////////////////
// MainMenu
////////////////////////////////////////////////////////////////////
[AddComponentMenu("")]
public class MainV2Menu : ShellMenu 
{
	// Variables //////////////////////////////////////////////////////
	public GameObject armoryButton;
	public GameObject brotherhoodButton;
	public GameObject singlePlayerButton;
	public GameObject cooperativeButton;
	public GameObject samsungMagnetButton;
	public UILabel specialsTimer; 
	public UISprite featuredItemIcon; // the featured item sprite on the global specials footlocker button
	public UIAssetBundleSprite featuredItemAssetBundleIcon;
	private string featuredItemId; // the currently set featured item id, used to determine when we get an update

	// Functions //////////////////////////////////////////////////////
	private GameObject m_btnMagnet;
	/// <summary>
	/// Launch count, read from and written back to the PlayerPrefs key GB2TJFA.CNT in OnEnable.
	/// </summary>
	private int m_TjFeatureAppCnt;
	/// <summary>
	/// The counter is bumped only while this is false; Start sets it back to false.
	/// </summary>
	private bool m_TjFeatureAppInitialized;
	
	/// <summary>
	/// Checked in OnEnable before the game_launch_s4 placement is shown.
	/// </summary>
	private bool m_s4PlayhavenShowed;
	
	/// <summary>
	/// Sets up the notification panel before any OnEnable or Start runs, and only when
	/// IsChordEnabled is true.
	/// </summary>
	private void Awake()
	{
		if (GameApp.Instance.IsChordEnabled())
		{
			MultiPlayerNotification.InitNotificationUIPanel();
		}
	}
                 
	// Use this for initialization
	void Start () 
	{
		m_TjFeatureAppInitialized = false;
		
		if (GameApp.Instance.IsChordEnabled())
		{
			// The source path EnterFromRight/Right/CooperativeButton must exist, or FindChild
			// returns null and the chained calls throw.
			GameObject srcButton = transform.FindChild("EnterFromRight").FindChild("Right").FindChild("CooperativeButton").gameObject;
			m_btnMagnet = Instantiate(srcButton) as GameObject;
			// Parented under the same Right node as the source. Scale and position are set after
			// this, because assigning a parent rewrites local values to keep the world transform.
			m_btnMagnet.transform.parent = transform.FindChild("EnterFromRight").FindChild("Right");
			const float BTN_SCALE = 0.8F;
			m_btnMagnet.transform.localScale = new Vector3(BTN_SCALE,BTN_SCALE,1);
			m_btnMagnet.transform.localPosition = new Vector3(-180,-235,0);
			m_btnMagnet.name = "SamsungMagnetButton";
			
			// Rewires the copied UIButtonMessage so a click calls SamsungMagnetButtonPressed on
			// this menu instead of whatever the cooperative button targeted.
			UIButtonMessage message = m_btnMagnet.transform.FindChild("Button").GetComponent<UIButtonMessage>();
			message.target = gameObject;
			message.functionName = "SamsungMagnetButtonPressed";
			
			// Swapping the UILocalize keys makes the clone show its own text rather than the
			// copied cooperative text.
			m_btnMagnet.transform.FindChild("Button").FindChild("Label").GetComponent<UILocalize>().key = "Main_Menu_SamsungChord_Button";
			m_btnMagnet.transform.FindChild("Button").FindChild("FullDescriptionLabel").GetComponent<UILocalize>().key = "Main_Menu_SamsungChord_Full_Description";
			m_btnMagnet.transform.FindChild("Button").FindChild("DescriptionLabel").GetComponent<UILocalize>().key = "Main_Menu_SamsungChord_Description";

			m_btnMagnet.transform.FindChild("Button").FindChild("Background").GetComponent<UISlicedSprite>().color = Color.yellow;
			
			// Runs only on this path, so the play buttons are resized only when the extra button
			// exists.
			InitUITransform();
		}
	}
	
	/// <summary>
	/// Shrinks the single-player and cooperative buttons to 0.8 scale and moves them 40 units down
	/// and 32 units up from wherever they currently are, so a second call would shift them again.
	/// </summary>
	private void InitUITransform()
	{
		GameObject obj = transform.FindChild("EnterFromRight").FindChild("Right").FindChild("SinglePlayerButton").gameObject;
		obj.transform.localPosition -= new Vector3(0,40,0);
		obj.transform.localScale = new Vector3(0.8f,0.8f,1);

		GameObject obj2 = transform.FindChild("EnterFromRight").FindChild("Right").FindChild("CooperativeButton").gameObject;
		obj2.transform.localPosition += new Vector3(0,32,0);
		obj2.transform.localScale = new Vector3(0.8f,0.8f,1);

	}
	
	/// <summary>
	/// Runs on every activation, not only at launch. The launch-style checks below are limited to
	/// times when the active menu is the main menu.
	/// </summary>
	void OnEnable()
	{
		parent.OnReturnToMainMenu();
		
		if (parent.ActiveMenu == parent.mainMenu)
		{
			// if application just launched, check TJ feature app popup
			if (!m_TjFeatureAppInitialized)
			{
				// GetInt yields 0 for a missing key, so the first stored count is 1. The
				// pre-increment both stores the bumped value and keeps it in the field.
				m_TjFeatureAppCnt = PlayerPrefs.GetInt("GB2TJFA.CNT");
				PlayerPrefs.SetInt("GB2TJFA.CNT", ++m_TjFeatureAppCnt);
        		m_TjFeatureAppInitialized = true;
			}
			
			// if application just launched, check push notification settings popup
			if (!PlayerPrefs.HasKey("GB2ANM"))
			{
				// With no queue manager in the scene the prompt is skipped; since the key is still
				// absent, it is offered again on a later enable.
				PopupsQueueManager popupsManager = (PopupsQueueManager) FindObjectOfType(typeof(PopupsQueueManager));
				if (popupsManager != null)
				{
					popupsManager.ShowYesNoPopup(
						Localization.instance.Get("notifications_prompt_body"),
						OnNotificationYes,
						OnNotificationNo);
				}
			}
			
			// check gamespy friends
			GameApp.CheckGamespyPendingRequest();
		}
		
		// These objects are looked up by name across the whole scene and hidden each time the menu
		// is enabled.
		GameObject obj = GameObject.Find("MusicToggleButton");
		if( obj != null && obj.active ) {
			obj.SetActiveRecursively(false);
		}
		
		GameObject label = GameObject.Find("NotificationLabel");
		if( label != null && label.active) {
			label.SetActiveRecursively(false);
		}
		
		if(parent.ActiveMenu == parent.mainMenu)
		{			
			GWalletHelper.ShowNotification("LAUNCH");
		}
		if(GameApp.Instance.IsChordEnabled() && ! m_s4PlayhavenShowed) {
			AAds.PlayHaven.Show("game_launch_s4");
		}
		
		// Only the tstore build type hides the more-games button; other builds leave it as it is.
		if(AJavaTools.Properties.GetBuildType() == "tstore" )
		{
			GameObject moreGamesButton = GameApp.FindChildObject(gameObject, "MoreGamesButton");
			if(moreGamesButton != null)
			{
				moreGamesButton.SetActiveRecursively(false);
			}
		}
		
	}
	
	/// <summary>
	/// Calls the base first, then may show the beginner's pack popup. The magnet wrapper is set to
	/// InMenus only while multiplayer is IDLE, so an active session keeps its state.
	/// </summary>
	public override void OnEnter()
	{
		base.OnEnter();

		// Check beginner's pack eligibility.
		UpdateBeginnersPack();
		
		if (GameApp.Instance.IsChordEnabled() && SingletonMonoBehavior<Multiplayer>.Instance.State ==  Multiplayer.MultiplayerState.IDLE) {
			SingletonMonoBehavior<AndroidMagnetWrapper>.Instance.state = AndroidMagnetWrapper.MagnetGameState.InMenus;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// If the specials manager exists, update the timer
		if (specialsTimer != null && GameApp.Instance.SpecialsManager != null)
		{
			int timeLeft = GameApp.Instance.SpecialsManager.TimeRemaining();
			// Once the countdown reaches zero or below, specials are rebuilt, but not while the
			// specials popup is open. The check repeats every frame until TimeRemaining is
			// positive again.
			if (timeLeft <= 0 && !parent.SpecialsPopupActive())
			{
				GameApp.Instance.SpecialsManager.InitSpecialItems();
			}
			
			specialsTimer.text = GameApp.Instance.SpecialsManager.GetTimeRemaining();
			
			// Get the current featured item ItemID to see if the icon should change
			string currentFeaturedItemId = GameApp.Instance.SpecialsManager.FeaturedItem;
			
			// if the featured item id has changed, then update the featured item icons
			if (currentFeaturedItemId != null && currentFeaturedItemId != featuredItemId)
			{
				featuredItemId = currentFeaturedItemId;
	
				// try and get that item from the item data manager
				if (GameApp.Instance.ItemDataManager != null)
				{
					ItemData featuredItemData = GameApp.Instance.ItemDataManager.GetItem(featuredItemId);
					if (featuredItemData != null)
					{
						// A valid bundle wins over the atlas sprite, and each setter hides the
						// other kind of icon so only one shows.
						if (featuredItemData.iconBundleDetails.IsValid())
						{
							SetFeaturedItemIcon(featuredItemData.iconBundleDetails);
						}
						else
						{
							// set the icon
							SetFeaturedItemIcon(
								SingletonMonoBehavior<UIPrefabsManager>.Instance.GetAtlasForItemIcon(featuredItemData),
								featuredItemData.itemIconName);
						}
					}
				}
			}
			
			// featuredItemId is only replaced by non-null ids. Once any featured item has been
			// cached, a later null id leaves the last icon in place, so clearing happens only
			// before the first one.
			if (featuredItemId == null)
			{
				ClearFeaturedItemIcons();
			}
		}
		
		// Back-key and friend-request handling wait until the bank popup is dismissed and the
		// popup queue is either missing or empty.
		PopupsQueueManager popupsManager = (PopupsQueueManager) FindObjectOfType(typeof(PopupsQueueManager));
		if (parent.bankPopupControl.Dismissed() && ((popupsManager == null) || popupsManager.IsEmpty()))
		{		
			// The exit prompt also needs the main menu active and the options popup dismissed, so
			// pressing back in a sub-menu or over that popup does nothing here.
			if (GameApp.IsBackKeyPressed(null) && parent.ActiveMenu == parent.mainMenu && parent.optionsPopupControl.Dismissed())
			{	
                AJavaTools.UI.ShowExitPrompt("", "");
			}
			
			// check pending gamespy request
			List<Gamespy_Friend> friends = Gamespy_FriendManager.Instance.GetPendingFriends();
			// Only the first pending friend is offered at a time. The friend object rides along as
			// popup data and comes back to OnFriendRequestYes or OnFriendRequestNo.
			if (popupsManager != null && friends != null && friends.Count > 0 && !Gamespy_FriendManager.Instance.IsBusy(null))
			{
				Gamespy_Friend friend = friends[0];
				string nickname = friend.uniqueNick;
				// The localized text is a format string whose {0} receives the friend's unique
				// nick.
				string message = string.Format(Localization.instance.Get("Gamespy_ACCEPT_REQUEST"), nickname);
				popupsManager.ShowYesNoPopup(message, OnFriendRequestYes, OnFriendRequestNo, friend);
			}
		}	
	}
	
	/// <summary>
	/// Shows the atlas sprite only when the sprite component exists and the name is non-empty; the
	/// bundle icon is hidden either way.
	/// </summary>
	private void SetFeaturedItemIcon(UIAtlas atlas, string spriteName)
	{
		if (featuredItemIcon != null && !string.IsNullOrEmpty(spriteName))
		{
			// set the normal icon
			featuredItemIcon.enabled = true;
			featuredItemIcon.atlas = atlas;
			featuredItemIcon.spriteName = spriteName;
			
			// Scale is taken after MakePixelPerfect, so the icon ends at 75% of its pixel-perfect
			// size. For example, 64x64 becomes 48x48 when the parent scale is 1. The local
			// scale is read and written back as local scale.
			featuredItemIcon.MakePixelPerfect();
			Vector3 newScale = featuredItemIcon.gameObject.transform.localScale;
			newScale.x *= 0.75f;
			newScale.y *= 0.75f;
			featuredItemIcon.gameObject.transform.localScale = newScale;
		}
		
		// turn off the asset bundle icon
		if (featuredItemAssetBundleIcon != null && featuredItemAssetBundleIcon.gameObject.active)
		{
			featuredItemAssetBundleIcon.Clear();
			featuredItemAssetBundleIcon.gameObject.SetActiveRecursively(false);
		}
	}
		
	/// <summary>
	/// Shows the bundle icon when it exists and the details are valid; the atlas sprite is hidden
	/// either way.
	/// </summary>
	private void SetFeaturedItemIcon(Loader.BundleDetails iconBundleDetails)
	{
		// turn on the asset bundle icon
		if (featuredItemAssetBundleIcon != null && iconBundleDetails.IsValid())
		{
			featuredItemAssetBundleIcon.gameObject.SetActiveRecursively(true);
			featuredItemAssetBundleIcon.SetBundleDetails(iconBundleDetails);
		}
		
		// turn off the normal icon
		if (featuredItemIcon != null && featuredItemIcon.enabled)
		{
			featuredItemIcon.enabled = false;
		}
	}

	/// <summary>
	/// Hides both kinds of icon; Update calls it while no featured item id has been cached.
	/// </summary>
	private void ClearFeaturedItemIcons()
	{
		// turn off the asset bundle icon
		if (featuredItemAssetBundleIcon != null && featuredItemAssetBundleIcon.gameObject.active)
		{
			featuredItemAssetBundleIcon.Clear();
			featuredItemAssetBundleIcon.gameObject.SetActiveRecursively(false);
		}
		
		// turn off the normal icon
		if (featuredItemIcon != null && featuredItemIcon.enabled)
		{
			featuredItemIcon.enabled = false;
		}
	}
	
	/// <summary>
	/// UIButtonMessage reaches these handlers by name, and each one forwards to the matching call
	/// on parent.
	/// </summary>
	private void ArmoryButtonPressed()
	{
		parent.ArmoryV2Pressed();
	}
	
	private void BrotherhoodButtonPressed()
	{
		parent.BrotherhoodPressed();
	}

	private void SinglePlayerButtonPressed()
	{
		parent.PlanetV2SinglePlayerPressed();
	}
	
	private void CooperativeButtonPressed()
	{
		parent.PlanetV2CooperativePressed();
	}

	private void TournamentButtonPressed()
	{
		parent.TournamentPressed();
	}
	
	private void SamsungMagnetButtonPressed()
	{
		parent.SamsungMagnetPressed();
	}
	
	private void SwitchWeaponPressed()
	{
		parent.SwitchWeaponPressed();
	}
	
	/// <summary>
	/// Shows the beginner's pack popup at most once. The viewed flag is set before the profile's
	/// specials are saved, so the saved data records it.
	/// </summary>
	private void UpdateBeginnersPack()
	{
		SpecialsManager manager = GameApp.Instance.SpecialsManager;
		if(manager != null && manager.beginnersPackAvailable && !manager.beginnersPackViewed)
		{
			// Display popup, then save flag.
			manager.beginnersPackViewed = true;
			parent.popupManager.ShowBeginnersPackPopup();
			GameApp.Instance.ProfileManager.PlayerProfile.SaveSpecials();
		}
	}
	
	/// <summary>
	/// Callbacks for the notifications prompt; the data argument is ignored.
	/// </summary>
	private void OnNotificationYes(object data)
	{
		GameApp.ToggleNotification(true);
	}
	
	private void OnNotificationNo(object data)
	{
		GameApp.ToggleNotification(false);
	}
	
	/// <summary>
	/// Completion callback for a friend request; on failure it shows the no-internet message, on
	/// success it does nothing.
	/// </summary>
	private void OnApproveRequest(bool success)
	{
		if (!success)
		{
			PopupsQueueManager.Instance.ShowOkPopup(Localization.instance.Get("gamespy_no_internet_body"), null);
		}
	}
	
	private void OnRefuseRequest(bool success)
	{
		if (!success)
		{
			PopupsQueueManager.Instance.ShowOkPopup(Localization.instance.Get("gamespy_no_internet_body"), null);
		}
	}	
	
	/// <summary>
	/// The friend is removed from the pending list right after the approval is sent, without
	/// waiting for the reply, and the friend list is then reloaded.
	/// </summary>
	private void OnFriendRequestYes(object data)
	{
		Gamespy_Friend friend = (Gamespy_Friend) data;
		if (friend != null)
		{
			Gamespy_FriendManager.Instance.ApproveFriend(friend.recordId, OnApproveRequest);
			Gamespy_FriendManager.Instance.RemovePendingFriend(friend);
			
			GameApp.Instance.ReloadGameCenterFriends(20f, 3);
		}
	}
	
	/// <summary>
	/// Refusal also removes the friend from the pending list at once, but unlike approval it does
	/// not reload the friend list.
	/// </summary>
	private void OnFriendRequestNo(object data)
	{
		Gamespy_Friend friend = (Gamespy_Friend) data;
		if (friend != null)
		{
			Gamespy_FriendManager.Instance.RefuseFriend(friend.recordId, OnApproveRequest);
			Gamespy_FriendManager.Instance.RemovePendingFriend(friend);
		}
	}
}
