/*
 * Head armor: after the base equip it builds one attachment under a named bone using headMaterial.
 * OverrideMainMaterial swaps that material and marks it as owned. UnEquip then destroys that
 * material and its main texture through the Loader and clears the flag.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Character/ArmorPieceHead")]
public class ArmorPieceHead : ArmorPiece
{
	public Material headMaterial;
	[HideInInspector]
	public Attachment headAttachment = null;
	bool mainMaterialOverridden = false;
	
	public override void UnEquip(PerformanceModificationAggregator modAggregator, RendererManager renderMgr)
	{
		base.UnEquip(modAggregator,renderMgr);
		
		headAttachment.UnEquip(renderMgr);
		
		if( mainMaterialOverridden )
		{
			SingletonMonoBehavior<Loader>.Instance.DestroyObject( headMaterial.mainTexture );
			SingletonMonoBehavior<Loader>.Instance.DestroyObject( headMaterial );
			mainMaterialOverridden = false;
		}
	}

	public override bool Equip( ArmorManager.OwnerObject owner, PerformanceModificationAggregator modAggregator, RendererManager renderMgr )
	{
		base.Equip(owner,modAggregator,renderMgr);
		
		// The result is the attachment's, so it is false only when the attachment has no mesh; the
		// base Equip result is ignored.
		return headAttachment.Equip(owner,headMaterial,"Armor_Head_Attachment",false,renderMgr);
	}
	
	/// <summary>
	/// A null material is ignored, leaving the current material and flag as they were.
	/// </summary>
	public void OverrideMainMaterial( Material newMaterial )
	{
		if( newMaterial != null )
		{
			headMaterial = newMaterial;
			mainMaterialOverridden = true;
		}
	}
}
