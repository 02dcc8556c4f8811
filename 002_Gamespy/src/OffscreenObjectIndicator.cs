using UnityEngine;


/// <summary>
/// Offscreen indicator. This GameObject shows the presence of the indicated object's offscreen position
/// </summary>

#region Optionenal tooltip
/// <summary>
/// The two member arrays instances (iconInstance and arrowInstance) can be of size 0, 1 or multiple.
/// 
/// If they are of size of 0 or 1, then they will represent a single variation of the prefab.
/// Call the SetActiveIcon() function with index 0 to keep those instances active.
/// 
/// If they are of multiple instances, then you can cycle between which one is the active one, by calling SetActiveIcon(index) with the desired index.
/// </summary>
#endregion
[AddComponentMenu("Scripts/HUD/OffscreenObjectIndicator")]
public class OffscreenObjectIndicator : MonoBehaviour
{
	/// <summary>
	/// Name of the shared parent object that every indicator instance is placed under; the same
	/// root is reused by all indicators.
	/// </summary>
	public static readonly string OffscreenIndicatorRootName = "OffscreenIndicators";

	// Indexes into iconPrefab of the icons a vehicle's indicator switches between.
	public enum IndicatorIcon { Vehicle, RemotePlayer, RemotePlayerFrancis }

	public GameObject[] arrowPrefab;
	public GameObject[] iconPrefab;

	protected GameObject[] arrowInstance;
	protected UIWidget[] arrowSprite;
	protected GameObject[] iconInstance;
	protected UIWidget[] iconSprite;

	/// <summary>
	/// Shared by every indicator; OnDestroy removes it only once it has no children left.
	/// </summary>
	protected static GameObject objectsRoot;

	public Entity entity;	// we store the body as reference.
	private bool affectedByHP;	// Should this component disable itself when the target's HP is 0?

	private int activeIcon = -1;
	private int activeArrow = -1;
	
	private Color[] initialArrowColor;
	private Color[] initialIconColor;
	private float flashTimer;
	private Color flashColor;
	private float flashFlickerRate;

	/// <summary>
	/// Only consulted when restrictToLowerCurve is false, because the lower curve is tested first
	/// in Update.
	/// </summary>
	private static bool restrictToEllipse = false;
	private static bool restrictToLowerCurve = true;
	/// <summary>
	/// Fraction of screen height below the centre where the lower curve begins; with a height of
	/// 640 the curve starts at y = -64 from the centre.
	/// </summary>
	private static float curveThreshold = 0.1f;
	/// <summary>
	/// Depth of the curve as a fraction of screen height; at 640 pixels the dip below the threshold
	/// is at most 89.6 pixels, reached at the horizontal centre.
	/// </summary>
	private static float curveAmplitude = 0.14f;

	/// <summary>
	/// How far from the edge of the screen does the object indicator stay?
	/// </summary>
	public float screenBorderOffset = 0.05f;

	
	/// <summary>
	/// Initializes the instance of a given prefab.
	/// All calls to SetActiveIcon(index) should be done after this method's execution.
	/// </summary>
	private void Awake()
	{
		// Must run before the instances are parented, because objectsRoot is used as their parent
		// below.
		InitRootGameObject();
		
		// With no arrow prefabs the arrays stay null and activeArrow stays -1, so every later
		// arrow access is guarded by activeArrow >= 0.
		if (arrowPrefab.Length > 0)
		{
			arrowInstance = new GameObject[arrowPrefab.Length];
			arrowSprite = new UIWidget[arrowPrefab.Length];
			initialArrowColor = new Color[arrowPrefab.Length];
			for (int i = 0; i < arrowPrefab.Length; ++i)
			{
				arrowInstance[i] = Instantiate(arrowPrefab[i]) as GameObject;
				arrowInstance[i].transform.parent = objectsRoot.transform;
				arrowSprite[i] = arrowInstance[i].GetComponentInChildren<UIWidget>();
				// Draws the arrow behind the icon sharing its position.
				arrowSprite[i].depth = -1;
				// Instances start hidden; Update shows the active one only while the target is off
				// screen.
				arrowInstance[i].SetActiveRecursively(false);
			}
			
			// Default to always show first variation
			activeArrow = 0;
		}
		
		if (iconPrefab.Length > 0)
		{
			iconInstance = new GameObject[iconPrefab.Length];
			iconSprite = new UIWidget[iconPrefab.Length];
			initialIconColor = new Color[iconPrefab.Length];
			for (int i = 0; i < iconPrefab.Length; ++i)
			{
				iconInstance[i] = Instantiate(iconPrefab[i]) as GameObject;
				iconInstance[i].transform.parent = objectsRoot.transform;
				iconSprite[i] = iconInstance[i].GetComponentInChildren<UIWidget>();
				iconInstance[i].SetActiveRecursively(false);
			}
			
			// Default to always show first variation
			activeIcon = 0;
		}
	}

