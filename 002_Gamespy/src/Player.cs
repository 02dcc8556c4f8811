using UnityEngine;

/// <summary>
/// The locally controlled actor: pulls health and speed from the saved profile, drives gun
/// switching and attachments from stick input, awards XP and registers with the HUD and camera.
/// </summary>
public class Player : Actor
{
	#region Events
	public delegate void OnPlayerLevelUp(GameObject playerOwner);
	public event OnPlayerLevelUp LevelUpEvent;

	public delegate void OnPlayerSpawned(GameObject playerOwner);
	public event OnPlayerSpawned SpawnedEvent;
	
	public delegate void OnPlayerWeaponChanged(GameObject playerOwner, int gunIndex, int gunAttachmentCount);
	public event OnPlayerWeaponChanged WeaponChangedEvent;	
	#endregion	
	
    #region Serialized
    public GameObject levelUpEffect = null;
	public AudioObject levelUpSound = null;
    #endregion

    #region Member
    protected float maximumPlayerPush = 0;
    protected GunManager gunManager = null;
	protected ArmorManager armorManager = null;
    protected GameObject levelUpInstance = null;
	protected string xpFormatText = null;

    // cache of state indexes we don't want to pack into active indexes list.
    protected int stateIndexRespawn;

	private PerformanceModification armorSpeedBonusModification;
	private ProfileManager profileManager;
	protected Celebration celebration;
    #endregion
    #region Properties
    /// <summary>
    /// Gets a value indicating whether this <see cref="Player"/> is player
    /// </summary>
    public override bool IsPlayer { get {return true;} }
	
	/// <summary>
	/// Gets or sets whether this Entity can be destroyed or not (not if it is invincible)
	/// </summary>
	public override bool Destructable { get {return true;} set {} }	

    /// <summary>
    /// Gets whether the AI NavAgent is controlling the position of the transform.
    /// </summary>
    public override bool NavAgentUpdatesPosition { get { return false; } }

