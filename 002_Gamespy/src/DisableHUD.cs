using UnityEngine;

/// <summary>
/// This script will disable the HUD shortly after the mission starts.  Used for trigger 
/// a cutscene presenting an ending for the mission.
/// </summary>
[AddComponentMenu("Scripts/SpawnSequence/DisableHUD")]
public class DisableHUD : MonoBehaviour 
{
	void Update () 
	{
		// The HUD controller may not exist yet, so it is checked before use.
		if (SingletonMonoBehavior<HUDController>.Instance)
			SingletonMonoBehavior<HUDController>.Instance.DisableHUD(false);

		// Deactivating itself after one frame makes this a one-shot trigger.
		gameObject.active = false;
	}
}
