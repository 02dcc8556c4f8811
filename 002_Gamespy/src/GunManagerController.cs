/*
 * Runs one configured action on the GunManager of the same object, found in Awake, each time this
 * component is enabled.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Combat/GunManagerController")]
public class GunManagerController : StateBehavior 
{
	public enum GunManagerAction
	{
		InvalidAction = -1,
		SwitchGun,
		SwitchToFirstGun,
		ActivateAttachment0,
		ActivateAttachment1,
		ActivateAttachment2,
		ActivateAttachment3,
	}
	
	private GunManager manager;

	/// <summary>
	/// InvalidAction matches no case, so enabling then does nothing.
	/// </summary>
	public GunManagerAction actionOnEnable = GunManagerAction.InvalidAction;

	void Awake() 
	{
		manager = GetComponent<GunManager>();
	}
	
	void OnEnable() 
	{
		if( manager != null )
		{
			ProcessAction(actionOnEnable);
		}
	}
	
	void ProcessAction(GunManagerAction action)
	{
		if( manager != null )
		{
			switch(action)
			{
			case GunManagerAction.SwitchGun:
				manager.SwitchGun();
				break;
			case GunManagerAction.SwitchToFirstGun:
				// One SwitchGun call reaches slot 0 from the other slot, because the two slots
				// wrap, provided slot 0 holds a gun.
				if(manager.GetCurrentGunIndex() != 0)
				{
					manager.SwitchGun();
				}
				break;
			case GunManagerAction.ActivateAttachment0:
				// Each attachment action needs the current gun to have more attachments than its
				// position; ActivateAttachment2 needs at least 3.
				if(manager.GetGunAttachmentCount() > 0)
				{
					manager.ActivateGunAttachment( Gun.AttachmentIndexes.Attachment0 );
				}
				break;
			case GunManagerAction.ActivateAttachment1:
				if(manager.GetGunAttachmentCount() > 1)
				{
					manager.ActivateGunAttachment( Gun.AttachmentIndexes.Attachment1 );
				}
				break;
			case GunManagerAction.ActivateAttachment2:
				if(manager.GetGunAttachmentCount() > 2)
				{
					manager.ActivateGunAttachment( Gun.AttachmentIndexes.Attachment2 );
				}
				break;
			case GunManagerAction.ActivateAttachment3:
				if(manager.GetGunAttachmentCount() > 3)
				{
					manager.ActivateGunAttachment( Gun.AttachmentIndexes.Attachment3 );
				}
				break;
			}
		}
	}
}
