/*
 * Shows or hides a "new" marker from player-profile flags. IsNew checks in priority order: an item
 * id string, then an inventory id, then any listed inventory category, then any store category.
 * Update rechecks every 0.5 s of real time unless manualUpdate is set, and always on the first
 * frame after the component is enabled.
 */
using UnityEngine;

[AddComponentMenu("Scripts/UI/NewBadge")]
public class NewBadge : MonoBehaviour
{
	public GameObject target;
	public string[] inventoryCategories;
	public string[] storeCategories;

	/// <summary>
	/// -1 means no inventory id; only values of 0 or more are looked up.
	/// </summary>
	public int itemInventoryId = -1;
	public string itemId = null;
		
	public bool manualUpdate = false;
	
	private ProfileManager profileManager;
	
	private float updateTimer = 0f;
	private bool updateQueued = false;
	
	// Awake
	void Awake()
	{
		profileManager = GameApp.Instance.ProfileManager;
		
		if(target==null) 
		{
			target = gameObject;
		}
	}

	// Start
	void Start () 
	{
		// Starts hidden; OnEnable has already queued an update, so the first Update shows the
		// marker if needed.
		target.active = false;
	}
	
	protected void OnEnable()
	{
		updateQueued = true;
	}

	// Update
	void Update () 
	{
		// realtimeSinceStartup ignores Time.timeScale, so the marker still refreshes while the
		// game is paused.
		if( (Time.realtimeSinceStartup > updateTimer && !manualUpdate) || updateQueued) 
		{
			updateTimer = Time.realtimeSinceStartup + 0.5f;
			
			updateQueued = false;
			UpdateBadge();
		}
	}
	
	public void UpdateBadge() 
	{
		if(IsNew()) 
		{
			if(!target.active) 
			{
				target.active = true;
			}
		}
		else 
		{
			if(target.active) 
			{
				target.active = false;
			}
		}
	}
	
	private bool IsNew() 
	{
		if(profileManager == null)
			return false;
		
		if (!string.IsNullOrEmpty(itemId))
		{
			return profileManager.PlayerProfile.IsItemNew(itemId);
		}
				
		if(itemInventoryId>=0) 
		{
			return profileManager.PlayerProfile.IsItemNew(itemInventoryId);
		}
			
		// Reached only when neither id is set; the first matching category returns true.
		foreach(string category in inventoryCategories) 
		{
			if(profileManager.PlayerProfile.IsInventoryCategoryNew(category))
				return true;
		}
		
		foreach(string category in storeCategories) 
		{
			if(profileManager.PlayerProfile.IsCategoryNew(category))
				return true;
		}
		
		return false;
	}
}
