/*
 * Drives one row of a friend list that shows a remote profile's alias, character or photo, level,
 * defense, speed, shield icons and hire availability. Init wires the row to its list manager,
 * popup queue and shared selection model, then SetRemoteProfile fills the row and subscribes it to
 * the profile's status changes. StatusChanged and TimerUpdate both call UpdateAvailabilityInfo to
 * recolor the row. Hiring runs from HirePressed to a price popup whose confirm callback,
 * HirePurchaseConfirm, checks funds, charges the player and saves. Awake clones the hire button
 * into a hidden invite button that is shown only when canInvite is set.
 */
using System;
using UnityEngine;

public class FriendBroListItem : BroListItem, BroStatusListener, ListSelectionListener
{
	public UISprite[]			broCharacterSprite;
	public UISlicedSprite		backgroundSprite;
	public UILabel				aliasLabel;
	public UILabel				levelLabel;
	public UILabel				levelValueLabel;
	public UILabel				defenseLabel;
	public UILabel				defenseValueLabel;
	public UILabel				spdLabel;
	public UILabel				spdValueLabel;
	public UILabel				availabilityLabel;
	public UILabel				hiredLabel;
	public UISprite[]			barrierIcon;
	public UISprite				gameCenterIcon;
	public UISprite				facebookIcon;
	public UISprite				defaultBroIcon;
	public GameObject			messageButton;
	public GameObject			hireButton;

	/// <summary>
	/// Position of this row in the selection model; it stays -1 until Init supplies it.
	/// </summary>
	private int				index = -1;
	private BroListManager	broListManager = null;
	private ListSelection	selectionModel = null;
	private PopupsQueueManager	popupManager;
	private RemoteProfile	remoteProfile = null;
	private ProfileManager	profileManager;

	/// <summary>
	/// Widget built from the remote profile's picture. While it is set, it replaces every character
	/// sprite, and it is rebuilt only after SetRemoteProfile clears it.
	/// </summary>
	private MenuTexture	gserveUserPic = null;
	/// <summary>
	/// Text rendered by gserveFont replaces aliasLabel on screen. gserveAliasColor and
	/// gserveAliasText record what was last drawn, so unchanged text is not rendered again.
	/// </summary>
	private MenuTexture	gserveAliasLabel = null;
	private Color		gserveAliasColor = Color.black;
	private string		gserveAliasText = null;
	/// <summary>
	/// Static, so a single font object renders the alias text for every row.
	/// </summary>
	private static CSystemFont gserveFont = new CSystemFont( "Arial", 25, false );

	/// <summary>
	/// Set by SetRemoteProfile for Game Center friends once the first arcade mission is reachable,
	/// and read by UpdateAvailabilityInfo to decide whether to show inviteBtn.
	/// </summary>
	private bool canInvite = false;
	private bool hireButtonPressed = false;
	/// <summary>
	/// Copy of the hire button made in Awake; it stays null when the row has no child named
	/// HireButton.
	/// </summary>
	private GameObject inviteBtn = null;
	
	public bool		HireButtonPressed{ get { return hireButtonPressed; } }
	
	private void SelectPressed()
	{
		// Selects only this row's index, as a one-element interval.
		if (selectionModel != null)
			selectionModel.SetSelectionInterval(index, index);
	}

	private void HirePressed()
	{
		// A non-positive network time drops the press entirely, and hireButtonPressed stays
		// unchanged.
		long timeStamp = GServeUtil.GetNetworkCurrentTimeSeconds();
		if (timeStamp <= 0)
			return;

		if (broListManager != null && remoteProfile != null)
		{
			// When the manager does not hire the profile directly, a popup offers the hire for 0
			// soft and 4 hard, with HirePurchaseConfirm as its confirm callback.
			if (!broListManager.HireRemoteProfile(remoteProfile))
			{
				// pay the brother price
				if (popupManager != null)
				{
					GameCurrency tempCurrency = new GameCurrency(0, 4);
					popupManager.ShowBrotherhoodHirePopup(tempCurrency, HirePurchaseConfirm);
				}
			}
		}
		// Set whether or not the popup appeared, as long as the network time check passed.
		hireButtonPressed = true;
	}