    /// <summary>
    /// Gets the set of gunManager attached to this player
    /// </summary>
    public GunManager GunManager
    {
        get {return gunManager;}
    }	
    #endregion
	#region Living Support Functions
	/// <summary>
	/// The the critical apsects of damage (health, hit state, mentions of passed
	/// in damage and owner)
	/// </summary>
	/// <param name='damage'>
	/// the damage payload
	/// </param>
	/// <param name='owner'>
	/// who inflicted the damage
	/// </param>
	public override void HandleDamage(DamagePayload damage, Actor owner)
	{
		// invincibility eats the damage. It never makes it to live.
		if (DebugMenu.invincible)
		{
			// Returns before base.HandleDamage, so health and hit state are left untouched while
			// the debug flag is set.
			return;
		}
				
		// Health must be updated by the base first so the death check below sees the new value.
		base.HandleDamage(damage, owner);
		
		// Check to see if we were the killing blow ...
		if ((health <= 0) && (HUDController.Instance) != null)
		{
			// don't show the game over screen for bro ...		
			HUDController.Instance.DisableHUD(false);
		}
	}	
	#endregion
    #region Physics Support Functions
    /// <summary>
    /// Adds knockback to Actor based on the damage info passed into this
    /// method.
    /// </summary>
    /// <param name="damageInfo">
    /// <see cref="DamagePayload"/> Information about the 
    /// <see cref="Projectile"/> that hit the <see cref="Actor">
    /// </param>
    public override void ApplyKnockBack(DamagePayload damageInfo)
    {
		 base.ApplyKnockBack(damageInfo);
        // Vertical knockback is dropped so hits only push the player along the ground.
        knockBackDirection.y = 0;
    }
    #endregion
    #region Init Support Functions
    /// <summary>
    /// Prepare this object for use for gameplay usage.
    /// </summary>
    public override void Init()
    {
        // Init can be reached more than once; without this guard the event handlers and the speed
        // modification would be added again.
        if (initialized)
        {
            return;
        }

        // Base initialisation runs first so ownerSM and performanceMods are set up before they are
        // used below.
        base.Init();

		profileManager = GameApp.Instance.ProfileManager;
		
		// this routine will equip the correct gun and armor on this player
		profileManager.PlayerProfile.EquipBroLoadout(gameObject);
		
		// find / init guns
		gunManager = GetComponent<GunManager>();
        // Missing GunManager is allowed here; SwitchWeapon and the fire buttons then do nothing,
        // but ActivateGunAttachment and the attachment getters still use gunManager directly.
        if (gunManager == null)
        {
            // soft error, no guns is ok for bro.
        }
        else
        {
            // listen for changes to the current gun ...
            gunManager.GunChangedEvent += OnSwitchWeaponComplete;
            // init guns...
            gunManager.Load();
            // set initial gun to be the same as the one in the profile...
            gunManager.SetInitialGunIndex(profileManager.PlayerProfile.PlayerData.CurrentWeapon);
        }
		
		// find / init armor
		armorManager = GetComponent<ArmorManager>();
		if (armorManager != null)
		{
			armorManager.Load();
		}		

		// Only the Respawn state gets a completion listener; it re-enables the HUD after a
		// respawn.
		if (ownerSM != null)
		{
			// cache our state indexes that we choose to remove from active indexes list.	
			stateIndexRespawn = ownerSM.GetStateIndex("Respawn");
			
			// Register for state complete events on my respawn state. 
			// I need to cleanup all the collision volumes when I enter
			// my dispose state (so my body doesn't block projectiles)
			ownerSM.AddStateCompleteListener(stateIndexRespawn, OnRespawnCompleteListener);		
		}
		
		// Initialize level up VFX ...
		if (levelUpEffect != null)
        {
            // One level-up effect is created per player, parented to it and kept hidden until
            // AwardXP shows it.
            levelUpInstance = SingletonMonoBehavior<Loader>.Instance.InstantiateObject(levelUpEffect) as GameObject;
            levelUpInstance.transform.parent = this.transform;
            levelUpInstance.active = false;
        }
		
		// register player 'level up' sfx ...
		if ((levelUpSound != null) && (SingletonMonoBehavior<AudioPlayer>.Instance != null))
		{
			// Passed by ref so the audio player can replace the reference with its registered
			// copy; AwardXP plays the same field later.
			SingletonMonoBehavior<AudioPlayer>.Instance.RegisterAudioClip(ref levelUpSound);
		}
		
		// get string for XP gain we display on kill ...
		xpFormatText = Localization.instance.Get("HUD_XP_Format");
		
		// register player with entity manager..
		SingletonClass<EntityManager>.Instance.Player = this;

        // healthMax comes from the "HPB" stat and health is then filled to it. A stat of 0 or less
        // leaves the current healthMax.
        UpdatePlayerHealthFromProfile();
        health = healthMax;
		
		// Percentage speed bonus taken from the collected "SPD" stat, applied once and kept as a
		// persistent modification.
		armorSpeedBonusModification = new PerformanceModification();
		armorSpeedBonusModification.persistentModifications = new PerformanceModification.PerformanceModificationInfo[1];
		armorSpeedBonusModification.persistentModifications[0] = new PerformanceModification.PerformanceModificationInfo();
		armorSpeedBonusModification.persistentModifications[0].type = PerformanceModification.PerformanceModificationType.Percentage;
		armorSpeedBonusModification.persistentModifications[0].category = PerformanceModification.PerformanceModificationCategory.Speed;
		armorSpeedBonusModification.persistentModifications[0].modification = profileManager.PlayerProfile.GetCollectedStat("SPD");
		performanceMods.ApplyPerformanceModification(armorSpeedBonusModification);

		celebration = GetComponent<Celebration>();
    }
    #endregion
    #region Spawn/Remove Support Functions
    /// <summary>
    /// Spawns the entity.
    /// </summary>
    /// <param name='location'>
    /// Location.
    /// </param>
    /// <returns>
    /// Entity representing this Actor.
    /// </returns>
    public override Entity SpawnEntity(Vector3 location)
    {
        // Spawning restores full profile-based health and reactivates the guns before listeners
        // are told and the HUD is hooked up.
        Entity entity = base.SpawnEntity(location);
		
		// reset y offset which we want to always be zero for player 
		yOffset = 0.0f;

        UpdatePlayerHealthFromProfile();
        health = healthMax;

        if (gunManager != null)
		{
			gunManager.SetGunsActive(true);	
		}
		
		if (SpawnedEvent != null)
		{
			SpawnedEvent(gameObject);
		}
		
		RegisterWithHUD();
		
        return entity;
    }

