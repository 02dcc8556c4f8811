/*
 * Loads head, torso and leg armor pieces through the Loader singleton and attaches them to a
 * character's bone hierarchies. All three pieces share one PerformanceModificationAggregator and
 * one RendererManager. Configure fills the three bundle details from inventory items or from the
 * editor-set details, and SetBroCharacter records a pending character. Load then requests only
 * valid pieces whose asset name differs from the equipped one, and torso and legs also reload
 * after a character change. Each LoadComplete callback replaces that slot's previous piece,
 * combines the character texture with the armor overlay, equips the new piece and marks the slot
 * loaded.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Character/ArmorManager")]
public class ArmorManager : MonoBehaviour
{
	/// <summary>
	/// Pairs a mesh root with a bone root and takes one snapshot of the Transforms under the bone
	/// root at construction, so bones added afterwards are not in childObjects.
	/// </summary>
	public class OwnerObject
	{
		public GameObject owner; // match the keys to the direct parent of the meshes, transforms point to the 'Bip01' in the hierarchy
		public GameObject rootBone; // root bone, should be 'Bip01' in the hierarchy
		public Transform[] childObjects;  // stores all children of root bone
		
		public OwnerObject(GameObject boneRoot, GameObject meshRoot)
		{
			owner = meshRoot;
			rootBone = boneRoot;
			// GetComponentsInChildren also returns the root's own Transform, so rootBone is the
			// first entry.
			childObjects = rootBone.GetComponentsInChildren<Transform>();
		}
	}

	public BroCharacterType defaultBroCharacter = BroCharacterType.Francis;
	public GameObject torsoBoneRoot = null;
	public GameObject legBoneRoot = null;
	public GameObject torsoMeshRoot = null;
	public GameObject legMeshRoot = null;
	public bool loadOnAwake = false;

	/// <summary>
	/// Awake copies these into the private details through ApplyEditorConfig, and Configure falls
	/// back to them for any null item.
	/// </summary>
	[HideInInspector]
	public Loader.BundleDetails editorHeadArmorPieceBundleDetails;

	[HideInInspector]
	public Loader.BundleDetails editorTorsoArmorPieceBundleDetails;

	[HideInInspector]
	public Loader.BundleDetails editorLegArmorPieceBundleDetails;

	private Loader.BundleDetails headArmorPieceBundleDetails;
	private Loader.BundleDetails torsoArmorPieceBundleDetails;
	private Loader.BundleDetails legArmorPieceBundleDetails;

	private OwnerObject torsoOwner;
	private OwnerObject legOwner;
	
	private ArmorPieceHead headArmorPiece;
	private ArmorPieceTorso torsoArmorPiece;
	private ArmorPieceLegs legArmorPiece;

	private PerformanceModificationAggregator modAggregator;

	/// <summary>
	/// Set at the end of each Load and read by the callbacks; when true, textures are scaled by
	/// lowResScale, for example 0.25, instead of 1.0.
	/// </summary>
	private bool lowQuality = false;
	private float lowResScale = 0.25f;

	protected RendererManager rendererManager;
	public RendererManager RendererMgr { get { return rendererManager; } }

	/// <summary>
	/// Levels are written only by Configure for non-null items, so a null item leaves the previous
	/// value (0 before any Configure) to be copied into armorLevel.
	/// </summary>
	private int headLevel;
	private int torsoLevel;
	private int legLevel;

	#region Duct Tape

	/// <summary>
	/// Configure resets these and only Load or a callback with a non-null piece sets them. A slot
	/// whose details are not valid, or whose callback receives null, keeps IsLoadComplete false.
	/// </summary>
	private bool headLoaded = false;
	private bool torsoLoaded = false;
	private bool legLoaded = false;

	/// <summary>
	/// Load compares these to force torso and leg reloads, and the torso and leg callbacks make
	/// them equal again; the head ignores them.
	/// </summary>
	BroCharacterType oldBroCharacter;
	BroCharacterType newBroCharacter;
	#endregion
			
	/// <summary>
	/// Details must be filled and both owners built before Load, because the callbacks equip onto
	/// torsoOwner and legOwner and use rendererManager. Both bone roots must be assigned, because
	/// OwnerObject reads their children.
	/// </summary>
	void Awake()
	{
		modAggregator = GetComponent<PerformanceModificationAggregator>();
		oldBroCharacter = defaultBroCharacter;
		newBroCharacter = defaultBroCharacter;

		ApplyEditorConfig();

		rendererManager = new RendererManager();

		rendererManager.SetVisibility(true);
		rendererManager.UpdateOffSceenSkinnedMeshes = false;
		
		torsoOwner = new OwnerObject(torsoBoneRoot, torsoMeshRoot);
		legOwner = new OwnerObject(legBoneRoot, legMeshRoot);
		if (loadOnAwake)
		{
			Load();
		}
	}

	/// <summary>
	/// Cancels all three callbacks first, so a load finishing later cannot equip a piece onto a
	/// destroyed character; UnEquip(false) then removes every piece regardless of config.
	/// </summary>
	void OnDestroy()
	{
		// Cancel pending load requests.
		SingletonMonoBehavior<Loader>.Instance.Cancel(LoadCompleteHead);
		SingletonMonoBehavior<Loader>.Instance.Cancel(LoadCompleteTorso);
		SingletonMonoBehavior<Loader>.Instance.Cancel(LoadCompleteLeg);

		// Unequip any armor pieces still strapped to the bro.
		UnEquip(false);
	}

	/// <summary>
	/// In-editor armor configuration.
	/// </summary>
	void AllocatePieceBundleDetails()
	{
		// Creates only the missing objects; existing ones are kept and refilled through Assign by
		// ApplyEditorConfig and Configure.
		if (headArmorPieceBundleDetails == null)
		{
			headArmorPieceBundleDetails = new Loader.BundleDetails();
		}

		if (torsoArmorPieceBundleDetails == null)
		{
			torsoArmorPieceBundleDetails = new Loader.BundleDetails();
		}

		if (legArmorPieceBundleDetails == null)
		{
			legArmorPieceBundleDetails = new Loader.BundleDetails();
		}
	}

	/// <summary>
	/// In-editor armor configuration.
	/// </summary>
	public void ApplyEditorConfig()
	{
		AllocatePieceBundleDetails();

		headArmorPieceBundleDetails.Assign(editorHeadArmorPieceBundleDetails);
		torsoArmorPieceBundleDetails.Assign(editorTorsoArmorPieceBundleDetails);
		legArmorPieceBundleDetails.Assign(editorLegArmorPieceBundleDetails);
	}	

	public void SetBroCharacter(BroCharacterType broCharacter)
	{
		newBroCharacter = broCharacter;
	}

	/// <summary>
	/// Only records what to load and resets the loaded flags; Load must follow to request anything.
	/// Each non-null item is looked up by ItemId in ItemDataManager for its bundle details.
	/// </summary>
	public void Configure(InventoryItem torsoItem, InventoryItem legItem, InventoryItem headItem)
	{
		headLoaded = false;
		torsoLoaded = false;
		legLoaded = false;

		AllocatePieceBundleDetails();

		if (torsoItem != null)
		{
			// An item copies the item data's details, while a null item copies the editor config.
			torsoArmorPieceBundleDetails.Assign(GameApp.Instance.ItemDataManager.GetItem(torsoItem.ItemId).itemDetails);
			// The level is taken only with an item; a null item keeps the previous level for that
			// slot.
			torsoLevel = torsoItem.level;
		}
		else
		{
			torsoArmorPieceBundleDetails.Assign(editorTorsoArmorPieceBundleDetails);
		}

		if (legItem != null)
		{
			legArmorPieceBundleDetails.Assign(GameApp.Instance.ItemDataManager.GetItem(legItem.ItemId).itemDetails);
			legLevel = legItem.level;
		}
		else
		{
			legArmorPieceBundleDetails.Assign(editorLegArmorPieceBundleDetails);
		}

		if (headItem != null)
		{
			headArmorPieceBundleDetails.Assign(GameApp.Instance.ItemDataManager.GetItem(headItem.ItemId).itemDetails);
			headLevel = headItem.level;
		}
		else
		{
			headArmorPieceBundleDetails.Assign(editorHeadArmorPieceBundleDetails);
		}
	}

	public void Load()
	{
		// A change forces torso and leg reloads even when asset names match, because their
		// combined textures depend on the character.
		bool characterChanged = (oldBroCharacter != newBroCharacter);

		// Cancel any in-flight requests.
		// We need to cancel pending loads if we are forcefully loading a new armor piece due to a character change.
		SingletonMonoBehavior<Loader>.Instance.Cancel(LoadCompleteHead);
		SingletonMonoBehavior<Loader>.Instance.Cancel(LoadCompleteTorso);
		SingletonMonoBehavior<Loader>.Instance.Cancel(LoadCompleteLeg);

		if (torsoArmorPieceBundleDetails.IsValid())
		{
			// Compares the equipped piece's GameObject name with the configured asset name. With
			// the same name and an unchanged character, no request is made and the slot counts as
			// loaded at once.
			if (torsoArmorPiece == null || torsoArmorPiece.name != torsoArmorPieceBundleDetails.assetName || characterChanged)
			{
				SingletonMonoBehavior<Loader>.Instance.LoadObject(torsoArmorPieceBundleDetails, LoadCompleteTorso, false);
			}
			else
			{
				torsoLoaded = true;
			}
		}

		if (legArmorPieceBundleDetails.IsValid())
		{
			if (legArmorPiece == null || legArmorPiece.name != legArmorPieceBundleDetails.assetName || characterChanged)
			{
				SingletonMonoBehavior<Loader>.Instance.LoadObject(legArmorPieceBundleDetails, LoadCompleteLeg, false);
			}
			else
			{
				legLoaded = true;
			}
		}

		if (headArmorPieceBundleDetails.IsValid())
		{
			// The head is not reloaded on a character change; its callback does not use the
			// character.
			if (headArmorPiece == null || headArmorPiece.name != headArmorPieceBundleDetails.assetName)
			{
				SingletonMonoBehavior<Loader>.Instance.LoadObject(headArmorPieceBundleDetails, LoadCompleteHead, false);
			}
			else
			{
				headLoaded = true;
			}
		}

		// Low quality applies only while loading into gameplay with a quality below Low, compared
		// as ints. It is computed after the requests, so callbacks see this value only if they run
		// after Load returns.
		lowQuality = SingletonClass<GameSettings>.Instance.LoadingToGameplay && (int)SingletonClass<QualityManager>.Instance.GetQuality() < (int)EPortableQualitySetting.Low;
	}
	
	// Armor has been loaded, so Instantiate it and equip it on the bone structure!
	void LoadCompleteHead(GameObject armorPiece, object notUsed)
	{
		if (armorPiece != null)
		{
			if (headArmorPiece != null)
			{
				UnEquipHeadPiece();
			}

			headArmorPiece = armorPiece.GetComponent<ArmorPieceHead>();

			if (headArmorPiece != null)
			{
				if (headArmorPiece.headMaterial != null && lowQuality)
				{
					headArmorPiece.OverrideMainMaterial(TextureUtility.Instance.ScaleMaterial(headArmorPiece.headMaterial, lowResScale, false));
				}

				headArmorPiece.armorLevel = headLevel;

				// A failed Equip is rolled back with UnEquip and the object is destroyed, but
				// headLoaded still becomes true.
				if (!headArmorPiece.Equip(torsoOwner, modAggregator, rendererManager))
				{
					headArmorPiece.UnEquip(modAggregator, rendererManager);
					SingletonMonoBehavior<Loader>.Instance.DestroyObject(headArmorPiece.gameObject);
				}
				else
				{
					// Moves the shared manager's mesh renderers onto this object's layer.
					rendererManager.SetMeshRendererLayer(gameObject.layer);
				}
			}
			else
			{
				// Failed to find the expected script, so instead of leaking the allocated object, destroy it here.
				SingletonMonoBehavior<Loader>.Instance.DestroyObject(armorPiece);
			}
			headLoaded = true;
		}
	}

	void LoadCompleteTorso(GameObject armorPiece, object notUsed)
	{
		// Runs even when armorPiece is null, so the character change counts as applied once either
		// the torso or leg callback has run.
		oldBroCharacter = newBroCharacter;

		if (armorPiece != null)
		{
			if (torsoArmorPiece != null)
			{
				UnEquipTorsoPiece();
			}
			
			torsoArmorPiece = armorPiece.GetComponent<ArmorPieceTorso>();
			
			if (torsoArmorPiece != null)
			{
				Material sourceMaterial = torsoArmorPiece.mainMaterial;
				if (sourceMaterial != null)
				{
					// character torso texture needs to be added to armor overlay texture
					Texture broTexture = BroCharacterManager.GetTorsoTexture(newBroCharacter);
					// If combining returns null the piece keeps its source material. The character
					// texture is unloaded in both cases once combining is done.
					Texture newTexture = CreateCombinedArmorTexture(broTexture, sourceMaterial.mainTexture);

					if (newTexture != null)
					{
						Material newMaterial = new Material(sourceMaterial);
						newMaterial.mainTexture = newTexture;
						torsoArmorPiece.OverrideMainMaterial(newMaterial);
					}

					Resources.UnloadAsset(broTexture);

					// Attachment scaling sits inside the main-material check, so a torso without a
					// main material never has its attachment material scaled.
					if (torsoArmorPiece.attachmentMaterial != null && lowQuality)
					{
						torsoArmorPiece.OverrideAttachmentMaterial(TextureUtility.Instance.ScaleMaterial(torsoArmorPiece.attachmentMaterial, lowResScale, false));
					}
				}
				
				torsoArmorPiece.armorLevel = torsoLevel;

				// The torso and head both equip onto torsoOwner; only the legs use legOwner.
				if (!torsoArmorPiece.Equip(torsoOwner, modAggregator, rendererManager))
				{
					torsoArmorPiece.UnEquip(modAggregator, rendererManager);
					SingletonMonoBehavior<Loader>.Instance.DestroyObject(torsoArmorPiece.gameObject);
				}
				else
				{
					rendererManager.SetMeshRendererLayer(gameObject.layer);
				}
			}
			else
			{
				// Failed to find the expected script, so instead of leaking the allocated object, destroy it here.
				SingletonMonoBehavior<Loader>.Instance.DestroyObject(armorPiece);
			}
			torsoLoaded = true;
		}
	}

	/// <summary>
	/// Mirrors LoadCompleteTorso with the leg texture and legOwner, without any attachment
	/// material.
	/// </summary>
	void LoadCompleteLeg(GameObject armorPiece, object notUsed)
	{
		oldBroCharacter = newBroCharacter;

		if (armorPiece != null)
		{
			if (legArmorPiece != null)
			{
				UnEquipLegPiece();
			}
			
			legArmorPiece = armorPiece.GetComponent<ArmorPieceLegs>();
			if (legArmorPiece != null)
			{
				Material sourceMaterial = legArmorPiece.mainMaterial;
				if (sourceMaterial != null)
				{
					// character leg texture needs to be added to armor overlay texture
					Texture broTexture = BroCharacterManager.GetLegTexture(newBroCharacter);
					Texture newTexture = CreateCombinedArmorTexture(broTexture, sourceMaterial.mainTexture);
					
					if (newTexture != null)
					{
						Material newMaterial = new Material(sourceMaterial);
						newMaterial.mainTexture = newTexture;
						legArmorPiece.OverrideMainMaterial(newMaterial);
					}

					Resources.UnloadAsset(broTexture);
				}

				legArmorPiece.armorLevel = legLevel;

				if (!legArmorPiece.Equip(legOwner, modAggregator, rendererManager))
				{
					legArmorPiece.UnEquip(modAggregator, rendererManager);
					SingletonMonoBehavior<Loader>.Instance.DestroyObject(legArmorPiece.gameObject);
				}
				else
				{
					rendererManager.SetMeshRendererLayer(gameObject.layer);
				}
			}
			else
			{
				// Failed to find the expected script, so instead of leaking the allocated object, destroy it here.
				SingletonMonoBehavior<Loader>.Instance.DestroyObject(armorPiece);
			}
			legLoaded = true;
		}
	}

	// Load complete test for character select scene- temporary
	public bool IsLoadComplete()
	{
		// True only once all three slots have been set, either by Load finding a match or by a
		// callback.
		return (headLoaded && torsoLoaded && legLoaded);
	}

	Texture CreateCombinedArmorTexture(Texture baseTex, Texture overlayTex)
	{
		// With lowQuality, CombineTextures gets scale 0.25 and false as its last argument;
		// otherwise it gets 1.0 and true.
		float resizeScale = lowQuality ? lowResScale : 1.0f;
		return TextureUtility.Instance.CombineTextures(baseTex, overlayTex, resizeScale, !lowQuality);
	}

	/// <summary>
	/// With true, pieces whose name still matches the current bundle details stay equipped.
	/// rendererManager.Clear runs in every case, including for pieces that stay.
	/// </summary>
	public void UnEquip(bool onlyPiecesThatDifferFromConfig)
	{
		if (torsoArmorPiece != null)
		{
			if (!onlyPiecesThatDifferFromConfig || torsoArmorPiece.name != torsoArmorPieceBundleDetails.assetName)
			{
				UnEquipTorsoPiece();
			}
		}

		if (legArmorPiece != null)
		{
			if (!onlyPiecesThatDifferFromConfig || legArmorPiece.name != legArmorPieceBundleDetails.assetName)
			{
				UnEquipLegPiece();
			}
		}

		if (headArmorPiece != null)
		{
			if (!onlyPiecesThatDifferFromConfig || headArmorPiece.name != headArmorPieceBundleDetails.assetName)
			{
				UnEquipHeadPiece();
			}
		}

		if (rendererManager != null)
		{
			rendererManager.Clear();
		}
	}

	/// <summary>
	/// Passes the shared aggregator and renderer manager to the piece's UnEquip before the Loader
	/// destroys its GameObject. The field stays assigned, and Load's checks compare against it
	/// later.
	/// </summary>
	void UnEquipTorsoPiece()
	{
		if (torsoArmorPiece != null)
		{
			torsoArmorPiece.UnEquip(modAggregator, rendererManager);
			SingletonMonoBehavior<Loader>.Instance.DestroyObject(torsoArmorPiece.gameObject);
		}
	}

	void UnEquipLegPiece()
	{
		if (legArmorPiece != null)
		{
			legArmorPiece.UnEquip(modAggregator, rendererManager); 
			SingletonMonoBehavior<Loader>.Instance.DestroyObject(legArmorPiece.gameObject);
		}
	}

	void UnEquipHeadPiece()
	{
		if (headArmorPiece != null)
		{
			headArmorPiece.UnEquip(modAggregator, rendererManager);
			SingletonMonoBehavior<Loader>.Instance.DestroyObject(headArmorPiece.gameObject);
		}
	}
}