	private void HirePurchaseConfirm(System.Object item)
	{
		// A null item ends the call here. An object that is not ItemData makes this cast throw
		// before the check is reached.
		ItemData itemData = (ItemData)item;
		if (itemData == null) 
		{
			return;
		}

		GameCurrency	cost = itemData.BuyPrice;
		string itemName = itemData.itemName;
		string itemPriceString = cost.ToString();
		
		//if the player doesn't have the money to buy it
		if (!profileManager.PlayerProfile.PlayerData.IsEnoughMoney(cost))
		{	
			// Insufficient funds stop the purchase before any state changes, and choosing yes in
			// the popup leads to BankPressed.
			popupManager.ShowYesNoPopup( Localization.instance.Get("Low_Funds"), BankPressed, null);
			
			// Only the Hard currency type logs the hard-currency failure events; every other type
			// is reported as soft.
			GameCurrencyType type = cost.GetType();
			switch(type)
			{
			case GameCurrencyType.Hard:
				AnalyticsWrapper.LogEvent(
					"HC_Purchase_Brotherhood_Failed",
					itemData.itemId,
					cost.Hard, 
					profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(),
					"Insufficient Funds",
					profileManager.PlayerProfile.Level.ToString());
				GameApp.Instance.PostFlurryEvent("HC_Purchase_Brotherhood_Failed");
				break;
			default:
				AnalyticsWrapper.LogEvent(
					"SC_Purchase_Brotherhood_Failed",
					itemData.itemId,
					cost.Soft, 
					profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(),
					"Insufficient Funds",
					profileManager.PlayerProfile.Level.ToString());
				GameApp.Instance.PostFlurryEvent("SC_Purchase_Brotherhood_Failed");
				break;
			}
			
			return;
		}

		// The hire timestamp is zeroed before the manager hires the profile. The price is then
		// removed from the player's currency and the profile is saved, in that order.
		remoteProfile.HiredOnNetworkTimeSeconds = 0;
		broListManager.HireRemoteProfile(remoteProfile);
		profileManager.PlayerProfile.PlayerData.RemoveCurrency(itemData.BuyPrice, itemData.itemId);
		
		//finally save the player profile
		profileManager.PlayerProfile.SaveProfile();
		
		string payStatus = profileManager.PlayerProfile.IsPayer() ? "PAYERS" : "NONPAYERS";
		// The hard and soft blocks are independent, so a price with both amounts logs both sets of
		// events. Bro_Hire events carry the amount negated, so a hard cost of 4 is logged as -4.
		if(cost.Hard > 0)
		{
			AnalyticsWrapper.LogEvent(
				"HC_Purchase_Brotherhood_Succeded",
				itemData.itemId,
				cost.Hard, 
				profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(),
				String.Empty,
				profileManager.PlayerProfile.Level.ToString());
			GameApp.Instance.PostFlurryEvent("HC_Purchase_Brotherhood_Succeded");
			AnalyticsWrapper.LogEvent("Bro_Hire", "SINK_ALL", "HC", "Brotherhood", profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -cost.Hard);
			AnalyticsWrapper.LogEvent("Bro_Hire", "SINK", "HC_"+payStatus, "Brotherhood", profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -cost.Hard);
		}
		if (cost.Soft > 0)
		{
			AnalyticsWrapper.LogEvent(
				"SC_Purchase_Brotherhood_Succeded",
				itemData.itemId,
				cost.Soft, 
				profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(),
				String.Empty,
				profileManager.PlayerProfile.Level.ToString());
			GameApp.Instance.PostFlurryEvent("SC_Purchase_Brotherhood_Succeded");
			AnalyticsWrapper.LogEvent("Bro_Hire", "SINK_ALL", "SC", "Brotherhood", profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -cost.Soft);
			AnalyticsWrapper.LogEvent("Bro_Hire", "SINK", "SC_" + payStatus, "Brotherhood", profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgressId(), -cost.Soft);
		}
	}

	private void BankPressed(System.Object id)
	{
		SingletonMonoBehavior<ShellManager>.Instance.BankPressed();
		// Records Brotherhood as the origin on BankPopup after the shell is asked to open the
		// bank.
		BankPopup.whereWeCameFrom = "Brotherhood";
	}
	
