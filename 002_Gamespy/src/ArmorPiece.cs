/*
 * Builds and removes armor on a character. An ArmorPiece parents itself to the owner, applies or
 * removes its performance modification, and copies armorLevel to a LevelController if one is
 * present. The nested Attachment creates a child GameObject under a named bone of the owner's root
 * bone. It uses either a plain mesh or a skinned mesh whose bones are remapped by name onto the
 * owner's child transforms through SynchronizeTransformList. It then registers the child with the
 * RendererManager. The head, legs and torso subclasses call the base Equip and UnEquip first and
 * then add their own meshes and attachments.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("")] // don't show this in the add component menu
public class ArmorPiece : MonoBehaviour 
{
	public GameObject mainMeshPrefab;
	public PerformanceModification performanceModifications;
	public int armorLevel = 0;
	
	[System.Serializable]
	public class Attachment
	{
		/// <summary>
		/// Path looked up with Transform.Find under the owner's root bone, so it can name a nested
		/// child using slash separators.
		/// </summary>
		public string AttachmentTransform = null;

	 	public Mesh AttachmentMesh = null;
		public GameObject AttachmentMeshSkinned = null;
		/// <summary>
		/// Child built by the last successful Equip; UnEquip hands it back to the renderer manager
		/// and destroys it.
		/// </summary>
		private GameObject AttachmentObject = null;

		/// <summary>
		/// Returns false only when neither mesh is set; a missing bone or a bone mismatch still
		/// returns true, with no attachment left in place.
		/// </summary>
		public bool Equip(ArmorManager.OwnerObject owner, Material material, string childName, bool combineSkinnedMeshes, RendererManager renderMgr)
		{
			if(AttachmentMesh == null && AttachmentMeshSkinned == null) return false;
			
			// Clears any object from an earlier Equip so repeated equips don't pile up children
			// under the bone.
			UnEquip(renderMgr);
			
			Transform attTform = owner.rootBone.transform.Find(AttachmentTransform);
			if(attTform != null)
			{
				bool use = true;
				
				AttachmentObject = new GameObject(childName);								
			
				// The plain mesh is used only when no skinned source is given; if both are set,
				// the skinned one wins.
				if(AttachmentMeshSkinned == null)
				{
					MeshRenderer rend = AttachmentObject.AddComponent<MeshRenderer>();
					MeshFilter meshFilter = AttachmentObject.AddComponent<MeshFilter>();
					meshFilter.sharedMesh = AttachmentMesh;
					
					if(material != null)
					{
						rend.sharedMaterial = material;
					}
				}
				else
				{
					SkinnedMeshRenderer skinnedMesh = AttachmentMeshSkinned.GetComponent<SkinnedMeshRenderer>();
					//if we have passed in a prefab instead of a scene object;
					if(skinnedMesh == null)
					{
						// The prefab is instantiated only to read its renderer's bones and mesh;
						// the clone goes to the Loader for destruction whether or not a renderer
						// was found.
						GameObject meshClone = (GameObject)Instantiate(AttachmentMeshSkinned);
						skinnedMesh = meshClone.GetComponentInChildren<SkinnedMeshRenderer>();

						if(skinnedMesh != null)
						{
							SkinnedMeshRenderer skin = AttachmentObject.AddComponent<SkinnedMeshRenderer>();
							// Bones come back in source order with the owner's matching
							// transforms; every unmatched name shortens the array.
							skin.bones = SynchronizeTransformList(skinnedMesh.bones,owner.childObjects,childName);
							
							// Fewer bones than the source means the mesh would bind to the wrong
							// transforms, so the attachment is discarded below instead of shown.
							if(skinnedMesh.bones.Length != skin.bones.Length)
							{
								use = false;
							}
							else
							{
								skin.sharedMesh = skinnedMesh.sharedMesh;
							}
							if(material != null)
							{
								skin.sharedMaterial = material;
							}
						}
						Loader bm = SingletonMonoBehavior<Loader>.Instance;
						bm.DestroyObject(meshClone);
					}
					else
					{
						SkinnedMeshRenderer skin = AttachmentObject.AddComponent<SkinnedMeshRenderer>();
						skin.bones = SynchronizeTransformList(skinnedMesh.bones,owner.childObjects,childName);
						
						if(skinnedMesh.bones.Length != skin.bones.Length)
						{
							use = false;
						}
						else
						{
							skin.sharedMesh = skinnedMesh.sharedMesh;
						}
						if(material != null)
						{
							skin.sharedMaterial = material;
						}
					}
				}		
				
				//if any bones didn't match up we need to kill the attachment
				if(!use)
				{
					SingletonMonoBehavior<Loader>.Instance.DestroyObject(AttachmentObject);
				}
				else
				{
					// The bone's local scale is copied and position and rotation zeroed, so the
					// attachment sits exactly at the bone's origin.
					AttachmentObject.transform.parent = attTform;
					AttachmentObject.transform.localScale = attTform.localScale;
					AttachmentObject.transform.localRotation = Quaternion.identity;
					AttachmentObject.transform.localPosition = Vector3.zero;
					renderMgr.AddRendererObject(AttachmentObject,true,false);
				}
			}
			return true;
		}
		
		public void UnEquip(RendererManager renderMgr)
		{
			if(AttachmentObject != null)
			{
				if(renderMgr != null)
				{
					renderMgr.RemoveRendererObject(AttachmentObject);
				}
				GameObject.Destroy(AttachmentObject);
			}
		}


	}
	
	/// <summary>
	/// UnEquip is virtual, so this runs the subclass override; with null arguments the modification
	/// and renderer-manager calls guarded by null checks are skipped.
	/// </summary>
	void OnDestroy()
	{
		UnEquip(null,null);
	}
	
	//virtuals
	
	// The mesh and skin is provided by ArmorManager;
	// ArmorPiece just gets the base transforms and attaches 'em to the game object.
	public virtual bool Equip( ArmorManager.OwnerObject owner, PerformanceModificationAggregator modAggregator, RendererManager renderMgr )
	{
		// Only set when the piece carries a LevelController; otherwise armorLevel has no effect
		// here.
		LevelController lvlControl = gameObject.GetComponent<LevelController>();
		if(lvlControl != null)
		{
			lvlControl.level = this.armorLevel;
		}
		
		if(modAggregator != null)
		{
			modAggregator.ApplyPerformanceModification(performanceModifications);
		}

		// Parents the piece under the owner's object so it moves with the character.
		transform.parent = owner.owner.transform; 

		return true;
	}

	public virtual void UnEquip(PerformanceModificationAggregator modAggregator, RendererManager renderMgr)
	{
		if(modAggregator != null)
		{
			modAggregator.RemovePerformanceModification(performanceModifications);
		}
		// Detaches from the owner; the object itself is not destroyed here.
		transform.parent = null;
	}

	// This goes through the source array and searches the target array for the proper transform to replace with.
	// It's used to replace the transforms on prefabs with children of the target object.
	protected static Transform[] SynchronizeTransformList(Transform[] source, Transform[] target, string ownerName)
	{
		List<Transform> boneList = new List<Transform>();
		foreach(Transform t in source)
		{
			foreach(Transform u in target)
			{
				if(u.name == t.name)
				{
					boneList.Add(u);
					break;
				}
			}
		}

		return boneList.ToArray();
	}
}