    /// <summary>
    /// Spawns an instance of this Actor at the specified location
    /// </summary>
    /// <param name="location">
    /// The position to spawn this actor
    /// </param>
    /// <param name="direction">
    /// Normalized facing direction of the spawning actor
    /// </param>
    /// <returns>
    /// Entity reference of the spawned Actor
    /// </returns>
    public override Entity SpawnEntity(Vector3 location, Vector3 direction)
    {
        // The overload with a direction delegates here and only sets facing afterwards.
        Entity entity = SpawnEntity(location);
        facing = direction;
        return entity;
    }

    /// <summary>
	/// Removes the entity.
	/// </summary>
	public override void RemoveEntity ()
    {
		// Input listener is removed before base teardown while the spawned flag still lets
		// UnRegisterWithHUD act.
		UnRegisterWithHUD();
		
		base.RemoveEntity ();
    }
	
	/// <summary>
    /// Destroys this Actor and all associated gos, scene-cache and prefab-cache components.
    /// </summary>
    public override void DestroyEntity()
    {
		// Same order here: unhook the HUD before base destruction and drop the EntityManager
		// reference so nothing keeps using this player.
		UnRegisterWithHUD();
		
		// deregister as player
        SingletonClass<EntityManager>.Instance.Player = null;

        if (levelUpInstance != null)
        {
            SingletonMonoBehavior<Loader>.Instance.DestroyObject(levelUpInstance);
        }
		
        base.DestroyEntity();
    }	
	
	public override void RegisterWithHUD()
	{
		// Only a spawned player in an active mission is wired to the HUD; otherwise the call does
		// nothing.
		if (spawned && GameplayManager.MissionActive)
		{
			if (HUDController.Instance != null)
			{
				HUDController.Instance.RegisterActor(this);
				
				// remove and re-add to hud control's standard 'normal' control surface in case something bad happened ...
				HUDController.Instance.NormalControls.RemoveInputEventListener(OnInputEvent);
				// Removing the listener before adding it keeps OnInputEvent from being registered
				// twice when this is called repeatedly, for example from SpawnEntity and
				// RemoveParent.
				HUDController.Instance.NormalControls.AddInputEventListener(OnInputEvent);
				
				// A camera target is only pushed when this player is not already the main target,
				// so repeat calls don't stack targets.
				if (SingletonMonoBehavior<GameplayCameraManager>.InstanceExists && SingletonMonoBehavior<GameplayCameraManager>.Instance.MainCameraTarget != this.gameObject)
				{
					SingletonMonoBehavior<GameplayCameraManager>.Instance.PushCameraTarget(this.gameObject, GameplayCameraManager.GameplayCameraType.Standard, false);
				}	
			}
		}
	}
	
	public override void UnRegisterWithHUD()
	{
		// Has the same guard as registration; if spawned or MissionActive has changed since then,
		// the listener stays attached.
		if (spawned && GameplayManager.MissionActive)
		{
			if (HUDController.Instance != null)
			{
				// remove me from the standard control surface...
				HUDController.Instance.NormalControls.RemoveInputEventListener(OnInputEvent);
			}
		}
	}       
    /// <summary>
    /// Removes the parent if there is one.
    /// </summary>
    public override void RemoveParent()
    {
        // check if the player went from a parent(should be Bro's head)
        // to having no parent.
        if (parent != null)
        {
            // Leaving a parent puts the player back under direct control, so the HUD and camera
            // are re-bound before the parent reference is cleared.
            RegisterWithHUD();
        }
        base.RemoveParent();
    }
    #endregion
    #region Common Player and Enemy Functions
    /// <summary>
    /// Caches the renderers for the gun and the head.
    /// This will be overriden for anything that doesn't have a head or gun.
    /// </summary>
    protected override void CacheRenderers()
    {
        // Unfortunately we don't have access to the gun and head sections of the map.
    }
	
