/*
 * Torso armor that pairs a skinned main mesh with a list of attachments under named bones. Unlike
 * the legs, mainMesh must carry its own SkinnedMeshRenderer. Without one, the bones and mesh are
 * left untouched and only the material is set. Attachments use attachmentMaterial, or mainMaterial
 * when that is null. Two flags record which materials came from the override methods, so UnEquip
 * destroys only those, with their textures.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Character/ArmorPieceTorso")]
public class ArmorPieceTorso : ArmorPiece
{
	public Material mainMaterial;
	public GameObject mainMesh;
	public Material attachmentMaterial;
	[HideInInspector]
	public Attachment[] attachments;
	bool mainMaterialOverridden = false;
	bool attachmentMaterialOverridden = false;

public override void UnEquip(PerformanceModificationAggregator modAggregator, RendererManager renderMgr)
	{
		base.UnEquip(modAggregator,renderMgr);
		
		if(renderMgr != null)
		{
			renderMgr.RemoveRendererObject(gameObject);
		}
		
		// Safe for attachments that never built an object, since Attachment.UnEquip checks for a
		// null child first.
		foreach( Attachment part in attachments )
		{
			part.UnEquip(renderMgr);
		}

		// Main and attachment materials are tracked apart, so an override of one never destroys
		// the other.
		if( mainMaterialOverridden )
		{
			SingletonMonoBehavior<Loader>.Instance.DestroyObject( mainMaterial.mainTexture );
			SingletonMonoBehavior<Loader>.Instance.DestroyObject( mainMaterial );
			mainMaterialOverridden = false;
		}
		if( attachmentMaterialOverridden )
		{
			SingletonMonoBehavior<Loader>.Instance.DestroyObject( attachmentMaterial.mainTexture );
			SingletonMonoBehavior<Loader>.Instance.DestroyObject( attachmentMaterial );
			attachmentMaterialOverridden = false;
		}
	}

public override bool Equip(ArmorManager.OwnerObject owner, PerformanceModificationAggregator modAggregator, RendererManager renderMgr)
	{
		base.Equip(owner, modAggregator, renderMgr);

		var smr = gameObject.GetComponent<SkinnedMeshRenderer>();
		if (smr == null) { smr = gameObject.AddComponent<SkinnedMeshRenderer>(); }

		if (smr != null && mainMesh != null)
		{
			var mmrend = mainMesh.GetComponent<SkinnedMeshRenderer>();
			// With no renderer on mainMesh, smr keeps whatever bones and mesh it already had.
			if (mmrend != null)
			{
				smr.bones = ArmorPiece.SynchronizeTransformList(mmrend.bones, owner.childObjects, this.name);
				if (mmrend.bones.Length != smr.bones.Length)
				{
					// Returning here also skips equipping every attachment and the renderer
					// registration.
					return false;
				}
				smr.sharedMesh = mmrend.sharedMesh;
			}
			if (mainMaterial != null)
			{
				smr.sharedMaterial = mainMaterial;
			}

			renderMgr.AddRendererObject(gameObject, true, false);
		}

		// Attachment results are ignored; the method returns true once the main mesh step passes.
		foreach (Attachment attach in attachments)
		{
			attach.Equip(owner, attachmentMaterial != null ? attachmentMaterial : mainMaterial, "Armor_Torso_Attachment", false, renderMgr);
		}
		
		return true;
	}

	/// <summary>
	/// A null material is ignored; the flag marks the material as destroyed on UnEquip.
	/// </summary>
	public void OverrideMainMaterial( Material newMaterial )
	{
		if( newMaterial != null )
		{
			mainMaterial = newMaterial;
			mainMaterialOverridden = true;
		}
	}

	public void OverrideAttachmentMaterial( Material newMaterial )
	{
		if( newMaterial != null )
		{
			attachmentMaterial = newMaterial;
			attachmentMaterialOverridden = true;
		}
	}
}