	private void MessagePressed()
	{
	}

	public void Init(BroListManager broListManager, PopupsQueueManager popupManager, ListSelection selectionModel, int index)
	{
		// HirePurchaseConfirm uses profileManager without a null check, so Init has to run before
		// any purchase is confirmed.
		profileManager = GameApp.Instance.ProfileManager;
		
		this.broListManager = broListManager;
		this.popupManager = popupManager;
		this.index = index;
		// The listener moves from any earlier selection model to the new one, so a reused row
		// hears only its current list.
		if (this.selectionModel != null)
		{
			this.selectionModel.RemoveListSelectionListener(this);
		}
		this.selectionModel = selectionModel;
		if (this.selectionModel != null)
		{
			this.selectionModel.AddListSelectionListener(this);
		}

		// The social and default icons start hidden, and SetRemoteProfile turns on the one that
		// matches the profile.
		if (gameCenterIcon != null)
		{
			gameCenterIcon.enabled = false;
		}
		if (facebookIcon != null)
		{
			facebookIcon.enabled = false;
		}
		if (defaultBroIcon != null)
		{
			defaultBroIcon.enabled = false;
		}
		// Clearing the profile resets every label. If a profile was already shown, it also
		// detaches that profile's status listener.
		SetRemoteProfile(null);
	}
	
	void OnDestroy()
	{
		// Both subscriptions are dropped so that neither the selection model nor the profile keeps
		// calling a destroyed row.
		if (selectionModel != null)
		{
			selectionModel.RemoveListSelectionListener(this);
		}
		if (remoteProfile != null)
		{
			remoteProfile.RemoveBroStatusListener(this);
		}
	}

	public void StatusChanged(BroStatusEvent e)
	{
		UpdateAvailabilityInfo();
	}

	public void ValueChanged(ListSelectionEvent e)
	{
		// Events from other selection models are ignored. The frame sprite shows whether this
		// row's index is selected.
		if (e.Source == selectionModel)
		{
			if (backgroundSprite != null)
			{
				bool isSelected = selectionModel.IsSelectedIndex(index);
				backgroundSprite.spriteName = isSelected ? "Active_Frame" : @"Popup_Frame_Black";
			}
		}
	}