	/// <summary>
	/// Turn off gun though armor is on so we can see leg animations 
	/// </summary>
	/// <param name='vis'>
	/// Vis.
	/// </param>	
	public override void SetVisibility(bool vis)
	{
		// set gun visibility since it is not part of the armor renderer mgr ...
		if (gunManager != null)
		{
			// The gun has its own renderers, separate from the armor renderer manager, so both are
			// toggled.
			gunManager.SetGunVisibility(vis);
		}

		if (armorManager != null)
		{
			armorManager.RendererMgr.SetVisibility(vis);
		}
	}
	
    /// <summary>
    /// Sets the color.
    /// </summary>
    /// <param name='color'>
    /// Color.
    /// </param>
    protected override void SetColor(Color color)
    {	
		if (gunManager != null && gunManager.CurrentGun != null)
		{
			gunManager.CurrentGun.RendererMgr.SetMaterialColorProperty("_Color", color);
		}
		
		if (armorManager != null)
		{
			armorManager.RendererMgr.SetMaterialColorProperty("_Color", color);
		}
    }
	
	public override void SetLayer(int layer)
	{
		if (gunManager != null && gunManager.CurrentGun != null)
		{
			gunManager.CurrentGun.RendererMgr.SetMeshRendererLayer(layer);
		}
		
		if (armorManager != null)
		{
			armorManager.RendererMgr.SetMeshRendererLayer(layer);
		}
	}
	
    /// <summary>
    /// Updates the player's health from profile.
    /// </summary>
    protected void UpdatePlayerHealthFromProfile()
    {
		// Local variable hides the health field; only healthMax is changed here.
		float health = profileManager.PlayerProfile.GetCollectedStat("HPB");
        if (health > 0)
        {
            healthMax = health;
        }
    }
    #endregion

    #region State Synchronization
	    
    /// <summary>
    /// Player specific functionality called after the respawning state is finished, which is "now"
    /// </summary>
    protected void OnRespawnCompleteListener()
    {
        // Enable  gui when respawn of player occurs, we haven't revived when they spawn
        // just when they respawn
        if (HUDController.Instance)
        {
            // Re-enabled here only after a respawn, because HandleDamage disabled it on death.
            HUDController.Instance.EnableHUD(false);
        }
	}	
    #endregion
    #region Entity Callbacks
	/// <summary>
	/// On input event is called upon
    /// Primary (Player) character: normal button clicked/released
	/// </summary>
	/// <param name='eventType'>
	/// Event type.
	/// </param>
	/// <param name='isPressed'>
	/// Is pressed.
	/// </param>
    /// <param name="input">
    /// Stick input class
    /// </param>
	public void OnInputEvent(StickInput.InputEvent eventType, bool isPressed, StickInput input)
	{
		switch (eventType)
		{
			case StickInput.InputEvent.WeaponSwap:
				if (isPressed)
				{
					SwitchWeapon();
				}
				break;
			case StickInput.InputEvent.ShootButton0:
			case StickInput.InputEvent.ShootButton1:
			case StickInput.InputEvent.ShootButton2:
			case StickInput.InputEvent.ShootButton3:
				// Attachments fire when the button is released, not when it is pressed.
				if (!isPressed)
				{
                    // if our celebration behavior exists and is
                    // currently active, we are showing our victory animation.
                    if (gunManager != null && (celebration == null || !celebration.Active))
                    {
                        // Assumes ShootButton0 to ShootButton3 are consecutive enum values, so
                        // button N maps to attachment slot N (0 to 3).
                        int gunAttachmentIndex = (int)(eventType - StickInput.InputEvent.ShootButton0);
                        float shootCoolDownDuration = ActivateGunAttachment((Gun.AttachmentIndexes)gunAttachmentIndex);
						// When the attachment does not fire, the duration is 0.
						input.SetPrimaryButtonCoolDown(gunAttachmentIndex, shootCoolDownDuration, shootCoolDownDuration);
                        // make sure we keep the player from firing any other guns until the coolDown is done.
						float exclusiveDuration = this.gunManager.GetGunAttachmentExclusiveDuration((Gun.AttachmentIndexes)gunAttachmentIndex);
                        // Blocks the other fire buttons for the attachment's exclusive duration so
                        // no second gun fires during it.
                        input.SetButtonExclusive(exclusiveDuration);
                    }
				}
				break;
		}
	}

