using UnityEngine;

/// <summary>
/// This behavior is the main information interface used to display a 
/// bit about the health and shield of visible ships (that is, if they aren't
/// cloaked or kilometers away.).
/// </summary>
[AddComponentMenu("Scripts/HUD/EnemyHealthBar")]
public class EnemyHealthBar : MonoBehaviour 
{
	public GameObject barPrefab = null;
	public Transform position;
	public Actor actor;
	
	/// <summary>
	/// Shared by every bar, and destroyed by the last bar removed once it has no children left.
	/// </summary>
	protected static GameObject barsRoot = null;
	public static readonly string HealthBarRootName = "HealthBars";
	
	/// <summary>
	/// Slider step count set on every slider when the bar is created.
	/// </summary>
	public int numberOfSteps=11;
	public float scale=1.0f;

	private GameObject barInstance;
	
	protected Transform[]	healthBarObjects;
	protected UISlider[]	healthBars;		// 0 is for the root, the rest are the shield bars or segments.
	
	protected Vector3 screenCenter;
	
 	public ShieldRing _ShieldRing = null;
	
	private UILabel healthText;
	private bool continuallyRefresh = false;

    void Awake()
    {
        // The root must exist before the new bar is parented under it.
        InitRootGameObject();
        // every instance creates a new bar.
        barInstance = Object.Instantiate(barPrefab) as GameObject;
        barInstance.transform.parent = barsRoot.transform;

        // we could eventually cache these in global space.
        EnemyHealthBarInstance barProps = barInstance.GetComponent<EnemyHealthBarInstance>();
        healthBarObjects = barProps.healthBarObjects;
        healthBars = barProps.healthBars;
        healthText = barProps.healthText;

        // set the number of steps of each slider
        for (int i = 0; i < healthBars.Length; ++i)
        {
            if (healthBars[i] != null)
            {
                healthBars[i].numberOfSteps = numberOfSteps;
            }
        }

        // turn this off unless we need it later.
        if (healthText)
        {
            healthText.enabled = false;
        }

        // Initially turn off the health bars, they are activated when we 
        // update values
        barInstance.SetActiveRecursively(false);
    }

	void Start()
	{
		// get this ship's health information
		if(actor == null)
			actor = GetComponent<Actor>();
		
		// get this ship's shields
		if(_ShieldRing == null)
			_ShieldRing = GetComponent<ShieldRing>();
		
		// update the initial state
		if(position == null)
			position = actor.transform;
		
		// Scale multiplies the prefab scale once, at Start.
		if(barInstance)
			barInstance.transform.localScale *= scale;
		
		// compute screen center.
		screenCenter = new Vector3(Screen.width / 2, Screen.height / 2, 0);

		// watch for changes in health in order to redraw
		actor.HandleDamageEvent += OnEntityHandleDamage;
		// These handlers are removed in OnDestroy so a surviving actor keeps no reference to this
		// component.
		actor.RemovedEvent += OnEntityRemoved;

		// show the initial state of the health and shields
		RefreshBars();
	}
	
	void OnDestroy()
	{
        if (actor != null)
        {
            actor.HandleDamageEvent -= OnEntityHandleDamage;
            actor.RemovedEvent -= OnEntityRemoved;
        }

		if(barInstance)
			Loader.Instance.DestroyObject(barInstance);

		if(barsRoot != null)
		{
			// The root is destroyed only once no bar instance remains under it.
			if(barsRoot.transform.childCount == 0)
			{
                Loader.Instance.DestroyObject(barsRoot);
			}
		}
	}

    //Reset health bars when re-enabled
    void OnEnable()
    {
        // OnEnable also runs before Start, when actor may still be null; those checks stop
        // RefreshBars from running too early.
        if (barInstance != null && healthBars != null && actor != null)
        {
            RefreshBars();
        }
    }

    void OnDisable()
    {
        if(barInstance != null)
            barInstance.SetActiveRecursively(false);
    }

