/*
 * Holds two gun slots for one combat entity, loads their gun objects asynchronously, and routes
 * attack, attachment and state-machine queries to the gun in the current slot. Configure or
 * ApplyEditorConfig fill gunBundleDetails, Load asks the Loader for missing guns, and LoadComplete
 * places each result in its slot and copies it into any empty slot, so one gun can fill both.
 * SwitchGun sets switchingGun, which is exposed to the owner's state machine as the SwitchGuns
 * variable. The ShowWeapon state's begin listener then shows and equips the new gun, and its
 * complete listener clears the flag and raises GunChangedEvent. Equip applies the slot's levels,
 * shield color, animation overrides and a speed modification, which StartAttacking and
 * StopAttacking then retune.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Scripts/Combat/GunManager")]
public class GunManager : AttackBehaviorInterface 
{
	/// <summary>
	/// Raised through GunChangedEvent when a show-weapon sequence completes, with the gun now in
	/// the current slot.
	/// </summary>
	public delegate void OnGunChanged(Gun currentGun);

	/// <summary>
	/// Values start at the base class's variable count, so these indices follow the base ones
	/// without overlap; if that count were 5, SwitchGuns would be 5 and VariableCount 9.
	/// </summary>
	protected enum GunManagerStateVariables
	{
		SwitchGuns = AttackBaseStateVariables.VariableCount,
		AttachmentActive,
		OverHeated,
		IdleWhenOverHeated,
		
		VariableCount,
	}
	
	public static readonly int NumGuns = 2;
	
	/// <summary>
	/// Null when the current slot is empty.
	/// </summary>
	public Gun CurrentGun { get { return gun[currentGunIndex]; } }

	public TargetingBehaviorInterface targetingInterface;
	public bool loadOnAwake = false;
	public bool toggleVisibilityOnEnabled = false;
	
	[HideInInspector] // used during editing, but nobody else needs to see.
	public Gun.LoadingConfiguration[] editorGunBundleDetails = new Gun.LoadingConfiguration[NumGuns];
	/// <summary>
	/// Per-slot runtime configuration, created in Awake and filled by ApplyEditorConfig or
	/// Configure; Load and Equip read it.
	/// </summary>
	private Gun.LoadingConfiguration[] gunBundleDetails;
	
	/// <summary>
	/// Gun per slot; after LoadComplete copies a gun into an empty slot, both slots reference the
	/// same Gun, which UnEquipGun and Equip check for.
	/// </summary>
	private Gun[] gun;
	private InventoryItem[] gunInventoryItem;
	/// <summary>
	/// Passed to each gun's AttachGuns after it loads.
	/// </summary>
	public  Transform[] gunAttachmentNode = new Transform[NumGuns];
	
	private int currentGunIndex = 0;
	/// <summary>
	/// Slot that was current before the last SwitchGun call; LateUpdate keeps ticking that gun
	/// while it is inactive.
	/// </summary>
	private int previousGunIndex = 0;
	
	public string showWeaponStateName = "ShowWeapon";
	public string hideWeaponStateName = "HideWeapon";
	
	/// <summary>
	/// A value of -1 makes SwitchGun and OnShowGunBeginListener call the next listener directly
	/// instead of waiting for the state.
	/// </summary>
	private int stateIndexHideWeapon;
	private int stateIndexShowWeapon;
	
	/// <summary>
	/// True from a real slot change until OnShowGunCompleteListener; further switches and
	/// attachment activation are blocked meanwhile.
	/// </summary>
	private bool switchingGun = false;
	/// <summary>
	/// Set by ActivateGunAttachment and cleared in LateUpdate, so AttachmentActive reads 1 only for
	/// the rest of that frame.
	/// </summary>
	private bool attachmentActivated = false;
	
	public event OnGunChanged GunChangedEvent; 

	/// <summary>
	/// Single speed modification held by this manager; Equip replaces it, and attack start and stop
	/// rewrite its value.
	/// </summary>
	PerformanceModification gunPlayerSpeedModification;
	int[] gunLevel;
	/// <summary>
	/// Per slot, one level per attachment position, filled by Configure; empty arrays until then.
	/// </summary>
	int[][] attachmentLevel;
	PerformanceModificationAggregator modAggregator;
	
	/// <summary>
	/// Equipped items counted by Configure; numGunsLoaded counts slots that Load found ready or
	/// LoadComplete filled.
	/// </summary>
	private int numGunsToLoad;
	private int numGunsLoaded;
	
	public override int ExposedVariablesCount
	{
		get{
			return (int)GunManagerStateVariables.VariableCount;
		}
	}
	
	public override bool Attacking
	{
		get
		{
			return 	( gun[currentGunIndex] != null) && gun[currentGunIndex].Attacking;
		}
	}
	
	public override bool OverHeated
	{
		get{ return (gun[currentGunIndex] != null) && gun[currentGunIndex].OverHeated; }
	}
	
	public bool IdleWhenOverHeated
	{
		get{ return gun[currentGunIndex].IdleWhenOverHeated && OverHeated; }
	}
	
	void Awake()
	{
		// Every slot gets an empty attachment level array and a fresh configuration before the
		// editor values are copied in.
		gun = new Gun[NumGuns];
		gunInventoryItem = new InventoryItem[NumGuns];
		
		gunLevel = new int[NumGuns];
		attachmentLevel = new int[NumGuns][];
		for(int i = 0; i < NumGuns; ++i) {
			attachmentLevel[i] = new int[0];
		}
		
		gunBundleDetails = new Gun.LoadingConfiguration[NumGuns];
		for(int i = 0; i < gun.Length; ++i) {
			gunBundleDetails[i] = new Gun.LoadingConfiguration();
			gunBundleDetails[i].gunBundleDetails = new Loader.BundleDetails();
		}
		ApplyEditorConfig();
		
		if(loadOnAwake) {
			Load();
		}
		modAggregator = GetComponent<PerformanceModificationAggregator>();
	}
	
	void Start()
	{
		if( ownerSM != null )
		{
			// State indices are looked up by name; the show-weapon listeners are added here only
			// when enabled, and OnEnable and OnDisable handle later toggles.
			stateIndexHideWeapon		= ownerSM.GetStateIndexWithWarning(hideWeaponStateName, "GunManager", true);
			stateIndexShowWeapon		= ownerSM.GetStateIndexWithWarning(showWeaponStateName, "GunManager", true);
			if(enabled)
			{
				ownerSM.AddStateBeginListener(stateIndexShowWeapon, OnShowGunBeginListener);
				ownerSM.AddStateCompleteListener(stateIndexShowWeapon, OnShowGunCompleteListener);
			}
		}
	}

	void LateUpdate()
	{
		attachmentActivated = false;
		// After a switch, the previous gun keeps receiving InactiveUpdate each frame, unless both
		// slots hold the same Gun.
		if( previousGunIndex != currentGunIndex && gun[previousGunIndex] != null && gun[previousGunIndex] != gun[currentGunIndex] )
		{
			gun[previousGunIndex].InactiveUpdate();
		}
	}

	void OnEnable()
	{
		if( ownerSM != null )
		{
			ownerSM.AddStateBeginListener(stateIndexShowWeapon, OnShowGunBeginListener);
			ownerSM.AddStateCompleteListener(stateIndexShowWeapon, OnShowGunCompleteListener);
		}
		if(toggleVisibilityOnEnabled)
		{
			SetGunVisibility(true);
		}
	}
	
	void OnDisable()
	{
		if( ownerSM != null )
		{
			ownerSM.RemoveStateBeginListener(stateIndexShowWeapon, OnShowGunBeginListener);
			ownerSM.RemoveStateCompleteListener(stateIndexShowWeapon, OnShowGunCompleteListener);
		}
		// Stopping the attack also restores the normal speed value.
		StopAttacking();
		if(toggleVisibilityOnEnabled)
		{
			SetGunVisibility(false);
		}
		attachmentActivated = false;
	}

	void OnDestroy()
	{
		// Pending load callbacks are cancelled before every gun is released.
		SingletonMonoBehavior<Loader>.Instance.Cancel(LoadComplete);
		UnEquip(false);
	}

	public override bool CanAttack()
	{
		if( enabled && gun[currentGunIndex] != null )
		{
			return gun[currentGunIndex].CanAttack();
		}
		return false;
	}
	
	public override void StartAttacking()
	{
		if( enabled && gun[currentGunIndex] != null )
		{
			gun[currentGunIndex].StartAttacking();
			// The modification is removed, given the gun's attacking speed value and applied
			// again; StopAttacking restores the normal value the same way.
			if( gunPlayerSpeedModification != null )
			{
				modAggregator.RemovePerformanceModification( gunPlayerSpeedModification );
				gunPlayerSpeedModification.persistentModifications[0].modification = gun[currentGunIndex].playerSpeedAttackModifier;
				modAggregator.ApplyPerformanceModification( gunPlayerSpeedModification );
			}
		}
	}
	
	public override void StopAttacking()
	{
		if( gun[currentGunIndex] != null )
		{
			gun[currentGunIndex].StopAttacking();
			if( gunPlayerSpeedModification != null )
			{
				modAggregator.RemovePerformanceModification( gunPlayerSpeedModification );
				gunPlayerSpeedModification.persistentModifications[0].modification = gun[currentGunIndex].playerSpeedModifier;
				modAggregator.ApplyPerformanceModification( gunPlayerSpeedModification );
			}
		}
	}
	
	public override DamagePayload GetDamagePayload()
	{
		if( gun[currentGunIndex] != null )
		{
			return gun[currentGunIndex].GetDamagePayload();
		}
		return null;
	}
	
	public override string GetVariableName(int index)
	{
		// Only indices in this class's range map to enum names, and the rest go to the base class;
		// AttackBaseStateVariables.VariableCount + 2 gives "OverHeated".
		if(index >= (int)AttackBaseStateVariables.VariableCount && index < (int)GunManagerStateVariables.VariableCount)
		{
			return ((GunManagerStateVariables)index).ToString();
		}
		
		return base.GetVariableName(index);
	}
	
	public override int GetVariableIndex(string variableName)
	{
		// Checks each of this class's enum names before asking the base class.
		for(int i = (int)AttackBaseStateVariables.VariableCount; i < (int)GunManagerStateVariables.VariableCount; ++i)
		{
			if(((GunManagerStateVariables)i).ToString() == variableName)
			{
				return i;
			}
		}
		
		return base.GetVariableIndex(variableName);
	}
	
	public override System.Type GetVariableType(int index)
	{
		switch((GunManagerStateVariables)index)
		{
			case GunManagerStateVariables.SwitchGuns: 
			case GunManagerStateVariables.AttachmentActive:
			case GunManagerStateVariables.OverHeated:
			case GunManagerStateVariables.IdleWhenOverHeated:
				return typeof(int);

			default:
				return base.GetVariableType(index);
		}
	}
	
	public override bool GetNumericVariableValue(int index, out float numericValue)
	{
		numericValue = 0.0f;
		
		// None of this class's variables are float, so only the base class can answer.
		return base.GetNumericVariableValue(index, out numericValue);
	}

	public override bool GetNumericVariableValue(int index, out int numericValue)
	{
		numericValue = 0;
		switch((GunManagerStateVariables)index)
		{
			case GunManagerStateVariables.SwitchGuns: 
				// Each variable is reported as 0 or 1.
				numericValue = switchingGun ? 1 : 0;
				return true;

			case GunManagerStateVariables.AttachmentActive:
				numericValue = attachmentActivated ? 1 : 0;
				return true;

			case GunManagerStateVariables.OverHeated:
				// Both overheating variables report 1 only when the current gun is overheated and
				// set to idle while overheated.
				numericValue = (OverHeated && IdleWhenOverHeated ) ? 1 : 0;
				return true;
				
			case GunManagerStateVariables.IdleWhenOverHeated:
				numericValue = (OverHeated && IdleWhenOverHeated) ? 1 : 0;
				return true;

			default:
				return base.GetNumericVariableValue(index, out numericValue);
		}
	}
	
	public void UnEquip( bool onlyPiecesThatDifferFromConfig )
	{
		// Cancelling first keeps a pending load from filling a slot again after it is cleared.
		// With onlyPiecesThatDifferFromConfig true, a gun whose object name equals the configured
		// asset name is kept.
		SingletonMonoBehavior<Loader>.Instance.Cancel(LoadComplete);
		if( gun != null )
		{
			for( int i = 0; i < gun.Length; ++i )
			{
				if( gun[i] != null && ( !onlyPiecesThatDifferFromConfig || gun[i].name != gunBundleDetails[i].gunBundleDetails.assetName ))
				{
					UnEquipGun( i );
				}
			}
		}
	}
	
	private void UnEquipGun( int index )
	{
		if( gun != null && index < gun.Length && gun[index] != null )
		{
			// A Gun shared with another slot is not destroyed; only this slot's reference is
			// cleared.
			bool destroy = true;
			for( int i = 0; i < gun.Length; ++i )
			{
				if( index != i && gun[index] == gun[i] )
				{
					destroy = false;
					break;
				}
			}
			if( destroy )
			{
				// After its parts are detached and destroyed, the gun's object is handed to the
				// Loader for destruction if the slot still holds it.
				gun[index].DetachGuns();
				gun[index].DestroyGuns();
				if( gun[index] != null )
				{
					SingletonMonoBehavior<Loader>.Instance.DestroyObject(gun[index].gameObject);
				}
			}
			gun[index] = null;
		}
	}
	
	public void ApplyEditorConfig()
	{
		// Null entries and entries beyond the runtime array are skipped; only the bundle details
		// are copied, through Assign.
		if(editorGunBundleDetails != null)
		{
			for(int i = 0; i < editorGunBundleDetails.Length; ++i)
			{
				if(i < gunBundleDetails.Length && editorGunBundleDetails[i] != null)
				{
					gunBundleDetails[i].gunBundleDetails.Assign(editorGunBundleDetails[i].gunBundleDetails);
				}
			}
		}
	}
	
	public void Configure( InventoryManager inventory, List<InventoryItem> gunItems)
	{
		
		// Counts the items equipped to the player, in the loop below. IsLoadComplete
		// compares against this count.
		numGunsToLoad = 0;
		numGunsLoaded = 0;
		
		// Every slot is cleared first, so a slot with no equipped item ends with null details and
		// level 0, which Load treats as a gun to remove.
		for(int i = 0; i < GunManager.NumGuns; ++i)
		{
			gunBundleDetails[i].gunBundleDetails = null;
			gunBundleDetails[i].gunAttachmentBundleDetails = null;
			gunLevel[i] = 0;
		}
		
			
		foreach( InventoryItem item in gunItems) 
		{
			if( item.IsEquippedToPlayer() )
			{
				numGunsToLoad++;
				// EquippedIndex picks the slot and has to be below NumGuns.
				int index = item.EquippedIndex;
				gunInventoryItem[index] = item;
				gunBundleDetails[index].gunBundleDetails = GameApp.Instance.ItemDataManager.GetItem(item.ItemId).itemDetails;
				gunLevel[index] = item.level;
				// Attachment positions 0 to 2 are always listed, even when empty, so the
				// attachment config and level arrays both have length 3; an empty position keeps
				// level 0.
				List<InventoryItem> itemAttachments = new List<InventoryItem>();
				itemAttachments.Add(item.GetEquippedItemAtIndex(0));
				itemAttachments.Add(item.GetEquippedItemAtIndex(1));
				itemAttachments.Add(item.GetEquippedItemAtIndex(2));
				gunBundleDetails[index].gunAttachmentBundleDetails = itemAttachments.ToArray();
				attachmentLevel[index] = new int[itemAttachments.Count];
				for(int i = 0; i < itemAttachments.Count; ++i) {
					if(itemAttachments[i] != null) {
						attachmentLevel[index][i] = itemAttachments[i].level;
					}
				}
			}
		}
	}
	
	public void Load()
	{
		// Callbacks still pending from an earlier Load are cancelled before new requests go out.
		SingletonMonoBehavior<Loader>.Instance.Cancel(LoadComplete);
		for(int i = 0; i < gunBundleDetails.Length; ++i)
		{
			Gun.LoadingConfiguration currentConfig = gunBundleDetails[i];
			bool load = false;
			if( currentConfig.gunBundleDetails != null && currentConfig.gunBundleDetails.IsValid() )
			{
				// A slot is reloaded only when it is empty or its object's name differs from the
				// configured asset name; otherwise it counts as loaded now. The slot index travels
				// to LoadComplete as asset info.
				if( gun[i] == null || gun[i].name != currentConfig.gunBundleDetails.assetName )
				{
					SingletonMonoBehavior<Loader>.Instance.LoadObject(currentConfig.gunBundleDetails, LoadComplete, false, i);
					load = true;
				} else {
					numGunsLoaded++;
				}
			}
			// A slot that still holds a gun but has no configuration is emptied, and if it was
			// current, SwitchGun tries to move to the other slot.
			if( gun[i] != null && currentConfig.gunBundleDetails == null)
			{
				UnEquipGun( i );
				if( currentGunIndex == i )
				{
					SwitchGun();
				}
			}
			// Guns that are not reloaded still get the slot's attachment configuration; reloaded
			// ones get it in LoadComplete.
			if( !load && gun[i] != null )
			{
				gun[i].LoadAttachments(gunBundleDetails[i].gunAttachmentBundleDetails);
			}
		}
		
	}

	private void LoadComplete(GameObject gunObject, System.Object assetInfo)
	{
		if(gunObject != null)
		{
			// The slot index passed by Load comes back as assetInfo; an out-of-range index
			// destroys the object unused.
			int slotIdx = (int)assetInfo;
			if(slotIdx < 0 || slotIdx >= gunBundleDetails.Length)
			{
				SingletonMonoBehavior<Loader>.Instance.DestroyObject(gunObject);
				return;
			}
			
			// The old gun in the slot is released before the new one is assigned.
			UnEquipGun( slotIdx );
			
			SingletonClass<QualityManager>.Instance.Process( gunObject );
			// Without a Gun component, the object is destroyed and this load is never counted, so
			// IsLoadComplete stays false.
			if( !AssignGunToSlot( gunObject, slotIdx ) )
			{
				return;
			}

			gun[slotIdx].AttachGuns(gunAttachmentNode, gameObject);
			gun[slotIdx].LoadAttachments(gunBundleDetails[slotIdx].gunAttachmentBundleDetails);

			// Slots that hold a gun have their textures switched; each empty slot is given this
			// same gun, so with one equipped item both slots share it.
			for( int i = 0; i < gun.Length; ++i )
			{
				if( gun[i] != null )
				{
					SingletonClass<QualityManager>.Instance.SwitchToOptimizedOrFullTextures( gun[i].gameObject, "Gun" );
				} else {
					AssignGunToSlot( gunObject, i );
				}
			}
			
			// Shows every slot holding the current gun and hides the rest;
			// toggleVisibilityOnEnabled then sets the current gun's visibility by enabled state.
			SetCurrentGunVisible();
			
			if( toggleVisibilityOnEnabled )
			{
				SetGunVisibility( enabled );
			}
			// Only the gun in the current slot, which may be shared, is equipped. The other slot is
			// equipped when it is switched to.
			if( gun[currentGunIndex] == gun[slotIdx] )
			{
				Equip();
			}
			numGunsLoaded++;
		}
	}
	
	public bool IsLoadComplete()
	{
		// Two equipped items, one already present at Load and one delivered by LoadComplete, give
		// 2 == 2.
		return numGunsLoaded == numGunsToLoad;
	}

	private bool AssignGunToSlot( GameObject gunObject, int slotIdx )
	{
		// A missing Gun component leaves the slot null and destroys the object; the targeting
		// interface is passed on only when it is set.
		gun[slotIdx] = gunObject.GetComponent<Gun>();
		if(gun[slotIdx] == null)
		{
			SingletonMonoBehavior<Loader>.Instance.DestroyObject(gunObject);
			return false;
		}
		if(targetingInterface != null)
		{
			gun[slotIdx].TargetingInterface = targetingInterface;
		}
		return true;
	}
	
	public int GetGunAttachmentCount()
	{
		if( gun[currentGunIndex] != null )
		{
			return gun[currentGunIndex].AttachmentCount;
		}
		return 0;
	}
	
	public float GetGunAttachmentCoolDownRemaining(Gun.AttachmentIndexes slotIdx)
	{
		return gun[currentGunIndex].GetGunAttachmentCoolDownRemaining(slotIdx);
	}
	
	public float GetGunAttachmentCoolDown(Gun.AttachmentIndexes slotIdx)
	{
		return gun[currentGunIndex].GetGunAttachmentCoolDown(slotIdx);
	}
	
	public float GetGunAttachmentExclusiveDuration(Gun.AttachmentIndexes slotIdx)
	{
		return gun[currentGunIndex] != null ? gun[currentGunIndex].GetGunAttachmentExclusiveDuration(slotIdx) : 0f;
	}
	
	public float ActivateGunAttachment(Gun.AttachmentIndexes slotIdx)
	{
		float coolDown = 0.0f;
		if( CanActivateGunAttachment( slotIdx ) )
		{
			// Returns the cooldown the gun reports, or 0 when activation is not allowed.
			coolDown = gun[currentGunIndex].ActivateGunAttachment(slotIdx);

			attachmentActivated = true;
		}
		return coolDown;
	}
	
	public bool CanActivateGunAttachment(Gun.AttachmentIndexes slotIdx)
	{
		// Attachments cannot be fired with the current slot empty or during a switch, and a
		// cooldown must be exactly 0 before one can fire again.
		return enabled && !switchingGun && gun[currentGunIndex] != null && gun[currentGunIndex].GetGunAttachmentCoolDownRemaining(slotIdx) == 0;
	}
	
	public void SetInitialGunIndex(int index)
	{
		// Sets the slot directly, without switching, showing or equipping.
		currentGunIndex = index;
	}
	
	public int GetCurrentGunIndex()
	{
		return currentGunIndex;
	}
	
	public void SetCurrentGunIndex(int index)
	{
		// The index is only compared; SwitchGun tries the next slot, which with two slots is the
		// other one. With current 0 and index 1, SwitchGun moves to 1 if that slot has a gun.
		if( currentGunIndex != index )
		{
			SwitchGun();
		}
	}
	
	public bool SwitchGun()
	{
		if( enabled && gun != null )
		{
			// previousGunIndex is updated even when no switch follows, and any attack stops before
			// the index changes.
			previousGunIndex = currentGunIndex;
			if( Attacking )
			{
				StopAttacking();
			}
			// While a switch is in progress nothing changes and true is returned.
			if( switchingGun == false )
			{
				// Slots are cycled in order and wrap, so with NumGuns 2 slot 1 goes to slot 0; an
				// empty target slot cancels the move.
				currentGunIndex++;
				
				if(currentGunIndex == NumGuns)
				{
					currentGunIndex = 0;
				}

				if(gun[currentGunIndex] == null)	// is there anything in that slot?
				{
					currentGunIndex = previousGunIndex;
				}
				if ( currentGunIndex != previousGunIndex )
				{
					// Only a real slot change raises switchingGun and, during a mission, logs an
					// analytics event with the names of slot 0's and slot 1's guns, player health
					// and profile level.
					switchingGun = true;
					
					if(GameplayManager.MissionActive)
					{
						string prev = gun[0] ? gun[0].name : "Empty";
						string curr = gun[1] ? gun[1].name : "Empty";
						string hlth = "0";
						if(SingletonClass<EntityManager>.Instance.Player != null)
							hlth = SingletonClass<EntityManager>.Instance.Player.Health.ToString();
						AnalyticsWrapper.LogEvent("Player_Switch_Weapons", prev, curr, SingletonClass<GameSettings>.Instance.GetProgressFlurryString(),
													hlth.ToString(), GameApp.Instance.ProfileManager.PlayerProfile.Level.ToString());
						GameApp.Instance.PostFlurryEvent("Player_Switch_Weapons");
					}
				}
				// Without a resolved hide state, the show sequence runs at once, even when the
				// slot did not change.
				if( stateIndexHideWeapon == -1 )
				{
					OnShowGunBeginListener();
				}
			}
		}
		return switchingGun;
	}

	
	
	private void SetCurrentGunVisible()
	{
		Gun theCurrentGun = gun[currentGunIndex];
		for( int i = 0; i < GunManager.NumGuns; ++i )
		{
			// Every slot holding the current Gun is shown, so a shared gun stays visible.
			SetGunVisibility(gun[i] == theCurrentGun, i );
		}
	}
	
	public void SetGunVisibility(bool vis)
	{
		SetGunVisibility( vis, currentGunIndex );
	}
	
	private void SetGunVisibility(bool vis, int index)
	{
		if( gun[index] != null )
		{
			gun[index].SetGunVisibility(vis);
		}
	}
	
	public void SetGunsActive(bool active)
	{
		for( int i = 0; i < GunManager.NumGuns; ++i )
		{
			if( gun[i] != null )
			{
				gun[i].SetGunActive(active);
			}
		}
	}
	
	private void OnShowGunBeginListener()
	{
		SetCurrentGunVisible();
		// Equip runs at the start of the show state; without a resolved show state, the completion
		// step follows at once.
		Equip();
		if( stateIndexShowWeapon == -1 )
		{
			OnShowGunCompleteListener();
		}
	}
	
	private void OnShowGunCompleteListener()
	{
		// Clearing switchingGun allows switching and attachments again before the current gun is
		// reported.
		switchingGun = false;
		if( GunChangedEvent != null )
		{
			GunChangedEvent( gun[ currentGunIndex ] );
		}
	}	
	
	public void Equip()
	{
		if( gun[currentGunIndex] == null ) return;
		
		// When the current slot has no configuration of its own, levels and shield color come from
		// a slot that shares the same Gun and has one; if slot 1 has no config but holds slot 0's
		// gun, dataIndex becomes 0.
		int dataIndex = currentGunIndex;
		for( int i = 0; i < gun.Length && !SlotHasOwnConfig( dataIndex ); ++i )
		{
			if( gun[i] == gun[currentGunIndex] && SlotHasOwnConfig( i ) )
			{
				dataIndex = i;
			}
		}
		
		LevelController levelController = gun[currentGunIndex].GetComponent<LevelController>();
		if(levelController)
		{
			levelController.level = gunLevel[dataIndex];
			levelController.ApplyLevel();
		}
		
		int gunAttachements = gun[currentGunIndex].AttachmentCount;
		for(int i = 0; i < gunAttachements; ++i)
		{
			GunAttachment attachment = gun[currentGunIndex].GetAttachment(i);
			if(attachment != null) {
				attachment.Owner = Owner;
				LevelController attachmentLevelController = attachment.GetComponent<LevelController>();
				// Attachments past the end of the level array keep their current level.
				if(attachmentLevelController != null && i < attachmentLevel[dataIndex].Length) {
					attachmentLevelController.level = attachmentLevel[dataIndex][i];
				}
			}
		}

		gun[currentGunIndex].Owner = Owner;
		
		if(gunInventoryItem[dataIndex] != null) 
		{
			gun[currentGunIndex].ShieldRingLayer = (ShieldRingLayerType)gunInventoryItem[dataIndex].shieldColor;
		}

		if( ownerSM != null )
		{
			// The previous gun's overrides are cleared before this gun's override, given its
			// firing cycle time, is applied and the animations played.
			ownerSM.ClearAnimationOverrides();
			AnimationOverride animOverride = gun[currentGunIndex].GetComponent<AnimationOverride>();
			if( animOverride != null )
			{
				float gunCycleTime = gun[currentGunIndex] != null ? gun[currentGunIndex].FiringCycleTime : 0.0f;
				animOverride.Apply(ownerSM, gunCycleTime);
			}
			ownerSM.PlayAnimations();
		}
		
		if(	modAggregator != null )
		{
			// The old speed modification is removed, and a new one with a single percentage speed
			// entry set to the gun's normal speed modifier replaces it.
			if( gunPlayerSpeedModification != null )
			{
				modAggregator.RemovePerformanceModification( gunPlayerSpeedModification );
			}
			gunPlayerSpeedModification = new PerformanceModification();
			gunPlayerSpeedModification.persistentModifications = new PerformanceModification.PerformanceModificationInfo[1];
			gunPlayerSpeedModification.persistentModifications[0] = new PerformanceModification.PerformanceModificationInfo();
			gunPlayerSpeedModification.persistentModifications[0].type = PerformanceModification.PerformanceModificationType.Percentage;
			gunPlayerSpeedModification.persistentModifications[0].category = PerformanceModification.PerformanceModificationCategory.Speed;
			gunPlayerSpeedModification.persistentModifications[0].modification = gun[currentGunIndex].playerSpeedModifier;
			modAggregator.ApplyPerformanceModification( gunPlayerSpeedModification );
		}
	}
	
	private bool SlotHasOwnConfig( int index )
	{
		// True only for a non-null configuration that reports itself valid.
		return gunBundleDetails[index].gunBundleDetails != null && gunBundleDetails[index].gunBundleDetails.IsValid();
	}
	
	public void SetHarmless(bool harmless)
	{
		for( int i = 0; i < GunManager.NumGuns; ++i )
		{
			if( gun[i] != null )
			{
				gun[i].SetHarmless(harmless);
			}
		}
	}
	
	public Gun GetGun( int index )
	{
		// Indices at or above NumGuns return null.
		return index < gun.Length ? gun[index] : null;
	}
	
	public ShieldRingLayerType GetGunShieldLayer()
	{
		return gun[currentGunIndex] != null ? gun[currentGunIndex].ShieldRingLayer : ShieldRingLayerType.None;
	}
}