	/// <summary>
	/// Switchs the weapon of the Player.
	/// </summary>
	public bool SwitchWeapon()
    {		
		if (gunManager == null)
		{
			return false;
		}
		
		// A dead player cannot switch, but the profile is still updated with the current index.
		bool retVal = !IsDead ? gunManager.SwitchGun() : false;
		
		// track current weapon number in player profile ...
		profileManager.PlayerProfile.PlayerData.CurrentWeapon = gunManager.GetCurrentGunIndex();
		
		return retVal;
	}
	
	protected void OnSwitchWeaponComplete(Gun currentGun)
	{
		// add check so on init we don't get this ...
		if (WeaponChangedEvent != null)
		{
			// A null gun reports zero attachments.
			WeaponChangedEvent(gameObject, gunManager.GetCurrentGunIndex(), (currentGun != null) ? currentGun.AttachmentCount : 0);
		}  
	}
	
    /// <summary>
    /// Player specific functionality called when the player chooses to turn on a gun attachment
    /// </summary>
    /// <param name="slot">
    /// A <see cref="Gun.AttachmentIndexes"/> index required to call the correct attachment
    /// </param>
    public float ActivateGunAttachment(Gun.AttachmentIndexes slot)
    {
        // Returns a cooldown of 0 when dead or when the slot cannot be used, so nothing fires and
        // no analytics event is logged.
        if (!IsDead && gunManager.CanActivateGunAttachment(slot))
        {
            // In an online match the attachment use is also sent to the remote player.
            if (SingletonMonoBehavior<Multiplayer>.Instance.IsGameplay())
            {
                SingletonMonoBehavior<MultiplayerPacketManager>.Instance.SendPlayerAttachmentPacket(gunManager.GetCurrentGunIndex(), (int)slot);
            }
			
			#region Gun attachment analytics
			int currentGun = gunManager.GetCurrentGunIndex();
			InventoryItem gun = profileManager.PlayerProfile.Inventory.GetEquippedItemOnPlayerAtIndex("GUNS", currentGun);
			if (gun == null)
			{
				// hack for players with tier 0 initially
				if (currentGun != 0)
				{
					// When no gun is found at the current index, the analytics lookup falls back
					// to index 0.
					gun = profileManager.PlayerProfile.Inventory.GetEquippedItemOnPlayerAtIndex("GUNS", 0);
				}
			}						
			InventoryItem attachment = (gun != null) ? gun.GetEquippedItemAtIndex((int)slot) : null;
			// Slots with no equipped attachment are logged as "Unknown".
			string attachmentString = (attachment != null) ? attachment.ItemData.itemName : "Unknown";
			AnalyticsWrapper.LogEvent("MOD_USED", "GAMEPLAY_MOD", attachmentString, string.Empty, SingletonClass<GameSettings>.Instance.GetProgressId(), 0);
			#endregion
						
            // Returned value is the cooldown duration OnInputEvent passes to the button.
            return gunManager.ActivateGunAttachment(slot);
        }

        return 0.0f;
    }
    /// <summary>
    /// Player specific functionality returns the number of gun attachments on the current gun.
    /// </summary>
    /// <returns>
    /// The gun attachment count.
    /// </returns>
    public int GetGunAttachmentCount()
    {
        return gunManager.GetGunAttachmentCount();
    }