	/// <summary>
	/// Update this instance.
	/// Handles offset from the target actor.
	/// </summary>
	void LateUpdate()
	{
        if (healthBars == null)
        {
            return;
        }

		if(continuallyRefresh)
		{
			RefreshBars();
		}

		Camera camera = SingletonMonoBehavior<GameplayManager>.Instance.MainCamera.CameraComponent;

        if (camera != null)
        {
            // compute screen center.
            screenCenter.Set(PixelPerfectCamera.width / 2.0f, PixelPerfectCamera.height / 2.0f, 0);

            // compute offset for health bars on the screen.
            Vector3 barViewportPos = camera.WorldToViewportPoint(position.position);
            // The viewport position, from 0 to 1, is scaled to pixels and shifted so the screen
            // center is the origin. Example: x 0.75 on a 1024 wide screen gives 768 - 512 = 256.
            barViewportPos.x *= PixelPerfectCamera.width;
            barViewportPos.y *= PixelPerfectCamera.height;
            barViewportPos.z = 0.0f;

            if (barInstance)
            {
                barInstance.transform.position = barViewportPos - screenCenter;

                // show the health value, for debug purposes.
                if (AppConfigData.CheatsEnabled &&
                    SingletonMonoBehavior<DebugMenu>.Instance &&
                    healthText)
                {
                    if (SingletonMonoBehavior<DebugMenu>.Instance.healthInfo)
                    {
                        healthText.text = actor.Health.ToString("f2");
                        if (!healthText.enabled)
                        {
                            healthText.enabled = true;
                        }
                    }
                    else if (healthText.enabled)
                    {
                        healthText.enabled = false;
                    }
                }
            }
        }
	}

	public static GameObject InitRootGameObject()
	{
		if(barsRoot == null)
		{
			barsRoot = new GameObject(HealthBarRootName);
			// Put on the HUD layer so the HUD camera draws the bars.
			barsRoot.layer = LayerMask.NameToLayer("HUD");
			
			// Find or create the UIPanel
			UIPanel panel = UIPanel.Find(barsRoot.transform, true);
		}
		
		return barsRoot;
	}

	/// <summary>
	/// Invaliate the existing values by refreshing the health and 
	/// shield percentages.  
	/// </summary>
	protected	void	OnEntityHandleDamage(DamagePayload damageInfo)
	{
		RefreshBars();
	}

	protected	void	OnEntityRemoved(GameObject entityOwner)
	{
		if(barInstance)
			barInstance.SetActiveRecursively(false);
	}

	/// <summary>
	/// Refreshs the cached health and shield state of the parent.
	/// </summary>
	protected	void	RefreshBars()
	{
		// if our source actor is dead, then hide the bars.
		if(actor.Health <= 0.0f)
		{
			if(barInstance && barInstance.active)
			{
				barInstance.SetActiveRecursively(false);
			}
			
			return;
		}

		if(barInstance && !barInstance.active)	// make sure the bars are visible
		{
			barInstance.SetActiveRecursively(true);
		}
		
		// and set the initial health and shield information.
		// set the health
		healthBars[0].sliderValue = actor.Health / actor.healthMax;
		
		// clear each shield value
		int idx;
		for(idx = 1; idx < healthBars.Length; ++idx)
		{
			// All shield slots are zeroed first so that slots left without a layer are hidden
			// below.
			healthBars[idx].sliderValue = 0.0f;
		}
		
		// set the shield layers based on their active status
		if(_ShieldRing != null)
		{
			int layer;
			for(layer = 0; layer < _ShieldRing.LayerCount; ++layer)
			{
				// Shield layers fill slots in reverse order: with 3 layers, layer 0 goes in slot 3
				// and layer 2 in slot 1. Slots outside the array are skipped.
				int idx2 = _ShieldRing.LayerCount - layer;

				if((0 <= idx2) && (idx2 < healthBars.Length))
				{
					healthBars[idx2].sliderValue = _ShieldRing.GetLayerHitPointsNormalized(layer);
				}
			}
		}
		
		// make it easy to hide the unused bar sections
		for(idx = 0; idx < healthBars.Length; ++idx)
		{
			// Any segment at zero is hidden, and that includes hull health. The two arrays must be
			// the same length.
			if(healthBarObjects[idx].gameObject.active != (healthBars[idx].sliderValue > 0.0f))
			{
				healthBarObjects[idx].gameObject.SetActiveRecursively(healthBars[idx].sliderValue > 0.0f);
			}
		}
	}

	/// <summary>
	/// Set the enemy health bar's name value
	/// </summary>
	public void SetNameValue(string name)
	{
		EnemyHealthBarInstance barProps = barInstance.GetComponent<EnemyHealthBarInstance>();
		UITexture texture = LeaderboardUtilities.SetAliasTexture(barProps.nameText.cachedTransform.parent.gameObject, name, Color.white, "Unlit/Transparent Colored");
		
		// If the alias cannot be shown as a texture, the plain name text is used.
		if(!LeaderboardUtilities.ReplaceLabel(barProps.nameText, texture, .9f))
		{
			barProps.nameText.text = name;
		}
	}

	public void SetToTimerBar()
	{
		// A timer bar changes without damage events, so it is redrawn every frame with finer
		// steps.
		continuallyRefresh = true;
		
		healthBars[0].numberOfSteps = 50;
	}
}