	public override void SetRemoteProfile(RemoteProfile remoteProfile)
	{
		// Listeners are swapped only when the profile actually changes, but the row is redrawn on
		// every call, including calls with the same profile.
		if (this.remoteProfile != remoteProfile)
		{
			if (this.remoteProfile != null)
			{
				this.remoteProfile.RemoveBroStatusListener(this);
			}
			this.remoteProfile = remoteProfile;
			if (this.remoteProfile != null)
			{
				this.remoteProfile.AddBroStatusListener(this);
			}
		}

		if (remoteProfile != null)
		{
			GServeManager gserveManager = GameApp.Instance.GServeManager;
			
			// The old photo widget and its material are destroyed and the field is cleared, so
			// UpdateAvailabilityInfo builds a fresh photo for the new profile.
			if( gserveUserPic != null )
			{
				if( gserveUserPic.material != null )
					GameObject.Destroy( gserveUserPic.material );
				GameObject.Destroy( gserveUserPic.gameObject );
			}
			gserveUserPic = null;
			
			SetAliasLabel(StringUtils.Truncate(remoteProfile.GetAlias(), 12));
			SetBroCharacter(remoteProfile.BroCharacter);		
			// Level is shown one higher than the stored value, so a stored 0 displays as 1.
			SetLevelLabel(remoteProfile.Level + 1);
			// The HPB stat is truncated to an int, while the SPD stat goes to SetSPDLabel as a
			// float.
			SetHPLabel((int)(remoteProfile.GetCollectedStat("HPB")));
			SetSPDLabel(remoteProfile.GetCollectedStat("SPD"));

			UpdateAvailabilityInfo();			
			
			// The loop below reads barrierIcon[0] through [2], so a non-empty array needs at least
			// three entries.
			if (barrierIcon.Length > 0)
			{
				InventoryManager inventory = remoteProfile.Inventory;
				
				InventoryItem equipped = inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 0);
				ShieldRingLayerType item1ShieldColor = ShieldRingLayerType.None;
				if (equipped != null)
				{
					item1ShieldColor = (ShieldRingLayerType)equipped.shieldColor;
				}				
				equipped = inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 1);
				ShieldRingLayerType item2ShieldColor = ShieldRingLayerType.None;
				if (equipped != null)
				{
					item2ShieldColor = (ShieldRingLayerType)equipped.shieldColor;
				}

				// Compute which barrier portions to display
				ShieldRingLayerType[] layerTypes = { ShieldRingLayerType.None, ShieldRingLayerType.None, ShieldRingLayerType.None };
				// Two shielded guns fill the outer slots 0 and 2, and a single one fills the
				// middle slot 1. For example, gun 0 Red and gun 1 empty gives None, Red, None.
				if (item1ShieldColor != ShieldRingLayerType.None && item2ShieldColor != ShieldRingLayerType.None)
				{
					layerTypes[0] = item1ShieldColor;
					layerTypes[2] = item2ShieldColor;
				}
				else if (item1ShieldColor != ShieldRingLayerType.None)
				{
					layerTypes[1] = item1ShieldColor;
				}
				else if (item2ShieldColor != ShieldRingLayerType.None)
				{
					layerTypes[1] = item2ShieldColor;
				}
				
				for (int i = 0; i < 3; i++)
				{
					if (barrierIcon[i] != null)
					{
						// Shield colors other than Blue, Red or Purple keep the icon's current
						// sprite name but still enable it.
						if (layerTypes[i] != ShieldRingLayerType.None)
						{
							switch (layerTypes[i])
							{
							case ShieldRingLayerType.Blue:
								barrierIcon[i].spriteName = "Upgrade_Barrier_Blue";
								break;
							case ShieldRingLayerType.Red:
								barrierIcon[i].spriteName = "Upgrade_Barrier_Red";
								break;
							case ShieldRingLayerType.Purple:
								barrierIcon[i].spriteName = "Upgrade_Barrier_Purple";
								break;
							}
							barrierIcon[i].enabled = true;
						}
						else
						{
							barrierIcon[i].enabled = false;
						}
					}
				}
			}