    /// <summary>
    /// Player specific functionality returns the amount of time remaining till a gun attachment is usable.
    /// </summary>
    /// <param name="slot">
    /// A <see cref="Int32"/>
    /// </param>
    /// <returns>
    /// A <see cref="System.Single"/>
    /// </returns>
    public float GetGunAttachmentCoolDownRemaining(Gun.AttachmentIndexes slot)
    {
        return gunManager.GetGunAttachmentCoolDownRemaining(slot);
    }

    /// <summary>
    /// Player specific functionality returns the amount of time needed to get gun attachment back to usable state.
    /// </summary>
    /// <param name="slot">
    /// A <see cref="Int32"/>
    /// </param>
    /// <returns>
    /// A <see cref="System.Single"/>
    /// </returns>
    public float GetGunAttachmentCoolDown(Gun.AttachmentIndexes slot)
    {
        return gunManager.GetGunAttachmentCoolDown(slot);
    }
    #endregion

    public override void KilledActor(Actor actor, int XPReward, int SCReward)
    {
		// Dead players earn no kill credit, currency or XP.
		if (IsDead) return;

        // record stats ...
        int playerLevel = profileManager.PlayerProfile.Level;
        // prevXP and playerLevel are read before the XP is added below.
        int prevXP = profileManager.PlayerProfile.PlayerData.XP;
		
		// track total kills ....
		profileManager.PlayerProfile.MissionProgress.CacheKill();

		// spawn label above killed actor ...
		if (HoverInfoManager.Instance != null && xpFormatText != null)
		{
			// xpFormatText is a localized format string with one placeholder for the XP amount.
			string displayString = string.Format(xpFormatText, XPReward);
			HoverInfoManager.Instance.SpawnLabelAt(actor.transform.position, displayString, true);
		}
		
        // Currency is only cached when the reward is non-zero.
        if (SCReward != 0)
        {
            profileManager.PlayerProfile.MissionProgress.CacheSC(SCReward);
        }
		
        // apply xp ...
        AwardXP(XPReward);
    }

    public void AwardXP(int XPReward)
    {
        // Also guarded on its own because it can be called outside KilledActor.
        if (IsDead) return;

		// track total xp earned in mission ...
		profileManager.PlayerProfile.MissionProgress.TotalMissionXP += XPReward;
		
        // Check if we leveled up and do something special if we did ...
        if (profileManager.PlayerProfile.AddXP(XPReward))
        {
            // AddXP returns true on a level up; health is then recalculated from the profile and
            // filled to the new maximum.
            UpdatePlayerHealthFromProfile();
            health = healthMax;
			
			int level = profileManager.PlayerProfile.Level;
			AnalyticsWrapper.LogEvent("Player_LevelUp", string.Empty,
				profileManager.PlayerProfile.MissionStatusInfo.GetFarthestProgress(), string.Empty, string.Empty, 
				profileManager.PlayerProfile.Level);
			GameApp.Instance.PostFlurryEvent("Player_LevelUp");
			
            // show special effect cue ... 
            if (levelUpInstance != null)
            {
                // The effect is placed at the parent's center when the player is attached to one,
                // otherwise at the player's own center.
                levelUpInstance.active = true;
                // pop level up indicator at current player position ...
                levelUpInstance.transform.position = (parent != null) ? parent.Center : Center;
            }

			// Play sound for level up after checking ...
			if ((levelUpSound != null) && (SingletonMonoBehavior<AudioPlayer>.Instance != null))
			{
				SingletonMonoBehavior<AudioPlayer>.Instance.PlayAudioClip(ref levelUpSound);
			}

			// let external peeps know you've leveled up ....
			if (LevelUpEvent != null)
			{
				LevelUpEvent(gameObject);
			}
        }
    }
}