    /// <summary>
    /// Stores the initial sprite colors and hooks up to the indicated entity.
    /// </summary>
	private void Start()
	{
		// Runs in Start rather than Awake so the colors are read after the instantiated widgets
		// have set themselves up; flashing restores these values.
		for (int i = 0; i < arrowPrefab.Length; ++i)
		{
			initialArrowColor[i] = arrowSprite[i].color;
		}
		for (int i = 0; i < iconPrefab.Length; ++i)
		{
			initialIconColor[i] = iconSprite[i].color;
		}
	
		// Initialize entity field
		if (entity == null)
		{
			entity = GetComponent<Entity>();
		}
		if (entity != null)
		{
			entity.RemovePendingEvent += OnEntityRemoved;
			
			if (entity is Actor)
			{
				affectedByHP = true;
			}
		}
		
		flashTimer = 0f;
	}
	
	/// <summary>
	/// Update position of the indicator every frame.
	/// </summary>
    private void Update()
	{
		// No target or no camera means nothing to place, so the indicator keeps its current state
		// for this frame.
		if (entity == null || !GameplayManager.InstanceExists || GameplayManager.Instance.MainCamera == null)
		{
			// This indicator might not have a target yet or the player was killed.
			// We pass at this frame.
			return;
		}
		
		// Hide if target is dead
		if (affectedByHP && entity.HealthNormalized == 0f)
		{
			// A dead Actor hides its indicators every frame until its health is above zero again.
			if (activeArrow >= 0 && arrowInstance[activeArrow].gameObject.active)
			{
				arrowInstance[activeArrow].SetActiveRecursively(false);
			}
			if (activeIcon >= 0 && iconInstance[activeIcon].gameObject.active)
			{
				iconInstance[activeIcon].SetActiveRecursively(false);
			}
			return;
		}
		
		Camera cam = GameplayManager.Instance.MainCamera.CameraComponent;
		if (cam != null)
		{
			// Flashing changes sprite colors at the moment the flicker phase flips and restores them
			// when the timer runs out; with flickerRate 0.1 the phase flips every 0.1 seconds,
			// giving a 0.2 second cycle.
			if (flashTimer > 0f)
			{
				float prevFlashTimer = flashTimer;
				flashTimer -= Time.deltaTime;
				if (flashTimer > 0f)
				{
					bool prevFalshOn = prevFlashTimer % (flashFlickerRate * 2f) > flashFlickerRate;
					bool falshOn = flashTimer % (flashFlickerRate * 2f) > flashFlickerRate;
					if (prevFalshOn != falshOn)
					{
						// When both an arrow and an icon are active, the flash dims them to half
						// alpha of their own colors instead of using flashColor.
						if (activeArrow >= 0 && activeIcon >= 0)
						{
							if (prevFalshOn)
							{
								Color c = initialArrowColor[activeArrow];
								c.a = 0.5f;
								arrowSprite[activeArrow].color = c;

								c = initialIconColor[activeIcon];
								c.a = 0.5f;
								iconSprite[activeIcon].color = c;
							}
							else
							{
								arrowSprite[activeArrow].color = initialArrowColor[activeArrow];
								iconSprite[activeIcon].color = initialIconColor[activeIcon];
							}

						}
						else
						{
							if (activeArrow >= 0)
							{
								arrowSprite[activeArrow].color = prevFalshOn ? flashColor : initialArrowColor[activeArrow];
							}
							if (activeIcon >= 0)
							{
								iconSprite[activeIcon].color = prevFalshOn ? flashColor : initialIconColor[activeIcon];
							}
						}
					}
				}
				else
				{
					if (activeArrow >= 0)
					{
						arrowSprite[activeArrow].color = initialArrowColor[activeArrow];
					}
					if (activeIcon >= 0)
					{
						iconSprite[activeIcon].color = initialIconColor[activeIcon];
					}
				}
			}

			// Screen centre in pixel-perfect units; arrow direction and curve positions are
			// measured from it.
			Vector3 middle = new Vector3(PixelPerfectCamera.width / 2f, PixelPerfectCamera.height / 2f, 0f);
			Vector3 fromCam = cam.WorldToViewportPoint(entity.transform.position);
			
			// Mirror objects behind the camera so they show correctly
			if (fromCam.z < 0)
			{
				// A point behind the camera projects mirrored, so flipping x and y makes the arrow
				// point toward the side the object really lies on.
				fromCam.x = 1f - fromCam.x;
				fromCam.y = 1f - fromCam.y;
			}
			
			fromCam.x *= PixelPerfectCamera.width;
			fromCam.y *= PixelPerfectCamera.height;
			
			// New position
			bool onScreen = fromCam.x > 0 && fromCam.x < PixelPerfectCamera.width
							&& fromCam.y > 0 && fromCam.y < PixelPerfectCamera.height;
			
			if (onScreen)
			{
				if (activeArrow >= 0 && arrowInstance[activeArrow].gameObject.active)
				{
					arrowInstance[activeArrow].SetActiveRecursively(false);
				}
				if (activeIcon >= 0 && iconInstance[activeIcon].gameObject.active)
				{
					iconInstance[activeIcon].SetActiveRecursively(false);
				}
			}
			else
			{
				if (activeArrow >= 0)
				{
					if (!arrowInstance[activeArrow].gameObject.active)
					{
						arrowInstance[activeArrow].SetActiveRecursively(true);
					}
					
					// Move to target object
					fromCam.z = 0f;
					// z is cleared first so the direction stays in the screen plane.
					arrowInstance[activeArrow].transform.up = (fromCam - middle).normalized;
				}
				if (activeIcon >= 0 && !iconInstance[activeIcon].gameObject.active)
				{
					iconInstance[activeIcon].SetActiveRecursively(true);
				}
				
				// Keep indicators from leaving the screen
				fromCam.z = 1f;
				
				// With a width of 960 and offset 0.05, x is clamped to the range 48 to 912.
				float xBorder = PixelPerfectCamera.width * screenBorderOffset;
				float yBorder = PixelPerfectCamera.height * screenBorderOffset;
				if (fromCam.x < xBorder)
				{
					fromCam.x = xBorder;
				}
				if (fromCam.y < yBorder)
				{
					fromCam.y = yBorder;
				}
				if (fromCam.x > PixelPerfectCamera.width - xBorder)
				{
					fromCam.x = PixelPerfectCamera.width - xBorder;
				}
				if (fromCam.y > PixelPerfectCamera.height - yBorder)
				{
					fromCam.y = PixelPerfectCamera.height - yBorder;
				}
				
				// Test for screen restriction:
				var iconPos = fromCam - middle;
				if (restrictToLowerCurve)
				{
					var curveTheshold = -PixelPerfectCamera.height * curveThreshold;
					// Only positions in the lower part of the screen are pulled onto the curve;
					// the cosine puts the deepest point at the horizontal centre and leaves the
					// edges at the threshold.
					if (iconPos.y < curveTheshold)
					{
						var offsetX = Mathf.Abs(iconPos.x / (PixelPerfectCamera.width / 2f));
						
						// Clamped because a position clamped near the side can still end up
						// slightly past half the width.
						if (offsetX > 1f)
						{
							offsetX = 1f;
						}
						
						var curveOffset = Mathf.Cos(offsetX * Mathf.PI / 2f);
						iconPos.y = curveTheshold - (curveOffset * (PixelPerfectCamera.height * curveAmplitude));
					}
				}
				else if (restrictToEllipse)
				{
					// Ellipse semi-axes equal the bordered half-width and half-height, so the
					// point lands on the ellipse boundary in the direction of the target.
					iconPos = RestrictToEllipse(iconPos, middle.x - xBorder, middle.y - yBorder);
				}
				
				// Set to screen-space
				if (activeArrow >= 0)
				{
					arrowInstance[activeArrow].transform.position = iconPos;
				}
				if (activeIcon >= 0)
				{
					iconInstance[activeIcon].transform.position = iconPos;
				}
			}
		}
	}
	