			// Destory/disable some stuff that's not used
			if (remoteProfile.DefaultBro)
			{
				// Default profiles show the default icon and never a network icon.
				if (defaultBroIcon != null)
				{
					defaultBroIcon.enabled = true;
				}
				if (messageButton != null)
				{
					messageButton.SetActiveRecursively(false);
				}
			}
			else
			{
				// Game Center is checked before Facebook, so a profile from both networks shows
				// only the Game Center icon.
				if (remoteProfile.IsFromSocialNetwork(gserveManager.GetGameCenterNetworkId()))
				{
					if (gameCenterIcon != null)
					{
						gameCenterIcon.enabled = true;
					}
				}
				else if (remoteProfile.IsFromSocialNetwork(gserveManager.GetFacebookNetworkId()))
				{
					if (facebookIcon != null)
					{
						facebookIcon.enabled = true;
					}
				}
				// The message button is hidden for every profile, default or not.
				if (messageButton != null)
				{
					messageButton.SetActiveRecursively(false);
				}
			}
		}
		else
		{
			// Without a profile, the row shows an empty alias and zero stats.
			SetAliasLabel(string.Empty);
			SetBroCharacter(BroCharacterType.None);		
			SetLevelLabel(0);
			SetHPLabel(0);
			SetSPDLabel(0);
			
			UpdateAvailabilityInfo();
		}

		// canInvite is recomputed here for every profile. The button is hidden now and shown
		// again on the next availability update if canInvite is set.
		canInvite = false;
		if (inviteBtn != null && inviteBtn.active)
			inviteBtn.SetActiveRecursively(false);
		if (inviteBtn != null && remoteProfile != null)
		{
			// Invites are limited to Game Center friends, and only when the player's Arcade
			// mission 0,0 is not Locked or PlanetDataManager reports it unlocked.
			if (remoteProfile.IsFromSocialNetwork(GameApp.Instance.GServeManager.GetGameCenterNetworkId()))
			{
				// If player completed mission 1-1 or it is unlocked, allow the invite button
				LocalProfile playerProfile = GameApp.Instance.ProfileManager.PlayerProfile;
				MissionStatus.Status	missionStatus = playerProfile.MissionStatusInfo.GetMissionStatus(0,0,PlanetGameMode.Arcade);
				PlanetDataManager planetManager = SingletonClass<PlanetDataManager>.Instance;
				if (missionStatus != MissionStatus.Status.Locked || planetManager.IsMissionUnlocked(0,0,PlanetGameMode.Arcade))
				{
					canInvite = true;
				}				
			}
		}
	}

	public override void TimerUpdate()
	{
		// Runs on each timer update to redraw the availability text, colors, photo and invite
		// button.
		UpdateAvailabilityInfo();
	}

	public void SetBroCharacter(BroCharacterType broCharacter)
	{
		for (int i = 0; i < broCharacterSprite.Length; ++i)
		{
			UISprite sprite = broCharacterSprite[i];
			if (sprite != null)
			{
				// The sprite whose array index equals the enum's integer value is shown. When a
				// photo exists, all character sprites are hidden and the photo is shown instead.
				if(gserveUserPic == null)
					sprite.enabled = (i == (int)broCharacter);
				else
					sprite.enabled = false;
			}
		}
		
		if(gserveUserPic != null)
			gserveUserPic.enabled = true;
	}
	
	public void SetAliasLabel(string aliasText)
	{
		if (aliasLabel != null)
		{
			aliasLabel.text = aliasText;
			// New text is rendered again as a texture. SetAliasTexture does not check aliasLabel
			// for null, so it is called only behind this check.
			SetAliasTexture();
		}
	}
	
	private void SetAliasColor( Color color )
	{
		if (aliasLabel != null)
		{
			aliasLabel.color = color;
			SetAliasTexture();
		}
	}
	
	public void SetLevelLabel(int level)
	{
		if (levelValueLabel != null)
		{
			levelValueLabel.text = level.ToString();
		}
	}
	

	public void SetHPLabel(int defense)
	{
		if (defenseValueLabel != null)
		{
			defenseValueLabel.text = defense.ToString();
		}
	}
	
	public void SetSPDLabel(float speed)
	{
		if (spdValueLabel != null)
		{
			// Speed is scaled by 100 and truncated, so 0.355 shows as 35.
			float fSPD = speed * 100.0f;
			spdValueLabel.text = ((int)fSPD).ToString();
		}
	}

	public void UpdateAvailabilityInfo()
	{
		if (broListManager != null && remoteProfile != null)
		{
			string availableForStr = remoteProfile.GetAvailableForHireString();
			// Profiles already hired by this manager count as available and are drawn green.
			// Profiles that are neither hired nor available are drawn red.
			bool availableForHire = remoteProfile.IsAvailableForHire() || broListManager.IsRemoteProfileHired(remoteProfile);
			Color	textColor = availableForHire ? Color.green : Color.red;
			bool	hired = broListManager.IsRemoteProfileHired( remoteProfile );
			
			if (availabilityLabel != null)
			{
				availabilityLabel.text = availableForStr;
			}
			SetAliasColor( textColor );
			if (levelLabel != null)
			{
				levelLabel.color = textColor;
			}
			if (levelValueLabel != null)
			{
				levelValueLabel.color = textColor;
			}
			if (defenseLabel != null)
			{
				defenseLabel.color = textColor;
			}
			if (defenseValueLabel != null)
			{
				defenseValueLabel.color = textColor;
			}
			if (spdLabel != null)
			{
				spdLabel.color = textColor;
			}
			if (spdValueLabel != null)
			{
				spdValueLabel.color = textColor;
			}
			// A hired profile swaps the availability text for the hired label.
			if ( hired )
			{
				if( hiredLabel != null )
					hiredLabel.enabled = true;
				if( availabilityLabel != null )
					availabilityLabel.enabled = false;
			}
			else
			{
				if( hiredLabel != null )
					hiredLabel.enabled = false;
				if( availabilityLabel != null )
					availabilityLabel.enabled = true;
			}
		}
		else
		{
			// With no manager or no profile, the text is cleared and every label is drawn green.
			if (availabilityLabel != null)
			{
				availabilityLabel.text = string.Empty;
			}
			SetAliasColor( Color.green );
			if (levelLabel != null)
			{
				levelLabel.color = Color.green;
			}
			if (levelValueLabel != null)
			{
				levelValueLabel.color = Color.green;
			}
			if (defenseLabel != null)
			{
				defenseLabel.color = Color.green;
			}
			if (defenseValueLabel != null)
			{
				defenseValueLabel.color = Color.green;
			}
			if (spdLabel != null)
			{
				spdLabel.color = Color.green;
			}
			if (spdValueLabel != null)
			{
				spdValueLabel.color = Color.green;
			}
		}

		// The photo is built once per profile, because SetRemoteProfile clears gserveUserPic.
		// Until GetProfilePic returns a texture, this is retried on every call.
		if( remoteProfile != null && gserveUserPic == null)
		{
			Texture2D userPic = remoteProfile.GetProfilePic();
			if( userPic != null )
			{
				for (int i = 0; i < broCharacterSprite.Length; ++i)
					broCharacterSprite[i].enabled = false;
				
				// The photo is fitted into a 79 by 92 box with its aspect ratio kept. A 200 by 100
				// picture becomes 79 by 39.5, and a 100 by 200 picture becomes 46 by 92.
				float width = 79;
				float height = 92;
				if(userPic.width>userPic.height)
					height = width * userPic.height / userPic.width;
				else
					width = height * userPic.width / userPic.height;
				
				// Needs at least two character sprites: the parent comes from sprite 0, and the
				// position and pivot come from sprite 1.
				gserveUserPic = CreateMenuTexture(broCharacterSprite[0].cachedTransform.parent.gameObject,userPic,width,height);
				gserveUserPic.cachedTransform.localPosition = broCharacterSprite[1].cachedTransform.localPosition;
				gserveUserPic.pivot = broCharacterSprite[1].pivot;
				gserveUserPic.enabled = true;
			}
		}

		if( inviteBtn != null )
		{
			// A shown invite button is hidden during a magnet game. A hidden one is shown only
			// when canInvite is set and no magnet game is running.
			if( inviteBtn.active )
			{
				//invite can't happen while in-game
				if( GameApp.Instance.IsInMagnetGame() )
					inviteBtn.SetActiveRecursively(false);
			}
			else if( canInvite && !GameApp.Instance.IsInMagnetGame() )
			{
				inviteBtn.SetActiveRecursively(true);
			}
		}
	}

	private void SetAliasTexture()
	{
		// Only the green and red states are rendered, and a render whose color and text match the
		// last one is skipped.
		if( aliasLabel.color != Color.green && aliasLabel.color != Color.red )
			return;
		if( aliasLabel.color == gserveAliasColor && aliasLabel.text == gserveAliasText )
			return;

		// The packed color passed to the font depends only on whether the label is green.
		UInt32 color = (UInt32)(aliasLabel.color == Color.green ? 0xff00ff00 : 0xffff0000);
		if ( gserveFont.CreateTextTexture( aliasLabel.text, color, 0 ) == true )
		{
			Texture2D tex = gserveFont.GetTextTexture();
			gserveFont.ReleaseTextTexture();
			if (tex != null)
			{
				if( gserveAliasLabel != null )
				{
					// The old texture widget is disabled and destroyed along with its material and
					// texture before the new one is built.
					gserveAliasLabel.enabled = false;
					if( gserveAliasLabel.material != null )
					{
						GameObject.Destroy( gserveAliasLabel.material.mainTexture );
						GameObject.Destroy( gserveAliasLabel.material );
					}
					GameObject.Destroy( gserveAliasLabel.gameObject );
					gserveAliasLabel = null;
				}
				
				// The new widget copies aliasLabel's parent, position and pivot. The real label is
				// then hidden, so only the rendered text shows.
				gserveAliasLabel = CreateMenuTexture(aliasLabel.cachedTransform.parent.gameObject,tex,tex.width,tex.height);
				gserveAliasLabel.cachedTransform.localPosition = aliasLabel.cachedTransform.localPosition;
				gserveAliasLabel.pivot = aliasLabel.pivot;
				
				gserveAliasLabel.enabled = true;
				aliasLabel.enabled = false;

				// Stored only after a successful render, so a failed render is tried again on the
				// next call.
				gserveAliasColor = aliasLabel.color;
				gserveAliasText = aliasLabel.text;
			}
		}
	}

	private MenuTexture CreateMenuTexture(GameObject parent, Texture2D tex, float w, float h)
	{
		MenuTexture gameObjectTex = NGUITools.AddWidget<MenuTexture>(parent);
		Shader shader = Shader.Find("Unlit/Transparent");
		// If the Unlit/Transparent shader is not found, the widget is still returned, but without
		// a material, texture or size.
		if (shader != null)
		{
			gameObjectTex.material = new Material(shader);
			gameObjectTex.material.mainTexture = tex;
			gameObjectTex.SetSize(w,h);
			gameObjectTex.MakePixelPerfect();
		}
		return gameObjectTex;
	}

	public long GetAvatarId()
	{
		if (remoteProfile != null)
		{
			return remoteProfile.GetAvatarId();
		}
		// -1 marks a row that has no profile.
		return -1;
	}

	void Awake()
	{
		GameObject hireBtn = GameApp.FindChildObject( this.gameObject, "HireButton" );
		if( hireBtn != null )
		{
			// The copy sits under the same parent, 150 units to the left of the hire button, with
			// the same layer, rotation and scale.
			inviteBtn = GameObject.Instantiate( hireBtn ) as GameObject;
			inviteBtn.transform.parent = hireBtn.transform.parent;
			inviteBtn.layer = hireBtn.layer;
			inviteBtn.transform.localPosition = new Vector3(hireBtn.transform.localPosition.x - 150.0f
															,hireBtn.transform.localPosition.y
															,hireBtn.transform.localPosition.z);
			inviteBtn.transform.localRotation = hireBtn.transform.localRotation;
			inviteBtn.transform.localScale = hireBtn.transform.localScale;
			
			UILocalize l = (UILocalize)GameApp.FindChildComponent( inviteBtn, "Label", "UILocalize" );
			if( l != null )
			{
				// The label's localization key is set from the result of a localization lookup.
				l.key = Localization.instance.Get("Brotherhood_INVITE_BUTTON");
			}
			UIButtonMessage[] messages = inviteBtn.GetComponents<UIButtonMessage>();
			// Each HirePressed handler is rewired to InvitePressed, so the copy invites instead of
			// hiring.
			for( int i=0; i<messages.Length; ++i )
			{
				if( messages[i].functionName == "HirePressed" )
					messages[i].functionName = "InvitePressed";
			}
			
			// Starts hidden until UpdateAvailabilityInfo sees canInvite set.
			inviteBtn.SetActiveRecursively(false);
			canInvite = false;
		}
	}
	
	void InvitePressed()
	{
		if( remoteProfile != null )
		{
			ulong timestamp = 0ul;
			string status = remoteProfile.PresenceGetStatus(ref timestamp);
			
			System.DateTime Jan1st1970 = new System.DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			ulong currentTimestamp = (ulong)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;;

			// The invite message is the prefix invite: followed by this player's unique nick.
			remoteProfile.SendMessage( "invite:" + Gamespy_Authenticate.UniqueNick, 180ul );
			
			//sanity check - probably not necessary, but just incase
			GameApp.Instance.isInInvitedGame = true;
			GameApp.Instance.invitee = remoteProfile.GetAlias();

			//let's make sure we go to the correct mission
			SingletonClass<GameSettings>.Instance.Planet = 0;
			SingletonClass<GameSettings>.Instance.Mission = 0;
			SingletonClass<GameSettings>.Instance.GameMode = PlanetGameMode.Arcade;
			profileManager.PlayerProfile.SwitchToArcadeMissionProgress();
			profileManager.PlayerProfile.MissionProgress.Clear();
			SingletonClass<GameSettings>.Instance.InitiateMultiplayer = true;
			SingletonMonoBehavior<Multiplayer>.Instance.multiplayerType = Multiplayer.MultiplayerType.Gamespy;
			
			//make sure multiplayer waiting notification is closed
			if(MultiPlayerNotification.Instance)
				MultiPlayerNotification.Instance.CloseNotification();
		}
	}
}
