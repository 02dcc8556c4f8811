/*
 * Every frame, shows the target and its children while the profile's CollectionsNew flag is set
 * and hides them otherwise, switching only when the current state differs.
 */
using UnityEngine;

public class NewCollectionBadge : MonoBehaviour
{
	public GameObject target;
	
	private ProfileManager profileManager;
	
	// Awake
	void Awake()
	{
		profileManager = GameApp.Instance.ProfileManager;
	}
	
	// Update
	void Update () 
	{
		if(profileManager.PlayerProfile.PlayerData.CollectionsNew) 
		{
			if(!target.active) 
			{
				target.SetActiveRecursively(true);
			}
			
		}
		else 
		{
			if(target.active) 
			{
				target.SetActiveRecursively(false);
			}
			
		}
	}
}