	/// <summary>
	/// Makes sure the given vector does not exceed the bounds of an ellipse of the given dimensions
	/// </summary>
	/// <returns>Resticted vector</returns>
	private Vector3 RestrictToEllipse(Vector3 pos, float a, float b)
	{
		Vector3 restricted;

		// Only the angle of pos is kept; its length is dropped, so every result lies exactly on
		// the ellipse.
		float t = Mathf.Atan2(pos.y, pos.x);
		restricted.x = a * Mathf.Cos(t);
		restricted.y = b * Mathf.Sin(t);
		restricted.z = pos.z;

		return restricted;
	}
	
	/// <summary>
	/// Disables this indicator
	/// </summary>
	protected void OnEntityRemoved(GameObject entityOwner)
	{
		if (activeArrow >= 0)
		{
			arrowInstance[activeArrow].SetActiveRecursively(false);
		}
		if (activeIcon >= 0)
		{
			iconInstance[activeIcon].SetActiveRecursively(false);
		}
	}
	
	private void OnDestroy()
	{
		if (entity != null)
		{
			entity.RemovePendingEvent -= OnEntityRemoved;
		}
		
		if(arrowInstance != null)
		{
			for (int i = 0; i < arrowInstance.Length; ++i)
			{
				if (arrowInstance[i] != null)
				{
					Destroy(arrowInstance[i].gameObject);
				}
			}
		}
		
		if (iconInstance != null)
		{
			for (int i = 0; i < iconInstance.Length; ++i)
			{
				if (iconInstance[i] != null)
				{
					Destroy(iconInstance[i].gameObject);
				}
			}
		}
		
		// The shared root is removed only by the last indicator to be destroyed.
		if (objectsRoot != null && objectsRoot.transform.childCount == 0)
		{
			Loader.Instance.DestroyObject(objectsRoot);
		}
	}
	
