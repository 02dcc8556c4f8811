/*
 * Keeps a separate shadow object under this component's object and moves it each frame to the
 * sampled ground height below it. Optionally it tilts the shadow to the ground normal, and for
 * flying objects it scales and fades the shadow with height. Start calls Init, which creates the
 * shadow only when a template is set, the game is loading into gameplay and quality is below
 * HIGH_RES. If no shadow is created, Update does nothing. OnEnable, OnDisable and OnDestroy show,
 * hide and release the shadow through Loader.
 */
using UnityEngine;

[AddComponentMenu("Scripts/VFX/Shadow")]
public class Shadow : MonoBehaviour
{
    public GameObject GetShadow {
		get
		{
			return shadow;
		}
	}
    
	public float groundOffset = 0.1f;
		
	public GameObject shadowTemplate;
		
	public bool orientToTerrain = false;
		
	public bool isDynamic = false;
		
	public float dynamicHeightMax = 1.5f;
		
	public float scaleMin = 0.5f;
		
	public float scaleMax = 1.0f;
		
	public float alphaMin = 0.5f;
		
	public float alphaMax = 1.0f;
	
	protected bool initialized = false;	

	protected Actor actor = null;

	protected GameObject shadow = null;

	protected MeshRenderer shadowMeshRenderer;

	protected Color shadowColor;
	
	private void Start()
	{
		Init();
	}

	private void Update()
	{
		if (shadow != null)
		{
			bool align = orientToTerrain;
			
			// Ground sampling also runs for non-dynamic shadows when the actor has a nonzero
			// YOffset or walks the fly-zone nav mesh.
			bool useNavMesh = actor != null && (actor.YOffset != 0.0f || actor.WalkableTerrainType == EnvironmentManager.TerrainType.NavMeshFlyZone);
			
			// Only y is replaced by a sampled height, so the shadow keeps this object's x and z.
			Vector3 position = transform.position;
			
			if (isDynamic || useNavMesh)
			{
				Vector3 normal = Vector3.zero;
				if (orientToTerrain)
				{
					// The NavMeshDefault sample is tried first; if it returns false, the overload
					// without a terrain type writes the height and normal instead.
					if(!SingletonClass<EnvironmentManager>.Instance.GetSampledHeightAndNormal(transform.position, EnvironmentManager.TerrainType.NavMeshDefault, ref position.y, ref normal))
					{
						SingletonClass<EnvironmentManager>.Instance.GetSampledHeightAndNormal(transform.position, ref position.y, ref normal);
					}
					
					shadow.transform.rotation = Quaternion.LookRotation(Vector3.left, normal);
					
					// The rotation is already set from this sample, so clearing align skips a
					// second normal lookup further down.
					align = false;
				}
				else
				{
					if(!SingletonClass<EnvironmentManager>.Instance.GetSampledHeight(transform.position, EnvironmentManager.TerrainType.NavMeshDefault, ref position.y))
					{
						SingletonClass<EnvironmentManager>.Instance.GetSampledHeight(transform.position, ref position.y);
					}
				}
			}
				
			if(actor && actor.HasNavAgent)
			{
				// The ground offset lifts nav-agent shadows above the sampled surface.
				position.y += groundOffset;
			}

			shadow.transform.position = position;
		
			// This path runs when no combined height-and-normal sample was taken, so the normal is
			// sampled on its own.
			if(align)
			{
				Vector3 normal = Vector3.zero;
				if(!SingletonClass<EnvironmentManager>.Instance.GetSampledNormal(transform.position, EnvironmentManager.TerrainType.NavMeshDefault, ref normal))
				{
					SingletonClass<EnvironmentManager>.Instance.GetSampledNormal(transform.position, ref normal);
				}

				shadow.transform.rotation = Quaternion.LookRotation(Vector3.left, normal);
			}
			
			if (isDynamic)
			{
				// Example: 0.75 above the shadow with dynamicHeightMax 1.5 gives t 0.5, scale 0.5
				// + 0.5 × 0.5 = 0.75 and alpha 1.0 − 0.5 × 0.5 = 0.75.
				float distance = transform.position.y - position.y;
				
				float t = distance / dynamicHeightMax;
				
				// Clamping keeps scale and alpha inside their min–max ranges, including when the
				// object sits below the sampled ground.
				if (t > 1.0f)
				{
					t = 1.0f;
				}
				
				if (t < 0.0f) 
				{
					t = 0.0f;
				}
				
				shadow.transform.localScale = Vector3.one * (scaleMin + t * (scaleMax - scaleMin));
				
				shadowColor.a = alphaMax - t * (alphaMax - alphaMin);
				
				shadowMeshRenderer.material.SetColor("_Color", shadowColor);
			}
		}
	}
	
	protected virtual void Init()
	{
		if (!initialized) 
		{
			actor = GetComponent<Actor>();
			
			// All three conditions must hold or shadow stays null for the component's lifetime,
			// since initialized is set regardless.
			if(shadowTemplate != null && SingletonClass<GameSettings>.Instance.LoadingToGameplay && SingletonClass<QualityManager>.Instance.GetQuality() < QualityManager.Quality.HIGH_RES)
			{
				shadow = SingletonMonoBehavior<Loader>.Instance.InstantiateObject(shadowTemplate) as GameObject;
			
				SingletonClass<QualityManager>.Instance.Process(shadow);

				shadow.transform.parent = gameObject.transform;
		
				// Above LOW_RES the shadow goes on the "Shadow" layer; at LOW_RES it stays on
				// "Default".
				if(SingletonClass<QualityManager>.Instance.GetQuality() > QualityManager.Quality.LOW_RES)
				{
					shadow.layer = LayerMask.NameToLayer ("Shadow");
				}
				else
				{
					shadow.layer = LayerMask.NameToLayer ("Default");
				}
				
				if (isDynamic)
				{
					// The dynamic flag is dropped unless a FlyingBehavior is attached, so
					// ground-bound objects get a fixed-size shadow.
					isDynamic = (GetComponent<FlyingBehavior>() != null);
				}
				
				if (isDynamic) 
				{
					shadowMeshRenderer = shadow.GetComponent<MeshRenderer>();
					
					if(shadowMeshRenderer)
					{
						shadowColor = shadowMeshRenderer.material.GetColor("_Color");
					}
				}
				else
				{
					// Non-dynamic shadows keep scaleMin and never fade.
					shadow.transform.localScale = Vector3.one * scaleMin;     
				}

				// Matches the component's current enabled state, because OnEnable may have run
				// before the shadow existed.
				shadow.active = enabled;
			}
			initialized = true;
		}
	}

    private void OnEnable()
    {
        if (shadow)
        {
            shadow.active = true;
        }
    }

    private void OnDisable()
    {
        if (shadow)
        {
            shadow.active = false;
        }
    }
	
	private void OnDestroy()
	{
		if(shadow != null)
		{
			SingletonMonoBehavior<Loader>.Instance.DestroyObject(shadow);
		}
		
		if(shadowMeshRenderer != null)
		{
			// Releases the material instance that the renderer's material accessor produced in
			// Init.
			SingletonMonoBehavior<Loader>.Instance.DestroyObject(shadowMeshRenderer.material);
		}
	}
}
