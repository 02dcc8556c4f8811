using System.Collections.Generic;
using UnityEngine;
using System;

[UnityEngine.AddComponentMenu("Scripts/Combat/Gun")]
public class Gun : AttackBehaviorInterface
{
    // Handedness values
    public enum HANDEDNESS
    {
        RIGHT_HAND,
        LEFT_HAND,
        BOTH_HANDS
    }
    /// <summary>
    /// Used as an index into the hand node array passed to AttachGuns, so RIGHT_HAND, LEFT_HAND and
    /// BOTH_HANDS must stay in that order and the array must hold at least BOTH_HANDS + 1 entries
    /// when it is chosen.
    /// </summary>
    public HANDEDNESS handedness;

    // Null or a list of gun objects attached to this for multiple versions.
    public GameObject[] multiGunList;

    // True when there is no need to load more data
    public bool minimalLoading;
    // Indexes for the exposed state variables associated with this state machine
    protected enum GunStateVariables
    {
        Shooting,
        OverHeated,
        IdleWhenOverHeated,
        /// <summary>
        /// Count of exposed variables; every new state variable must go above this entry or
        /// ExposedVariablesCount and GetVariableIndex will miss it.
        /// </summary>
        VariableCount
    }

    // Attachment structure
    [System.Serializable]
    public class Attachment
    {
        public Loader.BundleDetails attachmentBundleDetails;
        public Transform attachmentTransform;
    }

    public enum AttachmentIndexes
    {
        Attachment0,
        Attachment1,
        Attachment2,
        Attachment3,
        /// <summary>
        /// Slot count marker, not a real slot; the slot accessors below check it against the
        /// attachments length and return defaults when it is out of range.
        /// </summary>
        Attachment_Max
    }

    // List of gun attachment locations available.
    [HideInInspector]
    public Attachment[] attachmentsRefs;
    private GunAttachment[] attachments;


    private TargetingBehaviorInterface targetingInterface;
    /// <summary>
    /// Setting the targeting pushes it to every firing component, but attachments only take it when
    /// they finish loading, so set this before LoadAttachments for the attachments to receive it.
    /// </summary>
    public override TargetingBehaviorInterface TargetingInterface
    {
        set
        {
            this.targetingInterface = value;
            for (int a = 0; a < attackInterfaces.Length; a++)
                attackInterfaces[a].TargetingInterface = targetingInterface;
        }
        get
        {
            return targetingInterface;
        }
    }

    public bool restrictAngleAdjustToYAxis = true;

    // This is the direction the gun should fire in if other than the normal transform.forward
    public bool useOwnerDirectionForFiring = true;

