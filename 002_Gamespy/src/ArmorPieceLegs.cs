/*
 * Leg armor that renders its own GameObject through a SkinnedMeshRenderer. The mesh and bones come
 * from mainMesh, which is either a scene object with a renderer or a prefab that is briefly
 * instantiated. Bones are remapped by name onto the owner's child transforms. Equip returns false
 * when any bone can't be matched, after the base Equip has already parented the piece and applied
 * its modification. UnEquip removes the renderer registration and destroys a material set by
 * OverrideMainMaterial, together with its main texture.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Character/ArmorPieceLegs")]
public class ArmorPieceLegs : ArmorPiece
{
	public Material mainMaterial;
	public GameObject mainMesh;
	bool mainMaterialOverridden = false;

public override bool Equip( ArmorManager.OwnerObject owner, PerformanceModificationAggregator modAggregator, RendererManager renderMgr )
	{
		base.Equip(owner,modAggregator,renderMgr);

        var smr = gameObject.GetComponent<SkinnedMeshRenderer>();
		// Reuses the renderer from an earlier equip instead of adding a second component.
		if(smr == null) {  smr = gameObject.AddComponent<SkinnedMeshRenderer>();  }
		
		if( smr != null && mainMesh != null )
		{
			var mmrend = mainMesh.GetComponent<SkinnedMeshRenderer>();

			//if we're passed in a prefab instead of a scene object;
			if(mmrend == null)
			{
				// Only the first SkinnedMeshRenderer in the clone's hierarchy is used; the clone
				// is destroyed on every path out of this block.
				GameObject mesh_inst = (GameObject)Instantiate(mainMesh);
				SkinnedMeshRenderer[] gatheredRenderers = mesh_inst.GetComponentsInChildren<SkinnedMeshRenderer>();
				if(gatheredRenderers != null && gatheredRenderers.Length > 0)
				{
					smr.bones = ArmorPiece.SynchronizeTransformList(gatheredRenderers[0].bones,owner.childObjects,this.name);

					if(gatheredRenderers[0].bones.Length != smr.bones.Length)
					{
						SingletonMonoBehavior<Loader>.Instance.DestroyObject(mesh_inst);
						// Returning here skips the material and renderer-manager registration; the
						// partial bones array stays on smr.
						return false;
					}
					else
					{
						smr.sharedMesh = gatheredRenderers[0].sharedMesh;
					}
				}
				SingletonMonoBehavior<Loader>.Instance.DestroyObject(mesh_inst);
			}
			else
			{
				smr.bones = ArmorPiece.SynchronizeTransformList(mmrend.bones,owner.childObjects,this.name);

				if(mmrend.bones.Length != smr.bones.Length)
				{
					return false;
				}
				else
				{
					smr.sharedMesh = mmrend.sharedMesh;
				}
			}
			
			if(mainMaterial != null)
			{
				smr.sharedMaterial = mainMaterial;
			}
			
			// Registration happens only when mainMesh is set, matching the unconditional removal
			// in UnEquip.
			renderMgr.AddRendererObject(gameObject,true, false);
		}
		return true;
	}

	public override void UnEquip(PerformanceModificationAggregator modAggregator, RendererManager renderMgr)
	{
		base.UnEquip(modAggregator,renderMgr);
		if(renderMgr != null)
		{
			renderMgr.RemoveRendererObject(gameObject);
		}

		if( mainMaterialOverridden )
		{
			SingletonMonoBehavior<Loader>.Instance.DestroyObject( mainMaterial.mainTexture );
			SingletonMonoBehavior<Loader>.Instance.DestroyObject( mainMaterial );
			mainMaterialOverridden = false;
		}
	}

	/// <summary>
	/// A null material is ignored; otherwise the new one is used from the next Equip and destroyed
	/// on UnEquip.
	/// </summary>
	public void OverrideMainMaterial( Material newMaterial )
	{
		if( newMaterial != null )
		{
			mainMaterial = newMaterial;
			mainMaterialOverridden = true;
		}
	}
}