	/// <summary>
	/// If OnDisable is called. Disable arrow instance as well.
	/// </summary>
	private void OnDisable()
	{
		if(arrowInstance != null)
		{
			for (int i = 0; i < arrowInstance.Length; ++i)
			{
				if (arrowInstance[i] != null)
				{
					arrowInstance[i].SetActiveRecursively(false);
				}
			}
		}
		
		if (iconInstance != null)
		{
			for (int i = 0; i < iconInstance.Length; ++i)
			{
				if (iconInstance[i] != null)
				{
					iconInstance[i].SetActiveRecursively(false);
				}
			}
		}

	}
	
	/// <summary>
	/// Creates a root game object if one doesn't already exist. This method can be called from any class and will take care of this check itself.
	/// </summary>
	public static GameObject InitRootGameObject()
	{
		// Unity's overloaded null check also catches a root that was destroyed, so a fresh root is
		// made after the previous one is gone.
		if (objectsRoot == null)
		{
			objectsRoot = new GameObject(OffscreenIndicatorRootName);
			objectsRoot.layer = LayerMask.NameToLayer("HUD");
			
			// Forcefully put it under a pixel perfect node
			UIPanel.Find(objectsRoot.transform, true);
		}
		return objectsRoot;
	}
	
	/// <summary>
	/// Starts the flashing.
	/// </summary>
	/// <param name='color'>
	/// Color.
	/// </param>
	/// <param name='flashTime'>
	/// Flash time.
	/// </param>
	/// <param name='flickerRate'>
	/// Flicker rate.
	/// </param>
	public void StartFlashing(Color color, float flashTime, float flickerRate)
	{
		// Flashing starts on the next Update; a flashTime of 0 or less leaves the sprites
		// unchanged.
		flashColor = color;
		flashTimer = flashTime;
		flashFlickerRate = flickerRate;
	}

	/// <summary>
	/// Activates one of the instances, by calling SetActiveRecursively() on the instance.
	/// </summary>
	public void SetActiveIcon(int index)
	{
		// Arrow and icon indices are checked separately, so an index valid for only one of the
		// arrays changes only that one.
		if (index < iconPrefab.Length)
		{
			activeIcon = index;
			
			// While disabled only the index is stored; Update shows the instance once the
			// component runs again.
			if (enabled)
			{
				// De-activate others, activate index
				for (int i = 0; i < iconInstance.Length; ++i)
				{
					iconInstance[i].SetActiveRecursively(i == index);
				}
			}
		}
		
		if (index < arrowPrefab.Length)
		{
			activeArrow = index;
			
			if (enabled)
			{
				// De-activate others, activate index
				for (int i = 0; i < arrowInstance.Length; ++i)
				{
					arrowInstance[i].SetActiveRecursively(i == index);
				}
			}
		}
	}
}