    /// <summary>
    /// True when any single firing component is attacking.
    /// </summary>
    public override bool Attacking
    {
        get
        {
            for (int a = 0; a < attackInterfaces.Length; a++)
            {
                if (attackInterfaces[a].Attacking)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// True when any single firing component is overheated, so one hot barrel reports the whole gun
    /// as overheated.
    /// </summary>
    public override bool OverHeated
    {
        get
        {
            for (int a = 0; a < attackInterfaces.Length; a++)
            {
                if (attackInterfaces[a].OverHeated)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Longest cycle among the firing components, or 0 when there are none (for example with
    /// minimalLoading).
    /// </summary>
    public float FiringCycleTime
    {
        get
        {
            float time = 0.0f;
            for (int a = 0; a < attackInterfaces.Length; a++)
            {
                if (time < attackInterfaces[a].FiringCycleTime)
                {
                    time = attackInterfaces[a].FiringCycleTime;
                }
            }
            return time;
        }
    }

    #region LoadingConfiguration
    [System.Serializable] 
    public class LoadingConfiguration
    {
        public Loader.BundleDetails gunBundleDetails;
        public InventoryItem[] gunAttachmentBundleDetails;
    }
    #endregion

    public float playerSpeedModifier = 1.0f;
    public float playerSpeedAttackModifier = 1.0f;

    // Multigun attributes
    public int MultiGunCount
    {
        get { return multiGunList != null ? multiGunList.Length : 0; }
    }

    // Attachment attributes.
    public int AttachmentSlotCount
    {
        get { return attachments != null ? attachments.Length : 0; }
    }

    public bool idleWhenOverHeated = true;
    public bool IdleWhenOverHeated
    {
        get { return idleWhenOverHeated; }
    }

    public int AttachmentCount
    {
        get
        {
            int count = 0;
            if (attachments != null)
            {
                foreach (var item in attachments)
                {
                    if (item != null)
                        count++;
                }
            }

            return count;
        }
    }

    /// <summary>
    /// No bounds or null check; throws if attachments were never loaded or were just unequipped,
    /// and returns null for an empty slot.
    /// </summary>
    public GunAttachment GetAttachment(int index)
    {
        return attachments[index];
    }

    private BulletFireBehavior[] attackInterfaces;

    // Manage renderers for this level of detail
    private RendererManager rendererManager;
    public RendererManager RendererMgr
    {
        get { return rendererManager; }
    }

    /// <summary>
    /// Keeps the gun's own damage info and each firing component's copy in step; attachments are
    /// not updated here.
    /// </summary>
    public ShieldRingLayerType ShieldRingLayer
    {
        set
        {
            damageInfo.shieldRingType = value; 
            for (int a = 0; a < attackInterfaces.Length; a++)
            {
                attackInterfaces[a].damageInfo.shieldRingType = damageInfo.shieldRingType;
            }
        }
        get { return damageInfo.shieldRingType; }
    }

    /// <summary>
    /// Perform the initialization for this object
    /// </summary>
    private void Awake()
    {
        // Minimal loading leaves an empty firing list, so every loop over attackInterfaces becomes
        // a no-op and the gun never fires.
        if (minimalLoading)
        {
            attackInterfaces = new BulletFireBehavior[0];
            rendererManager = new RendererManager();
        }
        else
        {
            attackInterfaces = GetComponents<BulletFireBehavior>();
            for (int a = 0; a < attackInterfaces.Length; a++)
            {
                attackInterfaces[a].restrictAngleAdjustToYAxis = restrictAngleAdjustToYAxis;
            }

            rendererManager = new RendererManager();
                rendererManager.UpdateOffSceenSkinnedMeshes = false;
                rendererManager.ClearPfxOnInvisible = true;
                // A single gun renders itself; with multiple guns only the listed objects are
                // registered, not this object. multiGunList must be non-null here, since Length is
                // read directly.
                if (multiGunList.Length == 0)
                {
                    rendererManager.AddRendererObject(gameObject, SingletonClass<QualityManager>.Instance.GetQuality() > QualityManager.Quality.LOW_RES, true);
                }
                else
                {
                    for (int a = 0; a < multiGunList.Length; a++)
                    {
                        rendererManager.AddRendererObject(multiGunList[a], SingletonClass<QualityManager>.Instance.GetQuality() > QualityManager.Quality.LOW_RES, true);
                    }
                }
        }
    }

    /// <summary>
    /// Perform the shutdown process for this object
    /// </summary>
    private void OnDestroy()
    {
        // Cancel pending attachment loads first so LoadComplete cannot run on a destroyed gun.
        SingletonMonoBehavior<Loader>.Instance.Cancel(LoadComplete);
        DestroyGuns();
    }

    /// <summary>
    /// This function starts the firing process.
    /// </summary>
    public override void StartAttacking()
    {
        for (int a = 0; a < attackInterfaces.Length; a++)
        {
            attackInterfaces[a].StartAttacking();
        }
    }

    public override void StartAttacking(Vector3 direction)
    {
        for (int a = 0; a < attackInterfaces.Length; a++)
        {
            attackInterfaces[a].StartAttacking(direction);
        }
    }

    /// <summary>
    /// This function stops the firing process.
    /// </summary>
    public override void StopAttacking()
    {
        for (int a = 0; a < attackInterfaces.Length; a++)
        {
            attackInterfaces[a].StopAttacking();
        }
    }

    /// <summary>
    /// This function returns true if the gun can attack and otherwise false.
    /// </summary>
    public override bool CanAttack()
    {
        // All components must be ready: one that cannot attack blocks the gun. With no components
        // this returns true.
        for (int a = 0; a < attackInterfaces.Length; a++)
        {
            if (attackInterfaces[a].CanAttack() == false)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// This function is used to update any reload or charge or other inactive time work.
    /// </summary>
    public override void InactiveUpdate()
    {
        for (int a = 0; a < attackInterfaces.Length; a++)
        {
            attackInterfaces[a].InactiveUpdate();
        }
    }

    /// <summary>
    /// Create and send a damage payload to be used for collision detection.
    /// </summary>
    public override DamagePayload GetDamagePayload()
    {
        // The gun itself carries no payload; damage comes from the firing components.
        return null;
    }

    /// <summary>
    /// Attach the gun to the specified node for the character.
    /// </summary>
    public void AttachGuns(Transform[] handNode, GameObject owner)
    {
        Actor actor = owner.GetComponent<Actor>();

        for (int a = 0; a < attackInterfaces.Length; a++)
        {
            attackInterfaces[a].Owner = actor;
            // A null node leaves each firing component to use its own direction instead of the
            // owner's facing.
            attackInterfaces[a].firingDirectionNode = useOwnerDirectionForFiring ? owner.transform : null;
        }

        if (multiGunList.Length == 0)
        {
            AttachGun(gameObject, handNode[(int)handedness], owner);
        }
        else
        {
            // The root object follows the owner while each multi gun goes to its own hand, taken
            // by position in the list, so handNode needs at least as many entries as multiGunList.
            transform.parent = owner.transform;

            for (int a = 0; a < multiGunList.Length; a++)
            {
                AttachGun(multiGunList[a], handNode[a], owner);
            }
        }
    }

    // Internal attach function
    private void AttachGun(GameObject gun, Transform node, GameObject owner)
    {
        gun.transform.parent = node;
        gun.transform.localPosition = Vector3.zero;
        gun.transform.localRotation = Quaternion.identity;
        // Compensates for the hand's world scale, e.g. a unit gun on a node with lossy scale 0.5
        // becomes 0.5 locally.
        gun.transform.localScale = Vector3.Scale(gun.transform.localScale, gun.transform.parent.lossyScale);

        // Puts the gun meshes on the owner's layer so they render and cull with the character.
        rendererManager.SetMeshRendererLayer(owner.layer);
    }

    /// <summary>
    /// Detach the gun from its node.
    /// </summary>
    public void DetachGuns()
    {
        if (multiGunList.Length == 0)
        {
            transform.parent = null;
        }
        else
        {
            transform.parent = null;

            for (int a = 0; a < multiGunList.Length; a++)
            {
                if (multiGunList[a] != null)
                {
                    multiGunList[a].transform.parent = null;
                }
            }
        }
    }

    /// <summary>
    /// Attach all the gun attachments.
    /// </summary>
    public void LoadAttachments(InventoryItem[] attachmentItems)
    {
        // Old attachments are destroyed and pending loads cancelled before new ones start, so late
        // callbacks from an earlier request cannot fill the new slots.
        UnEquipAttachments();

        SingletonMonoBehavior<Loader>.Instance.Cancel(LoadComplete);

        if(attachmentItems != null)
        {
            // Slot i takes item i; extra items beyond the slot count are ignored and missing or
            // empty items clear the slot. A null item array keeps the previous bundle details.
            for (int i = 0; i < attachmentsRefs.Length; i++)
            {
                Attachment attach = attachmentsRefs[i];

                if (i < attachmentItems.Length && attachmentItems[i] != null && attachmentItems[i].ItemData != null)
                {
                    attach.attachmentBundleDetails = attachmentItems[i].ItemData.itemDetails;
                }
                else
                {
                    attach.attachmentBundleDetails = null;
                }
            }
        }

        if (attachmentsRefs != null)
        {
            // A fresh array of empty slots; LoadComplete fills them by the index passed as asset
            // info.
            attachments = new GunAttachment[attachmentsRefs.Length];
            for (int i = 0; i < attachmentsRefs.Length; i++)
            {
                Attachment attach = attachmentsRefs[i];

                if (attach.attachmentBundleDetails != null)
                {
                    // The slot index travels as the asset info so the callback knows where to
                    // mount the object.
                    SingletonMonoBehavior<Loader>.Instance.LoadObject(attach.attachmentBundleDetails, LoadComplete, false, i);
                }
            }
        }
    }
    // Internal load complete function.
    private void LoadComplete(GameObject attachmentObj, object assetInfo)
    {
        if (attachmentObj != null)
        {
            // The asset info is always the boxed slot index passed in LoadAttachments.
            int index = (int)assetInfo;
            GunAttachment gunAttachment = attachmentObj.GetComponent<GunAttachment>();
            if (gunAttachment != null)
            {
                Attachment attach = attachmentsRefs[index];
                // Accept only into a slot still empty and still wanting an attachment; otherwise
                // the object is not mounted.
                if (attachments[index] == null && attach.attachmentBundleDetails != null)
                {
                    attachmentObj.transform.parent = attach.attachmentTransform;
                    attachmentObj.transform.localPosition = Vector3.zero;
                    attachmentObj.transform.localRotation = Quaternion.identity;
                    attachmentObj.transform.localScale = Vector3.Scale(attachmentObj.transform.localScale, attachmentObj.transform.parent.lossyScale);
                    // A gun that is hidden or inactive keeps a newly arrived attachment inactive
                    // too.
                    if (gameObject.active == false)
                    {
                        gunAttachment.gameObject.active = false;
                    }

                    if (gunAttachment.AttackInterface != null)
                    {
                        gunAttachment.AttackInterface.TargetingInterface = targetingInterface;
                    }
                    attachments[index] = gunAttachment;
                    rendererManager.AddRendererObject(gunAttachment.gameObject, SingletonClass<QualityManager>.Instance.GetQuality() > QualityManager.Quality.LOW_RES, true);

                    // Optimize content for lower quality
                    SingletonClass<QualityManager>.Instance.SwitchToOptimizedOrFullTextures(gunAttachment.gameObject, "Attachments");
                }
            }

            // Objects without a GunAttachment component are destroyed here.
            if (gunAttachment == null || index == attachmentsRefs.Length)
            {
                SingletonMonoBehavior<Loader>.Instance.DestroyObject(attachmentObj);
            }           
        }
    }

    /// <summary>
    /// Deattach the gun attachments.
    /// </summary>
    public void UnEquipAttachments()
    {
        // Slots become null afterwards, so code that reads attachments without a null check throws
        // until LoadAttachments runs again.
        if (attachments != null)
        {
            foreach (var item in attachments)
            {
                if (item != null)
                {
                    item.transform.parent = null;
                    rendererManager.RemoveRendererObject(item.gameObject);
                    SingletonMonoBehavior<Loader>.Instance.DestroyObject(item.gameObject);
                }
            }

            attachments = null;
        }
    }

    /// <summary>
    /// Destroy the attachments and the extra gun objects of this gun.
    /// </summary>
    public void DestroyGuns()
    {
        SingletonMonoBehavior<Loader>.Instance.Cancel(LoadComplete);

        UnEquipAttachments();

        for (int a = 0; a < multiGunList.Length; a++)
        {
            if (multiGunList[a] != null)
            {
                SingletonMonoBehavior<Loader>.Instance.DestroyObject(multiGunList[a]);
            }
        }

        rendererManager.Clear();
    }

    // Basic control over the guns main behavior
    /// <summary>
    /// This function is to set whether to show the gun or not.
    /// </summary>
    public void SetGunVisibility(bool vis)
    {
        rendererManager.SetVisibility(vis);
    }

    public void SetGunActive(bool active)
    {
        gameObject.active = active;
        foreach (var gunItem in multiGunList)
        {
            if (gunItem != null)
            {
                gunItem.active = active;
            }
        }

        // Set exclusive attachments active or inactive
        if (attachments != null)
        {
            foreach (var attach in attachments)
            {
                if (attach != null)
                {
                    attach.gameObject.active = active;
                }
            }
        }
    }

    /// <summary>
    /// Start the attachment functions.
    /// </summary>  
    public float ActivateGunAttachment(AttachmentIndexes slotIdx)
    {
        // Returns the full remaining lockout when activation succeeds, and 0 when the slot is
        // empty or still cooling down.
        if (attachments != null && (int)slotIdx < attachments.Length && attachments[(int)slotIdx] != null)
        {
            if (attachments[(int)slotIdx].Activate() == true)
            {
                return attachments[(int)slotIdx].CoolDownTime;
            }
        }
        return 0.0f;
    }

    
    /// <summary>
    /// Sums the remaining active and cooldown time, not the configured cooldown.
    /// </summary>
    public float GetGunAttachmentCoolDownRemaining(AttachmentIndexes slotIdx)
    {
        if (attachments != null && (int)slotIdx < attachments.Length && attachments[(int)slotIdx] != null)
        {
            return attachments[(int)slotIdx].CoolDownTime;
        }
        return 0.0f;
    }

    /// <summary>
    /// Full cycle length, active plus cooldown; 1 for an empty slot, presumably so callers dividing
    /// by it never get zero.
    /// </summary>
    public float GetGunAttachmentCoolDown(AttachmentIndexes slotIdx)
    {
        if (attachments != null && (int)slotIdx < attachments.Length && attachments[(int)slotIdx] != null)
        {
            return attachments[(int)slotIdx].activationDuration + attachments[(int)slotIdx].coolDownTime;
        }
        return 1.0f;
    }

    public float GetGunAttachmentExclusiveDuration(AttachmentIndexes slotIdx)
    {
        if (attachments != null && (int)slotIdx < attachments.Length && attachments[(int)slotIdx] != null)
        {
            return attachments[(int)slotIdx].exclusiveDuration;
        }
        return 1.0f;
    }

    public string GetGunAttachmentName(AttachmentIndexes slotIdx)
    {
        if (attachments != null && (int)slotIdx < attachments.Length && attachments[(int)slotIdx] != null)
        {
            return attachments[(int)slotIdx].name;
        }
        return "Empty";
    }

    /// <summary>
    /// Set whether or not to disarm bullets.
    /// </summary>
    public void SetHarmless(bool isHarmless)
    {
        this.harmless = isHarmless;
        for (int a = 0; a < attackInterfaces.Length; a++)
        {
            attackInterfaces[a].harmless = isHarmless;
        }
        // Throws when attachments is null, for example before LoadAttachments or after
        // UnEquipAttachments.
        for (int a = 0; a < attachments.Length; a++)
        {
            if (attachments[a] != null && attachments[a].AttackInterface != null)
            {
                attachments[a].AttackInterface.harmless = isHarmless;
            }
        }
    }

       #region ExposedState
    /// <summary>
    /// Returns the number of exposed variables that we have in our state machine. Used for
    /// the debug state inspector or other means of runtime query/edit.
    /// </summary>
    public override int ExposedVariablesCount
    {
        get { return (int)GunStateVariables.VariableCount;}
    }

    /// <summary>
    /// Returns the name of the associated variables that we have. Used for the debug 
    /// state inspector or other means of runtime query/edit.
    /// </summary>
    public override string GetVariableName(int index)
    {
        return ((GunStateVariables)index).ToString();
    }

    /// <summary>
    /// Returns the index of the associated variable given the associated name.
    /// </summary>
    public override int GetVariableIndex(string variableName)
    {
        for (int a = 0; a < (int)GunStateVariables.VariableCount; a++)
        {
            if (((GunStateVariables)a).ToString() == variableName)
            {
                return a;
            }
        }
        // An unknown name maps to 0, the same as Shooting.
        return 0;
    }

    /// <summary>
    ///Returns the appropriate variable type for the variable index.
    /// </summary>
    public override System.Type GetVariableType(int index)
    {
        GunStateVariables enumVal = (GunStateVariables)index;
        switch (enumVal)
        {
            case GunStateVariables.Shooting:
            case GunStateVariables.OverHeated:
            case GunStateVariables.IdleWhenOverHeated:
                return typeof(int);
        }
        return base.GetVariableType(index);
    }

    /// <summary>
    /// Returns the value as a numeric type that corresponds to the type of the float.
    /// </summary>
    public override bool GetNumericVariableValue(int index, out float numericValue)
    {
        numericValue = 0.0f;

        return base.GetNumericVariableValue(index, out numericValue);
    }

    /// <summary>
    /// Returns the value as a numeric type that corresponds to the type of the int.
    /// </summary>
    public override bool GetNumericVariableValue(int index, out int numericValue)
    {
        numericValue = 0;

        // Set default values for every viarable that we know about
        switch ((GunStateVariables)index)
        {
            case GunStateVariables.Shooting:
                // Booleans are reported as 1 or 0, matching the int type given by GetVariableType.
                numericValue = Attacking ? 1 : 0;;
                return true;
            case GunStateVariables.OverHeated:
                numericValue = OverHeated ? 1 : 0;;
                return true;
            case GunStateVariables.IdleWhenOverHeated:
                numericValue = IdleWhenOverHeated ? 1 : 0;;
                return true;
        }
        return base.GetNumericVariableValue(index, out numericValue);
    }
    #endregion
}
